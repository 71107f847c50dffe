using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SQLite;
using CupomModel = TelsaNo.NFCe.Model.CupomModel;
using Local = TelsaNo.NFCe.Model;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The fiscal jobs from the phone: fiscal setup, NFC-e and NF-e at delivery, boleto, promissory
    /// note and the completed deliveries' QR menu, against the stand-in servers and the capture printer.
    /// </summary>
    public class FiscalTests : AmbienteTelefone
    {
        /// <summary>
        /// The one printer the phone offers in its picker; the same name also names the capture
        /// file under the data folder.
        /// </summary>
        const string Impressora = "Impressora1";

        /// <summary>
        /// Besides the printer, the phone gets the running SMTP receiver's port, so that mail it
        /// sends lands in ReceptorSmtp.Mensagens, and a fixed GPS position.
        /// </summary>
        Telefone LigarComImpressora() => Ligar(o =>
        {
            o.Impressoras = new List<string> { Impressora };
            o.PortaSmtp = ReceptorSmtp.Porta;
            o.Latitude = -19.92;
            o.Longitude = -43.94;
        });

        /// <summary>
        /// Tests read this file by offset: they remember its length before an action and treat the
        /// bytes after that length as the output of that action.
        /// </summary>
        string Captura => Path.Combine(Pasta, "impressoras", Impressora + ".bin");

        string TextoImpresso(long desde = 0)
        {
            // No file yet means nothing has been printed, so this gives an empty array and the
            // text is empty.
            var bytes = File.Exists(Captura) ? File.ReadAllBytes(Captura) : new byte[0];
            // Latin-1 maps each byte to exactly one char, so a byte offset from TamanhoCaptura is
            // also a valid string index. A desde larger than the file's length would throw.
            return Encoding.Latin1.GetString(bytes, (int)desde, bytes.Length - (int)desde);
        }

        /// <summary>
        /// Is 0 before the first print, so an "antes" taken then makes TextoImpresso(antes) return
        /// everything printed afterwards.
        /// </summary>
        long TamanhoCaptura => File.Exists(Captura) ? new FileInfo(Captura).Length : 0;

        List<CupomModel> CuponsNoTelefone()
        {
            // Opens the database file the phone keeps in its data folder; the true argument is
            // sqlite-net's storeDateTimeAsTicks flag.
            using (var banco = new SQLiteConnection(Path.Combine(Pasta, "DataBase", "RennonorNFCe.db3"), true))
                return banco.Table<CupomModel>().ToList();
        }

        /// <summary>
        /// Returns the server's live object, not a copy, so setting its properties changes what the
        /// server answers from then on. Single throws when the id is missing or appears twice.
        /// </summary>
        static Entregas NoServidor(int id)
        {
            // Takes the same lock on the seed that the server's handlers take before touching its
            // lists.
            lock (Seed.Atual)
                return Seed.Atual.Entregas.Single(e => e.Id == id);
        }

        static DadosFiscaisModel DadosFiscais(int pedido)
        {
            // The most recently added row for the order, or null when the server has none.
            lock (Seed.Atual)
                return Seed.Atual.DadosFiscais.LastOrDefault(d => d.Pedido == pedido);
        }

        string XmlNoEmissor(string chave) => new HttpClient().GetStringAsync(Endereco + "/invoicy/xml/" + chave).Result;

        /// <summary>Waits (as a user looking at the phone) until the screen shows what is expected.</summary>
        static string EsperarTela(Telefone telefone, string inicio, int segundos = 60)
        {
            // The first check uses "show" without waiting; then each pass waits one second, so at
            // most segundos seconds pass before the assertion decides.
            var tela = telefone.Executar("show");
            for (int i = 0; i < segundos && !Tela(tela).StartsWith(inicio); i++)
                tela = telefone.Executar("wait 1");
            // Fails the test with the last screen seen when the expected page never appeared.
            Assert.StartsWith(inicio, Tela(tela));
            return tela;
        }

        /// <summary>Waits until the printer got something after <paramref name="antes"/> bytes and stopped.</summary>
        void EsperarImpressao(Telefone telefone, long antes, int segundos = 90)
        {
            // Starts at -1 so that the first poll can never count as "stopped".
            long visto = -1;
            for (int i = 0; i < segundos; i++)
            {
                telefone.Executar("wait 1");
                long agora = TamanhoCaptura;
                // Returns only when the file has grown past antes and kept the same size across
                // two polls one second apart. For example, with antes = 1000 and sizes 1000, 1800,
                // 2400, 2400, it returns on the fourth poll.
                if (agora > antes && agora == visto)
                    return;
                visto = agora;
            }
            // Also reached when the file grew but was still changing when the time ran out.
            Assert.Fail("a impressora não recebeu nada");
        }

        /// <summary>The fiscal setup as the courier does it (the first test checks each step).</summary>
        static void ConfigurarFiscal(Telefone telefone)
        {
            // The printer is saved before Atualizar Tabelas, and each "answer" closes the alert
            // that the step before it raised; otherwise Continuar is refused as the first test
            // shows.
            telefone.Executar("tap Configuração Fiscal");
            telefone.Executar("tap Configurar Impressora");
            telefone.Executar("pick pckImpressora " + Impressora);
            telefone.Executar("tap Salvar");
            telefone.Executar("answer");
            telefone.Executar("tap Atualizar Tabelas");
            telefone.Executar("answer");
            Assert.StartsWith("== Entrega: Olá ", Tela(telefone.Executar("tap Continuar")));
        }

        /// <summary>Like icon of a pending row, first gas brand, checklist: the fiscal menu.</summary>
        static void AbrirMenuFiscal(Telefone telefone, string cliente)
        {
            // The row number comes from the current screen, so the same customer can be found
            // again after the list order changes.
            var linha = Linha(telefone.Executar("show"), cliente);
            // "N:iconlike.png" taps the like icon inside row N; "select 0" then picks the first
            // gas brand offered.
            telefone.Executar("tap " + linha + ":iconlike.png");
            telefone.Executar("select 0");
            Assert.StartsWith("== MenuFiscalView ==", Tela(telefone.Executar("tap CONTINUAR")));
        }

        static int Linha(string tela, string cliente)
        {
            // Matches a whole line of the form "[n] label: NAME"; the name is escaped and \r is
            // optional, so the match works with either line ending.
            var m = Regex.Match(tela, @"\[(\d+)\] label: " + Regex.Escape(cliente) + "\r?\n");
            Assert.True(m.Success, cliente + " não está na lista");
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void ConfiguracaoFiscal_ImpressoraETabelas_RecusaSemImpressoraImprimeTesteEBaixaAsTabelas()
        {
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                // Right after login, the fiscal page is a notice page and not the delivery list.
                Assert.StartsWith("== AvisoConfiguracao: Configuração Fiscal ==", Tela(telefone.Executar("tap Configuração Fiscal")));

                // Continuing before the tables are downloaded is refused with an alert.
                Assert.Contains("** alerta: Ooosp — Atualize as tabelas e tente novamente!", telefone.Executar("tap Continuar"));
                telefone.Executar("answer");

                var tela = telefone.Executar("tap Configurar Impressora");
                Assert.Contains("picker pckImpressora:   {" + Impressora + "}", tela);
                // Saving without a printer selected is refused.
                Assert.Contains("** alerta: Impressora — Selecione uma Impressora e tente novamente !", telefone.Executar("tap Salvar"));
                telefone.Executar("answer");
                // The refused save printed nothing, so no capture file exists yet.
                Assert.False(File.Exists(Captura));

                telefone.Executar("pick pckImpressora " + Impressora);
                Assert.Contains("** alerta: Cadastro Efetuado — Impressora " + Impressora + " cadastrada com sucesso!", telefone.Executar("tap Salvar"));
                Assert.StartsWith("== AvisoConfiguracao", Tela(telefone.Executar("answer")));
                // The test page sent to the printer on a successful save; its lines are separated
                // by a bare \n.
                Assert.Contains("EMPRESA EXEMPLO - (00) 0000-0000\nIMPRESSORA: " + Impressora + "\nSERIE FISCAL: 21\n", TextoImpresso());

                // One tap downloads the IBPT table and the company, product and NFC-e
                // configuration that the next assertions find on the phone.
                Assert.Contains("** alerta: Info — Arquivo de Configuração Registrado com Sucesso", telefone.Executar("tap Atualizar Tabelas"));
                telefone.Executar("answer");
                Assert.True(File.Exists(Path.Combine(Pasta, "TabelaIBPT.csv")));
                using (var banco = new SQLiteConnection(Path.Combine(Pasta, "DataBase", "RennonorNFCe.db3"), true))
                {
                    Assert.Equal("GAS TELSANO COMERCIO DE GLP LTDA", banco.Table<Local.DadosEmpresaModel>().Single().Nome);
                    Assert.Equal(5, banco.Table<Local.ProdutoModel>().Count());
                    // The partner key stored locally is the key that the server's
                    // ChaveAcessoDoParceiro looks up.
                    Assert.Equal("TELSANO-PARCEIRO-0001", banco.Table<Local.ConfigDMFModel>().Single().EmpPK);
                }

                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("tap Continuar")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void NFCe_NaEntrega_EmiteGuardaEnviaImprimeESegundoConfirmarImprimeSegundaVia()
        {
            // Delivery 9004 belongs to the first customer opened below; changing its products
            // before the phone starts makes that customer's coupon fail on a product missing from
            // the local base.
            NoServidor(9004).Produtos = "1 P13, 1 GELO 5KG";
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                ConfigurarFiscal(telefone);

                AbrirMenuFiscal(telefone, "ANA LUCIA FERREIRA");
                telefone.Executar("toggle chkCupomFiscal");
                var tela = telefone.Executar("tap CONFIRMAR");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.Contains("label lblMensagem: Produto não encontrado na Base Local. Clique em configurações, atualize as tabelas e tente novamente!", tela);
                telefone.Executar("tap OK");
                // After the error, "back" returns to the delivery list without issuing anything.
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("back")));

                AbrirMenuFiscal(telefone, "JOSE CARLOS PEREIRA");
                telefone.Executar("toggle chkCupomFiscal");
                telefone.Executar("tap CONFIRMAR");
                EsperarTela(telefone, "== Avaliacao");

                // Exactly one coupon exists, for the second customer, because the failed attempt
                // stored nothing.
                var cupom = Assert.Single(CuponsNoTelefone());
                // Model 65 with series 21, number 1 and status 100 is what the phone stored for
                // the issued NFC-e.
                Assert.Equal(("50002", 65, 21, 1L, 100), (cupom.Pedido, cupom.Modelo, cupom.Serie, cupom.Numero, cupom.NFCeWS2));
                // Sincronizado true together with the server row checked below shows that the
                // coupon reached the company API.
                Assert.True(cupom.Sincronizado);
                var enviado = DadosFiscais(50002);
                // The server's fiscal row carries the same access key and status, under company
                // 1001.
                Assert.Equal((cupom.Chave, "NFCe", 100, 1001), (enviado.Chave, enviado.TipoDoc, enviado.WS2, enviado.Empresa));
                var xml = XmlNoEmissor(cupom.Chave);
                Assert.Contains("<nNF>1</nNF>", xml);
                Assert.Contains("<qCom>2.00</qCom><vUnCom>110.00</vUnCom>", xml);
                Assert.Contains("<cProd>3</cProd><cEAN>SEM GTIN</cEAN><xProd>AGUA MINERAL 20L</xProd>", xml);
                Assert.Contains("<vNF>235.00</vNF>", xml);
                Assert.Contains("<tPag>17</tPag><vPag>235.00</vPag>", xml);
                // QR: chNFe|2|tpAmb|IdToken, then the SHA-1 (lowercase hex) of that and the branch's CSC.
                var qr = cupom.Chave + "|2|2|1";
                // Convert.ToHexString returns uppercase hex, so it is lowercased here to match the
                // URL that the phone built.
                qr += "|" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(qr + "5E3A9C1B-7D24-4F86-A0B3-2C9D8E7F6A51"))).ToLowerInvariant();
                Assert.Contains("?p=" + qr + "]]></qrCode>", xml);

                var impresso = TextoImpresso();
                Assert.Contains("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR ELETRONICA", impresso);
                Assert.Contains("VALOR TOTAL R$                            235,00", impresso);
                Assert.Contains("CONSUMIDOR - CPF 15350946056", impresso);
                Assert.Contains("NFC-e n. 1 Serie 21", impresso);
                Assert.Contains("PEDIDO: 50002", impresso);
                Assert.Contains("Data de autorizacao", impresso);
                // Decodes the last raster image in the capture and checks that it holds the same
                // QR URL as the stored coupon.
                Assert.Equal(cupom.QrCodeUrl, ImpressaoTests.LerQrCode(ImpressaoTests.Imagens(File.ReadAllBytes(Captura)).Last()));

                long antes = TamanhoCaptura;
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("back")));
                AbrirMenuFiscal(telefone, "JOSE CARLOS PEREIRA");
                telefone.Executar("toggle chkCupomFiscal");
                tela = telefone.Executar("tap CONFIRMAR");
                // Confirming an order that already has a coupon prints a second copy instead of
                // issuing again.
                Assert.Contains("[aguarde] Imprimindo Segunda Via. Aguarde . . .", tela);
                EsperarTela(telefone, "== Avaliacao");

                // Still one coupon, so the second copy added no document.
                Assert.Single(CuponsNoTelefone());
                Assert.Contains("NFC-e n. 1 Serie 21", TextoImpresso(antes));
                Assert.Contains("Data de autorizacao", TextoImpresso(antes));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void NFCe_PedidoJaEmitidoPorOutroAparelhoDaFilial_Recusado()
        {
            // Registers a document for order 50101 under company 1002 as if another device of the
            // branch had issued it; the lock matches the server's own locking.
            lock (Seed.Atual)
                Seed.Atual.DadosFiscais.Add(new DadosFiscaisModel { Id = Seed.Atual.NovoId(), Empresa = 1002, Pedido = 50101, TipoDoc = "NFCe", WS2 = 100, Cancelada = false, Modelo = 65, Serie = 31, Numero = 1 });
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone, "1001002", "5678");
                // This courier is asked for a vehicle plate before the delivery list appears.
                telefone.Executar("type etrPlaca ABC1D23");
                telefone.Executar("tap CONFIRMAR");
                ConfigurarFiscal(telefone);
                AbrirMenuFiscal(telefone, "ANA LUCIA FERREIRA");
                telefone.Executar("toggle chkCupomFiscal");

                var tela = telefone.Executar("tap CONFIRMAR");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.Contains("label lblMensagem: O Pedido 50101 já foi emitido fiscalmente em outro documento fiscal. Impossível emitir novamente!", tela);
                Assert.Empty(CuponsNoTelefone());
                // Nothing fiscal was printed, although earlier steps in this test may have printed
                // a test page.
                Assert.DoesNotContain("DOCUMENTO AUXILIAR", TextoImpresso());

                // A lookup that fails is not taken as "not issued".
                Xamarin.Essentials.Aparelho.SemInternet = true;
                // With no network the check throws instead of answering; Wait wraps the error in
                // an AggregateException, which ThrowsAny accepts as a derived type.
                Assert.ThrowsAny<Exception>(() => new TelsaNo.ViewModel.DadosFiscaisVM().VerificaSePedidoJaFoiEmitidoFiscalmente(1002, 50102).Wait());
            }
            finally
            {
                // Aparelho is static and shared by every test, so the offline flag is reset even
                // when the test fails.
                Xamarin.Essentials.Aparelho.SemInternet = false;
                telefone.Encerrar();
            }
        }

        [Fact]
        public void NFe_NaEntrega_PedeCpfCnpjValidoEEmiteModelo55ParaOCliente()
        {
            // An invalid document on the delivery makes the phone ask for a CPF/CNPJ before
            // issuing an NF-e.
            NoServidor(9004).CPFCNPJ = "12345678900";
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                ConfigurarFiscal(telefone);
                AbrirMenuFiscal(telefone, "ANA LUCIA FERREIRA");
                telefone.Executar("toggle chkNotaFiscal");

                var tela = telefone.Executar("tap CONFIRMAR");
                Assert.Contains("** pergunta: CPF/CNPJ Inválido — Informe o CPF/CNPJ do cliente para emissão da Nota Fiscal Eletrônica.", tela);
                // The typed number is rejected as well, and OK returns to the fiscal menu with
                // nothing stored.
                tela = telefone.Executar("answer 11111111111");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.Contains("label lblMensagem: CPF/CNPJ Inválido. Confira essa informação com o cliente e tente novamente!", tela);
                Assert.StartsWith("== MenuFiscalView ==", Tela(telefone.Executar("tap OK")));
                Assert.Empty(CuponsNoTelefone());

                telefone.Executar("tap CONFIRMAR");
                // A valid CPF given at the prompt ends up both in the stored note and in the XML
                // recipient.
                telefone.Executar("answer 11144477735");
                EsperarTela(telefone, "== Avaliacao");

                var nota = Assert.Single(CuponsNoTelefone());
                // Model 55 uses series 22, separate from the NFC-e series 21.
                Assert.Equal(("50004", 55, 22, 1L, 100, "11144477735"), (nota.Pedido, nota.Modelo, nota.Serie, nota.Numero, nota.NFCeWS2, nota.CPFCNPJ));
                Assert.Equal((nota.Chave, "NFe"), (DadosFiscais(50004).Chave, DadosFiscais(50004).TipoDoc));
                var xml = XmlNoEmissor(nota.Chave);
                Assert.Contains("<mod>55</mod>", xml);
                Assert.Contains("<dest><CPF>11144477735</CPF>", xml);
                // The label is matched exactly as the phone prints it.
                Assert.Contains("CFP/CNPJ: 11144477735", TextoImpresso());
                Assert.Contains("RUA PADRE EUSTAQUIO, CARLOS PRATES, 30710580, BELO HORIZONTE - MG", TextoImpresso());
                // The last printed image is a Code 128 barcode of the access key.
                Assert.Equal(nota.Chave, ImpressaoTests.LerCode128(ImpressaoTests.Imagens(File.ReadAllBytes(Captura)).Last()));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Boleto_NaEntrega_ImprimeOBoletoDoServidorComRecibo_SemBoletoAvisa()
        {
            // Delivery 9006 is set to boleto payment, which ticks chkBoleto on its fiscal menu.
            NoServidor(9006).FormaPagto = "BOLETO";
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                ConfigurarFiscal(telefone);

                AbrirMenuFiscal(telefone, "SABOR DE MINAS");
                Assert.Contains("checkbox chkBoleto: [x]", telefone.Executar("show"));
                var tela = telefone.Executar("tap CONFIRMAR");
                // When the server has no boleto for that order, a toast appears, the box is
                // cleared and the phone stays on the menu.
                Assert.Contains("[toast] Nenhum Boleto encontrado para Impressão.", tela);
                Assert.Contains("checkbox chkBoleto: [ ]", tela);
                Assert.StartsWith("== MenuFiscalView ==", Tela(tela));
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("back")));

                long antes = TamanhoCaptura;
                AbrirMenuFiscal(telefone, "PADARIA PAO DOURADO");
                telefone.Executar("tap CONFIRMAR");
                // The boleto print gets a longer wait of 120 seconds.
                EsperarTela(telefone, "== Avaliacao", 120);

                var bytes = File.ReadAllBytes(Captura).Skip((int)antes).ToArray();
                var imagens = ImpressaoTests.Imagens(bytes);
                // The boleto job prints exactly two images: the boleto barcode, then the receipt.
                Assert.Equal(2, imagens.Count);
                // The server's boleto for company 1001, order 50003; when the seed gives no
                // Codigobarras, Seed.Carregar computes one at load time.
                string codigoBarras = new HttpClient().GetStringAsync(Endereco + "/api/boleto/1001/50003").Result;
                // The ITF barcode decoded from the first image must equal the server's
                // Codigobarras.
                Assert.Contains("\"Codigobarras\":\"" + ImpressaoTests.LerItf(imagens[0]) + "\"", codigoBarras);
                // The receipt image is smaller than the boleto image in its second dimension.
                Assert.True(imagens[1].GetLength(1) < imagens[0].GetLength(1));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void NotaPromissoria_ImprimeComValorPorExtenso_SemConfiguracaoNaoImprime()
        {
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                AbrirMenuFiscal(telefone, "ANA LUCIA FERREIRA");
                telefone.Executar("toggle chkNotaPromissoria");
                // Without the fiscal setup there is no printer, so the flow still reaches the
                // rating page but nothing is printed.
                Assert.StartsWith("== Avaliacao", Tela(telefone.Executar("tap CONFIRMAR")));
                Assert.False(File.Exists(Captura));
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("back")));

                ConfigurarFiscal(telefone);
                // Taken after ConfigurarFiscal so that the setup's test page is left out of the
                // text checked.
                long antes = TamanhoCaptura;
                AbrirMenuFiscal(telefone, "ANA LUCIA FERREIRA");
                telefone.Executar("toggle chkNotaPromissoria");
                telefone.Executar("tap CONFIRMAR");
                EsperarTela(telefone, "== Avaliacao");

                var texto = TextoImpresso(antes);
                Assert.Contains("NOTA PROMISSORIA", texto);
                Assert.Contains("No: 50004", texto);
                // Shows the amount written out in words, together with the issuer's name and CNPJ.
                Assert.Contains("Eu ANA LUCIA FERREIRA pagarei por esta NOTA PROMISSORIA a GAS TELSANO COMERCIO DE GLP LTDA, CPF/CNPJ: 11222333000181 a quantia de R$ 145,00 (cento e quarenta e cinco reais).", texto);
                Assert.Contains("ANA LUCIA FERREIRA\nCPF/CNPJ: 11144477735\n", texto);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Realizadas_SegundaViaEmailCancelamentoESincronizacao()
        {
            // An incomplete e-mail and no CPF/CNPJ: the coupon is printed for an unidentified
            // consumer and the e-mail option has to ask for an address.
            NoServidor(9001).Email = "maria.souza@";
            NoServidor(9001).CPFCNPJ = null;
            var telefone = LigarComImpressora();
            try
            {
                Entrar(telefone);
                ConfigurarFiscal(telefone);
                AbrirMenuFiscal(telefone, "MARIA APARECIDA SOUZA");
                telefone.Executar("toggle chkCupomFiscal");
                telefone.Executar("tap CONFIRMAR");
                EsperarTela(telefone, "== Avaliacao");
                telefone.Executar("tap iconotimo.png");
                telefone.Executar("answer");
                // Read after the rating, so the comparison further on shows whether the later
                // steps sent any SMS.
                int smsAntes = Seed.Atual.Sms.Count;
                Assert.Contains("CONSUMIDOR NAO IDENTIFICADO", TextoImpresso());

                var tela = telefone.Executar("tap REALIZADO");
                // The completed list holds two deliveries, and their row numbers are read from
                // this screen.
                Assert.Contains("label xQtde: Entregas Realizadas: 2", tela);
                int maria = Linha(tela, "MARIA APARECIDA SOUZA"), carlos = Linha(tela, "CARLOS EDUARDO LIMA");
                var cupom = Assert.Single(CuponsNoTelefone());

                // Completed order without a document: the fiscal menu returns to the list, no second rating.
                Assert.StartsWith("== MenuFiscalView ==", Tela(telefone.Executar("tap " + carlos + ":icoqrcode.png")));
                Assert.StartsWith("== EntregaRealizadaView", Tela(telefone.Executar("tap CONFIRMAR")));
                Assert.Equal(smsAntes, Seed.Atual.Sms.Count);

                tela = telefone.Executar("tap " + maria + ":icoqrcode.png");
                // A completed order with a coupon offers second copy, cancel and e-mail; Voltar
                // only returns to the list.
                Assert.Contains("** opções: O que deseja? [1 - Segunda Via Cupom Fiscal | 2 - Cancelar Cupom Fiscal | 3 - Enviar E-mail | Voltar]", tela);
                Assert.StartsWith("== EntregaRealizadaView", Tela(telefone.Executar("answer Voltar")));
                telefone.Executar("tap " + maria + ":icoqrcode.png");
                long antes = TamanhoCaptura;
                telefone.Executar("answer 1 - Segunda Via Cupom Fiscal");
                EsperarImpressao(telefone, antes);
                Assert.Contains("NFC-e n. 1 Serie 21", TextoImpresso(antes));

                telefone.Executar("tap " + maria + ":icoqrcode.png");
                // The delivery's incomplete e-mail is rejected, and so is the one typed next.
                Assert.Contains("** pergunta: E-mail Inválido: — Informe um e-mail válido.", telefone.Executar("answer 3 - Enviar E-mail"));
                Assert.Contains("** alerta: Ooops — Verifique o E-mail do cliente e tente novamente.", telefone.Executar("answer maria@"));
                telefone.Executar("answer");
                telefone.Executar("tap " + maria + ":icoqrcode.png");
                telefone.Executar("answer 3 - Enviar E-mail");
                telefone.Executar("answer maria.souza@cliente.example");
                // Mail arrives in the background, so this polls for up to ten seconds.
                for (int i = 0; i < 10 && ReceptorSmtp.Mensagens.Count == 0; i++)
                    telefone.Executar("wait 1");
                var email = Assert.Single(ReceptorSmtp.Mensagens);
                Assert.Equal(new[] { "maria.souza@cliente.example" }, email.Para);
                // The body starts after the first blank line that ends the headers, and it is
                // Base64 text.
                var corpo = email.Conteudo.Substring(email.Conteudo.IndexOf("\r\n\r\n", StringComparison.Ordinal)).Trim();
                Assert.Contains("<a href =\"" + cupom.QrCodeUrl + "\"> Clique aqui para visualizar a NFC-e</a>", Encoding.UTF8.GetString(Convert.FromBase64String(corpo)));

                telefone.Executar("tap " + maria + ":icoqrcode.png");
                telefone.Executar("answer 2 - Cancelar Cupom Fiscal");
                tela = telefone.Executar("answer CONFIRMAR");
                // The cancel confirmation asks for the sum of two one-digit numbers shown on
                // screen.
                var soma = Regex.Match(tela, @"Quanto é (\d) \+ (\d) \?");
                int certa = int.Parse(soma.Groups[1].Value) + int.Parse(soma.Groups[2].Value);
                // A wrong sum (the right one plus 1) leaves the coupon and the server row
                // uncancelled.
                Assert.Contains("** alerta: Aviso — Cancelamento Não realizado!", telefone.Executar("answer " + (certa + 1)));
                telefone.Executar("answer");
                Assert.False(Assert.Single(CuponsNoTelefone()).Cancelado);
                Assert.False(DadosFiscais(50001).Cancelada);

                telefone.Executar("tap " + maria + ":icoqrcode.png");
                telefone.Executar("answer 2 - Cancelar Cupom Fiscal");
                tela = telefone.Executar("answer CONFIRMAR");
                soma = Regex.Match(tela, @"Quanto é (\d) \+ (\d) \?");
                antes = TamanhoCaptura;
                telefone.Executar("answer " + (int.Parse(soma.Groups[1].Value) + int.Parse(soma.Groups[2].Value)));
                EsperarImpressao(telefone, antes);
                cupom = Assert.Single(CuponsNoTelefone());
                // A cancelled coupon carries status 101, both on the phone and on the server.
                Assert.Equal((true, 101), (cupom.Cancelado, cupom.NFCeWS2));
                Assert.Equal((true, 101), (DadosFiscais(50001).Cancelada == true, DadosFiscais(50001).WS2));
                Assert.Contains("Cancelamento NFCe", TextoImpresso(antes));
                Assert.Contains("CHAVE DE ACESSO NFCe CANCELADA", TextoImpresso(antes));
                // Once cancelled, the order's fiscal menu refuses any new NFC-e or NF-e.
                Assert.Contains("** alerta: Ooops — Esse Pedido já teve o sua NFC-e/NF-e Cancelada. Impossível emitir NFC-e/NF-e novamente!", telefone.Executar("tap " + maria + ":icoqrcode.png"));
                telefone.Executar("answer");

                // A post lost on the way: Sincronizar sends the unsynced coupon again.
                lock (Seed.Atual)
                    Seed.Atual.DadosFiscais.Clear();
                using (var banco = new SQLiteConnection(Path.Combine(Pasta, "DataBase", "RennonorNFCe.db3"), true))
                    banco.Execute("update CupomModel set Sincronizado = 0");
                telefone.Executar("tap Sincronizar");
                // The row sent again keeps the same access key and the cancelled flag.
                Assert.Equal((cupom.Chave, true), (DadosFiscais(50001).Chave, DadosFiscais(50001).Cancelada == true));
                Assert.True(Assert.Single(CuponsNoTelefone()).Sincronizado);
            }
            finally
            {
                telefone.Encerrar();
            }
        }
    }
}
