/*
 * Builds a tabbed summary of deliveries for a date range by merging purchases stored on the device
 * with a server summary that is fetched only when a connection is available. On appearing,
 * PesquisarEntregas gathers the list, local records first through CarregarVendasOffline and then
 * remote ones. CarregarEntregas then fills the count, the period label, the delivery list,
 * per-product quantity totals and per-payment-method cash totals. The range in d1 and d2 is set
 * once in the constructor and shared by the search and the label.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using System.Net.Http;
using TelsaNo.Utils;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoEntregador : TabbedPage
    {
        /// <summary>
        /// Rebuilt on every CarregarEntregas call, with one entry per payment line rather than per
        /// method, so it is not yet grouped or summed.
        /// </summary>
        public ObservableCollection<MeioPagtoValores> lstFormaPagto;
        /// <summary>
        /// The inclusive period being summarised; the time parts are dropped with Date before
        /// querying and before formatting the label.
        /// </summary>
        DateTime d1, d2;
        public ResumoEntregador(DateTime d1,DateTime d2)
        {
            InitializeComponent();
            this.d1 = d1;
            this.d2 = d2;
        }
        /// <summary>
        /// Runs each time the page becomes visible, so the search and all lists are reloaded on
        /// every return to this page.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                CarregarEntregas(await this.PesquisarEntregas(this.d1, this.d2));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro($"{ ex.Message }", "icoerro.png", "Ooops"));
            }
        }
        /// <summary>
        /// Maps each locally stored purchase to an Entregas row. DataConclusao is set to the
        /// purchase date, so these rows sort among remote ones by purchase time. If mapping fails
        /// partway, the error page is shown and the rows built so far are still returned.
        /// </summary>
        public async Task<List<Entregas>> CarregarVendasOffline(DateTime inicio, DateTime fim)
        {
            List<Entregas> entregasTemp = new List<Entregas>();
            try
            {
                var compras = await new CompraVM().RetornaComprasLocal(inicio, fim);
                foreach (var item in compras)
                {
                    Entregas entrega = new Entregas();
                    entrega.Cliente = item.Usuario.Nome;
                    entrega.Produtos = item.RetornaProdutoEmLinha;
                    // Produces "street, number, district", for example "Rua A, 10, Centro".
                    entrega.Endereco = $"{item.Endereco.Endereco}, {item.Endereco.Numero}, {item.Endereco.Bairro}";
                    entrega.Valor = item.TotalGeral;
                    entrega.FormaPagto = item.FormaPagto;
                    entrega.Data = item.Data;
                    entrega.DataConclusao = item.Data;
                    entregasTemp.Add(entrega);
                }

                return entregasTemp;

            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro($"{ ex.Message }", "icoerro.png", "Ooops"));
            }

            return entregasTemp;
        }
        /// <summary>
        /// Returns local plus remote deliveries, never null. The wait dialog is hidden in finally,
        /// so it closes even after an error.
        /// </summary>
        public async Task<List<Entregas>> PesquisarEntregas(DateTime inicio, DateTime fim)
        {
            List<Entregas> Result = new List<Entregas>();
            try
            {
                new ServicosViewModel().ShowDialog("Aguarde");
                var compras = await CarregarVendasOffline(inicio.Date, fim.Date);
                if (compras != null && compras.Count() > 0)
                {
                    Result.AddRange(compras);
                }
                // The nested try discards any remote failure, so local rows already in Result are
                // kept and no error page is shown for the server call.
                try
                {
                    // When offline, the server is not called and only local purchases appear.
                    if (new Utils.Utils().IsConected())
                    {
                        var lst = await new EntregasViewModel().GetResumoEntregador(inicio.Date, fim.Date);
                        if (lst != null && lst.Count() > 0)
                        {
                            Result.AddRange(lst);
                        }
                    }
                    
                }
                catch (Exception)
                {
                }
            }
            catch (HttpRequestException)
            {
                await Navigation.PushModalAsync(new PageErro($"Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro($"{ ex.Message }", "icoerro.png", "Ooops"));
            }
            finally
            {
                new ServicosViewModel().HideDialog();
            }
            return Result;
        }
        
        /// <summary>
        /// Must be called after PesquisarEntregas, because it reads d1 and d2 for the label and
        /// binds every list from the rows it receives.
        /// </summary>
        public async void CarregarEntregas(List<Entregas> Result )
        {
            try
            {
                xQtde.Text = "Entregas Realizadas: " + Result.Count.ToString();
                xData.Text = "Período: " + d1.Date.ToString("dd/MM/yyyy") + " a " + d2.Date.ToString("dd/MM/yyyy");
                var resumoQtde = await new ResumoEntregasViewModel().GetResumoQtde(Result);
                // Sums quantities per product name, sorted by name. For example, rows Pizza 2 and
                // Pizza 1 become a single Pizza 3.
                var ResumoProduto = from p in resumoQtde
                                    group p by new { p.Produto }
                                    into f
                                    let qty = f.Sum(x => x.Qtde)
                                    let region = f.Key.Produto
                                    orderby region
                                    select new { Produto = region, Qtde = qty };

                // Deliveries are listed by completion time, oldest first.
                lvEntregas.ItemsSource = Result.OrderBy(x => x.DataConclusao);
                
                lvResumoProduto.ItemsSource = ResumoProduto;
                lstFormaPagto = new ObservableCollection<MeioPagtoValores>();
                foreach (var item in Result)
                {
                    // Without a split, the whole order value is booked under FormaPagto. Otherwise
                    // MeioPagamento is read as a JSON array of method and value pairs, each added
                    // separately, so an order paid by two methods counts toward both.
                    if (item.MeioPagamento == null || item.MeioPagamento == "")
                    {
                        // The value is formatted with N2 and parsed back under the current
                        // culture, which rounds it to two decimals.
                        lstFormaPagto.Add(new MeioPagtoValores
                        {
                            Descricao = item.FormaPagto,
                            Valor = Convert.ToDecimal($"{ item.Valor.ToString("N2") }")
                        });
                    }
                    else
                    {
                        foreach(var iten in JsonConvert.DeserializeObject<List<MeioPagtoValores>>(item.MeioPagamento))
                        {
                            lstFormaPagto.Add(iten);
                        }
                    }
                }
                // Totals values per payment description, sorted by description, which gives the
                // cash breakdown per method.
                var caixa = from p in lstFormaPagto
                            group p by new { p.Descricao }
                            into f
                            let qty = f.Sum(x => x.Valor)
                            let region = f.Key.Descricao
                            orderby region
                            select new { Descricao = region, Total = qty };
                if (caixa != null)
                {
                    lvCaixa.ItemsSource = caixa;
                    // Grand total across all methods, formatted as currency. With no deliveries,
                    // the sum is zero.
                    lblTotalCaixa.Text = caixa.Sum(x => x.Total).ToString("C2");

                }
                else
                {
                    lblTotalCaixa.Text = "0,00";
                }
                

            }
            catch (HttpRequestException)
            {
                await Navigation.PushModalAsync(new PageErro($"Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro($"{ ex.Message }", "icoerro.png", "Ooops"));
            }
            
        }

        private void lvEntregas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
    }
}
