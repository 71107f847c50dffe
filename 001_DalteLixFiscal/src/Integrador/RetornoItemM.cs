/*
 * Flattens the first document of a MensagemItem into one set of string properties, picking the
 * query result or the event result by communication type. The two-argument constructor stores both
 * inputs in private properties, and Resumir reads them later. With the parameterless constructor
 * the source stays null and Resumir changes nothing. After a branch runs, the properties that
 * belong to the other kind of result are set to empty strings, so readers get one flat shape for
 * both cases. Finalizar sets every public property back to null.
 */
using DalteLix.Fiscal.Util;

namespace DalteLix.Fiscal.Integrador
{
    public class RetornoItemM
    {
        public RetornoItemM()
        {
        }
        public RetornoItemM(MensagemItem mensagemItem, EnumeradoresU.TipoComunicacao tipoComunicacao)
        {
            this.MensagemItem = mensagemItem;
            this.TipoComunicacao = tipoComunicacao;
        }
        /// <summary>
        /// Set only by the two-argument constructor; nothing here replaces them later.
        /// </summary>
        private MensagemItem MensagemItem { get; set; }
        private EnumeradoresU.TipoComunicacao TipoComunicacao { get; set; }
        public string DocSitCodigo { get; set; }
        public string DocSitDescricao { get; set; }
        public string DocModelo { get; set; }
        public string DocNumero { get; set; }
        public string DocSerie { get; set; }
        public string DocChaAcesso { get; set; }
        public string DocProtocolo { get; set; }
        public string DocXMLBase64 { get; set; }
        public string DocXMLLink { get; set; }
        public string DocPDFBase64 { get; set; }
        public string DocPDFLink { get; set; }
        public string DhRecbtoCons { get; set; }
        public string NTEmVigorCons { get; set; }
        public string VersaoQRCodeCons { get; set; }
        public string ImprimirUmaViaContingenciaCons { get; set; }
        public string DocImpPrefeituraCons { get; set; }
        public string DocStatusCons { get; set; }
        public string CertHoraVencimentoCons { get; set; }
        public string DocDataEmissao { get; set; }
        public string DocFusoHorario { get; set; }
        public string DocDigestValue { get; set; }
        public string DocNomeEmitenteCons { get; set; }
        public string DocCNPJEmitenteCons { get; set; }
        public string DocCNPJDestinatarioCons { get; set; }
        public string DocNomeDestinatarioCons { get; set; }
        public string DocVlrTotalCons { get; set; }
        public string DocnSeqEve { get; set; }
        public string DocTpEve { get; set; }
        public string DocIdEve { get; set; }
        public string DocDhAutEve { get; set; }
        public string DocImpressoraEve { get; set; }
        /// <summary>
        /// Only Documentos[0] is read; any later items in the list are ignored. Every early return
        /// leaves the properties as they were, which is null on a fresh instance.
        /// </summary>
        public void Resumir()
        {
            // None of these checks throws on a missing level; each simply returns.
            if (MensagemItem == null) return;
            if (MensagemItem.Documentos == null) return;
            if (MensagemItem.Documentos.Count == 0) return;
            if (MensagemItem.Documentos[0].Documento == null) return;
            // The guard passes when only one of the two results exists, so each branch below
            // returns when its own result is null.
            if ((MensagemItem.Documentos[0].Documento.RetConsulta == null) && (MensagemItem.Documentos[0].Documento.RetEvento == null)) return;

            // Example: with Consulta, a RetConsulta present and RetEvento null, this branch runs
            // and the five event properties become empty strings. With Consulta, RetConsulta null
            // and RetEvento present, the guard above passes and the return below leaves everything
            // unset.
            if (this.TipoComunicacao == EnumeradoresU.TipoComunicacao.Consulta)
            {
                var rc = MensagemItem.Documentos[0].Documento.RetConsulta;
                if (rc == null) return;

                this.DocSitCodigo = rc.DocSitCodigo;
                this.DocSitDescricao = rc.DocSitDescricao;
                this.DocModelo = rc.DocModelo;
                this.DocNumero = rc.DocNumero;
                this.DocSerie = rc.DocSerie;
                this.DocChaAcesso = rc.DocChaAcesso;
                this.DocProtocolo = rc.DocProtocolo;
                // Source and target names differ. Here DocXML goes to DocXMLBase64 and DocPDF to
                // DocPDFBase64; the event branch maps its Download fields to the link properties.
                this.DocXMLBase64 = rc.DocXML;
                this.DocXMLLink = rc.DocXMLLink;
                this.DocPDFBase64 = rc.DocPDF;
                this.DocPDFLink = rc.DocPDFLink;
                this.DhRecbtoCons = rc.dhRecbto;
                this.NTEmVigorCons = rc.NTEmVigor;
                this.VersaoQRCodeCons = rc.VersaoQRCode;
                this.ImprimirUmaViaContingenciaCons = rc.ImprimirUmaViaContingencia;
                this.DocImpPrefeituraCons = rc.DocImpPrefeitura;
                this.DocStatusCons = rc.DocStatus;
                this.CertHoraVencimentoCons = rc.CertHoraVencimento;

                // A null Resumo yields empty strings, not nulls, for all six summary properties.
                this.DocDigestValue = rc.Resumo == null ? string.Empty : rc.Resumo.DocDigestValue;
                this.DocNomeEmitenteCons = rc.Resumo == null ? string.Empty : rc.Resumo.DocNomeEmitente;
                this.DocCNPJEmitenteCons = rc.Resumo == null ? string.Empty : rc.Resumo.DocCNPJEmitente;
                this.DocCNPJDestinatarioCons = rc.Resumo == null ? string.Empty : rc.Resumo.DocCNPJDestinatario;
                this.DocNomeDestinatarioCons = rc.Resumo == null ? string.Empty : rc.Resumo.DocNomeDestinatario;
                this.DocVlrTotalCons = rc.Resumo == null ? string.Empty : rc.Resumo.DocVlrTotal;

                this.DocnSeqEve = string.Empty;
                this.DocTpEve = string.Empty;
                this.DocIdEve = string.Empty;
                this.DocDhAutEve = string.Empty;
                this.DocImpressoraEve = string.Empty;
            }
            else if (this.TipoComunicacao != EnumeradoresU.TipoComunicacao.Nenhuma)
            {
                // Any type other than Consulta and Nenhuma is handled as an event. For Nenhuma
                // neither branch runs and nothing is copied.
                var re = MensagemItem.Documentos[0].Documento.RetEvento;
                if (re == null) return;

                // Here the status comes from the nested Situacao, while the query branch reads
                // DocSitCodigo directly. A null Situacao yields empty strings.
                this.DocSitCodigo = re.Situacao == null ? string.Empty : re.Situacao.SitCodigo;
                this.DocSitDescricao = re.Situacao == null ? string.Empty : re.Situacao.SitDescricao;
                this.DocModelo = re.DocModelo;
                this.DocNumero = re.DocNumero;
                this.DocSerie = re.DocSerie;
                this.DocChaAcesso = re.DocChaAcesso;
                this.DocProtocolo = re.DocProtocolo;
                this.DocXMLBase64 = re.DocXMLBase64;
                this.DocXMLLink = re.DocXMLDownload;
                this.DocPDFBase64 = re.DocPDFBase64;
                this.DocPDFLink = re.DocPDFDownload;

                // Query-only fields are blanked, not left null, so callers see empty strings for
                // data an event does not carry.
                this.DhRecbtoCons = string.Empty;
                this.NTEmVigorCons = string.Empty;
                this.VersaoQRCodeCons = string.Empty;
                this.ImprimirUmaViaContingenciaCons = string.Empty;
                this.DocImpPrefeituraCons = string.Empty;
                this.DocStatusCons = string.Empty;
                this.CertHoraVencimentoCons = string.Empty;

                // The digest comes straight from the event, while the query branch takes it from
                // Resumo.
                this.DocDigestValue = re.DocDigestValue;
                this.DocNomeEmitenteCons = string.Empty;
                this.DocCNPJEmitenteCons = string.Empty;
                this.DocCNPJDestinatarioCons = string.Empty;
                this.DocNomeDestinatarioCons = string.Empty;
                this.DocVlrTotalCons = string.Empty;

                this.DocnSeqEve = re.DocEvenSeq;
                this.DocTpEve = re.DocEveTp;
                this.DocIdEve = re.DocEveId;
                this.DocDhAutEve = re.DocDhAut;
                this.DocImpressoraEve = re.DocImpressora;

            }
        }
        /// <summary>
        /// Clears only the public properties; the stored MensagemItem and TipoComunicacao are kept.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                this.DocSitCodigo = null;
                this.DocSitDescricao = null;
                this.DocModelo = null;
                this.DocNumero = null;
                this.DocSerie = null;
                this.DocChaAcesso = null;
                this.DocProtocolo = null;
                this.DocXMLBase64 = null;
                this.DocXMLLink = null;
                this.DocPDFBase64 = null;
                this.DocPDFLink = null;
                this.DhRecbtoCons = null;
                this.NTEmVigorCons = null;
                this.VersaoQRCodeCons = null;
                this.ImprimirUmaViaContingenciaCons = null;
                this.DocImpPrefeituraCons = null;
                this.DocStatusCons = null;
                this.CertHoraVencimentoCons = null;

                this.DocDigestValue = null;
                this.DocNomeEmitenteCons = null;
                this.DocCNPJEmitenteCons = null;
                this.DocCNPJDestinatarioCons = null;
                this.DocNomeDestinatarioCons = null;
                this.DocVlrTotalCons = null;
                this.DocnSeqEve = null;
                this.DocTpEve = null;
                this.DocIdEve = null;
                this.DocDhAutEve = null;
                this.DocImpressoraEve = null;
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
