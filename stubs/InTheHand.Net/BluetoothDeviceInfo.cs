// Stands in for 32feet (InTheHand.Net.Bluetooth): a paired device as listed by BluetoothClient.
namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
        }

        public BluetoothAddress DeviceAddress { get; }

        public string DeviceName
        {
            get { return DispositivosSimulados.Nome(DeviceAddress) ?? string.Empty; }
        }
    }
}
