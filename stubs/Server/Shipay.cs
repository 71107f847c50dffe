// Stand-in for Shipay, the wallet/PIX payment service (the app's Global.ShiPayEndPoint, under /shipay/): POST pdvauth,
// POST order (with the PIX copy-and-paste text and its QR code as a PNG), GET order/{id}, DELETE order/{id}.
// A payment service: an order stays unpaid (pending) until a test calls Shipay.MarcarPago; no HTTP call pays it.
using System.Globalization;
using System.Text;
using QRCoder;

namespace TelsaNo.Server
{
    public class PedidoShipay
    {
        public string order_id { get; set; }
        public string external_id { get; set; }
        public string wallet { get; set; }
        public string status { get; set; }
        public decimal total_order { get; set; }
        public decimal paid_amount { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public List<ItemShipay> items { get; set; } = new List<ItemShipay>();
        public string qr_code_text { get; set; }
        public string qr_code { get; set; }
        public string pix_dict_key { get; set; }
        public string pix_psp { get; set; }
        public string comprador { get; set; }
        /// <summary>The wallet account (RennonorPayConfigModel.Id) whose token created the order.</summary>
        public int Conta { get; set; }
    }

    public class ItemShipay
    {
        public string item_title { get; set; }
        public decimal quantity { get; set; }
        public decimal unit_price { get; set; }
    }

    public class AuthShipay
    {
        public string access_key { get; set; }
        public string client_id { get; set; }
        public string secret_key { get; set; }
    }

    public class NovoPedidoShipay
    {
        public System.Text.Json.Nodes.JsonObject buyer { get; set; }
        public List<ItemShipay> items { get; set; }
        public string order_ref { get; set; }
        public decimal total { get; set; }
        public string wallet { get; set; }
    }

    public static class Shipay
    {
        public const string Psp = "TELSANO PSP STAND-IN";
        private static readonly string[] Carteiras = { "ame", "picpay", "pix", "mercadopago", "pagseguro", "cielo" };

        public static void Mapear(WebApplication app, Seed s)
        {
            var api = app.MapGroup("/shipay");

            api.MapPost("/pdvauth", (AuthShipay auth) =>
            {
                lock (s)
                {
                    var conta = s.RennonorPay.FirstOrDefault(x => x.RennonorPayAccessKey == auth?.access_key
                        && x.RennonorPaySecretKey == auth?.secret_key && x.RennonorPayClientId == auth?.client_id);
                    if (conta == null)
                        return Results.Json(new { message = "Invalid credentials" }, statusCode: 401);
                    string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
                    s.TokensShipay[token] = conta.Id;
                    return Results.Json(new { access_token = token, refresh_token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant() });
                }
            });

            api.MapPost("/order", (HttpContext ctx, NovoPedidoShipay pedido) =>
            {
                lock (s)
                {
                    int? conta = Conta(ctx, s);
                    if (conta == null)
                        return Results.Json(new { message = "Unauthorized" }, statusCode: 401);
                    if (pedido == null || pedido.total <= 0 || pedido.items == null || pedido.items.Count == 0 || !Carteiras.Contains(pedido.wallet))
                        return Results.Json(new { message = "Invalid order: total, items and wallet are required" }, statusCode: 400);

                    var config = s.RennonorPay.First(x => x.Id == conta);
                    var recebedor = s.DadosEmpresa.FirstOrDefault(x => x.Empresa == config.Empresa);
                    var agora = Seed.Agora();
                    var novo = new PedidoShipay
                    {
                        order_id = Guid.NewGuid().ToString(),
                        external_id = pedido.order_ref,
                        wallet = pedido.wallet,
                        status = "pending",
                        total_order = pedido.total,
                        created_at = agora,
                        updated_at = agora,
                        items = pedido.items,
                        comprador = pedido.buyer?.ToJsonString(),
                        Conta = conta.Value,
                        pix_dict_key = pedido.wallet == "pix" ? recebedor?.CNPJ : null,
                        pix_psp = pedido.wallet == "pix" ? Psp : null
                    };
                    novo.qr_code_text = TextoPix(recebedor?.CNPJ ?? config.RennonorPayClientId, recebedor?.Nome ?? "RECEBEDOR", recebedor?.Cidade ?? "CIDADE", pedido.total, pedido.order_ref);
                    novo.qr_code = "data:image/png;base64," + Convert.ToBase64String(new PngByteQRCode(new QRCodeGenerator().CreateQrCode(novo.qr_code_text, QRCodeGenerator.ECCLevel.M)).GetGraphic(6));
                    s.PedidosShipay[novo.order_id] = novo;

                    return Results.Json(new
                    {
                        deep_link = novo.qr_code_text,
                        order_id = novo.order_id,
                        qr_code = novo.qr_code,
                        qr_code_text = novo.qr_code_text,
                        status = novo.status,
                        pix_dict_key = novo.pix_dict_key,
                        pix_psp = novo.pix_psp,
                        wallet = novo.wallet
                    }, statusCode: 201);
                }
            });

            api.MapGet("/order/{orderId}", (HttpContext ctx, string orderId) =>
            {
                lock (s)
                {
                    int? conta = Conta(ctx, s);
                    if (conta == null)
                        return Results.Json(new { message = "Unauthorized" }, statusCode: 401);
                    if (!s.PedidosShipay.TryGetValue(orderId, out var p) || p.Conta != conta)
                        return Results.Json(new { message = "Order not found" }, statusCode: 404);
                    return Results.Json(new
                    {
                        order_id = p.order_id,
                        status = p.status,
                        total_order = p.total_order,
                        paid_amount = p.paid_amount,
                        wallet = p.wallet,
                        created_at = p.created_at,
                        updated_at = p.updated_at,
                        items = p.items,
                        external_id = p.external_id
                    });
                }
            });

            api.MapDelete("/order/{orderId}", (HttpContext ctx, string orderId) =>
            {
                lock (s)
                {
                    int? conta = Conta(ctx, s);
                    if (conta == null)
                        return Results.Json(new { message = "Unauthorized" }, statusCode: 401);
                    if (!s.PedidosShipay.TryGetValue(orderId, out var p) || p.Conta != conta)
                        return Results.Json(new { message = "Order not found" }, statusCode: 404);
                    // An unpaid order is cancelled; a paid one is refunded.
                    if (p.status == "pending")
                        p.status = "cancelled";
                    else if (p.status == "approved")
                        p.status = "refunded";
                    p.updated_at = Seed.Agora();
                    return Results.Json(new { order_id = p.order_id, status = p.status });
                }
            });
        }

        /// <summary>
        /// The payer pays: a pending order becomes approved with its total paid. For tests only (in-process); false
        /// when the order is unknown or no longer pending.
        /// </summary>
        public static bool MarcarPago(string orderId)
        {
            var s = Seed.Atual;
            if (s == null)
                return false;
            lock (s)
            {
                if (orderId == null || !s.PedidosShipay.TryGetValue(orderId, out var p) || p.status != "pending")
                    return false;
                p.status = "approved";
                p.paid_amount = p.total_order;
                p.updated_at = Seed.Agora();
                return true;
            }
        }

        /// <summary>
        /// Orders of the server started last, by order_id.
        /// </summary>
        public static IReadOnlyDictionary<string, PedidoShipay> Pedidos
        {
            get
            {
                var s = Seed.Atual;
                if (s == null)
                    return new Dictionary<string, PedidoShipay>();
                lock (s)
                {
                    return new Dictionary<string, PedidoShipay>(s.PedidosShipay);
                }
            }
        }

        private static int? Conta(HttpContext ctx, Seed s)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            return s.TokensShipay.TryGetValue(auth.Substring(7).Trim(), out int conta) ? conta : null;
        }

        /// <summary>
        /// PIX copy-and-paste text (BR Code, EMV fields with CRC16-CCITT) for the receiver's key and the amount.
        /// </summary>
        private static string TextoPix(string chave, string nome, string cidade, decimal valor, string referencia)
        {
            string txid = new string(SemAcento(referencia ?? "").Where(char.IsLetterOrDigit).Take(25).ToArray());
            string texto = Campo("00", "01") + Campo("01", "12")
                + Campo("26", Campo("00", "br.gov.bcb.pix") + Campo("01", chave))
                + Campo("52", "0000") + Campo("53", "986") + Campo("54", valor.ToString("0.00", CultureInfo.InvariantCulture))
                + Campo("58", "BR") + Campo("59", Cortar(SemAcento(nome).ToUpperInvariant(), 25)) + Campo("60", Cortar(SemAcento(cidade).ToUpperInvariant(), 15))
                + Campo("62", Campo("05", txid.Length == 0 ? "***" : txid)) + "6304";
            return texto + Crc16(texto).ToString("X4");
        }

        private static string Campo(string id, string valor)
        {
            return id + valor.Length.ToString("D2") + valor;
        }

        private static string Cortar(string texto, int tamanho)
        {
            return texto.Length > tamanho ? texto.Substring(0, tamanho).TrimEnd() : texto;
        }

        private static string SemAcento(string texto)
        {
            return new string(texto.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }

        private static int Crc16(string texto)
        {
            int crc = 0xFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(texto))
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }
    }
}
