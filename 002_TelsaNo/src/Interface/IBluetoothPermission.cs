/*
 * Platform hook that asks for Bluetooth permission and returns a boolean result asynchronously.
 */
using System.Threading.Tasks;

namespace TelsaNo.Interface
{
    public interface IBluetoothPermission
    {
        Task<bool> RequestBluetoothPermission();
    }
}
