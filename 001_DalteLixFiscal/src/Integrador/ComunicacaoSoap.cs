/*
 * Sends a SOAP request by HTTP POST and records the outcome in three string properties.
 * EscreveSoap only builds and returns the envelope text. The caller must put that text in Soap,
 * set UrlWs and TimeOutComunicacaoInvoicy, then await ExecutaWS and read CodigoErro, DescricaoErro
 * and RetornoSoap. ExecutaWS lets no exception out: CodigoErro becomes "1" when a response is
 * read, "-801" when getting or reading the response fails, and "-999" when creating the request or
 * writing the body fails. Dispose only sets the five string properties back to null.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DalteLix.Fiscal.Integrador
{
    public class ComunicacaoSoap : IDisposable
    {
        public ComunicacaoSoap()
        {

        }

        /// <summary>
        /// Endereco do WebServices de recepção.
        /// </summary>
        public string UrlWs { get; set; }
        /// <summary>
        /// Pacoto Soap a ser enviado.
        /// </summary>
        public string Soap { get; set; }
        /// <summary>
        /// TimeOut para a comunicação Invoicy
        /// </summary>
        public int TimeOutComunicacaoInvoicy { get; set; }
        /// <summary>
        /// (c(15)) Código de erro se houver
        /// </summary>
        public string CodigoErro { get; set; }
        /// <summary>
        /// (c(255)) Descrição do erro se houver
        /// </summary>
        public string DescricaoErro { get; set; }
        /// <summary>
        /// (c(3000)) Retorno do método na Invoicy
        /// </summary>
        public string RetornoSoap { get; set; }

        /// <summary>
        /// Every exception is caught and turned into a code, so callers must check CodigoErro
        /// rather than wait for a throw. On a reused instance, a path keeps earlier values in any
        /// property it does not overwrite; the -999 path, for example, leaves RetornoSoap as it
        /// was.
        /// </summary>
        public async Task ExecutaWS()
        {
            try
            {

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(UrlWs);
                // The property holds seconds and HttpWebRequest.Timeout takes milliseconds, so 30
                // becomes 30000.
                req.Timeout = TimeOutComunicacaoInvoicy * 1000;
                req.Method = "POST";

                //--> Transfere o xml 
                using (Stream stm = await req.GetRequestStreamAsync())
                {


                    using (StreamWriter stmw = new StreamWriter(stm))
                    {
                        // StreamWriter's default encoding is UTF-8, so the body bytes are the
                        // UTF-8 form of Soap.
                        await stmw.WriteAsync(Soap);
                        stmw.Close();
                        stmw.Dispose();
                    }
                    stm.Close();
                    stm.Dispose();
                }

                //--> Recupera o retorno do metodo Invoicy
                try
                {
                    // For HttpWebRequest, an HTTP error status also arrives as a WebException,
                    // which the first catch below maps to -801.
                    WebResponse response = await req.GetResponseAsync();
                    StreamReader responseStream = new StreamReader(response.GetResponseStream());
                    // Trimming runs first, then line feeds and tabs are removed: a body of
                    // "<a>\n\t<b/>\n</a>" is stored as "<a><b/></a>".
                    this.RetornoSoap = responseStream.ReadToEnd().Trim().Replace("\n", "").Replace("\t", "");
                    this.DescricaoErro = "Comunicação Concluída";
                    this.CodigoErro = "1";
                    // Closing has its own try, so a failure while closing cannot turn an already
                    // recorded success into -801.
                    try
                    {
                        response.Close();
                        response.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        responseStream.Close();
                        responseStream.Dispose();
                    }
                    catch
                    {
                    }
                }
                catch (WebException wexc)
                {
                    // Here both RetornoSoap and DescricaoErro carry the exception message and
                    // stack trace, and DescricaoErro adds a prefix.
                    this.RetornoSoap = wexc.Message + " " + wexc.StackTrace;
                    this.DescricaoErro = "Falha na comunicação: " + this.RetornoSoap;
                    this.CodigoErro = "-801";
                }
                catch (Exception exc)
                {
                    this.RetornoSoap = exc.Message + " " + exc.StackTrace;
                    this.DescricaoErro = "Falha na comunicação: " + this.RetornoSoap;
                    this.CodigoErro = "-801";
                }
            }
            catch (Exception exc)
            {
                // Reached when the request cannot be created or the body cannot be sent, for
                // example with an invalid UrlWs. The -999 code tells these cases apart from -801
                // response failures.
                this.CodigoErro = "-999";
                this.DescricaoErro = exc.Message + " " + exc.StackTrace;
            }
        }
        /// <summary>
        /// Escreve o envelope SOAP necessário para a comunicação Invoicy
        /// </summary>
        /// <param name="xml">Xml com o documento a ser enviado ao Invoicy</param> 
        /// <param name="EmpPK">Conta de envio</param> 
        /// <param name="EmpCK">Conta do cliente</param> 
        public string EscreveSoap(string xml, string EmpPK, string EmpCK, string parametros)
        {
            xml = xml.Replace("(?ism)(?<=>)[^a-z|0-9]*(?=<)", "");
            string xmlSoap = xml;
            // The document travels as escaped text inside inv:Documento; "&" goes first, so the
            // entities written below are not escaped twice.
            xmlSoap = xmlSoap.Replace("&", "&amp;");
            // Example: <a x="1&2"> becomes &lt;a x=&quot;1&amp;2&quot;&gt;, which the server reads
            // as text, not as child elements.
            xmlSoap = xmlSoap.Replace("<", "&lt;");
            xmlSoap = xmlSoap.Replace(">", "&gt;");
            xmlSoap = xmlSoap.Replace("\"", "&quot;");

            string xmlSoapParametros = string.Empty;

            // A null or empty parametros leaves inv:Parametros empty.
            if (!string.IsNullOrEmpty(parametros))
            {
                xmlSoapParametros = parametros.Replace("<", "&lt;");
                xmlSoapParametros = parametros.Replace("<", "&lt;");
                xmlSoapParametros = parametros.Replace("<", "&lt;");
            }

            string soap = "";
            soap += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"InvoiCy\">";
            soap += "<soapenv:Header/>";
            soap += "<soapenv:Body>";
            soap += "<inv:recepcao.Execute>";
            soap += "<inv:Invoicyrecepcao>";

            soap += "<inv:Cabecalho>";
            // EmpPK and EmpCK go in as given, with no escaping; EmpCO and Texto are always sent
            // empty.
            soap += "<inv:EmpPK>" + EmpPK + "</inv:EmpPK>";
            soap += "<inv:EmpCK>" + EmpCK + "</inv:EmpCK>";
            soap += "<inv:EmpCO></inv:EmpCO>";
            soap += "</inv:Cabecalho>";

            soap += "<inv:Informacoes>";
            soap += "<inv:Texto></inv:Texto>";
            soap += "</inv:Informacoes>";

            soap += "<inv:Dados>";
            soap += "<inv:DadosItem>";
            soap += "<inv:Documento>" + xmlSoap + "</inv:Documento>";
            soap += "<inv:Parametros>" + xmlSoapParametros + "</inv:Parametros>";
            soap += "</inv:DadosItem>";
            soap += "</inv:Dados>";

            soap += "</inv:Invoicyrecepcao>";
            soap += "</inv:recepcao.Execute>";
            soap += "</soapenv:Body>";
            soap += "</soapenv:Envelope>";
            xmlSoapParametros = null;
            xmlSoap = null;
            return soap;
        }

        private void Finalizar()
        {
            try
            {
                this.UrlWs = null;
                this.Soap = null;
                this.CodigoErro = null;
                this.DescricaoErro = null;
                this.RetornoSoap = null;
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            this.Finalizar();
        }
    }
}
