// Stand-in for the customer API (the app's mobileapi host, under /mobileapi/): customer search, prices per customer,
// all prices changed since a cutoff (paged) and the customer file download, from the seeded customers and prices.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace TelsaNo.Server
{
    public static class ApiClientes
    {
        public static void Mapear(WebApplication app, Seed s)
        {
            var api = app.MapGroup("/mobileapi");

            api.MapGet("/api/clientes/pesquisar", (int? empresa, string texto) =>
            {
                if (empresa == null || string.IsNullOrWhiteSpace(texto))
                    return Results.BadRequest();
                string busca = Normalizar(texto);
                // A number typed with its mask (CPF, CNPJ, phone) is also compared by its digits.
                string digitos = texto.All(c => char.IsDigit(c) || ".-/() ".Contains(c)) ? new string(texto.Where(char.IsDigit).ToArray()) : "";
                lock (s)
                {
                    var clientes = s.Clientes.TryGetValue(empresa.Value, out var lista) ? lista : new List<ClientesModel>();
                    return ApiEmpresa.Json(clientes.Where(c =>
                            Normalizar(c.Nome).Contains(busca)
                            || Normalizar(c.NomeFantasia).Contains(busca)
                            || Normalizar(c.Endereco + " " + c.Numero).Contains(busca)
                            || Normalizar(c.Bairro).Contains(busca)
                            || Normalizar(c.Telefone).Contains(busca)
                            || Normalizar(c.CpfCnpj).Contains(busca)
                            || (digitos.Length >= 4
                                && (new string((c.Telefone ?? "").Where(char.IsDigit).ToArray()).Contains(digitos)
                                    || new string((c.CpfCnpj ?? "").Where(char.IsDigit).ToArray()).Contains(digitos)))
                            || c.Codigo.ToString() == busca)
                        .OrderBy(c => c.Nome).ToList());
                }
            });

            api.MapGet("/api/precos/get/{empresa:int}/{codCliente:int}", (int empresa, int codCliente) =>
            {
                lock (s)
                {
                    return ApiEmpresa.Json(s.Precos.Where(x => x.Empresa == empresa && x.CodCliente == codCliente).OrderBy(x => x.Id).ToList());
                }
            });

            api.MapGet("/api/precos/get/todos/{empresa:int}/{data}/skip/{skip:int}/take/{take:int}", (int empresa, string data, int skip, int take) =>
            {
                if (!LerCorte(data, out var corte) || skip < 0 || take < 0)
                    return Results.BadRequest();
                lock (s)
                {
                    return ApiEmpresa.Json(s.Precos.Where(x => x.Empresa == empresa && x.UltimaAtualizacao > corte)
                        .OrderBy(x => x.Id).Skip(skip).Take(take).ToList());
                }
            });

            api.MapGet("/Download/cliente/arquivo/json", (int? empresa, string data) =>
            {
                if (empresa == null || !LerCorte(data, out var corte))
                    return Results.BadRequest();
                lock (s)
                {
                    var clientes = s.Clientes.TryGetValue(empresa.Value, out var lista) ? lista : new List<ClientesModel>();
                    var arquivo = JsonSerializer.SerializeToUtf8Bytes(clientes.Where(x => x.UltimaAtualizacao > corte).OrderBy(x => x.Codigo).ToList(), Seed.Json);
                    return Results.File(arquivo, "application/json", $"Clientes-{empresa}.json");
                }
            });
        }

        /// <summary>
        /// The app's cutoff, yyyyMMddTHHmmss.
        /// </summary>
        private static bool LerCorte(string texto, out DateTime corte)
        {
            return DateTime.TryParseExact(texto, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out corte);
        }

        /// <summary>
        /// Upper case without accents, so "José" finds "JOSE".
        /// </summary>
        private static string Normalizar(string texto)
        {
            var sb = new StringBuilder();
            foreach (var c in (texto ?? "").Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC).ToUpperInvariant().Trim();
        }
    }
}
