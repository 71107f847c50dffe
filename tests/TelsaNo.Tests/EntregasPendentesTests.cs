using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TelsaNo.Phone;
using TelsaNo.Server;
using Xamarin.Essentials;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The PENDENTE tab and its row and toolbar actions: the list and its refresh, viewed/delivering, cancel,
    /// products, call, maps, location reporting, the courier summary, app update and privacy policy.
    /// </summary>
    public class EntregasPendentesTests : AmbienteTelefone
    {
        /// <summary>
        /// First throws when no delivery has that Id. The tests read the status values as follows:
        /// 0 is Pendente, 4 is Visualizada, 1 is Entregando, 2 is done (counted in the summary) and
        /// 3 is cancelled.
        /// </summary>
        static Entregas Entrega(int id) => Seed.Atual.Entregas.First(e => e.Id == id);

        [Fact]
        public void Pendentes_SemEntregaMostraOAviso_EAtualizarTrazAsNovas()
        {
            lock (Seed.Atual)
            {
                // Every delivery of Entregador 1 that is not at status 2 becomes cancelled before
                // the phone starts, so the first load after login finds nothing, as the 0
                // entrega(s) toast checks.
                foreach (var e in Seed.Atual.Entregas.Where(e => e.Entregador == 1 && e.Status != 2))
                    e.Status = 3;
            }
            var telefone = Ligar();
            try
            {
                var tela = Entrar(telefone);

                Assert.Contains("[toast] Você possui 0 entrega(s).", tela);
                Assert.Contains("label lblAviso: Não existe entrega para você nesse momento !", tela);
                // These company settings are already in Global right after login, before any
                // refresh.
                Assert.Equal(5, TelsaNo.Models.Global.MarcaGas.Count);
                Assert.True(TelsaNo.Models.Global.PermiteEntregadorLigarParaCliente);
                Assert.True(TelsaNo.Models.Global.UsuarioHabilitadoFiscal);

                lock (Seed.Atual)
                {
                    Entrega(9001).Status = 0;
                    // Troco 40 shows in the row as (40,00), after the 110,00 total.
                    Entrega(9001).Troco = 40;
                }
                // A change made to the seed reaches the phone only on a reload; tAtualizar
                // reloads, and the empty-list notice goes away.
                tela = telefone.Executar("tap tAtualizar");

                Assert.Contains("[toast] Você possui 1 entrega(s).", tela);
                Assert.DoesNotContain("lblAviso", tela);
                Assert.Equal(new[] { "MARIA APARECIDA SOUZA", "1 P13", "RUA DA BAHIA, 1200, CENTRO, BELO HORIZONTE, MG OBS: APTO 301. INTERFONE 301.",
                    "4821", "R$", "110,00", "(40,00)", "Pendente", "DINHEIRO" }, Rotulos(tela, 0));

                // This is set without the lock. pull also reloads, and the new delivery shows up
                // as row 1.
                Entrega(9004).Status = 0;
                tela = telefone.Executar("pull");
                Assert.Contains("[toast] Você possui 2 entrega(s).", tela);
                Assert.Equal("ANA LUCIA FERREIRA", Rotulos(tela, 1)[0]);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Pendentes_SemInternet_PedeParaVerificarAConexao()
        {
            var telefone = Ligar();
            Entrar(telefone);
            telefone.Encerrar();
            telefone = Ligar(o => o.SemInternet = true);
            try
            {
                Assert.Contains("label lblMensagem: Verifique sua conexão com a internet!", telefone.Tela());
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Play_MarcaVisualizadaEDepoisEntregando_ESemSinalNadaMuda()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);

                // Each tap on the play icon moves row 0 one step and writes it to the server:
                // first 0 to 4 (Visualizada), then 4 to 1 (Entregando).
                var tela = telefone.Executar("tap 0:iconplay");
                Assert.Equal(4, Entrega(9001).Status);
                Assert.Contains("Visualizada", Rotulos(tela, 0));

                tela = telefone.Executar("tap 0:iconplay");
                Assert.Equal(1, Entrega(9001).Status);
                Assert.Contains("Entregando", Rotulos(tela, 0));

                // Offline is switched off right after the tap and again in finally, because
                // Aparelho is shared. With no signal the tap only shows the message, and the
                // status stays 1.
                Aparelho.SemInternet = true;
                tela = telefone.Executar("tap 0:iconplay");
                Aparelho.SemInternet = false;
                Assert.Contains("label lblMensagem: Verifique sua Conexão com a Internet!", tela);
                Assert.Equal(1, Entrega(9001).Status);
            }
            finally
            {
                Aparelho.SemInternet = false;
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Cancelar_SemMotivoRecusa_ComMotivoCancelaNoServidorESaiDaLista()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                // Row 3 is delivery 9004, as the asserts below show; its dislike icon opens the
                // Cancelar page.
                Assert.StartsWith("== Cancelar: Cancelar Entrega ==", Tela(telefone.Executar("tap 3:icondislike")));

                // Confirming with no motive is refused on the phone and nothing changes on the
                // server, so the status is still 0.
                var tela = telefone.Executar("tap Confirmar");
                Assert.Contains("label lblMensagem: Informe o motivo do cancelamento e tente novamente!", tela);
                telefone.Executar("tap OK");
                Assert.Equal(0, Entrega(9004).Status);

                // toggle #7 picks a motive, which the server stores as MotivoCancelada 1. The
                // cancelled row leaves the list, which then has 4 rows.
                telefone.Executar("toggle #7");
                tela = telefone.Executar("tap Confirmar");

                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(tela));
                Assert.Equal(3, Entrega(9004).Status);
                Assert.Equal(1, Entrega(9004).MotivoCancelada);
                Assert.Contains("list lvEntregas: 4 linha(s)", tela);
                Assert.DoesNotContain("ANA LUCIA FERREIRA", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Cancelar_EntregaRetiradaNoServidor_MostraErroEFicaNaTela()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                telefone.Executar("tap 3:icondislike");
                telefone.Executar("toggle #7");
                // The delivery is removed from the seed between picking the motive and confirming,
                // so the confirm fails. The phone shows PageErro, and OK goes back to the Cancelar
                // page, not to the list.
                lock (Seed.Atual)
                    Seed.Atual.Entregas.RemoveAll(e => e.Id == 9004);

                Assert.StartsWith("== PageErro (modal) ==", Tela(telefone.Executar("tap Confirmar")));
                Assert.StartsWith("== Cancelar: Cancelar Entrega ==", Tela(telefone.Executar("tap OK")));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Produtos_MostraCadaLinhaComQtdeETotal_ComONomeInteiro()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap 1:2 P13, 1 AGUA MINERAL 20L");

                Assert.StartsWith("== ProdutosPedidoView: Lista de Produtos ==", Tela(tela));
                Assert.Equal(new[] { "P13", "002", "220,00" }, Rotulos(tela, 0));
                Assert.Equal(new[] { "AGUA MINERAL 20L", "001", "15,00" }, Rotulos(tela, 1));
                // The count is of product lines, not units. 2 P13 plus 1 water makes 3 units, yet
                // the label shows 002, for the two lines. Quantities are padded to three digits.
                Assert.Contains("label: Quantidade de Item(s): 002", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Ligar_OfereceOsNumeros_PerguntaODDD_EAbreODiscador()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap 1:imgLigar");
                // The sheet lists the customer's two numbers, an empty entry and Cancelar;
                // choosing Cancelar opens nothing.
                Assert.Contains("** opções: Escolha o número: [31977776666 | 3133334444 |  | Cancelar]", tela);
                tela = telefone.Executar("answer Cancelar");
                Assert.DoesNotContain("[abrir]", tela);

                telefone.Executar("tap 1:imgLigar");
                tela = telefone.Executar("answer 31977776666");
                Assert.Contains("** alerta: DDD — Deseja incluir o DDD na ligação?", tela);
                tela = telefone.Executar("answer Não");

                // Answering Não to the DDD question dials the chosen number without its first two
                // digits.
                Assert.Contains("[abrir] tel:977776666", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Ligar_DesabilitadoPelaEmpresa_AvisaENaoDisca()
        {
            // The call permission is turned off in the seed before this phone starts and logs in.
            Seed.Atual.Permissoes.First(p => p.Empresa == 1001).PermiteEntregadorLigarParaCliente = false;
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap 0:imgLigar");

                Assert.Contains("[toast] * A opção de ligação foi desabilitada pela Administração da sua empresa!", tela);
                Assert.DoesNotContain("** opções", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Navegar_EntregaOEnderecoAoAppDeMapas()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                var tela = telefone.Executar("tap 0:iconmaps");

                // The geo URI carries the delivery address, then city, state, CEP and country,
                // then (Navegar).
                Assert.Contains("[abrir] geo:0,0?q=RUA DA BAHIA, 1200, CENTRO, BELO HORIZONTE, MG BELO HORIZONTE MG 30160011 BR (Navegar)", tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Localizacao_Recusada_AbreAsPermissoes_EOBotaoPedeDeNovo()
        {
            // Location is refused but a fix is set, so only the permission stands in the way.
            var telefone = Ligar(o =>
            {
                o.PermissoesNegadas.Add("LocationWhenInUse");
                o.Latitude = -19.92;
                o.Longitude = -43.94;
            });
            try
            {
                var tela = Entrar(telefone);
                // With location refused, login ends on the permissions modal instead of the list.
                // Tapping btPermitir while it is still refused keeps the modal, and the server has
                // no latitude for user 501.
                Assert.StartsWith("== PermissoesAppPage (modal) ==", Tela(tela));
                Assert.StartsWith("== PermissoesAppPage (modal) ==", Tela(telefone.Executar("tap btPermitir")));
                Assert.Null(Seed.Atual.Usuarios.First(u => u.Id == 501).Latitude);

                // The courier allows it in Android's dialog this time.
                Aparelho.PermissoesNegadas.Clear();
                tela = telefone.Executar("tap btPermitir");

                Assert.StartsWith("== Entrega: Olá JOAO ==", Tela(tela));
                // After this refresh the fix is on the server, written with a comma decimal:
                // -19.92 becomes -19,92.
                telefone.Executar("tap tAtualizar");
                Assert.Equal("-19,92", Seed.Atual.Usuarios.First(u => u.Id == 501).Latitude);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Localizacao_Permitida_ChegaAoServidorNaCargaEDepoisPeriodicamente()
        {
            var telefone = Ligar(o =>
            {
                o.Latitude = -19.92;
                o.Longitude = -43.94;
            });
            try
            {
                Entrar(telefone);
                // The loop below rereads this same object, so it relies on the server updating it
                // in place.
                var usuario = Seed.Atual.Usuarios.First(u => u.Id == 501);
                Assert.Equal("-19,92", usuario.Latitude);
                Assert.Equal("-43,94", usuario.Longitude);

                // The test sends no command for the new fix. Up to 35 wait steps give the phone's
                // periodic report time to carry it to the server, and the loop stops as soon as it
                // arrives.
                Aparelho.Posicao = new Location(-19.93, -43.95);
                for (int i = 0; i < 35 && usuario.Latitude != "-19,93"; i++)
                    telefone.Executar("wait 1");

                Assert.Equal("-19,93", usuario.Latitude);
                Assert.Equal("-43,95", usuario.Longitude);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void Resumo_MostraEntregasProdutosECaixaDasDatasEscolhidas()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);
                // Delivery 9007 is marked done now, after login, so it falls in the
                // yesterday-to-today period picked below.
                Entrega(9007).Status = 2;
                Entrega(9007).DataConclusao = DateTime.Now;
                var hoje = DateTime.Today;

                var tela = telefone.Executar("tap Resumo do Entregador");
                Assert.StartsWith("== PageInfoData: Resumo do Entregador ==", Tela(tela));
                // A pick 90 days back is pulled in to 60 days back, the earliest date dp1 keeps.
                tela = telefone.Executar("pick dp1 " + Data(hoje.AddDays(-90)));
                Assert.Contains("date dp1: " + Data(hoje.AddDays(-60)), tela);
                telefone.Executar("pick dp1 " + Data(hoje.AddDays(-1)));
                tela = telefone.Executar("tap Continuar");

                Assert.Contains("label xQtde: Entregas Realizadas: 3", tela);
                Assert.Contains("label xData: Período: " + Data(hoje.AddDays(-1)) + " a " + Data(hoje), tela);
                tela = telefone.Executar("tap Produtos");
                Assert.Equal(new[] { "MANGUEIRA GLP 80CM", "1" }, Rotulos(tela, 0));
                Assert.Equal(new[] { "P13", "2" }, Rotulos(tela, 1));
                tela = telefone.Executar("tap Caixa");
                Assert.Equal(new[] { "DÉBITO", "110,00" }, Rotulos(tela, 0));
                Assert.Equal(new[] { "DINHEIRO", "130,00" }, Rotulos(tela, 1));
                // The total is the sum of the Caixa rows, 110,00 + 130,00 = 240,00. The expected
                // text uses pt-BR currency formatting, so it matches the runtime's own format.
                Assert.Contains("label lblTotalCaixa: " + 240m.ToString("C2", new CultureInfo("pt-BR")), tela);
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        [Fact]
        public void AtualizarAplicativo_EPolitica_AbremSeusEnderecos()
        {
            var telefone = Ligar();
            try
            {
                Entrar(telefone);

                // Each button's target shows up as an [abrir] line through Aparelho.Mostrar.
                Assert.Contains("[abrir] https://play.google.com/store/apps/details?id=br.com.renmevia.entregas", telefone.Executar("tap Atualizar Aplicativo"));
                Assert.Contains("[abrir] https://parceiro-entregas.example/politica-de-privacidade/", telefone.Executar("tap Política de Privacidade"));
            }
            finally
            {
                telefone.Encerrar();
            }
        }

        /// <summary>
        /// Gives a two-digit day and month and a four-digit year, separated by slashes, under any
        /// current culture; this is the form the pickers and the Resumo period label use.
        /// </summary>
        static string Data(DateTime d) => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        // The label texts of one list row, in screen order.
        static List<string> Rotulos(string tela, int linha) =>
            tela.Replace("\r", "").Split('\n')
                .Select(l => Regex.Match(l.Trim(), @"^\[" + linha + @"\] label( \(toque\))?: (.*)$"))
                .Where(m => m.Success)
                .Select(m => m.Groups[2].Value)
                .ToList();
    }
}
