/*
 * Lists the sales stored on the device while the app runs offline, shows how many are synced and
 * pending, and lets the user sync, edit, delete or start sales. Each time the page appears, the
 * sales are loaded from CompraVM into _compras. The handlers read and change that list and then
 * refresh the ListView and the count labels themselves. Handlers that sync or change data use
 * IsBusy plus a local flag, so only the handler that set IsBusy clears it and hides the progress
 * dialog. Turning offline mode off can sync pending sales, then logs the user out and returns to
 * Login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelsaNo.Model;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendasOfflinePage : ContentPage
    {
        /// <summary>
        /// Sales shown on the page and shared by all handlers; CarregarCompras replaces the whole
        /// list, while delete and sync change it in place.
        /// </summary>
        List<CompraModel> _compras = new List<CompraModel>();

        public VendasOfflinePage()
        {
            InitializeComponent();
            // XAML bindings resolve against the page's own properties, such as IsBusy.
            BindingContext = this;
            // Opening this page turns the global offline flag on; only tDesativarOffline_Clicked
            // turns it back off here.
            Models.Global.AtivarModoOffLine = true;
        }

        async System.Threading.Tasks.Task CarregarCompras()
        {
            try
            {

                _compras.Clear();

                // Clear empties the previous instance, then the reference is replaced by the newly
                // loaded list.
                _compras = await new CompraVM().RetornaComprasLocal();

                // The warning panel shows when the list is empty or null: for null, null > 0 is
                // false, so the ternary yields true.
                stkAviso.IsVisible = _compras?.Count() > 0 ? false : true;

                lvCompras.ItemsSource = _compras;

                // The "00" format pads to two digits, so 7 becomes "07" while 123 stays "123".
                lblQtde.Text = _compras.Count().ToString("00");
                lblQtdeSinc.Text = _compras.Where(x => x.SincronizadoNuvem == true).Count().ToString("00");
                lblQtdeNaoSinc.Text = _compras.Where(x => x.SincronizadoNuvem == false).Count().ToString("00");
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
        }

        /// <summary>
        /// The list reloads every time the page appears, so returning from editing or a new sale
        /// shows current data; base.OnAppearing runs only after loading finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            await CarregarCompras();

            base.OnAppearing();
        }

        /// <summary>
        /// Connectivity is checked before IsBusy is taken, so going offline shows the error page
        /// without leaving the page locked.
        /// </summary>
        private async void tDesativarOffline_Clicked(object sender, EventArgs e)
        {
            bool bloqueou = false;
            try
            {
                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Para Desativar o modo Offline você precisa está conectado a internet!\n\nVerifique sua conexão e tente novamente.");


                // Returning here leaves bloqueou false, so finally does not release a lock held by
                // another running handler.
                if (IsBusy)
                    return;

                IsBusy = true;
                bloqueou = true;

                // If the user answers NÃO, or there is nothing pending, the code still turns
                // offline mode off and logs out; unsynced sales stay only in local storage.
                if (_compras?.Count() > 0)
                {
                    if (_compras.Any(x=>x.SincronizadoNuvem == false))
                    {
                        int cont = 1;
                        int qtdeNaoSinc = _compras.Where(x => x.SincronizadoNuvem == false).Count();

                        if (await DisplayAlert("ATENÇÃO", $"Existem {qtdeNaoSinc} vendas que ainda não foram Sincronizadas!\n\nDeseja Sincronizar agora?\n\nApós a sincronização a venda não poderá mais ser alterada!", "SIM", "NÃO"))
                        {
                            // The progress text counts from the pending total taken before the
                            // loop, e.g. with 3 pending it shows 1/3, 2/3, 3/3. Marking an item as
                            // synced changes a property, not the list, so the ongoing enumeration
                            // is not disturbed.
                            foreach (CompraModel compra in _compras.Where(x => x.SincronizadoNuvem == false))
                            {
                                new ServicosViewModel().ShowDialog($"Sincronizando Venda {cont}/{qtdeNaoSinc}. Aguarde . . ");
                                await SincronizarVenda(compra);

                                cont++;
                            }

                            new ServicosViewModel().ExibirToast("Sincronização realizada com Sucesso!");
                        }
                    }
                }

                // Clears the offline and login flags and saves them. A new NavigationPage is then
                // set as the root, which drops the whole current navigation stack.
                Models.Global.AtivarModoOffLine = false;
                Models.Global.Logado = false;
                new UsuarioVM().SalvarDadosLogin();
                Application.Current.MainPage = new NavigationPage(new Login());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
            finally
            {
                if (bloqueou)
                {
                    new ServicosViewModel().HideDialog();
                    IsBusy = false;
                }
            }
        }

        private async void tAtualizarTabelas_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ModoOffline.AtualizarTabelasCadastroPage());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
        }

        private async void tSincronizarVendas_Clicked(object sender, EventArgs e)
        {
            bool bloqueou = false;
            try
            {
                // Checked before connectivity, so the user learns there is nothing pending even
                // without internet.
                if (_compras?.Where(x => x.SincronizadoNuvem == false)?.Count() == 0)
                {
                    new ServicosViewModel().ExibirToast("Não existe venda pendente de Sincronização!");
                    return;
                }


                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Para Sincronizar você precisa está conectado a internet!\n\nVerifique sua conexão e tente novamente.");


                if (IsBusy)
                    return;

                IsBusy = true;
                bloqueou = true;

                int cont = 1;
                int qtdeNaoSinc = _compras.Where(x => x.SincronizadoNuvem == false).Count();

                // Cancelling after IsBusy is set still passes through finally, which hides the
                // dialog and releases the lock.
                if (!await DisplayAlert("ATENÇÃO", $"Realmente deseja Sincronizar todas as vendas?\n\n*Após a sincronização a venda não poderá mais ser alterada!", "SIM", "NÃO"))
                {
                    new ServicosViewModel().ExibirToast("Operação Cancelada!");
                    return;
                }

                foreach (CompraModel compra in _compras.Where(x => x.SincronizadoNuvem == false))
                {
                    new ServicosViewModel().ShowDialog($"Sincronizando Venda {cont}/{qtdeNaoSinc}. Aguarde . . ");
                    await SincronizarVenda(compra);

                    cont++;
                }

                new ServicosViewModel().ExibirToast("Sincronização realizada com Sucesso!");
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
            finally
            {
                if (bloqueou)
                {
                    new ServicosViewModel().HideDialog();
                    IsBusy = false;
                }
            }
        }

        private async void btNovaVenda_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without a local configuration, a new sale cannot start; the user is sent to
                // download the tables first.
                if (await App.Database.GetConfigLocal() == null)
                {
                    await Navigation.PushAsync(new ModoOffline.AtualizarTabelasCadastroPage());
                    return;
                }

                await Navigation.PushAsync(new EnderecoCliente());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
        }

        private void lvCompras_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Deletion asks the user to type the sum of two random numbers; numa is 0–3 and numb is
        /// 0–4. For example, 2 + 3 expects exactly "5", and any other answer cancels.
        /// </summary>
        private async void imgExcluir_Tapped(object sender, EventArgs e)
        {
            bool bloqueou = false;
            try
            {
                if (e == null)
                    return;

                if (IsBusy)
                    return;

                IsBusy = true;
                bloqueou = true;

                // The tap's CommandParameter is expected to carry the row's CompraModel.
                var img = (TappedEventArgs)e;
                CompraModel _cmp = img.Parameter as CompraModel;

                Random r = new Random();
                var numa = r.Next(4);
                var numb = r.Next(5);

                var confirma = await DisplayPromptAsync("ATENÇÃO", $"Realmente deseja Excluir o Pedido do cliente: {_cmp.Usuario.Nome} no valor de {_cmp.TotalGeral.ToString("C2")}?\n\nCaso sim, responda:\n{numa} + {numb} = ?", "OK", "CANCELAR");

                // DisplayPromptAsync returns null when CANCELAR is pressed.
                if (confirma == null)
                {
                    new ServicosViewModel().ExibirToast("Operação cancelada!");
                    return;
                }

                if (confirma == (numa + numb).ToString())
                {
                    // The sale is removed from the list only when the database reports deleted
                    // rows. ItemsSource is reset to null and back because the same List instance
                    // raises no change notifications.
                    if (await App.Database.DeletarTodasInformacoesPedidoLocal(_cmp.NumeroPedidoLocal) > 0)
                    {
                        _compras.Remove(_cmp);    
                        lvCompras.ItemsSource = null;
                        lvCompras.ItemsSource = _compras;


                        lblQtde.Text = _compras.Count().ToString("00");
                        lblQtdeSinc.Text = _compras.Where(x => x.SincronizadoNuvem == true).Count().ToString("00");
                        lblQtdeNaoSinc.Text = _compras.Where(x => x.SincronizadoNuvem == false).Count().ToString("00");

                        new ServicosViewModel().ExibirToast("Venda Excluída com Sucesso!");
                    }
                }
                else
                    new ServicosViewModel().ExibirToast("Operação cancelada!");
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
            finally
            {
                if (bloqueou)
                    IsBusy = false;

                // Recomputed in finally so the empty-list warning is right on every exit path,
                // including after the last sale is deleted.
                stkAviso.IsVisible = _compras?.Count() > 0 ? false : true;
            }
        }

        private async void imgEditar_Tapped(object sender, EventArgs e)
        {
            bool bloqueou = false;
            try
            {
                if (e == null)
                    return;

                if (IsBusy)
                    return;

                IsBusy = true;
                bloqueou = true;

                var img = (TappedEventArgs)e;
                CompraModel _cmp = img.Parameter as CompraModel;

                // Opens the product page with the sale's customer and the sale itself, so the
                // existing order can be changed.
                if (_cmp != null)
                    await Navigation.PushAsync(new ProdutoCliente(_cmp.Usuario, _cmp));

            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
            finally
            {
                if (bloqueou)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Sends one sale through CompraVM and returns that call's result. The send sits outside
        /// the try, so its exceptions reach the caller's catch. Failures after it are shown on the
        /// error page and not rethrown. The local record and _compras are marked synced only when
        /// the send succeeds and the database update changes at least one row.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SincronizarVenda(CompraModel compra)
        {
            bool resCompra = await new CompraVM().InsertCompraOffline(compra);

            try
            {
                if (resCompra)
                {
                    if (await App.Database.UpdateCompraComoSincronizada(compra.NumeroPedidoLocal) > 0)
                    {
                        // The sale is matched by NumeroPedidoLocal, not by reference, to find the
                        // entry in _compras.
                        _compras.FirstOrDefault(x => x.NumeroPedidoLocal == compra.NumeroPedidoLocal).SincronizadoNuvem = true;

                        // Resetting ItemsSource forces the ListView to redraw the changed sync
                        // state, since the list itself does not notify.
                        lvCompras.ItemsSource = null;
                        lvCompras.ItemsSource = _compras;

                        lblQtde.Text = _compras.Count().ToString("00");
                        lblQtdeSinc.Text = _compras.Where(x => x.SincronizadoNuvem == true).Count().ToString("00");
                        lblQtdeNaoSinc.Text = _compras.Where(x => x.SincronizadoNuvem == false).Count().ToString("00");
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }

            return resCompra;
        }

        private async void imgSincronizar_Tapped(object sender, EventArgs e)
        {
            bool bloqueou = false;
            try
            {
                if (e == null)
                    return;

                if (IsBusy)
                    return;

                IsBusy = true;
                bloqueou = true;

                var img = (TappedEventArgs)e;
                CompraModel _cmp = img.Parameter as CompraModel;

                // Unlike the bulk handlers, this one asks for confirmation before it checks
                // connectivity.
                if (!await DisplayAlert("ATENÇÃO", "Realmente deseja Sincronizar o Pedido do cliente: " + _cmp.Usuario.Nome + " no valor de " + _cmp.TotalGeral.ToString("C2") + "?\n\n*Após a sincronização a venda não poderá mais ser alterada!", "OK", "NÃO"))
                {
                    new ServicosViewModel().ExibirToast("Operação Cancelada!");
                    return;
                }

                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Para Sincronizar a Venda precisa está conectado a Internet!\n\nVerifique sua conexão e tente novamente.");

                new ServicosViewModel().ShowDialog("Sincronizando Venda. Aguarde . . ");


                // The toast reflects only the send result from SincronizarVenda, not whether the
                // local update succeeded.
                if (await SincronizarVenda(_cmp))
                    new ServicosViewModel().ExibirToast("Venda Sincronizada com Sucesso!");
                else
                    new ServicosViewModel().ExibirToast("Venda Não Sincronizada!");
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
            finally
            {
                if (bloqueou)
                {
                    new ServicosViewModel().HideDialog();
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Opens the sales summary page; errors are shown on the error page like the other
        /// navigation handlers.
        /// </summary>
        private async void tResumoVendas_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new PageInfoData());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message));
            }
        }
    }
}
