// Stand-in for Acr.UserDialogs: the loading dialog and toasts are shown as lines through
// Aparelho.Mostrar ("[aguarde] ...", "[toast] ...").
using System;
using Xamarin.Essentials;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(ToastConfig cfg);
    }

    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DialogosAparelho();
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }

        public string Message { get; }
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(2.5);
        public System.Drawing.Color? BackgroundColor { get; private set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    class DialogosAparelho : IUserDialogs
    {
        public void ShowLoading(string title = null)
        {
            Aparelho.Mostrar("[aguarde] " + title);
        }

        /// <summary>
        /// Empty in this stub: no line marks the end of loading, unlike Acr.UserDialogs, which
        /// closes its loading dialog.
        /// </summary>
        public void HideLoading()
        {
        }

        public IDisposable Toast(ToastConfig cfg)
        {
            Aparelho.Mostrar("[toast] " + cfg.Message);
            return new Fechar();
        }

        class Fechar : IDisposable
        {
            /// <summary>
            /// Does nothing here, while the library's handle dismisses the toast; Duration and
            /// BackgroundColor are never used.
            /// </summary>
            public void Dispose() { }
        }
    }
}
