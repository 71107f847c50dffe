/*
 * Turns an SKBitmap into ESC/POS bit-image data. GetBitsImageData reduces every pixel to one bit.
 * ConvertImagemToByte packs those bits into 24-dot-high bands, each preceded by an ESC * header
 * and followed by a line feed. The byte list is cleared after each band, so it holds one band at a
 * time.
 */
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
namespace TelsaNo.NFCe.Service
{
    public class PrintImagemService
    {
        /// <summary>
        /// Bits are stored row by row, at index row * width + column. Gray is 0.3R + 0.59G + 0.11B,
        /// and a bit is set (dark) when gray is below 127: (100,100,100) gives 100 and is set,
        /// while (200,200,200) gives 200 and is not. Alpha is ignored.
        /// </summary>
        private BitArray GetBitsImageData(SKBitmap bmp)
        {
            int index = 0; int sliceHeight = 127;
            var bitImageData = new BitArray(bmp.Width * bmp.Height);

            for (int i = 0; i < bmp.Height; i++)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    var pixel = bmp.GetPixel(j, i);

                    var red = pixel.Red;
                    var green = pixel.Green;
                    var blue = pixel.Blue;

                    int grayscale = Convert.ToInt32(red * .3 + green * .59 + blue * .11);

                    bitImageData.Set(index, (grayscale < sliceHeight));

                    index += 1;
                }

            }
            return bitImageData;
        }
        private byte[] BuildPosCommand(byte[] command, params Byte[] args)
        {
            byte[] result = new byte[command.Length + args.Length];
            Array.Copy(command, 0, result, 0, command.Length);
            Array.Copy(args, 0, result, command.Length, args.Length);
            return result;
        }
        /// <summary>
        /// Declared async void with no await, so it runs synchronously and gives the caller nothing
        /// to await or inspect.
        /// </summary>
        public async void ConvertImagemToByte(SKBitmap bmpFile)
        {
            byte[] cmdBitImg = new byte[] { 0x1B, 0x2A };
            byte[] cmdSetTraco = new byte[] { 0x1B, 0x33 };
            byte[] cmdRula = new byte[] { 0x0A };

            try
            {
                List<byte> byteImg = new List<byte>();

                var imageData = GetBitsImageData(bmpFile);

                // The width goes into the command as low and high bytes, e.g. 384 dots gives v1 =
                // 128 and v2 = 1.
                byte v1 = Convert.ToByte(bmpFile.Width & 0xFF);
                byte v2 = Convert.ToByte((bmpFile.Width >> 8) & 0xFF);

                // ESC * with mode 33 selects 24-dot double-density bit images. ESC 3 24 sets a
                // 24-dot line spacing so consecutive bands join without gaps, and that spacing
                // command is added only before the first band.
                var cmdBMP = BuildPosCommand(cmdBitImg, new byte[] { 33, v1, v2 });
                var cmdTraco = BuildPosCommand(cmdSetTraco, new byte[] { 24 });
                var cmdTet = BuildPosCommand(cmdSetTraco, new byte[] { 30 });

                byteImg.AddRange(cmdTraco);

                int offset = 0;
                while (offset < bmpFile.Height)
                {

                    //Passa as propriedades da imagem para impressora
                    byteImg.AddRange(cmdBMP); //INICIA A IMAGEM

                    int c = 0;
                    // Three bytes per column cover 24 vertical dots, with the most significant bit
                    // at the top.
                    var bytes_img = new byte[3 * bmpFile.Width];
                    for (int x = 0; x < bmpFile.Width; ++x)
                    {
                        for (int k = 0; k <= 2; ++k)
                        {
                            byte slice = 0;
                            for (int b = 0; b <= 7; ++b)
                            {
                                // Because offset is always a multiple of 24, this reads the bit of
                                // row offset + 8k + b, e.g. offset 24, k 1, b 2 reads row 34. Rows
                                // past the bottom of the image read as white.
                                int y = (((offset / 8) + k) * 8 + b) * bmpFile.Width + x;
                                bool v = false;
                                if (y < imageData.Length)
                                {
                                    v = imageData.Get(y);
                                }
                                // XOR into a zero bit acts as OR, since each bit position is
                                // written only once.
                                slice = Convert.ToByte(slice ^ Convert.ToByte(((v ? 1 : 0) << (7 - b))));
                            }
                            bytes_img[c + k] = slice;
                        }
                        c += 3;
                    }

                    byteImg.AddRange(bytes_img);

                    offset = offset + 24;

                    byteImg.AddRange(cmdRula);

                    var teste = Encoding.ASCII.GetString(byteImg.ToArray());
                    byteImg.Clear();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
