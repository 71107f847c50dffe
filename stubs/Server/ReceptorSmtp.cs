// Stand-in for the mail server the app sends fiscal documents through (Utils/EmailUtil.cs, SmtpClient with
// EnableSsl): SMTP on 127.0.0.1 with STARTTLS (certs/servidor.crt, signed by certs/ca.crt) and AUTH checked against the
// seed's credentials. Each message is kept as an .eml file under the data folder and in Mensagens.
using System.Buffers;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Mail;
using SmtpServer.Storage;

namespace TelsaNo.Server
{
    public class MensagemSmtp
    {
        public string Usuario { get; set; }
        public string De { get; set; }
        public List<string> Para { get; set; }
        public string Conteudo { get; set; }
        public string Arquivo { get; set; }
        public DateTime Data { get; set; }
    }

    public static class ReceptorSmtp
    {
        public const int PortaPadrao = 2525;

        private static readonly List<MensagemSmtp> _mensagens = new List<MensagemSmtp>();

        /// <summary>Port of the receiver started last.</summary>
        public static int Porta { get; private set; }

        /// <summary>Folder of the .eml files of the receiver started last.</summary>
        public static string Pasta { get; private set; }

        /// <summary>Messages received since the receiver started last.</summary>
        public static IReadOnlyList<MensagemSmtp> Mensagens
        {
            get
            {
                lock (_mensagens)
                {
                    return _mensagens.ToList();
                }
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 and stops when the web app stops.
        /// </summary>
        public static void Iniciar(WebApplication app, int? portaPedida, string pastaDados, CredencialSmtp credencial)
        {
            // A port asked for fails here when taken; 0 takes a free one; none asked for takes 2525 or else a free one.
            int porta;
            try
            {
                porta = Reservar(portaPedida ?? PortaPadrao);
            }
            catch (SocketException) when (portaPedida == null)
            {
                porta = Reservar(0);
            }

            string certs = Path.Combine(AppContext.BaseDirectory, "certs");
            var certificado = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "servidor.crt"), Path.Combine(certs, "servidor.key"));

            Porta = porta;
            Pasta = Path.Combine(pastaDados, "emails");
            Directory.CreateDirectory(Pasta);
            lock (_mensagens)
            {
                _mensagens.Clear();
            }

            var opcoes = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(b => b
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, porta))
                    .IsSecure(false)
                    .AllowUnsecureAuthentication(false)
                    .AuthenticationRequired(true)
                    .Certificate(certificado))
                .Build();

            var servicos = new SmtpServer.ComponentModel.ServiceProvider();
            servicos.Add(new Autenticador(credencial));
            servicos.Add(new Caixa(Pasta));

            var servidor = new SmtpServer.SmtpServer(opcoes, servicos);
            var parar = new CancellationTokenSource();
            var tarefa = servidor.StartAsync(parar.Token);
            app.Lifetime.ApplicationStopping.Register(() =>
            {
                servidor.Shutdown();
                parar.Cancel();
            });

            // Returns once the port listens, so a caller can send right away.
            var limite = DateTime.UtcNow.AddSeconds(10);
            while (!IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(x => x.Port == porta) && !tarefa.IsCompleted && DateTime.UtcNow < limite)
            {
                Thread.Sleep(20);
            }
            if (tarefa.IsFaulted)
                tarefa.GetAwaiter().GetResult();
        }

        private static int Reservar(int porta)
        {
            var livre = new TcpListener(IPAddress.Loopback, porta);
            livre.Start();
            porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            return porta;
        }

        private class Autenticador : IUserAuthenticator
        {
            private readonly CredencialSmtp _credencial;

            public Autenticador(CredencialSmtp credencial)
            {
                _credencial = credencial;
            }

            public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
            {
                return Task.FromResult(user == _credencial.Usuario && password == _credencial.Senha);
            }
        }

        private class Caixa : MessageStore
        {
            private readonly string _pasta;

            public Caixa(string pasta)
            {
                _pasta = pasta;
            }

            /// <summary>
            /// Each accepted message is only written to an .eml file under the data folder, added
            /// to the in-memory list and answered with OK, and nothing is delivered to the
            /// recipients, while a real mail server would relay or queue the message for delivery.
            /// </summary>
            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                byte[] bytes = buffer.ToArray();
                var agora = Seed.Agora();
                string arquivo = Path.Combine(_pasta, $"{agora:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.eml");
                await File.WriteAllBytesAsync(arquivo, bytes, cancellationToken);

                var msg = new MensagemSmtp
                {
                    Usuario = context.Authentication.User,
                    De = Endereco(transaction.From),
                    Para = transaction.To.Select(Endereco).ToList(),
                    Conteudo = System.Text.Encoding.UTF8.GetString(bytes),
                    Arquivo = arquivo,
                    Data = agora
                };
                lock (_mensagens)
                {
                    _mensagens.Add(msg);
                }
                return SmtpResponse.Ok;
            }

            private static string Endereco(IMailbox m)
            {
                return m == null ? "" : m.User + "@" + m.Host;
            }
        }
    }
}
