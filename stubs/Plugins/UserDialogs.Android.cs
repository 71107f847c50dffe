// Stand-in for Acr.UserDialogs' Android start (UserDialogs.Init): the dialogs are drawn over this activity.
using Android.App;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        static Activity _atividade;

        public static void Init(Activity activity)
        {
            _atividade = activity;
        }
    }
}
