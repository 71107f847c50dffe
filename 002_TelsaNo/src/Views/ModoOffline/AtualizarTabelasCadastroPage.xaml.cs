/*
 * Refreshes the device's offline cadastro tables from the server (products, payment methods,
 * clients and client prices) and records when the refresh finished. OnAppearing reads the stored
 * local config to show the last refresh time, or prompts for a first refresh when none is stored.
 * The button handler checks connectivity, takes the page's IsBusy state, and builds a cutoff date
 * text from the stored config unless a forced refresh is ticked. It then runs each table refresh
 * in a fixed order. Any exception stops the chain and opens an error page, and the finally block
 * clears the busy state only when this call began the refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelsaNo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views.ModoOffline
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AtualizarTabelasCadastroPage : ContentPage
    {
        public AtualizarTabelasCadastroPage()
        {
            InitializeComponent();
            // Points XAML bindings at the page's own properties.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            // Replaces the field with the stored config; a null result is treated as no refresh
            // having been done yet.
            configLocal = await App.Database.GetConfigLocal();            
            if (configLocal != null)
            {
                var ultAtualiza = configLocal.UltimaAtualizacaoCadastro;
                lblUltimaAtualizacao.Text = configLocal.UltimaAtualizacaoCadastro.ToString();
            }
            else
            {
                lblUltimaAtualizacao.Text = "---";
                lblObs.Text = "Antes de comerçar a vender você precisar fazer a Primeira Atualização de Tabelas.";
            }
        }

        /// <summary>
        /// Overwritten on each appearance; the click handler declares its own local of the same
        /// name, so the config it saves is one it loaded itself.
        /// </summary>
        TelsaNo.Models.ConfigLocalModel configLocal = new Models.ConfigLocalModel();

       
        async void bntAtualizarTabelas_Clicked(object sender, EventArgs e)
        {
            // Set only after the connectivity and IsBusy checks pass, so an offline error or a
            // second tap cannot make the finally block reset the state of a refresh that is still
            // running.
            bool iniciouAtualizacao = false;
            try
            {
                var utils = new Utils.Utils();
                var isConectado = utils.IsConected();
                if (!isConectado)
                    throw new ArgumentException("Para Atualizar as Tabelas você precisa está conectado a internet!" +
                        "\n\nVerifique sua conexão e tente novamente.");

                if (IsBusy)
                    return;
                IsBusy = true;
                iniciouAtualizacao = true;

                // Fallback cutoff used when nothing is stored or the refresh is forced, in the
                // same yyyyMMddTHHmmss shape as the stored date.
                string datatexto = "20000101T103020";

                var configLocal = await App.Database.GetConfigLocal();

                if (configLocal != null)
                    if (this.chkForcarAtualizacao.IsChecked == false)
                    {
                        var ultAtualiza = configLocal.UltimaAtualizacaoCadastro;
                        datatexto = configLocal.UltimaAtualizacaoCadastro.ToString("yyyyMMddTHHmmss");
                    }

                lblObs.Text = "Atualizando Tabela de Produtos";
                new ViewModel.ServicosViewModel().ShowDialog("Atualizando Tabela de Produtos. Aguarde ...");
                var produtoService = new NFCe.Service.ProdutoService();
                // Products are fetched for the whole company with no cutoff; a null or empty
                // result throws before the delete, so the existing local products stay untouched.
                var produtos = await produtoService.GetProdutos(Global.CodEmpresa.ToString());

                if (produtos != null)
                {
                    if (produtos?.Count() > 0)
                    {
                        // Local products are cleared only when a non-empty list arrived, then each
                        // product is saved one by one.
                        await App.Database.DeleteProduto(Global.CodEmpresa.ToString());
                        foreach (var produto in produtos)
                        {
                            await App.Database.SaveProduto(produto);
                        }
                    }
                    else
                    {
                        throw new ArgumentException($"A configuração de Produto da empresa {Global.CodEmpresa} e sua respecita Filial {Global.CodFilial} não está disponivel em nossos servidores!"
                        + "\n\nA Atualização não foi realizada!");
                    }
                }
                else
                {
                    throw new ArgumentException($"A configuração de Produto da empresa {Global.CodEmpresa} e sua respecita Filial {Global.CodFilial} não está disponivel em nossos servidores!"
                     + "\n\nA Atualização não foi realizada!");
                }

                new ViewModel.ServicosViewModel().ShowDialog("Atualizando Forma de Pagamento ...");
                lblObs.Text = "Atualizando Forma de Pagamento";
                var meioPagamentoViewModel = new ViewModel.MeioPagamentoViewModel();
                var formasPagamento = await meioPagamentoViewModel.GetMeioPagamento(Global.CodEmpresa, false);

                // A null result skips the payment-method save silently instead of aborting.
                if (formasPagamento != null)
                {
                    await App.Database.SaveMeioPagamentoLocal(formasPagamento);
                }

                
                #region Clientes
                lblObs.Text = "Atualizando Clientes.\nEsse procedimento pode demorar alguns minutos dependendo da quantidade de clientes que existir no cadastro da sua empresa.";
                new ViewModel.ServicosViewModel().ShowDialog("Atualizando Tabela de Clientes. Aguarde ...");
                List<Models.ClientesModel> clientes = new List<Models.ClientesModel>();

                // This counter is not used by the client download; it is reset below for paging
                // client prices.
                int saltoconsulta = 0;
                var url = $"{Global.UriMobileApi}Download/cliente/arquivo/json?empresa={Global.CodEmpresa}&data={datatexto}";
                var nomeArquivo = $"Clientes-{Global.CodEmpresa}.json";
                var pathArquivo = System.IO.Path.Combine(Global.PathArquivosApp, nomeArquivo);

                // Removing an older file first means that if the download writes nothing, the
                // existence check below fails and the client step is skipped instead of re-reading
                // old data.
                if (System.IO.File.Exists(pathArquivo))
                    System.IO.File.Delete(pathArquivo);

                new ViewModel.ServicosViewModel().ShowDialog("Baixando Arquivos. Aguarde...");
                await NFCe.Service.Util.DownLoadArquivos(url, Global.PathArquivosApp, nomeArquivo);
                new ViewModel.ServicosViewModel().ShowDialog("Analisando Arquivos. Aguarde...");

                if (System.IO.File.Exists(pathArquivo))
                {
                    string arquivo = System.IO.File.ReadAllText(pathArquivo);
                    if (!string.IsNullOrEmpty(arquivo))
                    {
                        try
                        {
                            clientes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ClientesModel>>(arquivo);
                        }
                        catch (Exception)
                        {
                            // Any parse failure surfaces on the error page with this fixed message
                            // rather than the parser's own text.
                            throw new ArgumentException("Erro ao deserializar a lista de Clientes.");
                        }

                        if (clientes != null)
                            if (clientes?.Count() > 0)
                            {
                                new ViewModel.ServicosViewModel().ShowDialog($"Salvando Clientes. Qtde:{clientes?.Count}. Aguarde...");
                                // The force flag is passed through, so the save can treat a full
                                // reload differently from an incremental one.
                                await App.Database.SaveClientesLocal(clientes, this.chkForcarAtualizacao.IsChecked);
                            }
                    }
                }
                // The downloaded file is removed after parsing so it never lingers between runs.
                if (System.IO.File.Exists(pathArquivo))
                    System.IO.File.Delete(pathArquivo);
                #endregion

                #region ClientesPreço
                lblObs.Text = "Atualizando Preços de Clientes.\nEsse procedimento pode demorar alguns minutos dependendo da quantidade de clientes que existir no cadastro da empresa.";

                saltoconsulta = 0;
                List<Models.ClientesPreco> clientesPreco;
                // Pages of 500 rows by offset. With 1200 changed rows, offsets 0, 500 and 1000
                // return 500, 500 and 200. Offset 1500 returns none and the loop breaks.
                do
                {
                    clientesPreco = await new ViewModel.ClientesVM()
                       .PesquisarClientePrecoPorDataAtualizacao(Global.CodEmpresa, datatexto, saltoconsulta, 500);
                    if (clientesPreco is null || clientesPreco?.Count() == 0)
                        break;

                    await App.Database.SaveClientesPrecosLocal(clientesPreco);
                    saltoconsulta += 500;

                    if (clientesPreco == null)
                        break;
                } while (clientesPreco?.Count() > 0);
                #endregion

                // On a first refresh no config exists, so one is created to hold the timestamp.
                if (configLocal == null)
                    configLocal = new Models.ConfigLocalModel();


                this.lblQtde.Text = "";
                chkForcarAtualizacao.IsChecked = false;
                // Set only after every step succeeded; a failed run keeps the old value, so the
                // next run reuses the previous cutoff.
                configLocal.UltimaAtualizacaoCadastro = DateTime.Now;
                lblUltimaAtualizacao.Text = configLocal.UltimaAtualizacaoCadastro.ToString();
                await App.Database.SaveConfigLocal(configLocal);
                lblObs.Text = "Tabelas atualizadas com Sucesso!";
                await DisplayAlert("Aviso", $"Tabelas atualizadas com sucesso!", "OK");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Tables saved before the failure stay saved; only the timestamp is left
                // unchanged.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));

            }
            finally
            {
                // Runs on success and failure of a started refresh alike, clearing the busy state
                // and the progress dialog.
                if (iniciouAtualizacao)
                {
                    // Restores the idle state and closes the progress dialog opened by the steps
                    // above.
                    lblObs.Text = "--";
                    IsBusy = false;
                    new ViewModel.ServicosViewModel().HideDialog();
                }
            }
        }
    }
}
