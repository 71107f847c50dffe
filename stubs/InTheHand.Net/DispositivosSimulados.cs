// Stands in for 32feet (InTheHand.Net.Bluetooth): the phone's paired printers, set by the phone or a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace InTheHand.Net.Sockets
{
    public static class DispositivosSimulados
    {
        /// <summary>Names of the printers paired with the phone.</summary>
        public static List<string> Pareados { get; set; } = new List<string>();

        /// <summary>Folder where each printer's bytes are appended to "&lt;nome&gt;.bin".</summary>
        public static string PastaCaptura { get; set; } = Path.Combine(Path.GetTempPath(), "TelsaNo-impressoras");

        public static BluetoothAddress Endereco(string nome)
        {
            using (var md5 = MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(nome));
                ulong valor = 0;
                for (int i = 0; i < 6; i++)
                    valor = (valor << 8) | h[i];
                return new BluetoothAddress(valor);
            }
        }

        public static string Nome(BluetoothAddress endereco)
        {
            return (Pareados ?? new List<string>()).FirstOrDefault(n => n != null && Endereco(n).Equals(endereco));
        }

        public static string ArquivoCaptura(string nome)
        {
            string arquivo = new string(nome.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(PastaCaptura, arquivo + ".bin");
        }
    }
}
