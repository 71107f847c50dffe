// Stands in for 32feet (InTheHand.Net.Bluetooth): the service identifiers used to connect.
using System;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}
