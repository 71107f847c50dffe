/*
 * Fills parts of the fiscal document held in the shared nfe object: process references in the
 * additional-information group, the technical-responsible group, and the supplementary group that
 * carries the QR code payload and key-consultation URL. Each public step resets RetornoM, changes
 * nfe, re-renders the matching fragment through a TAG method, records code "1" or "-1" with the
 * exception text, then calls Resumir. The private TAG helpers build XML strings by hand and keep
 * them on Controle, some replacing a field and some appending one entry per index. procRef needs
 * infAdic to exist first, and the QR code needs model 65.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.Text;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {

        #region Grupo 23: informações adicionais
        /// <summary>
        /// Preencher tag relacionada ao obsCont
        /// </summary>
        /// <param name="nProc">Campo obrigatório que será residido em dentro do grupo obsCont.</param>
        /// <param name="indProc">Campo obrigatório que será resgardado em dentro do grupo obsCont != 0 Outros</param>
        public void OBJ23_InfAdic_ProcRef(string nProc, int indProc)
        {
            // A fresh RetornoM on each call means the caller reads only this call's outcome.
            // Failures are reported through it and are not thrown to the caller.
            RetornoM = new RetornoM();
            try
            {
                // infAdic must already exist, because procRef is a list inside it. The exception
                // message names OBJ20_InfAdic as the call that creates it.
                if (nfe.infNFe.infAdic == null) throw new Exception("Não é possível utilizar esta função [OBJ23_InfAdic_ProcRef], sem utilizar a função [OBJ20_InfAdic].");

                // The trimmed value is checked, so an all-blank nProc is rejected just like an
                // empty one. An accepted value is cut to 60 characters before trimming, so leading
                // spaces count against the limit: three spaces plus 60 letters keep only 57
                // letters. Each valid call adds another entry, including duplicates.
                if (string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(nProc)))
                    throw new Exception("É obrigatório informar os campo nProc da tag obsCont ou não chamar a função [OBJ23_InfAdic_ProcRef].");
                else
                    nfe.infNFe.infAdic.procRef.Add(new procRef()
                    {
                        nProc = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(nProc, 60)),
                        indProc = indProc
                    });

                // The fragment is rebuilt after every addition, so it always reflects all procRef
                // entries collected so far.
                TAG22_PrepararDadosInfAdic();

                // This line is reached only after the render succeeds. If the render fails, the
                // result is -1 even though the procRef entry was already added to the list.
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                // Descricao and MensagemResumo get the short message, while Retorno keeps the full
                // exception text including the stack trace.
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            // Runs on both the success and failure paths, after the result fields are set.
            RetornoM.Resumir();
        }

        /// <summary>
        /// Preencher tag respTec
        /// </summary>
        /// <param name="cnpj">Informe o campo CNPJ do grupo [infRespTec], este CNPJ deverá ser uma empresa prestadora de serviço de ferramentas de emissão de documento fiscal eletrônico, este CNPJ não será validado. Tipo [C] 14</param>
        /// <param name="xContato">Informe o campo xContato do grupo [infRespTec], deverá estar preenchido com um contato válido da empresa prestadora de serviço de ferramentas de emissão de documento fiscal eletrônico. Tipo [C] 2 - 60</param>
        /// <param name="email">Informe o campo email do grupo [infRespTec], deverá estar preenchido com um email válido da empresa prestadora de serviço de ferramentas de emissão de documento fiscal eletrônico. Tipo [C] 6-60 </param>
        /// <param name="fone">Informe o campo fone do grupo [infRespTec], deverá estar preenchido com um telefone válido da empresa prestadora de serviço de ferramentas de emissão de documento fiscal eletrônico. Tipo [C] 6-14</param>
        public void OBJ23_1_NOVO_ResponsavelTecnico(string cnpj, string xContato, string email, string fone, string idCSRT = null, string hashCSRT = null)
        {
            RetornoM = new RetornoM();
            try
            {
                // The whole group is replaced, so a second call discards the previous values
                // instead of merging with them. Each field is cut to its maximum length and then
                // trimmed. Accents are removed from every field except email. idCSRT keeps at most
                // 2 characters and hashCSRT at most 28.
                nfe.infNFe.infRespTec = new infRespTec()
                {
                    CNPJ = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cnpj), 14)),
                    xContato = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xContato), 60)),
                    email = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(email, 60)),
                    fone = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(fone), 14)),
                    idCSRT = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(idCSRT), 2)),
                    hashCSRT = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(hashCSRT), 28))
                };

                // Re-renders the infRespTec fragment from the values just stored.
                TAG23_PrepararDadosInfRespTec();

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        /// Preencher tag qrCode e urlChave
        /// Para um qrCode conter o seu idToken e Csc próprios (básico):
        /// 1. Informe ao os campos [IdToken] e [Csc] na classe GerenciaIntegracaoDFe onde está a Propriedade [Configuracoes],
        /// 2. Siga os passos do manual para que o qrCode seja gerado correntamente com o seu idToken e Csc.
        /// </summary>
        /// <param name="urlQrCode">Passando esse dado o método itá usar a URL informada no lugar da URL padrão de produção e homologação do governo.</param>
        /// <param name="urlChaveCons">Passando esse dado o método itá usar a URL informada no lugar da URL padrão de produção e homologação do governo.</param>
        public void OBJ23_2_NOVO_UrlQRCode(string urlQrCode = null, string urlChaveCons = null)
        {
            RetornoM = new RetornoM();
            try
            {
                // Only model 65 gets a QR code here. Any other model ends in the failure result,
                // and infNFeSupl is left untouched.
                if (nfe.infNFe.ide.mod != 65) throw new Exception("Não é possível gerar QRCode para o modelo de documento fiscal " + nfe.infNFe.ide.mod.ToString());

                string qrCode = string.Empty;
                string urlChave = string.Empty;

                // The pair holds the default QR code URL in Item1 and the key-consultation URL in
                // Item2, chosen by state code and configured environment. Each one is replaced by
                // the matching argument when that argument passes EhStrValida.
                Tuple<string, string> aux = QrCodeU.CapturarURls(nfe.infNFe.ide.cUF, Configuracoes.TipoAmbiente);

                string urlDoQrCode = ValidacoesU.EhStrValida(urlQrCode) ? urlQrCode : aux.Item1;
                string urlConsultaNFChave = ValidacoesU.EhStrValida(urlChaveCons) ? urlChaveCons : aux.Item2;

                // #chNFe
                string chaveDeAcesso = nfe.infNFe.Id.Substring(3);
                // #nVersao
                string versaoQrCode = "2";
                // #tpAmb
                string tipoDeAmbiente = nfe.infNFe.ide.tpAmb.ToString();
                // #cIdToken
                string idToken = ConversoesU.ParaInt(Configuracoes.IdToken).ToString();
                // #cHashQRCode
                string hashQrCode = string.Empty;
                // The access key is the Id without its first three characters; for an Id of the
                // form "NFe" plus the key, only the key remains. The token id is written as the
                // decimal form of an integer, so it never carries leading zeros.
                string concatenacaoToken = string.Empty;

                // Contingency changes the payload. The XML is signed first so its digest value can
                // enter the token. The token then adds the issue day, the total value and the
                // digest to the four normal fields. The digest goes in as the lowercase hex of its
                // ASCII bytes, so "ab" becomes "6162".
                if (Controle.EmContingencia)
                {
                    string signature = null;

                    // The current XML is rendered and signed over the infNFe element with the
                    // configured certificate. Item1 reports success, Item2 carries the error
                    // message and Item3 holds the signed XML.
                    string xmlAssinar = TAG26_RetornarDadosXml();
                    var retorno = FuncoesXmlU.AssinarXML(xmlAssinar, "infNFe", Configuracoes.Certificado, Configuracoes.SenhaCertificado);

                    if (!retorno.Item1)
                        throw new Exception(retorno.Item2);

                    xmlAssinar = retorno.Item3;
                    // The signed XML is handed back so that nfe.Signature is populated. The digest
                    // value read right after this depends on the call having filled it.
                    XML20_NFeXml_Prog_AssinaturaXml(xmlAssinar);

                    //IMPORTANTE: Essa parte é obrigatório quando a operação de contingência infNFe.ide.tpEmis = 9
                    signature = nfe.Signature.SignedInfo.Reference.DigestValue;

                    // #diaEmissao (dd) - Dia da emissão, for example day 5 becomes "05".
                    var diaEmissao = nfe.infNFe.ide.dhEmi.Day.ToString("D2");

                    // #vNF - Valor total da nota
                    var valorTotalNota = FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vNF);

                    // #digVal
                    var digVal = BitConverter.ToString(Encoding.ASCII.GetBytes(signature)).Replace("-", string.Empty).ToLower();

                    // #chNFe|#nVersao|#tpAmb|#DDD|#vNF|#digVal|#cIdToken
                    concatenacaoToken = chaveDeAcesso + "|" + versaoQrCode + "|" + tipoDeAmbiente + "|" + diaEmissao + "|" + valorTotalNota + "|" + digVal + "|" + idToken;


                }
                else
                {
                    // #chNFe|#nVersao|#tpAmb|#cIdToken
                    concatenacaoToken = chaveDeAcesso + "|" + versaoQrCode + "|" + tipoDeAmbiente + "|" + idToken;
                }

                // The hash is the hex SHA-1 of the token followed by the configured Csc. For
                // example, the hash of "KEY|2|1|1" + Csc becomes the last field of the payload.
                hashQrCode = CriptografiaU.CriarHexSha1(concatenacaoToken + Configuracoes.Csc);

                // Every ? in the base URL is removed before ?p= is added, so a base that ends in ?
                // still gets exactly one. The payload is the token, a pipe and the hash, wrapped
                // in CDATA so its characters enter the XML unchanged. For example, token T and
                // hash H give base?p=T|H.
                qrCode = "<![CDATA[" + urlDoQrCode.Replace("?", string.Empty) + "?p=" + concatenacaoToken + "|" + hashQrCode + "]]>";
                urlChave = urlConsultaNFChave;

                // infNFeSupl is replaced as a whole, and its fragment is then rendered.
                nfe.infNFeSupl = new infNFeSupl()
                {
                    qrCode = qrCode,
                    urlChave = urlChave
                };
                TAG24_PrepararDadosInfNFeSupl();
                // Reached only when signing, hashing and rendering all succeed. A failure after
                // the signing step still leaves the signed XML stored through the earlier call.
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        /// Stores a qrCode and urlChave that are already built, exactly as given. It skips the
        /// model check, the URL lookup and the hashing, and reports through RetornoM the same way
        /// the public steps do.
        /// </summary>
        private void OBJ23_3_NOVO_UrlQRCode(string qrCode, string urlChave)
        {
            RetornoM = new RetornoM();
            try
            {
                nfe.infNFeSupl = new infNFeSupl()
                {
                    qrCode = qrCode,
                    urlChave = urlChave
                };
                TAG24_PrepararDadosInfNFeSupl();
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }
        #endregion

        #region TAG Auxiliares

        /// <summary>
        /// Grupo 01 - Identificação do Emitente da NF-e
        /// </summary>
        private void TAG01_PrepararDadosEmit()
        {
            // The emitter fragment is rebuilt from scratch into Controle.DadosEmit. xFant, xCpl,
            // xPais, fone, IEST and IM are written only when they differ from the empty string,
            // and cPais only when it has a value. CNAE is written only when both CNAE and IM are
            // non-empty.
            Controle.DadosEmit = "<emit><CNPJ>" + nfe.infNFe.emit.CNPJ + "</CNPJ><xNome>" + nfe.infNFe.emit.xNome + "</xNome>" +
                (nfe.infNFe.emit.xFant != string.Empty ? "<xFant>" + nfe.infNFe.emit.xFant + "</xFant>" : string.Empty) +
                "<enderEmit><xLgr>" + nfe.infNFe.emit.enderEmit.xLgr + "</xLgr><nro>" + nfe.infNFe.emit.enderEmit.nro + "</nro>" +
                (nfe.infNFe.emit.enderEmit.xCpl != string.Empty ? "<xCpl>" + nfe.infNFe.emit.enderEmit.xCpl + "</xCpl>" : string.Empty) +
                "<xBairro>" + nfe.infNFe.emit.enderEmit.xBairro + "</xBairro><cMun>" + nfe.infNFe.emit.enderEmit.cMun.ToString() + "</cMun><xMun>" + nfe.infNFe.emit.enderEmit.xMun +
                "</xMun><UF>" + nfe.infNFe.emit.enderEmit.UF + "</UF><CEP>" + nfe.infNFe.emit.enderEmit.CEP + "</CEP>" +
                (nfe.infNFe.emit.enderEmit.cPais.HasValue ? "<cPais>" + nfe.infNFe.emit.enderEmit.cPais.ToString() + "</cPais>" : string.Empty) +
                (nfe.infNFe.emit.enderEmit.xPais != string.Empty ? "<xPais>" + nfe.infNFe.emit.enderEmit.xPais + "</xPais>" : string.Empty) +
                (nfe.infNFe.emit.enderEmit.fone != string.Empty ? "<fone>" + nfe.infNFe.emit.enderEmit.fone + "</fone>" : string.Empty) +
                "</enderEmit><IE>" + nfe.infNFe.emit.IE + "</IE><CRT>" + nfe.infNFe.emit.CRT.ToString() + "</CRT>" +
                (nfe.infNFe.emit.IEST != string.Empty ? "<IEST>" + nfe.infNFe.emit.IEST + "</IEST>" : string.Empty) +
                (nfe.infNFe.emit.IM != string.Empty ? "<IM>" + nfe.infNFe.emit.IM + "</IM>" : string.Empty) +
                (nfe.infNFe.emit.CNAE != string.Empty && nfe.infNFe.emit.IM != string.Empty ? "<CNAE>" + nfe.infNFe.emit.CNAE + "</CNAE>" : string.Empty) +
                "</emit>";
        }
        /// <summary>
        /// Grupo 02 - Identificação da NF-e
        /// </summary>
        private void TAG02_PrepararDadosIde()
        {
            // cUF is formatted to two positions through StringPosicoes, and the dates go through
            // the UTC formatter. dhCont and xJust appear only when tpEmis is not 1 and they hold a
            // value. Controle.CodNFrefIDE is inserted just before the closing tag, so the fragment
            // carries whatever references that field holds when this runs.
            Controle.DadosIDE = "<ide><cUF>" + FormatacoesU.StringPosicoes(nfe.infNFe.ide.cUF, 2) + "</cUF><cNF>" + nfe.infNFe.ide.cNF + "</cNF><natOp>" + nfe.infNFe.ide.natOp + "</natOp><mod>" + nfe.infNFe.ide.mod.ToString() + "</mod><serie>" + nfe.infNFe.ide.serie.ToString()
                             + "</serie><nNF>" + nfe.infNFe.ide.nNF.ToString() + "</nNF><dhEmi>" + Util.DataU.ParaDataHoraStringUtc(nfe.infNFe.ide.dhEmi) + "</dhEmi>" + (nfe.infNFe.ide.dhSaiEnt.HasValue ? "<dhSaiEnt>" + Util.DataU.ParaDataHoraStringUtc(nfe.infNFe.ide.dhSaiEnt) + "</dhSaiEnt>" : string.Empty) + "<tpNF>" + nfe.infNFe.ide.tpNF.ToString()
                              + "</tpNF><idDest>" + nfe.infNFe.ide.idDest.ToString() + "</idDest><cMunFG>" + nfe.infNFe.ide.cMunFG.ToString() + "</cMunFG><tpImp>" + nfe.infNFe.ide.tpImp.ToString() + "</tpImp><tpEmis>" + nfe.infNFe.ide.tpEmis.ToString() + "</tpEmis><cDV>" + nfe.infNFe.ide.cDV.ToString()
                              + "</cDV><tpAmb>" + nfe.infNFe.ide.tpAmb.ToString() + "</tpAmb><finNFe>" + nfe.infNFe.ide.finNFe.ToString() + "</finNFe><indFinal>" + nfe.infNFe.ide.indFinal.ToString() + "</indFinal><indPres>" + nfe.infNFe.ide.indPres.ToString() + "</indPres>" +
                              (nfe.infNFe.ide.indIntermed.HasValue ? "<indIntermed>" + nfe.infNFe.ide.indIntermed.ToString() + "</indIntermed>" : string.Empty) + "<procEmi>" + nfe.infNFe.ide.procEmi.ToString() + "</procEmi><verProc>" + nfe.infNFe.ide.verProc + "</verProc>" +
                              (nfe.infNFe.ide.tpEmis == 1 || !nfe.infNFe.ide.dhCont.HasValue ? string.Empty : "<dhCont>" + Util.DataU.ParaDataHoraStringUtc(nfe.infNFe.ide.dhCont) + "</dhCont>") +
                              (nfe.infNFe.ide.tpEmis == 1 || !ValidacoesU.EhStrValida(nfe.infNFe.ide.xJust) ? string.Empty : "<xJust>" + nfe.infNFe.ide.xJust + "</xJust>") +
                              Controle.CodNFrefIDE + "</ide>";
        }

        /// <summary>
        /// Grupo 03 - Identificação do Destinatário da NF-e
        /// </summary>
        private void TAG03_PrepararDadosDest()
        {
            // CPF is written when it passes EhStrValida; otherwise CNPJ is written. A missing
            // cPais defaults to 1058 and a missing xPais to BRASIL. IE is written only when it is
            // valid and CNPJ is not the empty string.
            Controle.DadosDest = "<dest>" + (ValidacoesU.EhStrValida(nfe.infNFe.dest.CPF) ? "<CPF>" + nfe.infNFe.dest.CPF + "</CPF>" : "<CNPJ>" + nfe.infNFe.dest.CNPJ + "</CNPJ>") + "<xNome>" + nfe.infNFe.dest.xNome + "</xNome>" +
                "<enderDest><xLgr>" + nfe.infNFe.dest.enderDest.xLgr + "</xLgr><nro>" + nfe.infNFe.dest.enderDest.nro + "</nro>" +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.enderDest.xCpl) ? "<xCpl>" + nfe.infNFe.dest.enderDest.xCpl + "</xCpl>" : string.Empty) +
                "<xBairro>" + nfe.infNFe.dest.enderDest.xBairro + "</xBairro><cMun>" + nfe.infNFe.dest.enderDest.cMun.ToString() + "</cMun><xMun>" + nfe.infNFe.dest.enderDest.xMun + "</xMun><UF>" + nfe.infNFe.dest.enderDest.UF + "</UF>" +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.enderDest.CEP) ? "<CEP>" + nfe.infNFe.dest.enderDest.CEP + "</CEP>" : string.Empty) + (nfe.infNFe.dest.enderDest.cPais.HasValue ? "<cPais>" + nfe.infNFe.dest.enderDest.cPais.ToString() + "</cPais>" : "<cPais>1058</cPais>") +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.enderDest.xPais) ? "<xPais>" + nfe.infNFe.dest.enderDest.xPais + "</xPais>" : "<xPais>BRASIL</xPais>") + (ValidacoesU.EhStrValida(nfe.infNFe.dest.enderDest.fone) ? "<fone>" + nfe.infNFe.dest.enderDest.fone + "</fone>" : string.Empty) + "</enderDest><indIEDest>" +
                nfe.infNFe.dest.indIEDest.ToString() + "</indIEDest>" + (ValidacoesU.EhStrValida(nfe.infNFe.dest.IE) && nfe.infNFe.dest.CNPJ != string.Empty ? "<IE>" + nfe.infNFe.dest.IE + "</IE>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.dest.email) ? "<email>" + nfe.infNFe.dest.email + "</email>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.idEstrangeiro) ? "<idEstrangeiro>" + nfe.infNFe.dest.idEstrangeiro + "</idEstrangeiro>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.ISUF) ? "<ISUF>" + nfe.infNFe.dest.ISUF + "</ISUF>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.dest.IM) ? "<IM>" + nfe.infNFe.dest.IM + "</IM>" : string.Empty) + "</dest>";
        }

        /// <summary>
        /// Grupo 04 - Documentos que podem ser acessados via XML
        /// </summary>
        /// <param name="autAtual"></param>
        private void TAG04_PrepararDadosAutXML(int autAtual)
        {
            // Appends one autXML entry for the given index without clearing the field first, so
            // calling twice for the same index writes the entry twice. The index must lie within
            // autXML. CNPJ is used when it is valid; otherwise CPF is used.
            Controle.DadosAutXML = Controle.DadosAutXML + "<autXML>" + (ValidacoesU.EhStrValida(nfe.infNFe.autXML[autAtual].CNPJ) ? "<CNPJ>" + nfe.infNFe.autXML[autAtual].CNPJ + "</CNPJ>" : "<CPF>" + nfe.infNFe.autXML[autAtual].CPF + "</CPF>") + "</autXML>";
        }

        /// <summary>
        /// Grupo 05 - Identificação do Local de Retirada
        /// </summary>
        private void TAG05_PrepararDadosRetirada()
        {
            // The pickup fragment replaces DadosRetirada. CNPJ is preferred over CPF. Each
            // optional tag, including cPais, is left out when it is blank or missing, and unlike
            // the recipient there is no country default.
            Controle.DadosRetirada = "<retirada>" + (ValidacoesU.EhStrValida(nfe.infNFe.retirada.CNPJ) ? "<CNPJ>" + nfe.infNFe.retirada.CNPJ + "</CNPJ>" : "<CPF>" + nfe.infNFe.retirada.CPF + "</CPF>") +
                (ValidacoesU.EhStrValida(nfe.infNFe.retirada.xNome) ? "<xNome>" + nfe.infNFe.retirada.xNome + "</xNome>" : string.Empty) + "<xLgr>" + nfe.infNFe.retirada.xLgr + "</xLgr><nro>" + nfe.infNFe.retirada.nro + "</nro>" +
                (ValidacoesU.EhStrValida(nfe.infNFe.retirada.xCpl) ? "<xCpl>" + nfe.infNFe.retirada.xCpl + "</xCpl>" : string.Empty) + "<xBairro>" + nfe.infNFe.retirada.xBairro + "</xBairro><cMun>" + nfe.infNFe.retirada.cMun + "</cMun>" +
                "<xMun>" + nfe.infNFe.retirada.xMun + "</xMun><UF>" + nfe.infNFe.retirada.UF + "</UF>" +
                (ValidacoesU.EhStrValida(nfe.infNFe.retirada.CEP) ? "<CEP>" + nfe.infNFe.retirada.CEP + "</CEP>" : string.Empty) + (nfe.infNFe.retirada.cPais.HasValue ? "<cPais>" + nfe.infNFe.retirada.cPais.ToString() + "</cPais>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.retirada.xPais) ? "<xPais>" + nfe.infNFe.retirada.xPais + "</xPais>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.retirada.fone) ? "<fone>" + nfe.infNFe.retirada.fone + "</fone>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.retirada.email) ? "<email>" + nfe.infNFe.retirada.email + "</email>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.retirada.IE) ? "<IE>" + nfe.infNFe.retirada.IE + "</IE>" : string.Empty) + "</retirada>";
        }

        /// <summary>
        /// Grupo 06 - Identificação do Local de Entrega
        /// </summary>
        private void TAG06_PrepararDadosEntrega()
        {
            // Uses the same layout and rules as pickup, but writes to DadosEntrega.
            Controle.DadosEntrega = "<entrega>" + (ValidacoesU.EhStrValida(nfe.infNFe.entrega.CNPJ) ? "<CNPJ>" + nfe.infNFe.entrega.CNPJ + "</CNPJ>" : "<CPF>" + nfe.infNFe.entrega.CPF + "</CPF>") +
                (ValidacoesU.EhStrValida(nfe.infNFe.entrega.xNome) ? "<xNome>" + nfe.infNFe.entrega.xNome + "</xNome>" : string.Empty) + "<xLgr>" + nfe.infNFe.entrega.xLgr + "</xLgr><nro>" + nfe.infNFe.entrega.nro + "</nro>" +
                (ValidacoesU.EhStrValida(nfe.infNFe.entrega.xCpl) ? "<xCpl>" + nfe.infNFe.entrega.xCpl + "</xCpl>" : string.Empty) + "<xBairro>" + nfe.infNFe.entrega.xBairro + "</xBairro><cMun>" + nfe.infNFe.entrega.cMun + "</cMun>" +
                "<xMun>" + nfe.infNFe.entrega.xMun + "</xMun><UF>" + nfe.infNFe.entrega.UF + "</UF>" + (ValidacoesU.EhStrValida(nfe.infNFe.entrega.CEP) ? "<CEP>" + nfe.infNFe.entrega.CEP + "</CEP>" : string.Empty) +
                (nfe.infNFe.entrega.cPais.HasValue ? "<cPais>" + nfe.infNFe.entrega.cPais.ToString() + "</cPais>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.entrega.xPais) ? "<xPais>" + nfe.infNFe.entrega.xPais + "</xPais>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.entrega.fone) ? "<fone>" + nfe.infNFe.entrega.fone + "</fone>" : string.Empty) +
                (ValidacoesU.EhStrValida(nfe.infNFe.entrega.email) ? "<email>" + nfe.infNFe.entrega.email + "</email>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.entrega.IE) ? "<IE>" + nfe.infNFe.entrega.IE + "</IE>" : string.Empty) + "</entrega>";
        }
        /// <summary>
        /// Grupo 07 - Documento fiscal referenciado
        /// </summary>
        /// <param name="autAtual"></param>
        private void TAG07_PrepararDadosNFref(int autAtual)
        {
            // Appends one entry per call to DadosNFref. The refNFe, refNF, refNFP and refECF
            // helpers all share this accumulator, so entries appear in the order the calls are
            // made. The index must lie within NFref.
            Controle.DadosNFref = Controle.DadosNFref + "<NFref><refNFe>" + nfe.infNFe.ide.NFref[autAtual].refNFe + "</refNFe></NFref>";
        }
        /// <summary>
        /// Grupo 08 - Documento fiscal referenciado
        /// </summary>
        /// <param name="autAtual"></param>
        private void TAG08_PrepararDados_RefNF(int autAtual)
        {
            // Writes the refNF subgroup of the indexed reference. Every field is written as held,
            // with no optional tags.
            Controle.DadosNFref = Controle.DadosNFref + "<NFref><refNF><cUF>" + nfe.infNFe.ide.NFref[autAtual].refNF.cUF + "</cUF><AAMM>" + nfe.infNFe.ide.NFref[autAtual].refNF.AAMM + "</AAMM><CNPJ>" +
                                                        nfe.infNFe.ide.NFref[autAtual].refNF.CNPJ + "</CNPJ><mod>" + nfe.infNFe.ide.NFref[autAtual].refNF.mod + "</mod><serie>" + nfe.infNFe.ide.NFref[autAtual].refNF.serie + "</serie><nNF>" + nfe.infNFe.ide.NFref[autAtual].refNF.nNF + "</nNF></refNF></NFref>";
        }
        /// <summary>
        /// Grupo 09 - Documento fiscal referenciado
        /// </summary>
        /// <param name="autAtual"></param>
        private void TAG09_PrepararDadosRefNFP(int autAtual)
        {
            // Works like refNF, but writes CNPJ when it is valid and otherwise CPF, and adds IE.
            Controle.DadosNFref = Controle.DadosNFref + "<NFref><refNFP><cUF>" + nfe.infNFe.ide.NFref[autAtual].refNFP.cUF + "</cUF><AAMM>" + nfe.infNFe.ide.NFref[autAtual].refNFP.AAMM +
                                                        "</AAMM>" + (ValidacoesU.EhStrValida(nfe.infNFe.ide.NFref[autAtual].refNFP.CNPJ) ? "<CNPJ>" + nfe.infNFe.ide.NFref[autAtual].refNFP.CNPJ + "</CNPJ>" : "<CPF>" + nfe.infNFe.ide.NFref[autAtual].refNFP.CPF + "</CPF>") + "<IE>" + nfe.infNFe.ide.NFref[autAtual].refNFP.IE +
                                                        "</IE><mod>" + nfe.infNFe.ide.NFref[autAtual].refNFP.mod + "</mod><serie>" + nfe.infNFe.ide.NFref[autAtual].refNFP.serie + "</serie><nNF>" + nfe.infNFe.ide.NFref[autAtual].refNFP.nNF + "</nNF></refNFP></NFref>";
        }
        /// <summary>
        /// Grupo 10 - Documento fiscal referenciado
        /// </summary>
        /// <param name="autAtual"></param>
        private void TAG10_PrepararDadosRefECF(int autAtual)
        {
            // The ECF variant carries only the model, the ECF number and nCOO.
            Controle.DadosNFref = Controle.DadosNFref + "<NFref><refECF><mod>" + nfe.infNFe.ide.NFref[autAtual].refECF.mod + "</mod><nECF>" + nfe.infNFe.ide.NFref[autAtual].refECF.nECF + "</nECF><nCOO>" + nfe.infNFe.ide.NFref[autAtual].refECF.nCOO + "</nCOO></refECF></NFref>";
        }
        #endregion

    }
}
