/*
 * Asks a remote integration service for an issued document by series and number, then rebuilds the
 * local document model from the XML it returns. FNC07_PrepararSegundaViaAsync sends the query and
 * loops over the returned documents, calling XML01 for each one that carries XML. XML01 runs the
 * XML02 to XML20 tag readers in a fixed order, then TAG25 and copies Controle.DadosXML into
 * RetornoM.xmlMontadaSegundaVia. The steps share state through RetornoM, Controle, Configuracoes
 * and nfe instead of parameters. Each tag reader takes values from one block of the XML, falls
 * back to defaults for absent or non-numeric fields, and passes them to an OBJ method.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.Threading.Tasks;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Leaves its result in RetornoM and nfe.RetornoM instead of returning it. A failure inside
        /// the request or the parsing loop never leaves this method as an exception; it becomes a
        /// code and message on RetornoM.
        /// </summary>
        public async Task FNC07_PrepararSegundaViaAsync(int serie, long numero)
        {

            // A fresh RetornoM is created on each call, so nothing from an earlier call remains in
            // it.
            RetornoM = new RetornoM();
            try
            {
                // NumeroInicial and NumeroFinal both get numero, so the query covers a range of
                // one number within the given series. CnpjEmissor fills both the company and the
                // emitter CNPJ fields, and the key and date filters go as empty elements.
                string consulta = "<Consulta><ModeloDocumento>" + this.Configuracoes.Modelo
                                      + "</ModeloDocumento>" + "<Versao>" + this.Configuracoes.Versao + "</Versao>"
                                      + "<tpAmb>" + ((int) this.Configuracoes.TipoAmbiente) + "</tpAmb>"
                                      + "<CnpjEmpresa>" + this.Configuracoes.CnpjEmissor + "</CnpjEmpresa>"
                                      + "<CnpjEmissor>" + this.Configuracoes.CnpjEmissor + "</CnpjEmissor>"
                                      + "<NumeroInicial>" + numero.ToString() + "</NumeroInicial>"
                                      + "<NumeroFinal>" + numero.ToString() + "</NumeroFinal>"
                                      + "<Serie>" + serie.ToString() + "</Serie>"
                                      + "<ChaveAcesso/><DataEmissaoInicial/><DataEmissaoFinal/><dhUF/><EmitidoRecebido/><StatusDocumento/></Consulta>";

                // Every option is set to "S". The loop below reads DocXML from each returned
                // document, which is what XMLCompleto asks for.
                string parametros = "<ParametrosConsulta>"
                                    + "<Situacao>S</Situacao>"
                                    + "<XMLCompleto>S</XMLCompleto>"
                                    + "<XMLLink>S</XMLLink>"
                                    + "<PFNCBase64>S</PFNCBase64>"
                                    + "<PFNCLink>S</PFNCLink>"
                                    + "<Eventos>S</Eventos>"
                                    + "<TipoImpressao>S</TipoImpressao>"
                                    + "</ParametrosConsulta>";

                IntegracaoS integracaoS = new IntegracaoS();
                // The environment, partner key, access key and timeout come from Configuracoes.
                // The query is sent as TipoComunicacao.Consulta.
                RetornoM = await integracaoS.AbrirComunicaoAsync(this.Configuracoes.TipoAmbiente, consulta,
                    this.Configuracoes.ChaveParceiro, this.Configuracoes.ChaveAcesso, parametros,
                    EnumeradoresU.TipoComunicacao.Consulta, this.Configuracoes.TimeOutComunicacaoInvoicy);

                // Parsing starts only when the outer code is "1" and the message code is "100".
                // Any other pair leaves RetornoM exactly as the service returned it.
                if (RetornoM.Codigo == "1")
                {
                    if (RetornoM.MensagemItem.Codigo == "100")
                    {
                        int indexLista = 0;
                        DocumentosItem listaDocumentosItem;
                        // indexLista counts every document, including skipped ones, so it always
                        // matches the document's position in Documentos, which XML01 uses to find
                        // it again.
                        foreach (DocumentosItem loopVariable in RetornoM.MensagemItem.Documentos)
                        {
                            listaDocumentosItem = loopVariable;
                            // Documents without usable DocXML are skipped. Each parsed document
                            // overwrites RetornoM.xmlMontadaSegundaVia, so the last document
                            // parsed is the one left there.
                            if (ValidacoesU.EhStrValida(listaDocumentosItem.Documento.RetConsulta.DocXML))
                                XML01_NFeXml_Prog_PreencherDadosComXml(indexLista);
                            indexLista++;
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                // A code already set by the service is kept. Only a code that EhStrInvalida
                // rejects is replaced with "-1", so a service code "1" followed by a local
                // exception still reads "1", with the exception text as description.
                RetornoM.Codigo = ValidacoesU.EhStrInvalida(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;
            }
            RetornoM.Resumir();

            // Copies the finished RetornoM onto the nfe object on both the success and the error
            // path.
            this.nfe.RetornoM = RetornoM;
        }


        /// <summary>
        /// Throws with the service description when the code converts to a negative number, such as
        /// "-1" from the catch blocks. Codes of zero or above pass.
        /// </summary>
        private void FNC09_ValidarRetorno(RetornoM retornoM)
        {

            if (ConversoesU.ParaInt(retornoM.Codigo) < 0)
            {
                throw new Exception(retornoM.Descricao);
            }
        }

        /// <summary>
        /// With the default empty xmlCompleto, the XML and key come from the document at indexLista
        /// in RetornoM. With an XML string supplied, the key is taken from that XML and indexLista
        /// is not read.
        /// </summary>
        private void XML01_NFeXml_Prog_PreencherDadosComXml(int indexLista, string xmlCompleto = "")
        {
            // Keeps a reference to the current RetornoM so that it can be put back as RetornoM
            // after the tag steps, on both paths.
            RetornoM resultado = RetornoM;
            try
            {
                // Sets these Controle flags before any tag is read, so each document in the
                // caller's loop starts from the same state.
                Controle.SegundaViaControle = true;
                Controle.CalcularChave = false;
                Controle.ResetarDadosTags(true);

                string xmlCons = "";
                string chave = "";
                if (xmlCompleto.Length == 0)
                {
                    RetConsulta retConsultaAux = RetornoM.MensagemItem.Documentos[indexLista].Documento.RetConsulta;
                    xmlCons = retConsultaAux.DocXML;
                    // Stores the key both in Controle.Chave and in a local copy. The copy is used
                    // later to restore it.
                    chave = Controle.Chave = retConsultaAux.DocChaAcesso;
                }
                else
                {
                    xmlCons = xmlCompleto;
                    chave = Controle.Chave = FuncoesApoioU.CapturarChaveXml(xmlCompleto);
                }

                // The order matters: emit, then ide, then dest and the rest. The dest step tests
                // nfe.infNFe.ide.mod, so moving it above the ide step can change the value that
                // test sees.
                XML02_NFeXml_Prog_PreencherDadosPorTagEmit(xmlCons);
                XML03_NFeXml_Prog_PreencherDadosPorTagIde(xmlCons);
                // Puts back the key captured above after the emit and ide steps have run, so every
                // later tag step sees the source document's key.
                Controle.Chave = chave;
                XML04_NFeXml_Prog_PreencherDadosPorTagDest(xmlCons);
                XML05_NFeXml_Prog_PreencherDadosPorTagDet(xmlCons);
                XML06_NFeXml_Prog_PreencherDadosPorTagICMSTot(xmlCons);
                XML07_NFeXml_Prog_PreencherDadosPorTagsTransporte(xmlCons);
                XML08_NFeXml_Prog_PreencherDadosPorTagCobr(xmlCons);
                XML09_NFeXml_Prog_PreencherDadosPorTagPag(xmlCons);
                XML10_NFeXml_Prog_PreencherDadosPorTagInfAdic(xmlCons);
                XML11_NFeXml_Prog_PreencherDadosPorTagAutXML(xmlCons);
                XML12_NFeXml_Prog_PreencherDadosPorTagRefNFe(xmlCons);
                XML13_NFeXml_Prog_PreencherDadosPorTagRefNF(xmlCons);
                XML14_NFeXml_Prog_PreencherDadosPorTagRefNFP(xmlCons);
                XML15_NFeXml_Prog_PreencherDadosPorTagRefECF(xmlCons);
                XML16_NFeXml_Prog_PreencherDadosPorTagRetirada(xmlCons);
                XML17_NFeXml_Prog_PreencherDadosPorTagEntrega(xmlCons);
                XML18_NFeXml_Prog_PreencherDadosPorTagInfRespTec(xmlCons);
                XML19_NFeXml_Prog_PreencherDadosPorTagInfNFeSupl(xmlCons);
                XML20_NFeXml_Prog_AssinaturaXml(xmlCons);

                // Builds Controle.DadosXML from the filled model, and that result is exposed as
                // xmlMontadaSegundaVia.
                TAG25_PrepararDadosXml();
                RetornoM = resultado;
                RetornoM.xmlMontadaSegundaVia = Controle.DadosXML;
                Controle.SegundaViaControle = false;
            }
            catch (Exception erro)
            {
                // On failure the error goes on the same RetornoM. TAG25 still runs on whatever was
                // filled before the failing tag, and SegundaViaControle is cleared here too. The
                // exception is not rethrown, so the caller's loop moves on to the next document.
                RetornoM = resultado;

                // Same rule as the caller: an existing code is kept and an empty one becomes "-1".
                RetornoM.Codigo = string.IsNullOrEmpty(RetornoM.Codigo) ? "-1" : RetornoM.Codigo;
                RetornoM.Descricao = erro.Message;
                RetornoM.MensagemResumo = erro.Message;
                RetornoM.Retorno = string.Empty;

                TAG25_PrepararDadosXml();

                RetornoM.xmlMontadaSegundaVia = Controle.DadosXML;
                Controle.SegundaViaControle = false;
            }
            RetornoM.Resumir();
        }

        #region Processar XML para banco Tags

        /// <summary>
        /// The emit block is required, and a missing one throws before anything is passed to OBJ01.
        /// Nested values are searched only inside that block, so CNPJ or xNome from other blocks
        /// cannot be picked up.
        /// </summary>
        private void XML02_NFeXml_Prog_PreencherDadosPorTagEmit(string xmlCons)
        {
            string conteudo = string.Empty;
            string tagEmit = string.Empty;

            tagEmit = FuncoesApoioU.ProcurarValorTag(xmlCons, "emit");
            if (string.IsNullOrEmpty(tagEmit)) throw new Exception("Não foi encontrado a tag emit");

            var cnpj = FuncoesApoioU.ProcurarValorTag(tagEmit, "CNPJ");
            var razaoS = FuncoesApoioU.ProcurarValorTag(tagEmit, "xNome");
            var iE = FuncoesApoioU.ProcurarValorTag(tagEmit, "IE");
            conteudo = FuncoesApoioU.ProcurarValorTag(tagEmit, "CRT");
            // A non-numeric or absent value becomes 0. For example, a CRT of "3" gives 3 and an
            // empty CRT gives 0. cMun below uses the same rule but converts to a long.
            var crt = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            var xlgr = FuncoesApoioU.ProcurarValorTag(tagEmit, "xLgr");
            var nro = FuncoesApoioU.ProcurarValorTag(tagEmit, "nro");
            var xbairro = FuncoesApoioU.ProcurarValorTag(tagEmit, "xBairro");
            conteudo = FuncoesApoioU.ProcurarValorTag(tagEmit, "cMun");
            var cmun = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.InteiroLongo)
                ? ConversoesU.ParaLng(conteudo)
                : 0;
            var xmun = FuncoesApoioU.ProcurarValorTag(tagEmit, "xMun");
            var uf = FuncoesApoioU.ProcurarValorTag(tagEmit, "UF");
            var cep = FuncoesApoioU.ProcurarValorTag(tagEmit, "CEP");
            var nomeFantasia = FuncoesApoioU.ProcurarValorTag(tagEmit, "xFant");
            var xcpl = FuncoesApoioU.ProcurarValorTag(tagEmit, "xCpl");
            var fone = FuncoesApoioU.ProcurarValorTag(tagEmit, "fone");

            // The CNPJ read above is not among the values passed to OBJ01.
            OBJ01_IniciarDadosDaEmpresa(razaoS, iE, crt, xlgr, nro, xbairro, cmun, xmun, uf, cep, nomeFantasia,
                xcpl, fone);
            xmun = null;
            xbairro = null;
            nro = null;
            xlgr = null;
            iE = null;
            razaoS = null;
            cnpj = null;
            fone = null;
            xcpl = null;
            nomeFantasia = null;
            cep = null;
            uf = null;
            cmun = crt = 0;
        }

        /// <summary>
        /// Saves Controle.Chave on entry and writes it back after OBJ02, so whatever OBJ02 does to
        /// the key, the method exits with the key it found.
        /// </summary>
        private void XML03_NFeXml_Prog_PreencherDadosPorTagIde(string xmlCons)
        {
            var chaAcesso = Controle.Chave;

            string conteudo = string.Empty;
            string tagIde = string.Empty;

            tagIde = FuncoesApoioU.ProcurarValorTag(xmlCons, "ide");
            // The ide block is required, like emit. A missing one throws and ends the whole XML01
            // run through its catch.
            if (string.IsNullOrEmpty(tagIde)) throw new Exception("Não foi encontrado a tag ide");

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "cUF");
            var cUf = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            var natOp = FuncoesApoioU.ProcurarValorTag(tagIde, "natOp");

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "serie");
            var serie = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "nNF");
            var nNf = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.InteiroLongo)
                ? ConversoesU.ParaLng(conteudo)
                : 0;
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "mod");
            var mod = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            // The model read from the XML replaces Configuracoes.Modelo. This changes the shared
            // configuration, not only this document.
            Configuracoes.Modelo = ConversoesU.ParaDoc(mod);

            // The T between the date and the time is replaced by a space before conversion. dhEmi
            // is converted without the EhData check used for dhSaiEnt, so it is always passed to
            // OBJ02 as a DateTime.
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "dhEmi").Replace("T", " ");
            var dhEmi = ConversoesU.ParaData(conteudo);

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "dhSaiEnt").Replace("T", " ");
            DateTime? dhsaiEnt = null;
            if (ValidacoesU.EhData(conteudo)) dhsaiEnt = ConversoesU.ParaData(conteudo);

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "cMunFG");
            var cmunFG = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "idDest");
            var idDest = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "indFinal");
            var tpindFinal = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "indPres");
            var tpindPres = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                ? ConversoesU.ParaInt(conteudo)
                : 0;

            // tpEmis and finNFe default to 1 when absent or non-numeric, while idDest, indFinal
            // and indPres default to 0.
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "tpEmis");
            var tpEmis = 1;
            if (ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro))
                tpEmis = ConversoesU.ParaInt(conteudo);

            // indIntermed and tpImp stay null when absent, so OBJ02 can tell a missing value from
            // an explicit 0.
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "indIntermed");
            int? indIntermed = null;
            if (ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro))
                indIntermed = ConversoesU.ParaInt(conteudo);

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "finNFe");
            var tpfinNfe = 1;
            if (ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro))
                tpfinNfe = ConversoesU.ParaInt(conteudo);
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "tpImp");
            int? tpImp = null;
            if (ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro))
                tpImp = ConversoesU.ParaInt(conteudo);

            // dhCont gets no T replacement, unlike dhEmi and dhSaiEnt. It stays null unless EhData
            // accepts the raw text.
            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "dhCont");
            DateTime? dhcont = null;
            if (ValidacoesU.EhData(conteudo)) dhcont = ConversoesU.ParaData(conteudo);

            conteudo = FuncoesApoioU.ProcurarValorTag(tagIde, "xJust");
            // An xJust that ValidacoesU.EhStrValida rejects becomes null instead of being passed
            // on as is.
            var xjust = ValidacoesU.EhStrValida(conteudo) ? conteudo : null;


            OBJ02_IniciarDadosNFe(cUf, natOp, serie, nNf, dhEmi, dhsaiEnt, cmunFG, idDest, tpindFinal, tpindPres,
                tpEmis, indIntermed, tpfinNfe, tpImp, dhcont, xjust);
            Controle.Chave = chaAcesso;
            dhsaiEnt = dhcont = null;
            indIntermed = tpImp = null;
            dhEmi = DateTime.MinValue;
            conteudo = natOp = null;
            tpindFinal = tpindPres = tpEmis = tpfinNfe = 0;
            xjust = null;
            idDest = cmunFG = serie = cUf = mod = 0;
            nNf = 0;
        }

        /// <summary>
        /// The dest block is required only when ide.mod is 55. For any other model a missing dest
        /// is allowed, and OBJ03 is not called at all.
        /// </summary>
        private void XML04_NFeXml_Prog_PreencherDadosPorTagDest(string xmlCons)
        {
            string conteudo = string.Empty;
            bool dfDestEhEmpresa;
            string cnpj, cpf, razaoS;
            int indIe;
            string iE, iSuf, xlgr, nro, xbairro;
            long cmun;
            string xmun, uf, cep, email, xcpl, fone;
            string tagDest = string.Empty;

            tagDest = FuncoesApoioU.ProcurarValorTag(xmlCons, "dest");
            if (string.IsNullOrEmpty(tagDest) && nfe.infNFe.ide.mod == 55)
                throw new Exception("Não foi encontrado a tag dest");

            if (!string.IsNullOrEmpty(tagDest))
            {
                cnpj = FuncoesApoioU.ProcurarValorTag(tagDest, "CNPJ");
                cpf = FuncoesApoioU.ProcurarValorTag(tagDest, "CPF");
                razaoS = FuncoesApoioU.ProcurarValorTag(tagDest, "xNome");
                iE = FuncoesApoioU.ProcurarValorTag(tagDest, "IE");
                iSuf = FuncoesApoioU.ProcurarValorTag(tagDest, "ISUF");
                xlgr = FuncoesApoioU.ProcurarValorTag(tagDest, "xLgr");
                nro = FuncoesApoioU.ProcurarValorTag(tagDest, "nro");
                xbairro = FuncoesApoioU.ProcurarValorTag(tagDest, "xBairro");
                xmun = FuncoesApoioU.ProcurarValorTag(tagDest, "xMun");
                uf = FuncoesApoioU.ProcurarValorTag(tagDest, "UF");
                cep = FuncoesApoioU.ProcurarValorTag(tagDest, "CEP");
                email = FuncoesApoioU.ProcurarValorTag(tagDest, "email");
                xcpl = FuncoesApoioU.ProcurarValorTag(tagDest, "xCpl");
                fone = FuncoesApoioU.ProcurarValorTag(tagDest, "fone");

                // The recipient counts as a company only when a non-empty CNPJ is present.
                // Otherwise the CPF read above is the identifier passed along.
                dfDestEhEmpresa = !string.IsNullOrEmpty(cnpj);
                conteudo = FuncoesApoioU.ProcurarValorTag(tagDest, "cMun");
                // cMun is checked as an int but stored in a long. A value that fits a long but not
                // an int falls back to 0.
                cmun = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                    ? ConversoesU.ParaInt(conteudo)
                    : 0;
                // indIEDest falls back to 0 when absent or non-numeric.
                conteudo = FuncoesApoioU.ProcurarValorTag(tagDest, "indIEDest");
                indIe = ValidacoesU.EhNum(conteudo, EnumeradoresU.TipoConversao.Inteiro)
                    ? ConversoesU.ParaInt(conteudo)
                    : 0;


                OBJ03_IniciarDadosDestinatario(dfDestEhEmpresa, cnpj, cpf, razaoS, indIe, iE, iSuf, xlgr, nro,
                    xbairro, cmun, xmun, uf, cep, email, xcpl, fone);
            }
            //nulls
            conteudo = null;
            dfDestEhEmpresa = false;
            cmun = indIe = 0;
            xmun = null;
            xbairro = null;
            nro = null;
            xlgr = null;
            iSuf = null;
            iE = null;
            razaoS = null;
            cpf = null;
            cnpj = null;
            email = null;
            fone = null;
            xcpl = null;
            cep = null;
            uf = null;
        }

        #endregion
    }
}
