using DalteLix.Fiscal.Negocio.Impressao.QrCode;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;

namespace DalteLix.Fiscal.Negocio.Impressao.CodeBar
{
    /// <summary>
    /// Draws the 44-digit access key as CODE-128 across the 80 mm paper (the NF-e DANFE is 80 mm only).
    /// </summary>
    public class GerenciaCodigoBarras
    {
        public async Task<SKBitmap> GerarImagemAsync(string codigo)
        {
            try
            {
                // Without side margins the 44 digits fit at 2 dots per module; the paper edge is the quiet zone.
                var dicas = new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } };
                BitMatrix matriz = await Task.Run(() => new ZXing.OneD.Code128Writer().encode(codigo, BarcodeFormat.CODE_128, 576, 80, dicas));
                return GerenciaQrCode.Pintar(matriz);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
