using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using DalteLix.Fiscal.Negocio;
using DalteLix.Fiscal.Util;
using Xunit;

namespace TelsaNo.Tests
{
    public class ConstrucaoNFCeTests
    {
        private static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";

        [Fact]
        public void MontarNFCeComoOApp_GeraXmlComChaveItensTotaisPagamentoEQrCode()
        {
            // Same sequence and argument shapes as NFCeService.StartObj + EmitirNFe (cash payment).
            var docDFe = new GerenciaIntegracaoDFe(EnumeradoresU.TipoAmbiente.Producao, "0", "11222333000181", "PK", "CK",
                "000001", "CSC123", null, null, 65, EnumeradoresU.QrCodeTamanho.Tres, 0, 0, 40, "SelberixAppEntregas", "1.0.0", "4.00");
            var codigos = new List<string>();
            var dhEmi = new DateTime(2024, 3, 5, 10, 0, 0);

            docDFe.OBJ01_IniciarDadosDaEmpresa("GÁS EXEMPLO LTDA", "123456789", 1, "RUA A", "100", "CENTRO", 3550308, "SAO PAULO", "SP", "01001000", "GÁS EXEMPLO LTDA", "", "11999990000");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ02_IniciarDadosNFe(35, "Venda", 1, 126, dhEmi, null, 3550308, 1, 1, 1, 1, 0, 1, 5, null, null);
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ03_IniciarDadosDestinatario(false, "", "12345678909", "JOÃO DA SILVA", 9, string.Empty, string.Empty, "RUA B", "200", "JARDIM", 3550308, "SAO PAULO", "SP", "01002000", "", "", "");
            codigos.Add(docDFe.RetornoM.Codigo);

            docDFe.OBJ04_AdicionarProduto("1", "SEM GTIN", "GÁS LP P13", "27111910", "5405", "UN", 2m, 110m, 220m, "SEM GTIN", "UN", 2m, 110m, 1, "", "", "0600100");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ05_ICMS60(0, null, null, null, null, null, null, null, null, null, null, null);
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ06_COFINSNT("04");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ09_PISNT("04");
            codigos.Add(docDFe.RetornoM.Codigo);

            docDFe.OBJ04_AdicionarProduto("2", "SEM GTIN", "AGUA MINERAL 20L", "22011000", "5102", "UN", 1m, 15.5m, 15.5m, "SEM GTIN", "UN", 1m, 15.5m, 1, "", "", null);
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ05_ICMS00(0, 3, 15.5m, 18m, 18m * 15.5m / 100);
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ06_COFINSNT("04");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ09_PISNT("04");
            codigos.Add(docDFe.RetornoM.Codigo);

            docDFe.OBJ11_ICMSTot(15.5m, 2.79m, 0, 0, 0, 0, 0, 0, 235.5m, 0, 0, 0, 0, 0, 0, 0, 0, 0, 235.5m, 0, null, null, null, 0, 0, 0, 0, 0, 0);
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ12_Transporta(9, "", "", "", "", "", "", "");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ19_Pag(0, "01", 235.5m, 0, null, null, null, "");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ20_InfAdic("", "Valor Aprox. dos Tributos . Fonte IBPT.Pedido: 555");
            codigos.Add(docDFe.RetornoM.Codigo);
            docDFe.OBJ23_2_NOVO_UrlQRCode();
            codigos.Add(docDFe.RetornoM.Codigo);

            Assert.All(codigos, c => Assert.Equal("1", c));

            string xml = docDFe.TAG26_RetornarDadosXml();
            Assert.DoesNotContain("[$&_", xml);
            XElement nfe = XDocument.Parse(xml).Root;
            XElement infNFe = nfe.Element(Ns + "infNFe");
            XElement ide = infNFe.Element(Ns + "ide");

            // cUF AAMM CNPJ mod serie nNF tpEmis cNF + mod-11 digit (weights 2..9 from the right).
            const string chave = "35240311222333000181650010000001261000004506";
            Assert.Equal("NFe" + chave, (string)infNFe.Attribute("Id"));
            Assert.Equal("4.00", (string)infNFe.Attribute("versao"));
            Assert.Equal("6", (string)ide.Element(Ns + "cDV"));
            Assert.Equal("00000450", (string)ide.Element(Ns + "cNF"));
            Assert.Equal("65", (string)ide.Element(Ns + "mod"));
            Assert.Equal("1", (string)ide.Element(Ns + "tpAmb"));
            Assert.Equal("2024-03-05T10:00:00" + new DateTimeOffset(dhEmi).ToString("zzz"), (string)ide.Element(Ns + "dhEmi"));
            Assert.Equal("GAS EXEMPLO LTDA", (string)infNFe.Element(Ns + "emit").Element(Ns + "xNome"));
            Assert.Equal("12345678909", (string)infNFe.Element(Ns + "dest").Element(Ns + "CPF"));

            var det = infNFe.Elements(Ns + "det").ToList();
            Assert.Equal(new[] { "1", "2" }, det.Select(d => (string)d.Attribute("nItem")));
            Assert.Equal("GAS LP P13", (string)det[0].Element(Ns + "prod").Element(Ns + "xProd"));
            Assert.Equal("2.00", (string)det[0].Element(Ns + "prod").Element(Ns + "qCom"));
            Assert.Equal("220.00", (string)det[0].Element(Ns + "prod").Element(Ns + "vProd"));
            Assert.Equal("60", (string)det[0].Descendants(Ns + "ICMS60").Single().Element(Ns + "CST"));
            Assert.Equal("15.50", (string)det[1].Element(Ns + "prod").Element(Ns + "vUnCom"));
            Assert.Equal("2.79", (string)det[1].Descendants(Ns + "ICMS00").Single().Element(Ns + "vICMS"));
            Assert.All(det, d => Assert.Equal(new[] { "ICMS", "PIS", "COFINS" },
                d.Element(Ns + "imposto").Elements().Select(e => e.Name.LocalName)));

            XElement tot = infNFe.Element(Ns + "total").Element(Ns + "ICMSTot");
            Assert.Equal("235.50", (string)tot.Element(Ns + "vProd"));
            Assert.Equal("2.79", (string)tot.Element(Ns + "vICMS"));
            Assert.Equal("235.50", (string)tot.Element(Ns + "vNF"));

            XElement detPag = infNFe.Element(Ns + "pag").Element(Ns + "detPag");
            Assert.Equal("01", (string)detPag.Element(Ns + "tPag"));
            Assert.Equal("235.50", (string)detPag.Element(Ns + "vPag"));

            // QR payload chNFe|2|tpAmb|IdToken, then SHA-1 (lowercase hex) of payload + CSC.
            string payload = chave + "|2|1|1";
            string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(payload + "CSC123"))).ToLowerInvariant();
            Assert.Contains("<qrCode><![CDATA[https://www.nfce.fazenda.sp.gov.br/qrcode?p=" + payload + "|" + hash + "]]></qrCode>", xml);
            XElement supl = nfe.Element(Ns + "infNFeSupl");
            Assert.Equal("https://www.nfce.fazenda.sp.gov.br/qrcode?p=" + payload + "|" + hash, (string)supl.Element(Ns + "qrCode"));
            Assert.Equal("https://www.nfce.fazenda.sp.gov.br/consulta", (string)supl.Element(Ns + "urlChave"));
        }
    }
}
