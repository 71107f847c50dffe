/*
 * Prepares NFC-e receipts from delivery orders and checks the local state needed to issue them.
 * PrepararImpressaoCupom turns an order's product and price strings into receipt items, priced by
 * position and backed by the local product table. VerificaSeJaTemConfiguracao validates the stored
 * fiscal numbering, printer, configuration and company data, and caches a success in
 * Global.InformacoesFiscaisChecadas so later calls return at once. SincronizarCupomFical pushes
 * stored receipts to the server through DadosFiscaisService. PrepararFormaPagamento maps free-text
 * payment descriptions to fixed labels.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using static TelsaNo.NFCe.Service.Util;

namespace TelsaNo.NFCe.Service
{
    public class EmissaoCupomService
    {
        /// <summary>
        /// Has no await, so it runs to completion synchronously, blocking on the product lookups;
        /// any ArgumentException or conversion error is carried by the returned task. Throws if the
        /// order lacks unit prices or names a product missing from the local table.
        /// </summary>
        public async Task<CupomModel> PrepararImpressaoCupom(Entregas pedido)
        {
            CupomModel cupom = new CupomModel();
            List<CupomModel.CupomItens> listaItens = new List<CupomModel.CupomItens>();

            cupom.Empresa = Global.CodFilial;
            cupom.Cliente = pedido.RetornaRazaoSocial;
            cupom.Pedido = pedido.Nota.ToString();
            // The emission time is the device clock at preparation, and the authorization fields
            // start empty.
            cupom.DataEmissao = DateTime.Now;
            cupom.DataAutorizacao = null;
            cupom.Protocolo = "";
            cupom.Sincronizado = false;
            cupom.NFCeWS2 = 0;
            cupom.Chave = "";
            cupom.CPFCNPJ = pedido.CPFCNPJ;

            // Takes the fifth comma-separated field of the address as the state. With fewer than
            // five fields the state is null.
            var UF = pedido.Endereco.Split(',').ElementAtOrDefault(4)?.Replace(" ", "");
            // Only RJ orders get the consumer-protection text after the client code. In every
            // state the message is empty when CodCliente is 0, and a non-empty message starts with
            // a space.
            if (UF == "RJ")
            {
                if (pedido.CodCliente != 0)
                {
                    cupom.MensagemObrigatoria = $" Cód. Cliente: {pedido.CodCliente}. PROCON-RJ: Tel 151 end Av Rio Branco 25 5 andar Centro RJ CODECON Tel 0800 282 7060 end R da Alfândega 8 Centro RJ";
                }
                else
                {
                    cupom.MensagemObrigatoria = "";
                }
            }
            else
            {
                if (pedido.CodCliente != 0)
                {
                    cupom.MensagemObrigatoria = $" Cód. Cliente: {pedido.CodCliente}";
                }
                else
                {
                    cupom.MensagemObrigatoria = "";
                }
            }

            // Checked before any parsing, so an order without unit prices yields no items at all.
            if (string.IsNullOrEmpty(pedido.ValorProduto))
            {
                throw new System.ArgumentException("O Pedido não está em conformidade com as novas exigências." +
                    "\nAtualize a versão do Centralizador de pedidos utilizado na empresa, estorne o Pedido e envie novamente para o entregador! ");
            }

            // Products are comma-separated "quantity name" entries, and prices are pipe-separated
            // and matched by position. E.g. Produtos "2 Agua, 1 Gelo" with ValorProduto "3|10"
            // gives Agua 2 x 3 = 6 and Gelo 1 x 10 = 10. Fewer prices than products makes the
            // indexing throw IndexOutOfRangeException.
            string[] produtos = pedido.Produtos.Split(',');

            string[] ValorProduto = pedido.ValorProduto.Split('|');

            int index = 0;

            foreach (var p in produtos.ToArray())
            {
                CupomModel.CupomItens item = new CupomModel.CupomItens();
                // Splits on single spaces after trimming; the first token must be the quantity.
                string[] p2 = p.TrimStart().TrimEnd().Split(' ');

                var produto = new ProdutoModel();

                // Everything after the quantity is the product name used for lookup; only the
                // first match in the local table is taken.
                produto = App.Database.GetProdutosPorNome(Global.CodFilial.ToString(), string.Join(" ", p2.Skip(1))).Result.FirstOrDefault();

                if (produto == null)
                {
                    throw new System.ArgumentException("Produto não encontrado na Base Local. Clique em configurações, atualize as tabelas e tente novamente! ");
                }

                item.Produto = produto;
                item.CodigoProduto = produto.Codigo;
                // Quantity and price go through Convert.ToDecimal with the current culture and
                // throw FormatException on text that is not a number.
                item.Qtde = Convert.ToDecimal(p2[0].ToString());
                item.Valor = Convert.ToDecimal(ValorProduto[index]);
                // No rounding is applied to the line total.
                item.Total = Convert.ToDecimal(item.Qtde * item.Valor);
                item.Chave = "";
                listaItens.Add(item);
                index++;
            }

            cupom.FormaPagto = pedido.FormaPagto;
            cupom.MeioPagamento = pedido.MeioPagamento;
            cupom.Itens = listaItens;
            // The document model is always 65.
            cupom.Modelo = 65;

            return cupom;
        }

        /// <summary>
        /// Returns true at once when an earlier call already validated everything. Otherwise it
        /// returns false for a missing or unpaired printer, a printer series that had to be
        /// realigned, a configuration without EmpPK, or company data without a name. The one
        /// condition it throws for itself is a fiscal-enabled user with no numbering. The dialog is
        /// hidden in finally on every path, including the cached early return where it was never
        /// shown.
        /// </summary>
        public async Task<bool> VerificaSeJaTemConfiguracao()
        {
            try
            {
                if (Global.InformacoesFiscaisChecadas == true)
                {
                    return true;
                }
                ExibirDialog.Show("Verificando Configuração Fiscal. Aguarde...");

                NumeracaoFiscalModel NumeracaoFiscal = null;

                NumeracaoFiscal = App.Database.GetNumeracaoFiscal().Result.FirstOrDefault();

                // A user not enabled for fiscal emission may proceed without numbering.
                if (Global.UsuarioHabilitadoFiscal && NumeracaoFiscal == null)
                {
                    throw new ArgumentException($"A Configuração de Numeração fiscal ainda não foi realizada para esse entregador." +
                        $"\nEntre em contato com o suporte.\nEmpresa:{Global.CodEmpresa}\nEntregador: {Global.CodUsuario}");
                }

                var ConfigDMF = App.Database.GetConfig().Result.FirstOrDefault();
                var dadosEmpresa = App.Database.GetDadosEmpresa().Result.FirstOrDefault();
                var impressora = App.Database.GetImpressora().Result.FirstOrDefault();


                if (impressora == null || string.IsNullOrWhiteSpace(impressora.NomePareamento))
                {
                    return false;
                }

                if (Global.UsuarioHabilitadoFiscal && NumeracaoFiscal != null)
                {
                    // When the printer series differs from the numbering series, the printer takes
                    // the numbering series and the stored configuration is deleted. The next call
                    // then finds matching series but no configuration, and keeps returning false
                    // until a configuration is stored again.
                    if (impressora?.Serie != NumeracaoFiscal?.Serie)
                    {
                        impressora.Serie = NumeracaoFiscal.Serie;
                        await App.Database.SaveImpressora(impressora);

                        await App.Database.DeleteConfig();

                        Global.InformacoesFiscaisChecadas = false;

                        return false;
                    }
                }

                if (ConfigDMF == null || string.IsNullOrWhiteSpace(ConfigDMF.EmpPK))
                {
                    return false;
                }

                if (dadosEmpresa == null || string.IsNullOrWhiteSpace(dadosEmpresa.Nome))
                {
                    return false;
                }

                // The only place the cache flag becomes true; the company state is recorded
                // alongside it.
                Global.InformacoesFiscaisChecadas = true;
                Global.UfEmpresa = dadosEmpresa.Uf;
                return true;

            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                ExibirDialog.Hide();
            }
        }

        /// <summary>
        /// Requires connectivity, then exports the receipts returned by GetCupom(false) one by one.
        /// An export failure propagates after the dialog is hidden.
        /// </summary>
        public async Task SincronizarCupomFical()
        {
            try
            {
                if (!Conectivity.Isconected())
                {
                    throw new System.ArgumentException("Para Sincronizar é necessário conexão com a Internet.\nVerifique sua conexão com a internet e tente novamente!");
                }
                ExibirDialog.Show("Exportando Vendas. Aguarde...");

                var cupons = App.Database.GetCupom(false).Result;

                if (cupons != null)
                {
                    await new DadosFiscaisService().ExportarDadosFiscais(cupons);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                ExibirDialog.Hide();
            }
        }

        /// <summary>
        /// Upper-cases each payment description and tests keywords in a fixed order, where the
        /// first match wins: BOLET, NOTA, CHEQUE, PIX, TRANSFERENCIA, DEBITO, then CREDITO or
        /// CARTAO, otherwise Dinheiro. Order matters: "CARTAO DEBITO" becomes Cartão de Débito
        /// because debit is tested before CARTAO, and "CARTAO NOTA" becomes Crédito Loja. PIX and
        /// transfer map to the codes "17" and "18" rather than to text.
        /// </summary>
        public async Task PrepararFormaPagamento(CupomModel cupom)
        {
            var FormaPagamento = "";
            if (string.IsNullOrEmpty(cupom.MeioPagamento))
            {
                var valorTotal = cupom.Itens.Sum(x => x.Total);
                // With no MeioPagamento JSON, the single FormaPagto text is mapped. It must not be
                // null, since ToUpper is called on it.
                FormaPagamento = cupom.FormaPagto;

                if (FormaPagamento.ToUpper().Contains("BOLET"))
                {
                    FormaPagamento = "Boleto Bancário";
                }
                else if (FormaPagamento.ToUpper().Contains("NOTA"))
                {
                    FormaPagamento = "Crédito Loja";
                }
                else if (FormaPagamento.ToUpper().Contains("CHEQUE"))
                {
                    FormaPagamento = "Cheque";
                }
                else if (FormaPagamento.ToUpper().Contains("PIX"))
                {
                    FormaPagamento = "17";
                } else if (FormaPagamento.ToUpper().Contains("TRANSFERÊNCIA") || 
                    FormaPagamento.ToUpper().Contains("TRANSFERENCIA"))
                {
                    FormaPagamento = "18";
                }
                else if (FormaPagamento.ToUpper().Contains("DEBITO") || FormaPagamento.ToUpper().Contains("DÉBITO"))
                {
                    FormaPagamento = "Cartão de Débito";
                }
                else if (FormaPagamento.ToUpper().Contains("CREDITO") || 
                    FormaPagamento.ToUpper().Contains("CRÉDITO") ||                    
                    FormaPagamento.ToUpper().Contains("CARTAO"))
                {
                    FormaPagamento = "Cartão de Crédito";
                }
                else if(FormaPagamento.ToUpper() == "AME" || FormaPagamento.ToUpper() == "PICPAY" || FormaPagamento.ToUpper() == "MERCADOPAGO")
                {
                    // Only the single-payment branch matches AME, PICPAY and MERCADOPAGO, and only
                    // as the whole text; they map to debit.
                    FormaPagamento = "Cartão de Débito";
                }
                else
                {
                    FormaPagamento = "Dinheiro";
                }
            }
            else
            {
                // MeioPagamento holds a JSON list of MeioPagtoValores. Each entry's Descricao is
                // mapped with the same rules, except that AME, PICPAY and MERCADOPAGO fall through
                // to Dinheiro.
                var lista = JsonConvert.DeserializeObject<List<MeioPagtoValores>>(cupom.MeioPagamento);
                foreach (var item in lista)
                {
                    var valor = item.Valor;
                    FormaPagamento = item.Descricao;

                    if (FormaPagamento.ToUpper().Contains("BOLET"))
                    {
                        FormaPagamento = "Boleto Bancário";
                    }
                    else if (FormaPagamento.ToUpper().Contains("NOTA"))
                    {
                        FormaPagamento = "Crédito Loja";
                    }
                    else if (FormaPagamento.ToUpper().Contains("CHEQUE"))
                    {
                        FormaPagamento = "Cheque";
                    }
                    else if (FormaPagamento.ToUpper().Contains("PIX"))
                    {
                        FormaPagamento = "17";
                    }
                    else if (FormaPagamento.ToUpper().Contains("TRANSFERÊNCIA") || 
                        FormaPagamento.ToUpper().Contains("TRANSFERENCIA"))
                    {
                        FormaPagamento = "18";
                    }
                    else if (FormaPagamento.ToUpper().Contains("DEBITO") || FormaPagamento.ToUpper().Contains("DÉBITO"))
                    {
                        FormaPagamento = "Cartão de Débito";
                    }
                    else if (FormaPagamento.ToUpper().Contains("CREDITO") || 
                        FormaPagamento.ToUpper().Contains("CRÉDITO") || 
                        FormaPagamento.ToUpper().Contains("CARTAO"))
                    {
                        FormaPagamento = "Cartão de Crédito";
                    }
                    else
                    {
                        FormaPagamento = "Dinheiro";
                    }
                }
            }
        }
    }
}
