// Stand-in for the IBPT tax table download (under /ibpt/): /arquivos/TabelaIBPT{UF}.csv built from the seed's rows in
// the table's layout (codigo;ex;tipo;descricao;nacionalfederal;importadosfederal;estadual;municipal;vigenciainicio;
// vigenciafim;chave;versao;fonte), which the app reads by NCM in column 0 and the rates in columns 4, 6 and 7.
using System.Globalization;
using System.Text;

namespace TelsaNo.Server
{
    public static class TabelaIbpt
    {
        public static void Mapear(WebApplication app, Seed s)
        {
            app.MapGet("/ibpt/arquivos/{arquivo}", (string arquivo) =>
            {
                if (!arquivo.StartsWith("TabelaIBPT", StringComparison.OrdinalIgnoreCase)
                    || !arquivo.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) || arquivo.Length != "TabelaIBPTXX.csv".Length)
                    return Results.NotFound();
                string uf = arquivo.Substring(10, 2).ToUpperInvariant();
                lock (s)
                {
                    if (!s.Ibpt.TryGetValue(uf, out var linhas))
                        return Results.NotFound();
                    var csv = new StringBuilder("codigo;ex;tipo;descricao;nacionalfederal;importadosfederal;estadual;municipal;vigenciainicio;vigenciafim;chave;versao;fonte\r\n");
                    foreach (var l in linhas)
                    {
                        csv.Append(string.Join(";", l.Codigo, l.Ex, l.Tipo, l.Descricao,
                            Valor(l.NacionalFederal), Valor(l.ImportadosFederal), Valor(l.Estadual), Valor(l.Municipal),
                            l.VigenciaInicio, l.VigenciaFim, l.Chave, l.Versao, l.Fonte)).Append("\r\n");
                    }
                    return Results.File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv; charset=utf-8", $"TabelaIBPT{uf}.csv");
                }
            });
        }

        private static string Valor(decimal v)
        {
            return v.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
