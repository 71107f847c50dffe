// Stand-in for OneSignalSDK.Xamarin: push registration gives the device a player id (kept in the
// app's data folder so it survives a restart); the notification prompt is told through Aparelho.Mostrar.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace OneSignalSDK.Xamarin
{
    public enum NotificationPermission
    {
        NotDetermined = 0,
        Denied = 1,
        Authorized = 2
    }

    public class DeviceState
    {
        public string userId { get; internal set; }
    }

    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public DeviceState DeviceState { get; } = new DeviceState();

        public void Initialize(string appId)
        {
            var arquivo = Path.Combine(Aparelho.PastaDados ?? "", "onesignal.id");
            if (!File.Exists(arquivo))
                File.WriteAllText(arquivo, Guid.NewGuid().ToString());
            DeviceState.userId = File.ReadAllText(arquivo).Trim();
        }

        public Task<NotificationPermission> PromptForPushNotificationsWithUserResponse(bool fallbackToSettings)
        {
            Aparelho.Mostrar("[notificações] permitidas");
            return Task.FromResult(NotificationPermission.Authorized);
        }
    }
}
