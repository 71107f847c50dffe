// Stands in for 32feet (InTheHand.Net.Bluetooth): an RFCOMM link whose stream appends to the printer's capture file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothClient : IDisposable
    {
        private Stream _fluxo;

        public IEnumerable<BluetoothDeviceInfo> PairedDevices
        {
            get
            {
                return (DispositivosSimulados.Pareados ?? new List<string>())
                    .Where(n => !string.IsNullOrEmpty(n))
                    .Select(n => new BluetoothDeviceInfo(DispositivosSimulados.Endereco(n)))
                    .ToList();
            }
        }

        public bool Connected
        {
            get { return _fluxo != null; }
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            string nome = DispositivosSimulados.Nome(address);
            // Only SerialPort connects here; the real client tries whichever service it is given.
            if (nome == null || service != BluetoothService.SerialPort)
                throw new SocketException((int)SocketError.HostUnreachable);

            Directory.CreateDirectory(DispositivosSimulados.PastaCaptura);
            _fluxo = new FileStream(DispositivosSimulados.ArquivoCaptura(nome), FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public Stream GetStream()
        {
            if (_fluxo == null)
                throw new InvalidOperationException("The operation is not allowed on non-connected sockets.");
            return _fluxo;
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_fluxo != null)
            {
                _fluxo.Dispose();
                _fluxo = null;
            }
        }
    }
}
