using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Where a job's test starts: the stand-in server in-process on a free loopback port, and a phone with its
    /// own data folder that launches MainActivity against that server.
    /// </summary>
    public abstract class AmbienteTelefone : IAsyncLifetime
    {
        protected string Endereco { get; private set; }
        protected WebApplication Servidor { get; private set; }
        protected string Pasta { get; private set; }

        public virtual async Task InitializeAsync()
        {
            Endereco = "http://127.0.0.1:" + PortaLivre();
            Servidor = await TelsaNo.Server.Servidor.IniciarAsync(Endereco);
            Pasta = Path.Combine(Path.GetTempPath(), "TelsaNo-" + GetType().Name + "-" + Guid.NewGuid().ToString("N"));
        }

        public virtual async Task DisposeAsync()
        {
            await Servidor.DisposeAsync();
            if (Directory.Exists(Pasta))
                Directory.Delete(Pasta, true);
        }

        public static int PortaLivre()
        {
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            return porta;
        }

        /// <summary>Turns a phone on; <paramref name="ajuste"/> changes its options (printers, GPS, offline ...).</summary>
        protected Telefone Ligar(Action<Opcoes> ajuste = null)
        {
            var opcoes = new Opcoes { PastaDados = Pasta, Servidor = Endereco };
            ajuste?.Invoke(opcoes);
            return Telefone.Iniciar(opcoes);
        }

        /// <summary>Logs a seed courier in from the Login page and returns what the phone shows.</summary>
        protected static string Entrar(Telefone telefone, string codigo = "1001001", string senha = "1234")
        {
            telefone.Executar("type vCodigo " + codigo);
            telefone.Executar("type vSenha " + senha);
            return telefone.Executar("tap Acessar");
        }

        /// <summary>The screen part of what Executar returns (after the lines shown outside the page).</summary>
        protected static string Tela(string saida) => saida.Substring(saida.IndexOf("== ", StringComparison.Ordinal));
    }
}
