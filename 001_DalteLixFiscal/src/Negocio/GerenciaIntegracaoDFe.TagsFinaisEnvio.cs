/*
 * Builds the closing sections of an NF-e XML document as strings (transport, billing, payment,
 * additional info, technical contact and the supplementary QR block), joins them with the sections
 * built elsewhere into one NFe element, and sends it or related requests to the communication
 * layer. Each TAG method writes its fragment into a Controle field, and TAG26 concatenates those
 * fields in a fixed order, so every TAG method has to run before TAG25 or TAG26. The FNC methods
 * each start a fresh RetornoM, call IntegracaoS.AbrirComunicaoAsync with a request XML and a
 * communication type, and turn any exception into error fields on that RetornoM. Contingency
 * emission chains consultation, cancellation or number disabling, and emission, reading RetornoM
 * after each step.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.Security;
using System.Threading.Tasks;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        #region Transporte

        /// <summary>
        /// Replaces the five XML special characters with entity references, so a value like
        /// "A&amp;B" becomes "A&amp;amp;B" and can go inside an element or an attribute; a null
        /// input gives null, which concatenates as an empty string.
        /// </summary>
        private static string TextoXml(string valor)
        {
            return SecurityElement.Escape(valor);
        }

        /// <summary>
        /// Rebuilds DadosTransp from scratch on every call, while only the one sub-block named by
        /// tag is rebuilt; the others reuse whatever Controle already holds. modFrete is always
        /// written first, then carrier, retTransp, vehicle, trailers, vagao/balsa and volumes, in
        /// that fixed order.
        /// </summary>
        private void TAG19_PrepararDadosTransporte(string tag)
        {
            //Construção padrão do XML
            Controle.DadosTransp = "<transp><modFrete>" + nfe.infNFe.transp.modFrete.ToString() + "</modFrete>";
            //Dados do Transportador
            if (tag == "transporta")
            {
                //Construção padrão do XML
                if (nfe.infNFe.transp.transporta != null)
                {
                    // Each carrier field is emitted only when non-empty, so a carrier with only
                    // xNome set yields "<transporta><xNome>...</xNome></transporta>"; a null
                    // transporta leaves DadosTransporta unchanged.
                    Controle.DadosTransporta = "<transporta>" +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.CNPJ) ?
                            "<CNPJ>" + TextoXml(nfe.infNFe.transp.transporta.CNPJ) + "</CNPJ>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.CPF) ?
                            "<CPF>" + TextoXml(nfe.infNFe.transp.transporta.CPF) + "</CPF>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.xNome) ?
                            "<xNome>" + TextoXml(nfe.infNFe.transp.transporta.xNome) + "</xNome>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.IE) ?
                            "<IE>" + TextoXml(nfe.infNFe.transp.transporta.IE) + "</IE>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.xEnder) ?
                            "<xEnder>" + TextoXml(nfe.infNFe.transp.transporta.xEnder) + "</xEnder>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.xMun) ?
                            "<xMun>" + TextoXml(nfe.infNFe.transp.transporta.xMun) + "</xMun>" : string.Empty) +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.transporta.UF) ?
                            "<UF>" + TextoXml(nfe.infNFe.transp.transporta.UF) + "</UF>" : string.Empty) +
                        "</transporta>";
                }
            }
            // DadosTransporta is appended whether or not this call built it, so a carrier built by
            // the last call with tag "transporta" is carried into every later transport block.
            Controle.DadosTransp += Controle.DadosTransporta;
            //Dados da CTe ou MDFe
            if (tag == "retTransp")
            {
                //Construção padrão do XML
                if (nfe.infNFe.transp.retTransp != null)
                {
                    // Every retTransp child is always written, with no emptiness checks; CFOP and
                    // cMunFG are inserted as they are, without TextoXml.
                    Controle.DadosRetTransp =
                        "<retTransp>" +
                            "<vServ>" +
                                FuncoesApoioU.FormatoDecimalString(nfe.infNFe.transp.retTransp.vServ) +
                            "</vServ>" +
                            "<vBCRet>" +
                                FuncoesApoioU.FormatoDecimalString(nfe.infNFe.transp.retTransp.vBCRet) +
                            "</vBCRet>" +
                            "<pICMSRet>" +
                                FuncoesApoioU.FormatoDecimalString(nfe.infNFe.transp.retTransp.pICMSRet) +
                            "</pICMSRet>" +
                            "<vICMSRet>" +
                                FuncoesApoioU.FormatoDecimalString(nfe.infNFe.transp.retTransp.vICMSRet) +
                            "</vICMSRet>" +
                            "<CFOP>" + nfe.infNFe.transp.retTransp.CFOP + "</CFOP>" +
                            "<cMunFG>" + nfe.infNFe.transp.retTransp.cMunFG.ToString() + "</cMunFG>" +
                        "</retTransp>";
                }
            }
            // The same carry-over as the carrier applies to retTransp, vehicle, trailers and
            // volumes: DadosTransp only receives copies, so a stale sub-block in Controle shows up
            // until its own tag is rebuilt.
            Controle.DadosTransp += Controle.DadosRetTransp;
            //Dados da CTe ou Veiculo
            if (tag == "veicTransp")
            {
                //Construção padrão do XML
                if (nfe.infNFe.transp.veicTransp != null)
                {
                    // placa and UF are always written, even when empty; only RNTC is optional.
                    Controle.DadosVeicTransp = "<veicTransp>" +
                        "<placa>" + TextoXml(nfe.infNFe.transp.veicTransp.placa) + "</placa>" +
                        "<UF>" + TextoXml(nfe.infNFe.transp.veicTransp.UF) + "</UF>" +
                        (!string.IsNullOrEmpty(nfe.infNFe.transp.veicTransp.RNTC) ?
                            "<RNTC>" + TextoXml(nfe.infNFe.transp.veicTransp.RNTC) + "</RNTC>" : string.Empty) +
                    "</veicTransp>";
                }
            }
            Controle.DadosTransp += Controle.DadosVeicTransp;
            //Dados da CTe ou Reboque
            if (tag == "reboque")
            {
                // A null trailer list leaves DadosReboque as it was; an empty, non-null list
                // produces an empty "<reboque></reboque>" wrapper.
                if (nfe.infNFe.transp.reboque != null)
                {
                    //Construção padrão do XML
                    Controle.DadosReboque = "<reboque>";
                    // Each trailer becomes one reboqueItem, in list order, with RNTC added only
                    // when non-empty.
                    foreach (var reboque in nfe.infNFe.transp.reboque)
                    {
                        Controle.DadosReboque +=
                            "<reboqueItem>" +
                                "<placa>" + TextoXml(reboque.placa) + "</placa>" +
                                "<UF>" + TextoXml(reboque.UF) + "</UF>" +
                                (!string.IsNullOrEmpty(reboque.RNTC) ?
                                    "<RNTC>" + TextoXml(reboque.RNTC) + "</RNTC>" : string.Empty) +
                            "</reboqueItem>";
                    }
                    Controle.DadosReboque += "</reboque>";
                }
            }
            // vagao and balsa are written on every call regardless of tag, each only when
            // ValidacoesU.EhStrValida accepts it.
            Controle.DadosTransp += Controle.DadosReboque;
            //Dados da CTe ou Vagao ou Balsa
            Controle.DadosTransp +=
                (ValidacoesU.EhStrValida(nfe.infNFe.transp.vagao) ? "<vagao>" + TextoXml(nfe.infNFe.transp.vagao) + "</vagao>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.transp.balsa) ? "<balsa>" + TextoXml(nfe.infNFe.transp.balsa) + "</balsa>" : string.Empty);
            //Dados da NFe ou Volume
            if (tag == "vol")
            {
                // Count is read directly, so the vol list must exist whenever tag is "vol"; with
                // zero volumes DadosVol keeps its earlier value.
                if (nfe.infNFe.transp.vol.Count > 0)
                {
                    //Construção padrão do XML
                    Controle.DadosVol = "<vol>";
                    foreach (vol dados in nfe.infNFe.transp.vol)
                    {
                        Controle.DadosVol += "<volItem>" +
                                (dados.qVol.HasValue ? "<qVol>" + dados.qVol.ToString() + "</qVol>" : string.Empty) +
                                (!string.IsNullOrEmpty(dados.esp) ? "<esp>" + TextoXml(dados.esp) + "</esp>" : string.Empty) +
                                (!string.IsNullOrEmpty(dados.marca) ? "<marca>" + TextoXml(dados.marca) + "</marca>" : string.Empty) +
                                (!string.IsNullOrEmpty(dados.nVol) ? "<nVol>" + TextoXml(dados.nVol) + "</nVol>" : string.Empty) +
                                (dados.pesoL.HasValue ? "<pesoL>" + FuncoesApoioU.FormatoDecimalString(dados.pesoL) + "</pesoL>" : string.Empty) +
                                (dados.pesoB.HasValue ? "<pesoB>" + FuncoesApoioU.FormatoDecimalString(dados.pesoB) + "</pesoB>" : string.Empty);
                        // The lacres list is read without a null check, so every volume needs a
                        // list; an empty list adds no lacres wrapper at all.
                        if (dados.lacres.Count > 0)
                        {
                            Controle.DadosVol += "<lacres>";
                            foreach (lacres dadosLacres in dados.lacres)
                            {
                                Controle.DadosVol += "<lacresItem>" + "<nLacre>" + TextoXml(dadosLacres.nLacre) + "</nLacre>" + "</lacresItem>";
                            }
                            Controle.DadosVol += "</lacres>";
                        }
                        Controle.DadosVol += "</volItem>";
                    }
                    Controle.DadosVol += "</vol>";
                }
            }
            // The closing "</transp>" is appended last, after every optional part, so the element
            // is closed even when only modFrete was written.
            Controle.DadosTransp += Controle.DadosVol;
            //Concluir tag Transp
            Controle.DadosTransp += "</transp>";
        }

        /// <summary>
        /// Rebuilds DadosCobr on every call: the wrapper and the fat part are reset here, the fat
        /// block is written when tag is "fat" or a fat object exists, and the duplicates follow.
        /// </summary>
        private void TAG20_PrepararDadosCobrFat(string tag)
        {
            //zera variavel
            Controle.DadosCobr = "<cobr>";
            // Clearing DadosFat first means that a call with no invoice leaves no invoice from an
            // earlier call inside cobr.
            Controle.DadosFat = string.Empty;
            //Fatura
            if (tag == "fat" || nfe.infNFe.cobr.fat != null)
            {
                //Construção padrão do XML
                Controle.DadosFat = "<fat>" +
                        "<nFat>" + TextoXml(nfe.infNFe.cobr.fat.nFat) + "</nFat>" +
                        "<vOrig>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.cobr.fat.vOrig) + "</vOrig>" +
                        "<vDesc>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.cobr.fat.vDesc) + "</vDesc>" +
                        "<vLiq>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.cobr.fat.vLiq) + "</vLiq>" +
                    "</fat>";
            }
            // fat must precede dup inside cobr, which is why the invoice is appended before the
            // duplicate loop runs.
            Controle.DadosCobr += Controle.DadosFat;
            //Dados da NFe ou Dup
            if (tag == "dup" || nfe.infNFe.cobr.dup.Count > 0)
            {
                // DadosDup is cleared only inside this branch; when tag is not "dup" and the list
                // is empty, the value left by an earlier call is appended below.
                Controle.DadosDup = string.Empty;
                foreach (dup item in nfe.infNFe.cobr.dup)
                {
                    //Construção padrão do XML
                    Controle.DadosDup +=
                        "<dup>" +
                            (item.nDup != null ? "<nDup>" + TextoXml(item.nDup) + "</nDup>" : string.Empty) +
                            (item.dVenc.HasValue ? "<dVenc>" + item.dVenc.Value.ToString("yyyy-MM-dd") + "</dVenc>" : string.Empty) +
                            "<vDup>" + FuncoesApoioU.FormatoDecimalString(item.vDup) + "</vDup>" +
                        "</dup>";
                }
            }
            // An empty dup list with tag "dup" leaves DadosDup empty, so the result is just
            // "<cobr>" + fat + "</cobr>".
            Controle.DadosCobr += Controle.DadosDup;
            //Concluir tag Cobr
            Controle.DadosCobr += "</cobr>";
        }

        /// <summary>
        /// Rebuilds DadosPag from nothing on each call; when pag, its detPag list, or the list's
        /// items are missing, DadosPag stays empty and TAG26 writes no pag element.
        /// </summary>
        private void TAG21_PrepararDadosPag()
        {
            //Dados da NFe ou Pag
            Controle.DadosPag = string.Empty;
            // The three nested checks make a null pag, a null detPag and an empty detPag all
            // produce the same empty result.
            if (nfe.infNFe.pag != null)
            {
                if (nfe.infNFe.pag.detPag != null)
                {
                    if (nfe.infNFe.pag.detPag.Count > 0)
                    {
                        //Construção padrão do XML
                        Controle.DadosPag += "<pag>";
                        // Each payment writes indPag only when it has a value, always writes tPag
                        // and vPag, and writes xPag only when EhStrValida accepts it.
                        foreach (detPag item in nfe.infNFe.pag.detPag)
                        {
                            Controle.DadosPag +=
                                "<detPag>" +
                                    (item.indPag.HasValue ? "<indPag>" + item.indPag.ToString() + "</indPag>" : string.Empty) +
                                    "<tPag>" + item.tPag + "</tPag>" +
                                    (ValidacoesU.EhStrValida(item.xPag) ? "<xPag>" + TextoXml(item.xPag) + "</xPag>" : string.Empty) +
                                    "<vPag>" + FuncoesApoioU.FormatoDecimalString(item.vPag) + "</vPag>";
                            //Cartão de crédito/débito (v2.0)
                            Controle.DadosCard = string.Empty;
                            // DadosCard is reset per payment just above, so a card from an earlier
                            // item is never repeated on an item whose card is null.
                            if (item.card != null)
                            {
                                Controle.DadosCard = "<card>" +
                                            "<tpIntegra>" + item.card.tpIntegra.ToString() + "</tpIntegra>" +
                                            (ValidacoesU.EhStrValida(item.card.CNPJ) ? "<CNPJ>" + TextoXml(item.card.CNPJ) + "</CNPJ>" : string.Empty) +
                                            "<tBand>" + item.card.tBand + "</tBand>" +
                                            (ValidacoesU.EhStrValida(item.card.cAut) ? "<cAut>" + TextoXml(item.card.cAut) + "</cAut>" : string.Empty) +
                                        "</card>";
                            }
                            Controle.DadosPag += Controle.DadosCard;
                            //Concluir
                            Controle.DadosPag += "</detPag>";
                        }
                        // vTroco goes after all detPag entries and only when it has a value, then
                        // pag is closed.
                        Controle.DadosPag += (nfe.infNFe.pag.vTroco.HasValue ? "<vTroco>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.pag.vTroco) + "</vTroco>" : string.Empty);
                        Controle.DadosPag += "</pag>";
                    }
                }
            }
        }

        /// <summary>
        /// Resets the three list fragments before building, then appends observations for the
        /// taxpayer, observations for the tax authority and process references, in that order,
        /// between the two infAdic tags.
        /// </summary>
        private void TAG22_PrepararDadosInfAdic()
        {
            //Construção padrão do XML
            Controle.DadosObsCont = string.Empty;
            Controle.DadosObsFisco = string.Empty;
            Controle.DadosProcRef = string.Empty;
            // infAdFisco and infCpl are optional and precede the lists; infAdic and its three
            // lists must all be non-null, since they are read and iterated without checks.
            Controle.DadosInfAdic = "<infAdic>" +
                    (!string.IsNullOrEmpty(nfe.infNFe.infAdic.infAdFisco) ? "<infAdFisco>" + TextoXml(nfe.infNFe.infAdic.infAdFisco) + "</infAdFisco>" : string.Empty) +
                    (!string.IsNullOrEmpty(nfe.infNFe.infAdic.infCpl) ? "<infCpl>" + TextoXml(nfe.infNFe.infAdic.infCpl) + "</infCpl>" : string.Empty);
            //Dados da ObsCont
            foreach (obsCont ObsCont in nfe.infNFe.infAdic.obsCont)
            {
                // Escape also converts double quotes to "&quot;", so a quote inside xCampo does
                // not end the attribute value.
                Controle.DadosObsCont +=
                    "<obsCont xCampo=\"" + TextoXml(ObsCont.xCampo) + "\">" +
                        "<xTexto>" + TextoXml(ObsCont.xTexto) + "</xTexto>" +
                    "</obsCont>";
            }
            Controle.DadosInfAdic += Controle.DadosObsCont;
            //Dados da ObsFisco
            foreach (obsFisco ObsFisco in nfe.infNFe.infAdic.obsFisco)
            {
                Controle.DadosObsFisco +=
                    "<obsFisco xCampo=\"" + TextoXml(ObsFisco.xCampo) + "\">" +
                        "<xTexto>" + TextoXml(ObsFisco.xTexto) + "</xTexto>" +
                    "</obsFisco>";
            }
            // An empty obsFisco list adds nothing here, so infAdic can be just the two text fields
            // or even "<infAdic></infAdic>".
            Controle.DadosInfAdic += Controle.DadosObsFisco;
            //Dados da ProcRef
            foreach (procRef ProcRef in nfe.infNFe.infAdic.procRef)
            {
                // indProc is written through ToString with no formatting, while nProc goes through
                // TextoXml.
                Controle.DadosProcRef +=
                    "<procRef>" +
                        "<nProc>" + TextoXml(ProcRef.nProc) + "</nProc>" +
                        "<indProc>" + ProcRef.indProc.ToString() + "</indProc>" +
                    "</procRef>";
            }
            Controle.DadosInfAdic += Controle.DadosProcRef;
            //Concluir tag infAdic
            Controle.DadosInfAdic += "</infAdic>";
        }

        /// <summary>
        /// Builds the technical contact block in one expression; xContato, email and fone are
        /// always written, and idCSRT and hashCSRT appear only when EhStrValida accepts them.
        /// infRespTec must be non-null.
        /// </summary>
        private void TAG23_PrepararDadosInfRespTec()
        {
            //Construção padrão do XML
            Controle.DadosInfRespTec =
                "<infRespTec>" +
                    (ValidacoesU.EhStrValida(nfe.infNFe.infRespTec.CNPJ) ? "<CNPJ>" + TextoXml(nfe.infNFe.infRespTec.CNPJ) + "</CNPJ>" : "<CPF>" + TextoXml(nfe.infNFe.infRespTec.CNPJ) + "</CPF>") +
                    "<xContato>" + TextoXml(nfe.infNFe.infRespTec.xContato) + "</xContato>" +
                    "<email>" + TextoXml(nfe.infNFe.infRespTec.email) + "</email>" +
                    "<fone>" + TextoXml(nfe.infNFe.infRespTec.fone) + "</fone>" +
                    (ValidacoesU.EhStrValida(nfe.infNFe.infRespTec.idCSRT) ? "<idCSRT>" + TextoXml(nfe.infNFe.infRespTec.idCSRT) + "</idCSRT>" : string.Empty) +
                    (ValidacoesU.EhStrValida(nfe.infNFe.infRespTec.hashCSRT) ? "<hashCSRT>" + TextoXml(nfe.infNFe.infRespTec.hashCSRT) + "</hashCSRT>" : string.Empty) +
                "</infRespTec>";
        }

        #endregion Transporte

        #region InfNFESuplI
        /// <summary>
        /// Produces the two-child supplementary block that TAG26 places after the closing infNFe
        /// tag and before the signature.
        /// </summary>
        private void TAG24_PrepararDadosInfNFeSupl()
        {
            //Construção padrão do XML
            Controle.DadosInfNFeSupl = "<infNFeSupl>" +
                                        "<qrCode>" + nfe.infNFeSupl.qrCode + "</qrCode>" +
                                        "<urlChave>" + nfe.infNFeSupl.urlChave + "</urlChave>" +
                                    "</infNFeSupl>";
        }
        #endregion

        #region Geral
        /// <summary>
        /// Stores the assembled document in Controle.DadosXML, which FNC01_EmitirAsync sends.
        /// </summary>
        private void TAG25_PrepararDadosXml()
        {
            Controle.DadosXML = TAG26_RetornarDadosXml();
        }

        /// <summary>
        /// Public, so the document can be read without sending it; it only concatenates Controle
        /// fields and reads nfe for the namespace, Id and versao, so any section not yet built
        /// contributes whatever Controle holds.
        /// </summary>
        public string TAG26_RetornarDadosXml()
        {
            #region Concatenações

            // The concatenation order is the element sequence inside NFe, and the NF-e schema
            // validates child order, so moving a section would change the sequence. The
            // referenced-documents block is placed wherever Controle.CodNFrefIDE occurs in the ide
            // block, and the item block first passes through FuncoesApoioU.RemoverString with the
            // start and end markers and the tax list.
            string xml =
                "<NFe " +
                    "xmlns=\"" + nfe.NFe_xmlns + "\">" +
                    "<infNFe Id=\"" + nfe.infNFe.Id + "\" versao=\"" + nfe.infNFe.versao + "\">" +
                    Controle.DadosIDE.Replace(Controle.CodNFrefIDE, Controle.DadosNFref) +
                    Controle.DadosEmit +
                    Controle.DadosDest +
                    Controle.DadosRetirada +
                    Controle.DadosEntrega +
                    Controle.DadosAutXML +
                    FuncoesApoioU.RemoverString(Controle.DadosDet, Controle.CodInicio, Controle.CodFim, Controle.ListaImpostos) +
                    Controle.DadosTotal +
                    Controle.DadosTransp +
                    Controle.DadosCobr +
                    Controle.DadosPag +
                    Controle.DadosInfAdic +
                    Controle.DadosInfRespTec +
                    "</infNFe>" +
                    Controle.DadosInfNFeSupl +
                    Controle.DadosAssinatura +
                    "</NFe>";

            // The string is returned as built; nothing here parses or checks it as XML.
            return xml;

            #endregion Concatenações
        }

        #endregion Geral

        #region Federacao_Comunicacao

        #region Programacao

        /// <summary>
        /// Emite as notas no Web Service oficial conforme seleção (Assíncrono)
        /// </summary>
        public async Task FNC01_EmitirAsync()
        {
            // A new RetornoM per call keeps an earlier call's result from leaking into this one,
            // and it is the object the catch edits if sending throws before assignment.
            RetornoM = new RetornoM();
            try
            {
                //Preparar XML
                this.TAG25_PrepararDadosXml();
                //Enviando para a função central
                string parametros = "<ParametrosConsulta><Situacao>S</Situacao><XMLCompleto>S</XMLCompleto><XMLLink>N</XMLLink><PFNCBase64>N</PFNCBase64><PFNCLink>N</PFNCLink><Eventos>N</Eventos><TipoImpressao>N</TipoImpressao></ParametrosConsulta>";
                // The parameter string asks only for Situacao and XMLCompleto (S) and turns the
                // links, base64, events and print type off (N).
                IntegracaoS integracaoS = new IntegracaoS();
                // The result replaces RetornoM wholesale; the environment, partner key, access key
                // and timeout all come from Configuracoes.
                RetornoM = await integracaoS.AbrirComunicaoAsync(Configuracoes.TipoAmbiente, Controle.DadosXML, Configuracoes.ChaveParceiro, Configuracoes.ChaveAcesso, parametros, EnumeradoresU.TipoComunicacao.Emissao, Configuracoes.TimeOutComunicacaoInvoicy);
                parametros = null;
                integracaoS = null;
            }
            catch (Exception erro)
            {
                // An error code already set by the service is kept; only an empty or invalid code
                // is replaced by "-1", and the message fields take the exception text.
                RetornoM.Codigo = ValidacoesU.EhStrInvalida(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;
            }
            // Resumir runs on success and failure alike, and the result is then copied to
            // nfe.RetornoM so callers holding the document see it.
            RetornoM.Resumir();
            //Retornando valores preenchidos
            this.nfe.RetornoM = RetornoM;
        }

        #endregion

        #region Contingência
        /// <summary>
        /// Prepara e Emite a NF em modo de Contingência
        /// </summary>
        /// <param name="serieReferencia">Serie de referência</param>
        /// <param name="nNFREferencia">Número de referência</param>
        public async Task FNC03_EmitirNFeContingenciaOffline(int serieReferencia, long nNFREferencia)
        {
            // Each awaited FNC call below replaces RetornoM, so after every step RetornoM holds
            // only that step's result.
            RetornoM = new RetornoM();
            try
            {
                // Requires both a loaded infNFe and a started contingency instance; otherwise the
                // catch reports "-1" with this message.
                if ((nfe.infNFe == null) || !InstanciaContingenciaIniciada)
                    throw new Exception("Instância não iniciada para a contingência offline");
                //Caso seja iniciada precisa checar da SEFAZ para saber se:
                //A nota anterior fora emitida OK antes da queda do sistema;
                //Se a nota anterior emitida ryiu permissão de cancelamento ou foi inutilizada
                //Cancelar ou inutilizar por essa ordem se for preciso
                //Depois emitir nota
                await this.FNC04_ConsultarNotaAsync(serieReferencia, nNFREferencia, nNFREferencia);
                //Típo cancelada
                if (ValidacoesU.In(ConversoesU.ParaInt(RetornoM.CodigoPrincipal), 100))
                {
                    // When the consultation's CodigoPrincipal converts to 100, the referenced
                    // number is cancelled with the default justification.
                    await this.FNC05_CancelarNotaAsync(serieReferencia, nNFREferencia);
                }
                //Se for algum outro return code verificar se deve inutilizar a nota
                else if (ValidacoesU.NotIn(ConversoesU.ParaInt(RetornoM.CodigoPrincipal), 100, 101, 102))
                {
                    // Any CodigoPrincipal outside 100, 101 and 102 leads to disabling the single
                    // number (start equals end); 101 and 102 take neither branch.
                    await this.FNC06_InutilizarNumeroAsync(serieReferencia, nNFREferencia, nNFREferencia);
                }
                // The cancellation or disabling result is not inspected; emission always follows,
                // and its RetornoM replaces the earlier one.
                await this.FNC01_EmitirAsync();
                var retorno = RetornoM;
                // A negative emission code is turned into an exception so the catch below records
                // it, for example Codigo "-1" with the service's Descricao.
                if (ConversoesU.ParaInt(retorno.Codigo) < 0)
                {
                    throw new Exception(retorno.Descricao);
                }
                // On success the service's own code and text are overwritten with the fixed "1" /
                // "Concluído" pair.
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception erro)
            {
                // Unlike the other FNC methods, any error here forces "-1", and Retorno receives
                // the full exception text including the stack trace.
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = erro.Message;
                this.RetornoM.MensagemResumo = erro.Message;
                // ToString on the exception includes type, message and stack trace, unlike
                // erro.Message used in the other fields.
                this.RetornoM.Retorno = erro.ToString();
            }
            // The summary and the copy to nfe.RetornoM also run after a failure, so the document
            // always carries the final outcome.
            RetornoM.Resumir();
            nfe.RetornoM = RetornoM;
        }
        #endregion

        #region Consulta
        /// <summary>
        /// Consultar uma nota na SEFAZ
        /// </summary>
        /// <param name="serie">Série</param>
        /// <param name="numeroInicial">Número inicial</param>
        /// <param name="numeroFinal">Número final</param>
        public async Task FNC04_ConsultarNotaAsync(int serie, long? numeroInicial = null, long? numeroFinal = null)
        {
            // Starts an empty result so a failure before the service replies still yields a
            // RetornoM for the catch to fill.
            RetornoM = new RetornoM();
            try
            {
                // With both numbers null the request leaves NumeroInicial and NumeroFinal empty;
                // otherwise the given numbers are sent as the range.
                bool ultimoNumeroEmitido = false;
                long nInicio = -1;
                long nFim = -1;
                // Both null selects the empty-range mode; this is the default when only serie is
                // passed.
                if ((numeroInicial == null && numeroFinal == null))
                {
                    ultimoNumeroEmitido = true;
                }
                else if (numeroInicial != null && numeroFinal != null)
                {
                    nInicio = (long)numeroInicial;
                    numeroFinal = (long)numeroFinal;
                }
                else if (numeroInicial != null || numeroFinal != null)
                {
                    nFim = nInicio = ConversoesU.ParaLng(numeroInicial.Value.ToString() + string.Empty + numeroFinal.ToString());
                }
                // Only model, version, environment, issuer CNPJ (sent twice) and the range are
                // filled; the other filters go as empty elements.
                string consulta =
                    "<Consulta>" +
                        "<ModeloDocumento>" + this.Configuracoes.Modelo + "</ModeloDocumento>" +
                        "<Versao>" + this.Configuracoes.Versao + "</Versao>" +
                        "<tpAmb>" + (int)this.Configuracoes.TipoAmbiente + "</tpAmb>" +
                        "<CnpjEmpresa>" + this.Configuracoes.CnpjEmissor + "</CnpjEmpresa>" +
                        "<CnpjEmissor>" + this.Configuracoes.CnpjEmissor + "</CnpjEmissor>" +
                        (!ultimoNumeroEmitido ?
                            "<NumeroInicial>" + numeroInicial.ToString() + "</NumeroInicial>" +
                            "<NumeroFinal>" + numeroFinal.ToString() + "</NumeroFinal>" : "<NumeroInicial/><NumeroFinal/>") +
                        "<Serie>" + serie.ToString() + "</Serie>" +
                        "<ChaveAcesso/>" +
                        "<DataEmissaoInicial/>" +
                        "<DataEmissaoFinal/>" +
                        "<dhUF/>" +
                        "<EmitidoRecebido/>" +
                        "<StatusDocumento/>" +
                    "</Consulta>";

                // Unlike emission, every option is "S", requesting the XML, links, base64 content,
                // events and print type.
                string parametros = "<ParametrosConsulta><Situacao>S</Situacao><XMLCompleto>S</XMLCompleto><XMLLink>S</XMLLink><PFNCBase64>S</PFNCBase64><PFNCLink>S</PFNCLink><Eventos>S</Eventos><TipoImpressao>S</TipoImpressao></ParametrosConsulta>";
                IntegracaoS integracaoS = new IntegracaoS();
                RetornoM = await integracaoS.AbrirComunicaoAsync(this.Configuracoes.TipoAmbiente, consulta, this.Configuracoes.ChaveParceiro, this.Configuracoes.ChaveAcesso, parametros, EnumeradoresU.TipoComunicacao.Consulta, this.Configuracoes.TimeOutComunicacaoInvoicy);
                // Documents are loaded only when both the overall code is "1" and the item code is
                // "100"; any other pair leaves the local state untouched.
                if (RetornoM.Codigo == "1")
                {
                    if (RetornoM.MensagemItem.Codigo == "100")
                    {
                        // indexLista advances for every document, including skipped ones, so the
                        // index passed to XML01 stays aligned with the position in Documentos.
                        int indexLista = 0;
                        foreach (var docs in RetornoM.MensagemItem.Documentos)
                        {
                            // Only documents whose returned XML passes EhStrValida are loaded into
                            // local data.
                            if (ValidacoesU.EhStrValida(docs.Documento.RetConsulta.DocXML))
                                this.XML01_NFeXml_Prog_PreencherDadosComXml(indexLista, "");
                            indexLista++;
                        }
                    }
                }
                parametros = consulta = null;
                integracaoS = null;
            }
            catch (Exception erro)
            {
                // Keeps a code the service already set, otherwise "-1", matching FNC01's error
                // handling.
                RetornoM.Codigo = ValidacoesU.EhStrInvalida(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;
            }
            this.RetornoM.Resumir();
            //Retornando valores preenchidos
            this.nfe.RetornoM = this.RetornoM;
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Cancelar uma nota na SEFAZ
        /// </summary>
        /// <param name="serie">Série</param>
        /// <param name="numero">Número</param>
        /// <param name="evexJust">Descrição sobre o cancelamento com no mínimo 15 carácteres</param>
        public async Task FNC05_CancelarNotaAsync(int serie, long numero, string evexJust = "Operacao nao realizada")
        {
            // The result of a cancellation stays in RetornoM only; it is not copied to
            // nfe.RetornoM.
            RetornoM = new RetornoM();
            try
            {
                // "110111" is sent as EveTp alongside the description "Cancelamento".
                string eveTp = "110111";
                // The local date-time is split into a date-time string without the offset and a
                // separate offset string, sent as EveDh and EveFusoHorario.
                DateTime? dtCancelamento = DateTime.Now;
                string eveDh = DataU.ParaDataHoraStringSemUtc(dtCancelamento);
                string eveFusoHorario = DataU.ParaDataHoraStringSomenteUtc(dtCancelamento.Value);
                // The event sequence is always 1.
                int? evenSeq = 1;
                string eveDesc = "Cancelamento";
                string xmlEvento =
                "<EnvioEvento>" +
                    "<ModeloDocumento>" + this.Configuracoes.Modelo + "</ModeloDocumento>" +
                    "<Versao>" + this.Configuracoes.Versao + "</Versao>" +
                    "<Evento>" +
                        "<NtfCnpjEmissor>" + this.Configuracoes.CnpjEmissor + "</NtfCnpjEmissor>" +
                        "<NtfNumero>" + numero.ToString() + "</NtfNumero>" +
                        "<NtfSerie>" + serie.ToString() + "</NtfSerie>" +
                        "<tpAmb>" + ((int)this.Configuracoes.TipoAmbiente).ToString() + "</tpAmb>" +
                        "<EveInf>" +
                            "<EveDh>" + eveDh + "</EveDh>" +
                            "<EveFusoHorario>" + eveFusoHorario + "</EveFusoHorario>" +
                            "<EveTp>" + eveTp + "</EveTp>" +
                            "<EvenSeq>" + evenSeq.ToString() + "</EvenSeq>" +
                            "<Evedet>" +
                                "<EveDesc>" + eveDesc + "</EveDesc>" +
                                "<EvexJust>" + TextoXml(evexJust) + "</EvexJust>" +
                            "</Evedet>" +
                        "</EveInf>" +
                    "</Evento>" +
                "</EnvioEvento>";
                string parametros = "<ParametrosConsulta><Situacao>S</Situacao><XMLCompleto>S</XMLCompleto><XMLLink>S</XMLLink><PFNCBase64>S</PFNCBase64><PFNCLink>S</PFNCLink><Eventos>S</Eventos><TipoImpressao>S</TipoImpressao></ParametrosConsulta>";
                // The full parameter string above is replaced by an empty one, so the service
                // receives no query options for this event.
                parametros = string.Empty;
                IntegracaoS integracaoS = new IntegracaoS();
                // The justification is escaped; the default "Operacao nao realizada" has 22
                // characters, above the 15-character minimum in the parameter notes.
                RetornoM = await integracaoS.AbrirComunicaoAsync(this.Configuracoes.TipoAmbiente, xmlEvento, this.Configuracoes.ChaveParceiro, this.Configuracoes.ChaveAcesso, parametros, EnumeradoresU.TipoComunicacao.Cancelamento, this.Configuracoes.TimeOutComunicacaoInvoicy);
                xmlEvento = eveDesc = eveTp = eveFusoHorario = eveDh = parametros = null;
                dtCancelamento = null;
                evenSeq = null;
                integracaoS = null;
            }
            catch (Exception erro)
            {
                RetornoM.Codigo = ValidacoesU.EhStrInvalida(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;
            }
            // Resumir is the last step whether or not an exception was caught.
            this.RetornoM.Resumir();
        }

        /// <summary>
        /// Inutilizar um número na SEFAZ
        /// </summary>
        /// <param name="serie">Série</param>
        /// <param name="numeroInicial">Número inicial</param>
        /// <param name="numeroFinal">Número final</param>
        /// <param name="justificativa">Justificativa com no mínimo 15 carácteres</param>
        public async Task FNC06_InutilizarNumeroAsync(int serie, long numeroInicial, long numeroFinal, string justificativa = "Numeracao nao utilizada")
        {
            // Like cancellation, disabling leaves its result only in RetornoM, which FNC03 reads
            // after awaiting this call.
            RetornoM = new RetornoM();
            try
            {
                // A single number is disabled by passing the same value as start and end, as FNC03
                // does.
                string xmlEvento =
                    "<Inutilizacao>" +
                        "<ModeloDocumento>" + Configuracoes.Modelo + "</ModeloDocumento>" +
                        "<Versao>" + Configuracoes.Versao + "</Versao>" +
                        "<CnpjEmissor>" + Configuracoes.CnpjEmissor + "</CnpjEmissor>" +
                        "<tpAmb>" + ((int)Configuracoes.TipoAmbiente).ToString() + "</tpAmb>" +
                        "<NumeroInicial>" + numeroInicial.ToString() + "</NumeroInicial>" +
                        "<NumeroFinal>" + numeroFinal.ToString() + "</NumeroFinal>" +
                        "<Serie>" + serie.ToString() + "</Serie>" +
                        "<Justificativa>" + TextoXml(justificativa) + "</Justificativa>" +
                    "</Inutilizacao>";
                string parametros = "<ParametrosConsulta><Situacao>S</Situacao><XMLCompleto>S</XMLCompleto><XMLLink>S</XMLLink><PFNCBase64>S</PFNCBase64><PFNCLink>S</PFNCLink><Eventos>S</Eventos><TipoImpressao>S</TipoImpressao></ParametrosConsulta>";
                // As in cancellation, the service receives an empty parameter string.
                parametros = string.Empty;
                IntegracaoS integracaoS = new IntegracaoS();
                // The default justification "Numeracao nao utilizada" has 23 characters, above the
                // 15-character minimum.
                RetornoM = await integracaoS.AbrirComunicaoAsync(this.Configuracoes.TipoAmbiente, xmlEvento, this.Configuracoes.ChaveParceiro, this.Configuracoes.ChaveAcesso, parametros, EnumeradoresU.TipoComunicacao.Inutilizacao, this.Configuracoes.TimeOutComunicacaoInvoicy);
                xmlEvento = parametros = null;
                integracaoS = null;
            }
            catch (Exception erro)
            {
                RetornoM.Codigo = ValidacoesU.EhStrInvalida(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;
            }
            // Errors keep a code already set by the service, or "-1", before the summary is built.
            this.RetornoM.Resumir();
        }

        #endregion

        #endregion

    }
}
