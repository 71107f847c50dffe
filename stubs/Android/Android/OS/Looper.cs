// Stand-in for Android.OS.Looper, MessageQueue and Handler, and Android.App.SyncContext: the one UI thread
// loop. The thread that calls PrepareMainLooper and Loop (the phone's UI thread) runs every posted message
// in order: touches, timers, BeginInvokeOnMainThread and async continuations.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public sealed class Looper
    {
        [ThreadStatic]
        static Looper _daThread;

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public MessageQueue Queue { get; } = new MessageQueue();

        public Thread Thread { get; }

        public static Looper MyLooper() => _daThread;

        public static void PrepareMainLooper()
        {
            var looper = new Looper(Thread.CurrentThread);
            _daThread = looper;
            MainLooper = looper;
            SynchronizationContext.SetSynchronizationContext(new App.SyncContext(looper));
        }

        public static void Loop()
        {
            MyLooper().Queue.Executar();
        }

        public void Quit()
        {
            Queue.Encerrar();
        }
    }

    public sealed class MessageQueue
    {
        readonly object _trava = new object();
        readonly Queue<Action> _fila = new Queue<Action>();
        readonly HashSet<Timer> _atrasadas = new HashSet<Timer>();
        bool _executando;
        bool _encerrada;

        // True when no message is due and none is running (delayed messages not yet due don't count).
        public bool IsIdle
        {
            get { lock (_trava) return _fila.Count == 0 && !_executando; }
        }

        internal bool Colocar(Action acao)
        {
            lock (_trava)
            {
                if (_encerrada)
                    return false;
                _fila.Enqueue(acao);
                Monitor.PulseAll(_trava);
                return true;
            }
        }

        internal bool ColocarDepois(Action acao, long milissegundos)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_trava)
                {
                    if (!_atrasadas.Remove(timer))
                        return;
                }
                timer.Dispose();
                Colocar(acao);
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (_trava)
            {
                if (_encerrada)
                {
                    timer.Dispose();
                    return false;
                }
                _atrasadas.Add(timer);
            }
            timer.Change(Math.Max(0, milissegundos), Timeout.Infinite);
            return true;
        }

        internal void Executar()
        {
            while (true)
            {
                Action acao;
                lock (_trava)
                {
                    while (_fila.Count == 0 && !_encerrada)
                        Monitor.Wait(_trava);
                    if (_encerrada)
                        return;
                    acao = _fila.Dequeue();
                    _executando = true;
                }
                try
                {
                    acao();
                }
                catch (Exception e)
                {
                    if (!AndroidEnvironment.Raise(e))
                        throw;
                }
                finally
                {
                    lock (_trava)
                        _executando = false;
                }
            }
        }

        internal void Encerrar()
        {
            lock (_trava)
            {
                _encerrada = true;
                foreach (var timer in _atrasadas)
                    timer.Dispose();
                _atrasadas.Clear();
                _fila.Clear();
                Monitor.PulseAll(_trava);
            }
        }
    }

    public class Handler : IDisposable
    {
        readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        public bool Post(Action action) => _looper.Queue.Colocar(action);

        public bool PostDelayed(Action action, long delayMillis) => _looper.Queue.ColocarDepois(action, delayMillis);

        public void Dispose() { }
    }
}

namespace Android.App
{
    using Android.OS;

    public sealed class SyncContext : SynchronizationContext
    {
        readonly Looper _looper;

        public SyncContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            new Handler(_looper).Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == _looper)
            {
                d(state);
                return;
            }
            using (var feito = new ManualResetEventSlim())
            {
                Exception erro = null;
                var postada = new Handler(_looper).Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { erro = e; }
                    finally { feito.Set(); }
                });
                if (!postada)
                    throw new InvalidOperationException("The UI loop has ended.");
                feito.Wait();
                if (erro != null)
                    throw erro;
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
