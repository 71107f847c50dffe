/*
 * Encodes a URL as a QR code at error-correction level M and paints ZXing's bit matrix into a
 * SkiaSharp bitmap for the receipt. Encoding runs on a thread-pool task; Pintar is shared with the
 * barcode drawer, which paints its CODE-128 matrix the same way.
 */
using DalteLix.Fiscal.Util;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;

namespace DalteLix.Fiscal.Negocio.Impressao.QrCode
{
    /// <summary>
    /// Draws the NFC-e QR code across the paper width, the code centred with a side of
    /// (int)tamanho fifths of that width.
    /// </summary>
    public class GerenciaQrCode
    {
        private const ECCLevel NivelCorrecao = ECCLevel.M;

        public async Task<SKBitmap> GerarImagemAsync(string url, EnumeradoresU.Impressora impressora, EnumeradoresU.QrCodeTamanho tamanho)
        {
            try
            {
                // Only i58mm gives 384 dots; i80mm and its aliases Termica, Epson and Bluetooth
                // give 576.
                int largura = impressora == EnumeradoresU.Impressora.i58mm ? 384 : 576;
                // Integer division: ExtraGrande (4) on 576 gives 460; Normal (2) on 384 gives 768
                // / 5 = 153.
                int lado = largura * (int)tamanho / 5;

                var dicas = new Dictionary<EncodeHintType, object> { { EncodeHintType.ERROR_CORRECTION, Nivel(NivelCorrecao) } };
                BitMatrix matriz = await Task.Run(() => new ZXing.QrCode.QRCodeWriter().encode(url, BarcodeFormat.QR_CODE, largura, lado, dicas));
                return Pintar(matriz);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static ZXing.QrCode.Internal.ErrorCorrectionLevel Nivel(ECCLevel nivel)
        {
            switch (nivel)
            {
                case ECCLevel.L: return ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                case ECCLevel.Q: return ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                case ECCLevel.H: return ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                default: return ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
            }
        }

        internal static SKBitmap Pintar(BitMatrix matriz)
        {
            // Row-major: module (x, y) lands at y * Width + x, set modules black and the rest
            // white.
            var pixels = new SKColor[matriz.Width * matriz.Height];
            for (int y = 0; y < matriz.Height; y++)
                for (int x = 0; x < matriz.Width; x++)
                    pixels[y * matriz.Width + x] = matriz[x, y] ? SKColors.Black : SKColors.White;

            var bmp = new SKBitmap(matriz.Width, matriz.Height);
            bmp.Pixels = pixels;
            return bmp;
        }
    }
}
