/*
 * Checks the app's helpers without a phone session: Validadores for CPF/CNPJ and e-mail, the Entry
 * behaviors that mask phone, date, CEP and money input, the SQLite DataBase save rules, and
 * Utils.VerificandoNotaRejeitada. The mask test switches CurrentCulture to pt-BR and restores it
 * in finally, because the date and money parsing it checks depends on that culture. Each database
 * test opens its own .db3 file, named with a new GUID in the temp folder, so runs never share
 * rows.
 */
using System;
using System.Globalization;
using System.Linq;
using TelsaNo.Utils;
using TelsaNo.Utils.Behavior;
using Xamarin.Forms;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// Rules of the app's own helpers: document and e-mail checks, entry masks, and which Sefaz
    /// rejections void the number.
    /// </summary>
    public class RegrasAppTests
    {
        /// <summary>
        /// Each valid document is paired with a copy that differs only in the last check digit,
        /// which shows the digit is actually computed. The CNPJ is accepted with its punctuation.
        /// </summary>
        [Theory]
        [InlineData("52998224725", true)]
        [InlineData("52998224724", false)]
        [InlineData("11.222.333/0001-81", true)]
        [InlineData("11.222.333/0001-82", false)]
        public void ValidarCPFCNPJ_ConfereOsDigitosVerificadores(string documento, bool valido)
        {
            Assert.Equal(valido, Validadores.ValidarCPFCNPJ(documento));
        }

        /// <summary>
        /// Spaces around the address are accepted, but a space inside it, a missing @ or a domain
        /// without a dot is rejected. Empty and null return false rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("cliente@email.example", true)]
        [InlineData(" nfe.cliente@dominio.com.br ", true)]
        [InlineData("cliente@email", false)]
        [InlineData("cliente.email.example", false)]
        [InlineData("cli ente@email.example", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void ValidarEmail(string email, bool valido)
        {
            Assert.Equal(valido, Validadores.ValidarEmail(email));
        }

        /// <summary>
        /// What the user types into the masked entry, what it shows, and that the page reading it
        /// later gets the value back: EnderecoCliente strips the phone mask and wants 8 CEP digits,
        /// CheckList parses the date, ProdutoCliente parses the money (device culture pt-BR).
        /// </summary>
        [Theory]
        [InlineData(typeof(PhoneBehavior), "38912341234", "(38) 91234-1234")]
        [InlineData(typeof(DateBehavior), "04091985", "04/09/1985")]
        [InlineData(typeof(CepBehavior), "394000001", "39400-000")]
        [InlineData(typeof(MoneyBehavior), "123450", "1.234,50")]
        public void Mascaras_FormatamOQueEDigitado(Type behavior, string digitado, string mostrado)
        {
            var cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                var entry = new Entry();
                // The behavior type comes from InlineData, so Activator builds it through its
                // parameterless constructor.
                entry.Behaviors.Add((Behavior)Activator.CreateInstance(behavior));

                // The whole digit string is assigned at once. For example, the CEP case types nine
                // digits, 394000001, and must show 39400-000, with the ninth digit dropped.
                entry.Text = digitado;

                Assert.Equal(mostrado, entry.Text);
                if (behavior == typeof(PhoneBehavior))
                    Assert.Equal(digitado, entry.Text.Replace("(", "").Replace(")", "").Replace(" ", "").Replace("-", ""));
                if (behavior == typeof(DateBehavior))
                    Assert.Equal(new DateTime(1985, 9, 4), Convert.ToDateTime(entry.Text));
                if (behavior == typeof(CepBehavior))
                    Assert.Equal(8, entry.Text.Replace("-", "").Length);
                if (behavior == typeof(MoneyBehavior))
                    Assert.Equal(1234.5, Convert.ToDouble(entry.Text));
            }
            finally
            {
                CultureInfo.CurrentCulture = cultura;
            }
        }

        /// <summary>
        /// Building the text one character at a time applies the mask after every keystroke, and
        /// the end result must equal the eight digits typed at once.
        /// </summary>
        [Fact]
        public void Mascaras_AcompanhamCadaTecla()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new CepBehavior());

            foreach (var tecla in "39400000")
                entry.Text += tecla;

            Assert.Equal("39400-000", entry.Text);
        }

        /// <summary>
        /// Products are kept per company and product code. The third save replaces the 1001 row
        /// while the 1002 row stays, so two rows remain, and the replaced row comes back last.
        /// </summary>
        [Fact]
        public void SaveProduto_SubstituiOProdutoSoNaMesmaEmpresa()
        {
            // As the app does, the data folder is set before the database opens.
            Models.Global.PathArquivosApp = System.IO.Path.GetTempPath();
            string arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "telsano-produtos-" + Guid.NewGuid().ToString("N") + ".db3");
            var banco = new NFCe.DAL.DataBase(arquivo);

            // Wait makes each save finish before the next one starts, so the replacement order is
            // fixed.
            banco.SaveProduto(new NFCe.Model.ProdutoModel { Empresa = 1001, Produto = "P13", PrecoApp = 110 }).Wait();
            banco.SaveProduto(new NFCe.Model.ProdutoModel { Empresa = 1002, Produto = "P13", PrecoApp = 115 }).Wait();
            banco.SaveProduto(new NFCe.Model.ProdutoModel { Empresa = 1001, Produto = "P13", PrecoApp = 112 }).Wait();

            Assert.Equal(new[] { (1002, 115.0), (1001, 112.0) }, banco.GetProdutos().Result.Select(p => (p.Empresa, p.PrecoApp)));
        }

        [Fact]
        public void SaveEntregasLocal_UmaLinhaPorPedidoGravadaAntesDeRetornar()
        {
            Models.Global.PathArquivosApp = System.IO.Path.GetTempPath();
            string arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "telsano-entregas-" + Guid.NewGuid().ToString("N") + ".db3");
            var banco = new NFCe.DAL.DataBase(arquivo);

            // Two entries with the same Nota are saved in one call, and only the later entry's
            // Cliente must remain.
            banco.SaveEntregasLocal(new System.Collections.Generic.List<Models.Entregas> { new Models.Entregas { Nota = 8123, Cliente = "ANA" }, new Models.Entregas { Nota = 8123, Cliente = "ANA LUCIA" } }).Wait();

            // A separate connection reads the file after Wait returns, which shows the row was
            // written before the task completed.
            using (var leitura = new SQLite.SQLiteConnection(arquivo, true))
                Assert.Equal(new[] { "ANA LUCIA" }, leitura.Table<Models.Entregas>().Select(e => e.Cliente));
        }

        /// <summary>
        /// Only status 215 makes the number be voided; 100 and 204 do not.
        /// </summary>
        [Theory]
        [InlineData(100, false)]
        [InlineData(204, false)]
        [InlineData(215, true)]
        public void VerificandoNotaRejeitada_SoRejeicaoComNumeroLivreEInutilizada(int sitCodigo, bool inutilizar)
        {
            Assert.Equal(inutilizar, new Utils.Utils().VerificandoNotaRejeitada(sitCodigo));
        }
    }
}
