/*
 * Holds the settings a fiscal-document session needs: environment, emitter CNPJ, partner and
 * access keys, token and CSC, contingency series and number, QR code size, and the signing
 * certificate with its password. The full constructor fills every property in one call and turns
 * the numeric model into its text form. The empty constructor leaves every property at its
 * default. Finalizar, also reached through Dispose, zeroes the contingency counters, nulls most
 * strings and disposes the certificate, so Modelo and Certificado are null afterwards.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using DalteLix.Fiscal.Util;
using static DalteLix.Fiscal.Util.EnumeradoresU;

namespace DalteLix.Fiscal
{
    public class Configuracoes : IDisposable
    {
        /// <summary>
        /// A public field rather than a property. This object owns the certificate, since Finalizar
        /// disposes it.
        /// </summary>
        public X509Certificate2 Certificado = null;
        public TipoAmbiente TipoAmbiente { get; set; }
        public QrCodeTamanho QrCodeTamanho { get; set; }
        public int TimeOutComunicacaoInvoicy { get; set; }
        public string SenhaCertificado { get; set; }
        public string ChaveParceiro { get; set; }
        public string ChaveAcesso { get; set; }
        public int SerieContingencia { get; set; }
        public long NnfContingencia { get; set; }
        public string NomeProduto { get; set; }
        public string VersaoProduto { get; set; }
        public string Modelo { get; set; }
        public string Versao { get; set; }
        public string CnpjEmissor { get; set; }
        public string IdToken { get; set; }
        public string Csc { get; set; }
        public string TipoEmpresa { get; set; }

        public Configuracoes()
        {
        }
        public Configuracoes(TipoAmbiente tipoAmbiente, string tipoEmpresa, string cnpjEmissor, string chaveParceiro, string chaveAcesso, string cIdToken, string csc, X509Certificate2 certificado = null, string senhaCertificado = null, int modelo = 55, QrCodeTamanho qrCodeTamanho = QrCodeTamanho.ExtraGrande, long nNFContingencia = 0, int serieContingencia = 0, int timeOutComunicacaoInvoicy = 40, string nomeProduto = "RennonorMobile", string versaoProduto = "1.0.0.0", string versao = "4.00")
        {
            TipoAmbiente = tipoAmbiente;
            QrCodeTamanho = qrCodeTamanho;
            ChaveParceiro = chaveParceiro;
            ChaveAcesso = chaveAcesso;
            SerieContingencia = serieContingencia;
            NnfContingencia = nNFContingencia;
            NomeProduto = nomeProduto;
            VersaoProduto = versaoProduto;
            // ParaDoc maps 55 to "NFe" and 65 to "NFCe" and throws for any other model, so an
            // unsupported model makes the constructor fail.
            Modelo = modelo.ParaDoc();
            Versao = versao;
            CnpjEmissor = cnpjEmissor;
            IdToken = cIdToken;
            Csc = csc;
            Certificado = certificado;
            // A password that EhStrValida rejects is stored as an empty string instead of the
            // value passed.
            SenhaCertificado = senhaCertificado.EhStrValida() ? senhaCertificado : string.Empty;
            TimeOutComunicacaoInvoicy = timeOutComunicacaoInvoicy;
            TipoEmpresa = tipoEmpresa;
        }

        public void Finalizar()
        {
            NnfContingencia = SerieContingencia = 0;
            CnpjEmissor = Versao = Modelo = VersaoProduto = NomeProduto = ChaveAcesso = ChaveParceiro = TipoEmpresa = null;
            // Dispose releases the certificate's resources. The field is then nulled, so a second
            // Finalizar call skips this step.
            if (Certificado != null)
                Certificado.Dispose();
            Certificado = null;
            SenhaCertificado = null;
        }
        public void Dispose()
        {
            Finalizar();
        }
    }
}
