/*
 * Issues, cancels, voids and reprints NFC-e and NF-e documents through one static
 * GerenciaIntegracaoDFe object, using the configuration, printer and company rows held in
 * App.Database. Each public operation first calls StartObj to rebuild that object for the
 * requested model, then makes one or more FNC service calls and reads the outcome from the
 * object's RetornoM reply. EmitirNFe builds the document in a fixed order through the OBJ methods:
 * company, header, recipient, items with their taxes, totals, transport, payment and additional
 * text. It then sends the document, stores and exports the coupon, and prints the DANFE over
 * ESC/POS. Every printing path connects through GerenciaImpressao before printing and closes it
 * afterwards, and a progress dialog is shown and then hidden in a finally block.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Negocio;
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using DalteLix.Fiscal.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.NFCe.Service;
using static TelsaNo.NFCe.Service.Util;
using TelsaNo.NFCe.View;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using static TelsaNo.NFCe.Model.CupomModel;

namespace TelsaNo.NFe.Service
{
    /// <summary>
    /// A static service with no instance state. Every operation goes through the shared docDFe
    /// field, which StartObj rebuilds at the start of each public call except CalcularLeiDoImposto.
    /// </summary>
    public class NFCeService
    {
        /// <summary>
        /// Holds whichever integration object the most recent StartObj built.
        /// PrepararFormaPagamentoNFCe uses it without rebuilding it, so it only works after
        /// EmitirNFe has set the object up for the current note.
        /// </summary>
        static GerenciaIntegracaoDFe docDFe;
        /// <summary>
        /// Loads the first configuration, printer and company rows and builds a new integration
        /// object for the given model (65 or 55). Because the object is new, no company, item,
        /// payment or reply data carries over from an earlier call.
        /// </summary>
        static void StartObj(int modelo)
        {
            try
            {
                // The .Result calls block on the database tasks. If the configuration table is
                // empty, FirstOrDefault gives null and the next assignment throws
                // NullReferenceException, which the catch rethrows.
                var configDMF = App.Database.GetConfig().Result.FirstOrDefault();
                configDMF.Impressora = App.Database.GetImpressora().Result.FirstOrDefault();

                var dadosEmp = App.Database.GetDadosEmpresa().Result.FirstOrDefault();

                // Any TipoAmbiente other than "1", including null or empty, keeps the homologation
                // environment.
                var tipoAmb = EnumeradoresU.TipoAmbiente.Homologacao;

                if (configDMF.TipoAmbiente == "1")
                    tipoAmb = EnumeradoresU.TipoAmbiente.Producao;

                // The printer name is stored globally and later read by
                // GerenciaImpressao.ConectarAsync, so every print uses the printer loaded by the
                // last StartObj.
                Models.Global.NomeImpressora = configDMF.Impressora.NomePareamento;

                // These two configuration values are passed to the constructor as they stand.
                var ativ1 = configDMF.EmpPK;
                var ativ2 = configDMF.EmpCK;

                // The constant arguments (QR code size, the numeric values and the strings) are
                // passed through as they are. Only the environment, company CNPJ, tokens and model
                // change between calls.
                docDFe = new GerenciaIntegracaoDFe(tipoAmb,
                                                  Models.Global.TipoEmpresa,
                                                  dadosEmp.CNPJ,
                                                  ativ1,
                                                  ativ2,
                                                  configDMF.IdToken,
                                                  configDMF.Token,
                                                  null,
                                                  null,
                                                  modelo,
                                                  EnumeradoresU.QrCodeTamanho.Tres,
                                                  0,
                                                  0,
                                                  40,
                                                  "SelberixAppEntregas",
                                                  Models.Global.VersaoAPP,
                                                  "4.00");
            }
            catch (Exception)
            {
                // A bare throw keeps the original exception and stack trace, so callers see the
                // real database or constructor failure.
                throw;
            }
        }

        /// <summary>
        /// Cancels an invoice of the model (65 unless NFeService passes 55). It returns true only when the event status is 101, returns
        /// false when no status code comes back, and throws on any other code. The cancellation
        /// receipt is printed and unsynced coupons are exported.
        /// </summary>
        public static async Task<bool> CancelarNFe(long nNF, int serie, int modelo = 65)
        {
            // The catch only rethrows. It is there so the finally block always hides the dialog,
            // whether cancellation succeeds, returns false or throws.
            try
            {
                // The connectivity check runs before the dialog is shown, so an offline call fails
                // at once with a user-readable message.
                if (!Conectivity.Isconected())
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");

                ExibirDialog.Show("Cancelando Cupom Fiscal. Aguarde . . .");

                // StartObj runs after the dialog opens, so a configuration failure still reaches
                // the finally block that hides the dialog.
                StartObj(modelo);

                // The company row is loaded here but none of the steps below read it.
                var dadosEmp = App.Database.GetDadosEmpresa().Result.FirstOrDefault();

                // Passing nNF as both bounds queries a single number. The query loads docDFe.nfe
                // with the full note, which the cancellation receipt printed below depends on.
                await docDFe.FNC04_ConsultarNotaAsync(serie, nNF, nNF);

                // The queried note is kept aside before the cancel call, which replaces the
                // object's reply state.
                var nfeConsultada = docDFe.nfe;

                await docDFe.FNC05_CancelarNotaAsync(serie, nNF, "Operacao nao realizada");

                // The queried note is put back after cancellation, so ImprimirDanfeAsync prints
                // with the original note's data together with the cancel event reply.
                docDFe.nfe = nfeConsultada;

                // The event result is taken from the first document in the cancel reply.
                var imp = docDFe.RetornoM?.MensagemItem?.Documentos[0].Documento.RetEvento;

                if (!string.IsNullOrEmpty(imp.Situacao.SitCodigo))
                {
                    // "101" is the only code treated as a successful cancellation. Any other
                    // non-empty code throws with the code and the service description.
                    var situacao = imp.Situacao.SitCodigo;

                    if (situacao.Equals("101"))
                    {

                        // The local coupon is marked cancelled before printing. If printing or
                        // export fails afterwards, the method throws, but the local record stays
                        // cancelled.
                        await App.Database.CancelarCupom(nNF, modelo, serie);


                        // Connect, print and close follow the same order in every printing path.
                        // The receipt is printed from docDFe with its second argument false.
                        await GerenciaImpressao.ConectarAsync(Models.Global.NomeImpressora, Models.Global.TipoImpressora);
                        await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);

                        await GerenciaImpressao.FecharAsync();

                        // Export runs only when the device is online at this point. An export
                        // failure propagates, so the caller gets an exception even though the
                        // cancellation already went through.
                        if (Conectivity.Isconected())
                        {
                            ExibirDialog.Show("Sincronizando Cupom Fiscal. Aguarde...");
                            // The unsynced coupons are read with a blocking .Result. A null result
                            // skips export.
                            var cupom = App.Database.GetCupom(false).Result;

                            if (cupom != null)
                            {
                                var dadosFiscaisService = new DadosFiscaisService();

                                // The export label comes from the model: "NFCe" for 65 and "NFe"
                                // for any other value.
                                await dadosFiscaisService.ExportarDadosFiscais(cupom, modelo == 65 ? "NFCe" : "NFe");
                            }
                        }

                        // The method reaches true only after the cancel event, the local update
                        // and the print have all succeeded.
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException("Erro no Cancelamento. Cód: " + situacao + ", " + imp.Situacao.SitDescricao);
                    }
                }
                else
                {
                    // An empty status code means the service gave no verdict, so false is returned
                    // and nothing local changes.
                    return false;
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
        /// Returns the last number issued for a series, or 0. Every failure, including no
        /// connection and a non-numeric modelo, is caught and also gives 0, so callers cannot tell
        /// "nothing issued" from "query failed".
        /// </summary>
        public static async Task<int> ConsultarUltimoNumeroEmitidoInvoicy(int serie, string modelo)
        {
            try
            {
                // This throw is caught by the catch below, so being offline returns 0 rather than
                // raising an error.
                if (!Conectivity.Isconected())
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");

                ExibirDialog.Show("Consultando Última nota Emitida. Aguarde . . .");

                // modelo arrives as a string. A value such as "65" converts to 65, while a
                // non-numeric value throws FormatException, which ends in the catch and returns 0.
                StartObj(Convert.ToInt32(modelo));

                // Querying with only the series asks the service for the latest document of that
                // series.
                await docDFe.FNC04_ConsultarNotaAsync(serie);

                var items = docDFe.RetornoM?.MensagemItem?.Documentos;

                // Only the first document's DocNumero is used. If it is empty, the result is 0. A
                // numeric string such as "1520" becomes 1520.
                if (items.Count > 0)
                {
                    if (!string.IsNullOrEmpty(items[0].Documento.RetConsulta.DocNumero))
                        return Convert.ToInt32(items[0].Documento.RetConsulta.DocNumero);
                    else
                        return 0;
                }

                return 0;
            }
            catch (Exception)
            {
                // Swallowing the error here lets EmitirNFe-style callers fall back to local
                // numbering instead of aborting.
                return 0;
            }
            finally
            {
                ExibirDialog.Hide();
            }
        }

        /// <summary>
        /// Reprints the DANFE of an issued note after confirming with the service that it is
        /// authorised. It returns 1 after printing, and every refusal or service error throws
        /// ArgumentException with a user message.
        /// </summary>
        public static async Task<int> ImprimirSegundaVia(long nNF, int serie, int modelo = 65)
        {
            try
            {
                if (!TelsaNo.NFCe.Service.Util.Conectivity.Isconected())
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");

                // Unlike CancelarNFe, the object is built before the dialog appears. A StartObj
                // failure still passes through the finally block, which hides a dialog that was
                // never shown.
                StartObj(modelo);

                ExibirDialog.Show("Consultando Nota Fiscal. Aguarde . . .");

                // Loads the note and its consultation status into docDFe, ready for printing.
                await docDFe.FNC07_PrepararSegundaViaAsync(serie, nNF);

                var retornoM = docDFe.RetornoM;

                // The reply is checked at two levels. The top-level Codigo must be "1" and the
                // message item's Codigo must be "100" before the document status is trusted.
                if (retornoM.Codigo != "1")
                    throw new ArgumentException("Ocorreu um erro durante a Consulta da NFCe.\n" + retornoM.Descricao);

                if (retornoM.MensagemItem.Codigo != "100")
                    throw new ArgumentException("Ocorreu um erro durante a Consulta da NFCe.\n" + retornoM.MensagemItem.Descricao);

                // The document status is read from the first document's consultation result.
                var retConsulta = retornoM.MensagemItem.Documentos[0]?.Documento.RetConsulta;

                // Cancelled ("101") and voided ("102") notes get their own messages before the
                // general check.
                if (retConsulta.DocSitCodigo == "101")
                    throw new ArgumentException("NFCe encontra-se Cancelada!\nImpossível Imprimir Segunda Via.");

                if (retConsulta.DocSitCodigo == "102")
                    throw new ArgumentException("NFCe encontra-se Inutilizada!\nImpossível Imprimir Segunda Via.");

                // After the two checks above, only "100" and "110" get through to printing. For
                // example, "204" fails all four comparisons and throws the not-authorised message.
                if (retConsulta.DocSitCodigo != "100" &&
                    retConsulta.DocSitCodigo != "110" &&
                    retConsulta.DocSitCodigo != "101" &&
                    retConsulta.DocSitCodigo != "102")
                    throw new ArgumentException("A NFCe não foi Autorizada.\nImpossível Imprimir Segunda Via.");

                ExibirDialog.Show("Imprimindo Segunda Via. Aguarde . . .");

                // The printout is the DANFE, a separator line and two breaks. The emission path
                // uses one break.
                await GerenciaImpressao.ConectarAsync(Models.Global.NomeImpressora, Models.Global.TipoImpressora);

                await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);

                await ImpressaoEscPos.ImprimirLinhaAsync();

                await ImpressaoEscPos.ImprimirQuebraAsync(2);

                await GerenciaImpressao.FecharAsync();

                return 1;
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
        /// Voids a range of numbers in a series with a fixed reason text. It never throws and
        /// returns true only when the service confirms the void event. EmitirNFe passes the same
        /// number as both bounds to void a single number.
        /// </summary>
        public static async Task<bool> InutilizarNFe(long nNF, long nNFFinal, int serie, int modelo = 65)
        {
            try
            {
                if (!TelsaNo.NFCe.Service.Util.Conectivity.Isconected())
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");

                // StartObj replaces the shared docDFe. Any note being built in that object is
                // discarded, which EmitirNFe accepts because it throws right after calling this
                // method.
                StartObj(modelo);

                // The company row is loaded but not used by the void request.
                var dadosEmp = App.Database.GetDadosEmpresa().Result.FirstOrDefault();

                await docDFe.FNC06_InutilizarNumeroAsync(serie, nNF, nNFFinal, "Numeracao nao utilizada");

                var retorno = docDFe.RetornoM;

                // All three codes must match: top-level "1", message "100" and event status "102".
                // The null-conditional chain turns a missing reply or message into false, but an
                // empty document list throws on index 0 and ends in the catch.
                if (retorno?.Codigo == "1" && retorno?.MensagemItem?.Codigo == "100" && retorno?.MensagemItem?.Documentos?[0].Documento.RetEvento.Situacao.SitCodigo == "102")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, including the offline check above, returns false. There is no
                // dialog here and so no finally block.
                return false;
            }
        }

        /// <summary>
        /// Builds, sends, stores, syncs and prints one NFC-e (or NF-e, modelo 55) for a delivery order. Every failed or
        /// rejected outcome throws ArgumentException with a user message, and the method returns
        /// the last service reply only on success.
        /// </summary>
        public static async Task<RetornoM> EmitirNFe(Entregas pedido, bool consumidorFinal = false, bool opCombustivel = false, bool outrassaidas = false, int modelo = 65)
        {
            // Declared outside the try blocks so that the reply from the send step can be returned
            // after the dialog is hidden.
            RetornoM retorno = null;

            try
            {
                // CEP and address are checked before connectivity and before any database or
                // service call, so these errors do not use up a number.
                if (string.IsNullOrEmpty(pedido.Cep))
                    throw new ArgumentException("Solicite a central a correção do CEP no cadastro do cliente!");

                if (string.IsNullOrEmpty(pedido.Endereco))
                    throw new ArgumentException("Solicite a central a correção do Endereço no cadastro do cliente!");

                if (!Conectivity.Isconected())
                    throw new ArgumentException("Verifique sua conexão com a internet e tente novamente!");

                #region valida se o pedido já foi emitido

                var codigosPisCofins = new List<string>()
                {
                    "210203001",
                    "210203003",
                    "210203004",
                    "210203005",
                    "420102004",
                    "420102005",
                    "420105001",
                    "420201001",
                    "420201003",
                    "420301002",
                    "820101001",
                    "820101012",
                    "820101013",
                    "820101033",
                    "820101034"
                };

                // The duplicate check uses the current branch code and the order's Nota. A
                // positive result stops emission before any number is reserved.
                var peddoJaFoiEmitido = await new DadosFiscaisVM().VerificaSePedidoJaFoiEmitidoFiscalmente(Models.Global.CodFilial, pedido.Nota);
                if (peddoJaFoiEmitido)
                    throw new ArgumentException($"O Pedido {pedido.Nota} já foi emitido fiscalmente em outro documento fiscal. Impossível emitir novamente!");

                #endregion

                // .Result blocks on the database tasks. A missing series for the model aborts emission
                // before any service call.
                var numFiscal = App.Database.GetSerieFiscal(modelo).Result;
                if (numFiscal == null)
                    throw new ArgumentException($"Numeração Fiscal não habilitada para modelo de documento {modelo}.\nEntre em contato com a " + Models.Global.NomeEmpresaWhiteLabel + ".");

                // The series and starting number come from the local fiscal numbering row for this
                // model.
                var nSerie = numFiscal.Serie;
                long nNF = numFiscal.Numero;
                if (string.IsNullOrEmpty(nNF.ToString()))
                    nNF = 0;

                // The last stored coupon for the same model and series can raise the candidate
                // number if it is higher than the fiscal row.
                var ultCupomGerado = App.Database.GetUltimoNumeroCupomModel(modelo, nSerie).Result;
                if (ultCupomGerado != null)
                {
                    long nNfUltCupomGerado = ultCupomGerado.Numero;
                    if (!string.IsNullOrEmpty(nNfUltCupomGerado.ToString()) && nNF < ultCupomGerado.Numero)
                    {
                        nNF = ultCupomGerado.Numero;
                    }
                }

                //sefaz
                int ultimoNumeroNFCe = await NFeService.ConsultarUltimoNumeroEmitidoInvoicy(nSerie, modelo);
                // The query on the previous line goes to NFeService. Its result can only raise
                // nNF, never lower it, so a 0 from a failed query leaves the local numbers in
                // charge.
                if (!string.IsNullOrEmpty(ultimoNumeroNFCe.ToString()) && nNF < ultimoNumeroNFCe)
                {
                    nNF = ultimoNumeroNFCe;
                }


                int vendaContador = 1;

                // The next number is one past the highest of three sources: the local fiscal
                // series, the last locally stored coupon for the model and this series, and the
                // last number the service reports. With local 120, stored 118 and service 125, the
                // invoice is issued as 126.
                nNF = nNF + 1;

                // Declared before the inner try so the rejection branches further down can save
                // and export the coupon they built.
                CupomModel cupom = null;

                // One timestamp from the device clock is used as the emission date of the note.
                var dataempresa = DateTime.Now;

                // Stage 1 covers building and sending the note, stage 2 saving it and stage 3
                // printing it.
                ExibirDialog.Show("Emitindo NFC-e. Aguarde...\n\nEtapa 1 de 3");

                // This stays empty unless some item has CST "061". It is only added to the
                // additional information for fuel notes.
                var msgObsSefaz = "";

                // The inner catch only rethrows. Its finally block hides the progress dialog on
                // every exit, including the deliberate rejection exceptions.
                try
                {
                    // Rebuilds the integration object, so every OBJ call below starts from an
                    // empty note.
                    StartObj(modelo);

                    var dadosEmp = App.Database.GetDadosEmpresa().Result.FirstOrDefault();

                    #region DADOS DO DESTINATARIO

                    // An address such as "Rua A, 10, Centro" splits into "Rua A", "10" and
                    // "Centro" after trimming. The resize then pads positions 3 and 4 with null,
                    // so the indexed reads below cannot go out of range.
                    var endArray = pedido.Endereco.Split(',');

                    for (int i = 0; i < endArray.Length; i++)
                        endArray[i] = endArray[i].TrimStart();
                    Array.Resize(ref endArray, Math.Max(endArray.Length, 5));

                    #endregion

                    #region DADOS DA VENDA

                    // Builds the coupon with items, customer document, payment data and order
                    // number from the delivery order.
                    var cvs = new TelsaNo.NFCe.Service.EmissaoCupomService();
                    cupom = await cvs.PrepararImpressaoCupom(pedido);

                    // The first two digits of an IBGE municipality code are the state code. For
                    // example, "3106200" gives 31. A code shorter than two characters throws here.
                    int codIBGEUfOrigem = Convert.ToInt32(dadosEmp.CodMunicipio.Substring(0, 2));
                    int codIBGEUfDestino = Convert.ToInt32(pedido.CodMunicipio.Substring(0, 2));

                    // retorno is refreshed after most OBJ steps, but only the value read after
                    // FNC01_EmitirAsync is checked.
                    retorno = docDFe.RetornoM;

                    // Keeps only the digits of the phone number. For example, "(11) 9999-0000"
                    // becomes "1199990000".
                    if (!string.IsNullOrEmpty(dadosEmp.Telefone))
                        dadosEmp.Telefone = string.Join("", dadosEmp.Telefone.ToCharArray().Where(Char.IsDigit));

                    // The company block must come first, before the header and items. The company
                    // name is passed in two positions, and the municipality code is converted to
                    // int, so a non-numeric code throws.
                    docDFe.OBJ01_IniciarDadosDaEmpresa(
                                    dadosEmp.Nome,
                                     dadosEmp.IE,
                                     (int)dadosEmp.CRT,
                                     dadosEmp.Endereco,
                                     dadosEmp.Numero,
                                     dadosEmp.Bairro,
                                    Convert.ToInt32(dadosEmp.CodMunicipio),
                                     dadosEmp.Cidade,
                                     dadosEmp.Uf,
                                     dadosEmp.Cep,
                                     dadosEmp.Nome,
                                     "",
                                     dadosEmp.Telefone);

                    // The operation description is "Venda", or "Outras Saídas" when outrassaidas
                    // is set.
                    var tpNota = "Venda";
                    if (outrassaidas)
                        tpNota = "Outras Saídas";

                    // The header carries the state code, series, the number chosen above and the
                    // emission timestamp. Model 65 adds the value 5, and other models pass null in
                    // that position.
                    docDFe.OBJ02_IniciarDadosNFe(
                              codIBGEUfOrigem,
                              tpNota,
                              nSerie,
                              nNF,
                              dataempresa,
                              null,
                              Convert.ToInt32(dadosEmp.CodMunicipio),
                              1, 1, 1, 1, 0, 1, modelo == 65 ? 5 : (int?)null,
                              null,
                              null);

                    retorno = docDFe.RetornoM;

                    var indIEDest = 1;

                    if (string.IsNullOrWhiteSpace(pedido.IE))
                        indIEDest = 9;
                    else if (pedido.IE.ToUpper() == "ISENTO")
                        indIEDest = 2;
                    else
                        indIEDest = pedido.IE != null && !string.IsNullOrEmpty(pedido.IE) ? 1 : 9;

                    indIEDest = 9;

                    // A document longer than 11 characters is treated as a CNPJ and anything else
                    // as a CPF. A null CPFCNPJ makes the comparison false and leaves cpf null.
                    var cpf = string.Empty;
                    var cnpj = string.Empty;

                    if (cupom.CPFCNPJ?.Length > 11)
                        cnpj = cupom.CPFCNPJ;
                    else
                        cpf = cupom.CPFCNPJ;

                    // Without a customer document no recipient block is added, so the note is
                    // issued without an identified consumer.
                    if (!string.IsNullOrWhiteSpace(cupom.CPFCNPJ))
                    {
                        // The recipient address comes from the comma-split Endereco and uses
                        // positions 0 to 4. An address with fewer than five comma parts leaves the
                        // missing ones null.
                        docDFe.OBJ03_IniciarDadosDestinatario(
                                      cupom.CPFCNPJ.Length > 11,
                                      cnpj,
                                      cpf,
                                      cupom.Cliente,
                                      indIEDest,
                                      string.Empty,
                                      string.Empty,
                                      endArray[0]?.ToUpper(),
                                      endArray[1]?.ToUpper(),
                                      endArray[2]?.ToUpper(),
                                      Convert.ToInt32(pedido.CodMunicipio),
                                      endArray[3]?.ToUpper(),
                                      endArray[4]?.ToUpper(),
                                      pedido.Cep,
                                      "",
                                      "",
                                      "");

                        retorno = docDFe.RetornoM;
                    }

                    #endregion

                    #region produtos e serviços

                    // The sum of item totals is used twice in the ICMS totals block, once as the
                    // products total and once as the note total.
                    decimal nValorAdicional = cupom.Itens.Sum(x => x.Total);

                    // Running totals for the totals block. valIcmsSN collects the base of fully
                    // taxed items, icmsTrib their ICMS, and valorIcms the retained monophasic
                    // amounts. remICMSRet holds only the current item's amount.
                    decimal valIcmsSN = 0;
                    decimal icmsTrib = 0;
                    decimal valorIcms = 0;
                    decimal remICMSRet = 0;

                    // Each item adds its product block, then its ICMS block, then COFINS and PIS.
                    // The tax calls apply to the product added just before them, so this order
                    // must stay.
                    foreach (var item in cupom.Itens)
                    {
                        // Items with these two CFOPs take the fuel path, and their CFOP is
                        // rewritten in place on the product. Outras saídas has the highest
                        // priority, then consumidorFinal, and otherwise 5655.
                        if (item.Produto.CFOP == "5656" ||
                            item.Produto.CFOP == "5655")
                        {
                            if (outrassaidas)
                                item.Produto.CFOP = "5949";
                            else if (consumidorFinal)
                                item.Produto.CFOP = "5656";
                            else
                                item.Produto.CFOP = "5655";

                            #region combustivel

                            // The state split list is built only for the listed ANP codes. Other
                            // fuel-path items pass null.
                            List<Tuple<int, int, decimal>> listaDeCombustiveis = null;

                            if (item.Produto?.CodANP == "210203001" ||
                                 item.Produto?.CodANP == "210203003" || item.Produto?.CodANP == "210203004" ||
                                 item.Produto?.CodANP == "210203005" ||
                                 item.Produto?.CodANP == "820101001")

                            {
                                listaDeCombustiveis = new List<Tuple<int, int, decimal>>();
                                // When both states match, the whole quantity is attributed to the
                                // origin state at 100.
                                if (codIBGEUfOrigem == codIBGEUfDestino)
                                {
                                    //origem é igual a destino 100% 
                                    listaDeCombustiveis.Add(new Tuple<int, int, decimal>(0, codIBGEUfOrigem, 100m));
                                }
                                else
                                {
                                    // origens MG SP RJ PR SC RS
                                    if (codIBGEUfOrigem == 31 || codIBGEUfOrigem == 35 || codIBGEUfOrigem == 41 ||
                                        codIBGEUfOrigem == 33 || codIBGEUfOrigem == 43 || codIBGEUfOrigem == 42)
                                    {
                                        //faz split origem 38,89 destino 61,11
                                        listaDeCombustiveis.Add(new Tuple<int, int, decimal>(0, codIBGEUfOrigem, 38.89m));
                                        // For example, origin 35 and destination 33 fall into this
                                        // branch and give 38.89 to state 35 and 61.11 to state 33.
                                        listaDeCombustiveis.Add(new Tuple<int, int, decimal>(0, codIBGEUfDestino, 61.11m));
                                    }
                                    else
                                    {
                                        //faz split origem 66,67 destino 33,33
                                        listaDeCombustiveis.Add(new Tuple<int, int, decimal>(0, codIBGEUfOrigem, 66.67m));
                                        // Any origin not in the list above, sending to a different
                                        // state, gives 66.67 to the origin and 33.33 to the
                                        // destination.
                                        listaDeCombustiveis.Add(new Tuple<int, int, decimal>(0, codIBGEUfDestino, 33.33m));
                                    }
                                }
                            }

                            #endregion

                            // The flag is overwritten for every item. After the loop it holds the
                            // value for the last item, and the value passed in by the caller is
                            // replaced as soon as the loop runs.
                            opCombustivel = true;
                            // The fuel overload adds ANP data, the gas percentages and the state
                            // split. It also passes endArray[4] in the position after vPart.
                            docDFe.OBJ04_AdicionarProduto(
                                item.CodigoProduto.ToString(),
                                item.Produto.cEAN,
                                item.Produto.Produto,
                                item.Produto.NCM,
                                item.Produto.CFOP,
                                item.Produto.UN,
                                item.Qtde,
                                item.Valor,
                                item.Total,
                                item.Produto.cEANTrib,
                                item.Produto.UNTrib,
                                item.Qtde,
                                item.Valor,
                                vendaContador, "", "", item.Produto.CEST,
                                null,
                                null, null, null, null,
                                item.Produto.CodANP,
                                item.Produto.DescricaoAnp,
                                item.Produto.pGLP,
                                item.Produto.pGNn,
                                item.Produto.pGNi,
                                item.Produto.vPart,

                                endArray[4]?.ToUpper(),
                                null, null, null,
                                null, null, null,
                                null, null, null,
                                null, null, null,
                                listaDeCombustiveis);

                        }
                        else
                        {
                            #region operação normal

                            // Non-fuel items clear the flag, which sends CST "060" to the plain
                            // OBJ05_ICMS60 branch below.
                            opCombustivel = false;
                            // The short overload sends only the product, quantity, price, totals,
                            // counter and CEST.
                            docDFe.OBJ04_AdicionarProduto(
                                item.CodigoProduto.ToString(),
                                item.Produto.cEAN,
                                item.Produto.Produto,
                                item.Produto.NCM,
                                item.Produto.CFOP,
                                item.Produto.UN,
                                item.Qtde,
                                item.Valor,
                                item.Total,
                                item.Produto.cEANTrib,
                                item.Produto.UNTrib,
                                item.Qtde,
                                item.Valor,
                                vendaContador, "", "", item.Produto.CEST);

                            #endregion
                        }

                        retorno = docDFe.RetornoM;
                        #region impostos

                        // The first character of the CST is passed as the origin, so "0500" gives
                        // 0.
                        if (item.Produto.ICMSCst == "0500")
                        {
                            docDFe.OBJ05_ICMSSN500(
                                Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1))
                            );
                        }
                        else if (item.Produto.ICMSCst == "061")
                        {
                            // Without a positive ad rem rate, the monophasic group is sent with
                            // zero rate, amount and third value.
                            if (item.Produto.adRemICMSRet <= 0)
                            {
                                docDFe.OBJ05_ICMS61(
                                    Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                    decimal.Zero,
                                    decimal.Zero,
                                    decimal.Zero
                                );
                            }
                            else
                            {
                                // Quantity times ad rem rate, rounded to two places. For example,
                                // 10 × 1.2345 = 12.345, and Math.Round's default to-even rounding
                                // gives 12.34.
                                remICMSRet = Math.Round(item.Qtde * item.Produto.adRemICMSRet, 2);
                                // The retained amount is added to valorIcms, which goes into the
                                // last argument of OBJ11_ICMSTot.
                                valorIcms += remICMSRet;

                                docDFe.OBJ05_ICMS61(
                                   Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                   item.Produto.adRemICMSRet,
                                   remICMSRet,
                                   decimal.Zero
                                );
                            }

                            // Set on every "061" item. Its value is the same each time, so only
                            // its presence matters.
                            msgObsSefaz = "ICMS monofasico sobre combustiveis cobrado anteriormente conforme convenio ICMS 199/2022.";
                        }
                        else if (item.Produto.ICMSCst == "000")//tributado integralmente
                        {
                            // ICMS is the rate times the item total over 100. For example, 18 ×
                            // 50.00 / 100 = 9.00.
                            var icmsTrib1 = item.Produto.ICMSAliquota * item.Total / 100;
                            // The item total is added to the base accumulator and the computed
                            // ICMS to the tax accumulator.
                            valIcmsSN += item.Total;
                            icmsTrib += icmsTrib1;

                            docDFe.OBJ05_ICMS00(
                                Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                3,
                                item.Total,
                                item.Produto.ICMSAliquota,
                                icmsTrib1);

                        }
                        else if (item.Produto.ICMSCst == "040" ||
                                 item.Produto.ICMSCst == "041" ||
                                 item.Produto.ICMSCst == "050")
                        {
                            // The CST is split into origin and the remaining two digits. For
                            // example, "041" gives 0 and "41".
                            docDFe.OBJ05_ICMS40(
                                Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                item.Produto.ICMSCst.Substring(1, 2),
                                null,
                                null
                            );
                        }
                        else if (item.Produto.ICMSCst == "060" && !opCombustivel)
                        {
                            // Non-fuel "060" sends only the origin digit, with every other field
                            // null.
                            docDFe.OBJ05_ICMS60(
                             Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null
                           );
                        }
                        else if (item.Produto.ICMSCst == "060" && opCombustivel)
                        {
                            // Fuel "060" is sent through the ST group with the item total and zero
                            // values. new decimal(0, 0, 0, false, 2) is zero with two decimal
                            // places, 0.00.
                            docDFe.OBJ05_ICMSST(
                               Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                               item.Produto.ICMSCst.Substring(1, 2),
                               item.Total,
                               decimal.Zero,
                               new decimal(0, 0, 0, false, 2),
                               new decimal(0, 0, 0, false, 2),
                               null,
                               null
                          );
                        }
                        else
                        {
                            // Every CST not matched above goes through the same ST call. A null
                            // CST would already have failed at the first comparison's Substring
                            // call in the branches above, and an empty one throws here on
                            // Substring.
                            docDFe.OBJ05_ICMSST(
                                Convert.ToInt32(item.Produto.ICMSCst.Substring(0, 1)),
                                item.Produto.ICMSCst.Substring(1, 2),
                                item.Total,
                                decimal.Zero,
                                new decimal(0, 0, 0, false, 2),
                                new decimal(0, 0, 0, false, 2),
                                null,
                                null
                            );
                        }

                        retorno = docDFe.RetornoM;

                        // COFINS and PIS are sent with the same code "04" for every item, whatever
                        // its CST or CFOP.
                        docDFe.OBJ06_COFINSNT("04");

                        retorno = docDFe.RetornoM;

                        docDFe.OBJ09_PISNT("04");
                        retorno = docDFe.RetornoM;

                        #endregion
                    }

                    #endregion

                    // Closes the items with the accumulated totals. For one fully taxed item of
                    // 50.00 at 18%, this sends a base of 50.00, ICMS of 9.00 and 50.00 in both
                    // total positions.
                    docDFe.OBJ11_ICMSTot(
                        valIcmsSN,
                        icmsTrib,
                        0, 0, 0, 0, 0, 0,
                        nValorAdicional,
                        0, 0, 0, 0, 0, 0, 0, 0, 0,
                        nValorAdicional,
                        0,
                        null, null, null,
                        0, 0, 0, 0, 0,
                        valorIcms
                        );

                    retorno = docDFe.RetornoM;

                    // Transport is always sent with the code 9 and empty carrier fields.
                    docDFe.OBJ12_Transporta(9, "", "", "", "", "", "", "");

                    retorno = docDFe.RetornoM;

                    // The technical responsible block is added only when the company's UF is one
                    // of these six states. ToUpper accepts a lowercase UF.
                    if (new List<String>() { "SC", "MS", "PR", "TO", "AM", "PE" }.Contains(dadosEmp.Uf.ToUpper()))
                    {
                        docDFe.OBJ23_1_NOVO_ResponsavelTecnico(
                                    cnpj: "11222333000181",
                                    xContato: "Contato Responsavel",
                                    email: "contato@responsavel.example",
                                    fone: "11900000000");

                        retorno = docDFe.RetornoM;
                    }

                    #region FORMAS DE PAGAMENTO

                    // Payments must be added after the totals and before the additional
                    // information, using the object StartObj built above.
                    PrepararFormaPagamentoNFCe(cupom);
                    retorno = docDFe.RetornoM;

                    #endregion

                    #region adiciona impostos RICMS-SP

                    // The approximate tax amounts come from the local IBPT table and become the
                    // start of the additional information text.
                    var leiTransImpo = CalcularLeiDoImposto(cupom.Itens);
                    string tributos = string.Empty;
                    if (leiTransImpo != null)
                    {
                        tributos = "Valor Aprox. dos Tributos ";

                        // Each part is added only when its amount is positive. The municipal part
                        // ends in its own full stop before the fixed ". Fonte IBPT." suffix.
                        if (leiTransImpo.Item1 > 0)
                        {
                            tributos += "R$ " + FuncoesApoioU.Truncar(leiTransImpo.Item1, 2) + " Federal";
                        }

                        if (leiTransImpo.Item2 > 0)
                        {
                            tributos += " e R$ " + FuncoesApoioU.Truncar(leiTransImpo.Item2, 2) + " Estadual";
                        }

                        if (leiTransImpo.Item3 > 0)
                        {
                            tributos += " e R$ " + FuncoesApoioU.Truncar(leiTransImpo.Item3, 2) + " Municipal.";
                        }

                        tributos += ". Fonte IBPT.";
                    }

                    // Fuel notes add the monophasic message unless outrassaidas is set. The
                    // consumidorFinal and default branches write the same text. The order number
                    // is always added last.
                    if (opCombustivel)
                    {
                        if (outrassaidas)
                            docDFe.OBJ20_InfAdic("", tributos + "Pedido: " + cupom.Pedido);
                        else if (consumidorFinal)
                            docDFe.OBJ20_InfAdic("", msgObsSefaz + " " + tributos + "Pedido: " + cupom.Pedido);
                        else
                            docDFe.OBJ20_InfAdic("", msgObsSefaz + " " + tributos + "Pedido: " + cupom.Pedido);
                    }
                    else
                    {
                        docDFe.OBJ20_InfAdic("", tributos + "Pedido: " + cupom.Pedido);
                    }

                    retorno = docDFe.RetornoM;
                    #endregion

                    if (vendaContador > 1)
                    {
                        docDFe.OBJ02_IniciarDadosNFe(
                                   codIBGEUfOrigem,
                                   tpNota,
                                   nSerie,
                                   nNF,
                                   dataempresa,
                                   null,
                                   Convert.ToInt32(dadosEmp.CodMunicipio),
                                   1, 1, 1, 6, null, 1, null,
                                   null,
                                   null);
                    }

                    // The QR code URL step runs only for model 65 and comes right before sending.
                    if (modelo == 65)
                        docDFe.OBJ23_2_NOVO_UrlQRCode();

                    // Sends the built note. The reply is read from RetornoM afterwards.
                    await docDFe.FNC01_EmitirAsync();

                    retorno = docDFe.RetornoM;

                    // The reply from the send step is kept, because later cancel or void calls
                    // overwrite retorno and the error messages still report the original error.
                    var retornoError = retorno;

                    // The coupon is numbered before the result checks, so the records saved in
                    // every rejection branch carry the model, series and number that were tried.
                    cupom.Modelo = modelo;
                    cupom.Serie = nSerie;
                    cupom.Numero = nNF;

                    // A transport-level failure throws before UpdateNumeroFiscal runs, so the
                    // local numbering is not advanced.
                    if (retorno.Codigo != "1")
                        throw new ArgumentException("Ocorreu um erro durante a transmissão da NFCe.\n" + retorno.Descricao + ".\nTente novamente em alguns minutos!");

                    // The number is recorded locally once the service has received the note, even
                    // if the note turns out to be rejected below. A rejected number is therefore
                    // not offered again.
                    await App.Database.UpdateNumeroFiscal(nNF, modelo, nSerie);

                    Situacao situacao = new Situacao();

                    // The situation is taken from the first document's event when the reply has
                    // any documents.
                    if (retorno.MensagemItem.Documentos?.Count() > 0)
                        situacao = retorno.MensagemItem.Documentos[0]?.Documento.RetEvento.Situacao;

                    #region cancelar e emite novamente

                    // For these three message codes the note is cancelled right away. The coupon
                    // is saved with the cancel status and exported, and the method throws, so no
                    // DANFE is printed.
                    if (retorno.MensagemItem.Codigo == "108" || retorno.MensagemItem.Codigo == "109" || retorno.MensagemItem.Codigo == "111")
                    {
                        await docDFe.FNC05_CancelarNotaAsync(nSerie, nNF, "Operacao nao realizada");
                        retorno = docDFe.RetornoM;

                        if (retorno.MensagemItem.Documentos?.Count() > 0)
                            situacao = retorno.MensagemItem.Documentos[0]?.Documento.RetEvento.Situacao;

                        cupom.DataAutorizacao = DateTime.Now;
                        // ParaInt converts the cancel event's status code into the numeric status
                        // stored on the coupon.
                        cupom.NFCeWS2 = ConversoesU.ParaInt(situacao.SitCodigo);

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }

                        // The message combines the order, number and series, the original send
                        // error and the status after cancellation.
                        throw new ArgumentException(string.Format("A Sefaz pode está apresentando instabilidade nesse momento. Impossível imprimir o Danfe.\nTente novamente mais tarde!.\nPedido: {0} NFCe: {1}/{2}\n\nErro:\n{3} - {4}.\n\nStatus do Documento:\n{5} - {6}.", cupom.Pedido, nNF, nSerie, retornoError?.CodigoPrincipal, retornoError?.DescricaoPrincipal, situacao?.SitCodigo, situacao?.SitDescricao));
                    }

                    #endregion

                    #region numeração ja utiliizada

                    // Covers notes that came back with a non-"100" status code. The coupon is
                    // saved with that status and exported, and an exception is thrown, so the
                    // success path below never sees a rejected status.
                    if ((retorno.MensagemItem?.Documentos?.Count == 0 || situacao?.SitCodigo != "100") && situacao.SitCodigo != null)
                    {
                        // Only statuses that Utils classes as rejections get the number voided.
                        // Other codes keep the status first returned.
                        if (new Utils.Utils().VerificandoNotaRejeitada(ConversoesU.ParaInt(situacao.SitCodigo)))
                        {
                            // Voids just this one number with the fixed reason text, then reads
                            // the new status from the void reply.
                            await docDFe.FNC06_InutilizarNumeroAsync(nSerie, nNF, nNF, "Numeracao nao utilizada");
                            retorno = docDFe.RetornoM;
                            if (retorno.MensagemItem.Documentos.Count() > 0)
                                situacao = retorno.MensagemItem.Documentos[0]?.Documento.RetEvento.Situacao;

                            cupom.DataAutorizacao = DateTime.Now;
                        }

                        cupom.NFCeWS2 = ConversoesU.ParaInt(situacao.SitCodigo);

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }

                        throw new ArgumentException(string.Format("Ocorreu um erro durante a transmissão da NFCe.\nPedido: {0} NFCe: {1}/{2}\n\nErro:\n{3} - {4}.\n\nStatus do Documento:\n{5} - {6}.", cupom.Pedido, nNF, nSerie, retornoError?.CodigoPrincipal, retornoError?.DescricaoPrincipal, situacao?.SitCodigo, situacao?.SitDescricao));
                    }

                    #endregion

                    // Message code "173" throws with a request to renew the communication key.
                    // This check runs after the rejection branches, so it only applies to replies
                    // that got past them.
                    if (retorno.MensagemItem.Codigo == "173")
                    {
                        throw new ArgumentException("Chave de Comunicação da NFC-e inválida.\n\nEntre em contato com o suporte e solicite a atualização da chave para continuar emitindo NFC-e.");
                    }

                    // The event result of the first document supplies the access key, protocol and
                    // download links saved on success.
                    RetEvento imp = retorno.MensagemItem.Documentos[0].Documento.RetEvento;

                    cupom.NFCeWS2 = ConversoesU.ParaInt(situacao.SitCodigo);

                    #region SITUAÇÕES

                    // Status "101" marks the coupon cancelled and sets Pedido to "0", then saves,
                    // exports and throws.
                    if (situacao.SitCodigo == "101")
                    {
                        //Cupom Cancelado
                        cupom.Pedido = "0";
                        cupom.NFCeWS2 = 101;
                        cupom.Cancelado = true;

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }


                        throw new ArgumentException("NFCe encontra-se Cancelada!." +
                                         "\nCódigo:" + situacao.SitCodigo +
                                         "\nDescrição: " + situacao.SitDescricao);
                    }
                    else if (situacao.SitCodigo == "102")
                    {
                        // Status "102" sets Pedido to "0" and stores 102, then saves, exports and
                        // throws without setting Cancelado.
                        cupom.Pedido = "0";
                        cupom.NFCeWS2 = 102;

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }

                        //Cupom Inutilizada
                        throw new ArgumentException("NFCe encontra-se Inutilizada!." +
                                        "\nCódigo:" + situacao.SitCodigo +
                                        "\nDescrição: " + situacao.SitDescricao);
                    }
                    else if (situacao.SitCodigo == "110")
                    {
                        //Cupom Denegada
                        cupom.Pedido = "0";
                        // Status "110" is stored with Pedido "0", exported and reported as denied.
                        cupom.NFCeWS2 = 110;

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }

                        throw new ArgumentException("NFCe encontra-se Denegada!." +
                                     "\nCódigo:" + situacao.SitCodigo +
                                     "\nDescrição: " + situacao.SitDescricao);
                    }
                    else if (situacao.SitCodigo != "100" &&
                    situacao.SitCodigo != "110" &&
                    situacao.SitCodigo != "101" &&
                    situacao.SitCodigo != "102")
                    {
                        //Cupom não autorizada
                        cupom.Cancelado = false;
                        cupom.Pedido = "0";
                        cupom.NFCeWS2 = Convert.ToInt32(situacao.SitCodigo);

                        // InutilizarNFe calls StartObj, which replaces docDFe. That is harmless
                        // here only because this branch always throws afterwards. On success the
                        // stored status becomes 102.
                        var result = await InutilizarNFe(nNF, nNF, nSerie, modelo);
                        if (result)
                        {
                            cupom.NFCeWS2 = 102;
                            cupom.DataAutorizacao = DateTime.Now;
                        }

                        await App.Database.SaveCupom(cupom);
                        await App.Database.SaveItens(cupom);

                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }

                        throw new ArgumentException(string.Format("NFCe não Autorizada.\nCódigo: {0}\nDescrição: {1}.\nEntregador: {2}, NFCe: {3}, Série: {4}, Pedido Nº: {5}.",
                            situacao.SitCodigo, situacao.SitDescricao, Models.Global.CodUsuario, nNF, nSerie, pedido.Nota));
                    }

                    #endregion

                    // Only a "100" status reaches this point. The coupon is filled from the event
                    // result and the note the object built.
                    cupom.Chave = imp?.DocChaAcesso;
                    cupom.Protocolo = imp?.DocProtocolo;
                    cupom.DataAutorizacao = Convert.ToDateTime(imp?.DocDhAut);
                    cupom.TipoEmissao = docDFe.nfe.infNFe.ide.tpEmis;
                    cupom.UrlPDF = imp?.DocPDFDownload;
                    cupom.UrlXML = imp?.DocXMLDownload;
                    // The CDATA wrapper around the QR code is removed, so the stored URL is plain
                    // text.
                    cupom.QrCodeUrl = docDFe.nfe.infNFeSupl?.qrCode?.Replace("<![CDATA[", "").Replace("]]>", "");

                    ExibirDialog.Show("Gravando Informações. Aguarde...\n\nEtapa 2 de 3");

                    // The coupon header and its items are saved as two separate calls, in that
                    // order, in every branch.
                    await App.Database.SaveCupom(cupom);
                    await App.Database.SaveItens(cupom);

                    #region enviar para nuvem

                    // Export errors are swallowed here, so a sync failure after a successful
                    // authorisation still lets the DANFE print.
                    try
                    {
                        if (Conectivity.Isconected())
                        {
                            var dadosFiscaisService = new DadosFiscaisService();
                            await dadosFiscaisService.ExportarDadosFiscais(new List<CupomModel>() { cupom }, modelo == 65 ? "NFCe" : "NFe");
                        }
                    }
                    catch (Exception) { }

                    #endregion

                    ExibirDialog.Show("Imprimindo DANFE. Aguarde...\n\nEtapa 3 de 3");

                    // Printing is the last step. A printer error now throws after the note is
                    // already authorised, saved and numbered.
                    await GerenciaImpressao.ConectarAsync(Models.Global.NomeImpressora, Models.Global.TipoImpressora);

                    await ImpressaoEscPos.ImprimirDanfeAsync(docDFe, false);

                    await ImpressaoEscPos.ImprimirLinhaAsync();
                    await ImpressaoEscPos.ImprimirQuebraAsync(1);

                    await GerenciaImpressao.FecharAsync();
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
            catch (Exception)
            {
                throw;
            }

            // On success this is the reply from FNC01_EmitirAsync, since no later call reassigns
            // retorno on this path.
            return retorno;
        }

        /// <summary>
        /// Adds the payment groups to the current note. With no MeioPagamento JSON, one payment
        /// covers the sum of all item totals using FormaPagto. Otherwise, one payment is added for
        /// each JSON entry with its own value and description.
        /// </summary>
        private static void PrepararFormaPagamentoNFCe(CupomModel cupom)
        {
            string tipoPg = "";
            decimal valorPago = 0;

            // A null or empty MeioPagamento means the single-payment form. A null FormaPagto then
            // throws at the first ToUpper.
            if (string.IsNullOrEmpty(cupom.MeioPagamento))
            {
                valorPago = cupom.Itens.Sum(x => x.Total);

                tipoPg = cupom.FormaPagto;

                // The first match wins, in the order of the checks. For example, "CARTAO DE
                // DEBITO" matches DEBITO before CARTAO and gets "04". The three exact-name wallets
                // come after the substring checks, and anything unmatched gets "01".
                if (tipoPg.ToUpper().Contains("BOLET"))
                    docDFe.OBJ19_Pag(
                    0,
                    "15",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper().Contains("NOTA"))
                    docDFe.OBJ19_Pag(
                    0,
                    "05",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper().Contains("CHEQUE"))
                    docDFe.OBJ19_Pag(
                    0,
                    "02",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper().Contains("PIX"))
                    docDFe.OBJ19_Pag(
                    2,
                    "17",
                    valorPago,
                    0,
                    null, "99", null, null);
                else if (tipoPg.ToUpper().Contains("TRANSFERÊNCIA") || tipoPg.ToUpper().Contains("TRANSFERENCIA"))
                    docDFe.OBJ19_Pag(
                    2,
                    "18",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper().Contains("DEBITO") || tipoPg.ToUpper().Contains("DÉBITO"))
                    docDFe.OBJ19_Pag(
                    2,
                    "04",
                    valorPago,
                    null,
                    null, "99", null, "");
                else if (tipoPg.ToUpper().Contains("CREDITO") || tipoPg.ToUpper().Contains("CRÉDITO") || tipoPg.ToUpper().Contains("CARTAO"))
                    docDFe.OBJ19_Pag(
                    2,
                    "03",
                    valorPago,
                    null,
                    null, "99", null, "");
                else if (tipoPg.ToUpper() == "AME")
                    docDFe.OBJ19_Pag(
                    0,
                    "18",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper() == "PICPAY")
                    docDFe.OBJ19_Pag(
                    0,
                    "18",
                    valorPago,
                    0,
                    null, null, null, "");
                else if (tipoPg.ToUpper() == "MERCADOPAGO")
                    docDFe.OBJ19_Pag(
                    0,
                    "18",
                    valorPago,
                    0,
                    null, null, null, "");
                else
                    docDFe.OBJ19_Pag(
                    0,
                    "01",
                    valorPago,
                    0,
                    null, null, null, "");
            }
            else
            {
                // The JSON must hold a list of MeioPagtoValores. Each entry's Valor and Descricao
                // go through the same chain of checks as the single-payment case.
                var mp = JsonConvert.DeserializeObject<List<MeioPagtoValores>>(cupom.MeioPagamento);
                foreach (var item in mp)
                {
                    // Values are sent as stored, so the payments only add up to the note total if
                    // the JSON values do.
                    valorPago = item.Valor;
                    tipoPg = item.Descricao;

                    if (tipoPg.ToUpper().Contains("BOLET"))
                        docDFe.OBJ19_Pag(
                        0,
                        "15",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper().Contains("NOTA"))
                        docDFe.OBJ19_Pag(
                        0,
                        "05",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper().Contains("CHEQUE"))
                        docDFe.OBJ19_Pag(
                        0,
                        "02",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper().Contains("PIX"))
                        docDFe.OBJ19_Pag(
                        2,
                        "17",
                        valorPago,
                        0,
                        null, "99", null, null);
                    else if (tipoPg.ToUpper().Contains("TRANSFERÊNCIA") || tipoPg.ToUpper().Contains("TRANSFERENCIA"))
                        docDFe.OBJ19_Pag(
                        2,
                        "18",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper().Contains("DEBITO") || tipoPg.ToUpper().Contains("DÉBITO"))
                        docDFe.OBJ19_Pag(
                        2,
                        "04",
                        valorPago,
                        null,
                        null, "99", null, "");
                    else if (tipoPg.ToUpper().Contains("CREDITO") || tipoPg.ToUpper().Contains("CRÉDITO") || tipoPg.ToUpper().Contains("CARTAO"))
                        docDFe.OBJ19_Pag(
                        2,
                        "03",
                        valorPago,
                        null,
                        null, "99", null, "");
                    else if (tipoPg.ToUpper() == "AME")
                        docDFe.OBJ19_Pag(
                        0,
                        "18",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper() == "PICPAY")
                        docDFe.OBJ19_Pag(
                        0,
                        "18",
                        valorPago,
                        0,
                        null, null, null, "");
                    else if (tipoPg.ToUpper() == "MERCADOPAGO")
                        docDFe.OBJ19_Pag(
                        0,
                        "18",
                        valorPago,
                        0,
                        null, null, null, "");
                    else
                        docDFe.OBJ19_Pag(
                        0,
                        "01",
                        valorPago,
                        0,
                        null, null, null, "");
                }
            }
        }

        /// <summary>
        /// Sums approximate federal, state and municipal taxes for the items from TabelaIBPT.csv in
        /// the app folder, matching each item's NCM against the first column. It returns the three
        /// sums and the last non-empty table key, or zeros and an empty key when the file does not
        /// exist.
        /// </summary>
        public static Tuple<decimal, decimal, decimal, string> CalcularLeiDoImposto(List<CupomItens> itens)
        {
            try
            {
                decimal valorImpNacional = 0;
                decimal valorImpEstadual = 0;
                decimal valorImpMunicipal = 0;
                string chaveTabIBPT = "";

                // The table is read from Global.PathArquivosApp, so its location depends on that
                // path being set before the call.
                string ArqCSV = System.IO.Path.Combine(Models.Global.PathArquivosApp, "TabelaIBPT.csv");

                // A missing file returns zeros without an exception. EmitirNFe still builds its
                // tax text in that case.
                if (System.IO.File.Exists(ArqCSV))
                {
                    // The whole file is read and split again for each item, and only the first row
                    // whose first field equals the NCM is used.
                    foreach (CupomItens item in itens)
                    {
                        // OBS: Alguns NCM acabam retornando mais de um resultado, para produtos iguais
                        string[] strConsulta = System.IO.File.ReadAllLines(ArqCSV).
                            Select(a => a.Split(';')).
                            Where(x => x[0].Equals(item.Produto.NCM)).
                            FirstOrDefault();


                        // Items whose NCM has no row add nothing. A matching row with fewer than
                        // twelve fields throws when column 11 is read.
                        if (strConsulta != null)
                        {
                            // Columns 4, 6 and 7 are percentages applied to the item total. For
                            // example, a total of 200 with 13.45 in column 4 adds 200 / 100 ×
                            // 13.45 = 26.90 to the federal sum.
                            if (!string.IsNullOrEmpty(strConsulta[4]))
                                valorImpNacional += (item.Total / 100) * ConversoesU.ParaDec(strConsulta[4]);

                            if (!string.IsNullOrEmpty(strConsulta[6]))
                                valorImpEstadual += (item.Total / 100) * ConversoesU.ParaDec(strConsulta[6]);

                            if (!string.IsNullOrEmpty(strConsulta[7]))
                                valorImpMunicipal += (item.Total / 100) * ConversoesU.ParaDec(strConsulta[7]);

                            // The key from the last matching item with a non-empty column 11
                            // overwrites earlier ones.
                            if (!string.IsNullOrEmpty(strConsulta[11]))
                                chaveTabIBPT = strConsulta[11];
                        }
                    }
                }

                return new Tuple<decimal, decimal, decimal, string>(valorImpNacional, valorImpEstadual, valorImpMunicipal, chaveTabIBPT);
            }
            catch (Exception)
            {
                // File and parsing errors are rethrown unchanged, so EmitirNFe aborts before
                // sending when the table cannot be read.
                throw;
            }
        }
    }
}
