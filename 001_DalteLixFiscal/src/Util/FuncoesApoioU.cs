using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DalteLix.Fiscal.Util
{
    /// <summary>
    /// Text and XML-fragment helpers used while building and reading the documents. Null text is
    /// passed through as null.
    /// </summary>
    public static class FuncoesApoioU
    {
        /// <summary>
        /// Content (text or inner XML, as written) of the first &lt;tag&gt; or &lt;tag ...&gt;
        /// element; a longer name starting with tag does not match. Empty when absent or
        /// self-closing.
        /// </summary>
        public static string ProcurarValorTag(string xml, string tag)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(tag))
                return string.Empty;

            string abertura = "<" + tag;
            int posicao = 0;
            while ((posicao = xml.IndexOf(abertura, posicao, StringComparison.Ordinal)) >= 0)
            {
                int depois = posicao + abertura.Length;
                if (depois >= xml.Length)
                    break;
                char proximo = xml[depois];
                if (proximo == '>' || proximo == '/' || char.IsWhiteSpace(proximo))
                {
                    int fimAbertura = xml.IndexOf('>', depois);
                    if (fimAbertura < 0)
                        break;
                    if (xml[fimAbertura - 1] == '/')
                        return string.Empty;
                    int fechamento = xml.IndexOf("</" + tag + ">", fimAbertura + 1, StringComparison.Ordinal);
                    if (fechamento < 0)
                        return string.Empty;
                    return xml.Substring(fimAbertura + 1, fechamento - fimAbertura - 1);
                }
                posicao = depois;
            }
            return string.Empty;
        }

        public static void ProcurarValorTag(string xml, string tag, out string valor)
        {
            valor = ProcurarValorTag(xml, tag);
        }

        public static string ReduzirTamanho(this string texto, int tamanho)
        {
            if (texto == null || texto.Length <= tamanho)
                return texto;
            return texto.Substring(0, tamanho);
        }

        /// <summary>
        /// Up to tamanho characters starting at inicio.
        /// </summary>
        public static string ReduzirTamanho(this string texto, int inicio, int tamanho)
        {
            if (texto == null)
                return null;
            if (inicio >= texto.Length)
                return string.Empty;
            return texto.Substring(inicio, Math.Min(tamanho, texto.Length - inicio));
        }

        /// <summary>
        /// Cuts the decimals beyond casas without rounding: 1.239 with 2 gives 1.23.
        /// </summary>
        public static decimal Truncar(this decimal valor, int casas = 2)
        {
            decimal fator = 1m;
            for (int i = 0; i < casas; i++)
                fator *= 10m;
            return Math.Truncate(valor * fator) / fator;
        }

        public static decimal? Truncar(this decimal? valor, int casas = 2)
        {
            return valor.HasValue ? Truncar(valor.Value, casas) : (decimal?)null;
        }

        public static string RemoverEspacoInicioEFim(this string texto)
        {
            return texto?.Trim();
        }

        /// <summary>
        /// Only the usual Portuguese accented letters (á à â ã ä é ê ë è í î ï ì ó ô ò õ ö ú û ü ù ç)
        /// become plain letters; anything else is kept.
        /// </summary>
        public static string RemoverAcentosPoucos(this string texto)
        {
            if (texto == null)
                return null;
            const string comAcentos = "ÄÅÁÂÀÃäåáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛÙüúûùÇç";
            const string semAcentos = "AAAAAAaaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUUuuuuCc";
            StringBuilder resultado = new StringBuilder(texto.Length);
            foreach (char c in texto)
            {
                int i = comAcentos.IndexOf(c);
                resultado.Append(i >= 0 ? semAcentos[i] : c);
            }
            return resultado.ToString();
        }

        /// <summary>
        /// Every diacritic is dropped (ñ becomes n, ç becomes c); other characters are kept.
        /// </summary>
        public static string RemoverAcentos(this string texto)
        {
            if (texto == null)
                return null;
            StringBuilder resultado = new StringBuilder(texto.Length);
            foreach (char c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    resultado.Append(c);
            }
            return resultado.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Like RemoverAcentos, then drops whatever is still outside printable ASCII (º, ª, °,
        /// control characters...).
        /// </summary>
        public static string RemoverAcentosGeral(string texto)
        {
            if (texto == null)
                return null;
            StringBuilder resultado = new StringBuilder(texto.Length);
            foreach (char c in RemoverAcentos(texto))
            {
                if (c >= ' ' && c <= '~')
                    resultado.Append(c);
            }
            return resultado.ToString();
        }

        /// <summary>
        /// XML number text: dot separator, at least two decimals, e.g. 10.5 gives "10.50" and
        /// 1.2345 gives "1.2345". Null gives an empty string.
        /// </summary>
        public static string FormatoDecimalString(decimal? valor)
        {
            if (!valor.HasValue)
                return string.Empty;
            return valor.Value.ToString("0.00##########", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One marker per name, e.g. "[$&amp;_ICMS_&amp;$][$&amp;_IPI_&amp;$]...".
        /// </summary>
        public static string CriarString(string codInicio, string codFim, List<string> lista)
        {
            StringBuilder resultado = new StringBuilder();
            foreach (string nome in lista)
                resultado.Append(codInicio).Append(nome).Append(codFim);
            return resultado.ToString();
        }

        public static string SubstituirString(string texto, string procurar, string substituir)
        {
            if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(procurar))
                return texto;
            return texto.Replace(procurar, substituir ?? string.Empty);
        }

        /// <summary>
        /// Joins the texts with every marker still unfilled removed; the list itself is left as
        /// it is, so markers can still be filled later.
        /// </summary>
        public static string RemoverString(List<string> dados, string codInicio, string codFim, List<string> lista)
        {
            StringBuilder resultado = new StringBuilder();
            foreach (string dado in dados)
                resultado.Append(dado);
            foreach (string nome in lista)
                resultado.Replace(codInicio + nome + codFim, string.Empty);
            return resultado.ToString();
        }

        /// <summary>
        /// The 44 digits after Id="NFe; empty when there is none.
        /// </summary>
        public static string CapturarChaveXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;
            Match chave = Regex.Match(xml, "Id\\s*=\\s*[\"']NFe(\\d{44})[\"']");
            return chave.Success ? chave.Groups[1].Value : string.Empty;
        }
    }
}
