/*
 * Lets the user pick, save and test the Bluetooth printer used for receipts. The constructor fills
 * the series, maker and model pickers, applies the stored fiscal series and lists the paired
 * devices. OnAppearing then restores the saved printer settings into those pickers. Saving checks
 * the choices and stores an ImpressoraConfig. It then reads the config back and, if a record
 * exists, prints a short test ticket through GerenciaImpressao and ImpressaoEscPos before closing
 * the page. The maker picker drives the model list, and each model change resets the timeout text,
 * so the order in which pickers are set matters.
 */
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelsaNo.Interface;
using TelsaNo.NFCe.Model;
using static TelsaNo.NFCe.Model.ConfigDMFModel;
using static TelsaNo.NFCe.Service.Util;
using TelsaNo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.NFCe.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpressoraView : ContentPage
    {
        public ImpressoraView()
        {
            InitializeComponent();

            // Series run from 20 to 88 and are bound as ints, so the picker shows their text
            // forms.
            pckSerie.ItemsSource = CarregarSeries();

            // Selecting index 0 here triggers the maker and model handlers. These fill the model
            // list and set the timeout to 20000 before any saved settings arrive.
            CarregarDados();

            ConsultarNumeracao();

            BuscarImpressora();

        }

        private async void ConsultarNumeracao()
        {
            try
            {
                // Only the first fiscal numbering record is used. Its series is applied only when
                // present, otherwise the picker keeps no selection.
                var serie = App.Database.GetNumeracaoFiscal().Result.FirstOrDefault();

                if (serie != null)
                {
                    if (serie.Serie != null)
                        pckSerie.SelectedItem = serie.Serie;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true without asking on SDK levels below 31. From 31 up it returns what the
        /// permission service grants. On an exception it shows the message and returns false.
        /// </summary>
        private async Task<bool> VerificarPermissaoBLE()
        {
            bool allow = false;

            try
            {
                if (Models.Global.VersaoSDKAndroid >= 31)
                {
                    allow = await DependencyService.Get<IPermissionSerivce>().RequestBlePermissions();
                }
                else
                {
                    allow = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooosp", ex.Message, "OK");
            }

            return allow;
        }

        protected override async void OnAppearing()
        {
            try
            {
                var ConfigImpressora = App.Database.GetImpressora().Result.FirstOrDefault();

                if (ConfigImpressora != null)
                {
                    pckImpressora.SelectedItem = ConfigImpressora.NomePareamento;
                    // Both sides are compared as text, because the picker entries are strings and
                    // the saved series is an int. For example, a saved 65 selects index 45, since
                    // the list starts at 20.
                    for (int x = 0; x < pckSerie.Items.Count(); x++)
                    {
                        if (pckSerie.Items[x].ToString() == ConfigImpressora.Serie.ToString())
                        {
                            pckSerie.SelectedIndex = x;
                        }
                    }

                    // The timeout is written after maker and model, because a change to either of
                    // those selections makes pckModelo_SelectedIndexChanged reset it to 20000.
                    pckFabricante.SelectedItem = ConfigImpressora.Fabricante;
                    pckModelo.SelectedItem = ConfigImpressora.Modelo;
                    etrTimeout.Text = ConfigImpressora.Timeout;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Impressora", ex.Message, "OK");
            }
        }


        private List<int> CarregarSeries()
        {
            List<int> num = new List<int>();

            // The upper bound is exclusive, which gives 69 entries from 20 through 88.
            for (int x = 20; x < 89; x++)
            {
                num.Add(x);
            }
            return num;
        }

        async void BtSalvar_Clicked(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    if (this.pckImpressora.SelectedIndex == -1)
                        throw new ArgumentException("Selecione uma Impressora e tente novamente !");
                    if (this.pckSerie.SelectedIndex == -1)
                    {
                        // A series is required only when NF-e or NFC-e is in use. Otherwise "00"
                        // is put in, which the later conversion turns into series 0.
                        if (Models.Global.UsaNFe || Models.Global.UsaNFCe)
                            throw new ArgumentException("Selecione uma Série e tente novamente !");
                        else
                            this.pckSerie.SelectedItem = "00";
                    }
                    if (this.pckFabricante.SelectedIndex == -1)
                        throw new ArgumentException("Selecione o Fabricante da Impressora e tente novamente !");
                    if (this.pckModelo.SelectedIndex == -1)
                        throw new ArgumentException("Selecione o Modelo Impressora e tente novamente !");
                    // A blank timeout is saved as 30000. Picking a model instead leaves 20000 in
                    // the field.
                    if (string.IsNullOrWhiteSpace(etrTimeout.Text))
                        etrTimeout.Text = "30000";


                    ExibirDialog.Show("Gravando configuração da impressora. Aguarde...");
                    ImpressoraConfig print = new ImpressoraConfig();
                    print.Fabricante = pckFabricante.SelectedItem.ToString();
                    print.Modelo = pckModelo.SelectedItem.ToString();
                    print.NomePareamento = this.pckImpressora.SelectedItem.ToString();
                    // The device is stored by paired name only, and the MAC field is left empty.
                    print.Mac = "";
                    print.Timeout = etrTimeout.Text;
                    print.Serie = Convert.ToInt32(pckSerie.SelectedItem.ToString());

                    // The global name is set before saving because ConectarAsync below looks the
                    // printer up by this name.
                    Models.Global.NomeImpressora = print.NomePareamento;


                    await App.Database.SaveImpressora(print);

                    // The config is read back so that the test print and the success message run
                    // only when the save left at least one record.
                    var ret = await App.Database.GetImpressora();

                    if (ret != null && ret.Count() > 0)
                    {
                        List<string> texto = new List<string>();
                        texto.Add("EMPRESA EXEMPLO - (00) 0000-0000");
                        texto.Add("IMPRESSORA: " + print.NomePareamento);
                        texto.Add("SERIE FISCAL: " + string.Format("{0}", print.Serie));
                        texto.Add("");
                        texto.Add("");


                        // Connect, print and close run in this order. An exception at any step
                        // skips the success message and the page pop, and the message is shown by
                        // the catch below.
                        await GerenciaImpressao.ConectarAsync(Models.Global.NomeImpressora, Models.Global.TipoImpressora);

                        await ImpressaoEscPos.ImprimirAsync(texto);
                        await GerenciaImpressao.FecharAsync();

                        await DisplayAlert("Cadastro Efetuado", "Impressora " + ret.FirstOrDefault().NomePareamento + " cadastrada com sucesso!", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                        await DisplayAlert("Ooops", "Não foi possível realizar o cadastro. Verifique as informações e tente novamente.", "OK");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Impressora", ex.Message, "OK");
                }
            }
            finally
            {
                // Hide runs on every exit, including validation failures thrown before Show was
                // reached.
                ExibirDialog.Hide();
            }
        }

        private void CarregarDados()
        {
            pckFabricante.Items.Add("Compex");
            pckFabricante.Items.Add("Leopardo");
            pckFabricante.Items.Add("Daruma");
            pckFabricante.Items.Add("Diversos");
            pckFabricante.SelectedIndex = 0;
            pckModelo.SelectedIndex = 0;
        }

        /// <summary>
        /// Each known maker gets its specific model plus "Diversas", while "Diversos" gets only
        /// "Diversas". A null or unknown maker leaves the model list empty before index 0 is set.
        /// </summary>
        private void pckFabricante_SelectedIndexChanged(object sender, EventArgs e)
        {
            pckModelo.Items.Clear();
            var fabricante = pckFabricante.SelectedItem as string;
            switch (fabricante)
            {
                case "Compex":
                    pckModelo.Items.Add("PT380");
                    pckModelo.Items.Add("Diversas");
                    break;
                case "Leopardo":
                    pckModelo.Items.Add("A7");
                    pckModelo.Items.Add("Diversas");
                    break;
                case "Daruma":
                    pckModelo.Items.Add("DRM380");
                    pckModelo.Items.Add("Diversas");
                    break;
                case "Diversos":
                    pckModelo.Items.Add("Diversas");
                    break;
                default:
                    break;
            }

            pckModelo.SelectedIndex = 0;
        }

        private void pckModelo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any model change overwrites the timeout, so a saved timeout must be applied after
            // the model is selected.
            etrTimeout.Text = "20000";
        }
        async void BuscarImpressora()
        {

            try
            {
                // Permissions are requested before listing, because the paired-device query needs
                // Bluetooth access.
                await new Utils.Utils().RequestPermissionsBluetooth();

                List<BluetoothDeviceInfo> lista = await GerenciaImpressao.ListarDispositivosPareadosAsync();

                if (lista?.Count > 0)
                {
                    // Unnamed devices are skipped because the picker stores only names. The saved
                    // NomePareamento is matched back by name once the list is filled.
                    foreach (BluetoothDeviceInfo dispositivo in lista.Where(x => !string.IsNullOrEmpty(x.DeviceName)).ToList())
                        pckImpressora.Items.Add(dispositivo.DeviceName);

                    // The saved printer is selected here again because this list fills only after
                    // the awaits. A selection made earlier by OnAppearing would find no matching
                    // entry.
                    var configSalva = (await App.Database.GetImpressora())?.FirstOrDefault();
                    if (configSalva != null)
                        pckImpressora.SelectedItem = configSalva.NomePareamento;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Impressora", ex.Message, "OK");
            }
        }

        private void pclSerie_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// The series choice is read only when saving, in BtSalvar_Clicked, so changing it has no
        /// effect until then.
        /// </summary>
        private async void pckSerie_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
