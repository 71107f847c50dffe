/*
 * Works with deliveries on the API at Global.Uri: it updates a delivery, changes its status, lists
 * a courier's deliveries for a date range and checks whether an order still exists. It also
 * converts a purchase into a delivery and turns a delivery back into item lines. The two
 * conversions share a text format in which products are joined by ',' and unit prices by '|'. One
 * HttpClient and one loading dialog held in fields serve every call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Model;
using TelsaNo.Models;
using TelsaNo.Utils;
using Xamarin.Essentials;

namespace TelsaNo.ViewModel
{
    public class EntregasViewModel
    {
        public HttpClient _cliente = new HttpClient();
        public ServicosViewModel Loading = new ServicosViewModel();
        /// <summary>
        /// Holds the list from the last successful GetResumoEntregador. A failed call rethrows and
        /// leaves it unchanged.
        /// </summary>
        public List<Entregas> Result = new List<Entregas>();

        public EntregasViewModel()
        {
        }

        /// <summary>
        /// Returns true only when the PUT completes with a success status code.
        /// </summary>
        public async Task<bool> AlterarFormaDePagamentoNuvem(Entregas entrega)
        {
            try
            {
                // Sets Alterado on the caller's object before serializing it, so the flag is sent
                // and stays true even when the request fails.
                entrega.Alterado = true;

                var content = new StringContent(JsonConvert.SerializeObject(entrega), Encoding.UTF8, "application/json");

                string strUri = Models.Global.Uri+"Entregas/" + entrega.Id.ToString();

                var result = await _cliente.PutAsync(strUri, content);

                if (result != null && result.IsSuccessStatusCode)
                    return true;

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the status twice: in the path alterarstatus/{Id}/{Status} and in the body, where
        /// NovoEntregador carries it. Returns whether the PUT succeeded.
        /// </summary>
        public async Task<bool> AlterarStatus(int Id, int Status)
        {
            HttpResponseMessage response = null;

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                TransferirEntrega obj = new TransferirEntrega();
                obj.Id = Id;
                obj.NovoEntregador = Status;

                string strUri = Models.Global.Uri + "Entregas/alterarstatus/"+Id+"/"+Status;

                var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");

                response = await _cliente.PutAsync(strUri, content);
            }
            catch(Exception)
            {
                throw;
            }
            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Lists the current user's deliveries for Global.CodEmpresa between the dates of d1 and
        /// d2. The time of day is dropped, dates are written as yyyy-MM-dd, and the path ends in a
        /// fixed 2.
        /// </summary>
        public async Task<List<Entregas>> GetResumoEntregador(DateTime d1, DateTime d2)
        {
            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                Loading.ShowDialog("Aguarde");

                var DataIni = d1.Date.ToString("yyyy-MM-dd");
                var DataFim = d2.Date.ToString("yyyy-MM-dd");

                string strUri = Models.Global.Uri + "Entregas/" + DataIni + "/" + DataFim + "/" + Global.CodEmpresa.ToString() + "/" + Global.CodUsuario.ToString() + "/2";

                var result = await _cliente.GetStringAsync(strUri);

                Result = (JsonConvert.DeserializeObject<List<Entregas>>(result));
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                Loading.HideDialog();
            }
            return Result;
        }
        public async Task<bool> VerificaSeOPedidoAindaExisteNaNuvem(int idPedido)
        {
            bool result = false;
            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                Loading.ShowDialog("Aguarde");

                string strUri = Models.Global.Uri + string.Format("Entregas/get/verificar/{0}", idPedido);

                result = (JsonConvert.DeserializeObject<bool>(await _cliente.GetStringAsync(strUri)));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Loading.HideDialog();
            }
            return result;
        }
        /// <summary>
        /// Builds a paid delivery, dated now, for the current company and user from a purchase's
        /// address, payment form and total. compra.Endereco and each item's Produto must be set.
        /// </summary>
        public Entregas ConverterCompraParaEntrega(CompraModel compra)
        {
            Entregas entrega = new Entregas();
            entrega.Alterado = false;
            entrega.Avaliacao = 0;
            entrega.Cep = compra.Endereco.Cep;
            entrega.Cidade = compra.Endereco.Cidade;
            entrega.Cliente = "";
            entrega.Data = DateTime.Now;
            entrega.DataConclusao = DateTime.Now;
            entrega.Empresa = Global.CodEmpresa;
            entrega.Endereco = compra.Endereco.Endereco;
            entrega.Entregador = Global.CodUsuario;
            entrega.FormaPagto = compra.FormaPagto;
            entrega.MeioPagamento = "";
            entrega.MotivoCancelada = 0;
            entrega.Observacao = "Venda realizada pelo aplicativo de entregas";
            entrega.Pago = true;
            entrega.Prioridade = 0;
            entrega.Senha = "";
            entrega.Status = 0;
            entrega.Telefone = "";
            entrega.Troco = 0;
            entrega.UF = compra.Endereco.Uf;
            entrega.Produtos = "";
            foreach (var item in compra.CompraItem)
            {
                // Products are separated by ',', which is what MontarListaItem splits them on.
                entrega.Produtos += (entrega.Produtos.Length > 0 ? "," : "") + item.Qtde.ToString() + " " + item.Produto.ToString().TrimEnd();
                // Adds the unit price Total/Qtde followed by '|'. Items with quantity 2 and total
                // 10, then quantity 1 and total 3, give unit prices 5 and 3, stored as "5|3|" in
                // ToString's number format with a trailing separator.
                entrega.ValorProduto += (item.Total/item.Qtde).ToString() + "|";
            }

            entrega.Vendedor = "App de Entregas";
            entrega.Valor = compra.TotalGeral;

            return entrega;
        }
        /// <summary>
        /// Turns a delivery back into items by pairing the i-th product text with the i-th price.
        /// The first word of a product text is its quantity and the rest is its name. Any failure,
        /// such as a missing price or a quantity that is not a number, returns null instead of
        /// throwing.
        /// </summary>
        public List<Item> MontarListaItem(Entregas pedido)
        {
            try
            {
                List<Item> m_lstItens = new List<Item>();

#region PRODUTOS E VALORES
                var produtos = pedido.Produtos.Split(',');
                // The trailing '|' leaves an empty last entry. It is never read, because only as
                // many prices as products are used.
                var valores = pedido.ValorProduto.Split('|');
#endregion
#region OPCIONAIS
                string txt = "";
                string[] opcionais = null;

                // Extras are read only when Observacao starts with '+': the text between the first
                // '+' and the next one is split on '|'. Observacao set by
                // ConverterCompraParaEntrega does not start with '+', so those items get no
                // extras.
                if (!string.IsNullOrEmpty(pedido.Observacao) && pedido.Observacao.StartsWith("+"))
                {
                    string[] parte = pedido.Observacao.Split('+');
                    if (parte != null && parte.Count() > 1)
                        txt = parte[1];

                    if (!string.IsNullOrEmpty(txt))
                        opcionais = txt.Split('|');
                }
#endregion
                int indice = 0;

                foreach (var prod in produtos.ToArray())
                {
                    Item item = new Item();
                    var p = prod.TrimStart().TrimEnd().Split(' ');
                    item.Codigo = "";
                    item.Produto = string.Join(" ", p.Skip(1));
                    item.Qtde = Convert.ToDecimal(p[0].ToString());
                    item.Preco = Convert.ToDecimal(valores[indice]);
                    item.Total = Convert.ToDecimal(item.Qtde * item.Preco);

                    item.Observacao = "";
                    if (opcionais != null && opcionais.Count() > 0)
                    {
                        // Uses the first extra whose text contains the product name. With extras
                        // "Pizza (borda)|Suco (gelo)", product Pizza gets Observacao "( borda)":
                        // the name and parentheses are removed and the rest is wrapped again.
                        string tfsOpcional = opcionais.Where(x => x.Contains(item.Produto)).FirstOrDefault();
                        if(tfsOpcional?.Length > 0)
                        {
                            item.Observacao = "(" + tfsOpcional.Replace(item.Produto, "").Replace("(","").Replace(")","") + ")";
                        }
                    }
                    m_lstItens.Add(item);
                    indice++;
                }

                return m_lstItens;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
