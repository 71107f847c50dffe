/*
 * Shows today's completed deliveries for the courier and, when one is tapped, offers fiscal
 * actions on it. OnAppearing loads the day's summary into the list and the count label. A tap
 * looks up the coupon or invoice stored locally for the delivery's order number. An authorised
 * document gets an action sheet for reprint, cancel, e-mail or bank-slip printing, and each choice
 * ends the handler. Otherwise the tap opens MenuFiscalView when a fiscal module is enabled and
 * configured, unless the order's document was cancelled. The toolbar handler synchronises fiscal
 * documents, and errors are shown through PageErro or DisplayAlert instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelsaNo.Boleto.Model;
using TelsaNo.Boleto.Service;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.NFCe.Service;
using TelsaNo.NFCe.View;
using TelsaNo.NFe.Service;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntregaRealizadaView : ContentPage
    {
        /// <summary>
        /// Last loaded summary, replaced on each appearance, so the list and the count label always
        /// come from the same query.
        /// </summary>
        private List<Entregas> _entregas = new List<Entregas>();
        /// <summary>
        /// Document found for the most recently tapped delivery. It is overwritten on every tap and
        /// read by all the action-sheet branches.
        /// </summary>
        private CupomModel _cupomEmitido;

        public EntregaRealizadaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so returning from the fiscal menu reloads the list. Start and
        /// end are both today's date, so only today's deliveries are requested.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                List<Entregas> _resumoEntregador = await new EntregasViewModel().GetResumoEntregador(DateTime.Now.Date, DateTime.Now.Date);

                this._entregas = _resumoEntregador;
                // Newest completion first. The count label reads the unsorted list, which has the
                // same size.
                lvEntregas.ItemsSource = _entregas.OrderByDescending(x => x.DataConclusao);
                xQtde.Text = $"Entregas Realizadas: {_entregas.Count}";
                // Runs only after a successful load; a failure jumps to the catch and shows the
                // error page instead.
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        /// <summary>
        /// Handles a tap on a delivery row; the row's Entregas item arrives as the gesture's
        /// command parameter.
        /// </summary>
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                List<string> listaOpcoes = new List<string>();

                var entrega = ((Xamarin.Forms.TappedEventArgs)e).Parameter as Entregas;

                // The authorised coupon, else a cancelled one for the guard below; with neither,
                // every reprint, cancel and e-mail option is skipped for the fiscal menu checks.
                _cupomEmitido = App.Database.GetCupomPedido(entrega.Nota.ToString())?.Result
                    ?? App.Database.GetCupom(false).Result.Concat(App.Database.GetCupom(true).Result).FirstOrDefault(x => x.Pedido == entrega.Nota.ToString() && x.Cancelado);

                bool _boleto = false;
                // The slip option needs the company setting and a payment description containing
                // upper-case BOLETO. Contains is case-sensitive, so "Boleto" would not match.
                if (Global.UsaBoleto && (entrega.FormaPagto.Contains("BOLETO")) )
                {
                    _boleto = true;
                }


                if (_cupomEmitido != null && !_cupomEmitido.Cancelado)
                {
                    // Model 65 gets the coupon wording and NFCeService calls; any other model gets
                    // the invoice wording and NFeService calls. The option labels double as keys
                    // for the comparisons below, so changing a label means changing its matching
                    // branch too.
                    if (_cupomEmitido.Modelo == 65)
                    {
                        listaOpcoes.Add("1 - Segunda Via Cupom Fiscal");
                        listaOpcoes.Add("2 - Cancelar Cupom Fiscal");
                        listaOpcoes.Add("3 - Enviar E-mail");
                        if (_boleto)
                        {
                            listaOpcoes.Add("4 - Imprimir Boleto");
                        }
                    }
                    else
                    {
                        listaOpcoes.Add("1 - Segunda Via Nota Fiscal");
                        listaOpcoes.Add("2 - Cancelar Nota Fiscal");
                        listaOpcoes.Add("3 - Enviar E-mail");
                        if (_boleto)
                        {
                            listaOpcoes.Add("4 - Imprimir Boleto");
                        }
                    }

                    // This call returns "Voltar" when that button is pressed and null or empty when
                    // the sheet is dismissed; both end the handler without opening the fiscal menu.
                    string actionSheet = await DisplayActionSheet("O que deseja?", "Voltar", null, listaOpcoes.ToArray());
                    if (string.IsNullOrEmpty(actionSheet) || actionSheet == "Voltar")
                    {
                        return;
                    }
                    else if (actionSheet == "1 - Segunda Via Cupom Fiscal")
                    {
                        await NFCeService.ImprimirSegundaVia(_cupomEmitido.Numero, _cupomEmitido.Serie);
                        return;
                    }
                    else if (actionSheet == "2 - Cancelar Cupom Fiscal")
                    {
                        if (!await DisplayAlert("Atenção !!!", "Realmente deseja Cancelar o Cupom Fiscal?\n\nApós confirmação essa operação não poderá ser desfeita!", "CONFIRMAR", "Voltar")) return;

                        // Next(5) yields 0 to 4 and Next(4) yields 0 to 3, so the answer lies
                        // between 0 and 7. For 3 + 2 the user must type 5, and surrounding spaces
                        // are trimmed. A cancelled prompt returns null and counts as a wrong
                        // answer.
                        var random = new Random();
                        var numero01 = random.Next(5);
                        var numero02 = random.Next(4);
                        var resultado = numero01 + numero02;

                        var resposta = await DisplayPromptAsync("Para Confirmar Responda:", $"Quanto é {numero01} + {numero02} ?");
                        if (resposta != null && resposta.ToString().TrimEnd().TrimStart().Equals(resultado.ToString()))
                        {
                            await NFCeService.CancelarNFe(_cupomEmitido.Numero, _cupomEmitido.Serie);
                        }
                        else
                            await DisplayAlert("Aviso", "Cancelamento Não realizado!", "Ok");
                        return;
                    }
                    else if (actionSheet == "1 - Segunda Via Nota Fiscal")
                    {
                        await NFeService.ImprimirSegundaVia(_cupomEmitido.Numero, _cupomEmitido.Serie);
                        return;
                    }
                    else if (actionSheet == "2 - Cancelar Nota Fiscal")
                    {
                        if (!await DisplayAlert("Atenção !!!", "Realmente deseja Cancelar a Nota Fiscal?\n\nApós confirmação essa operação não poderá ser desfeita!", "CONFIRMAR", "Voltar")) return;

                        // Same arithmetic check as the coupon cancellation, here guarding the
                        // invoice cancellation.
                        var random = new Random();
                        var numero01 = random.Next(5);
                        var numero02 = random.Next(4);
                        var resultado = numero01 + numero02;

                        var resposta = await DisplayPromptAsync("Para Confirmar Responda:", $"Quanto é {numero01} + {numero02} ?");
                        if (resposta != null && resposta.ToString().TrimEnd().TrimStart().Equals(resultado.ToString()))
                        {
                            await NFeService.CancelarNFe(_cupomEmitido.Numero, _cupomEmitido.Serie);
                        }
                        else
                            await DisplayAlert("Aviso", "Cancelamento Não realizado!", "Ok");
                        return;
                    }
                    else if (actionSheet.Contains("Enviar E-mail"))
                    {
                        var emailCliente = "";

                        // A stored address that fails validation triggers a prompt. An entry that
                        // still fails throws, and the catch shows the message as an alert.
                        if (!Validadores.ValidarEmail(entrega.Email))
                        {
                            emailCliente = await DisplayPromptAsync("E-mail Inválido:", "Informe um e-mail válido.", "OK", "", "cliente@email.example");
                            if (!Validadores.ValidarEmail(emailCliente))
                                throw new ArgumentException("Verifique o E-mail do cliente e tente novamente.");
                        }
                        else
                        {
                            emailCliente = entrega.Email;
                        }

                        // Model 55 sends the PDF and XML links; every other model sends the QR
                        // code link instead.
                        if (_cupomEmitido.Modelo == 55)
                            await new EmailUtil().SendEmailNFe($"Nota Fiscal Nº {_cupomEmitido.Numero}", emailCliente, _cupomEmitido.UrlPDF, _cupomEmitido.UrlXML);
                        else
                            await new EmailUtil().SendEmailNFCe($"Cupom Fiscal Nº {_cupomEmitido.Numero}", emailCliente, _cupomEmitido.QrCodeUrl);
                        return;
                    }
                    else if (actionSheet.Contains("Imprimir Boleto"))
                    {
                        var _detalhaBoleto = new BoletoService();

                        // The slip is fetched by company and order number. A null result ends with
                        // a toast and nothing printed.
                        var vBol = await _detalhaBoleto.GetBoleto(entrega.Empresa, entrega.Nota);

                        if (vBol == null)
                        {
                            new ServicosViewModel().ExibirToast("Nenhum Boleto encontrado para Impressão.");
                            return;
                        }

                        // The printable slip is assembled from both the delivery and the fetched
                        // slip data.
                        var g = await _detalhaBoleto.MontarBoletoParaImpressao(entrega, vBol);

                        await _detalhaBoleto.ImprimirBoleto(g, true);
                        return;
                    }
                }


                // Reached only when no authorised document exists, since every action-sheet path
                // above returns. A cancelled document blocks re-issue, and the ArgumentException
                // carries the user message to the catch.
                if (_cupomEmitido != null && _cupomEmitido.Cancelado)
                    throw new ArgumentException("Esse Pedido já teve o sua NFC-e/NF-e Cancelada. Impossível emitir NFC-e/NF-e novamente!");

                // Any one of the three modules unlocks the fiscal menu.
                if (Global.UsaBoleto || Global.UsaNFCe || Global.UsaNFe)
                {
                    // The configuration check is skipped once InformacoesFiscaisChecadas is set.
                    // Otherwise a missing configuration stops navigation with an alert.
                    if (!Global.InformacoesFiscaisChecadas)
                    {
                        if (!await new EmissaoCupomService().VerificaSeJaTemConfiguracao())
                        {
                            throw new ArgumentException("Configuração Fiscal não Realizada.\nImpossível prosseguir com Menu Fiscal.");
                        }
                    }

                    await Navigation.PushAsync(new MenuFiscalView(entrega, false));
                }
                else
                {
                    await Navigation.PushModalAsync(new PageErro("A sua Empresa ainda não Contratou nosso Módulo Fiscal Mobile:\n\nEmissão de Cupom Fiscal\nEmissão de Nota Fiscal\nEmissão de Boleto Bancário\n\nEntre em contato com nosso setor comercial.", "icoerro.png", "Ooops"));
                }
            }
            catch (Exception ex)
            {
                // Every failure in the handler ends here as an alert, including the
                // ArgumentExceptions thrown above as user messages.
                await DisplayAlert("Ooops", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Synchronisation needs NFC-e or NF-e. Bank slips alone do not enable it and lead to the
        /// same module-not-contracted page as the tap handler.
        /// </summary>
        async void tiSincronizar_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (Global.UsaNFCe || Global.UsaNFe)
                {
                    await new EmissaoCupomService().SincronizarCupomFical();
                }
                else
                {
                    await Navigation.PushModalAsync(new PageErro("A sua Empresa ainda não Contratou nosso Módulo Fiscal Mobile:\n\nEmissão de Cupom Fiscal\nEmissão de Nota Fiscal\nEmissão de Boleto Bancário\n\nEntre em contato com nosso setor comercial.", "icoerro.png", "Ooops"));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", ex.Message, "OK");
            }
        }

    }
}
