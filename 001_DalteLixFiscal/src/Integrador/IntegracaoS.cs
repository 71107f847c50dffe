/*
 * Sends an XML document to a SOAP web service and turns the reply into a RetornoM.
 * AbrirComunicaoAsync picks the endpoint from the environment and hands off to EnvioManual.
 * EnvioManual signs the request with an MD5 hash of the access key followed by the XML, sends it
 * through ComunicacaoSoap, and fills the result from one of three sources: the error code, the
 * parsed Mensagem content, or a caught exception. The two endpoint URLs are static, so every
 * instance shares them.
 */
using DalteLix.Fiscal.Util;
using System;

namespace DalteLix.Fiscal.Integrador
{
    public class IntegracaoS
    {
        /// <summary>
        /// Static and settable, so a change here affects every later call in the process, not just
        /// one instance.
        /// </summary>
        public static string UrlProducao { get; set; } = "https://app.invoicy.com.br/arecepcao.aspx?WSDL";
        public static string UrlHomologacao { get; set; } = "https://homolog.invoicy.com.br/arecepcao.aspx?wsdl";

        /// <summary>
        /// Only TipoAmbiente.Producao selects the production URL; any other value uses the
        /// homologation URL.
        /// </summary>
        public async System.Threading.Tasks.Task<RetornoM> AbrirComunicaoAsync(EnumeradoresU.TipoAmbiente tipoAmbiente,
                                                                                 string xmlEnvio,
                                                                                 string chaveParceiro,
                                                                                 string chaveAcesso,
                                                                                 string parametros,
                                                                                 EnumeradoresU.TipoComunicacao tipoComunicacao,
                                                                                 int timeOutComunicacaoInvoicy)
        {
            RetornoM retorno = new RetornoM();
            try
            {
                string url = string.Empty;
                if (tipoAmbiente == EnumeradoresU.TipoAmbiente.Producao)
                {
                    url = UrlProducao;
                }
                else
                {
                    url = UrlHomologacao;
                }
                retorno = await EnvioManual(url, xmlEnvio, chaveParceiro, chaveAcesso, parametros, tipoComunicacao, timeOutComunicacaoInvoicy);
            }
            catch (Exception erro)
            {
                // Exceptions from EnvioManual are rare here, because EnvioManual catches its own
                // failures and returns them as a "-1" result.
                throw erro;
            }

            return retorno;
        }

        private async System.Threading.Tasks.Task<RetornoM> EnvioManual(string url,
                                                                          string xmlEnvio,
                                                                          string chaveParceiro,
                                                                          string chaveAcesso,
                                                                          string parametros,
                                                                          EnumeradoresU.TipoComunicacao tipoComunicacao,
                                                                          int timeOutComunicacaoInvoicy)
        {
            RetornoM retornoM = new RetornoM();
            try
            {
                string empPK = chaveParceiro;
                // The access key comes first and the XML second; swapping them would produce a
                // different hash.
                string conteudoConcat = chaveAcesso + xmlEnvio;
                string empCK = Util.CriptografiaU.GeraHashMD5(conteudoConcat);


                ComunicacaoSoap comunicacao = new ComunicacaoSoap();
                comunicacao.UrlWs = url;

                // The partner key is sent as is, while only the hash of the access key is sent
                // with the XML.
                comunicacao.Soap = comunicacao.EscreveSoap(xmlEnvio,
                                                             empPK,
                                                             empCK,
                                                             parametros);

                // Set before ExecutaWS, which is the call that uses it.
                comunicacao.TimeOutComunicacaoInvoicy = timeOutComunicacaoInvoicy;
                await comunicacao.ExecutaWS();

                // Finaliza retorno para error que não tenha retorno da Invoicy
                if (comunicacao.CodigoErro != "1")
                {
                    // Any code other than "1" ends the call here with an empty Retorno, so the
                    // reply is never parsed.
                    retornoM.Codigo = retornoM.CodigoPrincipal = comunicacao.CodigoErro.ToString();
                    retornoM.Descricao = retornoM.DescricaoPrincipal = comunicacao.DescricaoErro;
                    retornoM.MensagemResumo = comunicacao.CodigoErro + " - " + comunicacao.DescricaoErro;
                    retornoM.Retorno = string.Empty;
                    return retornoM;
                }

                if (Util.ValidacoesU.EhStrValida(comunicacao.RetornoSoap))
                {
                    string auxR = string.Empty;
                    Util.FuncoesApoioU.ProcurarValorTag(comunicacao.RetornoSoap, "Mensagem", out auxR);
                    // Removes the CDATA and Documento wrapper around the value found under the
                    // Mensagem tag, so only the inner XML is kept and parsed.
                    auxR = auxR.Replace("<![CDATA[<Documento>", string.Empty);
                    auxR = auxR.Replace("</Documento>]]>", string.Empty);
                    retornoM.xmlCapturada = auxR;
                    // Parsing depends on tipoComunicacao, so the caller must pass the type that
                    // matches the XML sent.
                    retornoM.MensagemItem = Util.PrepararRetorno.CapturarDados(auxR, tipoComunicacao);
                }

                if (comunicacao.CodigoErro == "1")
                {
                    retornoM.Codigo = retornoM.CodigoPrincipal = comunicacao.CodigoErro.ToString();
                    retornoM.Descricao = retornoM.DescricaoPrincipal = comunicacao.DescricaoErro;
                    retornoM.MensagemResumo = comunicacao.CodigoErro + " - " + comunicacao.DescricaoErro;
                }

                // The raw SOAP reply is kept next to the parsed data, and the sent XML goes into
                // xmlMontada.
                retornoM.Retorno = comunicacao.RetornoSoap;
                retornoM.TipoComunicacao = tipoComunicacao;
                retornoM.xmlMontada = xmlEnvio;

                try
                {
                    // A failure while disposing is swallowed, so it cannot turn a good reply into
                    // the "-1" error below.
                    comunicacao.Dispose();
                }
                catch { }

                parametros = null;
                empCK = null;
                empPK = null;
                xmlEnvio = null;
            }
            catch (Exception erro)
            {
                // Any exception becomes Codigo "-1", with the message in Descricao and the full
                // exception text in Retorno. CodigoPrincipal and DescricaoPrincipal are not set on
                // this path.
                retornoM.Codigo = "-1";
                retornoM.Descricao = erro.Message;
                retornoM.MensagemResumo = erro.Message;
                retornoM.Retorno = erro.ToString();
                retornoM.TipoComunicacao = tipoComunicacao;
                retornoM.xmlMontada = xmlEnvio;

                parametros = null;
                xmlEnvio = null;
            }
            return retornoM;
        }
    }
}
