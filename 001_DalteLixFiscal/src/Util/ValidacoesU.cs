using SkiaSharp;
using System;
using System.Linq;
using System.Xml.Schema;

namespace DalteLix.Fiscal.Util
{
    /// <summary>
    /// Classe estática para validações, verificações e manipulações
    /// </summary>
    public static class ValidacoesU
    {
        #region Métodos de Extensão

        /// <summary>
        /// Verifica se o texto é um Valor bool
        /// </summary>
        /// <param name="texto">Texto para verificar</param>
        /// <returns>Retoran True or False</returns>
        public static bool EhBool(this string texto)
        {
            try
            {
                // Null, empty and whitespace-only text is rejected first. The exception is caught
                // below and turned into false.
                if (texto.EhStrInvalida()) throw new Exception("Valor inválido para um boleano");
                string conteudo = texto;
                // Whole numbers are mapped before parsing: "0" becomes False and any other value
                // that fits a long becomes True. So "5" and "-1" count as booleans. The else
                // belongs to the inner if, so non-numeric text is left as it is.
                if (conteudo.EhNum(EnumeradoresU.TipoConversao.InteiroLongo)) if (ConversoesU.ParaLng(conteudo) == 0) conteudo = false.ToString();
                else conteudo = true.ToString();
                // The capitalised forms produced by bool.ToString are lowered to match the usual
                // spelling. Other text such as "yes" still fails the parse.
                if (conteudo.Equals("False")) conteudo = "false"; else if (conteudo.Equals("True")) conteudo = "true";
                // The result tells whether the text is a boolean, not its value. Both "0" and "1"
                // return true.
                return bool.TryParse(conteudo, out bool r);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Verifica se o número é realmente um número
        /// </summary>
        /// <param name="numero">Número a ser verificado</param>
        /// <param name="tipoConversao">Tipo de conversão à ser verificada</param>
        /// <returns>Retorna True or False</returns>
        public static bool EhNum(this string numero, EnumeradoresU.TipoConversao tipoConversao)
        {
            // Stays false for a conversion kind not listed below, so an unhandled kind always
            // reports "not a number".
            bool testeValor = false;
            try
            {
                // Each branch only reports whether the text fits the chosen type, e.g.
                // "3000000000" is a valid long but not a valid int. Null text fails every TryParse
                // and gives false.
                if (tipoConversao == EnumeradoresU.TipoConversao.Inteiro)
                    testeValor = int.TryParse(numero, out int r);

                else if (tipoConversao == EnumeradoresU.TipoConversao.InteiroLongo)
                    testeValor = long.TryParse(numero, out long r1);

                else if (tipoConversao == EnumeradoresU.TipoConversao.PontoFlutuante)
                    testeValor = float.TryParse(numero, out float r2);

                else if (tipoConversao == EnumeradoresU.TipoConversao.PontoFlutuanteLongo)
                    testeValor = double.TryParse(numero, out double r3);

                else if (tipoConversao == EnumeradoresU.TipoConversao.Decimal)
                    testeValor = decimal.TryParse(numero.Replace(",", "").Replace(".", ","), out decimal r4);

            }
            catch { testeValor = false; }
            return testeValor;

        }

        /// <summary>
        /// Verifica se um determinado texto contem caracteres diferentes de números para data é irreal
        /// </summary>
        /// <param name="valor">Texto para ser analizado</param>
        /// <returns>Retornar ou não a data como válida (TRUE ou FALSE)</returns>
        public static bool EhData(this string valor)
        {
            try
            {
                // If parsing fails, data is DateTime.MinValue (year 1). That is below 1800, so the
                // range check also yields false.
                var ds = DateTime.TryParse(valor, out DateTime data);
                // Dates that parse correctly but fall before year 1800 are rejected as
                // unrealistic.
                if (data.Year < 1800 || data.Year > 9999) ds = false;
                return ds;
            }
            catch { return false; }
        }


        /// <summary>
        /// Verifica se um determinado texto contem caracteres brancos ou diferentes de espaços
        /// </summary>
        /// <param name="valor">Texto para ser analizado</param>
        /// <returns>Retornar ou não a string como inválida (TRUE ou FALSE)</returns>
        public static bool EhStrValida(this string valor)
        {
            bool ret = false;
            // Appending an empty string turns null into "", so null, empty and whitespace-only
            // text are all reported as invalid without an exception.
            try { if (!string.IsNullOrEmpty((valor + string.Empty).Trim())) ret = true; }
            catch { ret = false; }
            return ret;
        }

        /// <summary>
        /// Verifica se um determinado texto contem caracteres brancos ou diferentes de espaços
        /// </summary>
        /// <param name="valor">Texto para ser analizado</param>
        /// <returns>Retornar ou não a string como inválida (TRUE ou FALSE)</returns>
        public static bool EhStrInvalida(this string valor)
        {
            bool ret = false;
            // Exact opposite of EhStrValida: true for null, empty or whitespace-only text.
            try { if (string.IsNullOrEmpty((valor + string.Empty).Trim())) ret = true; }
            catch { ret = false; }
            return ret;
        }


        /// <summary>
        /// Verifica se o número está contido na lista informada
        /// </summary>
        /// <param name="numero">Número a ser analizado</param>
        /// <param name="listaNumeros">Lista de números válida</param>
        /// <returns>Retornar ou não o número como válido (TRUE ou FALSE)</returns>
        public static bool In(this int numero, params int[] listaNumeros)
        {
            bool ret = false;
            try
            {
                // Returns true when the number is in the list. An empty list gives false.
                ret = listaNumeros.Where(x => x == numero).Any();
                foreach (int iNumero in listaNumeros)
                {
                    if (iNumero == numero)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch { ret = false; }
            return ret;
        }

        /// <summary>
        /// Verifica se o número não está contido na lista informada
        /// </summary>
        /// <param name="numero">Número a ser analizado</param>
        /// <param name="listaNumeros">Lista de números inválidos</param>
        /// <returns>Retornar ou não o número como válido (TRUE ou FALSE)</returns>
        public static bool NotIn(this int numero, params int[] listaNumeros)
        {
            // Starts as true, so an empty list means the number is "not in" it. A null list makes
            // foreach throw, and the catch then also returns true.
            bool ret = true;
            try
            {
                foreach (int iNumero in listaNumeros)
                {
                    if (iNumero == numero)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            catch { ret = true; }
            return ret;
        }

        #endregion
    }
}
