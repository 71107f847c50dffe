/*
 * Draws a Modelo.Boleto as two bitmaps for the roll printer. GerarImagemBoletoAsync builds two
 * lists of (text, bold) lines through Titulo, Linha and Campo, and encodes banco.CodigoBarras as
 * ITF with ZXing. Desenhar then wraps each line with Quebrar to the paper width and paints the
 * text, plus the bars for the slip only. The width follows GerenciaImpressao.TipoImpressora at the
 * time of the call. The returned SKBitmaps are not disposed here, so the caller owns them.
 */
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Util;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;

namespace DalteLix.Fiscal.Negocio.Impressao.Boleto
{
    /// <summary>
    /// Draws the boleto for the roll printer: Item1 the slip (ficha de compensação) with its ITF
    /// barcode standing along the paper, Item2 the payer receipt.
    /// </summary>
    public class GerenciaImagemBoleto
    {
        /// <summary>
        /// Text size in pixels; the line height used by Desenhar is derived from this font's
        /// spacing.
        /// </summary>
        private const float TamanhoFonte = 20;
        /// <summary>
        /// Blank space in dots, used at the left, at the top and bottom, and above and below the
        /// barcode.
        /// </summary>
        private const int Margem = 8;
        /// <summary>
        /// Each barcode module takes 2 dots along the paper; for example, a 200-module code is 400
        /// dots tall.
        /// </summary>
        private const int ModuloBarras = 2;

        public async Task<Tuple<SKBitmap, SKBitmap>> GerarImagemBoletoAsync(Modelo.Boleto boleto)
        {
            try
            {
                // A 58 mm printer gets 384 dots; every other printer type gets 576.
                int largura = GerenciaImpressao.TipoImpressora == EnumeradoresU.Impressora.i58mm ? 384 : 576;
                Modelo.Banco banco = boleto.Banco;

                // Item2 is true for bold lines (Titulo) and false for regular ones (Linha and
                // Campo).
                var ficha = new List<Tuple<string, bool>>();
                Titulo(ficha, $"{banco.NomeBanco} | {banco.CodigoBanco}");
                Linha(ficha, banco.LinhaDigitavel);
                // An empty string still becomes one blank line, because Quebrar yields at least
                // one line.
                Linha(ficha, "");
                Campo(ficha, "Local de pagamento", boleto.LocalPagamento);
                Campo(ficha, "Vencimento", banco.DataVencimento);
                Campo(ficha, "Beneficiário", boleto.Beneficiario?.Resumo);
                Campo(ficha, "Agência/Código do beneficiário", banco.AgenciaCodigoBeneficiario);
                Campo(ficha, "Data do documento", banco.DataDocumento);
                Campo(ficha, "Nº do documento", banco.NumeroDocumento);
                Campo(ficha, "Espécie doc.", banco.EspecieDocumento);
                Campo(ficha, "Aceite", banco.Aceite);
                Campo(ficha, "Data do processamento", banco.DataProcessamento);
                Campo(ficha, "Nosso número", banco.NossoNumero);
                Campo(ficha, "Uso do banco", banco.UsoDoBanco);
                Campo(ficha, "Carteira", banco.Carteira);
                Campo(ficha, "Espécie", banco.Especie);
                Campo(ficha, "Quantidade", banco.Quantidade);
                Campo(ficha, "Valor", banco.Valor);
                Campo(ficha, "(=) Valor do documento", banco.ValorDoDocumento);
                Campo(ficha, "(-) Desconto/Abatimento", banco.DescontoAbatimento);
                Campo(ficha, "(-) Outras deduções", banco.OutrasDeducoes);
                Campo(ficha, "(+) Mora/Multa", banco.MoraMulta);
                Campo(ficha, "(+) Outros acréscimos", banco.OutrosAcrescimos);
                Campo(ficha, "(=) Valor cobrado", banco.ValorCobrado);
                Titulo(ficha, "Instruções (de responsabilidade do beneficiário)");
                // Only the non-empty messages are printed, in order, up to six.
                foreach (string m in new[] { banco.Mensagem1, banco.Mensagem2, banco.Mensagem3, banco.Mensagem4, banco.Mensagem5, banco.Mensagem6 }.Where(m => !string.IsNullOrEmpty(m)))
                    Linha(ficha, m);
                Titulo(ficha, "Pagador");
                // A null PagadorAvalista gives empty lines here, because Linha replaces null with
                // an empty string.
                Linha(ficha, boleto.PagadorAvalista?.ResumoPagadorAvalista);
                Linha(ficha, boleto.PagadorAvalista?.ResumoEndereco);

                var recibo = new List<Tuple<string, bool>>();
                Titulo(recibo, $"{banco.NomeBanco} | {banco.CodigoBanco}");
                Titulo(recibo, "RECIBO DO PAGADOR");
                Linha(recibo, banco.LinhaDigitavel);
                Linha(recibo, "");
                Campo(recibo, "Beneficiário", boleto.Beneficiario?.Resumo);
                Campo(recibo, "Agência/Código do beneficiário", banco.AgenciaCodigoBeneficiario);
                Campo(recibo, "Pagador", boleto.PagadorAvalista?.ResumoPagadorAvalista);
                Campo(recibo, "Vencimento", banco.DataVencimento);
                Campo(recibo, "Nosso número", banco.NossoNumero);
                Campo(recibo, "Nº do documento", banco.NumeroDocumento);
                Campo(recibo, "(=) Valor do documento", banco.ValorDoDocumento);
                Campo(recibo, "(=) Valor cobrado", banco.ValorCobrado);
                Linha(recibo, "");
                Linha(recibo, "Autenticação mecânica");

                // Width 0 and height 1 give a one-row matrix in which each column is one module;
                // Desenhar reads only row 0. Encoding errors propagate to the caller.
                BitMatrix barras = await Task.Run(() => new ZXing.OneD.ITFWriter().encode(banco.CodigoBarras, BarcodeFormat.ITF, 0, 1));

                // The receipt gets null bars, so its bitmap has no barcode area.
                return Tuple.Create(Desenhar(ficha, largura, barras), Desenhar(recibo, largura, null));
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void Titulo(List<Tuple<string, bool>> linhas, string texto)
        {
            // Null text turns into an empty bold line rather than failing later in Quebrar.
            linhas.Add(Tuple.Create(texto ?? string.Empty, true));
        }

        private static void Linha(List<Tuple<string, bool>> linhas, string texto)
        {
            linhas.Add(Tuple.Create(texto ?? string.Empty, false));
        }

        private static void Campo(List<Tuple<string, bool>> linhas, string rotulo, string valor)
        {
            // A null value still prints the label followed by ": ", because interpolation renders
            // null as empty.
            linhas.Add(Tuple.Create($"{rotulo}: {valor}", false));
        }

        /// <summary>
        /// Text lines wrapped to the width, then the barcode (if any) with its bars running across
        /// the paper, each module ModuloBarras dots long.
        /// </summary>
        private static SKBitmap Desenhar(List<Tuple<string, bool>> linhas, int largura, BitMatrix barras)
        {
            // Anti-aliasing is off, so the glyph edges stay pure black and white for the printer.
            using (var fonte = new SKPaint { Typeface = SKTypeface.Default, TextSize = TamanhoFonte, Color = SKColors.Black, IsAntialias = false })
            using (var negrito = new SKPaint { Typeface = SKTypeface.Default, TextSize = TamanhoFonte, Color = SKColors.Black, IsAntialias = false, FakeBoldText = true })
            {
                var quebradas = new List<Tuple<string, SKPaint>>();
                foreach (var l in linhas)
                {
                    SKPaint p = l.Item2 ? negrito : fonte;
                    // Lines wrap inside the margins: 576 − 2×8 = 560 dots at 80 mm, and 368 at 58
                    // mm.
                    foreach (string parte in Quebrar(l.Item1, p, largura - 2 * Margem))
                        quebradas.Add(Tuple.Create(parte, p));
                }

                // Bold lines use the regular font's spacing too, rounded up so that rows never
                // overlap.
                int alturaLinha = (int)Math.Ceiling(fonte.FontSpacing);
                int alturaTexto = Margem + quebradas.Count * alturaLinha;
                // Example: 200 modules give 200×2 + 16 = 416 dots; with no barcode this is 0.
                int alturaBarras = barras == null ? 0 : barras.Width * ModuloBarras + 2 * Margem;

                // Total height is the top margin plus the text, plus the barcode area, plus the
                // bottom margin; 40 lines of 24 dots with the example above give 968 + 416 + 8 =
                // 1392.
                var bmp = new SKBitmap(largura, alturaTexto + alturaBarras + Margem);
                using (var canvas = new SKCanvas(bmp))
                {
                    canvas.Clear(SKColors.White);

                    // Ascent is negative, so subtracting it moves the first baseline down enough
                    // for the tallest glyph to clear the top margin.
                    float y = Margem - fonte.FontMetrics.Ascent;
                    foreach (var l in quebradas)
                    {
                        canvas.DrawText(l.Item1, Margem, y, l.Item2);
                        y += alturaLinha;
                    }

                    if (barras != null)
                    {
                        // The bars start one margin below the last text line.
                        int topo = alturaTexto + Margem;
                        // The bars span the middle two-thirds of the paper: at 576 dots, x0 is 96
                        // and each bar is 384 wide.
                        int x0 = largura / 6;
                        for (int i = 0; i < barras.Width; i++)
                            if (barras[i, 0])
                                canvas.DrawRect(SKRect.Create(x0, topo + i * ModuloBarras, largura - 2 * x0, ModuloBarras), fonte);
                    }
                }
                return bmp;
            }
        }

        /// <summary>
        /// Greedy word wrap by measured width. It always yields at least one line, so empty text
        /// still takes one row.
        /// </summary>
        private static IEnumerable<string> Quebrar(string texto, SKPaint fonte, float largura)
        {
            string linha = string.Empty;
            // The text is never null here, because Titulo, Linha and Campo all build non-null
            // strings. Consecutive spaces produce empty words, which are kept.
            foreach (string palavra in texto.Split(' '))
            {
                string tentativa = linha.Length == 0 ? palavra : linha + " " + palavra;
                if (fonte.MeasureText(tentativa) <= largura)
                {
                    linha = tentativa;
                    continue;
                }
                // The current line is full, so it is emitted; it can be empty only when a word is
                // too wide at the very start.
                if (linha.Length > 0)
                    yield return linha;
                linha = palavra;
                // A word wider than the line is cut with BreakText; Max(1, ...) ensures progress
                // even when not one character fits, and the leftover piece starts the next line.
                while (linha.Length > 1 && fonte.MeasureText(linha) > largura)
                {
                    int cabe = Math.Max(1, (int)fonte.BreakText(linha, largura));
                    yield return linha.Substring(0, cabe);
                    linha = linha.Substring(cabe);
                }
            }
            // The last partial line is always emitted; an empty input yields a single empty
            // string.
            yield return linha;
        }
    }
}
