/*
 * Builds a customer's sales order on one page, either from the full product catalogue or by
 * rebuilding the cart of an existing purchase. Two observable collections are bound to the lists
 * and act as a pair: a product leaves the catalogue when it is added to the cart and returns when
 * its cart line is deleted. The quantity buttons, the price-edit overlay and the payment picker
 * prepare each line and the order's payment method. A split payment is gathered on the FormaPagto
 * page and comes back through a one-shot MessagingCenter subscription. Concluding the order either
 * sends the customer, address, purchase and items to the server in that order, or saves them
 * locally under a local order number after a credit-limit check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelsaNo.Model;
using Newtonsoft.Json;
using TelsaNo.Models;
using TelsaNo.NFCe.Service;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutoCliente : ContentPage
    {
        #region Variaveis
        /// <summary>
        /// Products still available to add, bound to lvProdutos.
        /// </summary>
        ObservableCollection<ProdutoVendaModel> lstProdutos = new ObservableCollection<ProdutoVendaModel>();
        /// <summary>
        /// Product that the next add or price edit acts on. It is set by list selection or by the
        /// edit-price tap.
        /// </summary>
        ProdutoVendaModel itemSelecionado = new ProdutoVendaModel();
        /// <summary>
        /// Cart lines bound to lvCarrinho. Their Total values are summed into etrTotalPedido after
        /// every change.
        /// </summary>
        ObservableCollection<CompraItemModel> lstItens = new ObservableCollection<CompraItemModel>();
        CompraModel _compra = new CompraModel();
        UsuarioModel _cliente = new UsuarioModel();
        /// <summary>
        /// Fallback local order number, kept when no local config row exists yet.
        /// </summary>
        long _numeroPedidoLocal = 1;
        /// <summary>
        /// Guards BntConcluir_Clicked against re-entry while its awaits are pending.
        /// </summary>
        bool _isBusy = false;
        #endregion Variaveis

        #region Construtor
        public ProdutoCliente(UsuarioModel cliente, CompraModel compra)
        {
            InitializeComponent();
            lvProdutos.ItemsSource = lstProdutos;
            lvCarrinho.ItemsSource = lstItens;
            _compra = compra;
            _cliente = cliente;

            // The null-conditional comparison is false when the purchase or its item collection is
            // null. Only a non-null, empty item list loads the catalogue; every other case takes
            // the edit path. Both loaders are async void, so the constructor continues before they
            // finish.
            if (_compra?.CompraItem?.Count() == 0)
                CarregarDados();
            else
                CarregarDadosParaEditarAVenda();

            lblLimiteCliente.Text = _cliente.LimiteNotaAPrazo.ToString("C2");

            bnt0.Clicked += Bnt0_Clicked;
            bnt1.Clicked += Bnt1_Clicked;
            bnt10.Clicked += Bnt10_Clicked;
            imgAdd.Clicked += BntAdd_Clicked;

            // This fixed list is what the picker shows until CarregarFormasPagto finishes. That
            // call replaces it, and if the service returns null, this list stays.
            pckFormaPagto.ItemsSource = new string[] { "DINHEIRO", "CRÉDITO", "DÉBITO", "NOTA", "BOLETO" };

            pckFormaPagto.SelectedIndex = 0;
        }
        /// <summary>
        /// Rebuilds the cart from the existing purchase. It uses the locally stored products, not
        /// the service.
        /// </summary>
        private async void CarregarDadosParaEditarAVenda()
        {
            try
            {
                lstProdutos.Clear();
                var produtoLocal = await App.Database.GetProdutosLocal();
                foreach (var item in _compra.CompraItem)
                {
                    // Drops the first catalogue product with the same Codigo, so a product already
                    // in the cart is not offered twice.
                    var prod = produtoLocal.Where(x => x.Codigo == item.Produto?.Codigo)?.FirstOrDefault();
                    if (prod != null)
                        produtoLocal.Remove(prod);

                    // Copies each line into a fresh model with the current company code. The saved
                    // Total is kept, not recomputed from the price.
                    CompraItemModel compraItem = new CompraItemModel();
                    compraItem.Produto = item.Produto;
                    compraItem.Qtde = item.Qtde;
                    compraItem.Total = item.Total;
                    compraItem.Empresa = Global.CodEmpresa;
                    compraItem.ProdutoVendaId = item.ProdutoVendaId;
                    lstItens.Add(compraItem);

                    etrTotalPedido.Text = lstItens.Sum(z => z.Total).ToString("N2");
                    etrQtde.Text = "00";

                }
                foreach (var item in produtoLocal)
                {
                    lstProdutos.Add(item);
                }
                await CarregarFormasPagto();
                if (!string.IsNullOrEmpty(_compra.FormaPagto))
                {
                    // Runs after the payment list has been loaded, so the saved description can
                    // match one of the loaded entries.
                    pckFormaPagto.SelectedItem = _compra.FormaPagto;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", ex.Message, "OK");
            }
        }
        private async void BntAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null selection and a model without a product name are both rejected with the
                // same message.
                if (itemSelecionado == null)
                    throw new ArgumentException("Informe o Produto e tente novamente !");

                if (string.IsNullOrEmpty(itemSelecionado.Produto))
                    throw new ArgumentException("Informe o Produto e tente novamente !");

                var qtde = 0.0;
                // TryParse uses the current culture. The reset text "00" parses to 0 and is then
                // rejected by the next check.
                if (!double.TryParse(etrQtde.Text, out qtde))
                    throw new ArgumentException("Informe a Quantidade e tente novamente !");

                if (qtde <= 0)
                    throw new ArgumentException("Informe a Quantidade e tente novamente !");

                CompraItemModel compraItem = new CompraItemModel();
                compraItem.Produto = itemSelecionado;
                compraItem.Qtde = qtde;
                // Line total is unit price times quantity, for example 12.50 × 3 = 37.50.
                compraItem.Total = itemSelecionado.PrecoApp * qtde;
                compraItem.Empresa = Global.CodEmpresa;
                compraItem.ProdutoVendaId = itemSelecionado.Id;
                lstItens.Add(compraItem);

                // Removing the product from the catalogue keeps the same product from being added
                // twice. ExcluirTapGestureRecognizer_Tapped puts it back.
                lstProdutos.Remove(itemSelecionado);

                etrTotalPedido.Text = lstItens.Sum(z => z.Total).ToString("N2");
                //Limpar o Produto selecionado
                itemSelecionado = new ProdutoVendaModel();
                // Clearing the selection fires LvProdutos_ItemSelected with null, which that
                // handler ignores.
                lvProdutos.SelectedItem = null;
                etrQtde.Text = "00";
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", ex.Message, "OK");
            }
        }
        private void Bnt10_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(etrQtde.Text))
                etrQtde.Text = "10";
            else
                etrQtde.Text = (Convert.ToDouble(etrQtde.Text) + 10).ToString();
        }
        private void Bnt0_Clicked(object sender, EventArgs e)
        {
            etrQtde.Text = "00";
        }
        /// <summary>
        /// Adds 1 to the quantity the same way, so "00" becomes "1".
        /// </summary>
        private void Bnt1_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(etrQtde.Text))
                etrQtde.Text = "1";
            else
                etrQtde.Text = (Convert.ToDouble(etrQtde.Text) + 1).ToString();
        }
        #endregion Construtor

        #region Method
        /// <summary>
        /// Loads the sellable products for the company, with the offline flag choosing the source.
        /// It then applies the customer's own prices before filling the catalogue.
        /// </summary>
        private async void CarregarDados()
        {
            try
            {
                lstProdutos.Clear();
                var vendaVM = new ProdutoVM();
                var res = await vendaVM.GetProdutos(Global.CodEmpresa, Global.AtivarModoOffLine);

                // A null result is turned into an error so the user sees the error page instead of
                // an empty list.
                if (res == null)
                    throw new ArgumentException("Nenhum Produto foi encontrado para venda Offline.");

                foreach (var item in res)
                {
                    if (_cliente.Precos?.Count > 0)
                    {
                        // The first customer price whose product matches is used. A price of zero
                        // or less is ignored, and the list price stays.
                        var preco = _cliente.Precos.Where(x => x.Produto.Equals(item.Produto)).FirstOrDefault();
                        if (preco != null)
                        {
                            var valor = preco.Preco;
                            if (valor > 0)
                            {
                                // A customer price replaces PrecoApp and turns off price editing
                                // for that product.
                                item.PrecoApp = Convert.ToDouble(valor);
                                //Não Permitir alteração de Preço para cliente com preço customizado
                                item.PermiteAlterarPreco = false;
                            }
                        }
                    }

                    lstProdutos.Add(item);
                }
                await CarregarFormasPagto();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        /// <summary>
        /// Loads payment-method descriptions into the picker. It is awaited by both loaders, so it
        /// runs after the product list has been filled.
        /// </summary>
        private async System.Threading.Tasks.Task CarregarFormasPagto()
        {
            try
            {
                var meioPagamentoVM = new MeioPagamentoViewModel();
                var res = await meioPagamentoVM.GetMeioPagamento(Global.CodEmpresa, Global.AtivarModoOffLine);
                if (res != null)
                {
                    if (Global.AtivarModoOffLine)
                    {
                        // In offline mode the split-payment entry is added when the service list
                        // lacks it, so a split can be chosen and saved locally.
                        if (!res.Where(x => x.Descricao.Equals("MULTIPLAS FORMAS")).Any())
                        {
                            res.Add(new MeioPagamento()
                            {
                                Descricao = "MULTIPLAS FORMAS"
                            });
                        }
                    }
                    // The picker holds plain description strings, sorted alphabetically.
                    // Selections elsewhere compare against these strings.
                    pckFormaPagto.ItemsSource = res.OrderBy(x => x.Descricao).Select(x => x.Descricao).ToList();
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }

        }

        private async void BntConcluir_Clicked(object sender, EventArgs e)
        {
            // A second tap while an order is being sent returns at once. The finally block clears
            // the flag on every exit, including a cancelled confirmation.
            if (_isBusy)
                return;

            _isBusy = true;

            try
            {
                if (lstItens.Count == 0)
                    throw new ArgumentException("Adicione os Produtos ao carrinho e tente novamente !");

                // A cart whose totals sum to zero is refused, for example when every line had a
                // zero price.
                if (lstItens.Sum(x => x.Total) == 0)
                    throw new ArgumentException("Itens com valor zerado. Exclua os itens e tente novamente !");

                if (pckFormaPagto.SelectedIndex == -1)
                    throw new ArgumentException("Informe a Forma de Pagamento e tente novamente !");

                if (!await DisplayAlert("Atenção", "Realmente deseja cadastrar esse Pedido?\n\nAntes de clicar em OK, Confira os dados do Pedido.", "Ok", "Cancelar"))
                    return;
                
                // Online path: the customer is inserted first, because the new ID links the
                // address and the purchase. The address ID is then needed by the purchase.
                if (!Global.AtivarModoOffLine)
                {
                    _compra.VendaOffline = false;

                    //Enviar os Dados para Nuvem
                    var resCli = await new CompraVM().InsertUsuario(_cliente);
                    _compra.Endereco.UsuarioVendaId = resCli;
                    var resEnd = await new CompraVM().InsertEndereco(_compra.Endereco);


                    _compra.Data = DateTime.Now;
                    _compra.UsuarioVendaId = resCli;
                    _compra.EnderecoVendaId = resEnd;
                    _compra.Troco = 0;
                    // Items are not sent with the purchase. They are posted afterwards, once the
                    // purchase ID returned by the server can be set on each line.
                    _compra.CompraItem = null;
                    _compra.VendaExterna = true;
                    _compra.CodEntregador = Global.CodUsuario;
                    _compra.FormaPagto = pckFormaPagto.SelectedItem.ToString();
                    var resCompra = await new CompraVM().InsertCompra(_compra);
                    if (resCompra != null)
                    {
                        // The list copy holds the same item objects, since CompraItemModel is a
                        // reference type. Setting CompraId and clearing Produto therefore also
                        // changes the cart lines.
                        var itensx = new List<CompraItemModel>(lstItens);
                        itensx.ForEach(x => x.CompraId = resCompra.Id);
                        itensx.ForEach(x => x.Produto = null);

                        var resItens = await new CompraVM().InsertCompraItem(itensx);
                        if (resItens != null)
                        {
                            await DisplayAlert("Aviso", "Pedido Cadastrado com sucesso!\n\nAssim que a Central confirmar, o Pedido retornará para você!", "OK");

                            await Navigation.PopToRootAsync();
                        }
                        else
                            throw new ArgumentException("Ocorreu um erro ao tentar enviar os Itens do Pedido para Central. Tente novamente !");
                    }
                    else
                        throw new ArgumentException("Ocorreu um erro ao tentar enviar o Pedido para Central. Tente novamente !");

                }
                else
                {
                    _compra.Troco = 0;
                    _compra.Data = DateTime.Now;
                    _compra.VendaExterna = true;
                    _compra.CodEntregador = Global.CodUsuario;
                    _compra.FormaPagto = pckFormaPagto.SelectedItem.ToString();

                    // A split payment must already carry its JSON breakdown, which Subescrever
                    // stores when the FormaPagto page replies.
                    if (_compra.FormaPagto == "MULTIPLAS FORMAS" & string.IsNullOrEmpty(_compra.MultiplasFormas))
                        throw new ArgumentException("Para forma de pagametno MÚLTIPLAS você precisa especificar o valor de cada uma das formas de pagamento!");

                    double valorLimite = 0;
                    // Only the NOTA or BOLETO part counts against the credit limit. Example: total
                    // 300 split into DINHEIRO 100 and NOTA 200 gives 200. With a 150 limit, the
                    // next check refuses the order and reports 50 over.
                    if (_compra.FormaPagto == "MULTIPLAS FORMAS")
                    {
                        var meiosPagamento = JsonConvert.DeserializeObject<List<MeioPagtoValores>>(_compra.MultiplasFormas);
                        if (meiosPagamento != null)
                        {
                            valorLimite = (double)meiosPagamento.Where(x => x.Descricao.Contains("NOTA") || x.Descricao.Contains("BOLETO")).Sum(x => x.Valor);
                        }
                    }
                    else if (_compra.FormaPagto.Contains("NOTA") || _compra.FormaPagto.Contains("BOLETO"))
                    {
                        valorLimite = lstItens.Sum(x => x.Total);
                    }
                    // The limit is checked only on this offline path. The online branch above
                    // sends the order without it.
                    if (valorLimite > 0 && valorLimite > (double)_cliente.LimiteNotaAPrazo)
                    {
                        throw new ArgumentException("Impossível prosseguir com essa venda. Limite de crédito do Cliente Excedido!\n\n" +
                                                    $"Limite Atual: {_cliente.LimiteNotaAPrazo.ToString("C2")}\n" +
                                                    $"Valor informado a Prazo: {valorLimite.ToString("C2")}\n" +
                                                    $"Valor Excedido: {(valorLimite - (double)_cliente.LimiteNotaAPrazo).ToString("C2")}");
                    }
                    var itensx = new List<CompraItemModel>(lstItens);

                    //Numero de Pedido LOCAL
                    var configLocal = await App.Database.GetConfigLocal();
                    if (configLocal != null)
                    {
                        // A new order takes the last stored number plus one. An order being edited
                        // keeps its own number.
                        if (_compra.NumeroPedidoLocal == 0)
                            _numeroPedidoLocal = configLocal.NumeroPedidoLocal + 1;
                        else
                            _numeroPedidoLocal = _compra.NumeroPedidoLocal;
                    }
                    else
                        configLocal = new ConfigLocalModel();

                    // Math.Max keeps the stored counter from going back when an older order is
                    // edited. Example: stored 7, editing order 5, saves 7; a new order gives 8 and
                    // saves 8.
                    configLocal.NumeroPedidoLocal = Math.Max(configLocal.NumeroPedidoLocal, _numeroPedidoLocal);

                    // The local records are written only after the counter has been saved.
                    if (await App.Database.SaveConfigLocal(configLocal) > 0)
                    {
                        // Deleting everything stored under this number first means re-saving an
                        // edited order replaces its records rather than adding to them.
                        await App.Database.DeletarTodasInformacoesPedidoLocal(_numeroPedidoLocal);

                        _compra.VendaOffline = true;
                        _compra.NumeroPedidoLocal = _numeroPedidoLocal;
                        _cliente.NumeroPedidoLocal = _numeroPedidoLocal;
                        _compra.Endereco.NumeroPedidoLocal = _numeroPedidoLocal;

                        // Customer, address, purchase and items are each tagged with the same
                        // local order number, which ties them together in the local store.
                        await App.Database.SaveUsuarioModelLocal(_cliente);

                        await App.Database.SaveEnderecoModelLocal(_compra.Endereco);

                        await App.Database.SaveCompraLocal(_compra);

                        //Salvar os Itens
                        itensx.ForEach(x => x.Produto = null);
                        itensx.ForEach(x => x.NumeroPedidoLocal = _numeroPedidoLocal);
                        await App.Database.SaveCompraItemLocal(itensx);

                        await Navigation.PopToRootAsync();
                    }
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
            }
        }
        /// <summary>
        /// A null selection, raised when the list is cleared after an add, is ignored so the
        /// current product is not lost.
        /// </summary>
        private void LvProdutos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            itemSelecionado = e.SelectedItem as ProdutoVendaModel;
        }
        /// <summary>
        /// Takes the tapped cart line from the gesture parameter and returns its product to the
        /// catalogue. The local variable hides the field of the same name.
        /// </summary>
        private async void ExcluirTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var itemSelecionado = (e as TappedEventArgs).Parameter as CompraItemModel;

                lstProdutos.Add(itemSelecionado.Produto);
                lstItens.Remove(itemSelecionado);

                etrTotalPedido.Text = lstItens.Sum(x => x.Total).ToString("N2");
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void EditarValorTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Stores the tapped product in the shared field, which BtAterarValor_Clicked then
                // edits, and opens the new-price overlay.
                this.itemSelecionado = (e as TappedEventArgs).Parameter as ProdutoVendaModel;
                frmAlterarValor.IsVisible = true;
                etrNovoValor.Focus();
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void BtAterarValor_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(etrNovoValor.Text))
                {
                    // Removing and re-adding raises a collection change, so the list shows the new
                    // price; the product moves to the end of the list. The field still points at
                    // it, so a following add uses the new price.
                    lstProdutos.Remove(itemSelecionado);
                    itemSelecionado.PrecoApp = Convert.ToDouble(etrNovoValor.Text);
                    lstProdutos.Add(itemSelecionado);
                }
                frmAlterarValor.IsVisible = false;
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        /// <summary>
        /// Opens the split-payment page with the order total and any existing split. The order must
        /// not be empty.
        /// </summary>
        private async void imgEditarMultiplasFormas_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (lstItens.Count == 0)
                {
                    Util.ExibirToast("Adicione os Produtos e tente novamente!");
                    return;
                }
                Entregas ent = new Entregas();
                ent.Valor = Convert.ToDouble(etrTotalPedido?.Text);
                ent.FormaPagto = "";
                if (!string.IsNullOrEmpty(_compra.FormaPagto))
                {
                    ent.FormaPagto = _compra.FormaPagto;
                }
                // A stored split is passed on only when the current method is the split entry;
                // otherwise the page starts with an empty breakdown.
                if (ent?.FormaPagto == "MULTIPLAS FORMAS")
                {
                    ent.MeioPagamento = _compra?.MultiplasFormas;
                }
                else
                    ent.MeioPagamento = "";
                // Subscribes before pushing the page, so its reply is not missed.
                Subescrever();
                await Navigation.PushAsync(new FormaPagto(ent));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void Subescrever()
        {
            try
            {
                // One-shot handler: one method in the reply selects that method and clears the
                // stored split. Several select the split entry and store them as JSON. An empty
                // list clears the picker. A null reply changes nothing.
                MessagingCenter.Subscribe<List<MeioPagtoValores>>(this, "addMultiplasFormas", (sender) =>
                {
                    List<MeioPagtoValores> res = new List<MeioPagtoValores>();
                    if (sender != null)
                    {
                        res = sender;
                        if (res?.Count > 0)
                        {
                            if (res.Count == 1)
                            {
                                pckFormaPagto.SelectedItem = res[0].Descricao;
                                _compra.MultiplasFormas = "";
                            }
                            else
                            {
                                pckFormaPagto.SelectedItem = "MULTIPLAS FORMAS";
                                _compra.MultiplasFormas = JsonConvert.SerializeObject(res);
                            }
                        }
                        else
                            pckFormaPagto.SelectedIndex = -1;
                    }
                    // Unsubscribing after the first message keeps later openings of the page from
                    // adding a second handler.
                    MessagingCenter.Unsubscribe<List<MeioPagtoValores>>(this, "addMultiplasFormas");
                }, null);

            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
            }
        }

        #endregion Method

    }
}
