/*
 * Reads the retirada, entrega, infRespTec, infNFeSupl and Signature parts of the XML text passed
 * as xmlCons and hands their values to the class's OBJ builder methods or to the nfe and Controle
 * state. Each of the XML16 to XML19 methods first pulls one block out of the full text with
 * ProcurarValorTag and stops when that block is not a valid string. When the block is valid, the
 * method searches that block for each child tag and makes one OBJ call with the results. The two
 * address readers put defaults in place of missing optional tags, so the builder gets empty
 * strings, "0" for the city code and fixed country values. XML20 instead parses the whole text
 * with XmlDocument and copies the signature algorithms, digest, signature value and certificate
 * text onto a new nfe.Signature.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using System;
using System.Linq;
using System.Xml;
using static DalteLix.Fiscal.Util.EnumeradoresU;
using static DalteLix.Fiscal.Util.ConversoesU;
using static DalteLix.Fiscal.Util.ValidacoesU;
using static DalteLix.Fiscal.Util.FuncoesApoioU;
using static System.Math;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
	{
        /// <summary>
        /// These are thin wrappers over the string extension methods, so the parsing code below can
        /// call EhStrValida, EhNum and ParaInt as plain static methods.
        /// </summary>
        private static bool EhStrValida(string valor) => valor.EhStrValida();
        private static bool EhNum(string numero, TipoConversao tipoConversao) => numero.EhNum(tipoConversao);
        private static int ParaInt(string numero) => numero.ParaInt();

        #region XML16

        /// <summary>
        /// Reads the retirada block of xmlCons and passes its fields to OBJ02_6_NOVO_Retirada only
        /// when that block is a valid string; when the block is absent, no call is made.
        /// </summary>
        private void XML16_NFeXml_Prog_PreencherDadosPorTagRetirada(string xmlCons)
        {
            string elemento = string.Empty;

            bool contemValor;
            string cnpj, cpf, logradouro, numero, complemento, bairro, codCidade, cidade, ufRetorno;

            // Optional fields start with defaults and are replaced only when their tag yields a
            // valid string, so the builder receives an empty string instead of whatever
            // ProcurarValorTag returned for a missing tag.
            string nome = "";
            string cep = "";
            string tel = "";
            string email = "";
            string inscricaoEstadual = "";
            // The country defaults stay when cPais is not an integer or xPais is not valid; the
            // two are checked separately, so a document may supply one and keep the other's
            // default.
            int? codPais = 1058;
            string nomePais = "BRASIL";

            // The block text is searched again for each child tag below, so the child values are
            // looked up in that returned text rather than in the whole of xmlCons.
            var xmlRetirada =  ProcurarValorTag(xmlCons, "retirada");

            if (EhStrValida(xmlRetirada))
            {
                //Dados da retirada.
                cnpj = ProcurarValorTag(xmlRetirada, "CNPJ");
                // These address fields are passed on exactly as returned, with no validity check
                // or default.
                cpf = ProcurarValorTag(xmlRetirada, "CPF");
                logradouro = ProcurarValorTag(xmlRetirada, "xLgr");
                numero = ProcurarValorTag(xmlRetirada, "nro");
                bairro = ProcurarValorTag(xmlRetirada, "xBairro");
                cidade = ProcurarValorTag(xmlRetirada, "xMun");
                ufRetorno = ProcurarValorTag(xmlRetirada, "UF");
                complemento = ProcurarValorTag(xmlRetirada, "xCpl");
                // The flag is true only when CNPJ is valid; a block that carries only a CPF passes
                // false.
                contemValor = EhStrValida(cnpj);
                elemento = ProcurarValorTag(xmlRetirada, "cMun");
                // The city code is kept only when EhNum accepts it as an integer: "123" stays
                // "123", while a value EhNum rejects becomes "0".
                codCidade = EhNum(elemento, TipoConversao.Inteiro) ? elemento : "0";

                elemento = ProcurarValorTag(xmlRetirada, "xNome");
                if (EhStrValida(elemento))
                    nome = elemento;

                elemento = ProcurarValorTag(xmlRetirada, "cep");
                if (EhStrValida(elemento))
                    cep = elemento;

                elemento = ProcurarValorTag(xmlRetirada, "fone");
                if (EhStrValida(elemento))
                    tel = elemento;

                elemento = ProcurarValorTag(xmlRetirada, "email");
                if (EhStrValida(elemento))
                    email = elemento;

                elemento = ProcurarValorTag(xmlRetirada, "ie");
                if (EhStrValida(elemento))
                    inscricaoEstadual = elemento;

                elemento = ProcurarValorTag(xmlRetirada, "cPais");
                // Only an integer cPais overrides the default; ParaInt runs only after EhNum has
                // accepted the text.
                if (EhNum(elemento, TipoConversao.Inteiro))
                    codPais = ParaInt(elemento);

                elemento = ProcurarValorTag(xmlRetirada, "xPais");
                if (EhStrValida(elemento))
                    nomePais = elemento;

                //Grava os dados da retirada
                OBJ02_6_NOVO_Retirada(contemValor, cnpj, cpf, logradouro, numero, complemento, bairro, codCidade, cidade, ufRetorno, nome, cep, tel, email, inscricaoEstadual, codPais, nomePais);
            }

            contemValor = false;
            numero = null;
            logradouro = null;
            cpf = null;
            cnpj = null;
            codCidade = null;
            complemento = null;
            ufRetorno = null;
            cidade = null;
            bairro = null;
            codPais = null;
            nomePais = null;
            inscricaoEstadual = null;
            email = null;
            tel = null;
            cep = null;
            nome = null;

        }
        #endregion

        #region XML17

        /// <summary>
        /// Mirrors the retirada reader field for field but reads the entrega block and calls
        /// OBJ02_7_NOVO_Entrega; both readers share the same defaults and flag rule, so keep them
        /// aligned when changing either.
        /// </summary>
        private void XML17_NFeXml_Prog_PreencherDadosPorTagEntrega(string xmlCons)
        {
            string elemento = string.Empty;
            bool contemValor;
            string cnpj, cpf, logradouro, numero, complemento, bairro, codCidade, cidade, ufRetorno;

            string nome = "";
            string cep = "";
            string tel = "";
            string email = "";
            string inscricaoEstadual = "";
            int? codPais = 1058;
            string nomePais = "BRASIL";

            // The entrega block is looked up in the full xmlCons, independently of any retirada
            // block.
            var xmlEntrega = ProcurarValorTag(xmlCons, "entrega");

            if (EhStrValida(xmlEntrega))
            {
                cnpj = ProcurarValorTag(xmlEntrega, "CNPJ");
                cpf = ProcurarValorTag(xmlEntrega, "CPF");
                logradouro = ProcurarValorTag(xmlEntrega, "xLgr");
                numero = ProcurarValorTag(xmlEntrega, "nro");
                complemento = ProcurarValorTag(xmlEntrega, "xCpl");
                bairro = ProcurarValorTag(xmlEntrega, "xBairro");
                cidade = ProcurarValorTag(xmlEntrega, "xMun");
                ufRetorno = ProcurarValorTag(xmlEntrega, "UF");
                // As with retirada, only a valid CNPJ sets the flag, whatever CPF holds.
                contemValor = EhStrValida(cnpj);
                elemento = ProcurarValorTag(xmlEntrega, "cMun");
                // A city code that is not an integer falls back to "0", the same rule as retirada.
                codCidade = EhNum(elemento, TipoConversao.Inteiro) ? elemento : "0";

                elemento = ProcurarValorTag(xmlEntrega, "xNome");
                if (EhStrValida(elemento))
                    nome = elemento;

                elemento = ProcurarValorTag(xmlEntrega, "cep");
                if (EhStrValida(elemento))
                    cep = elemento;

                elemento = ProcurarValorTag(xmlEntrega, "fone");
                if (EhStrValida(elemento))
                    tel = elemento;

                elemento = ProcurarValorTag(xmlEntrega, "email");
                if (EhStrValida(elemento))
                    email = elemento;

                elemento = ProcurarValorTag(xmlEntrega, "ie");
                if (EhStrValida(elemento))
                    inscricaoEstadual = elemento;

                elemento = ProcurarValorTag(xmlEntrega, "cPais");
                if (EhNum(elemento, TipoConversao.Inteiro))
                    codPais = ParaInt(elemento);

                elemento = ProcurarValorTag(xmlEntrega, "xPais");
                if (EhStrValida(elemento))
                    nomePais = elemento;



                // This call sits inside the block check, so a document without a valid entrega
                // block makes no call.
                OBJ02_7_NOVO_Entrega(contemValor, cnpj, cpf, logradouro, numero, complemento, bairro, codCidade, cidade, ufRetorno, nome, cep, tel, email, inscricaoEstadual, codPais, nomePais);
            }

            contemValor = false;
            numero = null;
            logradouro = null;
            cpf = null;
            cnpj = null;
            codCidade = null;
            complemento = null;
            ufRetorno = null;
            cidade = null;
            bairro = null;
            codPais = null;
            nomePais = null;
            inscricaoEstadual = null;
            email = null;
            tel = null;
            cep = null;
            nome = null;

        }
        #endregion

        #region XML18

        /// <summary>
        /// Reads infRespTec and forwards its six child values to OBJ23_1_NOVO_ResponsavelTecnico;
        /// unlike the address readers, it applies no defaults or validity checks to the children,
        /// so idCSRT and hashCSRT go through as returned even when absent.
        /// </summary>
        private void XML18_NFeXml_Prog_PreencherDadosPorTagInfRespTec(string xmlCons)
        {
            string elemento = string.Empty;
            string cnpj, contato, email, telefone;
            string idToken = null;
            string hashToken = null;

            var xmlInfRespTec = ProcurarValorTag(xmlCons, "infRespTec");

            if (EhStrValida(xmlInfRespTec))
            {

                cnpj = ProcurarValorTag(xmlInfRespTec, "CNPJ");
                contato = ProcurarValorTag(xmlInfRespTec, "xContato");
                email = ProcurarValorTag(xmlInfRespTec, "email");
                telefone = ProcurarValorTag(xmlInfRespTec, "fone");
                idToken = ProcurarValorTag(xmlInfRespTec, "idCSRT");
                hashToken = ProcurarValorTag(xmlInfRespTec, "hashCSRT");

                OBJ23_1_NOVO_ResponsavelTecnico(cnpj, contato, email, telefone, idToken, hashToken);

            }

            telefone = null;
            email = null;
            contato = null;
            cnpj = null;
            hashToken = null;
            idToken = null;

            elemento = null;
        }
        #endregion

        #region XML19

        /// <summary>
        /// Passes the qrCode and urlChave values from infNFeSupl to OBJ23_3_NOVO_UrlQRCode without
        /// checking either value; when infNFeSupl is not a valid string, no call is made.
        /// </summary>
        private void XML19_NFeXml_Prog_PreencherDadosPorTagInfNFeSupl(string xmlCons)
        {
            string elemento = string.Empty;
            string qrCode, urlChave;

            var xmlSupl = ProcurarValorTag(xmlCons, "infNFeSupl");

            if (EhStrValida(xmlSupl))
            {
                qrCode = ProcurarValorTag(xmlSupl, "qrCode");
                urlChave = ProcurarValorTag(xmlSupl, "urlChave");

                OBJ23_3_NOVO_UrlQRCode(qrCode, urlChave);
            }

            elemento = null;
            urlChave = null;
            urlChave = null;

        }
        #endregion

        #region XML20

        /// <summary>
        /// Solução para pega as informações necessárias da assinatura da NFe.
        /// Não existe nenhuma validação com esses dados, então o objetivo é somente 
        /// pega os dados gravados do XML de autorização.
        /// Implementado em 11/03/2009
        /// </summary>
        /// <param name="xmlCons">XML de Autorização de uma NFe</param>
        private void XML20_NFeXml_Prog_AssinaturaXml(string xmlCons)
        {

            // The test needs "Signature" followed by a space, as in a start tag that carries
            // attributes; text without that sequence skips all parsing and leaves nfe.Signature
            // and Controle.DadosAssinatura as they were.
            if (xmlCons.Contains("Signature "))
            {
                //Declara as variaveis necessárias
                XmlDocument oDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the text
                // refers to.
                oDoc.XmlResolver = null;
                //Carrega o XML na variavel.
                oDoc.LoadXml(xmlCons);
                // GetElementsByTagName matches by name across the whole document in document
                // order, so Item(0) is the first Signature element found.
                XmlNodeList nodeLst = oDoc.GetElementsByTagName("Signature");
                // The complete first Signature element, markup included, is stored as a string
                // alongside the parsed fields.
                Controle.DadosAssinatura = nodeLst.Item(0).OuterXml;
                // A new Signature object replaces any earlier one, so the values below fill a
                // fresh object on each call.
                nfe.Signature = new Signature();

                //Percorre todos os valores dos dados de assinatura.
                foreach (XmlNode oRegionRec in nodeLst)
                {
                    string sSignature = oRegionRec.OuterXml;

                    //Procura todas as tags do siginedInfo
                    XmlNodeList dadosSigned = oDoc.GetElementsByTagName("SignedInfo");
                    // The queries inside these loops read from oDoc rather than from the current
                    // node, so every pass reads the first matching element in the whole document;
                    // the single-value fields end with the same values however many passes run.
                    foreach (XmlNode nodeLstREspTec in dadosSigned)
                    {
                        //CanonicalizationMethod
                        XmlNodeList dadosCanonicalizationMethod = oDoc.GetElementsByTagName("CanonicalizationMethod");
                        // Each algorithm is taken from the element's first attribute, whatever its
                        // name, and is set only when at least one attribute exists.
                        if (dadosCanonicalizationMethod != null) { 
                            if(dadosCanonicalizationMethod[0].Attributes != null) { 
                                if(dadosCanonicalizationMethod[0].Attributes.Count > 0) { 
                                    nfe.Signature.SignedInfo.CanonicalizationMethod.Algorithm = dadosCanonicalizationMethod[0].Attributes[0].Value;
                                }
                            }
                        }
                        
                        //SignatureMethod
                        XmlNodeList dadosSignatureMethod = oDoc.GetElementsByTagName("SignatureMethod");
                        if (dadosSignatureMethod != null) {
                            if (dadosSignatureMethod[0].Attributes != null) { 
                                if(dadosSignatureMethod[0].Attributes.Count > 0) { 
                                    nfe.Signature.SignedInfo.SignatureMethod.Algorithm = dadosSignatureMethod[0].Attributes[0].Value;
                                }
                            }
                        }
                        //Reference
                        XmlNodeList dadosReference = oDoc.GetElementsByTagName("Reference");
                        foreach (XmlNode nodeLstREspTec1 in dadosReference)
                        {
                            if(nodeLstREspTec1.Attributes != null) { 
                                if (nodeLstREspTec1.Attributes.Count > 0) { 
                                    // URI is overwritten only by a non-empty first attribute, so
                                    // with several Reference elements the last one carrying a
                                    // valid value wins.
                                    if (EhStrValida(nodeLstREspTec1.Attributes[0].Value))
                                        nfe.Signature.SignedInfo.Reference.URI = nodeLstREspTec1.Attributes[0].Value;
                                }
                            }

                            //Transform
                            XmlNodeList dadosReferenceTransform = oDoc.GetElementsByTagName("Transform");
                            // Every Transform in the document is appended on each Reference pass,
                            // so the list grows by the full set once per Reference, SignedInfo and
                            // Signature iteration; with one of each, two Transform elements give
                            // two entries.
                            foreach (XmlNode NodeListaTrans in dadosReferenceTransform)
                            {
                                if(NodeListaTrans.Attributes != null) { 
                                    if (NodeListaTrans.Attributes.Count > 0) { 
                                        if(EhStrValida(NodeListaTrans.Attributes[0].Value))
                                            nfe.Signature.SignedInfo.Reference.Transforms.Add(new Transform { Algorithm = NodeListaTrans.Attributes[0].Value});
                                    }
                                }
                            }
                            //DigestMethod
                            XmlNodeList dadosReferenceDigestMethod = oDoc.GetElementsByTagName("DigestMethod");
                            if (dadosReferenceDigestMethod != null) {
                                if (dadosReferenceDigestMethod[0].Attributes != null) { 
                                    if(dadosReferenceDigestMethod[0].Attributes.Count > 0)
                                        nfe.Signature.SignedInfo.Reference.DigestMethod.Algorithm = dadosReferenceDigestMethod[0].Attributes[0].Value;
                                }
                            }

                            //Digest
                            XmlNodeList dadosReferenceDigestValue = oDoc.GetElementsByTagName("DigestValue");
                            // DigestValue is taken from the element's text content rather than an
                            // attribute, and only when that text is a valid string.
                            if (dadosReferenceDigestValue != null)
                            {
                                if (EhStrValida(dadosReferenceDigestValue[0].InnerText))
                                {
                                    if (dadosReferenceDigestValue.Count > 0)
                                        nfe.Signature.SignedInfo.Reference.DigestValue = dadosReferenceDigestValue[0].InnerText;
                                }
                            }
                        }
                    }

                    //SignatureValue
                    XmlNodeList dadosSignatureValue = oDoc.GetElementsByTagName("SignatureValue");
                    // SignatureValue is read outside the SignedInfo loop but inside the Signature
                    // loop, and likewise comes from the first match in the document.
                    if (dadosSignatureValue != null)
                    {
                        if (dadosSignatureValue.Count > 0) { 
                            if(EhStrValida(dadosSignatureValue[0].InnerText))
                                nfe.Signature.SignatureValue = dadosSignatureValue[0].InnerText;
                        }
                    }

                    //X509Data
                    XmlNodeList dadosKeyInfo = oDoc.GetElementsByTagName("X509Data");
                    // X509Data is replaced by each element with valid text, so the last one in
                    // document order wins; InnerText joins the text of all its descendants, such
                    // as an X509Certificate child.
                    foreach(XmlNode nodeKeyInfo in dadosKeyInfo) { 
                        if(EhStrValida(nodeKeyInfo.InnerText))
                            nfe.Signature.KeyInfo.X509Data = new X509Data { X509Certificate = nodeKeyInfo.InnerText};
                    }
                }
            }
        }
        #endregion
    }
}
