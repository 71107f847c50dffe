// Stand-in for ViaCEP (the app's CEP lookup, under /viacep/): /ws/{cep}/json/ answers from the seed's CEPs; an unknown
// CEP gets {"erro": true} and a malformed one 400, as ViaCEP does.
namespace TelsaNo.Server
{
    public static class ViaCep
    {
        public static void Mapear(WebApplication app, Seed s)
        {
            app.MapGet("/viacep/ws/{cep}/json", (string cep) =>
            {
                string digitos = cep.Replace("-", "");
                if (digitos.Length != 8 || !digitos.All(char.IsDigit) || cep.Length > 9 || (cep.Length == 9 && cep[5] != '-'))
                    return Results.BadRequest();
                lock (s)
                {
                    var c = s.Ceps.FirstOrDefault(x => x.cep.Replace("-", "") == digitos);
                    return c == null ? Results.Json(new { erro = true }) : ApiEmpresa.Json(c);
                }
            });
        }
    }
}
