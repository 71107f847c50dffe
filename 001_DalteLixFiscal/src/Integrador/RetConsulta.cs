using System;

namespace DalteLix.Fiscal.Integrador
{
    /// <summary>
    /// Result of a document query. Creates Resumo eagerly so RetornoItemM.Resumir finds it, though
    /// it still checks for null because the property is settable.
    /// </summary>
    public class RetConsulta : IDisposable
    {
        public RetConsulta()
        {
            this.Resumo = new Resumo();
        }
        /// <summary>
        /// Modelo NF
        /// </summary>
        public string DocModelo { get; set; }
        /// <summary>
        /// Número da NF
        /// </summary>
        public string DocNumero { get; set; }
        /// <summary>
        /// Série da NF
        /// </summary>
        public string DocSerie { get; set; }
        /// <summary>
        /// Access key of the queried document, copied as text into RetornoItemM.DocChaAcesso.
        /// </summary>
        public string DocChaAcesso { get; set; }
        /// <summary>
        /// (N(15)) Número do Recibo de Envio/Protocolo de Recebimento captado no XML de retorno. 
        /// Preencher com a informação da tag .
        /// </summary>
        public string DocProtocolo { get; set; }
        /// <summary>
        /// When filled, RetornoM.Resumir takes this code and DocSitDescricao as the main result at
        /// Sefaz level.
        /// </summary>
        public string DocSitCodigo { get; set; }
        public string DocSitDescricao { get; set; }
        /// <summary>
        /// Copied into RetornoItemM.DocXMLBase64, so it is read there as the Base64 XML.
        /// </summary>
        public string DocXML { get; set; }
        public string DocXMLLink { get; set; }
        /// <summary>
        /// (Base64)PDF da DANFE.
        /// </summary>
        public string DocPDF { get; set; }
        /// <summary>
        /// Link para PDF da DANFE.
        /// </summary>
        public string DocPDFLink { get; set; }
        /// <summary>
        /// dhRecbto
        ///  R2.2.7.4 - Data e Hora de processamento da NF-e – Ver NT2013.005  Ref. NT2013.005 v 1.00: Campo passou a ser obrigatório no processamento das NF-e. 
        ///  AAAA-MM-DDTHH:MM:SSTZD. 
        ///  Exemplo: 2013-25-03T09:06:12-03:00 
        ///  Ref. NT 2012.003: Integração com SCAN.
        /// </summary>
        public string dhRecbto { get; set; }
        public string NTEmVigor { get; set; }
        public string VersaoQRCode { get; set; }
        public string ImprimirUmaViaContingencia { get; set; }
        public string DocImpPrefeitura { get; set; }
        public string DocStatus { get; set; }
        public string CertHoraVencimento { get; set; }
        public Resumo Resumo { get; set; }
        /// <summary>
        /// Disposes and drops Resumo after clearing the strings; a second call finds Resumo null
        /// and skips it.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                this.DocModelo = null;
                this.DocNumero = null;
                this.DocSerie = null;
                this.DocChaAcesso = null;
                this.DocProtocolo = null;
                this.DocSitCodigo = null;
                this.DocSitDescricao = null;
                this.DocXML = null;
                this.DocXMLLink = null;
                this.DocPDF = null;
                this.DocPDFLink = null;
                this.dhRecbto = null;
                this.NTEmVigor = null;
                this.VersaoQRCode = null;
                this.ImprimirUmaViaContingencia = null;
                this.DocImpPrefeitura = null;
                this.DocStatus = null;
                this.CertHoraVencimento = null;
                if (this.Resumo != null)
                {
                    this.Resumo.Dispose();
                    this.Resumo = null;
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            this.Finalizar();
        }
    }
}
