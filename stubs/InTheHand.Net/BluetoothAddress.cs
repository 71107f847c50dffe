// Stands in for 32feet (InTheHand.Net.Bluetooth): the address of a paired device.
using System;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly ulong _endereco;

        public BluetoothAddress(ulong address)
        {
            _endereco = address & 0xFFFFFFFFFFFFUL;
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress outro && outro._endereco == _endereco;
        }

        public override int GetHashCode()
        {
            return _endereco.GetHashCode();
        }

        public override string ToString()
        {
            return _endereco.ToString("X12");
        }
    }
}
