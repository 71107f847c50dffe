/*
 * A Xamarin.Forms page that gates setup until a paired printer and server data are stored locally.
 * Bluetooth permissions are requested each time the page appears. One button opens the printer
 * screen. Another downloads company data, products and configuration into App.Database in that
 * order, then loads the configuration and fetches the IBPT table for the company's state.
 * Continuar only returns to the previous page once the database holds a printer with a pairing
 * name and a configuration with EmpPK, and every failure is shown as an alert.
 */
using System;
using System.Linq;
using TelsaNo.NFCe.Model;
using TelsaNo.NFCe.Service;
using TelsaNo.NFCe.View;
using TelsaNo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.NFCe.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvisoConfiguracao : ContentPage
    {
        public AvisoConfiguracao(bool impressoraOk = false, bool tabelasOk = false)
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // The permission request is awaited before base.OnAppearing runs, so the base
            // behaviour follows the prompt.
            await new Utils.Utils().RequestPermissionsBluetooth();
            base.OnAppearing();
        }

        private async System.Threading.Tasks.Task<bool> VerificarPermissaoBLE()
        {
            bool allow = false;
            try
            {
                // Below SDK 31 no runtime request is made and the method reports true. If the
                // request throws, the alert is shown and false is returned.
                if (Models.Global.VersaoSDKAndroid >= 31)
                {
                    allow = await DependencyService.Get<Interface.IPermissionSerivce>().RequestBlePermissions();
                }
                else
                    allow = true;
            }
            catch (Exception erro)
            {
                await DisplayAlert("Ooosp", erro.Message, "OK");
            }
            return allow;
        }

        private async void btImpressora_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ImpressoraView());
            }
            catch (Exception erro)
            {
                await DisplayAlert("Ooosp", erro.Message, "OK");
            }
        }

        private async void btTabelas_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Any path that does not set uf from the company throws first, so the IBPT
                // download always uses the company's own state.
                string uf = "MG";
                var ret = 0;
                var empresa = await new DadosEmpresaService().GetDadosEmpresa(Models.Global.CodEmpresa.ToString());
                if (empresa != null)
                {
                    // A company record missing CRT or Uf counts as unavailable and nothing is
                    // saved. A save result of 0 is treated as failure below.
                    if (!empresa.CRT.HasValue || string.IsNullOrEmpty(empresa.Uf))
                    {
                        throw new ArgumentException($"Dados da empresa {Models.Global.CodEmpresa} não está disponivel em nossos servidores! Faça a sincronização dos dados da empresa e dados dos produto pelo Centralizador e tente novamente.");
                    }
                    else
                    {
                        uf = empresa.Uf;
                        ret = await App.Database.SaveDadosEmpresa(empresa);
                    }
                }
                else
                {
                    throw new ArgumentException($"Dados da empresa {Models.Global.CodEmpresa} não está disponivel em nossos servidores!");
                }

                if (ret == 0)
                {
                    throw new ArgumentException("Ocorreu um erro ao Cadastrar dados da Empresa");
                }

                // Each stage resets ret and throws on 0, so a failure stops the later stages. Rows
                // saved by earlier stages stay in the database.
                ret = 0;
                var produtos = await new ProdutoService().GetProdutos(Models.Global.CodEmpresa.ToString());
                if (produtos != null && produtos.Count() > 0)
                {
                    // The delete runs before the saves. ret ends up holding only the result of the
                    // last SaveProduto, and that value is what the check below tests.
                    ret = await App.Database.DeleteProduto(Models.Global.CodEmpresa.ToString());
                    foreach (var item in produtos)
                    {
                        ret = await App.Database.SaveProduto(item);
                    }
                }
                else
                    throw new ArgumentException($"Configuração de Produto da empresa {Models.Global.CodEmpresa} não está disponivel em nossos servidores!");

                if (ret == 0)
                {
                    throw new ArgumentException("Erro ao Cadastrar Produtos!");
                }

                ret = 0;
                var config = await new ConfigService().GetConfigDMF(Models.Global.CodEmpresa.ToString());
                if (config != null)
                {
                    ret = await App.Database.SaveConfig(config);

                }
                else
                    throw new ArgumentException($"Configuração da empresa {Models.Global.CodEmpresa} não está disponivel em nossos servidores!");

                if (ret == 0)
                {
                    throw new ArgumentException("Erro ao Cadastrar Configurações!");
                }

                // LoadConfig runs only after SaveConfig has returned a non-zero result.
                new ConfigService().LoadConfig();

                await TelsaNo.NFCe.Service.Util.DownLoadTabelaIBPT(uf);

                await DisplayAlert("Info", "Arquivo de Configuração Registrado com Sucesso", "OK");
            }
            catch (Exception erro)
            {
                await DisplayAlert("Ooosp", erro.Message, "OK");
            }
        }

        private async void btContinuar_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                #region valida tabelas e impressora

                // .Result waits synchronously on each database read, and FirstOrDefault takes the
                // first row or null.
                var config = App.Database.GetConfig().Result.FirstOrDefault();
                var empresa = App.Database.GetDadosEmpresa().Result.FirstOrDefault();
                var impressora = App.Database.GetImpressora().Result.FirstOrDefault();

                // A missing printer and a missing EmpPK both give the same message.
                if (impressora == null || string.IsNullOrEmpty(impressora.NomePareamento))
                    throw new ArgumentException("Atualize as tabelas e tente novamente!");

                if (config == null || string.IsNullOrWhiteSpace(config.EmpPK))
                    throw new ArgumentException("Atualize as tabelas e tente novamente!");
                #endregion

                // The page is popped only when both checks pass.
                await Navigation.PopAsync();
            }
            catch (Exception erro)
            {
                await DisplayAlert("Ooosp", erro.Message, "OK");
            }
        }
    }
}
