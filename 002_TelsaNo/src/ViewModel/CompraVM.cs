/*
 * Posts purchases, purchase items, users and addresses as JSON to the API at Global.Uri. It also
 * rebuilds purchases saved in App.Database together with their items, products, customer and
 * address. Each post checks connectivity first, throwing ArgumentException when there is none, and
 * uses a new HttpClient for one request. Results come back as a deserialized body (purchase,
 * items), a success flag (offline purchase) or an id from the Location header (user, address),
 * with null, false or 0 when the status is not a success. Only the user and address posts show a
 * wait dialog, and every catch rethrows.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Model;
using TelsaNo.Models;
using TelsaNo.Utils;

namespace TelsaNo.ViewModel
{
    public class CompraVM
    {
        public CompraVM()
        {
        }

        /// <summary>
        /// Returns the purchase as sent back by the server. The result stays null when the status
        /// is not a success or the body is empty, so null is distinct from a thrown exception.
        /// </summary>
        public async Task<CompraModel> InsertCompra(CompraModel compra)
        {
            CompraModel compraret = null;
            HttpResponseMessage response = null;

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    var strUri = Models.Global.Uri+"compra";
                    var content = new StringContent(JsonConvert.SerializeObject(compra), Encoding.UTF8, "application/json");
                    response = await _cliente.PostAsync(strUri, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(json))
                        {
                            compraret = JsonConvert.DeserializeObject<CompraModel>(json);
                        }
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }

            return compraret;
        }

        /// <summary>
        /// Sends the same purchase JSON to compra/compraoffline and returns only whether the status
        /// was a success. The response body is not read.
        /// </summary>
        public async Task<bool> InsertCompraOffline(CompraModel compra)
        {
            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    var strUri = Models.Global.Uri+"compra/compraoffline";
                    var content = new StringContent(JsonConvert.SerializeObject(compra), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await _cliente.PostAsync(strUri, content);

                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the user to usuariovenda and returns the new id taken from the Location header, or
        /// 0 when the status is not a success.
        /// </summary>
        public async Task<int> InsertUsuario(UsuarioModel user)
        {
            HttpResponseMessage response = null;
            int codigo = 0;

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                new ServicosViewModel().ShowDialog("Aguarde");

                using (HttpClient _cliente = new HttpClient())
                {
                    var strUri = Global.Uri + "usuariovenda";
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    response = await _cliente.PostAsync(strUri, content);

                    if (response.IsSuccessStatusCode)
                    {
                        // The id is the last path segment of Location, so a header ending in
                        // usuariovenda/57 gives segment "57" and codigo 57. A success without a
                        // Location header, or a last segment that is not a number, throws and
                        // reaches the caller.
                        string id = response.Headers.Location.Segments[response.Headers.Location.Segments.Length - 1].ToString();
                        codigo = Convert.ToInt32(id);
                    }
                    else
                        codigo = 0;

                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Hides the dialog on every path, including when the connectivity check throws
                // before ShowDialog ran.
                new ServicosViewModel().HideDialog();
            }

            return codigo;
        }
        /// <summary>
        /// Follows the same flow as InsertUsuario for an address posted to enderecovenda. Here too,
        /// 0 means the status was not a success.
        /// </summary>
        public async Task<int> InsertEndereco(EnderecosModelTable endereco)
        {
            HttpResponseMessage response = null;
            int codigo = 0;

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                new ServicosViewModel().ShowDialog("Aguarde");

                using (HttpClient _cliente = new HttpClient())
                {
                    var strUri = Global.Uri + "enderecovenda";
                    var content = new StringContent(JsonConvert.SerializeObject(endereco), Encoding.UTF8, "application/json");
                    response = await _cliente.PostAsync(strUri, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string id = response.Headers.Location.Segments[response.Headers.Location.Segments.Length - 1].ToString();
                        codigo = Convert.ToInt32(id);
                    }
                    else
                        codigo = 0;

                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                new ServicosViewModel().HideDialog();
            }

            return codigo;
        }
        /// <summary>
        /// Posts the whole item list in one request and returns the list the server sends back. It
        /// returns null when the status is not a success or the body is empty.
        /// </summary>
        public async Task<List<CompraItemModel>> InsertCompraItem(List<CompraItemModel> compraitem)
        {
            HttpResponseMessage response = null;
            List<CompraItemModel> compraitemret = null;

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    var strUri = Models.Global.Uri+"compraitem";
                    var content = new StringContent(JsonConvert.SerializeObject(compraitem), Encoding.UTF8, "application/json");
                    response = await _cliente.PostAsync(strUri, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(json))
                        {
                            compraitemret = JsonConvert.DeserializeObject<List<CompraItemModel>>(json);
                        }
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }

            return compraitemret;
        }
        /// <summary>
        /// Loads purchases from App.Database with the argument false. For each purchase it fills
        /// its items, each item's product, its customer and its address, looked up by the
        /// purchase's NumeroPedidoLocal or the item's ProdutoVendaId. A null list from the database
        /// is returned as null.
        /// </summary>
        public async Task<List<CompraModel>> RetornaComprasLocal()
        {
            try
            {
                List<CompraModel> _compras = await App.Database.GetCompraLocal(false);
                if (_compras != null)
                {
                    foreach (CompraModel cp in _compras)
                    {
                        cp.CompraItem = new List<CompraItemModel>();
                        // Items are read per purchase and products per item, so a purchase with n
                        // items costs n + 3 awaited database calls, counting the customer and
                        // address lookups.
                        cp.CompraItem = await App.Database.GetCompraItemLocal(cp.NumeroPedidoLocal);

                        // Count is read directly, so the item lookup must return a list, not null.
                        if (cp.CompraItem.Count > 0)
                        {
                            foreach (CompraItemModel item in cp.CompraItem)
                            {
                                item.Produto = new ProdutoVendaModel();
                                item.Produto = await App.Database.GetProdutosLocal(item.ProdutoVendaId);
                            }
                        }

                        // A customer must exist for each purchase, because its fields are set
                        // right after the lookup.
                        cp.Usuario = await App.Database.GetClienteLocal(cp.NumeroPedidoLocal);

                        // The loaded customer gets fixed values: active, indicator 0, Email ","
                        // and Sexo ".", empty Foto and IdOneSignal, and no addresses or prices.
                        // Afterwards these fields no longer hold what was stored.
                        cp.Usuario.Ativo = true;
                        cp.Usuario.CodigoIndicador = 0;
                        cp.Usuario.Email = ",";
                        cp.Usuario.Foto = "";
                        cp.Usuario.Enderecos = null;
                        cp.Usuario.IdOneSignal = "";
                        cp.Usuario.Sexo = ".";
                        cp.Usuario.Precos = null;

                        cp.Endereco = await App.Database.GetEnderecoLocal(cp.NumeroPedidoLocal);
                    }
                }

                return _compras;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds purchases the same way as the parameterless overload, but reads them from
        /// App.Database for the range inicio to fim.
        /// </summary>
        public async Task<List<CompraModel>> RetornaComprasLocal(DateTime inicio, DateTime fim)
        {
            try
            {
                List<CompraModel> _compras = await App.Database.GetCompraLocal(inicio, fim);

                if (_compras != null)
                {
                    foreach (CompraModel cp in _compras)
                    {
                        cp.CompraItem = new List<CompraItemModel>();
                        cp.CompraItem = await App.Database.GetCompraItemLocal(cp.NumeroPedidoLocal);

                        if (cp.CompraItem.Count > 0)
                        {
                            foreach (CompraItemModel item in cp.CompraItem)
                            {
                                item.Produto = new ProdutoVendaModel();
                                item.Produto = await App.Database.GetProdutosLocal(item.ProdutoVendaId);
                            }
                        }

                        cp.Usuario = await App.Database.GetClienteLocal(cp.NumeroPedidoLocal);

                        cp.Usuario.Ativo = true;
                        cp.Usuario.CodigoIndicador = 0;
                        cp.Usuario.Email = ",";
                        cp.Usuario.Foto = "";
                        cp.Usuario.Enderecos = null;
                        cp.Usuario.IdOneSignal = "";
                        cp.Usuario.Sexo = ".";
                        cp.Usuario.Precos = null;

                        cp.Endereco = await App.Database.GetEnderecoLocal(cp.NumeroPedidoLocal);
                    }
                }

                return _compras;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
