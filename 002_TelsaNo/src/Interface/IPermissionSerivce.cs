/*
 * Platform hook that requests BLE permissions and returns a boolean result asynchronously.
 */
using System.Threading.Tasks;

namespace TelsaNo.Interface
{
    public interface IPermissionSerivce
    {
        Task<bool> RequestBlePermissions();
    }
}
