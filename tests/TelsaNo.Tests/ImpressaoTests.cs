using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Negocio;
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using DalteLix.Fiscal.Util;
using InTheHand.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Xunit;
using ZXing;
using ZXing.Common;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Print jobs as the app runs them: connect to the paired printer, print through ImpressaoEscPos,
    /// close; the stand-in printer appends the ESC/POS bytes to its capture file.
    /// </summary>
    public class ImpressaoTests : IDisposable, IClassFixture<ImpressaoTests.ServidorFiscal>
    {
        private const string Impressora = "MPT-II TESTE";
        private static readonly Encoding Latin1 = Encoding.Latin1;
        private readonly CultureInfo _culturaAnterior = CultureInfo.CurrentCulture;
        private readonly ServidorFiscal _servidor;

        /// <summary>The stand-in issuing service, in-process on a free loopback port.</summary>
        public class ServidorFiscal : IAsyncLifetime
        {
            private readonly string _urlAnterior = IntegracaoS.UrlHomologacao;
            private WebApplication _app;
            public string Endereco { get; private set; }

            public async Task InitializeAsync()
            {
                var porta = new TcpListener(IPAddress.Loopback, 0);
                porta.Start();
                Endereco = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port;
                porta.Stop();
                _app = await TelsaNo.Server.Servidor.IniciarAsync(Endereco);
            }

            public async Task DisposeAsync()
            {
                IntegracaoS.UrlHomologacao = _urlAnterior;
                await _app.DisposeAsync();
            }
        }

        public ImpressaoTests(ServidorFiscal servidor)
        {
            _servidor = servidor;
            DispositivosSimulados.PastaCaptura = Path.Combine(Path.GetTempPath(), "TelsaNo.Tests-impressao-" + Guid.NewGuid().ToString("N"));
            DispositivosSimulados.Pareados = new List<string> { "FONE BT", Impressora };
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            GerenciaImpressao.FecharAsync().Wait();
        }

        public void Dispose()
        {
            GerenciaImpressao.FecharAsync().Wait();
            CultureInfo.CurrentCulture = _culturaAnterior;
            if (Directory.Exists(DispositivosSimulados.PastaCaptura))
                Directory.Delete(DispositivosSimulados.PastaCaptura, true);
        }

        [Fact]
        public async Task Boleto_ComRecibo_ImprimeFichaComCodigoDeBarrasItfERecibo()
        {
            // As BoletoService.MontarBoletoParaImpressao + ImprimirBoleto.
            const string codigoBarras = "00193373700000001000500940144816060680935031";
            var g = new GerenciaBoleto();
            g.OBJ01_DadosEmpresa("GAS EXEMPLO LTDA", "11222333000181", "RUA A", "100", "CENTRO", "SAO PAULO", "SP", "01001000");
            g.OBJ02_DadosCliente(false, "11222333000181", "12345678909", "JOAO DA SILVA", "RUA B, 200", "", "", "", "", "");
            g.OBJ03_DadosBoleto("BANCO EXEMPLO", 1, "00190.50095 40144.816069 06809.350314 3 37370000000100", codigoBarras, "1234-5/0012345-6", "17",
                "555", "12345678901234567", new DateTime(2024, 3, 5), new DateTime(2024, 4, 5), new DateTime(2024, 3, 5), 100m,
                new List<string> { "Cupom Fiscal Nº: 126/1" }, "Até o vencimento, preferencialmente no BANCO EXEMPLO. Após o vencimento, somente no BANCO EXEMPLO",
                null, null, null, null, null, null, null, null, "R$", "DM", "N");

            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Bluetooth);
            await ImpressaoEscPos.ImprimirBoletoAsync(g.Boleto, true);
            await ImpressaoEscPos.ImprimirQuebraAsync(1);
            await GerenciaImpressao.FecharAsync();

            byte[] captura = LerCaptura(Impressora);
            var imagens = Imagens(captura);
            Assert.Equal(2, imagens.Count);
            Assert.All(imagens, i => Assert.Equal(576, i.GetLength(0)));
            Assert.Equal(codigoBarras, LerItf(imagens[0]));
            Assert.True(imagens[1].GetLength(1) < imagens[0].GetLength(1));
            Assert.EndsWith("\u001B!\0\n\r\n", Latin1.GetString(captura));
        }

        [Fact]
        public async Task ReciboGenerico_Pix_ImprimeDadosDoPagamento()
        {
            // As MeioPagamentoViewModel.ImprimirReciboGenerico (App sets Global.TipoImpressora = Epson).
            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Epson);
            await ImpressaoEscPos.ImprimirReciboGenericoAsync("PIX", "MARIA SOUZA", 555, 130.5, new DateTime(2024, 3, 5, 10, 30, 0), "7");
            await ImpressaoEscPos.ImprimirQuebraAsync(2);
            await GerenciaImpressao.FecharAsync();

            string texto = Latin1.GetString(LerCaptura(Impressora));
            Assert.Contains("\u001Ba\u0001RECIBO\u001B!\0\u001BE\u0001\nPIX\u001BE\0\n\n\u001Ba\0"
                + "Cliente: MARIA SOUZA\nNo.Pedido: 555\nValor: 130,50\nData/Hora: 05/03/2024 10:30:00\nEntregador: 7\r\n", texto);
            Assert.EndsWith("\u001B!\0\n\n\r\n", texto);
        }

        [Fact]
        public async Task NotaPromissoria_ImprimeValorPorExtenso()
        {
            // As MenuFiscalView (finishing a delivery paid by promissory note).
            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Bluetooth);
            await ImpressaoEscPos.ImprimirNotaPromissoriaAsync("555", 1234.56m, new DateTime(2024, 3, 5), "Gás Exemplo Ltda", "11222333000181",
                "João da Silva", "12345678909", "SAO PAULO", "SP");
            await ImpressaoEscPos.ImprimirQuebraAsync(2);
            await GerenciaImpressao.FecharAsync();

            string texto = Latin1.GetString(LerCaptura(Impressora));
            Assert.Contains("NOTA PROMISSORIA", texto);
            Assert.Contains("No: 555", texto);
            Assert.Contains("Eu JOÃO DA SILVA pagarei por esta NOTA PROMISSORIA a GÁS EXEMPLO LTDA, CPF/CNPJ: 11222333000181 a quantia de "
                + 1234.56m.ToString("C2") + " (mil duzentos e trinta e quatro reais e cinquenta e seis centavos).", texto);
            Assert.Contains("SAO PAULO/SP\n", texto);
            Assert.Contains($"{DateTime.Now.Day} de março de 2024.", texto);
            Assert.Contains("João da Silva\nCPF/CNPJ: 12345678909\n", texto);
        }

        [Fact]
        public async Task TesteDeImpressora_ImprimeOsTextosComOsComandosEscPos()
        {
            // As ImpressoraView (saving a printer prints this test page).
            var textos = new List<string> { "EMPRESA EXEMPLO - (00) 0000-0000", "IMPRESSORA: " + Impressora, "SERIE FISCAL: 1", "", "" };

            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Epson);
            await ImpressaoEscPos.ImprimirAsync(textos);
            await GerenciaImpressao.FecharAsync();

            byte[] esperado = new byte[] { 0x1B, 0x21, 0x00, 0x1B, 0x32, 0x0D, 0x1B, 0x61, 0x00 }
                .Concat(Latin1.GetBytes("EMPRESA EXEMPLO - (00) 0000-0000\nIMPRESSORA: " + Impressora + "\nSERIE FISCAL: 1\n\n\n\r\n"))
                .ToArray();
            Assert.Equal(esperado, LerCaptura(Impressora));
        }

        [Fact]
        public async Task ListarPareados_DevolveAsImpressorasDoTelefone()
        {
            List<BluetoothDeviceInfo> lista = await GerenciaImpressao.ListarDispositivosPareadosAsync();

            Assert.Equal(new[] { "FONE BT", Impressora }, lista.Select(d => d.DeviceName));
            Assert.NotEqual(lista[0].DeviceAddress, lista[1].DeviceAddress);
        }

        [Fact]
        public async Task ImprimirSemConexao_DaAMensagemDaBiblioteca()
        {
            var erro = await Assert.ThrowsAsync<Exception>(() => ImpressaoEscPos.ImprimirAsync("TESTE"));

            Assert.Equal("A conexão precisa ser aberta para iniciar o uso da impressora", erro.Message);
        }

        [Fact]
        public async Task ConectarImpressoraNaoPareada_Falha()
        {
            await Assert.ThrowsAnyAsync<Exception>(() => GerenciaImpressao.ConectarAsync("IMPRESSORA DESCONHECIDA", EnumeradoresU.Impressora.Bluetooth));

            Assert.Null(GerenciaImpressao.BluetoothCliente);
            Assert.False(await GerenciaImpressao.ConectadoAsync());
            Assert.False(Directory.Exists(DispositivosSimulados.PastaCaptura) && Directory.EnumerateFiles(DispositivosSimulados.PastaCaptura).Any());
        }

        [Fact]
        public async Task DanfeNFCe_AposEmissao_ImprimeTextosEQrCodeDaNota()
        {
            GerenciaIntegracaoDFe docDFe = await EmitirAsync(65, 21, 1);

            // As NFCeService.EmitirNFe after an authorised emission.
            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Epson);
            await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);
            await ImpressaoEscPos.ImprimirLinhaAsync();
            await ImpressaoEscPos.ImprimirQuebraAsync(1);
            await GerenciaImpressao.FecharAsync();

            byte[] captura = LerCaptura(Impressora);
            string texto = Latin1.GetString(captura);
            string chave = docDFe.nfe.infNFe.Id.Substring(3);
            string protocolo = docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.DocProtocolo;
            Assert.False(string.IsNullOrEmpty(protocolo));
            Assert.Contains("GAS TELSANO COMERCIO DE GLP LTDA", texto);
            Assert.Contains("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR ELETRONICA", texto);
            // In homologation the first item and the consumer carry the no-fiscal-value text.
            Assert.Contains("1 NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL", texto);
            Assert.Contains("QTD. TOTAL DE ITENS", texto);
            Assert.Contains("VALOR TOTAL R$", texto);
            Assert.Contains("Dinheiro", texto);
            Assert.Contains("110,00", texto);
            Assert.Contains("EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL", texto);
            Assert.Contains("Consulte pela Chave de Acesso em", texto);
            Assert.Contains(docDFe.nfe.infNFeSupl.urlChave, texto);
            Assert.Contains(string.Join(" ", Enumerable.Range(0, 11).Select(i => chave.Substring(i * 4, 4))), texto);
            Assert.Contains("CONSUMIDOR - CPF 52998224725 NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL - RUA DA BAHIA, 1200", texto);
            Assert.Contains("NFC-e n. 1 Serie 21 ", texto);
            Assert.Contains("Protocolo de autorizacao:\u001BE\0 " + protocolo, texto);
            string dhAut = docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.DocDhAut;
            Assert.Contains("Data de autorizacao \u001BE\0" + DateTime.Parse(dhAut.Replace("T", " ")).ToString("dd/MM/yyyy HH:mm:ss"), texto);
            Assert.Contains("Dados Adicionais:", texto);
            Assert.Contains("PEDIDO: 50001", texto);
            Assert.Contains("www.novasoftware.example", texto);

            var imagens = Imagens(captura);
            Assert.Single(imagens);
            string qrCode = docDFe.nfe.infNFeSupl.qrCode.Replace("<![CDATA[", "").Replace("]]>", "");
            Assert.StartsWith("http", qrCode);
            Assert.Equal(qrCode, LerQrCode(imagens[0]));
        }

        [Fact]
        public async Task CancelamentoNFCe_ImprimeOComprovanteDoCancelamento()
        {
            GerenciaIntegracaoDFe emitida = await EmitirAsync(65, 21, 2);
            string chave = emitida.nfe.infNFe.Id.Substring(3);

            // As NFCeService.CancelarNFe: query the note, cancel it, put the queried note back, print.
            GerenciaIntegracaoDFe docDFe = NovaInstancia(65);
            await docDFe.FNC04_ConsultarNotaAsync(21, 2, 2);
            var nfeConsultada = docDFe.nfe;
            await docDFe.FNC05_CancelarNotaAsync(21, 2, "Operacao nao realizada");
            docDFe.nfe = nfeConsultada;
            var evento = docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento;
            Assert.Equal("101", evento.Situacao.SitCodigo);

            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Epson);
            await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);
            await GerenciaImpressao.FecharAsync();

            string texto = Latin1.GetString(LerCaptura(Impressora));
            Assert.Contains("GAS TELSANO COMERCIO DE GLP LTDA", texto);
            Assert.Contains("CNPJ: 11222333000181", texto);
            Assert.Contains("Cancelamento NFCe", texto);
            Assert.Contains("Numero 2 Serie 21", texto);
            Assert.Contains("CHAVE DE ACESSO NFCe CANCELADA", texto);
            Assert.Contains(string.Join(" ", Enumerable.Range(0, 11).Select(i => chave.Substring(i * 4, 4))), texto);
            Assert.Contains("Protocolo de Autorizacao de Cancelamento", texto);
            Assert.False(string.IsNullOrEmpty(evento.DocProtocolo));
            Assert.Contains(evento.DocProtocolo, texto);
            Assert.DoesNotContain("DOCUMENTO AUXILIAR", texto);
        }

        [Fact]
        public async Task DanfeNFe_Modelo55_ImprimeDanfeSimplificadoComCodigoDeBarrasDaChave()
        {
            GerenciaIntegracaoDFe docDFe = await EmitirAsync(55, 22, 1);

            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Epson);
            await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);
            await ImpressaoEscPos.ImprimirLinhaAsync();
            await ImpressaoEscPos.ImprimirQuebraAsync(1);
            await GerenciaImpressao.FecharAsync();

            byte[] captura = LerCaptura(Impressora);
            string texto = Latin1.GetString(captura);
            string chave = docDFe.nfe.infNFe.Id.Substring(3);
            Assert.Contains("DANFE SIMPLIFICADO", texto);
            Assert.Contains("NOTA FISCAL ELETRONICA", texto);
            Assert.Contains("000000001", texto);
            Assert.Contains(" " + chave + "\n", texto);
            Assert.Contains("CFP/CNPJ: 11444777000161", texto);
            Assert.Contains("1 - GAS LP P13", texto);
            Assert.Contains("TOTAL NOTA:", texto);
            Assert.Contains("Protocolo de autorizacao:\u001BE\0 " + docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.DocProtocolo, texto);
            Assert.Contains("Dados Adicionais:", texto);
            Assert.Contains("www.novasoftware.example", texto);

            var imagens = Imagens(captura);
            Assert.Single(imagens);
            Assert.Equal(576, imagens[0].GetLength(0));
            Assert.Equal(chave, LerCode128(imagens[0]));
        }

        private static GerenciaIntegracaoDFe NovaInstancia(int modelo)
        {
            // As NFCeService.StartObj with the seed's company 1001 configuration.
            return new GerenciaIntegracaoDFe(EnumeradoresU.TipoAmbiente.Homologacao, "0", "11222333000181", "TELSANO-PARCEIRO-0001", "telsano-chave-acesso-0001",
                "000001", "5E3A9C1B-7D24-4F86-A0B3-2C9D8E7F6A51", null, null, modelo, EnumeradoresU.QrCodeTamanho.Tres, 0, 0, 40, "SelberixAppEntregas", "1.0.0", "4.00");
        }

        /// <summary>Builds and issues one note as NFCeService.EmitirNFe does (one P13, cash).</summary>
        private async Task<GerenciaIntegracaoDFe> EmitirAsync(int modelo, int serie, long numero)
        {
            IntegracaoS.UrlHomologacao = _servidor.Endereco + "/invoicy/arecepcao.aspx";
            GerenciaIntegracaoDFe docDFe = NovaInstancia(modelo);
            docDFe.OBJ01_IniciarDadosDaEmpresa("GAS TELSANO COMERCIO DE GLP LTDA", "0623079040081", 3, "RUA DOS GUAJAJARAS", "1000", "CENTRO", 3106200, "BELO HORIZONTE", "MG",
                "30180100", "GAS TELSANO COMERCIO DE GLP LTDA", "", "3133334444");
            docDFe.OBJ02_IniciarDadosNFe(31, "Venda", serie, numero, DateTime.Now, null, 3106200, 1, 1, 1, 1, 0, 1, modelo == 65 ? 5 : (int?)null, null, null);
            if (modelo == 65)
                docDFe.OBJ03_IniciarDadosDestinatario(false, "", "52998224725", "MARIA APARECIDA SOUZA", 9, string.Empty, string.Empty, "RUA DA BAHIA", "1200", "CENTRO", 3106200,
                    "BELO HORIZONTE", "MG", "30160011", "", "", "");
            else
                docDFe.OBJ03_IniciarDadosDestinatario(true, "11444777000161", "", "PADARIA PAO DOURADO", 9, string.Empty, string.Empty, "RUA DOS GUAICURUS", "450", "CENTRO", 3106200,
                    "BELO HORIZONTE", "MG", "30111060", "", "", "");
            docDFe.OBJ04_AdicionarProduto("1", "SEM GTIN", "GAS LP P13", "27111910", "5656", "UN", 1m, 110m, 110m, "SEM GTIN", "UN", 1m, 110m, 1, "", "", "0600400");
            docDFe.OBJ05_ICMS60(0, null, null, null, null, null, null, null, null, null, null, null);
            docDFe.OBJ06_COFINSNT("04");
            docDFe.OBJ09_PISNT("04");
            docDFe.OBJ11_ICMSTot(0, 0, 0, 0, 0, 0, 0, 0, 110m, 0, 0, 0, 0, 0, 0, 0, 0, 0, 110m, 0, null, null, null, 0, 0, 0, 0, 0, 0);
            docDFe.OBJ12_Transporta(9, "", "", "", "", "", "", "");
            docDFe.OBJ19_Pag(0, "01", 110m, 0, null, null, null, "");
            docDFe.OBJ20_InfAdic("", "Valor Aprox. dos Tributos . Fonte IBPT.Pedido: 50001");
            if (modelo == 65)
                docDFe.OBJ23_2_NOVO_UrlQRCode();
            await docDFe.FNC01_EmitirAsync();

            Assert.Equal("1", docDFe.RetornoM.Codigo);
            Assert.Equal("100", docDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.Situacao.SitCodigo);
            return docDFe;
        }

        private static byte[] LerCaptura(string impressora)
        {
            return File.ReadAllBytes(Path.Combine(DispositivosSimulados.PastaCaptura, impressora + ".bin"));
        }

        /// <summary>
        /// Rebuilds the raster images from the GS v 0 rows (1D 76 30 00 xL xH yL yH + data); rows that
        /// follow each other directly belong to one image. [x, y] is true for a black dot.
        /// </summary>
        internal static List<bool[,]> Imagens(byte[] captura)
        {
            var imagens = new List<bool[,]>();
            var linhas = new List<bool[]>();
            int fimAnterior = -1;
            for (int i = 0; i + 8 <= captura.Length; i++)
            {
                if (captura[i] != 0x1D || captura[i + 1] != 0x76 || captura[i + 2] != 0x30 || captura[i + 3] != 0x00)
                    continue;
                int bytesLinha = captura[i + 4] + captura[i + 5] * 256;
                int altura = captura[i + 6] + captura[i + 7] * 256;
                if (i != fimAnterior && linhas.Count > 0)
                {
                    imagens.Add(Montar(linhas));
                    linhas.Clear();
                }
                for (int y = 0; y < altura; y++)
                {
                    var linha = new bool[bytesLinha * 8];
                    for (int x = 0; x < linha.Length; x++)
                        linha[x] = (captura[i + 8 + y * bytesLinha + x / 8] & (0x80 >> (x % 8))) != 0;
                    linhas.Add(linha);
                }
                fimAnterior = i + 8 + altura * bytesLinha;
                i = fimAnterior - 1;
            }
            if (linhas.Count > 0)
                imagens.Add(Montar(linhas));
            return imagens;
        }

        private static bool[,] Montar(List<bool[]> linhas)
        {
            var img = new bool[linhas[0].Length, linhas.Count];
            for (int y = 0; y < linhas.Count; y++)
                for (int x = 0; x < linhas[y].Length; x++)
                    img[x, y] = linhas[y][x];
            return img;
        }

        internal static string LerQrCode(bool[,] img)
        {
            return new ZXing.QrCode.QRCodeReader().decode(Binaria(img, false), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        private static string LerCode128(bool[,] img)
        {
            return new ZXing.OneD.Code128Reader().decode(Binaria(img, false), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        /// <summary>The slip's bars run across the paper, so the image is read turned a quarter.</summary>
        private static string LerItf(bool[,] img)
        {
            return new ZXing.OneD.ITFReader().decode(Binaria(img, true), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        private static BinaryBitmap Binaria(bool[,] img, bool girar)
        {
            int w = girar ? img.GetLength(1) : img.GetLength(0);
            int h = girar ? img.GetLength(0) : img.GetLength(1);
            var cinza = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    cinza[y * w + x] = (girar ? img[y, x] : img[x, y]) ? (byte)0 : (byte)255;
            return new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(cinza, w, h, RGBLuminanceSource.BitmapFormat.Gray8)));
        }
    }
}
