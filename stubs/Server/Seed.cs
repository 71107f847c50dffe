// Stand-in servers: the one seeded, in-memory state behind the company API, the customer API, ViaCEP, IBPT, Shipay
// and SMTP. Loaded from seed.json at start (delivery and boleto dates become today's); it changes while the process
// runs and the file is never written.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace TelsaNo.Server
{
    public class Seed
    {
        /// <summary>
        /// Property names as declared (the app's JSON names), read case-insensitively like Newtonsoft does.
        /// </summary>
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// The state of the server started last (tests use it to look at what the app sent).
        /// </summary>
        public static Seed Atual { get; private set; }

        public List<Usuarios> Usuarios { get; set; } = new List<Usuarios>();
        public List<EmpresaPermissao> Permissoes { get; set; } = new List<EmpresaPermissao>();
        public List<MarcaGasModel> MarcasGas { get; set; } = new List<MarcaGasModel>();
        public List<MeioPagamento> MeiosPagamento { get; set; } = new List<MeioPagamento>();
        public List<ProdutoModel> Produtos { get; set; } = new List<ProdutoModel>();
        public List<NumeracaoFiscalModel> NumeracaoFiscal { get; set; } = new List<NumeracaoFiscalModel>();
        public List<DadosEmpresaModel> DadosEmpresa { get; set; } = new List<DadosEmpresaModel>();
        /// <summary>NFC-e configuration per branch code.</summary>
        public Dictionary<int, ConfigDMFModel> ConfigNFCe { get; set; } = new Dictionary<int, ConfigDMFModel>();
        public List<RennonorPayConfigModel> RennonorPay { get; set; } = new List<RennonorPayConfigModel>();
        public List<Entregas> Entregas { get; set; } = new List<Entregas>();
        public List<BoletoModel> Boletos { get; set; } = new List<BoletoModel>();
        public List<DadosFiscaisModel> DadosFiscais { get; set; } = new List<DadosFiscaisModel>();
        /// <summary>Customers per company code.</summary>
        public Dictionary<int, List<ClientesModel>> Clientes { get; set; } = new Dictionary<int, List<ClientesModel>>();
        public List<ClientesPreco> Precos { get; set; } = new List<ClientesPreco>();
        public List<CepModel> Ceps { get; set; } = new List<CepModel>();
        /// <summary>IBPT rows per UF.</summary>
        public Dictionary<string, List<IbptLinha>> Ibpt { get; set; } = new Dictionary<string, List<IbptLinha>>();
        public CredencialSmtp Smtp { get; set; } = new CredencialSmtp();

        // What the app sends, kept as sent (with the ids given here).
        public readonly List<JsonObject> UsuariosVenda = new List<JsonObject>();
        public readonly List<JsonObject> EnderecosVenda = new List<JsonObject>();
        public readonly List<JsonObject> Compras = new List<JsonObject>();
        public readonly List<JsonObject> ComprasItens = new List<JsonObject>();
        public readonly List<JsonObject> PixTransacoes = new List<JsonObject>();
        public readonly List<SmsEnviado> Sms = new List<SmsEnviado>();
        public readonly Dictionary<string, PedidoShipay> PedidosShipay = new Dictionary<string, PedidoShipay>();
        public readonly Dictionary<string, int> TokensShipay = new Dictionary<string, int>();

        private int _ultimoId = 100000;

        public int NovoId()
        {
            return Interlocked.Increment(ref _ultimoId);
        }

        /// <summary>
        /// Local time without a zone, the way the app's own dates travel.
        /// </summary>
        public static DateTime Agora()
        {
            return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
        }

        public static Seed Carregar(string path)
        {
            var raiz = JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
            var hoje = Agora().Date;

            // Deliveries: "Dia" (days from today, default 0), "Hora" and "HoraConclusao" become Data and DataConclusao.
            foreach (var e in (raiz["Entregas"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var dia = hoje.AddDays((int?)e["Dia"] ?? 0);
                e["Data"] = dia.Add(TimeSpan.Parse((string)e["Hora"] ?? "08:00", CultureInfo.InvariantCulture)).ToString("s");
                if (e["HoraConclusao"] != null)
                {
                    e["DataConclusao"] = dia.Add(TimeSpan.Parse((string)e["HoraConclusao"], CultureInfo.InvariantCulture)).ToString("s");
                }
                e.Remove("Dia");
                e.Remove("Hora");
                e.Remove("HoraConclusao");
            }

            // Boletos: issued today, due "DiasVencimento" days later.
            foreach (var b in (raiz["Boletos"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                b["DataDocumento"] = hoje.ToString("yyyy-MM-dd");
                b["DataProcessamento"] = hoje.ToString("yyyy-MM-dd");
                b["DataVencimento"] = hoje.AddDays((int?)b["DiasVencimento"] ?? 30).ToString("yyyy-MM-dd");
                b.Remove("DiasVencimento");
            }

            var seed = raiz.Deserialize<Seed>(Json);
            var agora = Agora();

            foreach (var m in seed.MeiosPagamento.Where(x => x.UltimaAtualizacao == default))
                m.UltimaAtualizacao = agora;
            foreach (var c in seed.Clientes.Values.SelectMany(x => x))
                c.UltimaAtualizacao = agora;
            foreach (var p in seed.Precos.Where(x => x.UltimaAtualizacao == default))
                p.UltimaAtualizacao = agora;
            foreach (var b in seed.Boletos.Where(x => string.IsNullOrEmpty(x.Codigobarras)))
                MontarCodigoDeBarras(b);

            Atual = seed;
            return seed;
        }

        /// <summary>
        /// The issuing service's access key (EmpCK) for a partner key (EmpPK), or null when no branch has that key.
        /// </summary>
        public string ChaveAcessoDoParceiro(string empPK)
        {
            lock (this)
            {
                return ConfigNFCe.Values.FirstOrDefault(x => x.EmpPK == empPK)?.EmpCK;
            }
        }

        /// <summary>
        /// FEBRABAN barcode and typeable line of a Banco do Brasil boleto (7-digit agreement: the free field is
        /// "000000" + NossoNumero(17) + Carteira(2)).
        /// </summary>
        private static void MontarCodigoDeBarras(BoletoModel b)
        {
            var vencimento = DateTime.ParseExact(b.DataVencimento, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            int fator = ((int)(vencimento - new DateTime(1997, 10, 7)).TotalDays - 1000) % 9000 + 1000;
            string valor = ((long)Math.Round((decimal)b.Valor * 100)).ToString("D10");
            string campoLivre = "000000" + b.NossoNumero.PadLeft(17, '0') + b.Carteira.ToString("D2");
            string banco = b.CodigoBanco.ToString("D3") + "9";
            string semDv = banco + fator.ToString("D4") + valor + campoLivre;

            int soma = 0, peso = 2;
            for (int i = semDv.Length - 1; i >= 0; i--)
            {
                soma += (semDv[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int dv = 11 - soma % 11;
            if (dv == 0 || dv == 10 || dv == 11)
                dv = 1;

            b.Codigobarras = banco + dv + semDv.Substring(4);

            string c1 = banco + campoLivre.Substring(0, 5);
            string c2 = campoLivre.Substring(5, 10);
            string c3 = campoLivre.Substring(15, 10);
            c1 += Modulo10(c1);
            c2 += Modulo10(c2);
            c3 += Modulo10(c3);
            b.LinhaDigitavel = $"{c1.Substring(0, 5)}.{c1.Substring(5)} {c2.Substring(0, 5)}.{c2.Substring(5)} {c3.Substring(0, 5)}.{c3.Substring(5)} {dv} {fator:D4}{valor}";
        }

        private static int Modulo10(string numero)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                int p = (numero[i] - '0') * peso;
                soma += p / 10 + p % 10;
                peso = peso == 2 ? 1 : 2;
            }
            return (10 - soma % 10) % 10;
        }
    }
}
