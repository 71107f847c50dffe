/*
 * Drives the simulated phone through the payment-method form and the digital wallet pages, then
 * checks the result in three places: the screen text returned by Executar, the server state in
 * Seed.Atual, and the wallet orders in Shipay.Pedidos. Each test starts a phone with Ligar, logs
 * in with Entrar, sends text commands through Executar, and calls Encerrar in finally so the next
 * test starts from a fresh phone. Server reads and writes take the lock on Seed.Atual so they do
 * not interleave with other code holding that lock. The helpers turn the stored JSON split and the
 * QR images into values that Assert.Equal can compare directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xamarin.Forms;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Changing a delivery's payment method (Tradicional tab) and taking a digital payment through the Shipay
    /// stand-in (Digital tab): what the courier sees and what the server and Shipay receive.
    /// </summary>
    public class PagamentoTests : AmbienteTelefone
    {
        /// <summary>
        /// Returns the server's delivery with this id. Single throws if the id is missing or
        /// repeated, so a test that removed the delivery fails here instead of reading an old copy.
        /// </summary>
        static Entregas NoServidor(int id)
        {
            lock (Seed.Atual)
                return Seed.Atual.Entregas.Single(e => e.Id == id);
        }

        /// <summary>
        /// Turns the stored split, a JSON array of {Descricao, Valor} objects, into a map from
        /// method to amount so the assertion compares the amounts per method. GetDecimal reads 100
        /// and 100.0 alike as 100m, and a repeated Descricao makes ToDictionary throw.
        /// </summary>
        static Dictionary<string, decimal> Divisao(string json) =>
            JsonDocument.Parse(json).RootElement.EnumerateArray()
                .ToDictionary(m => m.GetProperty("Descricao").GetString(), m => m.GetProperty("Valor").GetDecimal());

        /// <summary>
        /// Filtering on "pending" lets this find the new order after an earlier order for the same
        /// external id was cancelled. Two pending orders for one id make Single throw.
        /// </summary>
        static PedidoShipay PedidoPendente(string pedido) =>
            Shipay.Pedidos.Values.Single(p => p.external_id == pedido && p.status == "pending");

        /// <summary>
        /// Returns the Pix transactions logged for one wallet order. Each one goes through
        /// ToJsonString and is parsed again into its own JsonElement, so the results are still
        /// readable after the lock is released.
        /// </summary>
        static List<JsonElement> TransacoesPix(string idOrdem)
        {
            lock (Seed.Atual)
                return Seed.Atual.PixTransacoes.Where(t => (string)t["IdOrdem"] == idOrdem)
                    .Select(t => JsonDocument.Parse(t.ToJsonString()).RootElement).ToList();
        }

        // The bytes of the QR code image the current page shows.
        static byte[] QrCodeNaTela()
        {
            // MainPage is expected to be a NavigationPage, and the visible page is its
            // CurrentPage. The cast throws if a different root page is showing.
            var pagina = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            // The QR page fills its image named imgQRCode from a stream, which is why the source
            // is cast to StreamImageSource.
            var imagem = (StreamImageSource)pagina.FindByName<Image>("imgQRCode").Source;
            // Stream is asynchronous, and Result blocks until it completes so the helper can stay
            // synchronous.
            using (var fluxo = imagem.Stream(CancellationToken.None).Result)
            using (var copia = new MemoryStream())
            {
                // Copying into a MemoryStream gives the whole image as one array that can be
                // compared byte for byte with the order's decoded QR code.
                fluxo.CopyTo(copia);
                return copia.ToArray();
            }
        }

        /// <summary>
        /// qr_code holds a data URI, and the text after the first comma is the base64 image. If
        /// there is no comma, IndexOf returns -1, so Substring(0) decodes the whole string.
        /// </summary>
        static byte[] QrCodeDoPedido(PedidoShipay pedido) =>
            Convert.FromBase64String(pedido.qr_code.Substring(pedido.qr_code.IndexOf(',') + 1));

        /// <summary>
        /// Delivery 9002 (R$ 235,00, paid by PIX) first gets a split that adds up to more than the
        /// sale, which is refused. A correct split is then saved as MULTIPLAS FORMAS. Finally, a
        /// split stored with whole-number JSON amounts is loaded back into the form.
        /// </summary>
        [Fact]
        public void TrocarFormaPagto_DivisaoDiferenteDaVendaRecusada_DivisaoCertaChegaAoServidorEALista()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);

                // The form opens with the whole sale value preset in the entry of the current
                // method, PIX at row 3.
                var tela = telefone.Executar("tap 1:iconmoney.png");
                Assert.StartsWith("== FormaPagto: Meio de Pagamento ==", Tela(tela));
                Assert.Contains("[0] label: DINHEIRO", tela);
                Assert.Contains("[3] label: PIX", tela);
                Assert.Contains("[3] entry [0,00]: 235,00", tela);
                Assert.Contains("label lblValor: R$ 235,00", tela);

                // Typing 100,00 into the DINHEIRO entry leaves PIX at 235,00, so the informed
                // total is 100 + 235 = 335,00 against a sale of 235,00.
                telefone.Executar("type 0:0,00 100,00");
                tela = telefone.Executar("tap Confirmar");
                Assert.Contains("label lblMensagem: O Valor informado não pode ser diferente do valor da venda!", tela);
                Assert.Contains("Valor Informado: R$ 335,00", tela);
                // The refused split never reaches the server, so the delivery keeps its original
                // method.
                Assert.Equal("PIX", NoServidor(9002).FormaPagto);

                telefone.Executar("tap OK");
                // Lowering PIX to 135,00 gives 100 + 135 = 235,00, which matches the sale, so
                // Confirmar saves and returns to the delivery list.
                tela = telefone.Executar("type 3:0,00 135,00");
                Assert.Contains("label lblTotal: R$ 235,00", tela);
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("tap Confirmar")));

                var entrega = NoServidor(9002);
                // With two non-zero methods, the server gets MULTIPLAS FORMAS as the method and
                // the amounts per method in MeioPagamento.
                Assert.Equal("MULTIPLAS FORMAS", entrega.FormaPagto);
                Assert.Equal(new Dictionary<string, decimal> { ["DINHEIRO"] = 100m, ["PIX"] = 135m }, Divisao(entrega.MeioPagamento));

                // A split whose amounts are whole numbers in the JSON.
                NoServidor(9006).MeioPagamento = "[{\"Descricao\":\"DINHEIRO\",\"Valor\":100},{\"Descricao\":\"PIX\",\"Valor\":40}]";
                // pull reloads the deliveries from the server and picks up the split just written
                // to 9006.
                tela = telefone.Executar("pull");
                Assert.Contains("[1] label: MULTIPLAS FORMAS", tela);
                tela = telefone.Executar("tap 4:iconmoney.png");
                // Amounts stored without decimals must still show as 100,00 and 40,00 in the
                // form's comma-decimal format.
                Assert.Contains("[0] entry [0,00]: 100,00", tela);
                Assert.Contains("[3] entry [0,00]: 40,00", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// A split where only CRÉDITO is non-zero is saved with CRÉDITO itself as FormaPagto rather
        /// than MULTIPLAS FORMAS, and the split lists only that method.
        /// </summary>
        [Fact]
        public void TrocarFormaPagto_UmMetodoSo_ChegaAoServidorComoAFormaDePagamento()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                Assert.Contains("[0] entry [0,00]: 110,00", telefone.Executar("tap 0:iconmoney.png"));

                // The preset entry is zeroed first. Otherwise filling CRÉDITO would make 110 + 110
                // = 220,00, which the form would refuse.
                telefone.Executar("type 0:0,00 0");
                telefone.Executar("type 1:0,00 110,00");
                telefone.Executar("tap Confirmar");

                var entrega = NoServidor(9001);
                Assert.Equal("CRÉDITO", entrega.FormaPagto);
                Assert.Equal(new Dictionary<string, decimal> { ["CRÉDITO"] = 110m }, Divisao(entrega.MeioPagamento));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void TrocarFormaPagto_EntregaRetiradaNoServidor_MostraErroEFicaNaTela()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 0:iconmoney.png");
                telefone.Executar("type 0:0,00 0");
                telefone.Executar("type 1:0,00 110,00");
                // Removing delivery 9001 from the server after the form is filled makes the save
                // fail. The page reports the failure and stays open after OK.
                lock (Seed.Atual)
                    Seed.Atual.Entregas.RemoveAll(e => e.Id == 9001);

                var tela = telefone.Executar("tap Confirmar");
                Assert.Contains("label lblMensagem: Não foi possível salvar a forma de pagamento!", tela);
                Assert.StartsWith("== FormaPagto: Meio de Pagamento ==", Tela(telefone.Executar("tap OK")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// The PIX part of a split is charged through a wallet order. While the order is unpaid the
        /// page keeps polling until Cancelar. A paid order is confirmed, leaves the delivery's
        /// split unchanged, records one approved transaction and prints one receipt.
        /// </summary>
        [Fact]
        public void PagamentoPix_FicaPendenteECancela_PagoConfirmaUmaVezMantemAEntregaEImprimeUmRecibo()
        {
            // The option adds a printer named Impressora1 that the fiscal setup can pick. Its
            // output is read later from impressoras/Impressora1.bin under Pasta.
            var telefone = Ligar(o => o.Impressoras.Add("Impressora1"));
            try
            {
                Entrar(telefone);
                // The fiscal setup's printer page and tables: the receipt prints only once they are there.
                telefone.Executar("tap tiConfigurar");
                telefone.Executar("tap btImpressora");
                telefone.Executar("pick pckImpressora Impressora1");
                Assert.Contains("Impressora Impressora1 cadastrada com sucesso!", telefone.Executar("tap btSalvar"));
                telefone.Executar("answer");
                Assert.Contains("Arquivo de Configuração Registrado com Sucesso", telefone.Executar("tap btTabelas"));
                telefone.Executar("answer");
                telefone.Executar("back");

                // Delivery 9006 (R$ 140,00) is split DINHEIRO 100,00 + PIX 40,00: the wallet takes the PIX part.
                telefone.Executar("tap 4:iconmoney.png");
                telefone.Executar("tap Digital");
                var tela = telefone.Executar("tap PIX");
                Assert.StartsWith("== WalletQRCodePage: QRCode de Pagamento ==", Tela(tela));
                Assert.Contains("label lblValor: R$ 40,00", tela);
                // The order's external id is the order number 50006, and its amount is only the
                // PIX part: 40 of the 140.
                var pedido = PedidoPendente("50006");
                Assert.Equal("pix", pedido.wallet);
                Assert.Equal(40m, pedido.total_order);
                Assert.Equal(QrCodeDoPedido(pedido), QrCodeNaTela());

                // Polled every 3 s, the unpaid order keeps the page waiting.
                Assert.StartsWith("== WalletQRCodePage", Tela(telefone.Executar("wait 7")));
                // Seven seconds cover two 3 s polls, and the order must still be pending
                // afterwards.
                Assert.Equal("pending", Shipay.Pedidos[pedido.order_id].status);

                // Cancelar cancels the order on the wallet side and logs exactly one Pix
                // transaction for it, with status cancelled.
                Assert.StartsWith("== RennonorPayView", Tela(telefone.Executar("tap Cancelar")));
                Assert.Equal("cancelled", Shipay.Pedidos[pedido.order_id].status);
                Assert.Equal("cancelled", Assert.Single(TransacoesPix(pedido.order_id)).GetProperty("Status").GetString());

                // A second tap creates a new order for the same delivery, and PedidoPendente skips
                // the cancelled one.
                telefone.Executar("tap PIX");
                pedido = PedidoPendente("50006");
                // Approving the order here lets the page's next poll find it paid.
                Assert.True(Shipay.MarcarPago(pedido.order_id));
                // Long enough for the ticks after the approval: the paid order is confirmed once.
                tela = telefone.Executar("wait 7");
                Assert.Contains("label lblMensagem: \nPagamento Confirmado com Sucesso!", tela);

                var entrega = NoServidor(9006);
                // Paying the PIX part changes neither the delivery's value nor its split.
                Assert.Equal(140, entrega.Valor);
                Assert.Equal("MULTIPLAS FORMAS", entrega.FormaPagto);
                Assert.Equal(new Dictionary<string, decimal> { ["DINHEIRO"] = 100m, ["PIX"] = 40m }, Divisao(entrega.MeioPagamento));
                // Single shows that the polls after the approval left one transaction for the
                // order, now marked approved.
                var transacao = Assert.Single(TransacoesPix(pedido.order_id));
                Assert.Equal("approved", transacao.GetProperty("Status").GetString());

                // The printer file is decoded as Latin-1, so each byte becomes one character and
                // accented labels stay searchable.
                var impresso = Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(Pasta, "impressoras", "Impressora1.bin")));
                // The receipt starts at the first RECIBO. Searching again from index 1 must find
                // nothing, which shows it was printed once.
                var recibo = impresso.Substring(impresso.IndexOf("RECIBO", StringComparison.Ordinal));
                Assert.Equal(-1, recibo.IndexOf("RECIBO", 1, StringComparison.Ordinal));
                Assert.Contains("PIX", recibo);
                Assert.Contains("Cliente: SABOR DE MINAS", recibo);
                Assert.Contains("No.Pedido: 50006", recibo);
                Assert.Contains("Valor: 40,00", recibo);

                // Closing the confirmation returns to the delivery list, and a refresh still shows
                // the delivery as MULTIPLAS FORMAS.
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("tap OK")));
                Assert.Contains("[4] label: MULTIPLAS FORMAS", telefone.Executar("pull"));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// For AME, PIC PAY and Mercado Pago, the button creates an order for 50004 (R$ 145,00)
        /// with the matching wallet code. After that order is cancelled, tapping PIX creates a new
        /// pending order with wallet pix.
        /// </summary>
        [Theory]
        [InlineData("AME", "ame")]
        [InlineData("PIC PAY", "picpay")]
        [InlineData("Mercado Pago", "mercadopago")]
        public void PagamentoCarteira_GeraOPedidoNaCarteira_CanceladoOPixSeguinteEPix(string botao, string carteira)
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 3:iconmoney.png");
                telefone.Executar("tap Digital");

                var tela = telefone.Executar("tap " + botao);
                Assert.StartsWith("== WalletQRCodePage: QRCode de Pagamento ==", Tela(tela));
                Assert.Contains("label lblValor: R$ 145,00", tela);
                var pedido = PedidoPendente("50004");
                Assert.Equal(carteira, pedido.wallet);
                Assert.Equal(QrCodeDoPedido(pedido), QrCodeNaTela());

                Assert.StartsWith("== RennonorPayView", Tela(telefone.Executar("tap Cancelar")));
                Assert.Equal("cancelled", Shipay.Pedidos[pedido.order_id].status);

                telefone.Executar("tap PIX");
                Assert.Equal("pix", PedidoPendente("50004").wallet);
            }
            finally
            {
                telefone.Encerrar();
            }
        }
    }
}
