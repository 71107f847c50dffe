// Stand-in for Matcha.BackgroundService: runs each registered periodic task every Interval on a
// timer, for as long as its StartJob returns true.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Matcha.BackgroundService
{
    public interface IPeriodicTask
    {
        TimeSpan Interval { get; set; }
        Task<bool> StartJob();
    }

    public static class BackgroundAggregatorService
    {
        static readonly List<Func<IPeriodicTask>> _tarefas = new List<Func<IPeriodicTask>>();
        static readonly List<Timer> _timers = new List<Timer>();

        public static void Add<T>(Func<T> tarefa) where T : IPeriodicTask
        {
            _tarefas.Add(() => tarefa());
        }

        public static void StartBackgroundService()
        {
            foreach (var criar in _tarefas)
            {
                var tarefa = criar();
                Timer timer = null;
                var rodando = 0;
                timer = new Timer(async _ =>
                {
                    if (Interlocked.Exchange(ref rodando, 1) == 1) return;
                    try
                    {
                        if (!await tarefa.StartJob())
                            timer.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        rodando = 0;
                    }
                }, null, tarefa.Interval, tarefa.Interval);
                _timers.Add(timer);
            }
        }

        // The app's process ends (the phone is turned off): its tasks stop and are forgotten.
        public static void StopBackgroundService()
        {
            _timers.ForEach(t => t.Dispose());
            _timers.Clear();
            _tarefas.Clear();
        }
    }
}
