/*
 * Fills two static properties with the executing assembly's name and version, or fixed defaults.
 */
using System;
using System.Reflection;

namespace DalteLix.Fiscal.Util
{
    public static class InformacoesU
    {
        public static String NomeProduto { get; set; }
        public static String VersaoProduto { get; set; }

        public static void CapturarDadosDaDLL()
        {
            // Defaults are set first because the empty catch below swallows any reflection failure
            // and leaves these values.
            NomeProduto = "DalteLix.Fiscal";
            VersaoProduto = "1.0.0.0";

            try
            {
                NomeProduto = Assembly.GetExecutingAssembly().GetName().Name.ToString();
                VersaoProduto = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {

            }
        }
    }
}
