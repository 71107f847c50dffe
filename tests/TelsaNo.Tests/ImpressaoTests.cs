/*
 * Tests three printing failures against simulated Bluetooth devices: printing with no open
 * connection, printing a DANFE for a model 55 note, and connecting to a printer that is not
 * paired. It also holds helpers that rebuild raster images from a printer's capture bytes and
 * decode QR, Code 128 and ITF barcodes from them with ZXing. The constructor sets the static
 * simulated-device state and closes any open connection, and Dispose closes it again and deletes
 * the capture folder. Because the print manager is static, these two steps keep one test's
 * connection from reaching the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalteLix.Fiscal.Negocio.Impressao.Bluetooth;
using DalteLix.Fiscal.Negocio.Impressao.EscPos;
using DalteLix.Fiscal.Util;
using InTheHand.Net.Sockets;
using Xunit;
using ZXing;
using ZXing.Common;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Printing's error paths (the print jobs are tested through the app), and the readers of the raster
    /// images in a printer's capture file that the job tests use.
    /// </summary>
    public class ImpressaoTests : IDisposable
    {
        private const string Impressora = "MPT-II TESTE";

        public ImpressaoTests()
        {
            // The folder gets a fresh GUID for each instance, and xUnit builds a new instance for
            // each test, so no test sees another test's capture files.
            DispositivosSimulados.PastaCaptura = Path.Combine(Path.GetTempPath(), "TelsaNo.Tests-impressao-" + Guid.NewGuid().ToString("N"));
            // The test printer is paired here, but "IMPRESSORA DESCONHECIDA" is not, and the
            // connect-failure test depends on that.
            DispositivosSimulados.Pareados = new List<string> { "FONE BT", Impressora };
            GerenciaImpressao.FecharAsync().Wait();
        }

        public void Dispose()
        {
            GerenciaImpressao.FecharAsync().Wait();
            if (Directory.Exists(DispositivosSimulados.PastaCaptura))
                Directory.Delete(DispositivosSimulados.PastaCaptura, true);
        }

        [Fact]
        public async Task ImprimirSemConexao_DaAMensagemDaBiblioteca()
        {
            // Nothing was connected after the constructor closed the manager, so the library's own
            // "connection must be opened" message is expected.
            var erro = await Assert.ThrowsAsync<Exception>(() => ImpressaoEscPos.ImprimirAsync("TESTE"));

            Assert.Equal("A conexão precisa ser aberta para iniciar o uso da impressora", erro.Message);
        }

        [Fact]
        public async Task DanfeNFeQueNaoPodeSerImpressa_FalhaEmVezDeDarComoImpressa()
        {
            // The test connects first so that the failure comes from the note's model and not from
            // a missing connection.
            await GerenciaImpressao.ConectarAsync(Impressora, EnumeradoresU.Impressora.Bluetooth);
            var docDFe = new DalteLix.Fiscal.Negocio.GerenciaIntegracaoDFe(EnumeradoresU.TipoAmbiente.Homologacao, "0", "11222333000181", "PK", "CK", "000001", "CSC");
            docDFe.nfe.infNFe.ide.mod = 55;

            var erro = await Assert.ThrowsAsync<Exception>(() => ImpressaoEscPos.ImprimirDanfeAsync(docDFe));

            Assert.Equal("Não foi identificado o tipo de comunicação com a receita", erro.Message);
        }

        [Fact]
        public async Task ConectarImpressoraNaoPareada_Falha()
        {
            await Assert.ThrowsAnyAsync<Exception>(() => GerenciaImpressao.ConectarAsync("IMPRESSORA DESCONHECIDA", EnumeradoresU.Impressora.Bluetooth));

            // A failed connect must leave no client behind, report disconnected, and write no
            // capture file.
            Assert.Null(GerenciaImpressao.BluetoothCliente);
            Assert.False(await GerenciaImpressao.ConectadoAsync());
            Assert.False(Directory.Exists(DispositivosSimulados.PastaCaptura) && Directory.EnumerateFiles(DispositivosSimulados.PastaCaptura).Any());
        }

        /// <summary>
        /// Rebuilds the raster images from the GS v 0 rows (1D 76 30 00 xL xH yL yH + data); rows that
        /// follow each other directly belong to one image. [x, y] is true for a black dot.
        /// </summary>
        internal static List<bool[,]> Imagens(byte[] captura)
        {
            var imagens = new List<bool[,]>();
            var linhas = new List<bool[]>();
            int fimAnterior = -1;
            // The scan moves one byte at a time looking for the four-byte prefix, and it stops
            // once fewer than the 8 header bytes remain.
            for (int i = 0; i + 8 <= captura.Length; i++)
            {
                if (captura[i] != 0x1D || captura[i + 1] != 0x76 || captura[i + 2] != 0x30 || captura[i + 3] != 0x00)
                    continue;
                // Both sizes are little-endian. For example, xL 48 and xH 0 give 48 bytes per row,
                // which is 384 dots across.
                int bytesLinha = captura[i + 4] + captura[i + 5] * 256;
                int altura = captura[i + 6] + captura[i + 7] * 256;
                // A command that does not start exactly where the previous block ended closes the
                // current image and starts a new one.
                if (i != fimAnterior && linhas.Count > 0)
                {
                    imagens.Add(Montar(linhas));
                    linhas.Clear();
                }
                for (int y = 0; y < altura; y++)
                {
                    var linha = new bool[bytesLinha * 8];
                    for (int x = 0; x < linha.Length; x++)
                        linha[x] = (captura[i + 8 + y * bytesLinha + x / 8] & (0x80 >> (x % 8))) != 0;
                    linhas.Add(linha);
                }
                fimAnterior = i + 8 + altura * bytesLinha;
                // The index is set one short of the block's end because the loop's i++ brings it
                // to the first byte after the block.
                i = fimAnterior - 1;
            }
            if (linhas.Count > 0)
                imagens.Add(Montar(linhas));
            return imagens;
        }

        private static bool[,] Montar(List<bool[]> linhas)
        {
            // The width comes from the first row, and the image is indexed as [x across, y down].
            var img = new bool[linhas[0].Length, linhas.Count];
            for (int y = 0; y < linhas.Count; y++)
                for (int x = 0; x < linhas[y].Length; x++)
                    img[x, y] = linhas[y][x];
            return img;
        }

        internal static string LerQrCode(bool[,] img)
        {
            return new ZXing.QrCode.QRCodeReader().decode(Binaria(img, false), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        internal static string LerCode128(bool[,] img)
        {
            return new ZXing.OneD.Code128Reader().decode(Binaria(img, false), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        /// <summary>The slip's bars run across the paper, so the image is read turned a quarter.</summary>
        internal static string LerItf(bool[,] img)
        {
            return new ZXing.OneD.ITFReader().decode(Binaria(img, true), new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } }).Text;
        }

        private static BinaryBitmap Binaria(bool[,] img, bool girar)
        {
            // When turning, width and height swap, so the bars that run across the paper become
            // vertical for the one-dimensional reader.
            int w = girar ? img.GetLength(1) : img.GetLength(0);
            int h = girar ? img.GetLength(0) : img.GetLength(1);
            var cinza = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    cinza[y * w + x] = (girar ? img[y, x] : img[x, y]) ? (byte)0 : (byte)255;
            // HybridBinarizer turns the gray values back into bits for the ZXing readers.
            return new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(cinza, w, h, RGBLuminanceSource.BitmapFormat.Gray8)));
        }
    }
}
