/*
 * Builds and takes apart the 44-digit access key of an NF-e or NFC-e, and converts a boleto's
 * typed line into its 44 barcode digits. CalcularCNF derives an 8-digit numeric code from year,
 * month and number. ObterChave joins the fixed-width fields with that code and appends a modulo-11
 * check digit. SepararDadosChave reads the same fixed positions back. DadosChaveFiscal carries a
 * built key with its digit, and ChaveNFe holds the separated fields.
 */
using System;
using System.Text;
using static DalteLix.Fiscal.Util.EnumeradoresU;

namespace DalteLix.Fiscal.Util
{
    public static class ChaveFiscalU
    {
        /// <summary>
        /// Tries offsets 0 to 99 and keeps the first candidate that does not appear inside the
        /// 9-digit document number and passes the repeated and sequential digit check. If none
        /// passes, the candidate for offset 99 is returned. The result is padded to eight digits.
        /// </summary>
        public static string CalcularCNF(int aa, int MM, long nNF)
        {
            string resultado = "0";
            for (int i = 0; i < 100; i++)
            {
                resultado = CalcularCNF(aa, MM, nNF, i);
                if (!nNF.ToString("D9").Contains(resultado) && VerificarSemErroGerarNumero(resultado.ParaInt()))
                {
                    break;
                }
            }
            return resultado.ParaInt().ToString("D8");
        }

        private static string CalcularCNF(int aa, int MM, long nNF, int numero)
        {
            // For example, aa 24, MM 5, nNF 123 and numero 0 give (24 + 123) * 5 = 735 before
            // ReduzirTamanho is applied.
            long cpd = (aa + nNF) * MM + numero;
            string resultado = cpd.ToString();

            resultado = FuncoesApoioU.ReduzirTamanho(resultado, 8);
            return resultado;
        }

        /// <summary>
        /// Pads to nine digits before searching, so small numbers gain leading zeros. 1234567
        /// becomes "001234567", which contains "01234567" and is rejected, and 0 contains
        /// "00000000".
        /// </summary>
        private static bool VerificarSemErroGerarNumero(int numero)
        {
            bool monteNumero = true;
            string[] verificar = { "00000000", "11111111", "22222222", "33333333", "44444444", "55555555", "66666666", "77777777", "88888888", "99999999", "12345678", "23456789", "34567890", "45678901", "56789012", "67890123", "78901234", "89012345", "90123456", "01234567" };
            foreach (string verifica in verificar)
            {
                string calcNumero = numero.ToString("D9");
                if (calcNumero.Contains(verifica))
                    monteNumero = false;
            }
            return monteNumero;
        }
        /// <summary>
        /// Modulo 11 with weights 2 to 9 from the rightmost digit, restarting at 2 after 9. For
        /// "123": 3*2 + 2*3 + 1*4 = 16, 16 % 11 = 5, so the digit is 11 - 5 = 6. Remainders 0 and 1
        /// give 0. Any non-digit character makes Convert.ToInt32 throw.
        /// </summary>
        private static string ObterDigitoVerificador(string chave)
        {
            int k = 0;
            int DV = -1;
            int dvRes = -1;
            int peso = 2;
            for (int i = chave.Length - 1; i != -1; i--)
            {
                int aux = Convert.ToInt32(chave[i].ToString());
                k += aux * peso;
                if (peso < 9) peso++;
                else peso = 2;
            }
            DV = k % 11;
            if (DV == 0 || DV == 1)
                dvRes = 0;
            else
                dvRes = 11 - DV;

            return dvRes.ToString();
        }
        /// <summary>
        /// Field widths are UF 2, yyMM 4, CNPJ as given, model 2, series 3, number 9, emission type
        /// unpadded, code 8, then the digit. A 14-character CNPJ and a one-digit emission type
        /// yield 44 characters, the layout SepararDadosChave expects.
        /// </summary>
        public static DadosChaveFiscal ObterChave(int ufEmitente, DateTimeOffset dataEmissao, string cnpjEmitente, int modelo, int serie, long numero, int tipoEmissao, int cNf)
        {
            StringBuilder chaveNfe = new StringBuilder();
            chaveNfe.Append(ufEmitente.ToString("D2"))
              .Append(dataEmissao.ToString("yyMM"))
              .Append(cnpjEmitente)
              .Append(modelo.ToString("D2"))
              .Append(serie.ToString("D3"))
              .Append(numero.ToString("D9"))
              .Append(tipoEmissao.ToString())
              .Append(cNf.ToString("D8"));

            string d = ObterDigitoVerificador(chaveNfe.ToString());

            chaveNfe.Append(d);

            return new DadosChaveFiscal(chaveNfe.ToString(), byte.Parse(d));
        }
        /// <summary>
        /// Expects the 44-character layout built by ObterChave. A shorter key makes Substring
        /// throw, and non-digit fields make the parses throw. cNF is padded back to eight digits
        /// after parsing.
        /// </summary>
        public static ChaveNFe SepararDadosChave(string chaveNfe)
        {
            string _cUF = chaveNfe.Substring(0, 2);
            string _AAMM = chaveNfe.Substring(2, 4);
            string _CNPJ = chaveNfe.Substring(6, 14);
            string _mod = chaveNfe.Substring(20, 2);
            int _serie = int.Parse(chaveNfe.Substring(22, 3));
            long _nNF = long.Parse(chaveNfe.Substring(25, 9));
            int _tpEmis = int.Parse(chaveNfe.Substring(34, 1));
            int _codigoNumerico = int.Parse(chaveNfe.Substring(35, 8));
            int _cdv = chaveNfe.Substring(43, 1).ParaInt();

            ChaveNFe chave = new ChaveNFe()
            {
                cUF = _cUF.ParaInt(),
                AAMM = _AAMM,
                CNPJ = _CNPJ,
                mod = _mod.ParaInt(),
                serie = _serie,
                nNF = _nNF,
                tpEmis = _tpEmis,
                cNF = _codigoNumerico.ToString("D8"),
                cDV = _cdv
            };
            return chave;
        }
        public static string ObterChaveBoleto(this string linhaDigitavel)
        {
            // Spaces and dots are removed first, so masked and unmasked lines are both accepted as
            // long as 47 digits remain.
            string linhaSemMascara = linhaDigitavel.Replace(" ", "").Replace(".", "");
            if (!linhaSemMascara.EhNum(TipoConversao.PontoFlutuanteLongo))
                throw new Exception("Linha digitável inválida. A linha digitável contém valores diferentes de números, espaços e pontos.");

            if (linhaSemMascara.Length != 47)
                throw new Exception("Linha digitável inválida. Quantidade números diferente de 47 digítos");

            string banco = linhaSemMascara.Substring(0, 3);
            string codMoeda = linhaSemMascara.Substring(3, 1);
            string dvGeral = linhaSemMascara.Substring(32, 1);
            string fatorVencimento = linhaSemMascara.Substring(33, 4);
            string valorDoc = linhaSemMascara.Substring(37, 10);
            // Reorders into 44 digits. Bank, currency, general check digit, due factor and value
            // come first, followed by three blocks of 5, 10 and 10 digits taken from the typed
            // line; positions 9, 20 and 31 are left out.
            string chave = banco + codMoeda + dvGeral + fatorVencimento + valorDoc + linhaSemMascara.Substring(4, 5) + linhaSemMascara.Substring(10, 10) + linhaSemMascara.Substring(21, 10);
            return chave;
        }

    }
    public class DadosChaveFiscal
    {
        public DadosChaveFiscal(string chave, byte digitoVerificador)
        {
            Chave = chave;
            DigitoVerificador = digitoVerificador;
        }
        public string Chave { get; private set; }
        public byte DigitoVerificador { get; private set; }
    }
    public class ChaveNFe
    {
        public int cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public int mod { get; set; }
        public int serie { get; set; }
        public long nNF { get; set; }
        public int tpEmis { get; set; }
        public string cNF { get; set; }
        public int cDV { get; set; }
    }
}
