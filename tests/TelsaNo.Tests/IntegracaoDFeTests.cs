/*
 * Drives the fiscal library's emission, rejection, contingency and query paths against a local
 * issuing server, which is started for each test on a free port. InitializeAsync starts that
 * server and points both of IntegracaoS's static service URLs at it. DisposeAsync restores the
 * culture and both URLs before stopping the server. StartObj and Config build the library objects
 * with the same company settings, Preencher fills a one-item cash sale through the OBJ steps, and
 * Emitir sends it. Evento reads the event result of the first returned document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DalteLix.Fiscal;
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Negocio;
using DalteLix.Fiscal.Util;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The library's remote paths that the app's jobs don't reach (rejections, contingency, a filled nfe)
    /// against the stand-in issuing service, called as NFCeService does.
    /// </summary>
    public class IntegracaoDFeTests : IAsyncLifetime
    {
        const string Cnpj = "11222333000181";
        const string EmpPK = "TELSANO-PARCEIRO-0001";
        const string EmpCK = "telsano-chave-acesso-0001";

        /// <summary>
        /// Captured at construction so that DisposeAsync can put back the static culture and URLs
        /// that this class changes.
        /// </summary>
        readonly CultureInfo culturaAnterior = CultureInfo.CurrentCulture;
        readonly string urlProducaoAnterior = IntegracaoS.UrlProducao, urlHomologacaoAnterior = IntegracaoS.UrlHomologacao;
        WebApplication servidor;

        public IntegracaoDFeTests()
        {
            // The phone's culture: the library reads decimals from XML as pt-BR (ConversoesU.ParaDec).
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        }

        public async Task InitializeAsync()
        {
            // A free port for each test keeps the servers of separate test instances from
            // colliding.
            string endereco = "http://127.0.0.1:" + AmbienteTelefone.PortaLivre();
            servidor = await TelsaNo.Server.Servidor.IniciarAsync(endereco);
            // Both environments point at the same local endpoint, so the URL is reached whichever
            // environment the library chooses.
            IntegracaoS.UrlProducao = IntegracaoS.UrlHomologacao = endereco + "/invoicy/arecepcao.aspx?wsdl";
        }

        public async Task DisposeAsync()
        {
            CultureInfo.CurrentCulture = culturaAnterior;
            IntegracaoS.UrlProducao = urlProducaoAnterior;
            IntegracaoS.UrlHomologacao = urlHomologacaoAnterior;
            await servidor.StopAsync();
            await servidor.DisposeAsync();
        }

        // NFCeService.StartObj(65)
        static GerenciaIntegracaoDFe StartObj(string chaveAcesso = EmpCK)
        {
            // The arguments are the same as in Config, except that the access key can vary and the
            // certificate slot is null.
            return new GerenciaIntegracaoDFe(EnumeradoresU.TipoAmbiente.Homologacao, "0", Cnpj, EmpPK, chaveAcesso, "000001", "CSC-TESTE", null, null, 65,
                EnumeradoresU.QrCodeTamanho.Tres, 0, 0, 40, "SelberixAppEntregas", "1.0.0", "4.00");
        }

        static Configuracoes Config(X509Certificate2 certificado = null)
        {
            // The certificate goes in the slot that StartObj leaves null, and the contingency test
            // passes one here so the reloaded note can be signed.
            return new Configuracoes(EnumeradoresU.TipoAmbiente.Homologacao, "0", Cnpj, EmpPK, EmpCK, "000001", "CSC-TESTE", certificado, null, 65,
                EnumeradoresU.QrCodeTamanho.Tres, 0, 0, 40, "SelberixAppEntregas", "1.0.0", "4.00");
        }

        // The OBJ steps of NFCeService.EmitirNFe for one cash sale without an identified customer.
        static void Preencher(GerenciaIntegracaoDFe docDFe, int serie, long nNF, int tpEmis = 1, DateTime? dhCont = null, string xJust = null, string infCpl = "Pedido: 555")
        {
            docDFe.OBJ01_IniciarDadosDaEmpresa("GAS EXEMPLO LTDA", "0620001230045", 1, "RUA A", "100", "CENTRO", 3106200, "BELO HORIZONTE", "MG", "30110000", "GAS EXEMPLO LTDA", "", "31999990000");
            // The tpEmis, dhCont and xJust values pass through unchanged. The offline tests use 9
            // with a contingency time and a reason, while a normal sale uses 1 and nulls.
            docDFe.OBJ02_IniciarDadosNFe(31, "Venda", serie, nNF, DateTime.Now, null, 3106200, 1, 1, 1, tpEmis, 0, 1, 5, dhCont, xJust);
            docDFe.OBJ04_AdicionarProduto("1", "SEM GTIN", "GAS LP P13", "27111910", "5405", "UN", 1m, 110m, 110m, "SEM GTIN", "UN", 1m, 110m, 1, "", "", "0600100");
            docDFe.OBJ05_ICMS60(0, null, null, null, null, null, null, null, null, null, null, null);
            docDFe.OBJ06_COFINSNT("04");
            docDFe.OBJ09_PISNT("04");
            docDFe.OBJ11_ICMSTot(0, 0, 0, 0, 0, 0, 0, 0, 110m, 0, 0, 0, 0, 0, 0, 0, 0, 0, 110m, 0, null, null, null, 0, 0, 0, 0, 0, 0);
            docDFe.OBJ12_Transporta(9, "", "", "", "", "", "", "");
            docDFe.OBJ19_Pag(0, "01", 110m, 0, null, null, null, "");
            docDFe.OBJ20_InfAdic("", infCpl);
            docDFe.OBJ23_2_NOVO_UrlQRCode();
            // Checks the return code left after the last step, the QR-code URL step, before
            // anything is sent.
            Assert.Equal("1", docDFe.RetornoM.Codigo);
        }

        static async Task<GerenciaIntegracaoDFe> Emitir(int serie, long nNF, string chaveAcesso = EmpCK)
        {
            GerenciaIntegracaoDFe docDFe = StartObj(chaveAcesso);
            Preencher(docDFe, serie, nNF);
            await docDFe.FNC01_EmitirAsync();
            // A "1" here only means the call completed. Rejections show up in MensagemItem and the
            // event codes, as the tests below check.
            Assert.Equal("1", docDFe.RetornoM.Codigo);
            return docDFe;
        }

        /// <summary>
        /// Only the first returned document is read. Tests that need several documents, such as the
        /// range query, go through Documentos directly.
        /// </summary>
        static RetEvento Evento(GerenciaIntegracaoDFe docDFe) => docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento;

        [Fact]
        public async Task EComercialNoTexto_AutorizadoComOTextoInteiro()
        {
            GerenciaIntegracaoDFe docDFe = StartObj();
            Preencher(docDFe, 9, 1, infCpl: "Pedido: 555 & 556");
            await docDFe.FNC01_EmitirAsync();

            Assert.True(docDFe.RetornoM.Codigo == "1", docDFe.RetornoM.Descricao);
            Assert.Equal("100", Evento(docDFe).Situacao.SitCodigo);
            // The stored XML is fetched from DocXMLDownload, and the ampersand must appear escaped
            // as &amp; with the whole text kept.
            Assert.Contains("<infCpl>Pedido: 555 &amp; 556</infCpl>", new System.Net.Http.HttpClient().GetStringAsync(Evento(docDFe).DocXMLDownload).Result);
        }

        [Fact]
        public void MontarXml_IssqnSemMunicipioNemPais_TransportadoraDaUltimaChamada()
        {
            GerenciaIntegracaoDFe docDFe = StartObj();
            Preencher(docDFe, 9, 2);
            // ISSQN is given a municipality code and no country code, yet the expected XML carries
            // cPais 1058.
            docDFe.OBJ08_ISSQN(110m, 2m, 2.2m, 3106200, "14.01", 1, "1401", "", 2);
            docDFe.OBJ12_Transporta(0, "11222333000181", "", "TRANSPORTES A", "", "", "", "MG");
            // The second carrier replaces the first, so only TRANSPORTES B must appear in
            // transporta.
            docDFe.OBJ12_Transporta(0, "45997418000153", "", "TRANSPORTES B", "", "", "", "MG");

            string xml = docDFe.TAG26_RetornarDadosXml();
            Assert.Contains("<cServico>1401</cServico><cPais>1058</cPais><nProcesso>", xml);
            Assert.Contains("<transporta><CNPJ>45997418000153</CNPJ><xNome>TRANSPORTES B</xNome><UF>MG</UF></transporta>", xml);
        }

        [Fact]
        public void NotaCarregadaDoXml_IniciarDadosDeNovoMantemAChaveDoXml()
        {
            GerenciaIntegracaoDFe offline = StartObj();
            Preencher(offline, 7, 42, 9, DateTime.Now.AddMinutes(-5), "Sem conexao com a internet");

            GerenciaIntegracaoDFe docDFe = new GerenciaIntegracaoDFe(offline.TAG26_RetornarDadosXml(), Config());
            // Calling the init again on a note loaded from XML must keep the loaded Id, cDV and
            // tpEmis 9 rather than rebuild them from these arguments.
            docDFe.OBJ02_IniciarDadosNFe(31, "Venda", 7, 42, DateTime.Now, null, 3106200);

            Assert.Equal("1", docDFe.RetornoM.Codigo);
            Assert.Equal((offline.nfe.infNFe.Id, offline.nfe.infNFe.ide.cDV, 9), (docDFe.nfe.infNFe.Id, docDFe.nfe.infNFe.ide.cDV, docDFe.nfe.infNFe.ide.tpEmis));
        }

        [Fact]
        public async Task ChaveDeAcessoErrada_Codigo173ENadaGuardado()
        {
            // Emitir still sees code "1" at the top level. The wrong key shows up as message code
            // 173 with no documents, and a later query of series 5 finds nothing stored.
            GerenciaIntegracaoDFe docDFe = await Emitir(5, 1, "chave-de-acesso-errada");

            Assert.Equal("173", docDFe.RetornoM.MensagemItem.Codigo);
            Assert.Empty(docDFe.RetornoM.MensagemItem.Documentos);

            GerenciaIntegracaoDFe consulta = StartObj();
            await consulta.FNC04_ConsultarNotaAsync(5);
            Assert.Empty(consulta.RetornoM.MensagemItem.Documentos);
        }

        [Fact]
        public async Task NumeroJaUsado_RejeitadoPelaSefazENaoPodeSerInutilizado()
        {
            await Emitir(6, 50);
            // The second send of series 6, number 50, keeps message code 100 but its event carries
            // 204 and an empty protocol.
            GerenciaIntegracaoDFe docDFe = await Emitir(6, 50);

            Assert.Equal("100", docDFe.RetornoM.MensagemItem.Codigo);
            Assert.Equal("204", Evento(docDFe).Situacao.SitCodigo);
            Assert.Empty(Evento(docDFe).DocProtocolo);

            // NFCeService then voids the rejected number, which the service refuses because it is in use.
            await docDFe.FNC06_InutilizarNumeroAsync(6, 50, 50, "Numeracao nao utilizada");
            // Voiding the same number is then refused by the server with event code 241.
            Assert.Equal("241", Evento(docDFe).Situacao.SitCodigo);
        }

        [Fact]
        public async Task ContingenciaOffline_AssinaInutilizaAReferenciaEEmiteANota()
        {
            // A self-signed certificate is made in memory, exported as a PFX with password "1234",
            // loaded back through the library, and its file deleted at once.
            string pfx = Path.Combine(Path.GetTempPath(), "telsano-teste-" + Guid.NewGuid().ToString("N") + ".pfx");
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest pedido = new CertificateRequest("CN=GAS EXEMPLO LTDA:" + Cnpj, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 gerado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    File.WriteAllBytes(pfx, gerado.Export(X509ContentType.Pfx, "1234"));
            }
            Tuple<bool, string, X509Certificate2> certificado = CertificadoDigital.CarregarCertificado(pfx, "1234");
            File.Delete(pfx);
            // Item1 reports whether loading succeeded, and Item2 carries the message shown when it
            // did not.
            Assert.True(certificado.Item1, certificado.Item2);

            // The note made offline (tpEmis 9) and kept as XML; number 40 was being sent when the line dropped.
            GerenciaIntegracaoDFe offline = StartObj();
            Preencher(offline, 7, 41, 9, DateTime.Now.AddMinutes(-5), "Sem conexao com a internet");
            string xmlOffline = offline.TAG26_RetornarDadosXml();

            GerenciaIntegracaoDFe docDFe = new GerenciaIntegracaoDFe(xmlOffline, Config(certificado.Item3));
            // Rebuilding the QR URL on the note loaded with a certificate also puts an XML-DSig
            // Signature into its XML.
            docDFe.OBJ23_2_NOVO_UrlQRCode();
            Assert.Equal("1", docDFe.RetornoM.Codigo);
            Assert.Contains("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">", docDFe.TAG26_RetornarDadosXml());

            // Series 7, number 40 is the reference number to void before the offline note 41 is
            // sent.
            await docDFe.FNC03_EmitirNFeContingenciaOffline(7, 40);

            Assert.True(docDFe.RetornoM.Codigo == "1", docDFe.RetornoM.Descricao);
            Assert.Equal("100", Evento(docDFe).Situacao.SitCodigo);
            // The event's key is the note's Id without its first three characters.
            Assert.Equal(offline.nfe.infNFe.Id.Substring(3), Evento(docDFe).DocChaAcesso);

            GerenciaIntegracaoDFe consulta = StartObj();
            await consulta.FNC04_ConsultarNotaAsync(7, 40, 41);
            // The range query for 40 to 41 must list 41 with code 100 first, then 40 with code
            // 102.
            Assert.Equal(new[] { "41:100", "40:102" }, consulta.RetornoM.MensagemItem.Documentos.Select(d => d.Documento.RetConsulta.DocNumero + ":" + d.Documento.RetConsulta.DocSitCodigo));
        }

        [Fact]
        public async Task EmitirDeUmaNfePreenchida_FluxoNovoAutoriza()
        {
            nfe nota = new nfe
            {
                infNFe = new infNFe
                {
                    emit = new emit
                    {
                        xNome = "GAS EXEMPLO LTDA", IE = "0620001230045", CRT = 1,
                        enderEmit = new enderEmit { xLgr = "RUA A", nro = "100", xBairro = "CENTRO", cMun = 3106200, xMun = "BELO HORIZONTE", UF = "MG", CEP = "30110000" }
                    },
                    ide = new ide { cUF = 31, natOp = "Venda", mod = 65, serie = 8, nNF = 3, dhEmi = DateTimeOffset.Now, cMunFG = 3106200, idDest = 1, indFinal = 1, indPres = 1, tpEmis = 1, finNFe = 2, tpImp = 4, indIntermed = 0 },
                    det = new List<det>
                    {
                        new det
                        {
                            nItem = 1,
                            prod = new prod { cProd = "1", cEAN = "SEM GTIN", xProd = "GAS LP P13", NCM = "27111910", CEST = "0600100", CFOP = "5405", uCom = "UN", qCom = 1m, vUnCom = 110m, vProd = 110m, cEANTrib = "SEM GTIN", uTrib = "UN", qTrib = 1m, vUnTrib = 110m, indTot = 1 },
                            imposto = new imposto { ICMS = new ICMS60 { orig = 0, CST = "60" }, PIS = new PISNT { CST = "04" }, COFINS = new COFINSNT { CST = "04" } }
                        }
                    },
                    total = new total { ICMSTot = new ICMSTot { vProd = 110m, vNF = 110m } },
                    transp = new transp { modFrete = 9 },
                    pag = new pag { detPag = new List<detPag> { new detPag { indPag = 0, tPag = "01", vPag = 110m } } },
                    infAdic = new infAdic { infCpl = "Pedido: 556" }
                }
            };

            GerenciaIntegracaoDFe docDFe = new GerenciaIntegracaoDFe(nota, Config());
            // This path takes the filled nfe object directly instead of the OBJ step calls.
            await docDFe.GerenciaIntegracaoDfeAsync_COM_NOVO_FluxoDePreenchimento();

            Assert.Equal("1", docDFe.RetornoM.Codigo);
            Assert.Equal("100", Evento(docDFe).Situacao.SitCodigo);
            // The key begins with cUF 31, the year and month as yyMM, the CNPJ, model 65, series
            // 008, number 000000003 and then 1, the tpEmis value.
            Assert.StartsWith("31" + DateTime.Now.ToString("yyMM") + Cnpj + "650080000000031", Evento(docDFe).DocChaAcesso);
        }
    }
}
