/*
 * Unit tests for the helpers in DalteLix.Fiscal.Util, covering XML tag lookup, decimal truncation,
 * UTC date text, building and splitting 44-digit keys, and amounts written out in Portuguese
 * words. The tests share no state and call each static or extension method directly.
 */
using System;
using DalteLix.Fiscal.Util;
using Xunit;

namespace TelsaNo.Tests
{
    public class FuncoesFiscaisTests
    {
        /// <summary>
        /// Tag names must match exactly: "DocXML" skips DocXMLLink and "Mensagem" does not stop at
        /// MensagemItem. A tag with attributes still matches and CDATA comes back raw. A
        /// self-closing tag and a missing tag both give "".
        /// </summary>
        [Theory]
        [InlineData("<Documento><DocXMLLink>L</DocXMLLink><DocXML>X</DocXML></Documento>", "DocXML", "X")]
        [InlineData("<Mensagem><MensagemItem><Codigo>100</Codigo></MensagemItem></Mensagem>", "Mensagem", "<MensagemItem><Codigo>100</Codigo></MensagemItem>")]
        [InlineData("<infNFe Id=\"NFe1\"><det nItem=\"1\"><prod>p</prod></det></infNFe>", "det", "<prod>p</prod>")]
        [InlineData("<qrCode><![CDATA[http://x?p=1|2]]></qrCode>", "qrCode", "<![CDATA[http://x?p=1|2]]>")]
        [InlineData("<prod><cEAN/><xProd>A</xProd></prod>", "cEAN", "")]
        [InlineData("<ide><cUF>35</cUF></ide>", "dhSaiEnt", "")]
        public void ProcurarValorTag_DevolveConteudoDaPrimeiraTagComEsseNome(string xml, string tag, string esperado)
        {
            Assert.Equal(esperado, FuncoesApoioU.ProcurarValorTag(xml, tag));
        }

        /// <summary>
        /// Digits are dropped toward zero, so -1.239 becomes -1.23, not -1.24, and 5.5 with 0
        /// places becomes 5. Both the decimal and decimal? overloads must give the same result.
        /// </summary>
        [Theory]
        [InlineData(1.239, 2, 1.23)]
        [InlineData(-1.239, 2, -1.23)]
        [InlineData(2.99999, 4, 2.9999)]
        [InlineData(5.5, 0, 5)]
        public void Truncar_CortaSemArredondar(double valor, int casas, double esperado)
        {
            Assert.Equal((decimal)esperado, ((decimal)valor).Truncar(casas));
            Assert.Equal((decimal)esperado, ((decimal?)valor).Truncar(casas));
        }

        [Fact]
        public void DataU_DataNulaDaTextoVazio()
        {
            // A null date gives an empty string rather than an exception.
            Assert.Equal("", DataU.ParaDataHoraStringUtc(null));
        }

        [Theory]
        [InlineData(126, 450, "35240311222333000181650010000001261000004506")]
        [InlineData(1, 1234, "35240311222333000181650010000000011000012342")]
        [InlineData(9, 1234, "35240311222333000181650010000000091000012340")]  // remainder 0
        [InlineData(2, 1234, "35240311222333000181650010000000021000012340")]  // remainder 1
        public void ObterChave_MontaChaveCom44DigitosEDigitoModulo11(long nNF, int cNF, string esperada)
        {
            // Only nNF and cNF change between cases. In
            // 35240311222333000181650010000001261000004506, nNF 126 appears padded to nine digits
            // (000000126), followed by "1" and then cNF 450 padded to eight digits (00000450).
            var chave = ChaveFiscalU.ObterChave(35, new DateTimeOffset(2024, 3, 5, 10, 0, 0, TimeSpan.FromHours(-3)), "11222333000181", 65, 1, nNF, 1, cNF);

            Assert.Equal(esperada, chave.Chave);
            // The check digit is the 44th character (index 43), turned into its numeric value.
            Assert.Equal(esperada[43] - '0', chave.DigitoVerificador);
            // Splitting the key must give back the same nNF and check digit.
            var separada = ChaveFiscalU.SepararDadosChave(chave.Chave);
            Assert.Equal(nNF, separada.nNF);
            Assert.Equal(chave.DigitoVerificador, separada.cDV);
        }

        [Theory]
        [InlineData(0.01, "um centavo")]
        [InlineData(1, "um real")]
        [InlineData(1.5, "um real e cinquenta centavos")]
        [InlineData(100, "cem reais")]
        [InlineData(1101, "mil cento e um reais")]
        [InlineData(1234.56, "mil duzentos e trinta e quatro reais e cinquenta e seis centavos")]
        [InlineData(2500, "dois mil e quinhentos reais")]
        [InlineData(2000000, "dois milhões de reais")]
        public void EscreverExtenso_ValorPorExtensoEmReais(double valor, string esperado)
        {
            // Expected forms: singular "um real" and "um centavo", "cem" for exactly 100, "mil"
            // with no "um" before it, "e" between groups, and "milhões de reais" for round
            // millions.
            Assert.Equal(esperado, ((decimal)valor).EscreverExtenso());
        }
    }
}
