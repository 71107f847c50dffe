/*
 * Runs phone sessions from the pending-deliveries toolbar and checks the screen text and the
 * server's Usuarios rows: logging out, the profile page and the vehicle plate prompt. Entrar logs
 * in courier 501 by default, while courier 502 is asked for a plate. Two tests end a session and
 * call Ligar again to see which page a restarted app opens with, so the result depends on what the
 * app stored in its data folder.
 */
using System.Linq;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The courier's session from the PENDENTE toolbar: log out and log in again, my data, and the vehicle
    /// plate.
    /// </summary>
    public class SessaoEntregadorTests : AmbienteTelefone
    {
        /// <summary>
        /// Returns the live server object for the user, so assertions see changes the app made on
        /// the server.
        /// </summary>
        static Usuarios Usuario(int id) => Seed.Atual.Usuarios.First(u => u.Id == id);

        [Fact]
        public void Sair_AvisaOServidor_EOLoginPreenchidoEntraDeNovo()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                // The stored property file must contain no Senha key after login.
                Assert.DoesNotContain("\"Senha\"", System.IO.File.ReadAllText(System.IO.Path.Combine(Pasta, "PropertyStore.forms")));
                Assert.Equal("Aparelho stand-in", Usuario(501).Modelo);
                Assert.False(Usuario(501).OffLine);

                // Sair marks the user offline on the server and returns to a login page that keeps
                // the access code.
                var tela = telefone.Executar("tap Sair");

                Assert.True(Usuario(501).OffLine);
                Assert.StartsWith("== Login ==", Tela(tela));
                Assert.Contains("entry vCodigo [Código]: 1001001", tela);
                // Acessar logs in again with the prefilled fields, without any typing.
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("tap Acessar")));
                // Logging out once more before closing makes the restart below begin logged out.
                telefone.Executar("tap Sair");
            }
            finally
            {
                telefone.Encerrar();
            }

            var reiniciado = Ligar();
            try
            {
                // After that logout, the restarted app opens on Login rather than on the delivery
                // list.
                Assert.StartsWith("== Login ==", reiniciado.Tela());
            }
            finally
            {
                reiniciado.Encerrar();
            }
        }

        [Fact]
        public void MeusDados_MostraEmpresaNomeCodigoDeAcessoEFilial()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap Meus Dados");

                Assert.StartsWith("== MeusDados: Meus Dados ==", Tela(tela));
                Assert.Contains("label lblEmpresa: GÁS TELSANO", tela);
                Assert.Contains("label lblNome: JOAO BATISTA DA SILVA", tela);
                Assert.Contains("label lblCodigoAcesso: 1001001", tela);
                Assert.Contains("label lblCodigoFilial: 1001", tela);
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(telefone.Executar("tap OK")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// Courier 502 has no plate, so login opens the plate modal. An empty plate and XYZ1 are
        /// refused and the server plate stays empty. QWE4R56 is saved and leads to the deliveries.
        /// </summary>
        [Fact]
        public void Placa_PedidaAoEntrar_RecusaVaziaECurta_EAValidaVaiAoServidorEFicaNoLogin()
        {
            var telefone = Ligar();
            try
            {
                // With an explicit code and password, Entrar returns the screen shown after login,
                // which here is the modal.
                var tela = Entrar(telefone, "1001002", "5678");
                Assert.StartsWith("== Placa (modal) ==", Tela(tela));

                tela = telefone.Executar("tap btConfirmar");
                Assert.Contains("label lblMensagem: Informe a Placa e tente novamente!", tela);
                telefone.Executar("tap OK");
                telefone.Executar("type etrPlaca XYZ1");
                tela = telefone.Executar("tap btConfirmar");
                Assert.Contains("label lblMensagem: Placa incorreta.\nVerifique a Placa e tente novamente!", tela.Replace("\r", ""));
                telefone.Executar("tap OK");
                Assert.True(string.IsNullOrEmpty(Usuario(502).Placa));

                telefone.Executar("type etrPlaca QWE4R56");
                tela = telefone.Executar("tap btConfirmar");

                Assert.StartsWith("== Entrega: Olá PEDRO ==", Tela(tela));
                Assert.Equal("QWE4R56", Usuario(502).Placa);
            }
            finally
            {
                telefone.Encerrar();
            }

            // On restart the app asks for the plate again, prefilled with the saved one, and one
            // confirm reaches the list.
            var reiniciado = Ligar();
            try
            {
                var tela = reiniciado.Tela();
                Assert.StartsWith("== Placa (modal) ==", tela);
                Assert.Contains("entry etrPlaca [RFD5F72]: QWE4R56", tela);
                Assert.StartsWith("== Entrega: Olá PEDRO ==", Tela(reiniciado.Executar("tap btConfirmar")));
            }
            finally
            {
                reiniciado.Encerrar();
            }
        }

        /// <summary>
        /// Informar Placa reopens the modal with the current plate. Confirming a new plate updates
        /// the server, and reopening the modal shows the new value.
        /// </summary>
        [Fact]
        public void InformarPlaca_PelaBarra_TrocaAPlacaNoServidor()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap Informar Placa");
                Assert.StartsWith("== Placa (modal) ==", Tela(tela));
                Assert.Contains("entry etrPlaca [RFD5F72]: ABC1D23", tela);

                telefone.Executar("type etrPlaca RST2U34");
                tela = telefone.Executar("tap btConfirmar");

                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(tela));
                Assert.Equal("RST2U34", Usuario(501).Placa);
                Assert.Contains("entry etrPlaca [RFD5F72]: RST2U34", telefone.Executar("tap Informar Placa"));
            }
            finally
            {
                telefone.Encerrar();
            }
        }
    }
}
