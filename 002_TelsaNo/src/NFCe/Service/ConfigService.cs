/*
 * Supplies the fiscal configuration for NFC-e emission in two ways. GetConfigDMF downloads it from
 * the server for the current branch. LoadConfig builds a ConfigDMFModel from the locally stored
 * config, company-data and printer tables, plus a fixed table of state portal URLs. LoadConfig
 * reads only the first row of each table and throws when any of them is missing, so the local
 * tables must be filled before it is called. Both methods let every exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.Utils;
using static TelsaNo.NFCe.Service.Util;

namespace TelsaNo.NFCe.Service
{
    public class ConfigService
    {
        public ConfigService()
        {
        }

        /// <summary>
        /// Ignores the value passed in, because the branch code from Global always decides which
        /// configuration is fetched. Without connectivity it throws ArgumentException before any
        /// request. Otherwise it shows a progress dialog, performs a GET and returns the
        /// deserialized JSON. HTTP failures from GetStringAsync and JSON errors propagate
        /// unchanged.
        /// </summary>
        public async Task<ConfigDMFModel> GetConfigDMF(string empresa)
        {
            empresa = Global.CodFilial.ToString();
            ConfigDMFModel Result = new ConfigDMFModel();

            try
            {
                if (!Conectivity.Isconected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                else
                {
                    ExibirDialog.Show("Atualizando Configurações Fiscais. Aguarde . . .");
                    using (HttpClient _cliente = new HttpClient())
                    {
                        string url = Global.Uri + "nfceconfig/get/" + empresa;
                        var retorno = await _cliente.GetStringAsync(url);
                        Result = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigDMFModel>(retorno);
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // Runs on every exit, including the no-connection path where the dialog was never
                // shown.
                ExibirDialog.Hide();
            }
            return Result;
        }

        /// <summary>
        /// Synchronous: it blocks on each database task through Result. The returned model combines
        /// copied config flags and keys, an identification block, an issuer with its address, and
        /// the URL table. The identification block comes from the company's municipality code and
        /// the printer series.
        /// </summary>
        public ConfigDMFModel LoadConfig()
        {
            ConfigDMFModel cfgDMF = new ConfigDMFModel();
            try
            {
                ConfigDMFModel.Emitente Emitente = new ConfigDMFModel.Emitente();
                ConfigDMFModel.Endereco Endereco = new ConfigDMFModel.Endereco();
                ConfigDMFModel.Identificacao Ide = new ConfigDMFModel.Identificacao();
                List<ConfigDMFModel.UrlServidorSefaz> ListaUrl = new List<ConfigDMFModel.UrlServidorSefaz>();

                var ConfigDMF = App.Database.GetConfig().Result.FirstOrDefault();
                var dadosEmpresa = App.Database.GetDadosEmpresa().Result.FirstOrDefault();
                var impressora = App.Database.GetImpressora().Result.FirstOrDefault();

                // Missing config or company data is reported first. Since a null ConfigDMF already
                // throws here, the next check in practice fires only for a missing printer.
                if (ConfigDMF == null || dadosEmpresa == null)
                {
                    throw new ArgumentException("Tabelas da Empresa não carregadas. Tente novamente.");
                }
                if (ConfigDMF == null || impressora == null)
                {
                    throw new ArgumentException("Configure a Impressora e tente novamente.");
                }

                cfgDMF.Impressora = impressora;

                cfgDMF.HabilitaSat = ConfigDMF.HabilitaSat;
                cfgDMF.ModeloDocumento = ConfigDMF.ModeloDocumento;
                cfgDMF.TipoNF = ConfigDMF.TipoNF;
                cfgDMF.TipoAmbiente = ConfigDMF.TipoAmbiente;
                cfgDMF.EmpPK = ConfigDMF.EmpPK;
                cfgDMF.EmpCK = ConfigDMF.EmpCK;
                cfgDMF.Token = ConfigDMF.Token;
                cfgDMF.IdToken = ConfigDMF.IdToken;
                cfgDMF.ArredondarTruncar = ConfigDMF.ArredondarTruncar;
                cfgDMF.LayoutImpressao = ConfigDMF.LayoutImpressao;
                cfgDMF.ImpressaoCompleta = ConfigDMF.ImpressaoCompleta;
                cfgDMF.NumeracaoAutomatica = ConfigDMF.NumeracaoAutomatica;
                cfgDMF.LeiDoImposto = ConfigDMF.LeiDoImposto;


                // The state code is the first two digits of the municipality code, e.g. "3106200"
                // gives cUF "31". A code shorter than two characters makes Substring throw.
                Ide.cUF = dadosEmpresa.CodMunicipio.Substring(0, 2);
                Ide.cMunFG = dadosEmpresa.CodMunicipio;
                // The series comes from the printer record, which VerificaSeJaTemConfiguracao
                // realigns with the fiscal numbering series when they differ.
                Ide.Serie = impressora.Serie.ToString();
                cfgDMF.Ide = Ide;

                Emitente.CNPJ = dadosEmpresa.CNPJ;
                Emitente.CPF = dadosEmpresa.CPF;
                Emitente.IE = dadosEmpresa.IE;
                Emitente.IM = dadosEmpresa.IM;
                Emitente.xNome = dadosEmpresa.Nome;
                Emitente.CRT = dadosEmpresa.CRT.ToString();
                cfgDMF.Emit = Emitente;

                Endereco.UF = dadosEmpresa.Uf;
                Endereco.cMun = dadosEmpresa.CodMunicipio;
                Endereco.xLgr = dadosEmpresa.Endereco;
                Endereco.Nro = dadosEmpresa.Numero;
                Endereco.xBairro = dadosEmpresa.Bairro;
                Endereco.xMun = dadosEmpresa.Municipio;
                Endereco.CEP = dadosEmpresa.Cep;
                // Set through cfgDMF.Emit, which is the same Emitente instance assigned above.
                cfgDMF.Emit.Endereco = Endereco;

                // Three fixed entries, for MG, BA and RJ, each holding QR-code and key-lookup
                // addresses for homologation and production; any other state gets no entry. RS is
                // reassigned to a new instance before each Add, so the list holds three distinct
                // objects.
                ConfigDMFModel.UrlServidorSefaz RS = new ConfigDMFModel.UrlServidorSefaz();
                RS.Estado = "MG";
                RS.Homologacao = "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml";
                RS.Producao = "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml";
                RS.ChaveConsultaHomologacao = "https://hportalsped.fazenda.mg.gov.br/portalnfce";
                RS.ChaveConsultaProducao = "https://portalsped.fazenda.mg.gov.br/portalnfce";
                ListaUrl.Add(RS);

                RS = new ConfigDMFModel.UrlServidorSefaz();
                RS.Estado = "BA";
                RS.Homologacao = "http://hnfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx";
                RS.Producao = "http://nfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx";
                RS.ChaveConsultaHomologacao = "http://hinternet.sefaz.ba.gov.br/nfce/consulta";
                RS.ChaveConsultaProducao = "http://www.sefaz.ba.gov.br/nfce/consulta";
                ListaUrl.Add(RS);

                RS = new ConfigDMFModel.UrlServidorSefaz();
                RS.Estado = "RJ";
                RS.Homologacao = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                RS.Producao = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                RS.ChaveConsultaHomologacao = "www.fazenda.rj.gov.br/nfce/consulta";
                RS.ChaveConsultaProducao = "www.fazenda.rj.gov.br/nfce/consulta";
                ListaUrl.Add(RS);

                cfgDMF.URL = ListaUrl;
            }
            catch (System.Exception)
            {
                throw;
            }

            return cfgDMF;
        }
    }
}
