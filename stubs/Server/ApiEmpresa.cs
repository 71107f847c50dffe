// Stand-in for the company's delivery API (the app's Global.Uri, under /api/): couriers, deliveries, permissions,
// products, payment methods, fiscal tables, fiscal documents, boletos, external sales, PIX transactions and the
// branch's Shipay wallet credentials, read from and written to the seeded state.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelsaNo.Server
{
    public static class ApiEmpresa
    {
        public static void Mapear(WebApplication app, Seed s)
        {
            var api = app.MapGroup("/api");

            // Couriers
            api.MapGet("/usuarios/{empresa:int}/{codigo:int}", (int empresa, int codigo) =>
            {
                lock (s)
                {
                    var u = s.Usuarios.FirstOrDefault(x => x.Empresa == empresa && x.Codigo == codigo);
                    return u == null ? Results.NotFound() : Json(u);
                }
            });

            api.MapPut("/usuarios/{id:int}", (int id, Usuarios dados) =>
            {
                lock (s)
                {
                    var u = s.Usuarios.FirstOrDefault(x => x.Id == id);
                    if (u == null)
                        return Results.NotFound();
                    // The device and app data change; the login (company, code, password) stays the server's.
                    u.Imei = dados.Imei;
                    u.Modelo = dados.Modelo;
                    u.So = dados.So;
                    u.Versao = dados.Versao;
                    u.VersaoAPP = dados.VersaoAPP;
                    u.IdOneSignal = dados.IdOneSignal;
                    u.OffLine = dados.OffLine;
                    return Results.NoContent();
                }
            });

            api.MapPut("/usuarios/alterarstatus/{id:int}/{status:int}", (int id, int status) =>
            {
                lock (s)
                {
                    var u = s.Usuarios.FirstOrDefault(x => x.Id == id);
                    if (u == null)
                        return Results.NotFound();
                    // 1 is what the app sends when the courier leaves: off line.
                    u.OffLine = status == 1;
                    return Results.NoContent();
                }
            });

            api.MapPut("/usuarios/placa/{id:int}/{placa}", (int id, string placa) =>
            {
                lock (s)
                {
                    var u = s.Usuarios.FirstOrDefault(x => x.Id == id);
                    if (u == null)
                        return Results.NotFound();
                    u.Placa = placa;
                    return Results.NoContent();
                }
            });

            api.MapPut("/usuarios/localizar/{id:int}", (int id, Localizar local) =>
            {
                lock (s)
                {
                    var u = s.Usuarios.FirstOrDefault(x => x.Id == id);
                    if (u == null)
                        return Results.NotFound();
                    u.Latitude = local.Latitude;
                    u.Longitude = local.Longitude;
                    return Results.NoContent();
                }
            });

            // Company permissions and SMS
            api.MapGet("/empresapermissao/{filial:int}", (int filial) =>
            {
                lock (s)
                {
                    var p = s.Permissoes.FirstOrDefault(x => x.Empresa == filial);
                    return p == null ? Results.NotFound() : Json(p);
                }
            });

            api.MapPost("/empresapermissao/enviarsms/{empresa:int}", (int empresa, MensagemModel msg) =>
            {
                lock (s)
                {
                    var p = s.Permissoes.FirstOrDefault(x => x.Empresa == empresa);
                    if (p == null || !p.EnviaSmsEntrega || string.IsNullOrEmpty(p.CaminhoPabxSms))
                        return Results.NotFound();
                    if (string.IsNullOrWhiteSpace(msg?.Telefone) || string.IsNullOrWhiteSpace(msg.Mensagem))
                        return Results.BadRequest();
                    s.Sms.Add(new SmsEnviado { Empresa = empresa, CaminhoPabxSms = p.CaminhoPabxSms, Telefone = msg.Telefone, Mensagem = msg.Mensagem, Data = Seed.Agora() });
                    return Results.Ok();
                }
            });

            api.MapGet("/marcagas/get/empresa/{empresa:int}", (int empresa) =>
            {
                lock (s)
                {
                    return Json(s.MarcasGas.Where(x => x.Empresa == empresa).OrderBy(x => x.Prioridade).ToList());
                }
            });

            // Deliveries
            api.MapGet("/entregas/{empresa:int}/{usuario:int}", (int empresa, int usuario) =>
            {
                lock (s)
                {
                    var hoje = Seed.Agora().Date;
                    return Json(s.Entregas
                        .Where(x => x.Empresa == empresa && x.Entregador == usuario
                                    && (x.Data.Date == hoje || x.Status == 0 || x.Status == 1 || x.Status == 4))
                        .OrderBy(x => x.Id).ToList());
                }
            });

            api.MapPut("/entregas/{id:int}", (int id, Entregas dados) =>
            {
                lock (s)
                {
                    int i = s.Entregas.FindIndex(x => x.Id == id);
                    if (i < 0)
                        return Results.NotFound();
                    var antiga = s.Entregas[i];
                    dados.Id = id;
                    if (dados.Data == default)
                        dados.Data = antiga.Data;
                    if (dados.Status == 2 && dados.DataConclusao == null)
                        dados.DataConclusao = antiga.DataConclusao ?? Seed.Agora();
                    s.Entregas[i] = dados;
                    return Results.NoContent();
                }
            });

            api.MapPut("/entregas/alterarstatus/{id:int}/{status:int}", (int id, int status) =>
            {
                lock (s)
                {
                    var e = s.Entregas.FirstOrDefault(x => x.Id == id);
                    if (e == null)
                        return Results.NotFound();
                    e.Status = status;
                    if (status == 2 && e.DataConclusao == null)
                        e.DataConclusao = Seed.Agora();
                    return Results.NoContent();
                }
            });

            api.MapGet("/entregas/{inicio}/{fim}/{empresa:int}/{usuario:int}/{status:int}", (string inicio, string fim, int empresa, int usuario, int status) =>
            {
                if (!DateTime.TryParseExact(inicio, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1)
                    || !DateTime.TryParseExact(fim, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2))
                    return Results.BadRequest();
                lock (s)
                {
                    return Json(s.Entregas
                        .Where(x => x.Empresa == empresa && x.Entregador == usuario && x.Status == status)
                        .Where(x => (x.DataConclusao ?? x.Data).Date >= d1 && (x.DataConclusao ?? x.Data).Date <= d2)
                        .OrderBy(x => x.Id).ToList());
                }
            });

            api.MapGet("/entregas/get/verificar/{id:int}", (int id) =>
            {
                lock (s)
                {
                    // Still there and not cancelled by the dispatch desk.
                    return Json(s.Entregas.Any(x => x.Id == id && x.Status != 3));
                }
            });

            // Payment methods and products
            api.MapGet("/meiopagamentoes", (int? empresa) =>
            {
                if (empresa == null)
                    return Results.BadRequest();
                lock (s)
                {
                    return Json(s.MeiosPagamento.Where(x => x.Empresa == empresa).OrderBy(x => x.id).ToList());
                }
            });

            api.MapGet("/produtovenda/get/{empresa:int}", (int empresa) =>
            {
                lock (s)
                {
                    return Json(s.Produtos.Where(x => x.Empresa == empresa).OrderBy(x => x.Codigo).ToList());
                }
            });

            // External sales
            api.MapPost("/usuariovenda", (HttpContext ctx, JsonObject usuario) =>
            {
                lock (s)
                {
                    int id = s.NovoId();
                    usuario["Id"] = id;
                    s.UsuariosVenda.Add(usuario);
                    return Results.Created(Local(ctx, id), usuario);
                }
            });

            api.MapPost("/enderecovenda", (HttpContext ctx, JsonObject endereco) =>
            {
                lock (s)
                {
                    int id = s.NovoId();
                    endereco["Id"] = id;
                    s.EnderecosVenda.Add(endereco);
                    return Results.Created(Local(ctx, id), endereco);
                }
            });

            api.MapPost("/compra", (HttpContext ctx, JsonObject compra) =>
            {
                lock (s)
                {
                    int id = s.NovoId();
                    compra["Id"] = id;
                    if (string.IsNullOrEmpty((string)compra["Numero"]))
                        compra["Numero"] = id.ToString();
                    s.Compras.Add(compra);
                    return Results.Created(Local(ctx, id), compra);
                }
            });

            api.MapPost("/compraitem", (JsonArray itens) =>
            {
                lock (s)
                {
                    foreach (var item in itens.OfType<JsonObject>())
                    {
                        item["Id"] = s.NovoId();
                        s.ComprasItens.Add((JsonObject)item.DeepClone());
                    }
                    return Json(itens);
                }
            });

            api.MapPost("/compra/compraoffline", (HttpContext ctx, JsonObject compra) =>
            {
                lock (s)
                {
                    int id = s.NovoId();
                    compra["Id"] = id;
                    if (string.IsNullOrEmpty((string)compra["Numero"]))
                        compra["Numero"] = id.ToString();
                    if (compra["Usuario"] is JsonObject usuario)
                    {
                        usuario["Id"] = s.NovoId();
                        compra["UsuarioVendaId"] = (int)usuario["Id"];
                        s.UsuariosVenda.Add((JsonObject)usuario.DeepClone());
                    }
                    if (compra["Endereco"] is JsonObject endereco)
                    {
                        endereco["Id"] = s.NovoId();
                        endereco["UsuarioVendaId"] = (int?)compra["UsuarioVendaId"] ?? 0;
                        compra["EnderecoVendaId"] = (int)endereco["Id"];
                        s.EnderecosVenda.Add((JsonObject)endereco.DeepClone());
                    }
                    foreach (var item in (compra["CompraItem"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        item["Id"] = s.NovoId();
                        item["CompraId"] = id;
                        s.ComprasItens.Add((JsonObject)item.DeepClone());
                    }
                    compra["SincronizadoNuvem"] = true;
                    s.Compras.Add(compra);
                    return Results.Created(Local(ctx, id), compra);
                }
            });

            api.MapPost("/pixtransacao", (JsonObject transacao) =>
            {
                lock (s)
                {
                    string idOrdem = (string)transacao["IdOrdem"];
                    var existente = string.IsNullOrEmpty(idOrdem) ? null : s.PixTransacoes.FirstOrDefault(x => (string)x["IdOrdem"] == idOrdem);
                    if (existente != null)
                    {
                        transacao["Id"] = (int)existente["Id"];
                        s.PixTransacoes[s.PixTransacoes.IndexOf(existente)] = transacao;
                    }
                    else
                    {
                        transacao["Id"] = s.NovoId();
                        s.PixTransacoes.Add(transacao);
                    }
                    return Json(transacao);
                }
            });

            // Fiscal tables
            api.MapGet("/nfiscal/{filial:int}/{usuario:int}", (int filial, int usuario) =>
            {
                lock (s)
                {
                    return Json(s.NumeracaoFiscal.Where(x => x.Empresa == filial && x.Entregador == usuario).ToList());
                }
            });

            api.MapGet("/dadosempresa/{filial:int}/{tipo}", (int filial, string tipo) =>
            {
                lock (s)
                {
                    var d = s.DadosEmpresa.FirstOrDefault(x => x.Empresa == filial);
                    return d == null ? Results.NotFound() : Json(d);
                }
            });

            api.MapGet("/nfceconfig/get/{filial:int}", (int filial) =>
            {
                lock (s)
                {
                    return s.ConfigNFCe.TryGetValue(filial, out var c) ? Json(c) : Results.NotFound();
                }
            });

            // Fiscal documents issued by the app
            api.MapPost("/dadosfiscais", (HttpContext ctx, DadosFiscaisModel dados) =>
            {
                lock (s)
                {
                    var mesmo = string.IsNullOrEmpty(dados.Chave) ? null : s.DadosFiscais.FirstOrDefault(x => x.Chave == dados.Chave);
                    dados.Sincronizado = true;
                    dados.DataSincronizacao = Seed.Agora();
                    if (mesmo != null)
                    {
                        dados.Id = mesmo.Id;
                        s.DadosFiscais[s.DadosFiscais.IndexOf(mesmo)] = dados;
                    }
                    else
                    {
                        dados.Id = s.NovoId();
                        s.DadosFiscais.Add(dados);
                    }
                    return Results.Created(Local(ctx, dados.Id), dados);
                }
            });

            api.MapGet("/dadosfiscais/get/fiscal/empresa/{empresa:int}/pedido/{pedido:int}", (int empresa, int pedido) =>
            {
                lock (s)
                {
                    var docs = s.DadosFiscais.Where(x => x.Empresa == empresa && x.Pedido == pedido).OrderByDescending(x => x.Id).ToList();
                    // An authorised, not cancelled document comes first; otherwise the latest one.
                    // With none it answers null, which the app reads as not issued.
                    var d = docs.FirstOrDefault(x => x.Cancelada != true && new int?[] { 100, 108, 109, 111 }.Contains(x.WS2)) ?? docs.FirstOrDefault();
                    return Json(d);
                }
            });

            api.MapGet("/boleto/{empresa:int}/{pedido:int}", (int empresa, int pedido) =>
            {
                lock (s)
                {
                    var b = s.Boletos.FirstOrDefault(x => x.Empresa == empresa && x.Pedido == pedido);
                    return b == null ? Results.NotFound() : Json(b);
                }
            });

            api.MapGet("/rennonorpayconfig/{filial:int}", (int filial) =>
            {
                lock (s)
                {
                    var c = s.RennonorPay.FirstOrDefault(x => x.Empresa == filial);
                    return c == null ? Results.NotFound() : Json(c);
                }
            });
        }

        public static IResult Json(object valor)
        {
            return Results.Json(valor, Seed.Json);
        }

        /// <summary>
        /// Absolute address of the new record; the app reads the id from its last segment.
        /// </summary>
        private static string Local(HttpContext ctx, int id)
        {
            return $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}{ctx.Request.Path.Value.TrimEnd('/')}/{id}";
        }
    }
}
