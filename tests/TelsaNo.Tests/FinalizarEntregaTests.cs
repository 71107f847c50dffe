/*
 * Drives a simulated phone through finishing a delivery and checks both the screens and the server
 * data in Seed.Atual, which the tests read and change directly. Each test sets the fiscal modules
 * of company 1001, starts a phone at a fixed GPS position, logs in and taps the like icon. The
 * tests then follow the brand, checklist, fiscal menu or rating screens and check delivery 9001,
 * the SMS list and the realized tab. Every phone is ended in a finally block, which runs even when
 * an assert fails.
 */
using System;
using System.Linq;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Finishing a delivery: like icon, gas brand, checklist dates, [fiscal menu], rating; the server's delivery
    /// is finished with what the courier entered and each of the customer's numbers gets the SMS.
    /// </summary>
    public class FinalizarEntregaTests : AmbienteTelefone
    {
        /// <summary>
        /// The fixed position lets the test compare LatitudeEntrega and LongitudeEntrega; the
        /// server holds them as text with a comma separator, so -19.92 comes back as "-19,92".
        /// </summary>
        Telefone LigarNoGps() => Ligar(o =>
        {
            o.Latitude = -19.92;
            o.Longitude = -43.94;
        });

        /// <summary>
        /// Single throws unless company 1001 has exactly one permission row. Setting all three
        /// flags together decides what follows the checklist: with all off, the rating screen
        /// opens; with all on, the fiscal menu opens.
        /// </summary>
        void ModulosFiscais(bool ligados)
        {
            var permissao = Seed.Atual.Permissoes.Single(p => p.Empresa == 1001);
            permissao.UsaNFCe = ligados;
            permissao.UsaNFe = ligados;
            permissao.UsaBoleto = ligados;
        }

        /// <summary>
        /// The lookup runs under a lock on Seed.Atual. It returns the server's own object, so
        /// assigning to it, as the first test does with Telefone, changes what the server holds.
        /// </summary>
        static Entregas NoServidor(int id)
        {
            lock (Seed.Atual)
                return Seed.Atual.Entregas.Single(e => e.Id == id);
        }

        [Fact]
        public void Finalizar_MarcaChecklistAvaliacao_ConcluiNoServidorEnviaSmsEPassaParaRealizado()
        {
            ModulosFiscais(false);
            // Two numbers separated by a space; the SMS check expects one message for each number,
            // in this order.
            NoServidor(9001).Telefone = "31988887777 3134445555";
            var telefone = LigarNoGps();
            try
            {
                Entrar(telefone);

                var tela = telefone.Executar("tap 0:iconlike.png");
                // The brand screen comes first only because company 1001 has brands; the third
                // test removes them and lands on the checklist instead.
                Assert.StartsWith("== MarcaGas: Marca de Retorno ==", Tela(tela));
                Assert.Contains("[1] cell: LIQUIGAS", tela);

                // Choosing row [1] is stored on the server as MarcaGas 2.
                Assert.StartsWith("== CheckList", Tela(telefone.Executar("select 1")));
                // Each checkbox is toggled before its date is typed; the dd/MM/yyyy text
                // 15/08/2027 ends up on the server as 15 August 2027.
                telefone.Executar("toggle chkVenctoRegistro");
                telefone.Executar("type etrVencimentoRegistro 15/08/2027");
                telefone.Executar("toggle chkVenctoMangueira");
                telefone.Executar("type etrVencimentoMangueira 20/03/2028");
                Assert.StartsWith("== Avaliacao: Avalie nosso atendimento ==", Tela(telefone.Executar("tap CONTINUAR")));

                // Tapping the top rating icon finishes the delivery: the server then shows Status
                // 2 and Avaliacao 1.
                tela = telefone.Executar("tap iconotimo.png");
                Assert.Contains("** alerta: A Gás Telsano agradece sua participação! — Obrigado pela preferência.", tela);

                var entrega = NoServidor(9001);
                Assert.Equal(2, entrega.Status);
                Assert.Equal(1, entrega.Avaliacao);
                Assert.Equal(2, entrega.MarcaGas);
                Assert.Equal(new DateTime(2027, 8, 15), entrega.DataVencimentoRegistro);
                Assert.Equal(new DateTime(2028, 3, 20), entrega.DataVencimentoMangueira);
                Assert.Equal("-19,92", entrega.LatitudeEntrega);
                Assert.Equal("-43,94", entrega.LongitudeEntrega);

                // One SMS per number of the customer's phone field.
                Assert.Equal(new[] { "31988887777", "3134445555" }, Seed.Atual.Sms.Select(sms => sms.Telefone));
                // Company code and message are joined with a space; the message ends with the
                // order number 50001.
                Assert.All(Seed.Atual.Sms, sms => Assert.Equal("1001 A Gás Telsano agradece sua preferência e confiança. Obrigado. Pedido: 50001", sms.Empresa + " " + sms.Mensagem));

                // Dismissing the thank-you alert goes back to the list, where the finished
                // customer no longer shows among the pending rows.
                tela = telefone.Executar("answer");
                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(tela));
                Assert.DoesNotContain("MARIA APARECIDA SOUZA", tela);

                // The realized tab now counts 2 and lists the customer who just left the pending
                // list.
                tela = telefone.Executar("tap REALIZADO");
                Assert.Contains("label xQtde: Entregas Realizadas: 2", tela);
                Assert.Contains("] label: MARIA APARECIDA SOUZA", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Finalizar_EntregaRetiradaNoServidor_MostraErroSemAgradecerNemSms()
        {
            ModulosFiscais(false);
            var telefone = LigarNoGps();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 0:iconlike.png");
                // Skipping the brand choice leads straight to the checklist with no dates marked.
                telefone.Executar("tap NÃO SE APLICA");
                telefone.Executar("tap CONTINUAR");
                // Deleting delivery 9001 after the rating screen opens but before the tap makes
                // finishing fail on the server. The phone shows the error modal, no thank-you text
                // appears and no SMS is recorded.
                lock (Seed.Atual)
                    Seed.Atual.Entregas.RemoveAll(e => e.Id == 9001);

                var tela = telefone.Executar("tap iconotimo.png");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.DoesNotContain("agradece", tela);
                Assert.Empty(Seed.Atual.Sms);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Finalizar_SemMarcasDaEmpresa_AbreOChecklistDireto()
        {
            // With no brands left for company 1001, tapping like skips the brand screen.
            Seed.Atual.MarcasGas.RemoveAll(m => m.Empresa == 1001);
            var telefone = LigarNoGps();
            try
            {
                Entrar(telefone);

                Assert.StartsWith("== CheckList: Checklist - Vencimentos ==", Tela(telefone.Executar("tap 0:iconlike.png")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Checklist_ComModulosFiscais_AbreOMenuFiscal()
        {
            ModulosFiscais(true);
            var telefone = LigarNoGps();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 0:iconlike.png");
                telefone.Executar("tap NÃO SE APLICA");

                // With the fiscal modules on, CONTINUAR opens the fiscal menu instead of the
                // rating screen.
                Assert.StartsWith("== MenuFiscalView ==", Tela(telefone.Executar("tap CONTINUAR")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// Each field is checked for two faults: a date that does not exist (31 February, month 13)
        /// and a year before 2000 (1999, 1990).
        /// </summary>
        [Theory]
        [InlineData("chkVenctoRegistro", "etrVencimentoRegistro", "31/02/2027", "Verifique a Data de Vencimento do Registro e tente novamente!")]
        [InlineData("chkVenctoRegistro", "etrVencimentoRegistro", "01/01/1999", "A data de vencimento do Registro deve ser superior ao ano 2000!")]
        [InlineData("chkVenctoMangueira", "etrVencimentoMangueira", "15/13/2027", "Verifique a Data de Vencimento da Mangueira e tente novamente!")]
        [InlineData("chkVenctoMangueira", "etrVencimentoMangueira", "10/10/1990", "A data de vencimento da Mangueira deve ser superior ao ano 2000!")]
        public void Checklist_DataInvalida_RecusadaEFicaNoChecklist(string caixa, string campo, string data, string aviso)
        {
            ModulosFiscais(false);
            var telefone = LigarNoGps();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 0:iconlike.png");
                telefone.Executar("tap NÃO SE APLICA");
                telefone.Executar("toggle " + caixa);
                telefone.Executar("type " + campo + " " + data);

                var tela = telefone.Executar("tap CONTINUAR");
                Assert.StartsWith("== PageErro (modal) ==", Tela(tela));
                Assert.Contains("label lblMensagem: " + aviso, tela);

                // OK closes the modal and returns to the checklist. Status 0 shows the delivery
                // was not finished.
                Assert.StartsWith("== CheckList", Tela(telefone.Executar("tap OK")));
                Assert.Equal(0, NoServidor(9001).Status);
            }
            finally
            {
                telefone.Encerrar();
            }
        }
    }
}
