/*
 * Shows the PIX QR code and amount for a delivery's payment order, then checks the order status
 * every three seconds until it is approved or the user cancels. The constructor fills the amount,
 * logo and QR image, then starts the timer. Approval and cancel share IsBusy and _continua so they
 * do not overlap. On approval the page records the transaction status, saves the payment method
 * through EntregasViewModel, prints a receipt and returns to the root page. On cancel it deletes
 * the order unless it was already approved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Enum;
using TelsaNo.Models;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletQRCodePage : ContentPage
    {
        Entregas _entrega;
        /// <summary>
        /// Returned by the timer callback, so setting it false stops polling at the next tick;
        /// ConfirmarPedido also returns at once when it is false.
        /// </summary>
        bool _continua = true;

        public WalletQRCodePage(Entregas entrega)
        {
            InitializeComponent();

            _entrega = entrega;

            CarregarImagem();
            // Not awaited. InicarTime only registers the timer, so the constructor finishes
            // without waiting for any status check.
            InicarTime();
        }

        private async void btConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await ConfirmarPedido();
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async Task InicarTime()
        {
            try
            {
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    // The returned Task is not awaited, so exceptions from this tick go only to
                    // ConfirmarPedido's own catch, and a new tick can start while the previous
                    // check is still running; the IsBusy and _continua guards inside make such
                    // overlapping ticks, and a tick after approval or cancel, return at once.
                    ConfirmarPedido();
                    return _continua;
                });
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void btCancelar_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;               

                #region

                // Rechecks the status before cancelling so an order that was already paid is not
                // deleted; in that case the page just returns to the root page.
                if (await new ShipayService().GetStatusOrder(_entrega.ShipayRetorno.order_id) != WalletEnum.WalletsStatusEnum.approved)
                {
                    // Cleared before the delete so a timer tick that runs during the awaits below
                    // does not take the approval path for this order.
                    _continua = false;

                    await new ShipayService().DeleteOrderShipay(_entrega.ShipayRetorno.order_id,false);

                    // A failure to record the cancelled status is ignored so the page still
                    // navigates back after the order was deleted.
                    try
                    {
                        await AtualizarStatusPixTransacao(_entrega, WalletEnum.WalletsStatusEnum.cancelled);

                    }
                    catch (Exception)
                    {
                    }

                    await Navigation.PopAsync();

                }
                else
                {
                    await Navigation.PopToRootAsync();
                }

                #endregion
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets the PIX share of the delivery amount from the MeioPagamento JSON, matching "PIX"
        /// case-insensitively. For example,
        /// [{Descricao:"pix",Valor:30},{Descricao:"Dinheiro",Valor:20}] gives 30. A null field, an
        /// empty list or no PIX entry gives the whole _entrega.Valor.
        /// </summary>
        public double RetornaValorPix()
        {
            try
            {
                if (_entrega.MeioPagamento != null)
                {
                    var meiopagamento = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MeioPagtoValores>>(_entrega.MeioPagamento);

                    if (meiopagamento?.Count > 0)
                    {
                        if (meiopagamento.Any(x => x.Descricao.ToUpper().Equals("PIX")))
                        {
                            // If several entries are described as PIX, only the first one's value
                            // is used.
                            return (double)meiopagamento.Where(x => x.Descricao.ToUpper().Equals("PIX")).FirstOrDefault().Valor;
                        }
                        else
                        {
                            return _entrega.Valor;
                        }
                    }
                    else
                    {
                        return _entrega.Valor;
                    }

                }
                else
                {
                    return _entrega.Valor;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        async void CarregarImagem()
        {
            try
            {
                // "C2" formats the amount as currency with two decimals in the current culture.
                lblValor.Text = RetornaValorPix().ToString("C2");

                string noLogo = "walletpix.png";

                noLogo = noLogo.Replace("shipay-pagador", "pix");

                imgCarteira.Source = noLogo;

                // qr_code holds the image as base64. It is decoded once here, and the factory
                // below opens a new stream over the same bytes each time the image source is read.
                byte[] Base64Stream = _entrega.ShipayRetorno.qr_code.ConverterBase64ParaArrayBytes();

                imgQRCode.Source = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
            }
            catch (Exception ex)
            {                
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
                // After the error modal, the page is left because it cannot show a payable QR
                // code.
                await Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Returning true blocks the hardware back button, so the page can only be left through
        /// cancel or the approval path, which both settle the order first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        async Task ConfirmarPedido()
        {
            // IsBusy is shared with btCancelar_Clicked, so a timer tick and a cancel never query
            // or change the same order at the same time. Once the order is approved or cancelled
            // (_continua false), the approved path is never run again.
            if (IsBusy || !_continua)
                return;

            try
            {
                IsBusy = true;

                #region

                var status = await new ShipayService().GetStatusOrder(_entrega.ShipayRetorno.order_id);

                if (status == WalletEnum.WalletsStatusEnum.approved)
                {
                    _continua = false;

                    try
                    {
                        await AtualizarStatusPixTransacao(_entrega, WalletEnum.WalletsStatusEnum.approved);

                    }
                    catch (Exception)
                    {
                    }

                    await Navigation.PushModalAsync(new PageErro("\nPagamento Confirmado com Sucesso!", "icosucess.png", "TUDO CERTO :)"));

                    // With no recorded split, this builds a single PIX entry for the full amount,
                    // rounded through the "N2" string. For example, 45.678 becomes 45.68. An
                    // amount of zero is dropped by the filter, which leaves "[]".
                    if (string.IsNullOrWhiteSpace(_entrega.MeioPagamento))
                    {
                        _entrega.FormaPagto = "PIX";

                        string meiopagto = Newtonsoft.Json.JsonConvert.SerializeObject(
                        new List<MeioPagtoValores>
                        {
                                                    new MeioPagtoValores { Descricao = _entrega.FormaPagto.ToUpper(), Valor = Convert.ToDecimal(_entrega.Valor.ToString("N2")) }
                        }.Where(x => x.Valor > 0));

                        _entrega.MeioPagamento = meiopagto;
                    }

                    await new EntregasViewModel().AlterarFormaDePagamentoNuvem(_entrega);
                    
                    await Navigation.PopToRootAsync();

                    // This is the same object as _entrega, so these changes also apply to the
                    // field. Valor is replaced by the PIX share before the receipt is printed.
                    // With the entry built above, that share equals the rounded full amount.
                    var entrega = _entrega;
                    entrega.FormaPagto = "PIX";
                    entrega.Valor = RetornaValorPix();
                    await new MeioPagamentoViewModel().ImprimirReciboGenerico(entrega);

                    await Navigation.PopToRootAsync();                   
                }

                #endregion
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finds the local PIX transaction by the page's order id and sets its status. It then
        /// posts the transaction and stores Sincronizado as whether the post returned a result. The
        /// local record is updated either way. If there is no local record, nothing happens.
        /// </summary>
        async Task AtualizarStatusPixTransacao(Entregas entrega, WalletEnum.WalletsStatusEnum status)
        {
            var trans = await App.Database.GetPixTransacaoPorIdOrdem(_entrega.ShipayRetorno.order_id);

            if (trans != null)
            {
                trans.Status = status.ToString();

                var resultado = await new PixTransacaoVM().PostPixTransacao(trans);

                if (resultado != null)
                {
                    trans.Sincronizado = true;
                    await App.Database.UpdatePixTransacaoParaSincronizado(trans);

                }
                else
                {
                    trans.Sincronizado = false;
                    await App.Database.UpdatePixTransacaoParaSincronizado(trans);

                }
            }

        }
    }
}
