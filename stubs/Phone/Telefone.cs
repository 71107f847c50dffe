// The phone: stands in for an Android device running the app, and for Xamarin.Forms' renderer and the touch
// screen. It launches the head's launcher activity on one UI loop (Android.OS.Looper), shows the current page
// as text (Tela.cs) and takes typed commands (Comandos.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;

namespace TelsaNo.Phone
{
    public sealed partial class Telefone : IDisposable
    {
        readonly object _travaSaida = new object();
        readonly List<string> _pendentes = new List<string>();
        readonly Instrumentation _instrumentacao = new Instrumentation();
        readonly List<object> _dialogos = new List<object>();
        readonly HashSet<object> _observados = new HashSet<object>();
        List<Page> _cadeia = new List<Page>();
        Looper _looper;
        Thread _threadUI;
        Activity _atividade;
        bool _atualizacaoPedida;
        Action<string> _mostrarAnterior = Xamarin.Essentials.Aparelho.Mostrar;

        Telefone()
        {
        }

        /// <summary>Every line the phone showed (alerts, toasts, loading, failures), in order.</summary>
        public List<string> Historico { get; } = new List<string>();

        /// <summary>True once the app was closed (quit, or Back on the first page).</summary>
        public bool Encerrado { get; private set; }

        /// <summary>Turns the phone on with these settings and launches the app, as Android would.</summary>
        public static Telefone Iniciar(Opcoes opcoes)
        {
            var telefone = new Telefone();
            telefone.Ligar(opcoes);
            return telefone;
        }

        void Ligar(Opcoes opcoes)
        {
            RegistroHttp.Ativar();
            Configurar(opcoes);
            AndroidEnvironment.UnhandledExceptionRaiser += FalhaNaUI;

            using (var pronto = new ManualResetEventSlim())
            {
                _threadUI = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    _looper = Looper.MyLooper();
                    pronto.Set();
                    Looper.Loop();
                })
                { IsBackground = true, Name = "UI" };
                _threadUI.Start();
                pronto.Wait();
            }

            var tipo = opcoes.Aplicativo.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            NaUI(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => NovoDialogo(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => NovoDialogo(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => NovoDialogo(a));
                _atividade = (Activity)Activator.CreateInstance(tipo);
                _instrumentacao.CallActivityOnCreate(_atividade, null);
                _instrumentacao.CallActivityOnStart(_atividade);
                _instrumentacao.CallActivityOnResume(_atividade);
                Atualizar();
                return 0;
            });
            EsperarCalmaria();
        }

        /// <summary>Closes the app as Android does when it leaves the screen, then turns the phone off.</summary>
        public void Encerrar()
        {
            if (_looper == null)
                return;
            if (!Encerrado)
            {
                NaUI(() =>
                {
                    FecharAtividade();
                    return 0;
                });
                EsperarCalmaria();
            }
            Dispose();
        }

        public void Dispose()
        {
            if (_looper == null)
                return;
            NaUI(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                return 0;
            });
            AndroidEnvironment.UnhandledExceptionRaiser -= FalhaNaUI;
            _looper.Quit();
            _threadUI.Join(5000);
            _looper = null;
            Encerrado = true;
            // The device is off: what it put in place for the app goes with it.
            Device.PlatformServices = null;
            Application.ClearCurrent();
            Matcha.BackgroundService.BackgroundAggregatorService.StopBackgroundService();
            Xamarin.Essentials.Aparelho.Mostrar = _mostrarAnterior;
        }

        void FecharAtividade()
        {
            _instrumentacao.CallActivityOnPause(_atividade);
            _instrumentacao.CallActivityOnStop(_atividade);
            _instrumentacao.CallActivityOnDestroy(_atividade);
            Encerrado = true;
        }

        // Android shows an exception left unhandled on the UI thread as "the app stopped"; the phone prints
        // it and keeps the loop alive, so a run can go on and a test can read it in Historico.
        void FalhaNaUI(object sender, RaiseThrowableEventArgs e)
        {
            Escrever("[falha] " + e.Exception.GetType().Name + ": " + e.Exception.Message);
            e.Handled = true;
        }

        /// <summary>A line the user sees outside the page (toast, loading, alert, failure).</summary>
        public void Escrever(string linha)
        {
            lock (_travaSaida)
            {
                _pendentes.Add(linha);
                Historico.Add(linha);
            }
        }

        string TirarPendentes()
        {
            lock (_travaSaida)
            {
                var texto = string.Concat(_pendentes.Select(l => l + Environment.NewLine));
                _pendentes.Clear();
                return texto;
            }
        }

        T NaUI<T>(Func<T> funcao)
        {
            if (Looper.MyLooper() == _looper)
                return funcao();
            T resultado = default(T);
            Exception erro = null;
            using (var feito = new ManualResetEventSlim())
            {
                bool postado = new Handler(_looper).Post(() =>
                {
                    try { resultado = funcao(); }
                    catch (Exception e) { erro = e; }
                    finally { feito.Set(); }
                });
                if (!postado || !feito.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("A linha de UI do telefone não respondeu.");
            }
            if (erro != null)
                throw new InvalidOperationException(erro.Message, erro);
            return resultado;
        }

        /// <summary>
        /// Waits until the app has nothing left to do for now: the UI loop is empty, no HTTP request is on
        /// its way and no thread-pool work is queued, for 300 ms in a row (at most 30 s).
        /// </summary>
        public void EsperarCalmaria()
        {
            var relogio = Stopwatch.StartNew();
            TimeSpan? calmoDesde = null;
            while (relogio.Elapsed < TimeSpan.FromSeconds(30) && _looper != null)
            {
                bool calmo = _looper.Queue.IsIdle && RegistroHttp.EmAndamento == 0 && ThreadPool.PendingWorkItemCount == 0;
                if (!calmo)
                    calmoDesde = null;
                else if (calmoDesde == null)
                    calmoDesde = relogio.Elapsed;
                else if (relogio.Elapsed - calmoDesde.Value >= TimeSpan.FromMilliseconds(300))
                    return;
                Thread.Sleep(10);
            }
        }

        // The renderer's part: keep track of the page on screen, send Appearing/Disappearing as it changes
        // and mark every page in the tree as rendered (IsPlatformEnabled), which delivers their alerts.
        void PedirAtualizacao()
        {
            if (_atualizacaoPedida || _looper == null)
                return;
            _atualizacaoPedida = true;
            new Handler(_looper).Post(Atualizar);
        }

        void Atualizar()
        {
            _atualizacaoPedida = false;
            var app = Application.Current;
            if (app == null || Encerrado)
                return;
            Observar(app);
            var nova = Cadeia(app);
            foreach (var pagina in Arvore(app))
            {
                Observar(pagina);
                if (!pagina.IsPlatformEnabled)
                    pagina.IsPlatformEnabled = true;
            }
            var antiga = _cadeia;
            _cadeia = nova;
            foreach (var pagina in Enumerable.Reverse(antiga))
            {
                if (!nova.Contains(pagina))
                    pagina.SendDisappearing();
            }
            foreach (var pagina in nova)
            {
                if (!antiga.Contains(pagina))
                    pagina.SendAppearing();
            }
        }

        static List<Page> Cadeia(Application app)
        {
            var cadeia = new List<Page>();
            var modais = app.NavigationProxy.ModalStack;
            Page pagina = modais.Count > 0 ? modais[modais.Count - 1] : app.MainPage;
            while (pagina != null && !cadeia.Contains(pagina))
            {
                cadeia.Add(pagina);
                pagina = (pagina as IPageContainer<Page>)?.CurrentPage;
            }
            return cadeia;
        }

        static IEnumerable<Page> Arvore(Application app)
        {
            var raizes = new List<Page>();
            if (app.MainPage != null)
                raizes.Add(app.MainPage);
            raizes.AddRange(app.NavigationProxy.ModalStack);
            var pilha = new Stack<Page>(raizes);
            while (pilha.Count > 0)
            {
                var pagina = pilha.Pop();
                yield return pagina;
                foreach (var filha in ((IElementController)pagina).LogicalChildren.OfType<Page>())
                    pilha.Push(filha);
            }
        }

        void Observar(object alvo)
        {
            if (!_observados.Add(alvo))
                return;
            if (alvo is Application app)
            {
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) PedirAtualizacao(); };
                app.ModalPushed += (s, e) => PedirAtualizacao();
                app.ModalPopped += (s, e) => PedirAtualizacao();
            }
            else if (alvo is Page pagina)
            {
                pagina.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage") PedirAtualizacao(); };
            }
        }

        Page PaginaAtual => _cadeia.LastOrDefault();
    }

    // Counts the HTTP requests on their way (any HttpClient in the process), so the phone knows when the
    // app is waiting on the network.
    static class RegistroHttp
    {
        static int _emAndamento;
        static bool _ativo;

        public static int EmAndamento => Volatile.Read(ref _emAndamento);

        public static void Ativar()
        {
            lock (typeof(RegistroHttp))
            {
                if (_ativo)
                    return;
                _ativo = true;
            }
            DiagnosticListener.AllListeners.Subscribe(new Observador<DiagnosticListener>(ouvinte =>
            {
                if (ouvinte.Name != "HttpHandlerDiagnosticListener")
                    return;
                ouvinte.Subscribe(new Observador<KeyValuePair<string, object>>(evento =>
                {
                    if (evento.Key == "System.Net.Http.HttpRequestOut.Start")
                        Interlocked.Increment(ref _emAndamento);
                    else if (evento.Key == "System.Net.Http.HttpRequestOut.Stop")
                        Interlocked.Decrement(ref _emAndamento);
                }), (nome, a, b) => true);
            }));
        }

        sealed class Observador<T> : IObserver<T>
        {
            readonly Action<T> _acao;

            public Observador(Action<T> acao) { _acao = acao; }

            public void OnNext(T value) => _acao(value);

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }
    }
}
