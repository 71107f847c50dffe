/*
 * Builds an enveloped XML digital signature over one element of an XML string, using the RSA
 * private key of an X.509 certificate. AssinarXML loads the document, removes existing dsig
 * Signature elements, signs a single reference to the target element's Id and appends the
 * Signature next to that element. Every failure comes back through the returned tuple instead of
 * being thrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DalteLix.Fiscal.Util
{
    public class FuncoesXmlU
    {
        /// <summary>
        /// Signs the element nomeTagAssina (by its Id) with an enveloped XML signature as NF-e 4.00
        /// asks: C14N, RSA-SHA1, SHA1 digest and the certificate in KeyInfo. The Signature is appended
        /// to the element's parent; an earlier Signature is replaced. Returns (ok, message,
        /// signed XML, DigestValue); on failure (false, message, "", "").
        /// </summary>
        public static Tuple<bool, string, string, string> AssinarXML(string xml, string nomeTagAssina, X509Certificate2 certificado, string senhaCertificado)
        {
            try
            {
                if (certificado == null)
                    throw new Exception("Certificado digital não informado");

                XmlDocument documento = new XmlDocument();
                // Whitespace is kept so the text that gets canonicalized and digested is the same
                // text returned in OuterXml.
                documento.PreserveWhitespace = true;
                documento.LoadXml(xml);

                // Only the first element with this name is signed; the XmlNodeList indexer yields
                // null when nothing matches, which the check below reports.
                XmlElement elemento = documento.GetElementsByTagName(nomeTagAssina)[0] as XmlElement;
                if (elemento == null)
                    throw new Exception("Não foi encontrado a tag " + nomeTagAssina);

                XmlNodeList anteriores = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                // Walks backwards because the node list is live and shrinks as nodes are removed;
                // a forward loop would skip entries.
                for (int i = anteriores.Count - 1; i >= 0; i--)
                    anteriores[i].ParentNode.RemoveChild(anteriores[i]);

                SignedXml assinatura = new SignedXml(documento);
                assinatura.SigningKey = certificado.GetRSAPrivateKey();
                if (assinatura.SigningKey == null)
                    throw new Exception("O certificado digital não possui chave privada RSA");
                assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                Reference referencia = new Reference("#" + elemento.GetAttribute("Id"));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                // The enveloped transform comes before canonicalization so that the Signature
                // appended later is left out of the digest.
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = keyInfo;

                assinatura.ComputeSignature();
                // If the signed element is the document root, its parent is the document, which
                // cannot take a second element, so this throws and the catch reports failure.
                elemento.ParentNode.AppendChild(documento.ImportNode(assinatura.GetXml(), true));

                return new Tuple<bool, string, string, string>(true, "Assinado", documento.OuterXml, Convert.ToBase64String(referencia.DigestValue));
            }
            catch (Exception erro)
            {
                return new Tuple<bool, string, string, string>(false, "Problema ao assinar o XML: " + erro.Message, string.Empty, string.Empty);
            }
        }
    }
}
