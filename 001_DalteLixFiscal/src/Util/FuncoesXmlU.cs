using System;
using System.Security.Cryptography.X509Certificates;

namespace DalteLix.Fiscal.Util
{
    public class FuncoesXmlU
    {
        /// <summary>
        /// Signing is not enabled here: always reports failure with a fixed message and two empty
        /// strings, whatever the arguments.
        /// </summary>
        public static Tuple<bool, string, string, string> AssinarXML(string xml, string nomeTagAssina, X509Certificate2 certificado, string senhaCertificado)
        {
            return new Tuple<bool, string, string, string>(false, "Problema ao acessar o certificado digital - Código não habilitado", String.Empty, string.Empty);
        }
    }
}
