using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.CodeBar;
using DalteLix.Fiscal.Negocio.Impressao.QrCode;
using DalteLix.Fiscal.Util;
using InTheHand.Net.Bluetooth;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalteLix.Fiscal.Negocio.Impressao.EscPos
{
    /// <summary>
    /// All members are static, so there is no instance state; the DANFE layouts share data only
    /// through the static fields below, which every later call reads.
    /// </summary>
    public class ImpressaoEscPos
    {
        /// <summary>
        /// Paper width that Traco, TracoLinhaPontilhada and the NFC-e layouts branch on. It keeps
        /// the i80mm default until ImprimirDanfeAsync copies GerenciaImpressao.TipoImpressora, and
        /// nothing resets it afterwards, so the generic print methods use whatever width the most
        /// recent DANFE call left here.
        /// </summary>
        static EnumeradoresU.Impressora Impressora { get; set; } = EnumeradoresU.Impressora.i80mm;
        /// <summary>
        /// QR code size passed to GerenciaQrCode for the NFC-e; ImprimirDanfeAsync replaces the
        /// ExtraGrande default with the configured size, or with Normal when no configuration is
        /// available.
        /// </summary>
        static EnumeradoresU.QrCodeTamanho QrCodeTamanho { get; set; } = EnumeradoresU.QrCodeTamanho.ExtraGrande;
        /// <summary>
        /// When true, a model 55 print that is not a cancellation produces the short receipt slip
        /// instead of the full simplified DANFE; it is overwritten on every ImprimirDanfeAsync
        /// call.
        /// </summary>
        static bool ImprimeRecibo { get; set; } = false;
        /// <summary>
        /// Integration object of the document being printed. The private DANFE methods read the nfe
        /// model and the RetornoM response from here instead of taking parameters, so they depend
        /// on ImprimirDanfeAsync having assigned it first.
        /// </summary>
        private static GerenciaIntegracaoDFe GerenciaIntegracaoDFe;

        /// <summary>
        /// Prints the DANFE of the document held by gerenciaIntegracaoDFe. The connection is
        /// verified before any static field changes, so a failed check leaves the previous state
        /// untouched. Model 55 goes to the NF-e layouts and is refused on a 58 mm printer, model 65
        /// goes to the NFC-e layouts, and any other model throws. imprimirRecibo only influences
        /// the model 55 path.
        /// </summary>
        public static async Task ImprimirDanfeAsync(GerenciaIntegracaoDFe gerenciaIntegracaoDFe, bool imprimirRecibo = false)
        {
            try
            {
                await VerificarBluetooth();

                GerenciaIntegracaoDFe = gerenciaIntegracaoDFe;
                Impressora = GerenciaImpressao.TipoImpressora;
                // The QR size falls back to Normal when either the integration object or its
                // Configuracoes is null; otherwise the configured QrCodeTamanho is used.
                QrCodeTamanho = GerenciaIntegracaoDFe == null ? EnumeradoresU.QrCodeTamanho.Normal : GerenciaIntegracaoDFe.Configuracoes == null ? EnumeradoresU.QrCodeTamanho.Normal : GerenciaIntegracaoDFe.Configuracoes.QrCodeTamanho;
                ImprimeRecibo = imprimirRecibo;
                // The 58 mm check happens only in the model 55 branch, so the NFC-e is printed on
                // both widths.
                if (GerenciaIntegracaoDFe.nfe.infNFe.ide.mod == 55)
                {
                    // The simplified NF-e layout is refused on the narrow paper here, before any
                    // byte has been sent to the printer.
                    if (Impressora == EnumeradoresU.Impressora.i58mm) throw new Exception("Não é possível a impressão da NF-e para a impressora 58mm");
                    await ImprimirNFe();
                }
                else if (GerenciaIntegracaoDFe.nfe.infNFe.ide.mod == 65)
                {
                    await ImprimirNFCe();
                }
                else
                    throw new Exception("Não é possível a impressão da NF-e para a impressora 58mm");

            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        /// <summary>
        /// Renders the boleto into a pair of images with GerenciaImagemBoleto and prints them as
        /// raster graphics. Item1 is always printed; Item2 only when recibo is true. Each image
        /// goes through Imprimir, whose stream begins with ESC @, so text modes set before it are
        /// cleared by the printer.
        /// </summary>
        public static async Task ImprimirBoletoAsync(Modelo.Boleto boleto, bool recibo = false)
        {
            try
            {
                await VerificarBluetooth();

                Tuple<SKBitmap, SKBitmap> imgBoleto = await new Negocio.Impressao.Boleto.GerenciaImagemBoleto().GerarImagemBoletoAsync(boleto);
                await Imprimir(imgBoleto.Item1);

                if (recibo)
                    await Imprimir(imgBoleto.Item2);
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #region DANFE - Nota Fiscal e Canceladas
        /// <summary>
        /// Routes a model 55 print by RetornoM.TipoComunicacao: Nenhuma aborts with an exception,
        /// Cancelamento prints the cancellation slip regardless of ImprimeRecibo, and any other
        /// type prints either the receipt slip or the full simplified DANFE depending on
        /// ImprimeRecibo.
        /// </summary>
        private static async Task ImprimirNFe()
        {
            try
            {
                if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao == EnumeradoresU.TipoComunicacao.Nenhuma)
                    throw new Exception("Não foi identificado o tipo de comunicação com a receita");

                if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao == EnumeradoresU.TipoComunicacao.Cancelamento)
                    await ImprimirCancelamentoNFe();
                else
                {
                    if (ImprimeRecibo)
                        await ImprimirReciboNFe();
                    else
                        await ImprimirNFeEmitida();
                }
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// Prints a short slip in which the recipient acknowledges the goods of the NF-e, with
        /// blank fields for the recipient's identification and the date of receipt filled in by
        /// hand.
        /// </summary>
        private static async Task ImprimirReciboNFe()
        {
            try
            {
                // These guards accept only a response whose Codigo is "1", whose message Codigo is
                // "100" and whose first document carries a RetConsulta; anything else aborts
                // before a single byte is printed, using the response's own description as the
                // message where one exists.
                if (GerenciaIntegracaoDFe.RetornoM.Codigo != "1") throw new Exception(GerenciaIntegracaoDFe.RetornoM.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Codigo != "100") throw new Exception(GerenciaIntegracaoDFe.RetornoM.MensagemItem.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count == 0) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetConsulta == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");

                Documento doc = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento;
                await FonteNormal();

                string empresaEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome;
                string numeroNFe = GerenciaIntegracaoDFe.nfe.infNFe.ide.nNF.ToString();
                string serieNFe = GerenciaIntegracaoDFe.nfe.infNFe.ide.serie.ToString();
                string destinatario = GerenciaIntegracaoDFe.nfe.infNFe.dest.xNome;
                // vNF passes through Truncar(2) and is formatted with N2, whose thousands and
                // decimal separators follow the current culture; under pt-BR a value of 1234.5
                // would read 1.234,50.
                string valorNota = GerenciaIntegracaoDFe.nfe.infNFe.total.ICMSTot.vNF.Truncar(2).ToString("N2");

                // EspacoPadrao and Esquerda set line spacing and alignment at the start, so the
                // slip does not inherit modes left by an earlier job.
                await EspacoPadrao();
                await Esquerda();
                await Quebra(1);

                // The title block is centred and bold; alignment returns to left before the body
                // text.
                await Centralizar();
                await Negritar(true);
                await Escrever("Recibo de NF-e");
                await Negritar(false);
                await Quebra(1);
                await Escrever("Numero: ");
                await Escrever(numeroNFe);
                await Escrever(", Serie: ");
                await Escrever(serieNFe);
                await Quebra(1);
                // Traco writes its own newline, so no Quebra is needed after a separator here or
                // anywhere else in the layouts.
                await Traco();

                await Esquerda();
                await Negritar(true);
                await Escrever("Recebemos de ");
                await Negritar(false);
                await Escrever(empresaEmissor);
                await Escrever(" os produtos constantes da nota fiscal indicada acima.");
                await Quebra(1);
                await Negritar(true);
                await Escrever("Destinatario: ");
                await Negritar(false);
                await Escrever(destinatario);
                await Quebra(1);
                await Negritar(true);
                await Escrever("Vlr total nota: ");
                await Negritar(false);
                await Escrever("R$ " + valorNota);
                await Quebra(1);
                await Negritar(true);
                // The label is followed only by a break and a separator, so the printed
                // underscores become the space for the recipient's handwritten identification.
                await Escrever("Identificacao do Recebedor: ");
                await Negritar(false);
                await Quebra(1);
                await Traco();
                await Quebra(1);
                await Negritar(true);
                await Escrever("Data de Recebimento: ");
                await Negritar(false);
                // The three underscore groups form a blank day, month and year field to be
                // completed by hand.
                await Escrever("_______/_______/___________");

                // Encerrar sends only CR LF to finish the last text line; it issues no cut or
                // extra feed command.
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// Prints the NF-e cancellation slip: number, series, access key and cancellation protocol
        /// come from the event response RetEvento, while the emitter's name, documents and address
        /// still come from the nfe model held in GerenciaIntegracaoDFe.
        /// </summary>
        private static async Task ImprimirCancelamentoNFe()
        {
            try
            {
                // Besides the checks of the receipt slip, a cancellation requires RetEvento to
                // exist and its situation code to be "101"; any other situation turns its
                // SitDescricao into the exception message.
                if (GerenciaIntegracaoDFe.RetornoM.Codigo != "1") throw new Exception(GerenciaIntegracaoDFe.RetornoM.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Codigo != "100") throw new Exception(GerenciaIntegracaoDFe.RetornoM.MensagemItem.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count == 0) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.Situacao.SitCodigo != "101") throw new Exception(GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.Situacao.SitDescricao);

                DocumentosItem doc = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0];
                await FonteNormal();
                #region Variaveis locais

                string valor = string.Empty;
                bool cpfCnpj = false;
                string cpfCnpjAux = string.Empty;

                string empresaEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome;
                string cnpjEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper();
                string ieEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper();
                string logradouroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xLgr.ToUpper();
                string bairroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xBairro.ToUpper();
                string cepEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.CEP.ToUpper();
                string municipioEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xMun.ToUpper();
                string ufEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.UF.ToUpper();

                string numeroNFe = doc.Documento.RetEvento.DocNumero;
                string serieNFe = doc.Documento.RetEvento.DocSerie;
                string chaveAcessoAux = doc.Documento.RetEvento.DocChaAcesso;
                string chaveAcesso = string.Empty;
                string protocoloCancelamentoNFe = doc.Documento.RetEvento.DocProtocolo;

                // Groups the access key in blocks of four, each followed by a space: a 44-digit
                // key becomes 11 groups and 55 characters including a trailing space. A key whose
                // length is not a multiple of four ends with a short final group and no trailing
                // space.
                int cont = 0;
                foreach (char num in chaveAcessoAux)
                {
                    cont++;
                    chaveAcesso += num.ToString();
                    if (cont == 4)
                    {
                        chaveAcesso += " ";
                        cont = 0;
                    }
                }
                #endregion

                await EspacoPadrao();
                await Esquerda();
                // Only the emitter name is bold; bold is switched off right after it.
                await Negritar(true);
                await Quebra(1);
                await Escrever(empresaEmissor);
                await Centralizar();
                await Negritar(false);

                await Quebra(2);
                #region Informações do emissor
                // cpfCnpj records whether a CNPJ was printed on this line; with it the IE is
                // padded to end at the right edge, without it the IE starts at the left margin.
                cpfCnpj = false;
                cpfCnpjAux = string.Empty;
                if (!string.IsNullOrEmpty(cnpjEmissor))
                {
                    cpfCnpj = true;
                    cpfCnpjAux = cnpjEmissor;

                    await Escrever("CNPJ:");
                    await Espaco(1);
                    await Escrever(cpfCnpjAux);
                }
                if (!string.IsNullOrEmpty(ieEmissor))
                {
                    if (cpfCnpj)
                    {
                        // The padding right-aligns the IE so the row totals 48 characters:
                        // "CNPJ:", a space, the CNPJ, a space, the padding, "IE:", a space and the
                        // IE. A 14-digit CNPJ gives qtde 23, a 12-character IE then gets 11
                        // padding spaces, and 6 + 14 + 1 + 11 + 4 + 12 = 48. If both values
                        // together exceed the room, Espaco receives a non-positive count and adds
                        // nothing.
                        int qtde = 47 - ("CNPJ: ".Length + cpfCnpjAux.Length + "IE: ".Length);
                        await Espaco(1);
                        await PrepararEspaco(ieEmissor, qtde);
                    }
                    await Escrever("IE:");
                    await Espaco(1);
                    await Escrever(ieEmissor);
                }
                await Quebra(1);
                await Escrever(logradouroEmissor + ", ");
                await Escrever(bairroEmissor + ", ");
                await Escrever(municipioEmissor + " - ");
                await Escrever(ufEmissor);
                #endregion
                await Quebra(1);
                #region Informações da nota
                // Each section heading sits between two separators.
                await Traco();
                await Escrever("Cancelamento NFe");
                await Quebra(1);
                await Traco();
                await Escrever("Numero " + numeroNFe + " Serie " + serieNFe);
                await Quebra(1);
                await Escrever("CHAVE DE ACESSO NFe CANCELADA");
                await Quebra(1);
                // The grouped key is printed bold in the small font: its 55 characters exceed the
                // 48 columns the normal-font rows are built on, but fit the 63 characters per row
                // that the NFC-e item table assumes for the small font. FonteNormal then restores
                // the regular font for the protocol.
                await Negritar(true);
                await FontePequena();
                await Escrever(chaveAcesso);
                await Negritar(false);
                await Quebra(1);
                await FonteNormal();
                await Escrever("Protocolo de Autorizacao de Cancelamento");
                await Quebra(1);
                await Escrever(protocoloCancelamentoNFe);
                await Quebra(1);
                await Traco();
                await Centralizar();
                // TipoEmpresa "0" selects the first footer text and every other value, null
                // included, the second; Configuracoes must be non-null when this runs.
                if (GerenciaIntegracaoDFe.Configuracoes.TipoEmpresa == "0")
                {
                    await Escrever("Nova Software");
                    await Quebra(1);
                    await Escrever("www.novasoftware.example");
                }
                else
                {
                    await Escrever("Nova Software - Sua Revenda Inteligente");
                    await Quebra(1);
                    await Escrever("(00) 0000-0000 / 0800-000-0000");
                }
                #endregion
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// Builds the simplified NF-e DANFE in normal font on the 48-column grid: header with
        /// number and series, barcode of the access key, nature of operation and dates, emitter,
        /// recipient, tax totals, one row per item, carrier and volumes, additional data and
        /// protocol. Apart from the barcode image, everything is text aligned by counting
        /// characters, so changing any label or width shifts every column after it on that row.
        /// </summary>
        private static async Task ImprimirNFeEmitida()
        {
            try
            {
                if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao == EnumeradoresU.TipoComunicacao.Nenhuma)
                    throw new Exception("Não foi identificado o tipo de comunicação com a receita");

                await FonteNormal();

                #region Variaveis locais
                string valor = string.Empty;
                string produto = string.Empty;
                bool cpfCnpj = false;
                string naturezaOperacao = string.Empty;
                string cpfCnpjAux = string.Empty;

                // transp may be null; the carrier section is still printed, with every one of its
                // fields left as an empty string.
                transp transp = GerenciaIntegracaoDFe.nfe.infNFe.transp;
                string freteTexto = string.Empty;
                string xNome_Trans = string.Empty;
                string placa_Trans = string.Empty;
                string ufVeic_Trans = string.Empty;
                string xEnder_Trans = string.Empty;
                string xMun_Trans = string.Empty;
                string ufTransp_Trans = string.Empty;
                string CNPJ_Trans = string.Empty;
                string ie_Transp = string.Empty;

                string qtde_Transp = string.Empty;
                string especie_Transp = string.Empty;
                string marca_Transp = string.Empty;
                string num_Transp = string.Empty;
                string pesoB_Transp = string.Empty;
                string pesoL_Transp = string.Empty;
                #endregion

                #region DANFE SIMPLIFICADO
                await EspacoPadrao();
                await Esquerda();
                await Negritar(true);
                await Quebra(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome);
                await Centralizar();
                await Negritar(false);
                await Quebra(2);
                await Negritar(true);
                // The spaces are hand-counted so that "1-SAIDA", the NF-e number and the series
                // form a right-hand column beside the three title lines.
                await Escrever("DANFE SIMPLIFICADO");
                await Esquerda();
                await Espaco(6);
                await Espaco(5);
                await Escrever("1-SAIDA");
                await Quebra(1);
                await Escrever("DOCUMENTO AUXILIAR DA");
                await Espaco(6);
                await Espaco(2);
                await Escrever("NF-e:");
                await Espaco(2);
                await Negritar(false);
                // D9 zero-pads the number to nine digits, so number 1234 prints as 000001234.
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.ide.nNF.ToString("D9"));
                await Quebra(1);
                await Negritar(true);
                await Escrever("NOTA FISCAL ELETRONICA");
                await Espaco(6);
                await Espaco(1);
                await Escrever("SERIE:");
                await Espaco(1);
                await Negritar(false);

                // amb holds the series, printed with D3 as three digits, so series 1 prints as
                // 001.
                int amb = GerenciaIntegracaoDFe.nfe.infNFe.ide.serie;
                await Escrever(amb.ToString("D3"));
                await Quebra(2);

                #region Codigo de barras
                // Id carries a three-character prefix before the 44-digit access key (the NF-e XML
                // format uses "NFe" followed by the key), so Substring(3) yields the bare key,
                // which is encoded in the barcode and printed as digits beneath it. Id must be at
                // least three characters long.
                SKBitmap imgCodigoBarras = await new GerenciaCodigoBarras().GerarImagemAsync(GerenciaIntegracaoDFe.nfe.infNFe.Id.Substring(3));
                // Imprimir begins its stream with ESC @, the ESC/POS initialisation, so the layout
                // sets bold and, right after, alignment again before continuing with text.
                await Imprimir(imgCodigoBarras);
                await Negritar(false);

                if (imgCodigoBarras != null)
                {
                    await Espaco(1);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.Id.Substring(3));
                    await Quebra(1);
                }
                #endregion
                #region Emissão da nota
                await Esquerda();
                await Traco();
                #region Nat. Operaçao e datas
                valor = string.Empty;

                // qtde = 29 - 14 = 15, so "Emissao:" starts at column 30 and the emission date
                // completes the header row.
                int qtde = 29 - "Nat. Operacao:".Length;

                await Negritar(true);
                await Escrever("Nat. Operacao:");
                await Espaco(qtde);
                await Escrever("Emissao:");
                await Negritar(false);
                await Espaco(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.ide.dhEmi.ToString("dd/MM/yyyy"));
                naturezaOperacao = GerenciaIntegracaoDFe.nfe.infNFe.ide.natOp.ToUpper();

                // The layout reserves 25 columns for the nature of operation; PrepararEspaco pads
                // what was printed to those 25 columns before the exit date label, and the three
                // spaces after it separate the two columns.
                valor = naturezaOperacao.ReduzirTamanho(25);

                await Negritar(false);
                await Espaco(1);
                await Escrever(valor);

                await PrepararEspaco(valor, 25);
                await Espaco(3);

                // A missing exit date is filled with the emission date, and the value is written
                // into the shared nfe model; after this assignment the HasValue test right below
                // always succeeds, so the Saida line is always printed.
                if (!GerenciaIntegracaoDFe.nfe.infNFe.ide.dhSaiEnt.HasValue)
                {
                    GerenciaIntegracaoDFe.nfe.infNFe.ide.dhSaiEnt = GerenciaIntegracaoDFe.nfe.infNFe.ide.dhEmi;
                }

                if (GerenciaIntegracaoDFe.nfe.infNFe.ide.dhSaiEnt.HasValue)
                {
                    await Negritar(true);
                    await Escrever("Saida:");
                    await Negritar(false);
                    await Espaco(3);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.ide.dhSaiEnt.Value.ToString("dd/MM/yyyy"));
                    await Quebra(1);

                    // The second row carries the part of a nature of operation beyond 25
                    // characters, taken from the two-argument ReduzirTamanho overload; shorter
                    // texts leave this slot blank before the time.
                    valor = "";
                    if (naturezaOperacao.Length > 25)
                        valor = naturezaOperacao.ReduzirTamanho(25, naturezaOperacao.Length - 25);

                    await Escrever(valor);

                    await Espaco(4);

                    await PrepararEspaco(valor, 25);
                }
                await Negritar(true);
                await Escrever("Hora:");
                await Espaco(4);
                await Negritar(false);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.ide.dhEmi.ToString("HH:mm:ss"));

                if (!GerenciaIntegracaoDFe.nfe.infNFe.ide.dhSaiEnt.HasValue)
                {
                    await Quebra(1);

                    valor = "";
                    if (naturezaOperacao.Length > 25)
                        valor = naturezaOperacao.ReduzirTamanho(25, naturezaOperacao.Length - 25);
                    await Escrever(valor);
                }
                await Quebra(1);
                await Traco();
                #endregion
                #region Informações do emissor
                await Negritar(true);
                await Escrever("Emissor:");
                await Negritar(false);
                await Quebra(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome.ToUpper());
                await Quebra(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xLgr.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xBairro.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.CEP.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xMun.ToUpper() + " - ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.UF.ToUpper());
                await Quebra(1);
                // The phone is printed only when it has more than 6 characters; fone must be
                // non-null because its Length is read.
                if (GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.fone.Length > 6)
                {
                    await Escrever("Telefone:");
                    await Espaco(1);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.fone.ToUpper());
                    await Quebra(1);
                }
                cpfCnpj = false;
                cpfCnpjAux = string.Empty;
                // ToUpper runs before the emptiness test, so CNPJ and IE must be non-null strings;
                // an empty CNPJ skips its label and lets the IE start at the margin.
                if (!string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper()))
                {
                    cpfCnpj = true;
                    cpfCnpjAux = GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper();
                    await Escrever("CNPJ:");
                    await Espaco(1);
                    await Escrever(cpfCnpjAux);
                }
                if (!string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper()))
                {
                    if (cpfCnpj)
                    {
                        qtde = 47 - ("CNPJ: ".Length + cpfCnpjAux.Length + "IE: ".Length);
                        await Espaco(1);
                        await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper(), qtde);
                    }
                    await Escrever("IE:");
                    await Espaco(1);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper());
                }
                await Quebra(1);
                #endregion
                #region Informações do destinatario
                await Traco();
                await Negritar(true);
                await Escrever("Destinatario:");
                await Espaco(1);
                await Negritar(false);
                await Quebra(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.xNome.ToUpper());
                await Quebra(1);
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest.xLgr.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest.xBairro.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest.CEP.ToUpper() + ", ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest.xMun.ToUpper() + " - ");
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest.UF.ToUpper());
                await Quebra(1);

                cpfCnpjAux = string.Empty;
                // Summing both lengths requires CPF and CNPJ to be non-null. The two are
                // concatenated into one printed value, which reads correctly because only one of
                // them is expected to be filled.
                if (GerenciaIntegracaoDFe.nfe.infNFe.dest.CNPJ.Length + GerenciaIntegracaoDFe.nfe.infNFe.dest.CPF.Length > 0)
                {
                    cpfCnpj = true;
                    cpfCnpjAux = GerenciaIntegracaoDFe.nfe.infNFe.dest.CPF.ToUpper() + GerenciaIntegracaoDFe.nfe.infNFe.dest.CNPJ.ToUpper();
                    await Escrever("CFP/CNPJ:");
                    await Espaco(1);
                    await Escrever(cpfCnpjAux);
                    // Without a recipient IE the line is closed here; with one, the IE is appended
                    // to the same line and its branch ends it.
                    if (string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.dest.IE.ToUpper())) await Quebra(1);
                }
                if (!string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.dest.IE.ToUpper()))
                {
                    if (cpfCnpj)
                    {
                        // Same right-alignment as the emitter row, with the 10-character label
                        // "CFP/CNPJ: " in the sum. An 11-digit CPF and a 9-character IE give qtde
                        // 22 and 13 padding spaces: 10 + 11 + 1 + 13 + 4 + 9 = 48.
                        qtde = 47 - ("CFP/CNPJ: ".Length + cpfCnpjAux.Length + "IE: ".Length);
                        await Espaco(1);
                        await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.dest.IE.ToUpper(), qtde);
                    }
                    await Escrever("IE:");
                    await Espaco(1);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.dest.IE.ToUpper());
                    await Quebra(1);
                }
                #endregion
                #region Totais da nota
                // Every total comes from ICMSTot, passes through Truncar(2), is formatted with N2
                // and is right-aligned by padding it to its column width before it is written.
                total total = GerenciaIntegracaoDFe.nfe.infNFe.total;
                await Traco();
                await Negritar(true);
                // "TOTAL PRODUTOS:" plus 13 spaces fills 28 columns, so "TOTAL NOTA:" begins at
                // column 29, above the second value.
                await Escrever("TOTAL PRODUTOS:");
                await Espaco(13);
                await Escrever("TOTAL NOTA:");
                await Espaco(1);
                await Negritar(false);
                await Quebra(1);
                // Each total is right-aligned in 20 columns with 8 spaces between them, 20 + 8 +
                // 20 = 48; a product total printed as 1.234,56 (8 characters) is preceded by 12
                // spaces.
                await PrepararEspaco(total.ICMSTot.vProd.Truncar(2).ToString("N2"), 20);
                await Escrever(total.ICMSTot.vProd.Truncar(2).ToString("N2"));
                await Espaco(8);
                await PrepararEspaco(total.ICMSTot.vNF.Truncar(2).ToString("N2"), 20);
                await Escrever(total.ICMSTot.vNF.Truncar(2).ToString("N2"));
                await Quebra(1);
                await Negritar(true);
                // The heading labels and their spaces total 48 columns, as do the value widths
                // plus separators on the next row.
                await Escrever("BC ICMS:");
                await Espaco(4);
                await Escrever("VL ICMS:");
                await Espaco(2);
                await Escrever("BC ICMS ST:");
                await Espaco(2);
                await Escrever("BC ICMS SBST:");
                await Negritar(false);
                await Quebra(1);

                //bc icms = 10, icms = 9, bc icms st = 11, bc icms sbst = 13
                await PrepararEspaco(total.ICMSTot.vBC.Truncar(2).ToString("N2"), 10);
                await Escrever(total.ICMSTot.vBC.Truncar(2).ToString("N2"));
                await Espaco(1);
                await PrepararEspaco(total.ICMSTot.vICMS.Truncar(2).ToString("N2"), 9);
                await Escrever(total.ICMSTot.vICMS.Truncar(2).ToString("N2"));
                await Espaco(2);
                await PrepararEspaco(total.ICMSTot.vBCST.Truncar(2).ToString("N2"), 11);
                await Escrever(total.ICMSTot.vBCST.Truncar(2).ToString("N2"));
                await Espaco(2);
                // The fourth column of this grid prints vST beneath the "BC ICMS SBST:" heading.
                await PrepararEspaco(total.ICMSTot.vST.Truncar(2).ToString("N2"), 13);
                await Escrever(total.ICMSTot.vST.Truncar(2).ToString("N2"));
                await Quebra(1);

                await Traco();
                await Negritar(true);
                // Uses the same 10/9/11/13 value grid as the ICMS row, holding freight, insurance,
                // other expenses and IPI.
                await Escrever("Frete:");
                await Espaco(7);
                await Escrever("Seguro:");
                await Espaco(2);
                await Escrever("Out. Desp.:");
                await Espaco(4);
                await Escrever("Total IPI:");
                await Negritar(false);
                await Quebra(1);
                await PrepararEspaco(total.ICMSTot.vFrete.Truncar(2).ToString("N2"), 10);
                await Escrever(total.ICMSTot.vFrete.Truncar(2).ToString("N2"));
                await Espaco(1);
                await PrepararEspaco(total.ICMSTot.vSeg.Truncar(2).ToString("N2"), 9);
                await Escrever(total.ICMSTot.vSeg.Truncar(2).ToString("N2"));
                await Espaco(2);
                await PrepararEspaco(total.ICMSTot.vOutro.Truncar(2).ToString("N2"), 11);
                await Escrever(total.ICMSTot.vOutro.Truncar(2).ToString("N2"));
                await Espaco(2);
                await PrepararEspaco(total.ICMSTot.vIPI.Truncar(2).ToString("N2"), 13);
                await Escrever(total.ICMSTot.vIPI.Truncar(2).ToString("N2"));
                #endregion
                #region Produtos
                await Quebra(1);
                await Traco();
                await Negritar(true);
                // The item heading matches the row widths below: code and description 19, unit 2,
                // quantity 4, unit price 8 and item total 10, separated by single spaces and two
                // before the price, 48 columns in all.
                await Escrever("Produto");
                await Espaco(13);
                await Escrever("Un");
                await Espaco(1);
                await Escrever("Qtde");
                await Espaco(1);
                await Escrever("Vlr. Unit");
                await Espaco(6);

                await Escrever("Total");
                await Negritar(false);
                await Quebra(1);

                // Items are printed in list order, each followed by a separator; every product
                // field read in the loop must be non-null.
                foreach (det produtos in GerenciaIntegracaoDFe.nfe.infNFe.det)
                {
                    // Code and description are joined and held to 19 columns; padding after
                    // writing keeps the unit column fixed, while the numeric columns are padded
                    // before writing so they are right-aligned.
                    produto = (produtos.prod.cProd + " - " + produtos.prod.xProd.ToUpper()).ReduzirTamanho(19);

                    await Escrever(produto);
                    await PrepararEspaco(produto, 19);
                    await Espaco(1);
                    await PrepararEspaco(produtos.prod.uCom.ReduzirTamanho(2), 2);
                    await Escrever(produtos.prod.uCom.ReduzirTamanho(2));
                    await Espaco(1);
                    // Quantity goes through Truncar(0) and N0, so this layout shows it without
                    // decimal places; the unit price uses three decimals (N3) and the item total
                    // two.
                    await PrepararEspaco(produtos.prod.qCom.Truncar(0).ToString("N0").ReduzirTamanho(4), 4);
                    await Escrever(produtos.prod.qCom.Truncar(0).ToString("N0").ReduzirTamanho(4));
                    await Espaco(2);
                    await PrepararEspaco(produtos.prod.vUnCom.Truncar(3).ToString("N3").ReduzirTamanho(8), 8);
                    await Escrever(produtos.prod.vUnCom.Truncar(3).ToString("N3").ReduzirTamanho(8));
                    await Espaco(1);
                    await PrepararEspaco(produtos.prod.vProd.Truncar(2).ToString("N2").ReduzirTamanho(10), 10);
                    await Escrever(produtos.prod.vProd.Truncar(2).ToString("N2").ReduzirTamanho(10));
                    await Quebra(1);
                    await Traco();
                }
                #endregion
                #region Transportadora

                #region Preparacao das variaveis
                if (transp != null)
                {
                    // modFrete codes 0 to 4 and 9 map to a label, with 0 and 3 sharing one and 1
                    // and 4 another; any other code leaves freteTexto empty before it is
                    // upper-cased and shortened to 12.
                    switch (transp.modFrete)
                    {
                        case 0:
                            freteTexto = "Remetente";
                            break;
                        case 1:
                            freteTexto = "Destinatario";
                            break;
                        case 2:
                            freteTexto = "Emitente";
                            break;
                        case 3:
                            freteTexto = "Remetente";
                            break;
                        case 4:
                            freteTexto = "Destinatario";
                            break;
                        case 9:
                            freteTexto = "SEM";
                            break;
                    }

                    freteTexto = freteTexto.ToUpper().ReduzirTamanho(12);
                    // transporta and veicTransp may each be null, leaving their fields blank; when
                    // present, every string member read from them must be non-null because ToUpper
                    // is called.
                    if (transp.transporta != null)
                    {
                        xNome_Trans = transp.transporta.xNome.ToUpper().ReduzirTamanho(24);
                        xEnder_Trans = transp.transporta.xEnder.ToUpper().ReduzirTamanho(24);
                        xMun_Trans = transp.transporta.xMun.ToUpper().ReduzirTamanho(20);
                        CNPJ_Trans = transp.transporta.CNPJ.ToUpper().ReduzirTamanho(24);
                        ie_Transp = transp.transporta.IE.ToUpper().ReduzirTamanho(23);
                        ufTransp_Trans = transp.transporta.UF.ToUpper().ReduzirTamanho(2);
                    }

                    if (transp.veicTransp != null)
                    {
                        placa_Trans = transp.veicTransp.placa.ToUpper().ReduzirTamanho(7);
                        ufVeic_Trans = transp.veicTransp.UF.ToUpper().ReduzirTamanho(2);
                    }

                    // Only the first volume entry is printed, and vol must be non-null because
                    // Count is read. A missing qVol prints as an empty quantity, and num_Transp is
                    // always empty.
                    if (transp.vol.Count > 0)
                    {
                        qtde_Transp = transp.vol[0].qVol == null ? string.Empty : transp.vol[0].qVol.Value.ToString().ReduzirTamanho(4);
                        especie_Transp = transp.vol[0].esp.ToUpper().ReduzirTamanho(7);
                        marca_Transp = transp.vol[0].marca.ToUpper().ReduzirTamanho(5);
                        num_Transp = string.Empty;
                        pesoB_Transp = transp.vol[0].pesoB.Truncar(3).ToString().ReduzirTamanho(10);
                        pesoL_Transp = transp.vol[0].pesoL.Truncar(3).ToString().ReduzirTamanho(12);
                    }
                }
                #endregion

                // The carrier block is printed even when transp is null, producing labelled rows
                // with empty values.
                await Negritar(true);
                await Escrever("Transportador:");
                await Negritar(false);
                await Quebra(1);
                await Negritar(true);
                await Escrever("Nome");
                await Espaco(21);
                await Escrever("Frete");
                await Espaco(8);
                await Escrever("Placa");
                await Espaco(3);
                await Escrever("UF");
                await Negritar(false);
                await Quebra(1);

                // Text columns are left-aligned by padding after writing, with name at 24 and
                // freight at 12 columns, each followed by one space.
                await Escrever(xNome_Trans);
                await PrepararEspaco(xNome_Trans, 24);
                await Espaco(1);
                await Escrever(freteTexto);
                await PrepararEspaco(freteTexto, 12);
                await Espaco(1);
                await Escrever(placa_Trans);
                await PrepararEspaco(placa_Trans, 2);
                await Espaco(1);
                await Escrever(ufVeic_Trans);
                await PrepararEspaco(ufVeic_Trans, 2);
                await Quebra(1);
                await Negritar(true);
                await Escrever("Endereco");
                await Espaco(17);
                await Escrever("Municipio");
                await Espaco(12);
                await Escrever("UF");
                await Negritar(false);
                await Quebra(1);

                await Escrever(xEnder_Trans);
                await PrepararEspaco(xEnder_Trans, 24);
                await Espaco(1);
                await Escrever(xMun_Trans);
                await PrepararEspaco(xMun_Trans, 20);
                await Espaco(1);
                await Escrever(ufTransp_Trans);
                await PrepararEspaco(ufTransp_Trans, 2);
                await Quebra(1);

                await Negritar(true);
                await Escrever("CNPJ");
                await Espaco(21);
                await Escrever("Inscricao Estadual");
                await Negritar(false);
                await Quebra(1);

                await Escrever(CNPJ_Trans);
                await PrepararEspaco(CNPJ_Trans, 24);
                await Espaco(1);
                await Escrever(ie_Transp);
                await PrepararEspaco(ie_Transp, 23);
                await Quebra(1);

                // Volume heading widths are Qtde 4, Especie 7, Marca 5, Num 5, Peso Bruto 10 and
                // Peso Liquido 12 with single spaces, 48 columns in all; quantity and weights are
                // right-aligned by padding before writing, the texts left-aligned by padding
                // after.
                await Negritar(true);
                await Escrever("Qtde");
                await Espaco(1);
                await Escrever("Especie");
                await Espaco(1);
                await Escrever("Marca");
                await Espaco(1);
                await Escrever("Num");
                await Espaco(3);
                await Escrever("Peso Bruto");
                await Espaco(1);
                await Escrever("Peso Liquido");
                await Negritar(false);
                await Quebra(1);

                await PrepararEspaco(qtde_Transp, 4);
                await Escrever(qtde_Transp);
                await Espaco(1);
                await Escrever(especie_Transp);
                await PrepararEspaco(especie_Transp, 7);
                await Espaco(1);
                await Escrever(marca_Transp);
                await PrepararEspaco(marca_Transp, 5);
                await Espaco(1);
                await Escrever(num_Transp);
                await PrepararEspaco(num_Transp, 5);
                await Espaco(1);
                await PrepararEspaco(pesoB_Transp, 10);
                await Escrever(pesoB_Transp);
                await Espaco(1);
                await PrepararEspaco(pesoL_Transp, 12);
                await Escrever(pesoL_Transp);
                #endregion
                #region Dados adicionais
                await Quebra(1);
                await Traco();
                // Bold stays on from here through the protocol label; it is switched off before
                // the protocol number or, when no protocol is printed, before infCpl.
                await Negritar(true);
                await Escrever("Dados Adicionais:");
                await Quebra(1);
                // When documents were returned, the first must carry both RetConsulta and
                // RetEvento, since both are dereferenced. The branch keeps a single protocol: for
                // a Consulta response the event protocol is blanked, for every other type the
                // consultation protocol is blanked, and the blanking is written into the response
                // object itself. Concatenating both fields then yields whichever protocol was
                // kept.
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count > 0)
                {
                    Documento documento = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento;

                    if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Consulta)
                        documento.RetConsulta.DocProtocolo = string.Empty;
                    else if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Emissao)
                        documento.RetEvento.DocProtocolo = string.Empty;
                    else
                        documento.RetEvento.DocProtocolo = documento.RetConsulta.DocProtocolo = string.Empty;
                    if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Nenhuma)
                    {
                        // Nothing is printed when the kept protocol is empty or null, because
                        // concatenating null strings in C# produces an empty string.
                        if (!string.IsNullOrEmpty(documento.RetEvento.DocProtocolo + documento.RetConsulta.DocProtocolo))
                        {
                            await Escrever("Protocolo de autorizacao:");
                            await Negritar(false);
                            await Espaco(1);
                            await Escrever(documento.RetEvento.DocProtocolo + documento.RetConsulta.DocProtocolo);
                            await Quebra(1);
                        }
                    }
                    documento = null;
                }
                await Negritar(false);
                // infCpl is upper-cased and printed as one block; infAdic and infCpl must be
                // non-null.
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.infAdic.infCpl.ToUpper());
                await Quebra(1);
                await Traco();

                await Centralizar();
                if (GerenciaIntegracaoDFe.Configuracoes.TipoEmpresa == "0")
                {
                    await Escrever("Nova Software");
                    await Quebra(1);
                    await Escrever("www.novasoftware.example");
                }
                else
                {
                    await Escrever("Nova Software - Sua Revenda Inteligente");
                    await Quebra(1);
                    await Escrever("(00) 0000-0000 / 0800-000-0000");
                }
                #endregion
                #endregion
                #endregion
                await Encerrar();

                #region Limpekza
                valor = string.Empty;
                qtde = 0;
                produto = string.Empty;
                cpfCnpj = false;
                naturezaOperacao = string.Empty;
                transp = null;
                total = null;
                freteTexto = string.Empty;
                xNome_Trans = string.Empty;
                placa_Trans = string.Empty;
                ufVeic_Trans = string.Empty;
                xEnder_Trans = string.Empty;
                xMun_Trans = string.Empty;
                ufTransp_Trans = string.Empty;
                CNPJ_Trans = string.Empty;
                ie_Transp = string.Empty;
                qtde_Transp = string.Empty;
                especie_Transp = string.Empty;
                marca_Transp = string.Empty;
                num_Transp = string.Empty;
                pesoB_Transp = string.Empty;
                pesoL_Transp = string.Empty;
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region DANFCE - Nota Fiscal Consumidor Eletronico e Canceladas
        /// <summary>
        /// Routes a model 65 print: Nenhuma aborts, Cancelamento prints the cancellation slip, and
        /// every other communication type prints the NFC-e DANFE; ImprimeRecibo plays no part here.
        /// </summary>
        private static async Task ImprimirNFCe()
        {
            try
            {
                if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao == EnumeradoresU.TipoComunicacao.Nenhuma)
                    throw new Exception("Não foi identificado o tipo de comunicação com a receita");

                if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao == EnumeradoresU.TipoComunicacao.Cancelamento)
                    await ImprimirCancelamentoNFCe();
                else
                    await ImprimirNFCeEmitida();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// NFC-e counterpart of the NF-e cancellation slip, adapted to both widths: on 58 mm the
        /// body uses the small font, separators are drawn in the normal font, and the access key
        /// wraps after its eighth group.
        /// </summary>
        private static async Task ImprimirCancelamentoNFCe()
        {
            try
            {
                // Same acceptance rules as the NF-e cancellation: response code "1", message code
                // "100", a first document with RetEvento and situation code "101".
                if (GerenciaIntegracaoDFe.RetornoM.Codigo != "1") throw new Exception(GerenciaIntegracaoDFe.RetornoM.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Codigo != "100") throw new Exception(GerenciaIntegracaoDFe.RetornoM.MensagemItem.Descricao);
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count == 0) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento == null) throw new Exception("Falha de Comunicação. Nenhum documento retornado");
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.Situacao.SitCodigo != "101") throw new Exception(GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento.RetEvento.Situacao.SitDescricao);

                DocumentosItem doc = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0];

                // 80 mm prints the body in the normal font; any other width uses the small font.
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FonteNormal();
                else
                    await FontePequena();
                #region Variaveis locais

                string valor = string.Empty;
                bool cpfCnpj = false;
                string cpfCnpjAux = string.Empty;

                string empresaEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome;
                string cnpjEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper();
                string ieEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper();
                string logradouroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xLgr.ToUpper();
                string bairroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xBairro.ToUpper();
                string cepEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.CEP.ToUpper();
                string municipioEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xMun.ToUpper();
                string ufEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.UF.ToUpper();

                string numeroNFe = doc.Documento.RetEvento.DocNumero;
                string serieNFe = doc.Documento.RetEvento.DocSerie;
                string chaveAcessoAux = doc.Documento.RetEvento.DocChaAcesso;
                string chaveAcesso = string.Empty;
                string protocoloCancelamentoNFe = doc.Documento.RetEvento.DocProtocolo;
                string telefoneEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.fone;

                // Groups the key in fours; on 58 mm the eighth separator is a newline instead of a
                // space, so a 44-digit key prints as 8 groups (39 characters) on the first line
                // and the remaining 3 groups on the second. quebraImp58mm counts completed groups
                // and matches exactly once, at 8.
                int cont = 0;
                int quebraImp58mm = 1;
                bool quebraLinhaimp58mm = Impressora == EnumeradoresU.Impressora.i58mm;
                foreach (char num in chaveAcessoAux)
                {
                    cont++;//44
                    chaveAcesso += num.ToString();
                    if (cont == 4)
                    {
                        if (quebraLinhaimp58mm && quebraImp58mm == 8)
                            chaveAcesso += "\n";
                        else
                            chaveAcesso += " ";

                        quebraImp58mm++;
                        cont = 0;
                    }
                }
                #endregion

                await EspacoPadrao();
                await Esquerda();
                await Negritar(true);
                await Quebra(1);
                await Escrever(empresaEmissor);
                await Centralizar();
                await Negritar(false);

                await Quebra(2);
                #region Informações do emissor
                cpfCnpj = false;
                cpfCnpjAux = string.Empty;
                if (!string.IsNullOrEmpty(cnpjEmissor))
                {
                    cpfCnpj = true;
                    cpfCnpjAux = cnpjEmissor;

                    await Escrever("CNPJ:");
                    await Espaco(1);
                    await Escrever(cpfCnpjAux);
                }
                if (!string.IsNullOrEmpty(ieEmissor))
                {
                    if (cpfCnpj)
                    {
                        // On 80 mm the IE is right-aligned to column 48 as in the NF-e layouts; on
                        // other widths it follows the CNPJ after a single space.
                        if (Impressora == EnumeradoresU.Impressora.i80mm)
                        {
                            int qtde = 47 - ("CNPJ: ".Length + cpfCnpjAux.Length + "IE: ".Length);
                            await Espaco(1);
                            await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper(), qtde);
                        }
                        else
                            await Espaco(1);
                    }
                    await Escrever("IE:");
                    await Espaco(1);
                    await Escrever(ieEmissor);
                }
                await Quebra(1);
                await Escrever(logradouroEmissor + ", ");
                await Escrever(bairroEmissor + ", ");
                await Escrever(municipioEmissor + " - ");
                await Escrever(ufEmissor);
                // The phone is appended to the address line only when ValidacoesU.EhStrValida
                // accepts it.
                if (ValidacoesU.EhStrValida(telefoneEmissor)) await Escrever(" - " + telefoneEmissor);
                await Quebra(1);
                #endregion
                // Separators are drawn in the normal font and, on 58 mm, the small font is
                // restored right after each one; the same pattern repeats through both NFC-e
                // layouts.
                await FonteNormal();
                await Traco();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();
                #region Informações da nota
                await Escrever("Cancelamento NFCe");
                await Quebra(1);
                await FonteNormal();
                await Traco();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();
                await Escrever("Numero " + numeroNFe + " Serie " + serieNFe);
                await Quebra(1);
                await Escrever("CHAVE DE ACESSO NFCe CANCELADA");
                await Quebra(1);
                await Negritar(true);
                // The key is always printed in the small font; 80 mm returns to the normal font
                // for the protocol, while 58 mm stays in the small font.
                await FontePequena();
                await Escrever(chaveAcesso);
                await Negritar(false);
                await Quebra(1);

                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FonteNormal();

                await Escrever("Protocolo de Autorizacao de Cancelamento");
                await Quebra(1);
                await Escrever(protocoloCancelamentoNFe);
                await Quebra(1);
                await FonteNormal();
                await Traco();

                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();
                await Centralizar();
                if (GerenciaIntegracaoDFe.Configuracoes.TipoEmpresa == "0")
                {
                    await Escrever("Nova Software");
                    await Quebra(1);
                    await Escrever("www.novasoftware.example");
                }
                else
                {
                    await Escrever("Nova Software - Sua Revenda Inteligente");
                    await Quebra(1);
                    await Escrever("(00) 0000-0000 / 0800-000-0000");
                }
                // This slip adds two extra breaks after the footer, which the NF-e cancellation
                // slip does not.
                await Quebra(2);
                #endregion
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// Builds the NFC-e DANFE for either paper width. The order is emitter header, title, item
        /// table with totals and payments (separate 80 mm and other-width branches), environment
        /// notice, consultation URL and grouped key, consumer block, number, series and date,
        /// protocol and authorisation date, contingency notice, QR code, additional data and
        /// footer. The access key is grouped once at the start and reused near the end.
        /// </summary>
        private static async Task ImprimirNFCeEmitida()
        {
            try
            {
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FonteNormal();
                else
                    await FontePequena();

                #region Variaveis locais
                string empresaEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome;
                string cnpjEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper();
                string ieEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper();
                string logradouroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xLgr.ToUpper();
                string bairroEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xBairro.ToUpper();
                string municipioEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.xMun.ToUpper();
                string ufEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.UF.ToUpper();
                string telefoneEmissor = GerenciaIntegracaoDFe.nfe.infNFe.emit.enderEmit.fone;

                // Drops the three-character prefix of Id to get the access key; this same string
                // later feeds the contingency test, which looks for at least 44 characters.
                string chaveAcessoAux = GerenciaIntegracaoDFe.nfe.infNFe.Id.Substring(3);
                string chaveAcesso = string.Empty;

                int qtde = 0;
                bool cpfCnpj = false;
                string cpfCnpjAux = string.Empty;

                int cont = 0;
                int quebraImp58mm = 1;
                bool quebraLinhaimp58mm = Impressora == EnumeradoresU.Impressora.i58mm;
                foreach (char num in chaveAcessoAux)
                {
                    cont++;//44
                    chaveAcesso += num.ToString();
                    if (cont == 4)
                    {
                        if (quebraLinhaimp58mm && quebraImp58mm == 8)
                            chaveAcesso += "\n";
                        else
                            chaveAcesso += " ";

                        quebraImp58mm++;
                        cont = 0;
                    }
                }
                #endregion

                await EspacoPadrao();
                await Esquerda();
                await Negritar(true);
                await Quebra(1);
                // The emitter name is centred and bold; on 80 mm alignment returns to left for the
                // emitter details, while on other widths they stay centred.
                await Centralizar();
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.xNome);
                await Negritar(false);
                await Quebra(1);

                #region Informações do emissor
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await Esquerda();
                cpfCnpj = false;
                cpfCnpjAux = string.Empty;
                if (!string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper()))
                {
                    cpfCnpj = true;
                    cpfCnpjAux = GerenciaIntegracaoDFe.nfe.infNFe.emit.CNPJ.ToUpper();
                    await Negritar(true);
                    await Escrever("CNPJ:");
                    await Negritar(false);
                    await Espaco(1);
                    await Escrever(cpfCnpjAux);
                }
                if (!string.IsNullOrEmpty(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper()))
                {
                    // With both CNPJ and IE, 80 mm right-aligns the IE on the same 48-column line,
                    // while other widths move the IE onto its own line.
                    if (cpfCnpj)
                    {
                        if (Impressora == EnumeradoresU.Impressora.i80mm)
                        {
                            qtde = 47 - ("CNPJ: ".Length + cpfCnpjAux.Length + "IE: ".Length);
                            await Espaco(1);
                            await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper(), qtde);
                        }
                        else
                            await Quebra(1);
                    }
                    await Negritar(true);
                    await Escrever("IE:");
                    await Negritar(false);
                    await Espaco(1);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.emit.IE.ToUpper());
                    await Quebra(1);
                }
                await Escrever(logradouroEmissor + ", ");
                await Escrever(bairroEmissor + ", ");
                await Escrever(municipioEmissor + " - ");
                await Escrever(ufEmissor);
                if (ValidacoesU.EhStrValida(telefoneEmissor)) await Escrever(" - " + telefoneEmissor);
                await Quebra(1);
                #endregion
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FonteNormal();
                await Traco();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();
                await Quebra(1);

                #region Informações da nota
                await Centralizar();

                // The long title is printed bold in the small font on both widths; 80 mm then
                // returns to the normal font.
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FontePequena();

                await Negritar(true);
                await Escrever("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR ELETRONICA");
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FonteNormal();

                await Quebra(1);
                await Esquerda();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FonteNormal();
                await Traco();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();

                // 80 mm branch: items are laid out against the 63 characters that the code assumes
                // per small-font row, and a long description may run onto a second row before the
                // values.
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                {
                    // qtdCodigo is the length of the longest product code, so every description
                    // starts in the same column; Max throws InvalidOperationException when det is
                    // empty.
                    int qtdCodigo = GerenciaIntegracaoDFe.nfe.infNFe.det.Max(x => x.prod.cProd.Length);
                    if (Impressora == EnumeradoresU.Impressora.i80mm)
                        await FontePequena();

                    await Negritar(true);
                    await Escrever("Cod.");
                    await Espaco(6);
                    await Escrever("Desc");
                    await Espaco(23);
                    await Escrever("Qtde");
                    await Espaco(3);
                    await Escrever("UN");
                    await Espaco(2);
                    await Escrever("VlrUnit");
                    await Espaco(3);
                    await Escrever("VlrTot");
                    await Quebra(1);
                    await Negritar(false);

                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FonteNormal();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FonteNormal();
                    await Traco();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FontePequena();
                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FontePequena();
                    // Items are printed sorted by nItem rather than in list order.
                    foreach (var prod in GerenciaIntegracaoDFe.nfe.infNFe.det.OrderBy(x => x.nItem))
                    {
                        // For each item, the start block is the code column (longest code + 1)
                        // plus the whole description, and the end block the widths of quantity (at
                        // least 7), unit (at least 3) and the two value fields (at least 8 each).
                        // umaLinha holds when the start block is below 37 and the end block below
                        // 29; duasLinhas when the start block is between 64 and 125, so the
                        // description wraps once.
                        int qtdCharsFontePequena = 63;

                        int tamanhoCodigoProd = qtdCodigo + 1;
                        int espacoProdNome = prod.prod.xProd.Length;
                        int tamanhoQtde = prod.prod.qCom.Truncar(4).ToString("N4").Length > 7 ? prod.prod.qCom.Truncar(4).ToString("N4").Length : 7;   //4 + 3 de espaco
                        int tamanhoUn = prod.prod.uCom.Length > 3 ? prod.prod.uCom.Length : 3;
                        int tamanhoValorUnitario = prod.prod.qCom.Truncar(2).ToString("N2").Length > 8 ? prod.prod.qCom.Truncar(2).ToString("N2").Length : 8;
                        int tamanhoValorTotal = prod.prod.vProd.Truncar(2).ToString("N2").Length > 8 ? prod.prod.vProd.Truncar(2).ToString("N2").Length : 8;
                        int espacoInicial = tamanhoCodigoProd + espacoProdNome;
                        int espacoFinal = tamanhoQtde + tamanhoUn + tamanhoValorUnitario + tamanhoValorTotal;
                        int qtdTextoSegundaLinha = (qtdCharsFontePequena * 2) - espacoInicial;
                        // For a wrapped item, 126 - espacoInicial is what remains of two rows, so
                        // the adjustment reduces to 126 - espacoInicial - espacoFinal: with
                        // espacoInicial 80 and espacoFinal 26, 17 characters sit on the second row
                        // and 20 spaces precede the quantity.
                        int qtdNecessarioAjuste = qtdCharsFontePequena - ((qtdCharsFontePequena - qtdTextoSegundaLinha) + espacoFinal);
                        // One-row example: longest code 5 and a 16-character description give
                        // espacoInicial 6 + 16 = 22; end widths 7, 3, 8 and 8 give espacoFinal 26;
                        // so 63 - (22 + 26 + 1) = 14 spaces go before the quantity.
                        int qtdNecessarioAjusteUmaLinha = qtdCharsFontePequena - (espacoInicial + espacoFinal + 1);

                        bool duasLinhas = qtdCharsFontePequena < espacoInicial && (qtdCharsFontePequena * 2) > espacoInicial;
                        bool temEspacoInicio = espacoInicial < 37;
                        bool temEspacoFinal = espacoFinal < 29;
                        bool umaLinha = temEspacoInicio && temEspacoFinal;
                        int ajustandoSegundaLinha = tamanhoCodigoProd + espacoProdNome;

                        await Escrever(prod.prod.cProd);
                        await PrepararEspaco(prod.prod.cProd, tamanhoCodigoProd);
                        await Escrever(prod.prod.xProd);
                        // When neither case applies, for example a start block between 37 and 63
                        // characters or a wide end block, one space and the quantity's padding to
                        // 8 columns are used instead.
                        if (umaLinha && !duasLinhas)
                            await Espaco(qtdNecessarioAjusteUmaLinha);
                        else if (duasLinhas)
                            await Espaco(qtdNecessarioAjuste);
                        else
                        {
                            await Espaco(1);
                            await PrepararEspaco(prod.prod.qCom.Truncar(4).ToString("N4"), 8);
                        }
                        // The row ends with quantity (N4), the unit padded to 3, an "X", and the
                        // unit value and item total, each padded to 7 columns before writing.
                        await Escrever(prod.prod.qCom.Truncar(4).ToString("N4"));
                        await Espaco(1);
                        await PrepararEspaco(prod.prod.uCom, 3);
                        await Escrever(prod.prod.uCom);
                        await Espaco(1);
                        await Escrever("X");
                        await Espaco(1);
                        await PrepararEspaco(prod.prod.vUnCom.Truncar(2).ToString("N2"), 7);
                        await Escrever(prod.prod.vUnCom.Truncar(2).ToString("N2"));
                        await Espaco(1);
                        await PrepararEspaco(prod.prod.vProd.Truncar(2).ToString("N2"), 7);
                        await Escrever(prod.prod.vProd.Truncar(2).ToString("N2"));
                        await Quebra(1);
                    }

                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FonteNormal();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FonteNormal();
                    await Traco();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FontePequena();
                    // distancia is the padding width that right-aligns the totals on 80 mm: "QTD.
                    // TOTAL DE ITENS" (19) plus 26 spaces plus a three-digit count is 48, and the
                    // 18-character payment heading plus "Valor Pago R$" padded to 30 also ends at
                    // column 48.
                    int distancia = Impressora == EnumeradoresU.Impressora.i80mm ? 29 : 18;
                    await Escrever("QTD. TOTAL DE ITENS");
                    // {0:000} zero-pads the item count to three digits, so 7 items print as 007; a
                    // count above 999 prints in full and pushes the line one column per extra
                    // digit.
                    await PrepararEspaco(string.Format("{0:000}", GerenciaIntegracaoDFe.nfe.infNFe.det.Count()), distancia);
                    await Escrever(string.Format("{0:000}", GerenciaIntegracaoDFe.nfe.infNFe.det.Count()));
                    await Quebra(1);
                    // The currency label reads "R$" on 80 mm and "RS" on every other width.
                    await Escrever("VALOR TOTAL R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"));
                    await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.total.ICMSTot.vNF.Truncar(2).ToString("N2"), distancia + 5);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.total.ICMSTot.vNF.Truncar(2).ToString("N2"));
                    await Quebra(1);

                    await Escrever("FORMA DE PAGAMENTO");
                    await PrepararEspaco("Valor Pago R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"), distancia + 1);
                    await Escrever("Valor Pago R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"));
                    await Quebra(1);

                    // Payment entries without vPag are skipped. tPag codes map to readable names,
                    // and an unknown code keeps the initial "Dinheiro".
                    foreach (detPag pag in GerenciaIntegracaoDFe.nfe.infNFe.pag.detPag)
                    {
                        if (pag.vPag != null)
                        {
                            string formaPag = "Dinheiro"; //tPag=01
                            decimal valorPag = (decimal)pag.vPag;
                            switch (pag.tPag)
                            {
                                case "01":
                                    formaPag = "Dinheiro";
                                    break;
                                case "02":
                                    formaPag = "Cheque";
                                    break;
                                case "03":
                                    formaPag = "Cartao de Credito";
                                    break;
                                case "04":
                                    formaPag = "Cartao de Debito";
                                    break;
                                case "05":
                                    formaPag = "Credito Loja";
                                    break;
                                case "10":
                                    formaPag = "Vale Alimentacao";
                                    break;
                                case "11":
                                    formaPag = "Vale Refeicao";
                                    break;
                                case "12":
                                    formaPag = "Vale Presente";
                                    break;
                                case "13":
                                    formaPag = "Vale Combustivel";
                                    break;
                                case "14":
                                    formaPag = "Duplicata Mercantil";
                                    break;
                                case "15":
                                    formaPag = "Boleto Bancario";
                                    break;
                                case "16":
                                    formaPag = "Deposito Bancario";
                                    break;
                                case "17":
                                    formaPag = "Pagamento Instantaneo (PIX)";
                                    break;
                                case "18":
                                    formaPag = "Transferencia bancaria, Carteira Digital";
                                    break;
                                case "19":
                                    formaPag = "Programa de fidelidade, Cashback, Credito Virtual";
                                    break;
                                case "90":
                                    formaPag = "Sem pagamento";
                                    break;
                                case "99":
                                    formaPag = "Outros";
                                    break;
                                default:
                                    break;
                            }
                            // distancia is recomputed per payment so name and value span the row;
                            // on 80 mm "Cartao de Credito" (17) and 150,00 (6) get 48 - 6 - 17 =
                            // 25 spaces. A name longer than the room gives a non-positive count,
                            // and the value then follows the name directly.
                            if (Impressora == EnumeradoresU.Impressora.i58mm)
                                distancia = 41 - valorPag.Truncar(2).ToString("N2").Length - formaPag.Length;
                            else
                                distancia = 48 - valorPag.Truncar(2).ToString("N2").Length - formaPag.Length;
                            await Escrever(formaPag);
                            await Espaco(distancia);
                            await Escrever(valorPag.Truncar(2).ToString("N2"));
                            await Quebra(1);
                        }
                    }
                }
                else
                {
                    await Negritar(true);
                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FontePequena();
                    await Escrever("Cod.");
                    await Espaco(4);
                    await Escrever("Desc");
                    await Espaco(3);
                    await Escrever("Qtde");
                    await Espaco(3);
                    await Escrever("UN");
                    await Espaco(2);
                    await Escrever("VlrUnit");
                    await Espaco(3);
                    await Escrever("VlrTot");
                    await Quebra(1);
                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FonteNormal();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FonteNormal();
                    await Traco();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FontePequena();
                    await Negritar(false);
                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FontePequena();
                    foreach (var prod in GerenciaIntegracaoDFe.nfe.infNFe.det.OrderBy(x => x.nItem))
                    {
                        // Each width includes its separating space. A code of 4 and a description
                        // of 10 give 16; quantity 1,0000 (7), unit UN (3), the N2 field (5), "X"
                        // (2) and a total of 12,90 (5) add 22, so 38 fits on one row.
                        int tamanhoCodigoProd = prod.prod.cProd.Length + 1;
                        int espacoProdNome = prod.prod.xProd.Length + 1;
                        int tamanhoQtde = prod.prod.qCom.Truncar(4).ToString("N4").Length + 1;
                        int tamanhoXUn = "X".Length + 1;
                        int tamanhoUn = prod.prod.uCom.Length + 1;
                        int tamanhoValorUnitario = prod.prod.qCom.Truncar(2).ToString("N2").Length + 1;
                        int tamanhoValorTotal = prod.prod.vProd.Truncar(2).ToString("N2").Length;
                        int espacoInicial = tamanhoCodigoProd + espacoProdNome;
                        int espacoFinal = tamanhoQtde + tamanhoUn + tamanhoValorUnitario + tamanhoValorTotal + tamanhoXUn;
                        bool quebraLinhaProd = (espacoInicial + espacoFinal) > 41;

                        await Escrever(prod.prod.cProd);                        
                        await Espaco(1);
                        await Escrever(prod.prod.xProd);
                        // A wrapped item switches to right alignment for its value row, and
                        // Esquerda after the row restores left alignment for the next item.
                        if (quebraLinhaProd)
                        {
                            await Quebra(1);
                            await Direita();
                        }
                        else
                            await Espaco(1);                        
                        // On the wrapped row, fixed paddings (quantity to 8, "X" to 3, unit value
                        // to 7) give the values a column shape; on a single row they are separated
                        // by single spaces.
                        if (quebraLinhaProd)
                        {
                            await Escrever(prod.prod.qCom.Truncar(4).ToString("N4"));
                            await PrepararEspaco(prod.prod.qCom.Truncar(4).ToString("N4"), 8);
                            await Escrever(prod.prod.uCom);
                            await Espaco(prod.prod.uCom.Length);
                            await Espaco(1);
                            await Escrever("X");
                            await PrepararEspaco("X", "X".Length + 2);
                            await Escrever(prod.prod.vUnCom.Truncar(2).ToString("N2"));
                            await PrepararEspaco(prod.prod.vUnCom.Truncar(2).ToString("N2"), 7);
                            await Escrever(prod.prod.vProd.Truncar(2).ToString("N2"));
                        }
                        else
                        {
                            await Escrever(prod.prod.qCom.Truncar(4).ToString("N4"));
                            await Espaco(1);
                            await Escrever(prod.prod.uCom);
                            await Espaco(1);
                            await Escrever("X");
                            await Espaco(1);
                            await Escrever(prod.prod.vUnCom.Truncar(2).ToString("N2"));
                            await Espaco(1);
                            await Escrever(prod.prod.vProd.Truncar(2).ToString("N2"));
                        }
                        if (quebraLinhaProd)
                            await Espaco(1);
                        await Quebra(1);
                        await Esquerda();
                    }

                    if (Impressora == EnumeradoresU.Impressora.i80mm) await FonteNormal();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FonteNormal();
                    await Traco();
                    if (Impressora == EnumeradoresU.Impressora.i58mm) await FontePequena();
                    // Here the totals align to 41 columns: 19 + (22 - 3) + 3 = 41 for the item
                    // count, and the same distancia drives the total and payment heading rows.
                    int distancia = Impressora == EnumeradoresU.Impressora.i80mm ? 29 : 22;

                    await Escrever("QTD. TOTAL DE ITENS");
                    await PrepararEspaco(string.Format("{0:000}", GerenciaIntegracaoDFe.nfe.infNFe.det.Count()), distancia);
                    await Escrever(string.Format("{0:000}", GerenciaIntegracaoDFe.nfe.infNFe.det.Count()));
                    await Quebra(1);
                    await Escrever("VALOR TOTAL R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"));
                    await PrepararEspaco(GerenciaIntegracaoDFe.nfe.infNFe.total.ICMSTot.vNF.Truncar(2).ToString("N2"), distancia + 5);
                    await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.total.ICMSTot.vNF.Truncar(2).ToString("N2"));
                    await Quebra(1);

                    await Escrever("FORMA DE PAGAMENTO");
                    await PrepararEspaco("Valor Pago R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"), distancia + 1);
                    await Escrever("Valor Pago R" + (Impressora == EnumeradoresU.Impressora.i80mm ? "$" : "S"));
                    await Quebra(1);

                    foreach (detPag pag in GerenciaIntegracaoDFe.nfe.infNFe.pag.detPag)
                    {
                        if (pag.vPag != null)
                        {
                            string formaPag = "Dinheiro"; //tPag=01
                            decimal valorPag = (decimal)pag.vPag;
                            switch (pag.tPag)
                            {
                                case "01":
                                    formaPag = "Dinheiro";
                                    break;
                                case "02":
                                    formaPag = "Cheque";
                                    break;
                                case "03":
                                    formaPag = "Cartao de Credito";
                                    break;
                                case "04":
                                    formaPag = "Cartao de Debito";
                                    break;
                                case "05":
                                    formaPag = "Credito Loja";
                                    break;
                                case "10":
                                    formaPag = "Vale Alimentacao";
                                    break;
                                case "11":
                                    formaPag = "Vale Refeicao";
                                    break;
                                case "12":
                                    formaPag = "Vale Presente";
                                    break;
                                case "13":
                                    formaPag = "Vale Combustivel";
                                    break;
                                case "14":
                                    formaPag = "Duplicata Mercantil";
                                    break;
                                case "15":
                                    formaPag = "Boleto Bancario";
                                    break;
                                case "16":
                                    formaPag = "Deposito Bancario";
                                    break;
                                case "17":
                                    formaPag = "Pagamento Instantaneo (PIX)";
                                    break;
                                case "18":
                                    formaPag = "Transferencia bancaria, Carteira Digital";
                                    break;
                                case "19":
                                    formaPag = "Programa de fidelidade, Cashback, Credito Virtual";
                                    break;
                                case "90":
                                    formaPag = "Sem pagamento";
                                    break;
                                case "99":
                                    formaPag = "Outros";
                                    break;
                            }
                            // On 58 mm the payment name and value are spread over 41 columns, like
                            // the totals above; "Dinheiro" (8) and 50,00 (5) get 28 spaces.
                            if (Impressora == EnumeradoresU.Impressora.i58mm)
                                distancia = 41 - valorPag.Truncar(2).ToString("N2").Length - formaPag.Length;
                            else
                                distancia = distancia + 2 - valorPag.Truncar(2).ToString("N2").Length;
                            await Escrever(formaPag);
                            await Espaco(distancia);
                            await Escrever(valorPag.Truncar(2).ToString("N2"));
                            await Quebra(1);
                        }
                    }
                }
                // From here both widths share one layout. The environment line treats tpAmb 1 as
                // production and every other value as homologation.
                if (Impressora == EnumeradoresU.Impressora.i58mm) await FonteNormal();
                await Traco();
                await FontePequena();
                await Centralizar();
                await Escrever("EMITIDA EM AMBIENTE DE " + (GerenciaIntegracaoDFe.nfe.infNFe.ide.tpAmb == 1 ? "PRODUCAO" : "HOMOLOGACAO - SEM VALOR FISCAL"));
                await Quebra(1);
                await Negritar(true);
                await Escrever("Consulte pela Chave de Acesso em");
                await Quebra(1);
                await Negritar(false);
                // urlChave is printed as given, followed by the access key grouped at the start of
                // the method.
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFeSupl.urlChave);
                await Quebra(1);
                await Escrever(chaveAcesso);
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    await FonteNormal();
                await Quebra(1);
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FonteNormal();
                await Traco();
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();

                // A consumer counts as identified when dest exists and either CNPJ or CPF passes
                // EhStrValida; CNPJ wins when both are present. enderDest must be non-null for an
                // identified consumer. The name and each address part are added only when valid,
                // the address is skipped entirely without a street, and everything goes out as one
                // long text line ending with the environment notice.
                if (GerenciaIntegracaoDFe.nfe.infNFe.dest == null || (ValidacoesU.EhStrInvalida(GerenciaIntegracaoDFe.nfe.infNFe.dest.CNPJ) && ValidacoesU.EhStrInvalida(GerenciaIntegracaoDFe.nfe.infNFe.dest.CPF)))
                {
                    await Escrever("CONSUMIDOR NAO IDENTIFICADO");
                }
                else
                {
                    string cnpjCPF = string.Empty;

                    if (ValidacoesU.EhStrValida(GerenciaIntegracaoDFe.nfe.infNFe.dest.CNPJ))
                        cnpjCPF = "CNPJ " + GerenciaIntegracaoDFe.nfe.infNFe.dest.CNPJ;
                    else
                        cnpjCPF = "CPF " + GerenciaIntegracaoDFe.nfe.infNFe.dest.CPF;

                    enderDest enderDest = GerenciaIntegracaoDFe.nfe.infNFe.dest.enderDest;
                    string dadosConsumidor = string.Empty;
                    if (ValidacoesU.EhStrValida(GerenciaIntegracaoDFe.nfe.infNFe.dest.xNome))
                        dadosConsumidor = GerenciaIntegracaoDFe.nfe.infNFe.dest.xNome;
                    string endereco = string.Empty;
                    if (ValidacoesU.EhStrValida(enderDest.xLgr))
                    {
                        endereco = enderDest.xLgr ?? "";
                        if (ValidacoesU.EhStrValida(enderDest.nro)) endereco += ", " + enderDest.nro;
                        if (ValidacoesU.EhStrValida(enderDest.xBairro)) endereco += ", " + enderDest.xBairro;
                        if (ValidacoesU.EhStrValida(enderDest.xMun)) endereco += ", " + enderDest.xMun;
                        if (ValidacoesU.EhStrValida(enderDest.UF)) endereco += " - " + enderDest.UF;

                        if (ValidacoesU.EhStrValida(endereco))
                            dadosConsumidor += " - " + endereco + " ";
                    }

                    await Escrever("CONSUMIDOR - " + cnpjCPF + " " + dadosConsumidor + "- NFC-E EMITIDA EM AMBIENTE DE " + (GerenciaIntegracaoDFe.nfe.infNFe.ide.tpAmb == 1 ? "PRODUCAO" : "HOMOLOGACAO - SEM VALOR FISCAL"));
                }
                await Quebra(1);
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FonteNormal();
                await Traco();
                await FontePequena();
                await Negritar(true);
                // Number and series are printed without padding, followed by the emission date and
                // time as dd/MM/yyyy HH:mm:ss.
                await Escrever("NFC-e n. " + GerenciaIntegracaoDFe.nfe.infNFe.ide.nNF.ToString() + " Serie " + GerenciaIntegracaoDFe.nfe.infNFe.ide.serie.ToString() + " " + GerenciaIntegracaoDFe.nfe.infNFe.ide.dhEmi.ToString("dd/MM/yyyy HH:mm:ss"));
                await Quebra(1);
                #region Informações do protocolo da nota
                string dataAutorizacao = "";
                // Same protocol selection as the NF-e layout: the response object is modified so
                // that only the consultation protocol survives for a Consulta and only the event
                // protocol otherwise, and the concatenation prints the survivor.
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count > 0)
                {
                    Documento documento = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento;

                    if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Consulta)
                        documento.RetConsulta.DocProtocolo = string.Empty;
                    else if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Emissao)
                        documento.RetEvento.DocProtocolo = string.Empty;
                    else
                        documento.RetEvento.DocProtocolo = documento.RetConsulta.DocProtocolo = string.Empty;
                    if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Nenhuma)
                    {
                        if (!string.IsNullOrEmpty(documento.RetEvento.DocProtocolo + documento.RetConsulta.DocProtocolo))
                        {
                            await Escrever("Protocolo de autorizacao:");
                            await Negritar(false);
                            await Espaco(1);
                            if (GerenciaIntegracaoDFe.RetornoM.TipoComunicacao != EnumeradoresU.TipoComunicacao.Nenhuma)
                                await Escrever(documento.RetEvento.DocProtocolo + documento.RetConsulta.DocProtocolo);
                            await Quebra(1);
                        }
                    }
                    documento = null;
                }
                // The authorisation date comes from RetConsulta.dhRecbto when it is non-empty,
                // otherwise from RetEvento.DocDhAut. The "T" between date and time is replaced
                // with a space before EhData and ParaData, and a value that EhData rejects leaves
                // the date out.
                if (GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos.Count > 0)
                {
                    Documento documento = GerenciaIntegracaoDFe.RetornoM.MensagemItem.Documentos[0].Documento;
                    if (documento != null)
                    {
                        if (!string.IsNullOrEmpty(documento.RetConsulta?.dhRecbto))
                        {
                            if (documento.RetConsulta.dhRecbto != null)
                                if (documento.RetConsulta.dhRecbto.Replace("T", " ").EhData())
                                    dataAutorizacao = documento.RetConsulta.dhRecbto.Replace("T", " ").ParaData().ToString("dd/MM/yyyy HH:mm:ss");
                        }
                        else if (documento.RetEvento != null)
                        {
                            if (documento.RetEvento.DocDhAut != null)
                                if (documento.RetEvento.DocDhAut.Replace("T", " ").EhData())
                                    dataAutorizacao = documento.RetEvento.DocDhAut.Replace("T", " ").ParaData().ToString("dd/MM/yyyy HH:mm:ss");
                        }
                    }
                    // The date is printed only when one was found, and no break follows it on this
                    // line.
                    if (dataAutorizacao.Length > 0)
                    {
                        await Negritar(true);
                        await Escrever("Data de autorizacao");
                        await Espaco(1);
                        await Negritar(false);
                        await Escrever(dataAutorizacao);
                    }
                }
                // A "9" at index 34 of the key, its 35th character, triggers the contingency
                // notice; keys shorter than 44 characters skip the test instead of failing in
                // Substring.
                if (chaveAcessoAux.Length >= 44)
                {
                    if (chaveAcessoAux.Substring(34, 1) == "9")
                    {
                        await Negritar(true);
                        await Escrever("EMITIDA EM CONTINGÊNCIA");
                        await Negritar(false);
                        await Quebra(1);
                        await Escrever("Pendente de autorizacao");
                    }
                }
                #endregion
                // The QR payload may arrive wrapped in a CDATA section; both markers are stripped
                // so only its content is encoded.
                string url = GerenciaIntegracaoDFe.nfe.infNFeSupl.qrCode.Replace("<![CDATA[", "").Replace("]]>", "");
                await Quebra(2);
                // GerenciaQrCode builds the bitmap for the current width and QrCodeTamanho;
                // Imprimir sends it as raster data after an initialisation, so FonteNormal is
                // applied again right after.
                SKBitmap imgQrCode = await new GerenciaQrCode().GerarImagemAsync(url, Impressora, QrCodeTamanho);
                await Imprimir(imgQrCode);
                await FonteNormal();
                await Quebra(1);

                await Negritar(true);
                await Escrever("Dados Adicionais:");
                await Quebra(1);
                await Negritar(false);

                // infAdic and infCpl must be non-null here, as in the NF-e layout.
                await Escrever(GerenciaIntegracaoDFe.nfe.infNFe.infAdic.infCpl.ToUpper());
                await Quebra(1);
                #endregion
                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FonteNormal();
                await Traco();

                if (Impressora == EnumeradoresU.Impressora.i58mm)
                    await FontePequena();

                await Centralizar();
                if (GerenciaIntegracaoDFe.Configuracoes.TipoEmpresa == "0")
                {
                    await Escrever("Nova Software");
                    await Quebra(1);
                    await Escrever("www.novasoftware.example");
                }
                else
                {
                    await Escrever("Nova Software - Sua Revenda Inteligente");
                    await Quebra(1);
                    await Escrever("(00) 0000-0000 / 0800-000-0000");
                }

                // The job ends with the normal font active.
                await FonteNormal();
                await Encerrar();

                #region Limpeza
                qtde = 0;
                cpfCnpj = false;
                #endregion
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #endregion

        #region METODOS PARA IMPRIMIR O RECIBO PIX DO SWITCH
        /// <summary>
        /// Prints a simple receipt with payment description, customer, order number, value (N2,
        /// current culture) and payment date and time; it uses no separator, so the Impressora
        /// width does not affect it.
        /// </summary>
        public static async Task ImprimirReciboGenericoAsync(string descricaoPagamento, string nomeCliente, long pedido, double valor, DateTime dtPagamento, string nomeEntregador)
        {
            try
            {
                await VerificarBluetooth();
                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();
                await FonteNormal();
                await Centralizar();
                await Escrever("RECIBO");
                await FonteNormal();
                await Negritar(true);
                await Quebra(1);
                await Escrever(descricaoPagamento);
                await Negritar(false);
                await Quebra(2);
                await Esquerda();
                await Escrever("Cliente: " + nomeCliente);
                await Quebra(1);
                await Escrever($"No.Pedido: {pedido}");
                await Quebra(1);
                await Escrever("Valor: " + valor.ToString("N2"));
                await Quebra(1);
                await Escrever("Data/Hora: " + dtPagamento.ToString("dd/MM/yyyy HH:mm:ss"));
                await Quebra(1);
                await Escrever("Entregador: " + nomeEntregador);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        #endregion
        #region METODOS PARA IMPRIMIR O RECIBO PIX DO POSTO
        /// <summary>
        /// Prints a short receipt: bold title and value in C2 (current-culture currency), the date
        /// in default DateTime formatting, the operator, and the payment identifier in the small
        /// font; a null idPagamento prints as an empty line.
        /// </summary>
        public static async Task ImprimirReciboPixPostoDallanorAsync(decimal valor, DateTime data, string operador, string idPagamento)
        {
            try
            {
                await VerificarBluetooth();
                await FonteNormal();

                await Negritar(true);
                await Centralizar();
                await Escrever("RECIBO");
                await FonteNormal();

                await Negritar(true);
                await Quebra(1);
                await Esquerda();
                await Escrever("Valor: " + valor.ToString("C2"));

                await Negritar(false);
                await Quebra(1);
                await Esquerda();
                await Escrever($"Data/Hora: {data}");

                await Quebra(1);
                await Escrever("Operador: " + operador);

                await Quebra(1);
                await FontePequena();
                await Escrever(idPagamento ?? "");

                await Quebra(1);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        #endregion
        #region METODOS PARA IMPRIMIR O RELATÓRIO PIX DO POSTO
        /// <summary>
        /// Prints a summary with count, value in C2, today's date in the current culture's short
        /// date format and a closing line of dashes; bold stays on from the title through the
        /// value.
        /// </summary>
        public static async Task ImprimirResumoPixPostoDallanorAsync(decimal valor, int qtde)
        {
            try
            {
                await VerificarBluetooth();
                await FonteNormal();

                await Negritar(true);
                await Centralizar();
                await Escrever("RESUMO PIX");

                await Quebra(1);
                await Esquerda();
                await Escrever($"Qtde: {qtde}");

                await Quebra(1);
                await Esquerda();
                await Escrever("Valor: " + valor.ToString("C2"));

                await Negritar(false);
                await Quebra(1);
                await Esquerda();
                await Escrever("Data: " + DateTime.Now.Date.ToShortDateString());

                await Quebra(1);
                await Centralizar();
                await Escrever("--------------------------------");

                await Quebra(1);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        /// <summary>
        /// Prints a centred dashed line with "Responsavel" beneath it and two blank lines; it sets
        /// no font first, so it inherits whatever modes the printer is in.
        /// </summary>
        public static async Task ImprimirAssinaturaRelPixPostoDallanorAsync()
        {
            try
            {
                await VerificarBluetooth();

                await Quebra(1);
                await Centralizar();
                await Escrever("--------------------------------");
                await Quebra(1);

                await Centralizar();
                await Escrever("Responsavel");
                await Negritar(false);
                await Quebra(2);

                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        #endregion
        #region METODOS PARA IMPRIMIR A NOTA PROMISSARIA
        /// <summary>
        /// Prints a promissory note: title, number, a bold sentence in which pagador promises to
        /// pay recebedor the value in C2 and written out by EscreverExtenso, the place, the due
        /// date, and a signature line with the payer's name and an optional CPF/CNPJ. pagador and
        /// recebedor must be non-null because of ToUpper.
        /// </summary>
        public static async Task ImprimirNotaPromissoriaAsync(string pedido, decimal valor, DateTime vencimento, string recebedor, string cnpjRecebedor, string pagador, string cnpjPagador, string cidade, string uf)
        {
            try
            {
                await VerificarBluetooth();
                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();
                await FonteNormal();
                await Centralizar();
                await Escrever("NOTA PROMISSORIA");
                await FonteNormal();
                await Negritar(true);
                await Quebra(2);
                await Escrever("No: " + pedido);
                await Negritar(true);
                await Quebra(2);
                var descricao = $"Eu {pagador.ToUpper()} pagarei por esta NOTA PROMISSORIA a {recebedor.ToUpper()}, CPF/CNPJ: {cnpjRecebedor} a quantia de {valor.ToString("C2")} ({valor.EscreverExtenso()}).";
                await Escrever(descricao);
                await Negritar(false);
                await Quebra(3);
                await Esquerda();
                await Escrever($"{cidade}/{uf}");
                await Quebra(1);
                await Esquerda();
                // The due date is written as day, month name and year, and the month name follows
                // the current culture.
                await Escrever($"{vencimento.Day} de {vencimento.ToString("MMMM")} de {vencimento.Year}.");
                await Quebra(4);
                await Centralizar();
                await Escrever("__________________________________________");
                await Quebra(1);
                await Escrever(pagador);
                await Quebra(1);
                if (!string.IsNullOrEmpty(cnpjPagador))
                {
                    await Escrever("CPF/CNPJ: " + cnpjPagador);
                    await Quebra(1);
                }
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #endregion

        #region METODOS PARA IMPRIMIR REGISTRO DO RET
        /// <summary>
        /// Prints each string of textos on its own line, left-aligned in normal font; an empty list
        /// prints only the closing CR LF.
        /// </summary>
        public static async Task ImprimirAsync(List<string> textos)
        {
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();

                foreach (var t in textos)
                {
                    await Escrever(t);
                    await Quebra(1);
                }

                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #endregion

        #region METODOS PARA IMPRIMIR RE13 E RE84
        /// <summary>
        /// Prints one text as given; line breaks inside it come only from the text itself.
        /// </summary>
        public static async Task ImprimirAsync(string texto)
        {
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();
                await Escrever(texto);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #endregion
        #region MÉTODO PARA IMPRIMIR BINARIO
        /// <summary>
        /// Sends raw bytes between the usual setup commands and the closing CR LF; the bytes are
        /// written without change, so they may carry their own ESC/POS commands.
        /// </summary>
        public static async Task ImprimirAsync(byte[] dados)
        {
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();
                await Escrever(dados);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        /// <summary>
        /// Sends count bytes of buffer starting at offset, with the same setup and ending as the
        /// array overload.
        /// </summary>
        public static async Task ImprimirAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                await EspacoPadrao();
                await Esquerda();
                await Escrever(buffer, offset, count);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }
        #endregion

        #region METODOS AUXILIARES
        /// <summary>
        /// Sends only the closing CR LF, without verifying the connection.
        /// </summary>
        public static async Task EncerrarAsync()
        {
            await Encerrar();
        }

        /// <summary>
        /// Draws one separator in normal font; because Traco either returns 1 or throws, the result
        /// is 1 whenever this method returns.
        /// </summary>
        public static async Task<int> ImprimirLinhaAsync()
        {
            var ret = -1;
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                ret = await Traco();
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Feeds quantidadeQuebra blank lines; zero or a negative count sends an empty string. Like
        /// ImprimirLinhaAsync, it returns 1 whenever it returns.
        /// </summary>
        public static async Task<int> ImprimirQuebraAsync(int quantidadeQuebra)
        {
            var ret = -1;
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                ret = await Quebra(quantidadeQuebra);
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Draws one dotted line whose length follows the current Impressora width; returns 1
        /// whenever it returns.
        /// </summary>
        public static async Task<int> ImprimirLinhaPontilhadaAsync()
        {
            var ret = -1;
            try
            {
                await VerificarBluetooth();

                await FonteNormal();
                ret = await TracoLinhaPontilhada();
                await Encerrar();
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Prints a bitmap as raster data without the connection check that the other entry points
        /// perform.
        /// </summary>
        public static async Task<int> ImprimirImagemAsync(SKBitmap bmp)
        {
            return await Imprimir(bmp);
        }

        /// <summary>
        /// Metodo que faz a verificação da conexão bluetooth para realizar as impressões
        /// Lembrando, antes de preciso ativar a conexão para fazer a impressão
        /// </summary>
        public static async Task VerificarBluetooth()
        {
            // Two preconditions, each with its own message: GerenciaImpressao must already hold a
            // Bluetooth client, and ConectadoAsync must report a live connection.
            if (GerenciaImpressao.BluetoothCliente == null)
                throw new Exception("A conexão precisa ser aberta para iniciar o uso da impressora");

            if (!await GerenciaImpressao.ConectadoAsync())
                throw new Exception("Não foi possível conectar através do bluetooth");
            await Task.Delay(0);
        }

        /// <summary>
        /// Writes the spaces that pad valor to qtdePermitida columns and returns Espaco's result.
        /// Callers write valor before the padding to left-align it or after to right-align it;
        /// 12,50 padded to 8 writes 3 spaces, while a value wider than its column gets no padding
        /// at all. valor must be non-null.
        /// </summary>
        private static async Task<int> PrepararEspaco(string valor, int qtdePermitida)
        {
            string valorRetorno = valor.ToUpper();

            return await Espaco(qtdePermitida - valor.Length);
        }
        #endregion

        #region METODOS ESCPOS - COMANDOS
        /// <summary>
        /// Sends ESC ! with parameter 0, the ESC/POS print mode command with every mode bit
        /// cleared; like the helpers below, it builds the command as a string of character codes
        /// and returns 1 or propagates the failure.
        /// </summary>
        async static Task<int> FonteNormal()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)33).ToString() + ((char)0).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends ESC ! with parameter 48 followed by an additional 0 character.
        /// </summary>
        async static Task<int> FonteGrande()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)33).ToString() + ((char)48).ToString() + ((char)0).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Sends a 0 character followed by intencidade as a single character code.
        /// </summary>
        async static Task<int> ConfigurarIntensidade(int intencidade)
        {
            var ret = -1;
            try
            {
                string comando = ((char)0).ToString() + ((char)intencidade).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends ESC M 1, the ESC/POS selection of the second character font; the NFC-e layouts
        /// count 63 characters per row in this font on 80 mm.
        /// </summary>
        async static Task<int> FontePequena()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)77).ToString() + ((char)1).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends ESC 2, the ESC/POS default line spacing command, followed by character 13; every
        /// layout calls it at the start.
        /// </summary>
        async static Task<int> EspacoPadrao()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)50).ToString() + ((char)13).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends the text as given; its encoding and delivery are left to
        /// GerenciaImpressao.EscreverAsync.
        /// </summary>
        async static Task<int> Escrever(string texto)
        {
            var ret = -1;
            try
            {
                await GerenciaImpressao.EscreverAsync(texto);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends a byte array unchanged through the byte overload of EscreverAsync.
        /// </summary>
        async static Task<int> Escrever(byte[] dados)
        {
            var ret = -1;
            try
            {                
                await GerenciaImpressao.EscreverAsync(dados);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends count bytes of buffer from offset; Imprimir relies on this overload to push an
        /// image block by block.
        /// </summary>
        async static Task<int> Escrever(byte[] buffer, int offset, int count)
        {
            var ret = -1;
            try
            {
                await GerenciaImpressao.EscreverAsync(buffer, offset, count);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// ESC a with 0, 1 or 2 selects left, centre or right justification in ESC/POS; this helper
        /// and the next two differ only in that parameter.
        /// </summary>
        async static Task<int> Esquerda()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)97).ToString() + ((char)0).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        async static Task<int> Centralizar()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)97).ToString() + ((char)1).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        async static Task<int> Direita()
        {
            var ret = -1;
            try
            {
                string comando = ((char)27).ToString() + ((char)97).ToString() + ((char)2).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// ESC E with 1 turns emphasised (bold) mode on, and with 0 turns it off.
        /// </summary>
        async static Task<int> Negritar(bool negrito)
        {
            var ret = -1;
            try
            {
                string comando = string.Empty;
                comando += ((char)27).ToString() + ((char)69).ToString();

                if (negrito)
                    comando += ((char)1).ToString();
                else
                    comando += ((char)0).ToString();

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Public so callers can finish a line without the connection check; the command is only CR
        /// LF.
        /// </summary>
        public async static Task<int> Encerrar()
        {
            var ret = -1;
            try
            {
                string comando = "\r\n";

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Builds qtdeQuebras line feeds into one string and sends them in a single write; a count
        /// of zero or less sends an empty string.
        /// </summary>
        async static Task<int> Quebra(int qtdeQuebras)
        {
            var ret = -1;
            try
            {
                string comando = string.Empty;

                for (int i = 0; i < qtdeQuebras; i++)
                    comando += "\n";

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Sends qtdeQuebras spaces in a single write; for zero or a negative count nothing is sent
        /// and -1 is returned. This quiet no-op is what lets PrepararEspaco and the layout
        /// arithmetic tolerate values wider than their column.
        /// </summary>
        async static Task<int> Espaco(int qtdeQuebras)
        {
            var ret = -1;
            try
            {
                string comando = string.Empty;

                for (int i = 1; i <= qtdeQuebras; i++)
                    comando += " ";
                if (!string.IsNullOrEmpty(comando))
                {
                    await GerenciaImpressao.EscreverAsync(comando);
                    ret = 1;
                }
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// A fixed run of six spaces.
        /// </summary>
        async static Task<int> Tabular()
        {
            return await Espaco(6);
        }

        /// <summary>
        /// Separator row of underscores ending in a newline, the longer row for 80 mm and the
        /// shorter one for every other width, so callers need no Quebra after it.
        /// </summary>
        async static Task<int> Traco()
        {
            var ret = -1;
            try
            {
                string comando = string.Empty;
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    comando = "________________________________________________\n";
                else
                    comando = "________________________________\n";

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }
        /// <summary>
        /// Dotted counterpart of Traco, with the same width rule and trailing newline.
        /// </summary>
        async static Task<int> TracoLinhaPontilhada()
        {
            var ret = -1;
            try
            {
                string comando = string.Empty;
                if (Impressora == EnumeradoresU.Impressora.i80mm)
                    comando = "................................................\n";
                else
                    comando = "................................\n";

                await GerenciaImpressao.EscreverAsync(comando);
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Decodes the bytes with the ASCII encoding, in which every byte above 127 becomes '?'.
        /// </summary>
        async static Task<string> ConverterBytesParaAsciiString(byte[] bytes)
        {
            var asciiString = System.Text.Encoding.ASCII.GetString(bytes);
            await Task.Delay(0);
            return asciiString;
        }

        /// <summary>
        /// Prints a bitmap: three zero bytes first, then one buffer made of ESC @, a fixed
        /// eight-byte sequence and the raster rows from GerarGSv0, sent in 512-byte blocks with a
        /// 100 ms pause after each block. bmp must be non-null.
        /// </summary>
        async static Task<int> Imprimir(SKBitmap bmp)
        {
            var ret = -1;
            try
            {
                // The three-byte block is written on its own, before the image buffer is built.
                var miDadoGrafico = new byte[3];
                await Escrever(miDadoGrafico, 0, miDadoGrafico.Length);
                byte[] img = GerarGSv0(bmp);

                byte[] prnImg = new byte[0];
                // ESC @ is the ESC/POS initialisation, so each image clears font, bold and
                // alignment, and a layout that continues with text must set them again.
                prnImg = AddElementos(new byte[0], new byte[] { 0x1b, 0x40 });
                // This fixed sequence is sent unchanged between the initialisation and the raster
                // data.
                prnImg = AddElementos(prnImg, new byte[] { 0x1f, 0x1b, 0x1f, 0x41, 0x04, 0x06, 0x07, 0x05 });

                prnImg = AddElementos(prnImg, img);

                int sleep_time = 100;
                int block_size = 512;
                // Ceiling division: a 5,610-byte buffer gives 10 full blocks plus one of 490
                // bytes, so 11 writes and at least 1.1 s of pauses.
                int num_blocks = prnImg.Length / block_size + (prnImg.Length % block_size == 0 ? 0 : 1);

                for (int count = 0; count < num_blocks; count++)
                {
                    // Every block but the last holds 512 bytes; the last carries the remainder, or
                    // a full block when the length is an exact multiple of 512.
                    if (prnImg.Length - (count * block_size) > block_size)
                        await Escrever(prnImg, count * block_size, block_size);
                    else
                        await Escrever(prnImg, count * block_size, prnImg.Length - (count * block_size));
                    await Task.Delay(sleep_time);
                }
                ret = 1;
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return ret;
        }

        /// <summary>
        /// Returns a new array holding ori followed by elements; neither input is changed, so every
        /// call copies the whole accumulated buffer.
        /// </summary>
        private static byte[] AddElementos(byte[] ori, byte[] elements)
        {
            var result = new byte[ori.Length + elements.Length];
            ori.CopyTo(result, 0);
            elements.CopyTo(result, ori.Length);
            return result;
        }

        /// <summary>
        /// Turns the bitmap into GS v 0 raster commands, one per pixel row because size is 1. Each
        /// row is an 8-byte header followed by its bitmap bytes, one bit per pixel with the
        /// leftmost pixel in the most significant bit, and 1 meaning a printed dot.
        /// </summary>
        private static byte[] GerarGSv0(SKBitmap bmp)
        {
            SKColor color;
            long p = 0;
            int size = 1;

            // Header template: the first three bytes spell GS v 0 as the method name says and byte
            // 3 stays 0; bytes 4 and 5 receive the width in bytes and bytes 6 and 7 the block
            // height, each low byte first.
            byte[] cfd2 = new byte[] { 29, 118, 48, 0, 0, 0, 0, 0 };
            int hLNQuantidade = bmp.Height / size + (bmp.Height % size == 0 ? 0 : 1);
            // Width rounded up to whole bytes: 384 px gives 48 bytes, while 390 px gives 49,
            // leaving the last two bits of each row as padding.
            int wLNQuantidade = (bmp.Width % 8 == 0 ? bmp.Width : bmp.Width + (8 - (bmp.Width % 8))) / 8;

            // Buffer size is every row's data plus one header per block: a 384 x 100 image needs
            // 100 x 48 + 100 x 8 = 5,600 bytes.
            byte[] retornoRastreador = new byte[(bmp.Height * wLNQuantidade) + (hLNQuantidade * cfd2.Length)];

            for (int y = 0; y < bmp.Height; ++y)
            {
                byte currentbyte = 0;

                // With size 1 this holds for every row, so each row gets its own header at y *
                // (wLNQuantidade + 8), the same offset p reaches after the previous row's data.
                if (y == 0 || y % size == 0)
                {
                    cfd2[4] = (byte)wLNQuantidade;
                    cfd2[5] = (byte)(wLNQuantidade >> 8);

                    // Block height is size for every block except a final partial one, which gets
                    // the remainder of Height / size; with size 1 it is always 1.
                    int calcLih = (y / size + 1 < hLNQuantidade ? size : (bmp.Height % size == 0) ? size : bmp.Height % size);
                    cfd2[6] = (byte)calcLih;
                    cfd2[7] = (byte)(calcLih >> 8);

                    cfd2.CopyTo(retornoRastreador, y * wLNQuantidade + (y / size) * cfd2.Length);
                    p += cfd2.Length;
                }

                for (int x = 0; x < wLNQuantidade * 8; ++x)
                {
                    if (x < bmp.Width)
                    {
                        color = bmp.GetPixel(x, y);
                        // Only pure white (255, 255, 255) becomes a 0 bit; every other colour,
                        // light grey included, prints as a dot, and the alpha channel is not
                        // examined.
                        if ((color.Red == 255 && color.Green == 255 && color.Blue == 255))
                        {
                            currentbyte = (byte)(currentbyte << 1 | 0);
                        }
                        else
                        {
                            currentbyte = (byte)(currentbyte << 1 | 1);
                        }
                    }
                    else
                    {
                        // Columns beyond the real width are filled with white bits so every row
                        // ends on a whole byte.
                        currentbyte = (byte)(currentbyte << 1 | 0);
                    }

                    // A byte is stored after every eighth bit; older bits need no reset because
                    // eight left shifts of a byte push them out.
                    if (x > 0 && (x + 1) % 8 == 0)
                    {
                        retornoRastreador[p] = currentbyte;
                        ++p;
                    }
                }
            }
            return retornoRastreador;
        }
        #endregion               
    }
}
