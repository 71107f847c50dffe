// Stand-in for Android.Manifest: the permission names the code asks for.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}
