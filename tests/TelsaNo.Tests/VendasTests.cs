/*
 * Runs phone sessions through the sales flows and checks three stores: the screen text from
 * Executar, server lists in Seed.Atual copied by NoServidor, and the phone's SQLite file read
 * directly by Tabela. The static helpers script the repeated gestures: finding a list row by its
 * label, adding a product, searching a customer, confirming the order, and a whole offline sale.
 * ModoOfflineComTabelas leaves a phone in offline mode with its tables loaded. Several tests close
 * a phone and call Ligar again, often without internet, so the results depend on what the app
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Sales: the external sale online, offline sales mode on and off, the offline tables, offline sales
    /// kept on the phone and their sync: what the courier sees, what the
    /// server holds and what the phone's SQLite holds.
    /// </summary>
    public class VendasTests : AmbienteTelefone
    {
        /// <summary>
        /// Opens RennonorNFCe.db3 under Pasta with a new connection on every call and returns all
        /// rows of T as currently stored on disk.
        /// </summary>
        List<T> Tabela<T>() where T : new()
        {
            using (var banco = new SQLite.SQLiteConnection(Path.Combine(Pasta, "DataBase", "RennonorNFCe.db3")))
                return banco.Table<T>().ToList();
        }

        /// <summary>
        /// Copies the chosen server list under the lock. DeepClone detaches each object, so later
        /// server changes cannot alter what the test asserts on.
        /// </summary>
        static List<JsonObject> NoServidor(Func<Seed, List<JsonObject>> lista)
        {
            lock (Seed.Atual)
                return lista(Seed.Atual).Select(o => (JsonObject)o.DeepClone()).ToList();
        }

        // The row of a list on screen whose label reads texto.
        static int Linha(string tela, string lista, string texto)
        {
            // Takes the indented lines right after the "list <name>:" header. The block ends at
            // the first line that does not start with two spaces.
            var linhas = tela.Split('\n').Select(l => l.TrimEnd('\r'))
                .SkipWhile(l => !l.StartsWith("list " + lista + ":")).Skip(1)
                .TakeWhile(l => l.StartsWith("  "));
            // The "] label: " prefix makes the match cover the whole label, so P13 does not match
            // a longer label that ends in P13.
            var achada = linhas.FirstOrDefault(l => l.EndsWith("] label: " + texto));
            Assert.True(achada != null, texto + " não está em " + lista);
            // Lines look like "  [1] label: P45", so the index starts at position 3, after the two
            // spaces and '[', and runs to the first ']'. That example gives 1.
            return int.Parse(achada.Substring(3, achada.IndexOf(']') - 3));
        }

        static string Adicionar(Telefone telefone, string produto, int qtde)
        {
            // The row is looked up on the current screen, so the product's position in the list
            // does not matter.
            telefone.Executar("select lvProdutos " + Linha(telefone.Tela(), "lvProdutos", produto));
            // bnt1 is tapped qtde times, once per unit. imgAdd then puts the product in the cart,
            // and that screen is returned.
            for (int i = 0; i < qtde; i++)
                telefone.Executar("tap bnt1");
            return telefone.Executar("tap imgAdd");
        }

        static string EscolherCliente(Telefone telefone, string busca)
        {
            // The search needs at least four characters. select 0 takes the first result and fills
            // in that customer.
            telefone.Executar("tap imgPesquisar");
            telefone.Executar("type sbPesquisar " + busca);
            telefone.Executar("tap sbPesquisar");
            return telefone.Executar("select 0");
        }

        static string Concluir(Telefone telefone)
        {
            // The confirmation question must appear before it is answered with Ok. The returned
            // screen shows the outcome.
            Assert.Contains("Realmente deseja cadastrar esse Pedido?", telefone.Executar("tap bntConcluir"));
            return telefone.Executar("answer Ok");
        }

        // Logs in, switches offline sales mode on and updates the offline tables.
        Telefone ModoOfflineComTabelas()
        {
            // This also logs in, so the caller gets a phone already on VendasOfflinePage and must
            // call Encerrar on it.
            var telefone = Ligar();
            Entrar(telefone);
            telefone.Executar("tap Ativar Modo Offline");
            telefone.Executar("tap Atualizar Tabelas");
            Assert.Contains("Tabelas atualizadas com sucesso!", telefone.Executar("tap Atualizar Agora"));
            Assert.StartsWith("== VendasOfflinePage", Tela(telefone.Executar("answer")));
            return telefone;
        }

        static string VenderOffline(Telefone telefone, string cliente, string produto, int qtde, string forma)
        {
            telefone.Executar("tap NOVA VENDA");
            EscolherCliente(telefone, cliente);
            telefone.Executar("tap bntContinuar");
            Adicionar(telefone, produto, qtde);
            telefone.Executar("pick pckFormaPagto " + forma);
            return Concluir(telefone);
        }

        /// <summary>
        /// An online sale to an existing customer: the search needs four characters, the customer's
        /// own prices apply, and the server stores a sales user, an address, a purchase and its
        /// items, all linked by id.
        /// </summary>
        [Fact]
        public void VendaExterna_ClienteDaPesquisaComSeusPrecos_UmaFormaDePagamento_ServidorGuardaPedidoLigado()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                Assert.StartsWith("== EnderecoCliente", Tela(telefone.Executar("tap Novo Pedido")));
                telefone.Executar("tap imgPesquisar");
                telefone.Executar("type sbPesquisar MAR");
                Assert.Contains("** alerta: Ooops — Informe pelo menos 4 Caracteres e tente novamente!", telefone.Executar("tap sbPesquisar"));
                telefone.Executar("answer");
                telefone.Executar("type sbPesquisar MARIA");
                telefone.Executar("tap sbPesquisar");
                var tela = telefone.Executar("select 0");
                Assert.Contains("entry etrNome [Maria Aparecida]: MARIA APARECIDA SOUZA", tela);
                Assert.Contains("entry etrCep [39400-000]: 30160-011", tela);
                Assert.Contains("entry etrEndereco [End: Rua Jovito batista]: RUA DA BAHIA", tela);

                tela = telefone.Executar("tap bntContinuar");
                Assert.Contains("título: label lblLimiteCliente: R$ 300,00", tela);
                // The customer's price list shows P13 at R$ 108,00 in the product list.
                Assert.Contains("[0] label: P13" + Environment.NewLine + "  [0] label: R$ 108,00", tela);
                Adicionar(telefone, "P13", 2);
                tela = Adicionar(telefone, "AGUA MINERAL 20L", 1);
                // 2 × 108 + 1 × 15 = 231,00.
                Assert.Contains("entry etrTotalPedido: 231,00", tela);

                // Online, a sale pays with one method: the split is offered only in offline mode.
                Assert.Contains("picker pckFormaPagto:   {BOLETO | CRÉDITO | DÉBITO | DINHEIRO | NOTA | PIX}", tela);
                telefone.Executar("pick pckFormaPagto CRÉDITO");
                Assert.Contains("Pedido Cadastrado com sucesso!", Concluir(telefone));
                Assert.StartsWith("== Entrega: Olá JOAO", Tela(telefone.Executar("answer")));
            }
            finally
            {
                telefone.Encerrar();
            }

            // After the phone closes, each server list must hold exactly one row from this sale.
            var usuario = Assert.Single(NoServidor(s => s.UsuariosVenda));
            var endereco = Assert.Single(NoServidor(s => s.EnderecosVenda));
            var compra = Assert.Single(NoServidor(s => s.Compras));
            Assert.Equal(1, (int)usuario["Codigo"]);
            Assert.Equal("31988887777", (string)usuario["Telefone"]);
            Assert.Equal("RUA DA BAHIA", (string)endereco["Endereco"]);
            Assert.Equal((int)usuario["Id"], (int)endereco["UsuarioVendaId"]);
            Assert.Equal((int)usuario["Id"], (int)compra["UsuarioVendaId"]);
            Assert.Equal((int)endereco["Id"], (int)compra["EnderecoVendaId"]);
            Assert.True((bool)compra["VendaExterna"]);
            Assert.Equal("CRÉDITO", (string)compra["FormaPagto"]);
            var itens = NoServidor(s => s.ComprasItens);
            Assert.All(itens, i => Assert.Equal((int)compra["Id"], (int)i["CompraId"]));
            // Items are formatted as ProdutoVendaId:Qtde:Total and sorted, so the order they were
            // sent in does not matter: two units at 108 give 216, and one at 15 gives 15.
            Assert.Equal(new[] { "1:2:216", "3:1:15" }, itens.Select(i => $"{i["ProdutoVendaId"]}:{(double)i["Qtde"]}:{(double)i["Total"]}").OrderBy(x => x));
        }

        /// <summary>
        /// Losing the connection after the search but before selecting makes the selection show the
        /// error modal, and the customer is not filled in.
        /// </summary>
        [Fact]
        public void VendaExterna_SemConexaoAoBuscarOsPrecosDoCliente_MostraOErroSemPreencherOCliente()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap Novo Pedido");
                telefone.Executar("tap imgPesquisar");
                telefone.Executar("type sbPesquisar MARIA");
                telefone.Executar("tap sbPesquisar");
                // Aparelho.SemInternet is shared state, so finally switches it back off before the
                // next test.
                Xamarin.Essentials.Aparelho.SemInternet = true;

                var tela = telefone.Executar("select 0");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.Contains("label lblMensagem: Verifique sua conexão com a internet!", tela);
            }
            finally
            {
                Xamarin.Essentials.Aparelho.SemInternet = false;
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// Calls the view model directly while a phone is running. A date far in the past returns
        /// every customer of company 1001, and a date one day ahead returns none.
        /// </summary>
        [Fact]
        public void ClientesAlteradosDesde_DaEmpresaEDataPedidas()
        {
            var telefone = Ligar();
            try
            {
                var clientesVM = new TelsaNo.ViewModel.ClientesVM();
                Assert.Equal(Seed.Atual.Clientes[1001].Count, clientesVM.DownloadClientePorDataAtualizacao(1001, "20000101T000000").Result.Count);
                Assert.Empty(clientesVM.PesquisarClientePorDataAtualizacao(1001, DateTime.Now.AddDays(1).ToString("yyyyMMdd'T'HHmmss")).Result);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// A new customer: bntContinuar names the first missing field in a fixed order, the CEP
        /// button and typed CEPs fill in the address, and the server stores the customer with
        /// Codigo 0 and the typed address.
        /// </summary>
        [Fact]
        public void VendaExterna_CamposObrigatoriosEmOrdem_CepEMapaPreenchemOEndereco_NovoClienteNoServidor()
        {
            // The device position and CEP given here are what btBuscarCep turns into 30130-009.
            var telefone = Ligar(o => { o.Latitude = -19.93; o.Longitude = -43.93; o.Cep = "30130009"; });
            try
            {
                Entrar(telefone);
                telefone.Executar("tap Novo Pedido");
                // Each tap of Continuar shows the next required field, and OK closes the message
                // before that field is filled.
                string Recusa() => telefone.Executar("tap bntContinuar");
                Assert.Contains("lblMensagem: Informe o Nome do(a) cliente e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrNome ana teste");
                Assert.Contains("lblMensagem: Informe o Telefone do(a) cliente e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrTelefone 31912345678");
                Assert.Contains("lblMensagem: Informe o CEP e tente novamente.", Recusa());
                telefone.Executar("tap OK");

                var tela = telefone.Executar("tap btBuscarCep");
                Assert.Contains("entry etrCep [39400-000]: 30130-009", tela);
                Assert.Contains("entry etrEndereco [End: Rua Jovito batista]: AVENIDA AFONSO PENA", tela);
                tela = telefone.Executar("type etrCep 30160011");
                // Typing a full CEP finds the address once, so exactly one toast appears rather
                // than one per keystroke.
                Assert.Single(Regex.Matches(tela, Regex.Escape("[toast] Endereço encontrado com sucesso.")));
                Assert.Contains("entry etrEndereco [End: Rua Jovito batista]: RUA DA BAHIA", tela);
                Assert.Contains("entry etrBairro [Centro]: CENTRO", tela);

                // The CEP is cleared first so the next type starts from an empty field.
                telefone.Executar("type etrCep ");
                tela = telefone.Executar("type etrCep 30999999");
                Assert.Single(Regex.Matches(tela, Regex.Escape("[toast] Não foi possível encontrar sua localização.")));
                // An unknown CEP clears the address, which makes the address the next missing
                // field.
                Assert.Contains("entry etrEndereco [End: Rua Jovito batista]: " + Environment.NewLine, tela);
                Assert.Contains("lblMensagem: Informe o Endereço e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrEndereco RUA NOVA");
                Assert.Contains("lblMensagem: Informe o Número e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrNumero 10");
                Assert.Contains("lblMensagem: Informe o Bairro e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrBairro CENTRO");
                Assert.Contains("lblMensagem: Informe a Cidade e tente novamente.", Recusa());
                telefone.Executar("tap OK");
                telefone.Executar("type etrCidade BELO HORIZONTE");

                tela = telefone.Executar("tap bntContinuar");
                Assert.Contains("[1] label: P45" + Environment.NewLine + "  [1] label: R$ 450,00", tela);
                Adicionar(telefone, "P45", 1);
                telefone.Executar("pick pckFormaPagto NOTA");
                Assert.Contains("Pedido Cadastrado com sucesso!", Concluir(telefone));
                telefone.Executar("answer");
            }
            finally
            {
                telefone.Encerrar();
            }

            var usuario = Assert.Single(NoServidor(s => s.UsuariosVenda));
            var endereco = Assert.Single(NoServidor(s => s.EnderecosVenda));
            var compra = Assert.Single(NoServidor(s => s.Compras));
            // The new customer reaches the server with Codigo 0 and its name uppercased. The
            // address holds the typed values, including the unknown CEP.
            Assert.Equal(0, (int)usuario["Codigo"]);
            Assert.Equal("ANA TESTE", (string)usuario["Nome"]);
            Assert.Equal("30999-999|RUA NOVA|10|CENTRO|BELO HORIZONTE|MG",
                string.Join("|", new[] { "Cep", "Endereco", "Numero", "Bairro", "Cidade", "Uf" }.Select(c => (string)endereco[c])));
            Assert.Equal((int)usuario["Id"], (int)endereco["UsuarioVendaId"]);
            Assert.Equal((int)endereco["Id"], (int)compra["EnderecoVendaId"]);
            Assert.Equal("NOTA", (string)compra["FormaPagto"]);
            var item = Assert.Single(NoServidor(s => s.ComprasItens));
            Assert.Equal(450.0, (double)item["Total"]);
        }

        /// <summary>
        /// Offline mode needs PermiteVendaOffLine for company 1001, and without it the toolbar item
        /// is disabled. With it, turning the mode on opens VendasOfflinePage, and the next start
        /// opens that page directly.
        /// </summary>
        [Fact]
        public void AtivarModoOffline_SoComPermissao_VendasOfflineViraAPaginaInicialTambemAoReiniciar()
        {
            Seed.Atual.Permissoes.Single(p => p.Empresa == 1001).PermiteVendaOffLine = false;
            var telefone = Ligar();
            try
            {
                var tela = Entrar(telefone);
                Assert.Contains("tAtivarVendaOffLine: Ativar Modo Offline (desabilitado)", tela);
                Assert.Contains("(Ativar Modo Offline está desabilitado)", telefone.Executar("tap Ativar Modo Offline"));
            }
            finally
            {
                telefone.Encerrar();
            }

            Seed.Atual.Permissoes.Single(p => p.Empresa == 1001).PermiteVendaOffLine = true;
            telefone = Ligar();
            try
            {
                // The login is kept across the restart, so this session opens on the delivery
                // list.
                Assert.StartsWith("== Entrega: Olá JOAO", telefone.Tela());
                var tela = telefone.Executar("tap Ativar Modo Offline");
                Assert.StartsWith("== VendasOfflinePage", Tela(tela));
                Assert.Contains("label: Clique no botão NOVA VENDA abaixo para lançar o seu primeiro Pedido.", tela);
            }
            finally
            {
                telefone.Encerrar();
            }

            telefone = Ligar();
            try
            {
                Assert.StartsWith("== VendasOfflinePage", telefone.Tela());
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// The first NOVA VENDA goes to the table update page. An ordinary update adds new prices
        /// but keeps customers already stored, while a forced update rebuilds the customer table
        /// from the server.
        /// </summary>
        [Fact]
        public void AtualizarTabelas_NovaVendaAntesAbreAPagina_SemEComForcarGravaNoSQLite()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap Ativar Modo Offline");
                var tela = telefone.Executar("tap NOVA VENDA");
                Assert.StartsWith("== AtualizarTabelasCadastroPage", Tela(tela));
                Assert.Contains("label lblUltimaAtualizacao: ---", tela);
                Assert.Contains("** alerta: Aviso — Tabelas atualizadas com sucesso!", telefone.Executar("tap Atualizar Agora"));
                telefone.Executar("answer");
                Assert.Equal(5, Tabela<TelsaNo.NFCe.Model.ProdutoModel>().Count);
                Assert.Equal(6, Tabela<TelsaNo.Models.MeioPagamento>().Count);
                Assert.Equal(6, Tabela<TelsaNo.Models.ClientesModel>().Count);
                Assert.Equal(5, Tabela<TelsaNo.Models.ClientesPreco>().Count);

                // On the server: customer 6 leaves the file and customer 4 gets a price after the update.
                lock (Seed.Atual)
                {
                    // Customer 6 is removed and customer 4 gets a price dated one minute after
                    // now, so only the price is newer than the last update.
                    Seed.Atual.Clientes[1001].RemoveAll(c => c.Codigo == 6);
                    Seed.Atual.Precos.Add(new TelsaNo.Server.ClientesPreco { Id = 6, Empresa = 1001, CodCliente = 4, Produto = "P13", Preco = 100, UltimaAtualizacao = Seed.Agora().AddMinutes(1) });
                }
                telefone.Executar("tap Atualizar Tabelas");
                Assert.Contains("Tabelas atualizadas com sucesso!", telefone.Executar("tap Atualizar Agora"));
                telefone.Executar("answer");
                // The ordinary update still leaves six customers, customer 6 included, yet brings
                // in the new price.
                Assert.Equal(6, Tabela<TelsaNo.Models.ClientesModel>().Count);
                Assert.Contains(Tabela<TelsaNo.Models.ClientesPreco>(), p => p.CodCliente == 4 && p.Preco == 100);

                telefone.Executar("tap Atualizar Tabelas");
                telefone.Executar("toggle chkForcarAtualizacao");
                Assert.Contains("Tabelas atualizadas com sucesso!", telefone.Executar("tap Atualizar Agora"));
                telefone.Executar("answer");
                // With chkForcarAtualizacao, only customers 1 to 5 remain, and prices go from five
                // rows to six.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Tabela<TelsaNo.Models.ClientesModel>().Select(c => c.Codigo).OrderBy(c => c));
                Assert.Equal(6, Tabela<TelsaNo.Models.ClientesPreco>().Count);
                Assert.Equal(3, Tabela<TelsaNo.Models.ConfigLocalModel>().Count);
            }
            finally
            {
                telefone.Encerrar();
            }

            // Without internet the update is refused with a message.
            telefone = Ligar(o => o.SemInternet = true);
            try
            {
                telefone.Executar("tap Atualizar Tabelas");
                Assert.Contains("lblMensagem: Para Atualizar as Tabelas você precisa está conectado a internet!", telefone.Executar("tap Atualizar Agora"));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// An offline sale split so that its NOTA part exceeds the customer's limit is refused and
        /// nothing is saved. Within the limit it is saved. The test then edits a sale and deletes
        /// one behind a sum check, and local numbers are not reused afterwards.
        /// </summary>
        [Fact]
        public void VendaOffline_LimiteDeCreditoRecusado_EditarEExcluir_NumeracaoContinuaSemApagarVenda()
        {
            ModoOfflineComTabelas().Encerrar();
            // Offline sales need no internet, the payment split included.
            var telefone = Ligar(o => o.SemInternet = true);
            try
            {
                telefone.Executar("tap NOVA VENDA");
                EscolherCliente(telefone, "MARIA");
                telefone.Executar("tap bntContinuar");
                // Three P13 at the customer's price of 108 make 324,00.
                Adicionar(telefone, "P13", 3);
                telefone.Executar("tap icoeditar.png");
                // Entry 4 gets 310,00 and entry 0 gets 14,00, which totals 324, the whole sale, so
                // the split is shown as MULTIPLAS FORMAS.
                telefone.Executar("type 4:0,00 310,00");
                telefone.Executar("type 0:0,00 14,00");
                Assert.Contains("picker pckFormaPagto: MULTIPLAS FORMAS", telefone.Executar("tap btnConfirmar"));
                var tela = Concluir(telefone);
                Assert.Contains("Limite de crédito do Cliente Excedido!", tela);
                // The credit part, 310, is 10 over the 300 limit.
                Assert.Contains("Limite Atual: R$ 300,00\nValor informado a Prazo: R$ 310,00\nValor Excedido: R$ 10,00", tela.Replace("\r", ""));
                Assert.Empty(Tabela<TelsaNo.Model.CompraModel>());
                telefone.Executar("tap OK");
                telefone.Executar("tap icoeditar.png");
                // 300 + 24 keeps the 324 total and stays within the limit, so the stored
                // MultiplasFormas JSON has NOTA at 300.0.
                telefone.Executar("type 4:0,00 300,00");
                telefone.Executar("type 0:0,00 24,00");
                telefone.Executar("tap btnConfirmar");
                Assert.StartsWith("== VendasOfflinePage", Tela(Concluir(telefone)));
                Assert.Contains("\"NOTA\",\"Valor\":300.0", Tabela<TelsaNo.Model.CompraModel>().Single().MultiplasFormas);

                VenderOffline(telefone, "PADARIA", "P45", 1, "DINHEIRO");

                // Editing sale 1 (the older one, second row).
                tela = telefone.Executar("tap 1:icoeditar.png");
                Assert.Contains("[0] label: P13" + Environment.NewLine + "  [0] label: 3", tela);
                telefone.Executar("tap lvCarrinho:0:icoexcluir.png");
                Adicionar(telefone, "AGUA MINERAL 20L", 2);
                telefone.Executar("pick pckFormaPagto DINHEIRO");
                tela = Concluir(telefone);
                Assert.Contains("[1] label: 2 AGUA MINERAL 20L, ", tela);

                tela = VenderOffline(telefone, "JOSE", "REGISTRO", 1, "DINHEIRO");
                Assert.Contains("título: label lblQtde: 03", tela);
                // There are three sales numbered 1 to 3, and each has its own UsuarioModel row
                // keyed by the same local number.
                var vendas = Tabela<TelsaNo.Model.CompraModel>().ToDictionary(c => c.NumeroPedidoLocal);
                Assert.Equal(new long[] { 1, 2, 3 }, vendas.Keys.OrderBy(n => n));
                Assert.Equal(new[] { "MARIA APARECIDA SOUZA", "PADARIA PAO DOURADO LTDA", "JOSE CARLOS PEREIRA" },
                    Tabela<TelsaNo.Models.UsuarioModel>().OrderBy(u => u.NumeroPedidoLocal).Select(u => u.Nome));
                Assert.Equal(30.0, Tabela<TelsaNo.Model.CompraItemModel>().Single(i => i.NumeroPedidoLocal == 1).Total);

                // Deleting sale 3 (first row): a wrong sum deletes nothing.
                tela = telefone.Executar("tap 0:icoexcluir.png");
                Assert.Contains("Realmente deseja Excluir o Pedido do cliente: JOSE CARLOS PEREIRA no valor de R$ 35,00?", tela);
                // The deletion asks for the sum of two one-digit numbers shown as "a + b = ?". The
                // sum plus 10 is never correct, so that answer cancels the deletion and all three
                // sales remain.
                var conta = Regex.Match(tela, @"(\d) \+ (\d) = \?");
                int soma = int.Parse(conta.Groups[1].Value) + int.Parse(conta.Groups[2].Value);
                Assert.Contains("[toast] Operação cancelada!", telefone.Executar("answer " + (soma + 10)));
                Assert.Equal(3, Tabela<TelsaNo.Model.CompraModel>().Count);

                tela = telefone.Executar("tap 0:icoexcluir.png");
                conta = Regex.Match(tela, @"(\d) \+ (\d) = \?");
                tela = telefone.Executar("answer " + (int.Parse(conta.Groups[1].Value) + int.Parse(conta.Groups[2].Value)));
                Assert.Contains("[toast] Venda Excluída com Sucesso!", tela);
                // Sale 3 and its items are gone, leaving two sales.
                Assert.Contains("título: label lblQtde: 02", tela);
                Assert.Equal(new long[] { 1, 2 }, Tabela<TelsaNo.Model.CompraModel>().Select(c => c.NumeroPedidoLocal).OrderBy(n => n));
                Assert.DoesNotContain(Tabela<TelsaNo.Model.CompraItemModel>(), i => i.NumeroPedidoLocal == 3);

                // A new sale after deleting 3 gets number 4, so the local numbering continues past
                // deleted sales.
                VenderOffline(telefone, "ANA L", "P13", 1, "DINHEIRO");
                Assert.Equal(new long[] { 1, 2, 4 }, Tabela<TelsaNo.Model.CompraModel>().Select(c => c.NumeroPedidoLocal).OrderBy(n => n));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// Two offline sales are synced. Without internet, syncing is refused and nothing reaches
        /// the server. Online, one sale is synced from its row and the other through the toolbar,
        /// and the server gets both with VendaOffline and their linked customer, address and item.
        /// </summary>
        [Fact]
        public void SincronizarVendas_PorLinhaEPelaBarra_ChegamAoServidorComClienteEnderecoEItens()
        {
            var telefone = ModoOfflineComTabelas();
            try
            {
                VenderOffline(telefone, "MARIA", "P13", 1, "DINHEIRO");
                VenderOffline(telefone, "PADARIA", "P45", 1, "NOTA");
            }
            finally
            {
                telefone.Encerrar();
            }

            telefone = Ligar(o => o.SemInternet = true);
            try
            {
                Assert.Contains("lblMensagem: Para Sincronizar você precisa está conectado a internet!", telefone.Executar("tap Sincronizar Vendas"));
            }
            finally
            {
                telefone.Encerrar();
            }
            Assert.Empty(NoServidor(s => s.Compras));

            telefone = Ligar();
            try
            {
                // Row 1 is the older sale, and its sync icon asks before sending only that sale.
                Assert.Contains("Realmente deseja Sincronizar o Pedido do cliente: MARIA APARECIDA SOUZA", telefone.Executar("tap 1:icosincronizar.png"));
                var tela = telefone.Executar("answer OK");
                Assert.Contains("[toast] Venda Sincronizada com Sucesso!", tela);
                Assert.Contains("[1] label: VENDA SINCRONIZADA", tela);
                Assert.Contains("título: label lblQtdeNaoSinc: 01", tela);

                // After SIM the toolbar sends the remaining sale, and a second tap finds nothing
                // left to sync.
                telefone.Executar("tap Sincronizar Vendas");
                tela = telefone.Executar("answer SIM");
                Assert.Contains("[toast] Sincronização realizada com Sucesso!", tela);
                Assert.Contains("[0] label: VENDA SINCRONIZADA", tela);
                Assert.Contains("título: label lblQtdeSinc: 02", tela);
                Assert.Contains("[toast] Não existe venda pendente de Sincronização!", telefone.Executar("tap Sincronizar Vendas"));
            }
            finally
            {
                telefone.Encerrar();
            }

            // Every local sale is flagged as synced, and the server keeps each sale's local number
            // and payment method.
            Assert.All(Tabela<TelsaNo.Model.CompraModel>(), c => Assert.True(c.SincronizadoNuvem));
            var compras = NoServidor(s => s.Compras).OrderBy(c => (long)c["NumeroPedidoLocal"]).ToList();
            Assert.Equal(new[] { "1:DINHEIRO", "2:NOTA" }, compras.Select(c => $"{c["NumeroPedidoLocal"]}:{c["FormaPagto"]}"));
            Assert.All(compras, c => Assert.True((bool)c["VendaOffline"]));
            var usuarios = NoServidor(s => s.UsuariosVenda);
            var enderecos = NoServidor(s => s.EnderecosVenda);
            var itens = NoServidor(s => s.ComprasItens);
            Assert.Equal("PADARIA PAO DOURADO LTDA", (string)usuarios.Single(u => (int)u["Id"] == (int)compras[1]["UsuarioVendaId"])["Nome"]);
            Assert.Equal("RUA DOS GUAICURUS", (string)enderecos.Single(e => (int)e["Id"] == (int)compras[1]["EnderecoVendaId"])["Endereco"]);
            // Each sale's item carries its own price: 430 for the P45 sale and 108 for the P13
            // sale.
            Assert.Equal(430.0, (double)itens.Single(i => (int)i["CompraId"] == (int)compras[1]["Id"])["Total"]);
            Assert.Equal(108.0, (double)itens.Single(i => (int)i["CompraId"] == (int)compras[0]["Id"])["Total"]);
        }

        /// <summary>
        /// Turning offline mode off needs internet. Online, it offers to sync the one pending sale
        /// first and then goes to Login, and a restart also opens on Login.
        /// </summary>
        [Fact]
        public void DesativarModoOffline_OfereceSincronizarAntes_DepoisLoginTambemAoReiniciar()
        {
            var telefone = ModoOfflineComTabelas();
            try
            {
                VenderOffline(telefone, "MARIA", "P13", 1, "DINHEIRO");
            }
            finally
            {
                telefone.Encerrar();
            }

            telefone = Ligar(o => o.SemInternet = true);
            try
            {
                Assert.Contains("lblMensagem: Para Desativar o modo Offline você precisa está conectado a internet!", telefone.Executar("tap Desativar Modo Offline"));
            }
            finally
            {
                telefone.Encerrar();
            }

            telefone = Ligar();
            try
            {
                Assert.Contains("Existem 1 vendas que ainda não foram Sincronizadas!", telefone.Executar("tap Desativar Modo Offline"));
                var tela = telefone.Executar("answer SIM");
                Assert.Contains("[toast] Sincronização realizada com Sucesso!", tela);
                Assert.StartsWith("== Login ==", Tela(tela));
            }
            finally
            {
                telefone.Encerrar();
            }
            Assert.Equal("MARIA APARECIDA SOUZA", (string)Assert.Single(NoServidor(s => s.UsuariosVenda))["Nome"]);

            telefone = Ligar();
            try
            {
                Assert.StartsWith("== Login ==", telefone.Tela());
            }
            finally
            {
                telefone.Encerrar();
            }
        }
    }
}
