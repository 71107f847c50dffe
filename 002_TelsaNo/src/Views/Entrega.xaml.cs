/*
 * Runs the delivery driver's main screen. It copies the company's feature flags into Global,
 * downloads the driver's deliveries from the web API, and lists only those whose Status is neither
 * 2 nor 3 in lvEntregas. OnAppearing, CarregarDados and the start/pause tap share the Result
 * collection and the _isBusy guard. When a delivery changes, through Global.Alteracao or the
 * start/pause tap, its Status is edited in Result and ItemsSource is rebuilt with the same filter,
 * sorted by Id. Row tap handlers take the tapped delivery from the gesture parameter and push the
 * matching page, while menu handlers cover logoff, offline sales, plate entry and external links,
 * with most failures shown on a modal PageErro.
 */
using Newtonsoft.Json;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.NFCe.Service;
using TelsaNo.NFCe.View;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Entrega : ContentPage
    {
        /// <summary>
        /// One client is reused for every GetStringAsync call in CarregarDados instead of a new one
        /// being created on each refresh.
        /// </summary>
        private HttpClient _cliente = new HttpClient();
        /// <summary>
        /// Re-entrancy guard shared by CarregarDados, the start/pause tap and logoff. While one of
        /// them runs, the others return at once. Each clears the guard in its finally block, so it
        /// is reset even after an exception or an early return.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Holds the full list as last downloaded, including confirmed (2) and cancelled (3) items.
        /// CarregarDados replaces the whole instance, and the ListView is always given filtered
        /// copies built from it, never this collection itself.
        /// </summary>
        public ObservableCollection<Entregas> Result = new ObservableCollection<Entregas>();
        /// <summary>
        /// Lets CarregarDados fetch the gas brand list only the first time it reaches that step for
        /// this page instance.
        /// </summary>
        private bool _atualizaMarcas = true;
        /// <summary>
        /// Stays true until GetPermissao returns a non-null result, so OnAppearing tries the
        /// permission fetch again on every appearance until one succeeds.
        /// </summary>
        private bool _capturaPermissao = true;
        /// <summary>
        /// Busy dialog and toast helper used by the handlers below.
        /// </summary>
        public ServicosViewModel Loading = new ServicosViewModel();
        /// <summary>
        /// Holds the last delivery endpoint built by CarregarDados.
        /// </summary>
        public string Url = "";
        
        public Entrega()
        {
            InitializeComponent();
            // CarregarDados is async void, so it runs synchronously only up to its first await and
            // then returns. The constructor goes on to set the binding context while the rest of
            // the load finishes later.
            CarregarDados();
            this.BindingContext = this;
        }

        private async Task VerificarPermissao()
        {
            // Stores the result in Global. When location permission is missing, the permissions
            // page is pushed modally, and the check runs again whenever OnAppearing next reaches
            // its end.
            Global.PermissaoLocalizacaoOK = await new Utils.Utils().CheckPermissionsLocation();

            if (!Global.PermissaoLocalizacaoOK)
            {
                await Navigation.PushModalAsync(new PermissoesAppPage());
            }
        }
        protected async override void OnAppearing()
        {
            try
            {
                // This block keeps running on each appearance until company permissions have been
                // loaded once, and it copies the server's feature flags into Global for the rest
                // of the app.
                if (_capturaPermissao)
                {
                    EmpresaPermissao empresaPermissao = await new EmpresaPermissaoVM().GetPermissao(Global.CodEmpresa);

                    if (empresaPermissao != null)
                    {
                        Global.AppVenda = empresaPermissao.AppVenda;
                        Global.AppEntrega = empresaPermissao.AppEntrega;
                        Global.UsaNFCe = empresaPermissao.UsaNFCe;
                        Global.UsaNFe = empresaPermissao.UsaNFe;
                        Global.UsaBoleto = empresaPermissao.UsaBoleto;
                        Global.VendaExternaEntrega = empresaPermissao.VendaExternaEntrega;
                        Global.EnviaSmsEntrega = empresaPermissao.EnviaSmsEntrega;
                        Global.CaminhoPabxSms = empresaPermissao.CaminhoPabxSms;
                        Global.UsaRennonorPay = empresaPermissao.UsaRennonorPay;
                        Global.CapturarGeolocalizacaoAoFinalizarPedido = empresaPermissao.CapturarGeolocalizacaoAoFinalizarPedido;
                        Global.PermiteVendaOffLine = empresaPermissao.PermiteVendaOffLine;
                        Global.ExigePlacaEntregador = empresaPermissao.ExigePlacaAoLogarNoApp;
                        Global.PermiteEntregadorLigarParaCliente = empresaPermissao.PermiteEntregadorLigarParaCliente;                       

                        _capturaPermissao = false;
                    }

                    // Offline sales can only be started when the company allows them.
                    tAtivarVendaOffLine.IsEnabled = Global.PermiteVendaOffLine;

                    // The configuration item is enabled when any fiscal or boleto feature is on.
                    // This is decided before the numbering check below, which may still switch
                    // NFC-e and NF-e off.
                    if (Global.UsaNFCe || Global.UsaNFe || Global.UsaBoleto)
                    {
                        tiConfigurar.IsEnabled = true;
                    }
                    else
                    {
                        tiConfigurar.IsEnabled = false;
                    }

                    if (Global.UsaNFe || Global.UsaNFCe)
                    {
                        // When fiscal issuing is enabled, the user's fiscal numbering is fetched.
                        // A non-empty list with at least one active entry is saved locally and
                        // marks the user as fiscally enabled. A non-empty list with no active
                        // entry changes nothing. A null or empty list turns both NFC-e and NF-e
                        // off.
                        List<NumeracaoFiscalModel> numeracaoFiscalModel = await new NumeracaoFiscalService().GetNumeracaoFiscal(Global.CodEmpresa, Global.CodUsuario);

                        if (numeracaoFiscalModel?.Count > 0)
                        {
                            if (numeracaoFiscalModel.Exists(x => x.Ativo == true))
                            {
                                await App.Database.SaveNumeracaoFiscal(numeracaoFiscalModel);

                                Global.UsuarioHabilitadoFiscal = true;
                            }
                        }
                        else
                        {
                            Global.UsaNFCe = false;
                            Global.UsaNFe = false;
                        }
                    }
                    
                    // Without the delivery module and without NFC-e, the page shows the
                    // unavailable-service error and stops here, skipping the offline, change,
                    // plate and location checks.
                    if (!Global.AppEntrega && !Global.UsaNFCe)
                    {
                        await Navigation.PushModalAsync(new PageErro($"Aplicativo de Entregas não disponível. Entre em contato com o Departamento Comercial da {Global.NomeEmpresaWhiteLabel} para contratar este serviço!", "icoerro.png", "Ooops"));
                        
                        return;
                    }
                }


                // In offline mode the list is hidden and the notice is shown instead, and none of
                // the checks below run.
                if (Global.OffLine)
                {
                    lblAviso.Text = "Você está OFF LINE";
                    imgAviso.Source = "iconoffline.png";
                    lvEntregas.IsVisible = false;
                    frameAviso.IsVisible = true;
                    return;
                }

                // A positive Global.Alteracao means a change is waiting for the delivery whose Id
                // equals Global.IDAlteracao. That delivery is marked cancelled (3) or confirmed
                // (2), which removes it from the filtered list rebuilt below. Resetting Alteracao
                // to 0 applies each change only once.
                if (Global.Alteracao > 0)
                {
                    if (Global.TipoAlteracao == "Cancelamento")
                    {
                        Result.FirstOrDefault(x => x.Id.Equals(Global.IDAlteracao)).Status = 3;
                    }
                    else if (Global.TipoAlteracao == "Confirmacao")
                    {
                        Result.FirstOrDefault(x => x.Id.Equals(Global.IDAlteracao)).Status = 2;
                    }

                    Global.Alteracao = 0;

                    lvEntregas.ItemsSource = Result.Where(x => x.Status != 2 && x.Status != 3).OrderBy(x => x.Id).ToList();

                    // When no pending delivery is left, the notice frame takes the list's place.
                    if (Result.Where(x => x.Status != 2 && x.Status != 3).Count() == 0)
                    {
                        lvEntregas.IsVisible = false;
                        frameAviso.IsVisible = true;
                    }
                }
               
                var navigationStack = Navigation.ModalStack;

                // A required plate that is blank or not yet confirmed sends the driver to the
                // Placa page. The modal stack is scanned first because OnAppearing can run many
                // times, and without the scan each run would push another Placa page.
                if ((Global.ExigePlacaEntregador && string.IsNullOrEmpty(Global.Placa))
                    || (Global.ExigePlacaEntregador && !Global.PlacaConfirmada))
                {
                    bool isPlacaPage = false;

                    foreach (var page in navigationStack)
                    {
                        if (page is Placa)
                        {
                            isPlacaPage = true;
                            break;
                        }
                    }

                    if (!isPlacaPage)
                    {
                        await Navigation.PushModalAsync(new Placa());
                    }
                }
                
                // The location permission check runs last, after the plate page may already have
                // been pushed.
                await VerificarPermissao();
            }
            catch (HttpRequestException)
            {
                // A failed request during setup shows the company, branch and access codes. The
                // access code is CodEmpresa followed directly by CodUsuario, so 12 and 345 display
                // as 12345.
                await Navigation.PushModalAsync(new PageErro($"Código da Empresa: {Global.CodEmpresa}.\nCódigo da Filial: {Global.CodFilial}.\nCódigo de acesso: {Global.CodEmpresa}{Global.CodUsuario}.\n\n1 - Verifique se a Empresa/Filial estão habilitadas a utilizar o aplicativo.\n2 - Clique em sair e tente novamente.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void CarregarDados()
        {
            // Returns at once if another guarded operation is running, so repeated refresh
            // requests do not start parallel downloads.
            if (_isBusy)
                return;

            try
            {
                _isBusy = true;

                // Connectivity is checked before the dialog is shown. The thrown message reaches
                // the user through the generic catch below, and finally still clears the guard.
                if (!new Utils.Utils().IsConected())
                {
                    throw new ArgumentException("Verifique sua conexão com a internet!");
                }

                Loading.ShowDialog("Aguarde");

                // Brands are fetched once. Global.MarcaGas becomes an empty list when the service
                // returns null, and an empty list later sends the finish tap straight to the
                // checklist.
                if (_atualizaMarcas)
                {
                    List<MarcaGasModel> marcaGas = await new MarcaGasVM().GetMarcasGas(Global.CodEmpresa);
                    Global.MarcaGas = new List<MarcaGasModel>();

                    if (marcaGas != null)
                    {
                        Global.MarcaGas = marcaGas;
                    }

                    _atualizaMarcas = false;
                }

                // The offline return still runs finally, so the guard is cleared and the dialog
                // hidden.
                if (Global.OffLine)
                {
                    lblAviso.Text = "Você está OFF LINE";
                    imgAviso.Source = "iconoffline.png";
                    lvEntregas.IsVisible = false;
                    frameAviso.IsVisible = true;
                    return;
                }

                // Resets the notice text and shows the list, so an earlier offline notice does not
                // stay on screen once a download goes ahead.
                lblAviso.Text = "Não existe entrega para você nesse momento !";
                imgAviso.Source = "icondislike.png";
                lvEntregas.IsVisible = true;
                frameAviso.IsVisible = false;

                // For CodEmpresa 7 and CodUsuario 15, this is Global.Uri followed by
                // Entregas/7/15.
                Url = $"{Global.Uri}Entregas/{Global.CodEmpresa.ToString()}/{Global.CodUsuario.ToString()}";

                string json = await _cliente.GetStringAsync(Url);

                // Replaces Result with a new collection, so later status edits by OnAppearing or
                // the start tap apply to this downloaded list.
                Result = JsonConvert.DeserializeObject<ObservableCollection<Entregas>>(json);

                if (Result != null)
                {
                    // Only pending deliveries, those with Status other than 2 and 3, are counted
                    // and saved to the local database. The full list stays in memory.
                    List<Entregas> resultLocal = Result.Where(x => x.Status != 2 && x.Status != 3).ToList();

                    int xQtde = resultLocal.Count();

                    await App.Database.SaveEntregasLocal(resultLocal);

                    lvEntregas.ItemsSource = Result.Where(x => x.Status != 2 && x.Status != 3).OrderBy(x => x.Id).ToList();

                    Loading.ExibirToast($"Você possui {xQtde} entrega(s).");
                }
                else
                {
                    lvEntregas.IsVisible = false;
                    frameAviso.IsVisible = true;
                }
                // Also covers a non-null response whose items are all confirmed or cancelled,
                // which the branch above leaves as an empty list.
                if (Result == null || Result.Where(x => x.Status != 2 && x.Status != 3).Count() == 0)
                {
                    lvEntregas.IsVisible = false;
                    frameAviso.IsVisible = true;
                }

                // The automatic login flag is cleared once a load after it reaches this point.
                if (Global.LoginAutomatico)
                {
                    Global.LoginAutomatico = false;
                }
                
                // The device location is refreshed as the final step, after the list is already on
                // screen.
                await new EnviarLocalizacao().AtualizarLocalizacao(30);
                
            }
            catch (HttpRequestException ht)
            {
                // Request failures add the exception text to the connection hint.
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.\n" + ht.Message, "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
                Loading.HideDialog();
            }
        }
        /// <summary>
        /// Clearing the selection right away stops rows from staying highlighted and lets the same
        /// row raise the event again.
        /// </summary>
        private void lvEntregas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        private async void TapGestureRecognizerConcluir_Tapped(object sender, EventArgs e)
        {
            try
            {
                Entregas entregas = RetonarItemLista(e);

                // An empty brand list goes straight to the checklist. Any other case opens the
                // brand selection page with that list, including a null list, because null?.Count
                // does not equal 0.
                if (Global.MarcaGas?.Count == 0)
                {
                    await Navigation.PushAsync(new Views.CheckList(entregas));
                }
                else
                {
                    await Navigation.PushAsync(new MarcaGas(entregas, Global.MarcaGas));
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        /// <summary>
        /// Reads the delivery bound as the tap gesture's parameter. The as cast yields null when
        /// the parameter is not an Entregas.
        /// </summary>
        private Entregas RetonarItemLista(EventArgs e)
        {
            return ((TappedEventArgs)e).Parameter as Entregas;
        }
        private void TapGestureRecognizerCancelar_Tapped(object sender, EventArgs e)
        {
            // Opens the cancellation page for the tapped delivery without awaiting the push.
            Navigation.PushAsync(new Cancelar((RetonarItemLista(e))));
        }
        private async void TapGestureRecognizerMaps_Tapped(object sender, EventArgs e)
        {
            Entregas entrega = RetonarItemLista(e);
            try
            {
                // Passes the delivery's street, city, state and postal code to the external maps
                // plugin, with country BR and the default navigation type.
                CrossExternalMaps.Current.NavigateTo("Navegar", entrega.Endereco, entrega.Cidade, entrega.UF, entrega.Cep, "BR", "55", NavigationType.Default);
            }
            catch (HttpRequestException)
            {
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void TapGestureRecognizerFormaPagto_Tapped(object sender, EventArgs e)
        {
            try
            {
                Entregas entrega = RetonarItemLista(e);
                // A zero order value stops here, with a message on the error page instead of
                // opening the payment methods.
                if (entrega.Valor == 0)
                {
                    throw new ArgumentException("Verifique o valor do pedido e tente novamente.");
                }

                await Navigation.PushAsync(new MeiosPagamentoView(entrega));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void TapGestureRecognizerLigar_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The company setting loaded in OnAppearing can turn calls off, and in that case
                // the driver only sees a toast.
                if (!Global.PermiteEntregadorLigarParaCliente)
                {
                    Loading.ExibirToast("* A opção de ligação foi desabilitada pela Administração da sua empresa!");
                    return;
                }

                var xRetorno = RetonarItemLista(e);

                if (xRetorno == null)
                    return;

                if (string.IsNullOrEmpty(xRetorno?.Telefone))
                    return;

                char[] numERemove = { ' ' };

                // The phone field can hold several numbers separated by spaces, and each piece
                // becomes one option in the action sheet.
                var result = xRetorno?.Telefone.Split(numERemove);

                if (!string.IsNullOrWhiteSpace(result?.ToString().Replace(" ", "")))
                {
                    var actionTelefone = await DisplayActionSheet("Escolha o número:", "Cancelar", "", result.ToArray());

                    if (actionTelefone != "Cancelar" && !string.IsNullOrEmpty(actionTelefone))
                    {
                        // Numbers longer than nine characters are treated as starting with a
                        // two-digit area code (DDD). For 11987654321 the prompt offers 11987654321
                        // or 987654321, and answering No dials the shorter one.
                        if (actionTelefone.Length > 9)
                        {
                            var resultado = await DisplayAlert("DDD", $"Deseja incluir o DDD na ligação?\n\nCom DDD: {actionTelefone}\nSem DDD: {actionTelefone.Substring(2, actionTelefone.Length - 2)}", "Sim", "Não");

                            if (!resultado)
                            {
                                actionTelefone = actionTelefone.Substring(2, actionTelefone.Length - 2);
                            }
                        }

                        // The tel: URI hands the number to the device dialer. On UWP nothing is
                        // launched.
                        var closeApp = "tel:" + actionTelefone;

                        if (Device.RuntimePlatform != Device.UWP)
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(closeApp));
                        }
                    }
                }
                else
                {
                    // Shown when the split phone field is judged empty.
                    await DisplayAlert("Ooops!", "Número de telefone indisponível", "OK");
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void tAtualizar_Clicked(object sender, EventArgs e)
        {
            // Refreshes only while online; offline drivers get an alert instead.
            if (!Global.OffLine) { CarregarDados(); }
            else
            {
                await DisplayAlert("Atenção", "Você está Off Line e não pode receber chamados!", "Ok");
            }
        }
        private void lvEntregas_Refreshing(object sender, EventArgs e)
        {
            // CarregarDados returns at its first await, so the pull indicator is cleared right
            // away and the loading dialog covers the rest of the work.
            CarregarDados();
            lvEntregas.IsRefreshing = false;
        }
        private async void TapGestureRecognizerIniciar_Tapped(object sender, EventArgs e)
        {
            // Shares the page guard, so a start tap during a download or logoff is ignored.
            if (_isBusy)
                return;

            try
            {
                _isBusy = true;

                Loading.ShowDialog("Aguarde");

                Entregas entregas = RetonarItemLista(e);

                // Toggles between 4 and 1: any status other than 4 becomes 4, and a delivery
                // already at 4 goes back to 1.
                int novoStatus = 1;

                if (entregas.Status != 4)
                {
                    novoStatus = 4;
                }

                if (!new Utils.Utils().IsConected())
                {
                    throw new ArgumentException("Verifique sua Conexão com a Internet!");
                }

                // The local list changes only after the server accepts the new status. The rebuilt
                // source uses the same filter and Id order as CarregarDados.
                if (await new EntregasViewModel().AlterarStatus(entregas.Id, novoStatus))
                {
                    Result.FirstOrDefault(x => x.Id.Equals(entregas.Id)).Status = novoStatus;

                    lvEntregas.ItemsSource = Result.Where(x => x.Status != 2 && x.Status != 3).OrderBy(x => x.Id).ToList();
                }
            }
            catch (HttpRequestException)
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
                Loading.HideDialog();
            }
        }
        private async void tLogoff_Clicked(object sender, EventArgs e)
        {
            if (_isBusy)
                return;

            try
            {
                // Fiscal flags are cleared before anything else, so they stay reset even if a
                // later logoff step fails.
                Global.InformacoesFiscaisChecadas = false;
                Global.UsuarioHabilitadoFiscal = false;

                _isBusy = true;

                // When online, the driver's status is sent to the server and Global.OffLine takes
                // the returned value. Fiscal coupons are then synchronised if NFC-e or NF-e is in
                // use.
                if (!Global.OffLine)
                {
                    Loading.ShowDialog("Aguarde");
                    Global.OffLine = await new UsuarioVM().AlterarStatus(Global.IdUsuario, 1);
                    if ((Global.UsaNFCe || Global.UsaNFe))
                    {
                        await new EmissaoCupomService().SincronizarCupomFical();
                    }
                }

                // A saved login record is rewritten only if it exists: it is stored again with
                // Logado set to false, and then the app root becomes a new Login page. Without the
                // key, the page stays as it is.
                if (Application.Current.Properties.ContainsKey("xUsuariov2"))
                {
                    UsuarioLogado u = new UsuarioLogado()
                    {
                        IdUsuario = Global.IdUsuario,
                        Logado = false,
                        NomeEmpresa = Global.NomeEmpresa,
                        NomeUsuario = Global.NomeUsuario,
                        OffLine = Global.OffLine,
                        TipoEmpresa = Global.TipoEmpresa,
                        CodEmpresa = Global.CodEmpresa,
                        CodUsuario = Global.CodUsuario,
                        Senha = Global.Senha,
                        AtivarModoOffLine = Global.AtivarModoOffLine
                    };

                    string xUsuarioJson = JsonConvert.SerializeObject(u);

                    // The entry is removed before being added because Add throws on a dictionary
                    // that already holds the key.
                    Application.Current.Properties.Remove("xUsuariov2");
                    Application.Current.Properties.Add("xUsuariov2", xUsuarioJson);
                    await Application.Current.SavePropertiesAsync();
                    Application.Current.MainPage = new NavigationPage(new Login());
                }
            }
            catch (HttpRequestException)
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
                Loading.HideDialog();
            }
        }
        
        private async void tResumo_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the summary page on the navigation stack.
                await Navigation.PushAsync(new Views.PageInfoData());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
        private async void TapGestureRecognizerCDetalhes_Tapped(object sender, EventArgs e)
        {
            try
            {
                Entregas entregas = RetonarItemLista(e);
                // Opens the detail page for the tapped delivery.
                await Navigation.PushAsync(new Views.DetalheEntrega(entregas));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tMeusDados_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the driver's own data page.
                await Navigation.PushAsync(new Views.MeusDados());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tVendaExterna_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the customer address page only when the company has the external sale
                // option; otherwise the contract message is shown.
                if (Global.VendaExternaEntrega)
                {
                    await Navigation.PushAsync(new EnderecoCliente());
                }
                else
                {
                    await Navigation.PushModalAsync(new PageErro($"Entre em contato com o Departamento Comercial da {Global.NomeEmpresaWhiteLabel} para contratar este serviço!", "icoerro.png", "Ooops"));
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tiConfigurar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Tests the same flags that decide whether tiConfigurar is enabled in OnAppearing.
                if (Global.UsaBoleto || Global.UsaNFCe || Global.UsaNFe)
                {
                    await Navigation.PushAsync(new TelsaNo.NFCe.View.AvisoConfiguracao(false, false));
                }
                else
                {
                    await Navigation.PushModalAsync(new PageErro($"A sua Empresa ainda não Contratou nosso Módulo Fiscal Mobile:\n\nEmissão de Cupom Fiscal\nEmissão de Nota Fiscal\nEmissão de Boleto Bancário\n\nEntre em contato com nosso setor comercial.", "icoerro.png", "Ooops"));
                }
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tiAtualizarApp_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The package name decides which of the two store listings opens. TryOpenAsync is
                // not awaited, so the catch below only sees exceptions thrown before the call
                // returns.
                if (AppInfo.PackageName == "br.com.renmevia.entregas")
                {
                    Launcher.TryOpenAsync("https://play.google.com/store/apps/details?id=br.com.renmevia.entregas");
                }
                else
                {
                    Launcher.TryOpenAsync("https://play.google.com/store/apps/details?id=dlinkentrega.com.br");
                }
                
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tPlaca_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Lets the driver change the plate at any time. OnAppearing, by contrast, pushes
                // Placa only when the plate is required and missing or unconfirmed.
                await Navigation.PushModalAsync(new Placa());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tiPoliticaPrivacidade_Clicked(object sender, EventArgs e)
        {
            try
            {
                string xSite = "";

                // Picks one of two privacy policy pages by package name and opens it in the
                // system's preferred browser.
                if (AppInfo.PackageName == "br.com.renmevia.entregas")
                {
                    xSite = "https://parceiro-entregas.example/politica-de-privacidade/";
                }
                else
                {
                    xSite = "https://entregas-app.example/politica-de-privacidade/";
                }

                await Browser.OpenAsync(xSite, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void TapGestureProdutos_Tapped(object sender, EventArgs e)
        {
            try
            {
                Entregas entregas = RetonarItemLista(e);
                // Opens the product list of the tapped order.
                await Navigation.PushAsync(new Views.ProdutosPedidoView(entregas));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void tAtivar_Venda_Offline_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Sets the offline flag and saves the login data. It then replaces MainPage, which
                // drops this page and its navigation stack, so back cannot return here.
                Global.AtivarModoOffLine = true;
                new UsuarioVM().SalvarDadosLogin();
                Application.Current.MainPage = new NavigationPage(new VendasOfflinePage());
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
    }
}
