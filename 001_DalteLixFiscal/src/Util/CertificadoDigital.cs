/*
 * Loads, exports and checks X.509 signing certificates. The loaders and ParaStr return a tuple of
 * success flag, message and result instead of throwing. An exception from loading, exporting or
 * the expiry check turns the flag false and prefixes the message. VerificaValidade is the shared
 * expiry check. The remaining helpers report the days left and whether the private key lives on
 * removable hardware.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace DalteLix.Fiscal.Util
{
    public static class CertificadoDigital
    {
        public static Tuple<bool, string, X509Certificate2> CarregarCertificado(string caminhoCertificado, string senha)
        {
            bool certificadoValido = true;
            string mensagem = "Certificado encontrado com sucesso!";
            // Starts as an empty certificate, so the tuple never carries null. If loading succeeds
            // but the expiry check throws, the loaded certificate is returned with the flag false.
            X509Certificate2 infCertificado = new X509Certificate2();
            try
            {
                // Exportable allows the private key to be exported later, as ParaStr does.
                // MachineKeySet places the key in the machine store, and PersistKeySet keeps it
                // there.
                infCertificado = new X509Certificate2(caminhoCertificado, senha, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                VerificaValidade(infCertificado);
            }
            catch (Exception ex)
            {
                certificadoValido = false;
                mensagem = "Problema ao acessar o certificado digital - " + ex.Message;
            }
            return new Tuple<bool, string, X509Certificate2>(certificadoValido, mensagem, infCertificado);
        }
        /// <summary>
        /// Exports the certificate and private key as PFX bytes and encodes them in base64. A null
        /// certificate, an expired one or a failing export yields an empty string with the flag
        /// false.
        /// </summary>
        public static Tuple<bool, string, string> ParaStr(this X509Certificate2 infCertificado)
        {
            bool certificadoValido = true;
            string mensagem = "Certificado encontrado com sucesso!";
            string base64 = string.Empty;
            try
            {
                if (infCertificado == null)
                    throw new Exception("Certificado inválido. Nenhum certificado informado!");
                VerificaValidade(infCertificado);
                base64 = Convert.ToBase64String(infCertificado.Export(X509ContentType.Pfx));
            }
            catch (Exception ex)
            {
                certificadoValido = false;
                mensagem = "Problema ao acessar o certificado digital - " + ex.Message;
            }
            return new Tuple<bool, string, string>(certificadoValido, mensagem, base64);
        }
        /// <summary>
        /// Reverses ParaStr: the base64 text is decoded and loaded with no password and default key
        /// storage flags. Bad base64 is reported like any other failure.
        /// </summary>
        public static Tuple<bool, string, X509Certificate2> CarregarCertificadoDeStr(this string certificado)
        {
            bool certificadoValido = true;
            string mensagem = "Certificado encontrado com sucesso!";
            X509Certificate2 infCertificado = new X509Certificate2();
            try
            {
                byte[] bytesCert = Convert.FromBase64String(certificado);
                infCertificado = new X509Certificate2(bytesCert);
                VerificaValidade(infCertificado);
            }
            catch (Exception ex)
            {
                certificadoValido = false;
                mensagem = "Problema ao acessar o certificado digital - " + ex.Message;
            }
            return new Tuple<bool, string, X509Certificate2>(certificadoValido, mensagem, infCertificado);
        }
        public static void VerificaValidade(this X509Certificate2 x509Certificate2)
        {            
            // Convert.ToDateTime reads the expiration string, so it follows the current culture's
            // date format.
            DateTime dataVencimentoCertificado = Convert.ToDateTime(x509Certificate2.GetExpirationDateString());
            
            // An expiry exactly at the current moment already counts as expired.
            if (dataVencimentoCertificado <= DateTime.Now)
            {
                throw new ArgumentException("Certificado digital vencido na data => " + dataVencimentoCertificado.ToString());
            }
        }
        public static int VerificaDiasValidade(this X509Certificate2 x509Certificate2)
        {
            // Only the first ten characters are parsed and compared with today's date, so the
            // result is whole days. An expiry ten days ahead gives 10, and after expiry the value
            // is negative.
            return Convert.ToDateTime(x509Certificate2.GetExpirationDateString().Substring(0, 10)).Subtract(DateTime.Today).Days;
        }
        public static bool IsA3(this X509Certificate2 x509Certificate2)
        {
            if (x509Certificate2 == null)
                return false;
            bool retorno = false;
            try
            {
                // A private key of any other type makes this cast throw, and the catch turns that
                // into false.
                System.Security.Cryptography.RSACryptoServiceProvider rsa = (System.Security.Cryptography.RSACryptoServiceProvider)x509Certificate2.PrivateKey;
                if (rsa != null)
                {
                    // The key must be both removable and hardware-backed. A key on a non-removable
                    // hardware device gives false.
                    if (rsa.CspKeyContainerInfo.Removable && rsa.CspKeyContainerInfo.HardwareDevice)
                        retorno = true;
                }
            }
            catch
            {
                retorno = false;
            }
            return retorno;
        }
    }
}
