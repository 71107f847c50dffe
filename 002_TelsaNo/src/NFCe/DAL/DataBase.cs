/*
 * Wraps one SQLite async connection that stores fiscal receipts, products, clients, payment
 * methods, Pix transactions and locally placed orders. The constructor must finish first: it
 * creates the DataBase folder, opens the file and creates every table before any query runs. Many
 * methods block on each statement with Wait or Result and then hand back an already completed
 * task, so their work is done when the call returns. Several settings tables are saved by deleting
 * everything and inserting, while a local order is split across CompraModel, CompraItemModel,
 * UsuarioModel and EnderecosModelTable, which share NumeroPedidoLocal and are read back and
 * deleted by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.Model;

namespace TelsaNo.NFCe.DAL
{
    public class DataBase
    {
        /// <summary>
        /// Shared by every method; created once in the constructor and never replaced.
        /// </summary>
        private readonly SQLite.SQLiteAsyncConnection _database;
        private string _dbPath = "";
        public DataBase(string dbPath)
        {
            try
            {
                _dbPath = dbPath;
                // The folder is created and waited for before the connection opens the file.
                CriarPastas().Wait();
                // The second argument stores DateTime values as ticks, which lets the date-range
                // filters in GetCompraLocal compare Data directly.
                _database = new SQLite.SQLiteAsyncConnection(dbPath, true);

                // Each CreateTableAsync is waited for in turn; it creates the table or adds
                // columns missing from an existing one, so new model properties reach older
                // database files.
                _database.CreateTableAsync<DadosEmpresaModel>().Wait();
                _database.CreateTableAsync<ProdutoModel>().Wait();
                _database.CreateTableAsync<ConfigDMFModel>().Wait();
                _database.CreateTableAsync<ConfigDMFModel.ImpressoraConfig>().Wait();
                _database.CreateTableAsync<CupomModel>().Wait();
                _database.CreateTableAsync<CupomModel.CupomItens>().Wait();
                _database.CreateTableAsync<Entregas>().Wait();
                _database.CreateTableAsync<NumeracaoFiscalModel>().Wait();
                _database.CreateTableAsync<CompraModel>().Wait();
                _database.CreateTableAsync<CompraItemModel>().Wait();
                _database.CreateTableAsync<MeioPagamento>().Wait();
                _database.CreateTableAsync<ClientesModel>().Wait();
                _database.CreateTableAsync<ClientesPreco>().Wait();
                _database.CreateTableAsync<ConfigLocalModel>().Wait();
                _database.CreateTableAsync<ProdutoVendaModel>().Wait();
                _database.CreateTableAsync<UsuarioModel>().Wait();
                _database.CreateTableAsync<EnderecosModelTable>().Wait();
                _database.CreateTableAsync<PixTransacao>().Wait();

            }
            catch (Exception)
            {
                // Rethrown unchanged, so a failure here leaves the caller with no DataBase
                // instance.
                throw;
            }

        }

        async Task CriarPastas()
        {
            // The check and creation run on a pool thread; ConfigureAwait(false) keeps the
            // continuation off the caller's context, which the constructor is blocking with Wait.
            await Task.Run(() => {

                var caminho = System.IO.Path.Combine(TelsaNo.Models.Global.PathArquivosApp, "DataBase");

                //SE O DIRETORIO NAO EXISTIR, CRIA O DIRETORIO
                if (!System.IO.Directory.Exists(caminho))
                {
                    System.IO.Directory.CreateDirectory(caminho);
                }

            }).ConfigureAwait(false);
        }

        public Task<List<ConfigDMFModel>> GetConfig()
        {
            return _database.Table<ConfigDMFModel>().ToListAsync();
        }

        public Task<int> SaveConfig(ConfigDMFModel config)
        {
            // Clearing first keeps the table at one row per save, the latest configuration.
            _database.ExecuteAsync("Delete from 'ConfigDMFModel';").Wait();
            return _database.InsertAsync(config);
        }

        public Task<int> DeleteConfig()
        {
            // Always reports 1, whatever was deleted.
            _database.ExecuteAsync("Delete from 'ConfigDMFModel';").Wait();
            return Task.FromResult(1);
        }

        public Task<List<DadosEmpresaModel>> GetDadosEmpresa()
        {
            return _database.Table<DadosEmpresaModel>().ToListAsync();
        }

        public Task<int> SaveDadosEmpresa(DadosEmpresaModel dados)
        {
            // The global is updated before the write, so it holds the new state code even if the
            // insert then fails.
            Global.UfEmpresa = dados.Uf;
            _database.ExecuteAsync("Delete from 'DadosEmpresaModel';").Wait();
            return _database.InsertAsync(dados);
        }


        public Task<List<ProdutoModel>> GetProdutos()
        {
            return _database.Table<ProdutoModel>().ToListAsync();
        }

        public Task<List<ProdutoModel>> GetProdutosPorNome(string empresa,  string nome)
        {
            return _database.Table<ProdutoModel>().Where(x => x.Empresa.Equals(empresa) && x.Produto.Equals(nome)).ToListAsync();
        }


        public Task<int> SaveProduto(ProdutoModel prod)
        {
            // Rows are replaced by product name within the product's company.
            _database.ExecuteAsync("Delete from 'ProdutoModel' where produto=? and Empresa=?;", prod.Produto, prod.Empresa).Wait();
            // The delete is waited for first so it cannot remove the row being inserted.
            return _database.InsertAsync(prod);
        }

        public Task<int> DeleteProduto(string empresa)
        {
            // Clears every product of that company; the count returned is always 1.
            _database.ExecuteAsync("Delete from 'ProdutoModel' where Empresa=?;", empresa).Wait();
            return Task.FromResult(1);
        }

        public Task<List<ConfigDMFModel.ImpressoraConfig>> GetImpressora()
        {
            return _database.Table<ConfigDMFModel.ImpressoraConfig>().ToListAsync();
        }

        public Task<int> SaveImpressora(ConfigDMFModel.ImpressoraConfig impressora)
        {
            // Only the latest printer setup is kept.
            _database.ExecuteAsync("Delete from 'ImpressoraConfig';").Wait();
            return _database.InsertAsync(impressora);
        }

        public Task<CupomModel> GetCupomPedido(string Pedido)
        {
            // Only receipts whose NFCeWS2 is 100 match; the task gives null when none do.
            return _database.Table<CupomModel>().Where(x => x.Pedido.Equals(Pedido) && x.NFCeWS2 == 100)?.FirstOrDefaultAsync();
        }

        public Task<List<CupomModel>> GetCupom(bool sinc)
        {
            // Filters on the flag that SincronizarCupom sets and CancelarCupom clears.
            return _database.Table<CupomModel>().Where(x => x.Sincronizado == sinc).ToListAsync();
        }

        public Task<int> SaveCupom(CupomModel cupom)
        {
            return _database.InsertAsync(cupom);
        }

        /// <summary>
        /// Each item takes the receipt's Chave before it is written, which links the items to their
        /// receipt. Each insert is waited for, so a failed one throws instead of returning 1.
        /// </summary>
        public Task<int> SaveItens(CupomModel cupom)
        {
            foreach (var item in cupom.Itens)
            {
                item.Chave = cupom.Chave;
                _database.InsertAsync(item).Wait();
            }
            return Task.FromResult(1);
        }

        public Task<int> CancelarCupom(long numero, int modelo, int serie)
        {
            // Marks the receipt cancelled, sets NFCeWS2 to 101 and clears Sincronizado, so it
            // shows up again in GetCupom(false); the result is the number of rows changed, 0 when
            // no receipt matches.
            return _database.ExecuteAsync($"Update CupomModel set Cancelado=1, NFCeWS2=101, Sincronizado=0 where numero={numero} and modelo={modelo} and serie={serie};");
        }

        public Task<int> SincronizarCupom(long numero, int modelo, int serie, bool sinc)
        {
            // Convert.ToInt16 turns true into 1 and false into 0, the integer form SQLite keeps
            // for booleans.
            int sincInt = Convert.ToInt16(sinc);
            return _database.ExecuteAsync($"Update CupomModel set Sincronizado={sincInt} where numero={numero} and modelo={modelo} and serie={serie};");
        }

        public Task<List<Entregas>> GetEntregasLocal()
        {
            // Every delivery is loaded, then each one costs a further blocking query against the
            // receipts.
            var entregas = _database.Table<Entregas>().ToListAsync().Result;
            List<Entregas> retorno = new List<Entregas>();
            foreach (var item in entregas)
            {
                // A delivery is kept only when no non-cancelled receipt has Pedido equal to its
                // Nota: with deliveries A and B and a live receipt for A, the result is [B]; if
                // A's receipt is cancelled, A comes back too.
                if (_database.Table<CupomModel>().Where(x => x.Pedido.Equals(item.Nota) && x.Cancelado == false).ToListAsync().Result.Count == 0)
                {
                    retorno.Add(item);
                }
            }
            return Task.FromResult(retorno);
        }
        public Task<List<Entregas>> GetEntregasLocal(string pedido)
        {
            // All deliveries for one note, or an empty list when none exist.
            return _database.Table<Entregas>().Where(x => x.Nota.Equals(pedido)).ToListAsync();
        }

        public Task<int> SaveEntregasLocal(List<Entregas> entregas)
        {
            foreach (var item in entregas)
            {
                // Deleting by Nota before the upsert leaves one row per note; if the list repeats
                // a Nota, the last entry wins.
                _database.ExecuteAsync("Delete from Entregas where Nota=?", item.Nota).Wait();
                _database.InsertOrReplaceAsync(item).Wait();
            }
            // Always 0, unlike the other save methods.
            return Task.FromResult(0);
        }

        public Task<List<NumeracaoFiscalModel>> GetNumeracaoFiscal()
        {
            return _database.Table<NumeracaoFiscalModel>().ToListAsync();
        }

        public Task<NumeracaoFiscalModel> GetSerieFiscal(int modelo)
        {
            // First numbering row for the model, or null.
            return _database.Table<NumeracaoFiscalModel>().Where(x => x.Modelo == modelo).FirstOrDefaultAsync();
        }

        public Task<CupomModel> GetUltimoNumeroCupomModel(int modelo, int serie)
        {
            // Highest-numbered receipt of that model and series, or null when none exists yet.
            return _database.Table<CupomModel>().Where(x => x.Modelo == modelo && x.Serie == serie).OrderByDescending<long>(x => x.Numero).FirstOrDefaultAsync();

        }

        public Task<int> SaveNumeracaoFiscal(List<NumeracaoFiscalModel> num)
        {
            // Replaces the whole numbering table; an empty list leaves it empty.
            _database.ExecuteAsync("Delete from 'NumeracaoFiscalModel';").Wait();
            foreach (var item in num)
            {
                _database.InsertAsync(item).Wait();
            }
            return Task.FromResult(1);
        }

        public Task<int> UpdateNumeroFiscal(long numero, int modelo, int serie)
        {
            // The count is 1 even if no row matched the model and series.
            _database.ExecuteAsync($"Update 'NumeracaoFiscalModel' set numero={numero} where modelo={modelo} and serie={serie}").Wait();
            return Task.FromResult(1);
        }

        public Task<int> SaveMeioPagamentoLocal(List<MeioPagamento> meiospagto)
        {
            // Full replacement; the result is the number of rows inserted.
            _database.ExecuteAsync("Delete from 'MeioPagamento';").Wait();
            return _database.InsertAllAsync(meiospagto);
        }
        public Task<List<MeioPagamento>> GetMeioPagamentoLocal()
        {
            return _database.Table<MeioPagamento>().ToListAsync();
        }

        public async Task<int> SaveClientesPrecosLocal(List<ClientesPreco> clientesPreco)
        {
            foreach (var item in clientesPreco)
            {
                // DeleteAsync removes by primary key, so only rows with the same keys as the
                // incoming prices are cleared and all others stay.
                await _database.DeleteAsync(item);
            }
            return _database.InsertAllAsync(clientesPreco).Result;
        }

        public async Task<List<ClientesPreco>> GetClientesPrecosLocal(int codigo)
        {
            if (string.IsNullOrEmpty(codigo.ToString()))
            {
                return null;
            }

            // All price rows for that client code.
            return await _database.Table<ClientesPreco>().Where(x => x.CodCliente == codigo).ToListAsync();

        }

        public async Task<int> SaveClientesLocal(List<ClientesModel> clientes, bool apagaTodos)
        {
            // With apagaTodos false only clients with the incoming primary keys are removed; with
            // true the whole table is emptied before the insert.
            if (!apagaTodos)
            {
                foreach (var item in clientes)
                {
                    await _database.DeleteAsync(item);
                }
            }
            else
            {


                await _database.DeleteAllAsync<ClientesModel>();
            }
            return _database.InsertAllAsync(clientes).Result;
        }

        public async Task<List<ClientesModel>> GetClientesLocal(int empresa, string conteudo)
        {
            // Empty or null search text returns null rather than every client.
            if (!string.IsNullOrEmpty(conteudo))
            {
                conteudo = conteudo.ToUpper();
            }
            else
            {
                return null;
            }

            // The text is uppercased and compared against uppercased columns, so "nova" matches a
            // Bairro of "Vila Nova"; Codigo must equal the uppercased text exactly rather than
            // contain it.
            return await _database.Table<ClientesModel>()
                .Where(x =>
                    x.Codigo.Equals(conteudo) ||
                    x.Nome.ToUpper().Contains(conteudo) ||
                    x.NomeFantasia.ToUpper().Contains(conteudo) ||
                    x.Endereco.ToUpper().Contains(conteudo) ||
                    x.Bairro.ToUpper().Contains(conteudo) ||
                    x.Telefone.ToUpper().Contains(conteudo) ||
                    x.CpfCnpj.ToUpper().Contains(conteudo))
                .ToListAsync();

        }

        public async Task<List<ProdutoVendaModel>> GetProdutosLocal()
        {
            var produtosSql = await _database.Table<ProdutoModel>().ToListAsync();

            // An empty product table gives null instead of an empty list.
            if (produtosSql?.Count == 0)
            {
                return null;
            }

            var produtos = new List<ProdutoVendaModel>();

            foreach (var item in produtosSql)
            {
                // Fields are copied one by one from the stored product; PermiteAlterarPreco is not
                // copied, so it keeps its default of true.
                var prod = new ProdutoVendaModel();

                prod.Codigo = item.Codigo;
                prod.PrecoApp = item.PrecoApp;
                prod.PrecoCheio = item.PrecoCheio;
                prod.Empresa = item.Empresa;
                prod.Produto = item.Produto;
                prod.Foto = item.Foto;
                prod.Id = item.Id;
                prod.Obs = item.Obs;

                produtos.Add(prod);
            }

            return produtos;
        }

        public async Task<ProdutoVendaModel> GetProdutosLocal(int id)
        {
            // Looks up the stored product by Id and converts it the same way; null when absent.
            var array = await _database.Table<TelsaNo.NFCe.Model.ProdutoModel>().Where(x => x.Id == id).FirstOrDefaultAsync();

            if (array == null)
            {
                return null;
            }

            return new ProdutoVendaModel()
            {
                Codigo = array.Codigo,
                PrecoApp = array.PrecoApp,
                PrecoCheio = array.PrecoCheio,
                Empresa = array.Empresa,
                Produto = array.Produto,
                Foto = array.Foto,
                Id = array.Id,
                Obs = array.Obs
            };
        }

        /// <summary>
        /// Blocks on the insert through Result and returns its row count, as the other
        /// single-object saves below do.
        /// </summary>
        public async Task<int> SaveUsuarioModelLocal(UsuarioModel usuario)
        {
            return _database.InsertAsync(usuario).Result;
        }

        public async Task<int> SaveEnderecoModelLocal(TelsaNo.Model.EnderecosModelTable endereco)
        {
            return _database.InsertAsync(endereco).Result;
        }

        public async Task<int> SaveCompraLocal(TelsaNo.Model.CompraModel compra)
        {
            return _database.InsertAsync(compra).Result;
        }

        public async Task<int> SaveCompraItemLocal(List<TelsaNo.Model.CompraItemModel> itens)
        {

            // The second argument runs all inserts in one transaction, so either every item row is
            // written or none is.
            return await _database.InsertAllAsync(itens, true);

        }

        public async Task<int> SaveConfigLocal(TelsaNo.Models.ConfigLocalModel configLocal)
        {
            return _database.InsertAsync(configLocal).Result;
        }

        public Task<TelsaNo.Models.ConfigLocalModel> GetConfigLocal()
        {
            // The row with the highest Id, or null when none has been saved.
            return _database.Table<TelsaNo.Models.ConfigLocalModel>().OrderByDescending<int>(x => x.Id).FirstOrDefaultAsync();
        }

        public async Task<int> DeletarTodasInformacoesPedidoLocal(long numeroPedido)
        {

            // Removes the order's customer, address, header and items in that order, each awaited;
            // the returned count covers only the item rows deleted.
            await _database.ExecuteAsync($"Delete from 'UsuarioModel' where NumeroPedidoLocal={numeroPedido} ;");
            await _database.ExecuteAsync($"Delete from 'EnderecosModelTable' where NumeroPedidoLocal={numeroPedido} ;");
            await _database.ExecuteAsync($"Delete from 'CompraModel' where NumeroPedidoLocal={numeroPedido} ;");
            return await _database.ExecuteAsync($"Delete from 'CompraItemModel' where NumeroPedidoLocal={numeroPedido} ;");
        }


        public async Task<List<TelsaNo.Model.CompraModel>> GetCompraLocal()
        {
            // Every local order, newest NumeroPedidoLocal first.
            return await _database.Table<TelsaNo.Model.CompraModel>().OrderByDescending<long>(x => x.NumeroPedidoLocal).ToListAsync();
        }

        public async Task<List<TelsaNo.Model.CompraModel>> GetCompraLocal(DateTime inicio, DateTime fim)
        {
            // Both ends widen to whole days: a start at 14:30 becomes 00:00:00 and an end at 09:00
            // becomes 23:59:59 of its day, both bounds inclusive.
            DateTime dtini = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0);
            DateTime dtfim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59);


            return await _database.Table<TelsaNo.Model.CompraModel>()
                .Where(x => x.Data >= dtini && x.Data <= dtfim)
                .OrderByDescending<long>(x => x.NumeroPedidoLocal).ToListAsync();
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless overload, so this one runs only when
        /// a flag is passed.
        /// </summary>
        public async Task<List<TelsaNo.Model.CompraModel>> GetCompraLocal(bool sicronizado = false)
        {
            // The filter keeps orders whose SincronizadoNuvem equals the flag or that were placed
            // today, so false lists unsynced orders plus all of today's.
            DateTime dtini = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            DateTime dtfim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            return await _database.Table<TelsaNo.Model.CompraModel>().Where(x => x.SincronizadoNuvem == sicronizado || (x.Data >= dtini && x.Data <= dtfim)).OrderByDescending<long>(x => x.NumeroPedidoLocal).ToListAsync();
        }

        public async Task<List<TelsaNo.Model.CompraItemModel>> GetCompraItemLocal(long numeroPedido)
        {
            // All item rows of one local order.
            return await _database.Table<TelsaNo.Model.CompraItemModel>().Where(x => x.NumeroPedidoLocal == numeroPedido).ToListAsync();
        }

        public async Task<TelsaNo.Models.UsuarioModel> GetClienteLocal(long numeroPedido)
        {
            // Customer of a local order, or null when missing.
            return await _database.Table<TelsaNo.Models.UsuarioModel>().Where(x => x.NumeroPedidoLocal == numeroPedido).FirstOrDefaultAsync();
        }

        public async Task<TelsaNo.Model.EnderecosModelTable> GetEnderecoLocal(long numeroPedido)
        {
            return await _database.Table<TelsaNo.Model.EnderecosModelTable>().Where(x => x.NumeroPedidoLocal == numeroPedido).FirstOrDefaultAsync();
        }

        public async Task<int> UpdateCompraComoSincronizada(long numeroPedido)
        {
            // Sets the flag on every row with that order number and returns the rows changed.
            return await _database.ExecuteAsync($"update 'CompraModel' set SincronizadoNuvem=1 where NumeroPedidoLocal={numeroPedido};");
        }



        public async Task<int> SavePixTransacaoLocal(TelsaNo.Models.PixTransacao transacao)
        {
            return _database.InsertAsync(transacao).Result;
        }

        public async Task<Models.PixTransacao> GetPixTransacaoPorIdOrdem(string idOrdem)
        {
            // First transaction with that order id, or null.
            return await _database.Table<TelsaNo.Models.PixTransacao>().Where(x => x.IdOrdem == idOrdem).FirstOrDefaultAsync();

        }

        public async Task<List<Models.PixTransacao>> GetPixTransacaoNaoSincronizado()
        {
            return await _database.Table<TelsaNo.Models.PixTransacao>().Where(x => x.Sincronizado == false).ToListAsync();

        }

        public async Task<int> UpdatePixTransacaoParaSincronizado(Models.PixTransacao transacao)
        {
            // The old row is removed by IdOrdem and the object is written as passed; Sincronizado
            // is not set here, so the caller must set it first.
            await _database.ExecuteAsync("delete from PixTransacao where IdOrdem=?", transacao.IdOrdem);

            return await _database.InsertOrReplaceAsync(transacao);
        }



    }

}
