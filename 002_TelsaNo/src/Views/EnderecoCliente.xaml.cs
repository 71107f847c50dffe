/*
 * Collects a customer's name, phone and delivery address, then opens the product page with a new,
 * empty order for that customer. The address can be typed, filled from a postal-code (CEP) lookup
 * once eight digits are entered, filled from the device location, or copied from an existing
 * customer picked on a search page that replies through MessagingCenter. The handlers share the
 * _isBusy flag as a reentrancy guard, and _pesquisouCliente stops the CEP lookup while a picked
 * customer's data is being written into the fields. Continuing validates the form, trims text to
 * fixed lengths and builds the UsuarioModel and CompraModel passed to ProdutoCliente.
 */
using System;
using System.Linq;
using TelsaNo.Model;
using TelsaNo.Models;
using TelsaNo.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaNo.Views
{
    public partial class EnderecoCliente : ContentPage
    {
        /// <summary>
        /// Shared by the Continue, CEP and location handlers: each returns early while another
        /// holds it, and each clears it in a finally block.
        /// </summary>
        private bool _isBusy = false;
        private EnderecosModelTable _end = new EnderecosModelTable();
        /// <summary>
        /// Stays null until a customer is chosen through the search page; when it is set, Continue
        /// reuses its Codigo and LimiteNotaAPrazo.
        /// </summary>
        private ClientesModel _cliente;
        /// <summary>
        /// Set before the search page opens and cleared once its reply is applied, so CEP text
        /// written from the customer record does not start a lookup.
        /// </summary>
        private bool _pesquisouCliente;
        /// <summary>
        /// Price list handed to the order's user; it is replaced by the chosen customer's list when
        /// that list is not empty.
        /// </summary>
        System.Collections.Generic.List<ClientesPreco> _precos = new System.Collections.Generic.List<ClientesPreco>();
        public EnderecoCliente()
        {
            InitializeComponent();

            // Index 0 makes "MG" the default state, and LimparCampos resets the picker to that
            // same entry.
            pckUf.ItemsSource = new string[] { "MG", "SP", "RJ", "BA", "AC", "AL", "AP", "AM", "CE", "DF", "ES", "GO", "MA", "MT", "MS", "PA", "PB", "PR", "PE", "PI", "RN", "RS", "RO", "RR", "SC", "SE", "TO"};
            pckUf.SelectedIndex = 0;
        }

        private async void BntContinuar_Clicked(object sender, EventArgs e)
        {
            // Guards against double taps starting two orders. The finally block releases the flag
            // of the tap that took it, even after a validation error.
            if (_isBusy) return;

            try
            {
                _isBusy = true;

                if (string.IsNullOrEmpty(etrNome.Text))
                {
                    throw new ArgumentException("Informe o Nome do(a) cliente e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrTelefone.Text))
                {
                    throw new ArgumentException("Informe o Telefone do(a) cliente e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrCep.Text))
                {
                    throw new ArgumentException("Informe o CEP e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrEndereco.Text))
                {
                    throw new ArgumentException("Informe o Endereço e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrNumero.Text))
                {
                    throw new ArgumentException("Informe o Número e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrBairro.Text))
                {
                    throw new ArgumentException("Informe o Bairro e tente novamente.");
                }
                if (string.IsNullOrEmpty(etrCidade.Text))
                {
                    throw new ArgumentException("Informe a Cidade e tente novamente.");
                }

                // Codigo 0 marks a customer typed by hand; a picked customer keeps its own code.
                UsuarioModel usuario = new UsuarioModel();

                if (_cliente == null)
                {
                    usuario.Codigo = 0;
                }
                else
                {
                    usuario.Codigo = _cliente.Codigo;
                }
                // The name is stored in upper case and cut to 60 characters.
                usuario.Nome = etrNome.Text.ToUpper();
                if (usuario.Nome.Length > 60)
                {
                    usuario.Nome = usuario.Nome.Substring(0, 60);
                }
                // The remaining user fields get fixed values that do not come from the form.
                usuario.Senha = "1";
                if (!string.IsNullOrEmpty(etrNascimento.Text))
                {
                    // Convert.ToDateTime uses the current culture; text it cannot parse throws,
                    // and the catch shows the message on the error page.
                    usuario.Nascimento = Convert.ToDateTime(etrNascimento.Text);
                }
                else
                {
                    usuario.Nascimento = null;
                }
                // Keeps only the digits of a masked number, e.g. "(31) 9999-8888" becomes
                // "3199998888".
                usuario.Telefone = etrTelefone.Text.Replace("(", "")
                                                       .Replace(")", "")
                                                       .Replace(" ", "")
                                                       .Replace("-", "");
                usuario.Ativo = true;
                usuario.CodigoIndicador = 0;
                usuario.Email = ",";
                usuario.Foto = "";
                usuario.Enderecos = new System.Collections.Generic.List<EnderecosModel>();
                usuario.IdOneSignal = "";
                usuario.Sexo = ".";
                // Assigns the page's list itself, not a copy.
                usuario.Precos = this._precos;
                if (this._cliente != null)
                {
                    usuario.LimiteNotaAPrazo = this._cliente.LimiteNotaAPrazo;
                }
                else
                {
                    usuario.LimiteNotaAPrazo = 0;
                }

                EnderecosModelTable endEntrega = new EnderecosModelTable();
                endEntrega.Endereco = etrEndereco.Text.ToUpper();
                if (endEntrega.Endereco.Length > 100)
                {
                    endEntrega.Endereco = endEntrega.Endereco.Substring(0, 100);
                }
                endEntrega.Numero = etrNumero.Text;
                endEntrega.Complemento = etrComplemento.Text;
                if (string.IsNullOrEmpty(endEntrega.Complemento))
                {
                    endEntrega.Complemento = "";
                }
                // Complemento cannot be null here, because the check above replaced null with an
                // empty string.
                if(endEntrega?.Complemento.Length > 40)
                {
                    endEntrega.Complemento = endEntrega.Complemento.Substring(0, 40);
                }
                endEntrega.Bairro = etrBairro.Text;
                if (endEntrega.Bairro.Length > 60)
                {
                    endEntrega.Bairro = endEntrega.Bairro.Substring(0, 60);
                }
                endEntrega.Cidade = etrCidade.Text;
                if (endEntrega.Cidade.Length > 60)
                {
                    endEntrega.Cidade = endEntrega.Cidade.Substring(0, 60);
                }
                // A picker with no selection makes SelectedItem null and ToString throws.
                endEntrega.Uf = this.pckUf.SelectedItem.ToString();
                // Normalises the CEP to the 5+3 form: both "30140071" and "30140-071" become
                // "30140-071". Text shorter than five characters makes Insert throw, and the catch
                // reports it.
                endEntrega.Cep = etrCep.Text.Replace("-", "");
                endEntrega.Cep = endEntrega.Cep.Insert(5, "-");
                // The delivery name is cut to 60 characters but keeps the case it was typed in,
                // unlike usuario.Nome.
                endEntrega.Nome = etrNome.Text;
                if (endEntrega.Nome.Length > 60)
                {
                    endEntrega.Nome = endEntrega.Nome.Substring(0, 60);
                }
                endEntrega.Padrao = true;

                // A new order starts with status 0, an empty number and no items, and it is tied
                // to the current company.
                CompraModel compra = new CompraModel();
                compra.Empresa = Global.CodEmpresa;
                compra.Endereco = endEntrega;
                compra.Numero = "";
                compra.Status = 0;
                compra.CompraItem = new System.Collections.Generic.List<CompraItemModel>();

                await Navigation.PushAsync(new Views.ProdutoCliente(usuario, compra));
            }
            catch (Exception erro)
            {
                // Each validation message above reaches the user through this error page.
                await Navigation.PushModalAsync(new Views.PageErro(erro.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Clears only the address fields; name, phone and birth date stay as typed.
        /// </summary>
        private void LimparCampos()
        {
            etrCep.Text = "";
            etrEndereco.Text = "";
            etrNumero.Text = "";
            etrComplemento.Text = "";
            etrBairro.Text = "";
            etrCidade.Text = "";
            this.pckUf.SelectedIndex = 0;
        }

        private async void EtrCep_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // While a picked customer is being applied, the CEP comes from the record, so no
                // lookup runs.
                if (_pesquisouCliente) return;

                if (!string.IsNullOrEmpty(this._end.Endereco)) return;

                // Offline mode skips the remote lookup. Every return inside this try still passes
                // through the finally block, which clears _isBusy.
                if (_isBusy || Global.AtivarModoOffLine) return;

                this._isBusy = true;

                // An emptied CEP field wipes the address it had filled; the length check below
                // then ends the handler.
                if (string.IsNullOrEmpty(etrCep.Text))
                {
                    LimparCampos();
                }

                if(this.etrCep.Text == null) return;

                // Only exactly eight digits proceed, e.g. "30140-07" gives 7 and returns. Text
                // with a hyphen is sent to the lookup as typed.
                if(this.etrCep?.Text.Replace("-","").Length != 8) return;

                if (this.etrCep?.Text.Replace("-", "").Length > 8)
                {
                    throw new ArgumentException("Verifique o CEP informado e tente novamente!");
                }

                EnderecosVM enderecos = new EnderecosVM();

                var add = await enderecos.GetEnderecoCep(this.etrCep.Text);

                // An empty street means the lookup found nothing, so the fields are left for
                // manual entry.
                if (string.IsNullOrEmpty(add.Logradouro))
                {
                    new ServicosViewModel().ExibirToast("Não foi possível encontrar sua localização.\nInforme seu endereço manualmente.");                    
                    return;
                }

                etrEndereco.Text = add.Logradouro?.ToUpper();
                etrComplemento.Text = add.Complemento?.ToUpper();
                etrBairro.Text = add.Bairro?.ToUpper();
                etrCidade.Text = add.Localidade?.ToUpper();
                // Selection is by value, so the returned state code must match an entry of the
                // picker list.
                this.pckUf.SelectedItem = add.Uf?.ToUpper();
                // The lookup does not supply the house number, so focus moves to that field.
                this.etrNumero.Focus();
                new ServicosViewModel().ExibirToast("Endereço encontrado com sucesso.\nPara concluir informe o Número.");
            }
            catch (Exception erro)
            {
                await Navigation.PushModalAsync(new Views.PageErro(erro.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
            }

        }        

        /// <summary>
        /// Clears the address fields first, so a failed location lookup leaves them empty and not
        /// partly stale.
        /// </summary>
        private async void GetEnderecoCoordenada()
        {
            try
            {
                if (_isBusy) return;

                _isBusy = true;

                LimparCampos();

                var locations = await new Utils.Utils().GetEnderecoCoordenadas();
                if (locations != null)
                {
                    foreach (var item in locations)
                    {
                        // Only the first location is used: every path through the loop body ends
                        // with break, including a missing postal code.
                        if (string.IsNullOrWhiteSpace(item.PostalCode)) break;
                        
                        // Setting this text raises EtrCep_TextChanged, which returns at its busy
                        // check because this method holds _isBusy.
                        etrCep.Text = item.PostalCode;

                        EnderecosVM enderecos = new EnderecosVM();

                        var add = await enderecos.GetEnderecoCep(item.PostalCode);

                        // Same not-found test as the typed-CEP path: an empty street leaves the
                        // rest for manual entry.
                        if (string.IsNullOrEmpty(add.Logradouro))
                        {
                            new ServicosViewModel().ExibirToast("Não foi possível encontrar sua localização.\nInforme seu endereço manualmente.");                            
                            break;
                        }

                        etrCep.Text = item.PostalCode?.ToUpper();
                        etrEndereco.Text = add.Logradouro?.ToUpper();
                        etrComplemento.Text = add.Complemento?.ToUpper();
                        etrBairro.Text = add.Bairro?.ToUpper();
                        etrCidade.Text = add.Localidade?.ToUpper();
                        this.pckUf.SelectedItem = add.Uf?.ToUpper();
                        this.etrNumero.Focus();

                        break;
                    }
                }
            }
            catch (Exception erro)
            {
                await Navigation.PushModalAsync(new Views.PageErro(erro.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
            }
            

        }

        private async void BtBuscarCep_Clicked(object sender, EventArgs e)
        {

            try
            {
                // Both the location service and the CEP lookup are skipped in offline mode.
                if (Global.AtivarModoOffLine == true)
                {
                    new ServicosViewModel().ExibirToast("Modo OffLine Ativo. Impossível pesquisar o CEP!");
                    return;
                }

                // Not awaited, because the method is async void; its own try/catch reports its
                // errors.
                GetEnderecoCoordenada();
            }
            catch (Exception erro)
            {
                await Navigation.PushModalAsync(new Views.PageErro(erro.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void imgPesquisar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Set before the search page opens, so CEP text filled from the chosen customer
                // does not start a lookup.
                this._pesquisouCliente = true;

                // The subscription must be registered before the search page is shown, so that it
                // is in place when the page sends its reply.
                Subescrever();

                // The search page is wrapped in its own NavigationPage and shown modally.
                await Navigation.PushModalAsync(new NavigationPage(new PesquisarCliente()));
                
                
            }
            catch (Exception)
            {                
                throw;
            }
            

        }

        private async void Subescrever()
        {
            try
            {      
                // The message is expected with this page type as sender and a ClientesModel as
                // payload.
                MessagingCenter.Subscribe<EnderecoCliente, ClientesModel>(this, "searchCliente", (sender, e) => {

                    // A null payload leaves an empty customer, whose empty name takes the early
                    // return below.
                    this._cliente = new ClientesModel();
                    
                    if (e != null)
                    {
                        this._cliente = e;
                    }

                    // Unsubscribes after the first reply, so each search registers exactly one
                    // handler and repeated searches do not stack them.
                    MessagingCenter.Unsubscribe<EnderecoCliente, ClientesModel>(this, "searchCliente");

                    // With no name, the search is treated as cancelled and the fields keep their
                    // current values.
                    if (string.IsNullOrEmpty(this._cliente.Nome))
                    {
                        this._pesquisouCliente = false;
                        return;
                    }

                    // Empties the current list before a possible swap; when the customer has no
                    // prices, the order goes out with an empty list.
                    this._precos.Clear();
                    if (this._cliente.Precos.Count > 0)
                    {
                        this._precos = this._cliente.Precos;
                    }

                    _isBusy = true;

                    // Writing etrCep raises EtrCep_TextChanged, which returns at once because
                    // _pesquisouCliente is still true.
                    etrNome.Text = this._cliente.Nome;
                    etrEndereco.Text = this._cliente.Endereco;
                    etrCep.Text = this._cliente.Cep;
                    etrNumero.Text = this._cliente.Numero;
                    etrComplemento.Text = this._cliente.Complemento;
                    etrBairro.Text = this._cliente.Bairro;
                    etrCidade.Text = this._cliente.Cidade;
                    this.pckUf.SelectedItem = this._cliente.Uf;
                    if (string.IsNullOrEmpty(this._cliente.Telefone))
                    {
                        etrTelefone.Text = "";
                    }
                    else
                    {
                        // Stored phones are comma separated, and only the first is shown, e.g.
                        // "3199998888,3133334444" shows "3199998888".
                        var nums = this._cliente.Telefone.Split(',');
                        if (nums.Count() > 0)
                        {
                            etrTelefone.Text = nums[0];
                        }

                    }

                    // Clearing the flag only after every field is filled lets later CEP edits
                    // start lookups again.
                    this._pesquisouCliente = false;
                    _isBusy = false;

                });

            }
            catch (Exception erro)
            {
                await Navigation.PushModalAsync(new Views.PageErro(erro.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                // Runs as soon as the subscription is registered, not after the message is
                // handled. The handler clears _isBusy again once the fields are filled.
                _isBusy = false;
            }
            

        }

    }
}
