 /*
  * Lets the user split a delivery's amount across the company's payment methods and saves the
  * split. GetFormasPagto builds one zero-valued row per method into meioPagto and pre-fills it
  * from the delivery's current FormaPagto or its stored JSON breakdown. Entry events recompute
  * lblTotal. On confirm, the total must match lblValor. The positive rows are then written back to
  * the delivery, either by an HTTP PUT when online or through MessagingCenter when offline.
  * _isBusy is shared by loading and confirming, so neither starts while the other runs.
  */
 using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using TelsaNo.Models;
using TelsaNo.Utils;
using TelsaNo.Utils.Behavior;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormaPagto : ContentPage
    {
        public ServicosViewModel Loading = new ServicosViewModel();
        public ObservableCollection<MeioPagtoValores> meioPagto;
        public List<MeioPagamento> meioPagamentos = new List<MeioPagamento>();

        /// <summary>
        /// Delivery being edited; btnConfirmar_Clicked mutates and sends this same instance.
        /// </summary>
        private Entregas _listaEntregas = new Entregas();

        private readonly HttpClient _cliente = new HttpClient();
        private bool _isBusy = false;

        public FormaPagto(Entregas _entrega)
        {
            InitializeComponent();

            // Formatted with C2 so it can be compared as text against lblTotal on confirm.
            lblValor.Text = _entrega != null ? _entrega.Valor.ToString("C2") : null;

            // This async void method runs synchronously up to its first await, and meioPagto is
            // assigned before that await. The ItemsSource binding below therefore gets the
            // collection that is filled later.
            GetFormasPagto();

            _listaEntregas = _entrega;

            lvLista.ItemsSource = meioPagto;
        }

        /// <summary>
        /// Resetting the selection to null means tapping a row never leaves it selected.
        /// </summary>
        private void lvLista_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void GetFormasPagto()
        {
            try
            {
                if (_isBusy) return;
                _isBusy = true;

                Loading.ShowDialog("Aguarde");

                meioPagto = new ObservableCollection<MeioPagtoValores>();

                MeioPagamentoViewModel meioPagamentoViewModel = new MeioPagamentoViewModel();

                meioPagamentos = await meioPagamentoViewModel.GetMeioPagamento(Global.CodEmpresa, Global.AtivarModoOffLine);

                if (meioPagamentos != null)
                {
                    foreach (var item in meioPagamentos)
                    {
                        meioPagto.Add(new MeioPagtoValores
                        {
                            Descricao = item.Descricao,
                            Valor = decimal.Zero
                        });
                    }

                    // With multiple forms, MeioPagamento holds a JSON list of MeioPagtoValores.
                    // Each saved amount goes to the first row with the same Descricao, and
                    // descriptions no longer offered are ignored.
                    if (_listaEntregas.FormaPagto.Equals("MULTIPLAS FORMAS"))
                    {
                        if (!string.IsNullOrEmpty(_listaEntregas.MeioPagamento))
                        {
                            var formasPagto = JsonConvert.DeserializeObject<List<MeioPagtoValores>>(_listaEntregas.MeioPagamento);

                            foreach (var item in formasPagto)
                            {
                                if (meioPagto.Where(x => x.Descricao.Equals(item.Descricao)).Count() > 0)
                                {
                                    // Formatting with N2 and converting back rounds to two
                                    // decimals in the current culture, e.g. 12.345 becomes "12.35"
                                    // and then 12.35.
                                    meioPagto.Where(x => x.Descricao.Equals(item.Descricao)).First().Valor = Convert.ToDecimal(item.Valor.ToString("N2"));
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single form gets the whole delivery value on its matching row. If no
                        // row matches, all rows stay zero.
                        if (meioPagto.Count > 0 && meioPagto.Where(x => x.Descricao.Equals(_listaEntregas.FormaPagto)).Count() > 0)
                        {
                            meioPagto.Where(x => x.Descricao.Equals(_listaEntregas.FormaPagto)).First().Valor = Convert.ToDecimal(_listaEntregas.Valor.ToString("N2"));
                        }
                    }

                    CalcularTotal();
                }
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

        private void CalcularTotal()
        {
            // The sum uses the same C2 format as lblValor, so 60 + 40 on a sale of 100 yields the
            // identical text and passes the check in btnConfirmar_Clicked.
            lblTotal.Text = meioPagto.Sum(x => x.Valor).ToString("C2");
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            CalcularTotal();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // Losing focus recalculates like Completed does, so the total is current even if the
            // user never presses Enter.
            Entry_Completed(sender, e);
        }

        private void btnTeste_Clicked(object sender, EventArgs e)
        {
        }

        private async void btnConfirmar_Clicked(object sender, EventArgs e)
        {
            if (_isBusy) return;
            _isBusy = true;

            try
            {

                // The comparison is on the formatted text, so values equal to the cent are
                // accepted.
                if (lblTotal.Text != lblValor.Text)
                {
                    throw new ArgumentException("O Valor informado não pode ser diferente do valor da venda!\n\nValor da Venda:   " + lblValor.Text + "\nValor Informado: " + lblTotal.Text + "\n\nVerifique os valores e tente novamente!");
                }

                if (Global.AtivarModoOffLine == false && new Utils.Utils().IsConected() == false)
                {
                    throw new ArgumentException("Verifique sua conexão com a internet!");
                }

                string forma = "MULTIPLAS FORMAS";
                // Exactly one positive row makes that method the form. Zero rows or two or more
                // rows keep "MULTIPLAS FORMAS".
                if (meioPagto.Where(z => z.Valor > 0).Count() == 1)
                {
                    var meioPagamento = meioPagto.Where(z => z.Valor > 0).First();

                    if (meioPagamento.Descricao == _listaEntregas.FormaPagto)
                    {
                        // An unchanged single form leaves without saving; the finally block still
                        // clears _isBusy.
                        await Navigation.PopAsync();
                        return;
                    }

                    forma = meioPagamento.Descricao;
                }

                Loading.ShowDialog("Aguarde");

                // Only rows with a value above zero are stored, e.g. Dinheiro 60 and Cartão 40 but
                // not zero-valued methods.
                string meios = JsonConvert.SerializeObject(meioPagto.Where(x => x.Valor > 0));

                _listaEntregas.Alterado = true;

                _listaEntregas.MeioPagamento = meios;

                _listaEntregas.FormaPagto = forma;

                if (Global.AtivarModoOffLine == false)
                {
                    StringContent conteudo = new StringContent(JsonConvert.SerializeObject(_listaEntregas), Encoding.UTF8, "application/json");

                    // PUT of the whole delivery to Entregas/{Id}; a non-success status becomes an
                    // ArgumentException shown by the general catch.
                    var response = await _cliente.PutAsync(Global.Uri + "Entregas/" + _listaEntregas.Id, conteudo);

                    if (response.IsSuccessStatusCode)
                    {
                        Loading.HideDialog();
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        throw new ArgumentException("Não foi possível salvar a forma de pagamento!\n\nCódigo: " + (int)response.StatusCode);
                    }
                }
                else
                {
                    List<MeioPagtoValores> retorno = new List<MeioPagtoValores>();

                    // meioPagto empty sends null instead of an empty list to the
                    // "addMultiplasFormas" subscribers.
                    if (meioPagto?.Count() == 0)
                    {
                        retorno = null;
                    }
                    else
                    {
                        retorno.AddRange(meioPagto.Where(x => x.Valor > 0));
                    }

                    MessagingCenter.Send(retorno, "addMultiplasFormas");
                    await Navigation.PopAsync();
                }
            }
            catch (HttpRequestException)
            {
                // HttpRequestException from PutAsync gets a fixed connection message. Every other
                // exception, including the validation ArgumentExceptions above, shows its own
                // message.
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
                return;
            }
            catch (Exception ex)
            {               
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
                return;
            }
            finally
            {
                // Runs on every exit path, so _isBusy is cleared and the dialog hidden even after
                // an error or the early return.
                _isBusy = false;
                Loading.HideDialog();
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var item = ((Entry)sender).Text;
        }
    }
}
