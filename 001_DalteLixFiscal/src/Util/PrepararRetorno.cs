/*
 * Turns the XML text returned by a communication into a MensagemItem object. CapturarDados reads
 * Codigo and Descricao from a root MensagemItem element. Each child of every DocumentosItem list
 * becomes one DocumentosItem entry, whose fields are pulled by tag name with
 * FuncoesApoioU.ProcurarValorTag. The TipoComunicacao argument picks the shape of each entry: a
 * RetConsulta with an optional Resumo, or a RetEvento with a Situacao. Non-empty XML and PDF
 * fields are then passed through CriptografiaU.DescriptografarBase64_2. PrepararRetornoInvoicy
 * separately maps a numeric return code into a code with a 991 prefix.
 */
using DalteLix.Fiscal.Integrador;
using System;
using System.Xml;

namespace DalteLix.Fiscal.Util
{
    public class PrepararRetorno
    {
        /// <summary>
        /// Método responsável obter os dados retorno de uma comunicação com as DLLs | FW e mapear os documentos retornados.
        /// </summary> 
        /// <param name="xmlRetorno">Resultado do retorno em string.</param>
        /// <param name="tipoComunicacao">Tipo da comunicação que gerou o retorno.</param>
        /// <returns>Item que possui código, descrição e lista de documentos retornados.</returns>
        /// <example>
        /// <code>
        /// PrepararRetorno.CapturarDados(xmlRetorno, tipoComunicacao);
        /// </code>
        /// </example>
        public static MensagemItem CapturarDados(String xmlRetorno, EnumeradoresU.TipoComunicacao tipoComunicacao)
        {
            // Created outside the try so that a document without a MensagemItem root still returns
            // this object with its fields left unset.
            MensagemItem mensagemItem = new MensagemItem();
            try
            {
                XmlDocument xml = new XmlDocument();
                // Malformed XML throws here; the catch rethrows it, so the caller gets an
                // exception, not a partly filled object.
                xml.LoadXml(xmlRetorno);
                string retInvoicyInnerXml = string.Empty;

                // The XPath is evaluated from the document node, so it matches only a root element
                // named MensagemItem; at most one node is visited, and a root with any other name
                // leaves the result empty.
                foreach (XmlNode node in xml.SelectNodes("MensagemItem"))
                {
                    foreach (XmlNode nodeErro in node.ChildNodes)
                    {

                        // Children are dispatched by name; a repeated Codigo or Descricao
                        // overwrites the earlier value, so the last one wins.
                        if (nodeErro.Name == "Codigo")
                            mensagemItem.Codigo = nodeErro.InnerText;
                        else if (nodeErro.Name == "Descricao")
                            mensagemItem.Descricao = nodeErro.InnerText;
                        else if (nodeErro.HasChildNodes)
                        {
                            foreach (XmlNode docItemNode in nodeErro.SelectNodes("DocumentosItem"))
                            {
                                if (docItemNode.HasChildNodes)
                                {
                                    // Every child node of a DocumentosItem produces one new entry,
                                    // so a list with three children adds three documents.
                                    foreach (XmlNode retInvoicy in docItemNode.ChildNodes)
                                    {
                                        // Taken before Add, so it equals the index of the entry
                                        // about to be added; with two entries already present,
                                        // count is 2 and the new entry is Documentos[2], which the
                                        // lines below index.
                                        int count = mensagemItem.Documentos.Count;
                                        // All fields of this entry are looked up in the inner XML
                                        // text of this one child, so tags belonging to sibling
                                        // documents cannot leak in.
                                        retInvoicyInnerXml = retInvoicy.InnerXml;
                                        // Only Consulta builds a RetConsulta; every other
                                        // TipoComunicacao value falls to the else branch and
                                        // builds a RetEvento.
                                        if (tipoComunicacao == EnumeradoresU.TipoComunicacao.Consulta)
                                        {
                                            mensagemItem.Documentos.Add(new DocumentosItem()
                                            {
                                                Documento = new Documento()
                                                {
                                                    RetConsulta = new RetConsulta
                                                    {
                                                        DocModelo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocModelo"),
                                                        DocNumero = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocNumero"),
                                                        DocSerie = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocSerie"),
                                                        DocChaAcesso = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocChaAcesso"),
                                                        DocProtocolo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocProtocolo"),
                                                        DocSitCodigo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocSitCodigo"),
                                                        DocSitDescricao = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocSitDescricao"),
                                                        DocXML = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocXML"),
                                                        DocXMLLink = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocXMLLink"),
                                                        DocPDF = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocPDF"),
                                                        DocPDFLink = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocPDFLink"),
                                                        dhRecbto = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "dhRecbto"),
                                                        NTEmVigor = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "NTEmVigor"),
                                                        VersaoQRCode = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "VersaoQRCode"),
                                                        ImprimirUmaViaContingencia = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "ImprimirUmaViaContingencia"),
                                                        DocImpPrefeitura = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocImpPrefeitura"),
                                                        DocStatus = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocStatus"),
                                                        CertHoraVencimento = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "CertHoraVencimento")
                                                    }
                                                }
                                            });
                                            // Selects direct Resumo children; if there are
                                            // several, each assignment replaces the previous
                                            // Resumo, so the last one is kept.
                                            foreach (XmlNode nodeDocumentoItem in retInvoicy.SelectNodes("Resumo"))
                                            {
                                                // The shared variable is narrowed to the Resumo
                                                // subtree so its fields come only from there; it is
                                                // reset from the next child at the top of the loop.
                                                retInvoicyInnerXml = nodeDocumentoItem.InnerXml;
                                                // Always true for nodes selected by the Resumo path
                                                // above.
                                                if (nodeDocumentoItem.Name == "Resumo")
                                                {
                                                    mensagemItem.Documentos[count].Documento.RetConsulta.Resumo = new Resumo()
                                                    {
                                                        DocDataEmissao = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocDataEmissao"),
                                                        DocFusoHorario = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocFusoHorario"),
                                                        DocDigestValue = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocDigestValue"),
                                                        DocNomeEmitente = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocNomeEmitente"),
                                                        DocCNPJEmitente = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocCNPJEmitente"),
                                                        DocCNPJDestinatario = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocCNPJDestinatario"),
                                                        DocNomeDestinatario = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocNomeDestinatario"),
                                                        DocVlrTotal = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocVlrTotal")
                                                    };
                                                }
                                            }
                                            // Empty or missing DocXML and DocPDF values are left
                                            // untouched; only content that is present is passed to
                                            // DescriptografarBase64_2.
                                            if (!String.IsNullOrEmpty(mensagemItem.Documentos[count].Documento.RetConsulta.DocXML))
                                                mensagemItem.Documentos[count].Documento.RetConsulta.DocXML = CriptografiaU.DescriptografarBase64_2(mensagemItem.Documentos[count].Documento.RetConsulta.DocXML);
                                            if (!String.IsNullOrEmpty(mensagemItem.Documentos[count].Documento.RetConsulta.DocPDF))
                                                mensagemItem.Documentos[count].Documento.RetConsulta.DocPDF = CriptografiaU.DescriptografarBase64_2(mensagemItem.Documentos[count].Documento.RetConsulta.DocPDF);

                                        }
                                        else
                                        {
                                            // Event entries get a nested Situacao whose SitCodigo
                                            // and SitDescricao are read from the same inner XML as
                                            // the other event fields.
                                            mensagemItem.Documentos.Add(new DocumentosItem()
                                            {
                                                Documento = new Documento()
                                                {
                                                    RetEvento = new RetEvento
                                                    {
                                                        DocModelo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocModelo"),
                                                        DocNumero = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocNumero"),
                                                        DocSerie = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocSerie"),
                                                        DocChaAcesso = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocChaAcesso"),
                                                        DocProtocolo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocProtocolo"),
                                                        DocEvenSeq = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocEvenSeq"),
                                                        DocEveTp = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocEveTp"),
                                                        DocEveId = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocEveId"),
                                                        DocPDFBase64 = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocPDFBase64"),
                                                        DocPDFDownload = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocPDFDownload"),
                                                        DocDhAut = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocDhAut"),
                                                        DocDigestValue = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocDigestValue"),
                                                        DocXMLBase64 = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocXMLBase64"),
                                                        DocXMLDownload = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocXMLDownload"),
                                                        DocImpressora = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "DocImpressora"),
                                                        Situacao = new Situacao
                                                        {
                                                            SitCodigo = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "SitCodigo"),
                                                            SitDescricao = FuncoesApoioU.ProcurarValorTag(retInvoicyInnerXml, "SitDescricao")
                                                        }
                                                    }
                                                }
                                            });
                                            // Same rule as for consultations: only non-empty
                                            // DocXMLBase64 and DocPDFBase64 values go through
                                            // DescriptografarBase64_2, and their results replace
                                            // them in place.
                                            if (!String.IsNullOrEmpty(mensagemItem.Documentos[count].Documento.RetEvento.DocXMLBase64))
                                                mensagemItem.Documentos[count].Documento.RetEvento.DocXMLBase64 = CriptografiaU.DescriptografarBase64_2(mensagemItem.Documentos[count].Documento.RetEvento.DocXMLBase64);
                                            if (!String.IsNullOrEmpty(mensagemItem.Documentos[count].Documento.RetEvento.DocPDFBase64))
                                                mensagemItem.Documentos[count].Documento.RetEvento.DocPDFBase64 = CriptografiaU.DescriptografarBase64_2(mensagemItem.Documentos[count].Documento.RetEvento.DocPDFBase64);
                                        }
                                    }
                                }  
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while parsing or decoding propagates to the caller, so the return
                // below is reached only when the whole document was processed.
                throw e;
            }

            // Holds every entry gathered across all DocumentosItem lists, in the order they
            // appeared in the XML.
            return mensagemItem;
        }

        /// <summary>
        /// Builds the code from text, not arithmetic: the decimal digits of codRetorno are appended
        /// after 991.
        /// </summary>
        public static int PrepararRetornoInvoicy(int codRetorno)
        {
            int integradorRetorno = -1;

            // For example, 5 becomes "9915" and converts to 9915, and 123 becomes "991123", which
            // converts to 991123.
            integradorRetorno = ConversoesU.ParaInt("991" + codRetorno.ToString());

            return integradorRetorno;
        }


    }
}
