/*
 * Starts the phone app against the test server at Endereco and checks login. The first test reads
 * the deliveries straight from the HTTP API and works out the pending list on its own. It then
 * logs in, compares that list with the screen, and starts a second phone to check that the saved
 * login skips the login screen. The second test checks that a rejected login shows its warning and
 * leaves nothing saved for the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The start: the phone launches MainActivity, the courier logs in and sees the pending deliveries from
    /// the server; the next start opens them straight away with the saved login.
    /// </summary>
    public class InicioTests : AmbienteTelefone
    {
        /// <summary>
        /// This overload only sets SemInternet on the options passed to the base Ligar.
        /// </summary>
        Telefone Ligar(bool semInternet) => Ligar(o => o.SemInternet = semInternet);

        [Fact]
        public async Task Login_MostraAsPendentesDoServidor_EOReinicioAbreAListaSemLogin()
        {
            var json = await new HttpClient().GetStringAsync(Endereco + "/api/entregas/1001/1");
            // Expected pending rows are those whose Status is neither 2 nor 3, ordered by Id,
            // given as customer names.
            var pendentes = JsonDocument.Parse(json).RootElement.EnumerateArray()
                .Where(e => e.GetProperty("Status").GetInt32() != 2 && e.GetProperty("Status").GetInt32() != 3)
                .OrderBy(e => e.GetProperty("Id").GetInt32())
                .Select(e => e.GetProperty("Cliente").GetString())
                .ToList();
            // An empty list would let the screen comparison pass without proving anything.
            Assert.NotEmpty(pendentes);

            var telefone = Ligar();
            try
            {
                Assert.StartsWith("== Login ==", telefone.Tela());
                var tela = Entrar(telefone);

                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(tela));
                // The toast's count must equal the number of pending deliveries returned by the
                // API.
                Assert.Contains("[toast] Você possui " + pendentes.Count + " entrega(s).", tela);
                Assert.Equal(pendentes, Clientes(tela));
            }
            finally
            {
                telefone.Encerrar();
            }

            // A new phone started with no login step opens directly on the list, showing that the
            // login was saved.
            var reiniciado = Ligar();
            try
            {
                var tela = reiniciado.Tela();
                Assert.StartsWith("== Entrega: Olá JOAO ==", tela);
                Assert.Equal(pendentes, Clientes(tela));
            }
            finally
            {
                reiniciado.Encerrar();
            }
        }

        [Theory]
        [InlineData("100100", "1234", false, "Informe um código válido e tente novamente.")]
        [InlineData("1001001", "9999", false, "Código ou Senha incorretos!")]
        [InlineData("1001001", "1234", true, "Verifique sua conexão com a internet!")]
        public void Login_Recusado_AvisaEFicaNoLogin(string codigo, string senha, bool semInternet, string aviso)
        {
            var telefone = Ligar(semInternet);
            try
            {
                var tela = Entrar(telefone, codigo, senha);

                Assert.Contains("** alerta: Ooops! — " + aviso, tela);
                tela = telefone.Executar("answer");
                Assert.StartsWith("== Login ==", Tela(tela));
            }
            finally
            {
                telefone.Encerrar();
            }

            // Restarting after a rejected login still shows the login screen, so no login was
            // saved.
            var reiniciado = Ligar();
            try
            {
                Assert.StartsWith("== Login ==", reiniciado.Tela());
            }
            finally
            {
                reiniciado.Encerrar();
            }
        }

        // The customer of each row of the pending list, in screen order.
        static List<string> Clientes(string tela) =>
            tela.Split('\n')
                .Select(l => l.Trim())
                .Where(l => l.StartsWith("[") && l.Contains("] label: "))
                .GroupBy(l => l.Substring(0, l.IndexOf(']') + 1))
                .Select(g => g.First().Substring(g.First().IndexOf("] label: ", StringComparison.Ordinal) + 9))
                .ToList();
    }
}
