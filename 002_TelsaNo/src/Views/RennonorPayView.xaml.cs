using System;
using TelsaNo.ViewModel;
using TelsaNo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RennonorPayView : ContentPage
    {
        /// <summary>
        /// A single delivery instance is shared by all four handlers. Each handler overwrites
        /// FormaPagto and ShipayRetorno on it, so the last button pressed determines what it holds.
        /// </summary>
        private Entregas _entrega;

        /// <summary>
        /// The delivery passed in is kept by reference and changed in place by the payment
        /// handlers.
        /// </summary>
        public RennonorPayView(Entregas entrega)
        {
            InitializeComponent();
            _entrega = entrega;
        }

        private async void btPicPay_Clicked(object sender, EventArgs e)
        {
            // Proteção contra múltiplos cliques
            if (IsBusy)
                return;

            try
            {
                // The page's IsBusy flag blocks a second tap from creating a duplicate order while
                // the gateway call is in flight.
                IsBusy = true;

                // Preparar o pedido
                _entrega.FormaPagto = "picpay";
                ShipayService service = new ShipayService();
                NewOrderModel order = service.PrepararNovoPedido(_entrega);

                // The gateway reply is stored on the delivery before navigation because the QR
                // code page reads it from there.
                NewOrderReturn newOrderReturn = await new ShipayService().PostNewOrderShipay(order, _entrega.CodFilial == 0 ? Global.CodFilial : _entrega.CodFilial);
                
                // Inserir a Modal para Receber o QRCode do O pedido
                _entrega.ShipayRetorno = newOrderReturn;
                
                await Navigation.PushAsync(new WalletQRCodePage(_entrega));
            }
            catch (Exception ex)
            {
                // Any failure in preparing or posting the order is shown modally on the error page
                // with the exception message, and no navigation to the QR code happens.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void btAme_Clicked(object sender, EventArgs e)
        {
            // Proteção contra múltiplos cliques
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;


                // Preparar o pedido
                _entrega.FormaPagto = "ame";
                ShipayService service = new ShipayService();
                NewOrderModel order = service.PrepararNovoPedido(_entrega);

                NewOrderReturn newOrderReturn = await new ShipayService().PostNewOrderShipay(order, _entrega.CodFilial == 0 ? Global.CodFilial : _entrega.CodFilial);

                // Inserir a Modal para Receber o QRCode do O pedido
                _entrega.ShipayRetorno = newOrderReturn;

                await Navigation.PushAsync(new WalletQRCodePage(_entrega));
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
        
        private async void btMercadoPago_Clicked(object sender, EventArgs e)
        {
            // Proteção contra múltiplos cliques
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Preparar o pedido
                _entrega.FormaPagto = "mercadopago";
                ShipayService service = new ShipayService();
                NewOrderModel order = service.PrepararNovoPedido(_entrega);

                NewOrderReturn newOrderReturn = await new ShipayService().PostNewOrderShipay(order, _entrega.CodFilial == 0 ? Global.CodFilial : _entrega.CodFilial);

                // Inserir a Modal para Receber o QRCode do O pedido
                _entrega.ShipayRetorno = newOrderReturn;

                await Navigation.PushAsync(new WalletQRCodePage(_entrega));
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
        
        private async void btPix_Clicked(object sender, EventArgs e)
        {
            // Proteção contra múltiplos cliques
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Preparar o pedido
                // A wallet tried and cancelled before leaves its name in FormaPagto, which would pick that wallet.
                if (System.Enum.TryParse(_entrega.FormaPagto, out TelsaNo.Enum.WalletEnum.WalletsEnum _))
                    _entrega.FormaPagto = "pix";
                ShipayService service = new ShipayService();
                NewOrderModel order = service.PrepararNovoPedido(_entrega);

                // A CodFilial of 0 on the delivery means no branch is set, so the order is posted
                // under the app-wide Global.CodFilial instead.
                NewOrderReturn newOrderReturn = await new ShipayService().PostNewOrderShipay(order, _entrega.CodFilial == 0 ? Global.CodFilial : _entrega.CodFilial);
                
                // Inserir a Modal para Receber o QRCode do O pedido
                _entrega.ShipayRetorno = newOrderReturn;

                // Salvando as informações da transação PIX no banco de informações para ser lembrada no caso do aplicativo ser reiniciado.
                try
                {
                    // The delivery is converted only after ShipayRetorno is set, so the saved
                    // record includes the gateway reply.
                    PixTransacaoVM pixVM = new PixTransacaoVM();
                    PixTransacao pixTransacao = pixVM.ConverterEntregaEmPixTransacao(_entrega);
                    // Any failure while saving the local PIX record is swallowed by the
                    // surrounding catch, so the QR code screen still opens. The payment order has
                    // already been created at this point.
                    await App.Database.SavePixTransacaoLocal(pixTransacao);
                }
                catch(Exception)
                {

                }
                // WalletQRCodePage receives the same delivery object, so ShipayRetorno must be
                // assigned before this push.
                await Navigation.PushAsync(new WalletQRCodePage(_entrega));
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

    }
}
