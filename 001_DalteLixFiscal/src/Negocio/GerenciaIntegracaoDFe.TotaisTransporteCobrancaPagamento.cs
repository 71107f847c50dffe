using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using DalteLix.Fiscal.Integrador;
using SkiaSharp;
using System;
using System.Collections.Generic;


namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe: IDisposable
    {
        #region[Versão NFe 4.0 OBJ11_2]

        #region[Grupo ISSQNtot - Informações de ISSQN para NFSe - TAG11.2 OBJ11_2_ISSQNtot]

        /// <summary>
        /// TAG18 - Grupo ISSQNtot – Informações de ISSQN para NFSe
        /// Este grupo será utilizado apenas para emissão de NFS-e.
        /// OBS- Quando deve ser informado? Utilize quando estiver utilizando o modelo de nota fiscal de serviço (NFS-e)
        /// A tag ISSQNtot deve ser informada antes da tag retTrib
        /// </summary>
        /// <param name="vServ">vServ – Valor Total dos Serviços sob não-incidência ou não tributados pelo ICMS</param> 
        /// <param name="vBC">vBC – Base de Cálculo do ISS</param>
        /// <param name="vISS">vISS – Valor Total do ISS Formatação: 15v2</param>
        /// <param name="vPIS">vPIS – Valor Total do PIS sobre serviços</param>
        /// <param name="vCOFINS">vCOFINS – Valor Total da COFINS sobre serviços</param>
        /// <param name="dCompet">dCompet – Data da prestação do serviço</param>
        /// <param name="vDeducao">vDeducao – Valor dedução Redução da Base de Cálculo</param>
        /// <param name="vOutro">vOutro – Valor Outras Retenções</param>
        /// <param name="vDescIncond">vDescIncond – Valor Desconto Incondicionado</param>
        /// <param name="vDescCond">vDescCond – Valor Desconto Condicionado</param>
        /// <param name="vISSRet">vISSRet – Valor Total Retenção ISS</param>
        /// <param name="cRegTrib">cRegTrib – Código do Regime Especial de Tributação
        /// Tabela Código do Regime Especial de Tributação: Domínio ISSQN
        /// Tabela Descrição do Regime Especial de Tributação: Domínio ISSQN
        /// 1 ->Micro empresa Municipal
        /// 2 ->Estimativa
        /// 3 ->Sociedade de profissionais
        /// 4 ->Cooperativa</param>
        public void OBJ11_2_ISSQNtot(DateTime dCompet, decimal? vServ = null, decimal? vBC = null, decimal? vISS= null, decimal? vPIS = null, decimal? vCOFINS = null, decimal? vDeducao = null, decimal? vOutro = null, decimal? vDescIncond = null, decimal? vDescCond = null, decimal? vISSRet = null, int? cRegTrib = null)
        {
            // Every call starts with a fresh RetornoM, so the result reflects only this call. Code
            // "1" means success; "-1" carries the exception message and full text.
            this.RetornoM = new RetornoM();
            try
            {
                // The totals group must already exist, created by the ICMSTot step. Without it the
                // call fails with code -1 and nothing is stored.
                if (this.nfe.infNFe.total == null)
                    throw new Exception("Para iniciar a tag ISSQNtot é necessário instanciar a tag ICMSTot primeiro!");

                // All amounts are truncated to two decimals rather than rounded. dCompet keeps
                // only the date, as yyyy-MM-dd. Every call replaces any ISSQNtot set earlier.
                ISSQNtot ISSQNtot = new ISSQNtot
                {
                    vServ = FuncoesApoioU.Truncar(vServ, 2),
                    vBC = FuncoesApoioU.Truncar(vBC, 2),
                    vISS = FuncoesApoioU.Truncar(vISS, 2),
                    vPIS = FuncoesApoioU.Truncar(vPIS, 2),
                    vCOFINS = FuncoesApoioU.Truncar(vCOFINS, 2),
                    dCompet=dCompet.ToString("yyyy-MM-dd"),
                    vDeducao = FuncoesApoioU.Truncar(vDeducao, 2),
                    vOutro = FuncoesApoioU.Truncar(vOutro, 2),
                    vDescIncond = FuncoesApoioU.Truncar(vDescIncond, 2),
                    vDescCond = FuncoesApoioU.Truncar(vDescCond, 2),
                    vISSRet = FuncoesApoioU.Truncar(vISSRet, 2),
                    cRegTrib=cRegTrib
                };

                this.nfe.infNFe.total.ISSQNtot =ISSQNtot;
                
                //TAG18
                TAG18_PrepararDadosTotal();

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            // Resumir runs on both the success and the failure path.
            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo retTrib OBJ11_3_RetTrib]

        /// <summary>
        /// TAG18 – Grupo retTrib – Grupo de retenções tributárias
        /// Grupo referente as retenções tributárias nas aquisições de serviços.
        /// OBS- Quando deve ser informado? Utilize quando estiver utilizando o modelo de nota fiscal de serviço (NFS-e)
        /// A tag retTrib deve ser informada após a tag ISSQNtot
        /// </summary>
        /// <param name="vRetPIS">vRetPIS - Valor Retido de PIS</param>
        /// <param name="vRetCOFINS">vRetCOFINS - Valor Retido de COFINS</param>
        /// <param name="vRetCSLL">vRetCSLL - Valor Retido de CSLL</param>
        /// <param name="vBCIRRF">vBCIRRF - Base de Cálculo de IRRF</param>
        /// <param name="vIRRF">vIRRF - Valor Retido de IRRF</param>
        /// <param name="vBCRetPrev">vBCRetPrev - Base de Cálculo da Retenção da Previdência Social</param>
        /// <param name="vRetPrev">vRetPrev - Valor Retido da Previdência Social </param>
        public void OBJ11_3_RetTrib(decimal? vRetPIS, decimal? vRetCOFINS, decimal? vRetCSLL, decimal? vBCIRRF, decimal? vIRRF, decimal? vBCRetPrev, decimal? vRetPrev)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // Like ISSQNtot, this needs the totals group. Each call replaces the previous
                // retTrib.
                if (this.nfe.infNFe.total == null)
                    throw new Exception("Para iniciar a tag RetTrib é necessário instanciar a tag ICMSTot primeiro!");

                retTrib retTrib = new retTrib
                {
                    vRetPIS = FuncoesApoioU.Truncar(vRetPIS, 2),
                    vRetCOFINS = FuncoesApoioU.Truncar(vRetCOFINS, 2),
                    vRetCSLL = FuncoesApoioU.Truncar(vRetCSLL, 2),
                    vBCIRRF = FuncoesApoioU.Truncar(vBCIRRF, 2),
                    vIRRF = FuncoesApoioU.Truncar(vIRRF, 2),
                    vBCRetPrev = FuncoesApoioU.Truncar(vBCRetPrev, 2),
                    vRetPrev = FuncoesApoioU.Truncar(vRetPrev, 2)
                };

                this.nfe.infNFe.total.retTrib = retTrib;

                //TAG18
                TAG18_PrepararDadosTotal();

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion
        #endregion

        #region[Versão NFe 4.0 OBJ12]

        #region[Grupo de informações de transporte - TAG 19 OBJ12_Transporta]

        /// <summary>
        /// TAG19 - Grupo de informações de transporte</b><br />
        /// Grupo de informações de transporte<br />
        /// OBS- Quando deve ser informado? Utilize quando for mudar a transportadora da operação. Caso a NFe fique bloqueada na SEFAZ é possível acionar a função para fazer a manifestação de alteração de transportadora.<br />
        /// A tag transp é obrigatória na NF-e e não existe na NFC-e.<br />
        /// A tag transp deve ser informada após a tag infAdic<br />
        /// </summary>
        /// <param name="modFrete">Modalidade do frete: 0- Contratação do Frete por conta do Remetente (CIF), 1- Contratação do Frete por conta do Destinatário (FOB), 2- Contratação do Frete por conta de Terceiros, 3- Transporte Próprio por conta do Remetente, 4- Transporte Próprio por conta do Destinatário, 9- Sem Ocorrência de Transporte.</param>
        /// <param name="CNPJ">CNPJ - Cnpj do transportador, só é necessário se não enviar o CPF .</param>
        /// <param name="CPF">CPF</param>
        /// <param name="xNome">xNome - Nome do transportador</param>
        /// <param name="IE">IE - Inscrição estadual do transportador</param>
        /// <param name="xEnder">xEnder - Endereço do transportador</param>
        /// <param name="xMun">xMun - Nome do município do transportador</param>
        /// <param name="UF">UF - UF do transportador (sigla)</param>
        /// <param name="vagao">vagao - Identificação do vagão Somente se for Modalidade do frete:4.</param>
        /// <param name="balsa">balsa - Identificação da balsa Somente se for Modalidade do frete:4.</param>
        public void OBJ12_Transporta(int? modFrete, string CNPJ, string CPF, string xNome, string IE, string xEnder, string xMun, string UF, string vagao = null, string balsa = null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // Each call replaces the whole transp group. Any veicTransp, retTransp, reboque or
                // vol already attached is discarded unless the transp constructor restores it, so
                // this call must come before the vehicle, trailer, retention and volume calls.
                this.nfe.infNFe.transp = new transp
                {
                    modFrete = modFrete,
                    vagao = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(vagao)), 20)),
                    balsa = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(balsa)), 20)),
                };

                // The carrier block is created when at least one of CNPJ, CPF, xNome, IE, xEnder
                // or xMun is non-blank after trimming and accent removal, or when UF is non-blank.
                // If every field is blank, transp holds only modFrete, vagao and balsa, and
                // transporta stays null.
                if (!(string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CNPJ))) && string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CPF))) && string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xNome))) && string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(IE))) && string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xEnder))) && string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xMun)))) || !string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(UF))))
                    this.nfe.infNFe.transp.transporta = new transporta
                    {
                        CNPJ = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CNPJ)), 14)),
                        CPF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CPF)), 11)),
                        xNome = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xNome)), 60)),
                        IE = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(IE)), 14)),
                        xEnder = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xEnder)), 60)),
                        xMun = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xMun)), 60)),
                        UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(UF)), 2))
                    };

                //TAG19
                TAG19_PrepararDadosTransporte("transporta");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Versão NFe 4.0 OBJ13]

        #region[Grupo Retenção de ICMS do Transporte da NFe OBJ13_RetTransp]

        /// <summary>
        /// TAG 23 retTransp - Grupo Retenção de ICMS do Transporte da NFe
        /// Grupo para informar a Retenção do ICMS do Transporte
        /// OBS- Quando deve ser informado? Utilize quando a prestadora do serviço tiver recolhido o ICMS por conta do destinatário.
        /// A tag retTransp deve ser informada dentro da tag transp após a tag veicTransp.
        /// </summary>
        /// <param name="vServ">vServ – Valor do Serviço</param>
        /// <param name="vBCRet">vBCRet – BC da Retenção do ICMS</param>
        /// <param name="pICMSRet">pICMSRet – Alíquota da Retenção</param>
        /// <param name="vICMSRet">vICMSRet – Valor do ICMS Retido</param>
        /// <param name="CFOP">CFOP - Código Fiscal de Operações e Prestações</param>
        /// <param name="cMunFG">cMunFG - Código do município de ocorrência do fato gerador</param>
        public void OBJ13_RetTransp(decimal vServ, decimal vBCRet, decimal pICMSRet, decimal vICMSRet, string CFOP, long cMunFG)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // retTransp requires a carrier block, not just transp. If OBJ12_Transporta ran
                // with all carrier fields blank, this check fails even though transp exists.
                if (this.nfe.infNFe.transp == null || this.nfe.infNFe.transp.transporta==null)
                    throw new Exception("Não é possível utilizar esta função [retTransp], sem utilizar a função [Transporta] informando dados sobre o veículo");

                this.nfe.infNFe.transp.retTransp = new retTransp
                {
                    vServ = FuncoesApoioU.Truncar(vServ, 2),
                    vBCRet = FuncoesApoioU.Truncar(vBCRet, 2),
                    pICMSRet = FuncoesApoioU.Truncar(pICMSRet, 4),
                    vICMSRet = FuncoesApoioU.Truncar(vICMSRet, 2),
                    CFOP = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CFOP))),
                    cMunFG = cMunFG
                };

                //TAG19
                TAG19_PrepararDadosTransporte("retTransp");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo Informações do veículo OBJ14_VeicTransp]
        /// <summary>
        /// TAG 24 veicTransp - Grupo Informações do veículo
        /// Grupo de Informações do veículo
        /// OBS- Quando deve ser informado? Utilize quando precisar informar os dados do veículo.
        /// A tag veicTransp deve ser informada dentro da tag transp após a tag transporta
        /// </summary>
        /// <param name="placa">placa - Placa do veículo Formato AAA1111</param>
        /// <param name="UF">UF - UF do veículo</param>
        /// <param name="RNTC">RNTC - Registro Nac. Transportador Carga ANTT</param>
        public void OBJ14_VeicTransp(string placa, string UF, string RNTC=null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // The vehicle group depends on transporta as well. The same all-blank carrier case
                // from OBJ12_Transporta makes this call fail.
                if (this.nfe.infNFe.transp == null || this.nfe.infNFe.transp.transporta == null)
                    throw new Exception("Não é possível utilizar esta função [veicTransp], sem utilizar a função [Transporta] informando dados sobre o veículo");

                this.nfe.infNFe.transp.veicTransp = new veicTransp
                {
                    placa = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(placa)), 7)),
                    UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(UF)), 2)),
                    RNTC = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(RNTC)), 20)),
                };

                //TAG19
                TAG19_PrepararDadosTransporte("veicTransp");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo reboque OBJ15_Reboque]
        /// <summary>
        /// TAG 25 reboque - Grupo Reboque
        /// Obs- Quando deve ser informado? Utilize quando precisar informar os dados do Reboque.
        /// A tag reboque deve ser informada dentro da tag transp após a tag veicTransp
        /// </summary>
        /// <param name="placa">placa - Placa do veículo Formato AAA1111</param>
        /// <param name="UF">UF - UF do veículo</param>
        /// <param name="RNTC">RNTC - Registro Nac. Transportador Carga ANTT </param>
        public void OBJ15_Reboque(string placa, string UF, string RNTC=null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // A trailer requires a vehicle rather than a carrier, so OBJ14_VeicTransp must run
                // first. Each call appends one more trailer, and calling it twice with the same
                // plate adds a duplicate entry.
                if (this.nfe.infNFe.transp == null || this.nfe.infNFe.transp.veicTransp==null)
                    throw new Exception("Não é possível utilizar esta função [reboque], sem utilizar a função [veicTransp] informando dados sobre o veículo");

                // The reboque list is expected to exist on a new transp. If it is null, Add throws
                // and the call reports code -1.
                this.nfe.infNFe.transp.reboque.Add(new reboque
                {
                    placa = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(placa)), 7)),
                    UF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(UF)), 2)),
                    RNTC = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(RNTC)), 20))
                });

                //TAG19
                TAG19_PrepararDadosTransporte("reboque");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo Volumes OBJ16_Vol]
        /// <summary>
        ///  TAG 26 vol - Grupo Volumes
        /// Grupo de Transportadora - Volumes
        /// OBS- Quando deve ser informado? Utilize quando precisar informar as informações de volume e lacres.
        /// A tag vol deve ser informada dentro da tag transp
        /// </summary>
        /// <param name="qVol">qVol – Quantidade de volumes transportados</param>
        /// <param name="esp">esp – Espécie dos volumes transportados</param>
        /// <param name="marca">marca – Marca dos volumes transportados</param>
        /// <param name="nVol">nVol – Numeração dos volumes transportados</param>
        /// <param name="pesoL">pesoL – Peso Líquido (em kg) Formatação: 13v3-6</param>
        /// <param name="pesoB">pesoB - Peso Bruto (em kg) Formatação: 13v3-6</param>
        /// <param name="nLacre">nLacre – Lista com os números dos lacres</param>
        public void OBJ16_Vol(List<string> nLacre, long? qVol=null, string esp=null, string marca=null, string nVol=null, decimal? pesoL=null, decimal? pesoB=null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                if (this.nfe.infNFe.transp == null || this.nfe.infNFe.transp.transporta == null)
                    throw new Exception("Não é possível utilizar esta função [vol], sem utilizar a função [transporta] informando dados sobre o veículo");

                List<lacres> lacres = new List<lacres>();

                // A null nLacre produces an empty seal list instead of failing. Each seal number
                // is cut to 60 characters but is not trimmed or stripped of accents, unlike the
                // carrier fields.
                if (nLacre != null)
                {
                    foreach (string unlacre in nLacre)
                        lacres.Add(new lacres { nLacre = FuncoesApoioU.ReduzirTamanho(unlacre, 60) });                    
                }                
            
                // Each call appends one volume entry. Repeated calls accumulate entries rather
                // than replacing earlier ones.
                this.nfe.infNFe.transp.vol.Add(new vol
                {
                    qVol = qVol,
                    esp = FuncoesApoioU.ReduzirTamanho(esp,60),
                    marca =FuncoesApoioU.ReduzirTamanho(marca, 60),
                    nVol =FuncoesApoioU.ReduzirTamanho(nVol, 60),
                    pesoL = FuncoesApoioU.Truncar(pesoL, 3),
                    pesoB = FuncoesApoioU.Truncar(pesoB, 3),
                    lacres = lacres                   
                });

                //TAG19
                TAG19_PrepararDadosTransporte("vol");
                lacres = null;

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #endregion

        #region[Grupo Cobrança OBJ20]

        #region[Grupo fatura OBJ17_Cobr_Fat]
        /// <summary>
        /// TAG 32 Cobr - Grupo Cobrança / TAG 33 Fat - Grupo Fatura
        /// Informações sobre cobrança da NFe.
        /// </summary>
        /// <param name="nFat">nFat – Número da Fatura</param>
        /// <param name="vOrig">vOrig – Valor Original da Fatura</param>
        /// <param name="vDesc">vDesc – Valor do Desconto da Fatura </param>
        /// <param name="vLiq">vLiq – Valor Líquido da Fatura. Formatação: 13v2 </param>
        public void OBJ17_Cobr_Fat(string nFat, decimal? vOrig, decimal? vDesc, decimal? vLiq)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // Each call replaces the whole cobr group, so any dup instalments added earlier
                // are lost. Call this before OBJ18_Dup.
                this.nfe.infNFe.cobr = new cobr
                {
                    //FAT - Grupo Fatura
                    fat = new fat
                    {
                        nFat = FuncoesApoioU.ReduzirTamanho(nFat,60),
                        vOrig = FuncoesApoioU.Truncar(vOrig, 2),
                        vDesc = FuncoesApoioU.Truncar(vDesc, 2),
                        vLiq = FuncoesApoioU.Truncar(vLiq, 2)
                    }
                };

                //TAG20
                TAG20_PrepararDadosCobrFat("fat");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }

        #endregion

        #region[Grupo Parcelas Uma vez por duplicata TAG34 OBJ18_Dup]
        /// <summary>
        /// TAG34 dup - Grupo Parcelas - Uma vez por duplicata
        /// Informações pertinentes a parcela.
        /// </summary>
        /// <param name="vDup">vDup - Valor da duplicata, Formatação: 13v2</param>
        /// <param name="nDup">nDup – Número/Identificação da duplicata</param>
        /// <param name="dVenc">dVenc – Data de vencimento da duplicata</param>
        public void OBJ18_Dup(decimal vDup, string nDup = null, DateTime? dVenc = null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                // Instalments hang off cobr, so OBJ17_Cobr_Fat must run first. Each call appends
                // one more dup, and the order of the calls is the order of the list.
                if (this.nfe.infNFe.cobr==null)
                    throw new Exception("Não é possível utilizar esta função [dup], sem utilizar a função [cobr].");

                this.nfe.infNFe.cobr.dup.Add(new dup
                {
                    nDup = FuncoesApoioU.ReduzirTamanho(nDup,60),
                    dVenc = dVenc,
                    vDup = FuncoesApoioU.Truncar(vDup, 2)
                });

                //TAG20
                TAG20_PrepararDadosCobrFat("dup");

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo Informações de pagamentoi OBJ19_Pag]

        /// <summary>
        /// TAG44 Pag - Grupo Informações de pagamento - NFe e NFCe
        /// DETALHE DE PAGAMENTO - Informações sobre os meios de pagamento utilizados, o valor de cada meio e o troco de dinheiro (quando houver).
        /// </summary>
        /// <param name="tpIntegra">TAG detPag/card/tpIntegra - Tipo de Integração para pagamento:1- Pagamento integrado com o sistema de automação da empresa (Default) 2- Pagamento não integrado com o sistema de automação da empresa: Pagamento não integrado com o sistema de automação da empresa: preenchimento do grupo “card” somente com Tipo de Integração</param>
        /// <param name="tPag">TAG detPag/tPag - Forma de Pagamento: 01=Dinheiro 02=Cheque 03=Cartão de Crédito 04=Cartão de Débito 05=Crédito Loja 10=Vale Alimentação 11=Vale Refeição 12=Vale Presente 13=Vale Combustível 14=Duplicata Mercantil 15=Boleto Bancário 16=Depósito Bancário 17=Pagamento Instantâneo (PIX) 18=Transferência bancária, Carteira Digital 19=Programa fidelidade, Cashback, Crédito Virtual 20=Pagamento Instantâneo (PIX) - Dinâmico 21=Crédito em Loja 22=Pagamento Eletrônico não Informado - falha de hardware do sistema emissor 90=Sem pagamento 99=Outros</param>
        /// <param name="vPag">TAG detPag/vPag: Valor do Pagamento Será utilizado o campo [vTroco] se este for passado caso contrario será completado o valor com o troco de dinheiro se esse existir.</param>
        /// <param name="indPag">TAG detPag/indPag: Indicador da Forma de Pagamento 0- Pagamento à Vista , 1- Pagamento à Prazo</param>
        /// <param name="CNPJ">TAG detPag/card/CNPJ: CNPJ da Instituição de pagamento</param>
        /// <param name="tBand">TAG detPag/card/tBand: Bandeira da operadora de cartão de crédito e/ou débito 01=Visa 02=Mastercard 03=American Express 04=Sorocred 05=Diners Club 06=Elo 07=Hipercard 08=Aura 09=Cabal 99=Outros</param>
        /// <param name="cAut">TBAuto - Tamanho: 1-20 Número de autorização da operação cartão de crédito e/ou débito</param>
        /// <param name="vTroco">TAG detPag/vTroco: Valor do Troco Formato= TDec_1302 Pattern: \d{1,13}\.\d{2}</param>
        public void OBJ19_Pag(int tpIntegra, string tPag, decimal vPag, int? indPag = null, string CNPJ = null, string tBand = null, string cAut = null, string xPag = "", decimal? vTroco = null)
        {
            this.RetornoM = new RetornoM();
            try
            {
                card card = null;

                // The card group is built only when tBand is non-blank after trimming. In that
                // case CNPJ, cAut and tpIntegra are carried along; otherwise they are ignored
                // entirely, even if given.
                if (ValidacoesU.EhStrValida(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(tBand))))
                {
                    card = new card
                    {
                        tpIntegra = tpIntegra,
                        CNPJ = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(CNPJ)), 14)),
                        tBand = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(tBand))),
                        cAut = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(cAut)), 20)),
                    };
                }


                // Credit (03) and debit (04) require a card group, so tBand must be filled for
                // those payment types. The comparison uses tPag as passed, before trimming, so "
                // 03" does not trigger this check.
                if (card == null && (tPag == "03" || tPag == "04"))
                    throw new Exception("É necessário informar dados do cartão para a operação 03 - Cartão de Crédito e 04 - Cartão de Débito.");

                // Each call appends one payment entry, and several calls record split payments.
                // The pag group and its detPag list are assumed to exist already.
                nfe.infNFe.pag.detPag.Add(new detPag
                {
                    indPag = indPag,
                    tPag = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(tPag), 2)),
                    xPag = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(xPag), 60)),
                    vPag = FuncoesApoioU.Truncar(vPag, 2),
                    card = card
                });

                // vTroco lives on the pag group, not on the payment entry. Every call that passes
                // it overwrites it; when it is omitted the earlier value is kept, so the last call
                // with a value decides the change value.
                if (vTroco.HasValue)
                    this.nfe.infNFe.pag.vTroco = FuncoesApoioU.Truncar(vTroco, 2);

                //TAG21
                TAG21_PrepararDadosPag();

                card = null;
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Grupo Informações Adicionais da NFe OBJ20_InfAdic]

        /// <summary>
        /// TAG52 infAdic - Grupo Informações adicionais da NFe
        /// Informações adicionais para envio a NFe.
        /// </summary>
        /// <param name="infAdFisco">infAdFisco – informações adicionais de interesse do Fisco Tamanho - 1-2000</param>
        /// <param name="infCpl">infCpl – informações complementares de interesse do contribuinte Tamanho - 1-5000</param>
        public void OBJ20_InfAdic(string infAdFisco, string infCpl)
        {
            this.RetornoM = new RetornoM();
            try
            {

                // Each call replaces the whole infAdic group, which drops obsCont and obsFisco
                // entries added before. Call this before OBJ21 and OBJ22. Texts are cut to the
                // stated limits before trimming, so the result can be shorter than the limit.
                this.nfe.infNFe.infAdic = new infAdic
                {
                    infAdFisco = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(infAdFisco, 2000)),
                    infCpl = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(infCpl, 5000))
                };

                //TAG22
                TAG22_PrepararDadosInfAdic();

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Informações ATRIUBUTO OBJ21_InfAdic_ObsCont]
        /// <summary>
        /// TAG57 ObsCont - Informações que serão inseridas dentro do Grupo Informações Adicionais da NFe (TAG infAdic)
        /// </summary>
        /// <param name="xCampo">xCampo – Identificação do campo Tamanho - 1-20</param>
        /// <param name="xTexto">xTexto – Conteúdo do campo Tamanho - 1-60</param>
        public void OBJ21_InfAdic_ObsCont(string xCampo, string xTexto)
        {
            this.RetornoM = new RetornoM();
            try
            {
                if (this.nfe.infNFe.infAdic == null)
                    throw new Exception("Não é possível utilizar esta função [OBJ21_InfAdic_ObsCont], sem utilizar a função [OBJ20_InfAdic].");

                // Blank or whitespace-only xCampo or xTexto is rejected, because an observation
                // needs both parts filled.
                if (string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(xCampo)) || string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(xTexto)))
                    throw new Exception("É obrigatório informar os campos xCampo e xTexto da tag obsCont ou não chamar a função [OBJ21_InfAdic_ObsCont]");

                this.nfe.infNFe.infAdic.obsCont.Add(new obsCont
                {
                    xCampo = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(xCampo, 20)),
                    xTexto = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(xTexto, 60))
                });

                //TAG22
                TAG22_PrepararDadosInfAdic();

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #region[Informações ATRIUBUTO OBJ22_InfAdic_ObsFisco]
        /// <summary>
        /// TAG58 ObsFisco - Informações que serão inseridas dentro do Grupo Informações Adicionais da NFe (TAG infAdic)
        /// </summary>
        /// <param name="xCampo">xCampo – Identificação do campo Tamanho - 1-20</param> 
        /// <param name="xTexto">xTexto – Conteúdo do campo Tamanho - 1-60</param> 
        public void OBJ22_InfAdic_ObsFisco(string xCampo, string xTexto)
        {
            this.RetornoM = new RetornoM();
            try
            {
                if (this.nfe.infNFe.infAdic == null)
                    throw new Exception("Não é possível utilizar esta função [OBJ22_InfAdic_ObsFisco], sem utilizar a função [OBJ20_InfAdic].");

                // The same rule as obsCont applies: both parts are required, and each call appends
                // one entry.
                if (string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(xCampo)) || string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(xTexto)))
                    throw new Exception("É obrigatório informar os campos xCampo e xTexto da tag obsCont ou não chamar a função [OBJ22_InfAdic_ObsFisco].");

                this.nfe.infNFe.infAdic.obsFisco.Add(new obsFisco
                {
                    xCampo = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(xCampo, 20)),
                    xTexto = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(xTexto, 60))
                });

                //TAG22
                TAG22_PrepararDadosInfAdic();

                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = ex.Message;
                this.RetornoM.MensagemResumo = ex.Message;
                this.RetornoM.Retorno = ex.ToString();
            }

            this.RetornoM.Resumir();
        }
        #endregion

        #endregion

        #endregion

    }
}
