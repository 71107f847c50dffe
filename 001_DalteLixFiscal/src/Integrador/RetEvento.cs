/*
 * Holds the fields of one event result for a document, plus a Situacao with its status code and
 * text, which the constructor creates. RetornoItemM.Resumir copies these fields when the
 * communication type is neither Consulta nor Nenhuma. It takes SitCodigo and SitDescricao from
 * Situacao and maps DocXMLDownload and DocPDFDownload to its link properties. Dispose clears every
 * string field, then disposes Situacao.
 */
using System;

namespace DalteLix.Fiscal.Integrador
{
    public class RetEvento : IDisposable
    {
        public RetEvento()
        {
            this.Situacao = new Situacao();
        }
        public string DocModelo { get; set; }
        public string DocNumero { get; set; }
        public string DocSerie { get; set; }
        public string DocChaAcesso { get; set; }
        public string DocProtocolo { get; set; }
        public string DocEvenSeq { get; set; }
        public string DocEveTp { get; set; }
        public string DocEveId { get; set; }
        /// <summary>
        /// PDF da DANFE do Evento, em Base64
        /// </summary>
        public string DocPDFBase64 { get; set; }
        /// <summary>
        /// Link para para o donwload do PDF da DANFE do Evento.
        /// </summary>
        public string DocPDFDownload { get; set; }
        public string DocDhAut { get; set; }
        public string DocDigestValue { get; set; }
        /// <summary>
        /// XML do Evento, em Base64
        /// </summary>
        public string DocXMLBase64 { get; set; }
        /// <summary>
        /// Link para para o donwload do XML do Evento.
        /// </summary>
        public string DocXMLDownload { get; set; }
        public string DocImpressora { get; set; }
        public Situacao Situacao { get; set; }
        private void Finalizar()
        {
            try
            {
                this.DocModelo = null;
                this.DocNumero = null;
                this.DocSerie = null;
                this.DocChaAcesso = null;
                this.DocProtocolo = null;
                this.DocEvenSeq = null;
                this.DocEveTp = null;
                this.DocEveId = null;
                this.DocPDFBase64 = null;
                this.DocPDFDownload = null;
                this.DocDhAut = null;
                this.DocDigestValue = null;
                this.DocXMLBase64 = null;
                this.DocXMLDownload = null;
                this.DocImpressora = null;
                // Runs after all string fields are cleared. If Situacao was set to null, the
                // exception raised here is swallowed by the catch below. Situacao is disposed but
                // kept, not set to null.
                this.Situacao.Dispose();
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
