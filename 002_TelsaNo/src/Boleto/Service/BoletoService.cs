/*
 * Fetches a boleto for an order from the remote API, turns it together with local company, order
 * and fiscal-document data into a GerenciaBoleto, and prints that on a Bluetooth ESC/POS printer.
 * The intended order is GetBoleto, then MontarBoletoParaImpressao with the returned model, then
 * ImprimirBoleto with the built object. Printer name and type are written into shared Global state
 * before connecting, and the local App.Database supplies the company, fiscal-document and printer
 * records.
 */
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Negocio;
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using DalteLix.Fiscal.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Boleto.Model;
using TelsaNo.Models;
using static TelsaNo.NFCe.Service.Util;

namespace TelsaNo.Boleto.Service
{
    public class BoletoService
    {
        /// <summary>
        /// Requests Global.Uri + "boleto/" + Global.CodEmpresa + "/" + pedido, so the company code
        /// comes from Global; for example CodEmpresa 3 and pedido 120 give ".../boleto/3/120".
        /// </summary>
        public async Task<BoletoModel> GetBoleto(int empresa, int pedido)
        {
            HttpResponseMessage response = null;
            try
            {
                BoletoModel boleto = null;

                string uri = Global.Uri + "boleto/" + Global.CodEmpresa + "/" + pedido;
                using (var _client = new HttpClient())
                {
                    response = await _client.GetAsync(uri);
                    // A non-success status is not an error here: the method then returns null, and
                    // only transport or JSON failures reach the rethrowing catch.
                    if (response.IsSuccessStatusCode)
                    {
                        boleto = JsonConvert.DeserializeObject<BoletoModel>(await response.Content.ReadAsStringAsync());
                    }
                }
                return boleto;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mutates the boleto passed in: NumeroDocumento is replaced and Mensagem gets the
        /// fiscal-document text appended, so building twice from the same model appends that text
        /// twice.
        /// </summary>
        public async Task<GerenciaBoleto> MontarBoletoParaImpressao(Entregas pedido, BoletoModel boleto)
        {
            try
            {
                // Blocks on the database task; the null-conditional also yields null when no task
                // is returned, and then the boleto keeps its server-supplied number and message.
                var nfe = App.Database.GetCupomPedido(pedido.Nota.ToString())?.Result;
                if (nfe != null)
                {
                    boleto.NumeroDocumento = nfe.Numero.ToString();
                    // The ". " separator is added whenever a message exists, even when the model
                    // is neither 55 nor 65 and no text follows. Example: "Pagar em dia", model 55,
                    // number 123, series 1 gives "Pagar em dia. Nota Fiscal Nº: 123/1".
                    if (!string.IsNullOrEmpty(boleto.Mensagem))
                    {
                        boleto.Mensagem += ". ";
                    }
                    if (nfe.Modelo == 55)
                    {
                        boleto.Mensagem += string.Format("Nota Fiscal Nº: {0}/{1}", nfe.Numero.ToString(), nfe.Serie);
                    }
                    else if (nfe.Modelo == 65)
                    {
                        boleto.Mensagem += string.Format("Cupom Fiscal Nº: {0}/{1}", nfe.Numero.ToString(), nfe.Serie);
                    }
                }
                // The first stored company record supplies the issuer block of the slip.
                var empresa = App.Database.GetDadosEmpresa().Result.FirstOrDefault();

                GerenciaBoleto g = new GerenciaBoleto();

                string nome = empresa.Nome;
                string cnpj = empresa.CNPJ;
                string endereco = empresa.Endereco;
                string numero = empresa.Numero;
                string bairro = empresa.Bairro;
                string cidade = empresa.Cidade;
                string uf = empresa.Uf;
                string cep = empresa.Cep;

                g.OBJ01_DadosEmpresa(nome, cnpj, endereco, numero, bairro, cidade, uf, cep);

                bool cnpjOuCpf = true;
                string cpf = "";

                // More than 11 characters is treated as a CNPJ, otherwise a CPF: "12345678000199"
                // (14) sets the CNPJ path, "12345678901" (11) the CPF path. On the CPF path cnpj
                // still holds the company's CNPJ from above when passed on.
                if (pedido.CPFCNPJ.Length > 11)
                {
                    cnpj = pedido.CPFCNPJ;
                }
                else
                {
                    cnpjOuCpf = false;
                    cpf = pedido.CPFCNPJ;
                }

                string destinarioNome = pedido.Cliente;

                // Only the order's single address string is used; the other address parts are sent
                // empty.
                endereco = pedido.Endereco;
                numero = "";
                bairro = "";
                cidade = "";
                uf = "";
                cep = "";

                g.OBJ02_DadosCliente(cnpjOuCpf, cnpj, cpf, destinarioNome, endereco, numero, bairro, cidade, uf, cep);

                string NomeBanco = boleto.NomeBanco;

                int CodigoBanco = boleto.CodigoBanco;

                string LinhaDigitavel = boleto.LinhaDigitavel;

                string Codigobarras = boleto.Codigobarras;

                string Agencia = boleto.Agencia;

                string Carteira = boleto.Carteira.ToString();

                string NumeroDocumentoFiscal = boleto.NumeroDocumento;

                string NossoNumero = boleto.NossoNumero;

                // Convert.ToDateTime turns a null string into DateTime.MinValue and throws
                // FormatException on text that does not parse.
                DateTime DataDocumento = Convert.ToDateTime(boleto.DataDocumento);

                DateTime DataVencimento = Convert.ToDateTime(boleto.DataVencimento);

                DateTime DataProcessamento = Convert.ToDateTime(boleto.DataProcessamento);

                // The float goes through Convert.ToDecimal, which keeps at most seven significant
                // digits.
                decimal valor = Convert.ToDecimal(boleto.Valor);

                List<string> Mensagens = new List<string>();

                // A pipe splits the message into separate slip lines, e.g. "A|B" gives two
                // entries. A null message adds no line.
                if (boleto.Mensagem != null && boleto.Mensagem.Contains("|"))
                {
                    foreach (var s in boleto.Mensagem.Split('|').ToArray())
                    {
                        Mensagens.Add(s);
                    }
                }
                else if (boleto.Mensagem != null)
                {
                    Mensagens.Add(boleto.Mensagem);
                }

                string TextoSacado = $"Até o vencimento, preferencialmente no {NomeBanco}. Após o vencimento, somente no {NomeBanco}";

                // Fines, interest, discounts and other deductions are left null, and currency,
                // document species and acceptance are fixed values rather than taken from the
                // model.
                decimal? PercentualMulta = null;

                decimal? PercentualJuros = null;

                decimal? ValorDesconto = null;

                decimal? ValorAbatimento = null;

                decimal? ValorOutrasDeducoesRetencoes = null;

                string Observacoes = null;

                string Sacador = null;

                string Instrucoes = null;

                string CodigoMoeda = "R$";

                string EspecieDocumento = "DM";

                string Aceite = "N";

                g.OBJ03_DadosBoleto(NomeBanco, CodigoBanco, LinhaDigitavel, Codigobarras, Agencia, Carteira, NumeroDocumentoFiscal, NossoNumero, DataDocumento, DataVencimento, DataProcessamento, valor, Mensagens, TextoSacado, PercentualMulta, PercentualJuros, ValorDesconto, ValorAbatimento, ValorOutrasDeducoesRetencoes, Observacoes, Sacador, Instrucoes, CodigoMoeda, EspecieDocumento, Aceite);

                return g;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Shows a wait dialog, connects to the first stored printer's paired name as Bluetooth,
        /// prints the boleto and one break, then closes the connection. It returns true only after
        /// all steps finish; any failure propagates, and the finally block hides the dialog in both
        /// cases.
        /// </summary>
        public async Task<bool> ImprimirBoleto(GerenciaBoleto obj, bool recibo = false)
        {
            try
            {
                ExibirDialog.Show("Imprimindo Boleto. Aguarde...");

                // The chosen printer is stored in Global before connecting, so later code reading
                // Global sees this printer and the Bluetooth type.
                Global.NomeImpressora =
                    App.Database.GetImpressora().Result.FirstOrDefault().NomePareamento;
                Global.TipoImpressora = EnumeradoresU.Impressora.Bluetooth;
                await GerenciaImpressao.ConectarAsync(Global.NomeImpressora, Global.TipoImpressora);
                await ImpressaoEscPos.ImprimirBoletoAsync(obj.Boleto, recibo);
                await ImpressaoEscPos.ImprimirQuebraAsync(1);
                await GerenciaImpressao.FecharAsync();
                return true;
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
    }
}
