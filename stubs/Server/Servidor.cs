// Stand-in servers: builds the one ASP.NET Core process that answers for the company API, the customer API,
// ViaCEP, the IBPT table, the NF-e issuing service (recepcao), Shipay and SMTP, all on 127.0.0.1.
namespace TelsaNo.Server
{
    public static class Servidor
    {
        public const string EnderecoPadrao = "http://127.0.0.1:5080";

        /// <summary>
        /// Starts every stand-in: HTTP on endereco (company API under /api/, customer API under /mobileapi/, ViaCEP under
        /// /viacep/, IBPT under /ibpt/, Shipay under /shipay/) and SMTP on 127.0.0.1:portaSmtp (0 picks a free port; none
        /// given: 2525, or a free port while 2525 is taken), keeping received mail under pastaDados/emails. The SMTP
        /// port in use is ReceptorSmtp.Porta.
        /// </summary>
        public static async Task<WebApplication> IniciarAsync(string endereco = EnderecoPadrao, string arquivoSeed = null, int? portaSmtp = null, string pastaDados = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(endereco);
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = Seed.Json.PropertyNamingPolicy;
                o.SerializerOptions.PropertyNameCaseInsensitive = Seed.Json.PropertyNameCaseInsensitive;
                o.SerializerOptions.NumberHandling = Seed.Json.NumberHandling;
                o.SerializerOptions.Encoder = Seed.Json.Encoder;
            });
            var app = builder.Build();
            var seed = Seed.Carregar(arquivoSeed ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            ApiEmpresa.Mapear(app, seed);
            ApiClientes.Mapear(app, seed);
            ViaCep.Mapear(app, seed);
            TabelaIbpt.Mapear(app, seed);
            Shipay.Mapear(app, seed);
            Recepcao.Mapear(app, seed.ChaveAcessoDoParceiro);
            ReceptorSmtp.Iniciar(app, portaSmtp, pastaDados ?? Path.Combine(AppContext.BaseDirectory, "dados"), seed.Smtp);
            await app.StartAsync();
            return app;
        }
    }
}
