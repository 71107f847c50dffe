/*
 * Periodic background task whose interval is set in seconds at construction. Each run creates a
 * new EnviarLocalizacao, asks it to update location and reports true right away.
 */
using Matcha.BackgroundService;
using System;
using System.Threading.Tasks;
using TelsaNo.ViewModel;

namespace TelsaNo.Interface
{
    public class PeriodicWebCall : IPeriodicTask
    {
        public PeriodicWebCall(int seconds)
        {
            Interval = TimeSpan.FromSeconds(seconds);
        }

        public TimeSpan Interval { get; set; }

        public Task<bool> StartJob()
        {
            var enviarlocalizacao = new EnviarLocalizacao();
            // The argument 30 is fixed, so it does not follow Interval; a task built with 60
            // seconds still passes 30.
            enviarlocalizacao.AtualizarLocalizacao(30);
            return Task.FromResult(true);

        }


    }
}
