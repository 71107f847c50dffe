/*
 * Extension conversions from strings to numbers, dates and booleans, plus the mapping between the
 * numeric document model and its text name. The numeric and date parsers turn null into an empty
 * string, so null input fails with a format exception rather than yielding a default. Every
 * exception is rethrown to the caller, and parsing follows the current culture.
 */
using System;
using static DalteLix.Fiscal.Util.EnumeradoresU;

namespace DalteLix.Fiscal.Util
{
    public static class ConversoesU
    {
        public static int ParaInt(this string numero)
        {
            int novoValor = 0;
            try
            {
                novoValor = Convert.ToInt32(numero ?? "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static float ParaFlt(this string numero)
        {
            float novoValor = 0;
            try
            {
                novoValor = float.Parse(numero ?? "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static long ParaLng(this string numero)
        {
            long novoValor = 0;
            try
            {
                novoValor = long.Parse(numero ?? "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static DateTime ParaData(this string valor)
        {
            DateTime novoValor;
            try
            {
                novoValor = DateTime.Parse(valor ?? "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static decimal ParaDec(this string valor)
        {
            decimal novoValor;
            try
            {
                // Commas are dropped and dots become commas, so "1,234.56" becomes "1234,56".
                // decimal.Parse then reads it with the current culture, which gives 1234.56 only
                // where the comma is the decimal separator.
                String val = (valor ?? "").Replace(",", "").Replace(".", ",");
                novoValor = decimal.Parse(val);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static double ParaDbl(this string valor)
        {
            double novoValor;
            try
            {
                novoValor = double.Parse(valor ?? "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static bool ParaBool(this string valor)
        {
            bool novoValor;
            try
            {
                String val = valor;
                // Integer text is mapped first: "0" gives false and any other integer, such as "2"
                // or "-1", gives true. Other text must be a word that bool.Parse accepts, such as
                // "true" or "False".
                if (val.EhNum(TipoConversao.InteiroLongo))
                    if (val.ParaLng() == 0)
                        val = "false";
                    else
                        val = "true";
                novoValor = bool.Parse(val);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return novoValor;
        }
        public static string ParaDoc(this int numDoc)
        {
            string st;
            try
            {
                // Only 55 and 65 get past this check. 55 maps to "NFe" and 65 to "NFCe".
                if ((numDoc).NotIn(55, 65))
                    throw new Exception("MODELO DE DOCUMENTO NÃO RECONHECIDO. " +
                      "OS MODELOS PERMITIDOS SÃO: [55] - NF-E e [65] - NFC-E. " +
                      "DETALHES.: VALOR DOC.: " + numDoc);
                st = numDoc == 55 ? "NFe" : "NFCe";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return st;
        }
        public static int ParaDoc(this string descDoc)
        {
            int num;
            try
            {
                // Surrounding spaces are ignored but case is not, so "nfe" is rejected. "NFe"
                // gives 55 and "NFCe" gives 65.
                if (descDoc.Trim() != "NFe" && descDoc.Trim() != "NFCe")
                    throw new Exception("MODELO DE DOCUMENTO NÃO RECONHECIDO. " +
                      "OS MODELOS PERMITIDOS SÃO: [55] - NFe e [65] - NFCe. " +
                      "DETALHES.: VALOR DOC.: " + descDoc);
                num = descDoc.Trim() == "NFe" ? 55 : 65;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return num;
        }
    }
}
