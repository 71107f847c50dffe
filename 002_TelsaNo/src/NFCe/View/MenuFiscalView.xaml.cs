/*
 * Lets the user choose which documents to produce for one delivery order: a fiscal receipt, an
 * electronic invoice, a bank slip or a promissory note. OnAppearing enables and greys the
 * checkboxes from Global flags and the order's payment method, and the two fiscal boxes clear each
 * other when checked. Confirming checks connectivity, confirms the order still exists remotely
 * when a fiscal box is checked, then handles the checked options in a fixed order: receipt,
 * invoice, slip, note. It then may open the evaluation page and removes itself; exceptions go to
 * an error modal, and the busy flag and dialog are reset in finally.
 */
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using DalteLix.Fiscal.Util;
using System;
using System.Linq;
using TelsaNo.Boleto.Service;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.NFCe.Service;
using static TelsaNo.NFCe.Service.Util;
using TelsaNo.NFe.Service;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using TelsaNo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TelsaNo.NFCe.Model.ConfigDMFModel;

namespace TelsaNo.NFCe.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MenuFiscalView : ContentPage
    {
        int ret=0;
        /// <summary>
        /// Order this page works on; the invoice path may overwrite its CPFCNPJ with the value the
        /// user types.
        /// </summary>
        Entregas _entrega;
        /// <summary>
        /// When true, a successful confirm pushes the evaluation page before this page removes
        /// itself.
        /// </summary>
        bool _abreTelaAvaliacao;

        /// <summary>
        /// Blocks a second confirm while the async handler is still awaiting; always cleared in
        /// finally.
        /// </summary>
        private bool _isBusy;

        public MenuFiscalView(Entregas entrega, bool AbreTelaAvaliacao = true)
        {
            InitializeComponent();

            _entrega = entrega;
            _abreTelaAvaliacao = AbreTelaAvaliacao;
        }

        /// <summary>
        /// Runs on every appearance, so the boleto box is re-checked and the promissory box
        /// unchecked each time the page is shown again.
        /// </summary>
        protected override void OnAppearing()
        {
            chkCupomFiscal.IsEnabled = Global.UsaNFCe && Global.UsuarioHabilitadoFiscal;
            if (!chkCupomFiscal.IsEnabled)
            {
                chkCupomFiscal.Color = Color.Gray;
                lblCupomFiscal.TextDecorations = TextDecorations.Strikethrough;
            }

            chkNotaFiscal.IsEnabled = Global.UsaNFe && Global.UsuarioHabilitadoFiscal;
            if (!chkNotaFiscal.IsEnabled)
            {
                chkNotaFiscal.Color = Color.Gray;
                lblNotaFiscal.TextDecorations = TextDecorations.Strikethrough;
            }

            // Substring match is case-sensitive: a FormaPagto of "BOLETO 30 DIAS" enables the box,
            // "boleto" does not.
            chkBoleto.IsEnabled = Global.UsaBoleto && _entrega.FormaPagto.Contains("BOLETO");
            chkBoleto.IsChecked = chkBoleto.IsEnabled;
            if (!chkBoleto.IsEnabled)
            {
                chkBoleto.Color = Color.Gray;
                lblBoleto.TextDecorations = TextDecorations.Strikethrough;
            }

            // The promissory option is reset to unchecked and drawn grey on every appearance,
            // though its IsEnabled is left as it is.
            chkNotaPromissoria.IsChecked = false;
            chkNotaPromissoria.Color = Color.Gray;
            lblNotaPromissoria.TextDecorations = TextDecorations.Strikethrough;
        }

        private async void btConfirmar_Clicked(object sender, EventArgs e)
        {
            // Returning here ignores extra taps instead of queuing a second emission or print.
            if (_isBusy)
            {
                return;
            }

            try
            {
                _isBusy = true;

                //verificar conexcao com net
                if (!Service.Util.Conectivity.Isconected())
                {
                    // Every ArgumentException thrown in this handler is caught below and its
                    // message shown on the error page.
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");
                }

                //pesquisar se o pedido realmente existe atualmente
                if (chkCupomFiscal.IsChecked || chkNotaFiscal.IsChecked)
                {
                    // Only the fiscal options need this remote check; if the order is gone, the
                    // page pops to root and none of the other checked options run.
                    var pedidoAindaExisteNaNuvem = await new EntregasViewModel().VerificaSeOPedidoAindaExisteNaNuvem(_entrega.Id);
                    if (!pedidoAindaExisteNaNuvem)
                    {
                        await Navigation.PushModalAsync(new PageErro("Esse Pedido foi Excluído/Atualizado pela Central de Atendimento.\nAtualize sua lista de Pedidos e tente novamente!", "icoerro.png", "Ooops"));
                        await Navigation.PopToRootAsync();

                        return;
                    }
                }

                // Looked up once and shared by both fiscal branches: null means emit a new
                // document, otherwise reprint the stored one. .Result blocks until the database
                // task ends, and ?. yields null if no task is returned.
                var cupomEmitido = App.Database.GetCupomPedido(_entrega.Nota.ToString())?.Result;

                if (chkCupomFiscal.IsChecked)
                {
                    //verifica se impressora está configurada
                    var impressoraConfigurada = await new EmissaoCupomService().VerificaSeJaTemConfiguracao();
                    // Returning here leaves the page open; finally still clears the busy flag and
                    // hides the dialog.
                    if (!impressoraConfigurada)
                    {
                        await Navigation.PushAsync(new AvisoConfiguracao(false, false));
                        return;
                    }

                    // When a record exists, Modelo 65 (NFC-e) is reprinted through the NFC-e
                    // service and any other model through the NF-e service, so this box can
                    // reprint an invoice.
                    if (cupomEmitido == null)
                    {
                        // With no local record but this flag set, a new emission is refused; both
                        // fiscal boxes are unchecked so a retry does not hit the same path.
                        if (_entrega.FiscalEmitidoGerencial)
                        {
                            new ServicosViewModel().ExibirToast("Já consta um Cupom Fiscal/Nota Fiscal emitido para esse Pedido. Impossível emitir novamente!");
                            chkCupomFiscal.IsChecked = false;
                            chkNotaFiscal.IsChecked = false;
                            return;
                        }
                        //Gerar o cupom NFC-e
                        ExibirDialog.Show("Emitindo Cupom Fiscal. Aguarde...");
                        // The dialog opened above is closed in finally, whether emission succeeds
                        // or throws.
                        await NFCeService.EmitirNFe(_entrega, true, false, false);
                    }
                    else if (cupomEmitido.Modelo == 65)
                    {
                        //imprimir segunda via                        
                        await NFCeService.ImprimirSegundaVia(cupomEmitido.Numero, cupomEmitido.Serie);
                    }
                    else
                    {
                        //imprimir segunda via                        
                        await NFeService.ImprimirSegundaVia(cupomEmitido.Numero, cupomEmitido.Serie);
                    }
                }

                // Mirrors the receipt branch, but a new invoice also needs a valid CPF/CNPJ for
                // the customer.
                if (chkNotaFiscal.IsChecked)
                {
                    //verifica se impressora está configurada
                    var impressoraConfigurada = await new EmissaoCupomService().VerificaSeJaTemConfiguracao();
                    if (!impressoraConfigurada)
                    {
                        await Navigation.PushAsync(new AvisoConfiguracao(false, false));
                        return;
                    }
                    if (cupomEmitido == null)
                    {
                        if (_entrega.FiscalEmitidoGerencial)
                        {
                            new ServicosViewModel().ExibirToast("Já consta um Cupom Fiscal/Nota Fiscal emitido para esse Pedido. Impossível emitir novamente!");
                            chkCupomFiscal.IsChecked = false;
                            chkNotaFiscal.IsChecked = false;
                            return;
                        }
                        // The prompt accepts at most 14 numeric characters, the length of a CNPJ;
                        // a cancelled or empty answer throws and aborts the remaining options.
                        if (!Utils.Validadores.ValidarCPFCNPJ(_entrega.CPFCNPJ))
                        {
                            var inputCPFCNPJ = await DisplayPromptAsync("CPF/CNPJ Inválido", "Informe o CPF/CNPJ do cliente para emissão da Nota Fiscal Eletrônica.", "OK", "", "12345678000199", 14, Keyboard.Numeric);

                            if (!string.IsNullOrEmpty(inputCPFCNPJ))
                            {
                                if (!Utils.Validadores.ValidarCPFCNPJ(inputCPFCNPJ))
                                {
                                    throw new ArgumentException("CPF/CNPJ Inválido. Confira essa informação com o cliente e tente novamente!");
                                }
                                else
                                {
                                    // The corrected document number is kept on the shared order
                                    // object, so later steps such as the promissory note use it
                                    // too.
                                    _entrega.CPFCNPJ = inputCPFCNPJ;
                                }
                            }
                            else
                            {
                                throw new ArgumentException("CPF/CNPJ Inválido. Confira essa informação com o cliente e tente novamente!");
                            }

                        }

                        var revendedorGas = _entrega.RevendedorDeGas;

                        // The second argument is the inverse of the gas-reseller flag, so for a
                        // gas reseller it is false.
                        await NFeService.EmitirNFe(_entrega, !revendedorGas, false, false);
                    }
                    else if (cupomEmitido.Modelo == 65)
                    {
                        //imprimir segunda via                        
                        await NFCeService.ImprimirSegundaVia(cupomEmitido.Numero, cupomEmitido.Serie);
                    }
                    else
                    {
                        //imprimir segunda via                        
                        await NFeService.ImprimirSegundaVia(cupomEmitido.Numero, cupomEmitido.Serie);
                    }
                }

                // Runs after the fiscal branches, so an early return there skips the slip as well.
                if (chkBoleto.IsChecked)
                {
                    //verifica se impressora está configurada
                    var impressoraConfigurada = await new EmissaoCupomService().VerificaSeJaTemConfiguracao();
                    if (!impressoraConfigurada)
                    {
                        await Navigation.PushAsync(new AvisoConfiguracao(false, false));
                        return;
                    }

                    // Checked again because OnAppearing only sets the box; it can still be checked
                    // when the payment method lacks BOLETO, and then nothing prints.
                    if (_entrega.FormaPagto.Contains("BOLETO"))
                    {
                        //verificar boleto gerado
                        var boletoEmitido = await new BoletoService().GetBoleto(_entrega.Empresa, _entrega.Nota);
                        // No stored slip stops the handler: the box is unchecked, the toast
                        // explains, and the promissory note and navigation steps are skipped.
                        if (boletoEmitido == null)
                        {
                            new ServicosViewModel().ExibirToast("Nenhum Boleto encontrado para Impressão.");
                            chkBoleto.IsChecked = false;
                            return;
                        }

                        // The slip is assembled from the order and the stored record before being
                        // sent to the printer.
                        var boleto = await new BoletoService().MontarBoletoParaImpressao(_entrega, boletoEmitido);

                        await new BoletoService().ImprimirBoleto(boleto, true);
                    }
                }

                if (chkNotaPromissoria.IsChecked)
                {
                    //verifica se impressora está configurada
                    var impressoraConfigurada = await new EmissaoCupomService().VerificaSeJaTemConfiguracao();
                    // Unlike the other branches, an unconfigured printer here skips the note
                    // silently and the handler goes on to navigation.
                    if (impressoraConfigurada)
                    {
                        //VERIFICA NOTA PROMISSORIA
                        var ImpressoraConfig = App.Database.GetImpressora().Result;
                        //Obtém a impressora Bluetooth
                        var impressora = ImpressoraConfig.FirstOrDefault();
                        if (impressora == null)
                        {
                            throw new ArgumentException("Nenhum Impressora foi Bluetooth foi encontrada.\n\nConfigure uma impressora, atualize as tabelas e tente novamente!");
                        }
                        //obter dados da empresa
                        DadosEmpresaModel dadosEmpresa = App.Database.GetDadosEmpresa().Result.FirstOrDefault();
                        if (dadosEmpresa == null)
                        {
                            throw new ArgumentException("Dados da empresa emissora não foram encontrados.\n\nConfigure uma impressora, atualize as tabelas e tente novamente!");
                        }
                        // These globals stay set after this handler and are what ConectarAsync
                        // receives.
                        Global.NomeImpressora = impressora.NomePareamento;
                        Global.TipoImpressora = EnumeradoresU.Impressora.Bluetooth;
                        // Connect, print the note, feed two breaks, then close; if printing
                        // throws, the close call is not reached.
                        await GerenciaImpressao.ConectarAsync(Global.NomeImpressora, Global.TipoImpressora);

                        // The note is dated with the device's current time, and the order value is
                        // converted to decimal for printing.
                        await ImpressaoEscPos.ImprimirNotaPromissoriaAsync((_entrega.Nota.ToString()), (decimal)_entrega.Valor, DateTime.Now, dadosEmpresa.Nome,
                                                     dadosEmpresa.CNPJ, _entrega.Cliente, _entrega.CPFCNPJ, dadosEmpresa.Cidade, dadosEmpresa.Uf);
                        await ImpressaoEscPos.ImprimirQuebraAsync(2);
                        await GerenciaImpressao.FecharAsync();
                    }
                }


                // Pushed before RemovePage, so going back from the evaluation page skips this
                // menu.
                if (_abreTelaAvaliacao)
                {
                    //Abrir tela de Avaliação do pedido
                    await Navigation.PushAsync(new Avaliacao(_entrega));
                }

                //remover essa página
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                // Shown modally so the user stays on this page and can retry; the checkbox state
                // is kept.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
                ExibirDialog.Hide();
            }
        }

        /// <summary>
        /// Checking one fiscal box clears the other; the cleared box fires its handler with false,
        /// which does nothing, so the two do not loop.
        /// </summary>
        private void chkCupomFiscal_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                chkNotaFiscal.IsChecked = false;
            }
        }

        private void chkBoleto_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        private void chkNotaFiscal_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                chkCupomFiscal.IsChecked = false;
            }
        }

        private void chkNotaPromissoria_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }
    }
}
