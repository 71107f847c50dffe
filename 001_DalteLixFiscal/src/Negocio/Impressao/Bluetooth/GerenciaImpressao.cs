/*
 * Holds one static Bluetooth serial link to a paired printer that every caller shares, and writes
 * raw bytes to it. ConectarAsync closes any earlier link, finds the paired device by name,
 * connects through the serial port service and only then stores the stream, the client and the
 * printer type. The EscreverAsync overloads convert text to single-byte Latin-1, then write and
 * flush each call. FecharAsync flushes and clears both references. Writing before a connection has
 * been opened throws.
 */
using DalteLix.Fiscal.Util;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DalteLix.Fiscal.Negocio.Impressao.Bluetooth
{
    /// <summary>
    /// Link to the ESC/POS printer over the Bluetooth serial port (SPP) of a paired device.
    /// </summary>
    public static class GerenciaImpressao
    {
        /// <summary>
        /// Defaults to 80 mm until a connection sets it; GerenciaImagemBoleto reads it to pick the
        /// bitmap width.
        /// </summary>
        public static EnumeradoresU.Impressora TipoImpressora { get; set; } = EnumeradoresU.Impressora.i80mm;
        public static BluetoothClient BluetoothCliente { get; private set; }
        /// <summary>
        /// Set only after a connect succeeds and cleared by FecharAsync; EscreverAsync uses it as
        /// the 'is open' check.
        /// </summary>
        private static Stream Fluxo;

        // Single-byte code page: the (char)27... commands go out as the same byte values.
        private static readonly Encoding Codificacao = Encoding.GetEncoding("ISO-8859-1");

        public static async Task ConectarAsync(string nomePareamento, EnumeradoresU.Impressora tipo)
        {
            try
            {
                // Closing first means a reconnect never leaves the previous client or stream
                // behind.
                await FecharAsync();

                BluetoothClient cliente = new BluetoothClient();
                // The name must match exactly (case-sensitive); if several paired devices share
                // it, the first one wins.
                BluetoothDeviceInfo dispositivo = cliente.PairedDevices.FirstOrDefault(d => d.DeviceName == nomePareamento);
                if (dispositivo == null)
                {
                    // The client is disposed here because it was never stored; after this throw
                    // the static state stays cleared, since FecharAsync already ran.
                    cliente.Dispose();
                    throw new Exception($"A impressora {nomePareamento} não está pareada com este dispositivo");
                }

                // Connect blocks, so it runs on the thread pool; if it fails, Fluxo and
                // BluetoothCliente stay null.
                await Task.Run(() => cliente.Connect(dispositivo.DeviceAddress, BluetoothService.SerialPort));
                Fluxo = cliente.GetStream();
                BluetoothCliente = cliente;
                TipoImpressora = tipo;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<bool> ConectadoAsync()
        {
            await Task.Delay(0);
            // Task.Delay(0) finishes at once; the result is false when no client is stored, and
            // otherwise reflects the client's Connected state.
            return BluetoothCliente != null && BluetoothCliente.Connected;
        }

        public static async Task EscreverAsync(string texto)
        {
            // Null text becomes an empty byte array, so the call still writes nothing and flushes.
            await EscreverAsync(Codificacao.GetBytes(texto ?? string.Empty));
        }

        public static async Task EscreverAsync(byte[] dados)
        {
            // The whole array is written; dados must not be null, because Length is read directly.
            await EscreverAsync(dados, 0, dados.Length);
        }

        public static async Task EscreverAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                if (Fluxo == null)
                    throw new Exception("A conexão precisa ser aberta para iniciar o uso da impressora");

                // Every write is followed by a flush, so each call pushes its bytes to the printer
                // at once.
                await Fluxo.WriteAsync(buffer, offset, count);
                await Fluxo.FlushAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task FecharAsync()
        {
            try
            {
                // The stream is only flushed and released here; the connection itself ends through
                // the client's Close.
                if (Fluxo != null)
                    await Fluxo.FlushAsync();
                Fluxo = null;

                if (BluetoothCliente != null)
                    BluetoothCliente.Close();
                BluetoothCliente = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<List<BluetoothDeviceInfo>> ListarDispositivosPareadosAsync()
        {
            try
            {
                // A temporary client is used only to list devices and is disposed afterwards; it
                // does not touch the shared connection.
                using (BluetoothClient cliente = new BluetoothClient())
                {
                    return await Task.Run(() => cliente.PairedDevices.ToList());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
