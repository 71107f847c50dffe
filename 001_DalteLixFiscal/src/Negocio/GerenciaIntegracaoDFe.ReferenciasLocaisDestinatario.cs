using System.Collections.Generic;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using DalteLix.Fiscal.Integrador;
using System;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        #region Extensoes: INFNFE
        /// <summary>
        /// Informações de documentos fiscais referenciados de acordo com o produtor rural.
        /// </summary>
        /// <param name="comCNPJ">Se verdadeiro indica que contém o CNPJ. Se Falso indica que contém o CPF.</param>
        /// <param name="cUF">Código do estado do documento referenciado.</param>
        /// <param name="AAMM">AAMM da emissão do documento referenciado.</param>
        /// <param name="CPF">CPF do documento referenciado.</param>
        /// <param name="CNPJ">CNPJ do documento referenciado.</param>
        /// <param name="IE">Inscrição estadual do documento referenciado.</param>
        /// <param name="mod">Modelo do documento fiscal referenciado.</param>
        /// <param name="serie">Série do documento fiscal da NFe referenciada,para a série única utilizar 0.</param>
        /// <param name="nNF">Número do documento fiscal de NFe referenciada.</param>
        public void OBJ02_3_NOVO_InformacaoNFProdutorRualReferenciada(bool comCNPJ, string cUF, string AAMM, string CPF, string CNPJ, string IE, string mod, string serie, string nNF)
        {
            // A fresh RetornoM is made on every call, so the caller reads only this step's outcome
            // and never a leftover from an earlier step.
            this.RetornoM = new RetornoM();
            try
            {
                // Referenced documents hang off ide, so the IDE step has to run first. The nNF ==
                // 0 test catches an ide object that exists but was never configured. The exception
                // goes to the catch below and becomes a -1 result, so nothing is added.
                if (this.nfe.infNFe.ide == null || this.nfe.infNFe.ide.nNF == 0) throw new Exception("INICIE PRIMEIRO O MÉTODO DE CONFIGURAÇÃO DA IDE [OBJ2_IniciarDadosNFe]");
                // The list is created lazily here so the first reference of either kind starts it.
                // Later calls, including coupon references, append to the same list.
                if (this.nfe.infNFe.ide.NFref == null) this.nfe.infNFe.ide.NFref = new List<NFref>();
                // Each call appends a new entry and never replaces an existing one, so calling
                // twice with the same data leaves two referenced notes. Only the refNFP branch is
                // filled, and refNFe is set empty so that branch is the one in use.
                this.nfe.infNFe.ide.NFref.Add(new NFref()
                {
                    refNFe = string.Empty,
                    refNFP = new refNFP()
                    {
                        cUF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cUF), 2)),
                        AAMM = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(AAMM), 4)),
                        CPF = comCNPJ == false ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(CPF), 11)) : string.Empty,
                        CNPJ = comCNPJ == true ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(CNPJ), 14)) : string.Empty,
                        IE = comCNPJ == false && ValidacoesU.EhStrInvalida(IE) == true ? "ISENTO" : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(IE), 14)),
                        mod = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(mod), 2)),
                        serie = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(serie), 3)),
                        nNF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nNF), 9))
                    }
                });
                // The index passed is Count - 1, the entry just added, so only this note is
                // prepared. Nothing may be added to NFref between the Add and this call, or the
                // wrong entry gets prepared.
                this.TAG09_PrepararDadosRefNFP(this.nfe.infNFe.ide.NFref.Count - 1);
                // Success is reported as the string "1" rather than a number. MensagemResumo is
                // built from it, so the summary reads "1 - Concluído".
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                // Errors are not rethrown. The caller has to check Codigo for -1, and Retorno
                // keeps the full exception text, with stack trace, for diagnosis.
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            // Resumir runs on both the success and the failure path. After this method returns,
            // RetornoM always holds either code 1 or code -1, never a partly filled state.
            this.RetornoM.Resumir();
        }
        /// <summary>
        /// Informações do cupom fiscal referenciado.
        /// </summary>
        /// <param name="mod">Modelo do documento fiscal do cupom referenciado.</param>
        /// <param name="nECF">Número de ordem sequencial do ECF que emitiu o Cupom Fiscal vinculado a esta NFe.</param>
        /// <param name="nCOO">Número do Contador de Ordem de Operação – COO - vinculado a esta NFe.</param>
        public void OBJ02_4_NOVO_InformacaoCupomFiscalReferenciada(string mod, string nECF, string nCOO)
        {
            // A new result object is made per call, so an earlier failure cannot leak into this
            // step's report.
            this.RetornoM = new RetornoM();
            try
            {
                // This needs the same guard as the producer note: ide must exist with a non-zero
                // nNF before any reference can be attached, otherwise the call ends with code -1.
                if (this.nfe.infNFe.ide == null || this.nfe.infNFe.ide.nNF == 0) throw new Exception("INICIE PRIMEIRO O MÉTODO DE CONFIGURAÇÃO DA IDE [OBJ2_IniciarDadosNFe]");
                if (this.nfe.infNFe.ide.NFref == null) this.nfe.infNFe.ide.NFref = new List<NFref>();
                // A coupon reference shares the NFref list with producer-note references. Only
                // refECF is filled, and each call adds one more entry even if the data repeats.
                this.nfe.infNFe.ide.NFref.Add(new NFref()
                {
                    refNFe = string.Empty,
                    refECF = new refECF()
                    {
                        mod = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(mod), 2)),
                        nECF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nECF), 4)),
                        nCOO = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nCOO), 11))
                    }
                });
                // Like the producer note, the coupon is prepared by the index of the entry just
                // appended, Count - 1. Nothing may be added to NFref between the Add and this
                // call.
                this.TAG10_PrepararDadosRefECF(this.nfe.infNFe.ide.NFref.Count - 1);
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            // Resumir is always reached, whether the coupon was added or the guard threw.
            this.RetornoM.Resumir();
        }
        /// <summary>
        /// Autorizados para download do XML da NF-e.
        /// </summary>
        /// <param name="comCNPJ">Se verdadeiro indica que contém o CNPJ. Se Falso indica que contém o CPF.</param>
        /// <param name="cnpj">CNPJ autorizado a efetuar o download do XML.</param>
        /// <param name="cpf">CPF autorizado a efetuar o download do XML.</param>
        public void OBJ02_5_NOVO_AutorizacaoXml(bool comCNPJ, string cnpj, string cpf)
        {
            // The previous step's result is discarded before work starts.
            this.RetornoM = new RetornoM();
            try
            {
                // Unlike the references, autXML needs no IDE step first. It only needs the list to
                // exist, and this line creates it on first use.
                if (this.nfe.infNFe.autXML == null) this.nfe.infNFe.autXML = new List<autXML>();
                // The same CNPJ or CPF can be added more than once, because no duplicate check is
                // made. Only one of the two documents is kept, chosen by comCNPJ, and the other is
                // stored as an empty string.
                this.nfe.infNFe.autXML.Add(new autXML()
                {
                    CNPJ = comCNPJ == true ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cnpj), 14)) : string.Empty,
                    CPF = comCNPJ == false ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cpf), 11)) : string.Empty
                });
                // This prepares only the entry just appended, by its index, Count - 1.
                this.TAG04_PrepararDadosAutXML(this.nfe.infNFe.autXML.Count - 1);
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            this.RetornoM.Resumir();
        }
        #endregion

        #region Extensoes: Retirada
        /// <summary>
        /// Informações do local de retirada dos produtos.
        /// </summary>
        /// <param name="comCNPJ">Se verdadeiro indica que contém o CNPJ. Se Falso indica que contém o CPF.</param>
        /// <param name="cnpj">CNPJ do local de retirada dos produtos.</param>
        /// <param name="cpf">CPF do local de retirada dos produtos.</param>
        /// <param name="xNome">Nome do proprietário do local de retirada dos produtos.</param>
        /// <param name="xLgr">Logradouro do local de retirada dos produtos.</param>
        /// <param name="nro">Número do logradouro do local de retirada dos produtos.</param>
        /// <param name="xCpl">Complemento do logradouro do local de retirada dos produtos.</param>
        /// <param name="xBairro">Nome do bairro do local de retirada dos produtos.</param>
        /// <param name="cMun">Código do IBGE do município do local de retirada dos produtos.</param>
        /// <param name="xMun">Nome do município do local de retirada dos produtos.</param>
        /// <param name="UF">Sigla do estado do local de retirada dos produtos.</param>
        /// <param name="cep">CEP do local de retirada dos produtos.</param>
        /// <param name="fone">Telefone do local de retirada dos produtos.</param>
        /// <param name="email">E-mail do local de retirada dos produtos.</param>
        /// <param name="ie">Inscrição estadual do local de retirada dos produtos.</param>
        /// <param name="cPais">Código do país do local de retirada dos produtos.</param>
        /// <param name="xPais">Nome do país do local de retirada dos produtos.</param>
        public void OBJ02_6_NOVO_Retirada(bool comCNPJ, string cnpj, string cpf, string xLgr, string nro, string xCpl, string xBairro, string cMun, string xMun, string UF, string xNome = "", string cep = "", string fone = "", string email = "", string ie = "", int? cPais = 1058, string xPais = "BRASIL")
        {
            // A fresh RetornoM is made on each call.
            this.RetornoM = new RetornoM();
            try
            {
                // Each call replaces the whole retirada object, so the last call wins. Optional
                // fields left out in a later call are cleared rather than kept from an earlier
                // one.
                this.nfe.infNFe.retirada = new retirada()
                {
                    CNPJ = comCNPJ == true ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cnpj), 14)) : string.Empty,
                    CPF = comCNPJ == false ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cpf), 11)) : string.Empty,
                    xNome = ValidacoesU.EhStrValida(xNome) == false ? string.Empty : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xNome), 60)),
                    xLgr = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xLgr), 60)),
                    nro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nro), 60)),
                    xCpl = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xCpl), 60)),
                    xBairro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xBairro), 60)),
                    cMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cMun), 7)),
                    xMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xMun), 60)),
                    UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(UF), 2)),
                    CEP = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(cep)), 8)),
                    cPais = cPais,
                    xPais = xPais,
                    fone = ValidacoesU.EhStrValida(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone))) == false ? string.Empty : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone)), 14)),
                    email = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(email)), 60)),
                    IE = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(ie)), 14))
                };
                // Preparation has to follow the assignment above, since it reads the retirada
                // object just built.
                this.TAG05_PrepararDadosRetirada();
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            // Resumir runs on both paths, so the result is always summarised.
            this.RetornoM.Resumir();
        }
        #endregion

        #region Extensoes: Entrega
        /// <summary>
        /// Informações do local de entrega dos produtos.
        /// </summary>
        /// <param name="comCNPJ">Se verdadeiro indica que contém o CNPJ. Se Falso indica que contém o CPF.</param>
        /// <param name="cnpj">CNPJ do local de entrega dos produtos.</param>
        /// <param name="cpf">CPF do local de entrega dos produtos.</param>
        /// <param name="xNome">Nome do proprietário do local de entrega dos produtos.</param>
        /// <param name="xLgr">Logradouro do local de entrega dos produtos.</param>
        /// <param name="nro">Número do logradouro do local de entrega dos produtos.</param>
        /// <param name="xCpl">Complemento do logradouro do local de entrega dos produtos.</param>
        /// <param name="xBairro">Nome do bairro do local de entrega dos produtos.</param>
        /// <param name="cMun">Código do IBGE do município do local de entrega dos produtos.</param>
        /// <param name="xMun">Nome do município do local de entrega dos produtos.</param>
        /// <param name="UF">Sigla do estado do local de entrega dos produtos.</param>
        /// <param name="cep">CEP do local de entrega dos produtos.</param>
        /// <param name="fone">Telefone do local de entrega dos produtos.</param>
        /// <param name="email">E-mail do local de entrega dos produtos.</param>
        /// <param name="ie">Inscrição estadual do local de entrega dos produtos.</param>
        /// <param name="cPais">Código do país do local de entrega dos produtos.</param>
        /// <param name="xPais">Nome do país do local de entrega dos produtos.</param>
        public void OBJ02_7_NOVO_Entrega(bool comCNPJ, string cnpj, string cpf, string xLgr, string nro, string xCpl, string xBairro, string cMun, string xMun, string UF, string xNome = "", string cep = "", string fone = "", string email = "", string ie = "", int? cPais = 1058, string xPais = "BRASIL")
        {
            // The previous step's result is dropped before this one starts.
            this.RetornoM = new RetornoM();
            try
            {
                // Each call replaces the whole entrega object, as with retirada, so the last call
                // wins. The cleaning rules match the pickup place field for field.
                this.nfe.infNFe.entrega = new entrega()
                {
                    CNPJ = comCNPJ == true ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cnpj), 14)) : string.Empty,
                    CPF = comCNPJ == false ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cpf), 11)) : string.Empty,
                    xNome = ValidacoesU.EhStrValida(xNome) == false ? string.Empty : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xNome), 60)),
                    xLgr = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xLgr), 60)),
                    nro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nro), 60)),
                    xCpl = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xCpl), 60)),
                    xBairro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xBairro), 60)),
                    cMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cMun), 7)),
                    xMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xMun), 60)),
                    UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(UF), 2)),
                    CEP = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(cep)), 8)),
                    cPais = cPais,
                    xPais = xPais,
                    fone = ValidacoesU.EhStrValida(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone))) == false ? string.Empty : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone)), 14)),
                    email = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(email)), 60)),
                    IE = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(ie)), 14))
                };
                // This step runs after the object is assigned, because it prepares the entrega
                // just built.
                this.TAG06_PrepararDadosEntrega();
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            // The result is summarised whether or not an exception occurred.
            this.RetornoM.Resumir();
        }
        #endregion

        #region Destinatario
        /// <summary>
        /// Informações do Destinatário / Remetente - Informar somente um, seja CNPJ ou  CPF.
        /// </summary>
        /// <param name="comCNPJ">Se verdadeiro indica que contém o CNPJ. Se Falso indica que contém o CPF.</param>
        /// <param name="cnpj">CNPJ</param>
        /// <param name="cpf">CPF</param>
        /// <param name="xNome">Razão social ou nome do destinatário.OBS: Em operações com o exterior, é permitido não informar o nome do destinatário (Incluído no Ajuste  SINIEF 19/16)</param>
        /// <param name="indIEDest">Indicador da IE do destinatário: 1 – Contribuinte ICMS (informar a IE do destinatário); 2 – Contribuinte isento de  Inscrição no cadastro de Contribuintes do ICMS; 9 – Não Contribuinte, que pode  ou não possuir Inscrição Estadual no Cadastro de Contribuintes do ICMS.</param>
        /// <param name="ie">Inscrição estadual do destinatário. OBS1: Nas operações com exterior é permitido não informar a IE do destinatário. OBS2: Em caso de empresa não contribuinte, deve ser indicado 'ISENTO' para as empresas que são isentas de inscrição no cadastro de contribuintes do ICMS.</param>
        /// <param name="isUF">Indicador da Inscrição na SUFRAMA (Obrigatório nas operações com  as áreas com benefícios de incentivos fiscais sob controle da SUFRAMA)</param>
        /// <param name="xLgr">Logradouro do endereço do destinatário.</param>
        /// <param name="nro">Número do endereço do destinatário.</param>
        /// <param name="xBairro">Bairro do endereço do destinatário.</param>
        /// <param name="cMun">Código do município do destinatário (utilizar a tabela do IBGE).</param>
        /// <param name="xMun">Nome do município do endereço do destinatário.</param>
        /// <param name="uf">Sigla da UF do destinatário.</param>
        /// <param name="cep">CEP do endereço do destinatário.</param>
        /// <param name="email">E-mail do destinatário.</param>
        /// <param name="xCpl">Complemento do endereço do destinatário.</param>
        /// <param name="fone">Fone, apenas números com DDD e sem espaços ou caracteres de formatação adicional.</param>
        public void OBJ03_IniciarDadosDestinatario(bool comCNPJ, string cnpj, string cpf, string xNome, int indIEDest, string ie, string isUF, string xLgr, string nro, string xBairro, long cMun, string xMun, string uf, string cep, string email = null, string xCpl = null, string fone = null)
        {
            // The previous step's result is dropped before this one starts.
            this.RetornoM = new RetornoM();
            try
            {
                // Each call replaces the whole dest object. The country is always fixed to 1058 /
                // BRASIL here, unlike pickup and delivery where the caller can set it.
                this.nfe.infNFe.dest = new dest()
                {
                    CNPJ = comCNPJ == true ? cnpj : string.Empty,//*01
                    CPF = comCNPJ == false ? cpf : string.Empty,//*02
                    idEstrangeiro = string.Empty,//*03
                    xNome = this.Configuracoes.TipoAmbiente == EnumeradoresU.TipoAmbiente.Producao ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xNome)), 60)) : "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL",//*04
                    indIEDest = indIEDest,//*09
                    IE = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(ie)),//*10
                    ISUF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(isUF)),//*11
                    IM = string.Empty,//*12
                    email = string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(email))) == false ? FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(email)), 60)) : string.Empty,//*13
                    enderDest = new enderDest()
                    {
                        //*14
                        xLgr = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xLgr)), 60)),//*15
                        nro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(nro)), 60)),//*16
                        xCpl = FuncoesApoioU.RemoverEspacoInicioEFim(string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xCpl))) == true ? string.Empty : FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xCpl)), 60)),//*17
                        xBairro = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xBairro)), 60)),//*18
                        cMun = cMun,//*19
                        xMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xMun)), 60)),//*20
                        UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(uf)), 2)),//*21
                        CEP = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(cep)), 8)),//*22
                        cPais = 1058,//*23
                        xPais = "BRASIL",//*24
                        fone = string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone))) == true ? string.Empty : FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone)), 14))//*25
                    }
                };
                // Preparation has to run after dest is assigned, since it works on the object just
                // built.
                this.TAG03_PrepararDadosDest();
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = this.RetornoM.Codigo + " - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception excera)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = excera.Message;
                this.RetornoM.MensagemResumo = excera.Message;
                this.RetornoM.Retorno = excera.ToString();
            }
            // Resumir always runs, so callers can read the summary after either outcome.
            this.RetornoM.Resumir();
        }
        #endregion
    }
}
