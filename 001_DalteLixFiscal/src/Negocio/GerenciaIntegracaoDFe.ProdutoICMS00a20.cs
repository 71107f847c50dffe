using System;
using DalteLix.Fiscal.Modelo;
using System.Collections.Generic;
using System.Xml.Serialization;
using DalteLix.Fiscal.Util;
using System.Linq;
using DalteLix.Fiscal.Integrador;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Adds one item line to the note: text fields are stripped of accents, trimmed to their
        /// maximum length and trimmed again, and values are truncated, never rounded. Item numbers
        /// are one-based and follow Controle.ProdAtual. Every call overwrites RetornoM with "1" on
        /// success or "-1" plus the exception text on failure; nothing is thrown to the caller.
        /// </summary>
        public void OBJ04_AdicionarProduto(string cProd, //Código do produto ou serviço.
            string cEAN, //GTIN (Global Trade Item Number) do produto, antigo código EAN ou código de barras, com 8(OITO), 12 (DOZE), 13 (TREZE) ou 14 (QUATORZE) dígitos, ou o valor vazio(“”), se o produto não possuir este código.
            string xProd, //Descrição do produto ou serviço.
            string NCM, //Código NCM com 8(OITO) dígitos ou 2(DOIS) dígitos(gênero), informados de acordo com a NomenclaturaComum do Mercosul. Em caso de serviço informar o código ‘00’ (v2.0).Em caso de serviço informar o código ‘00’ (v4.0). Em caso de item de produto informar NCM com 2 dígitos somente em operações de exportação (v2.0)
            string CFOP, //Código Fiscal de Operações e Prestações.
            string uCom, //Unidade Comercial.
            decimal qCom, //Quantidade Comercial.
            decimal vUnCom, //Valor Unitário de Comercialização.
            decimal vProd, //Valor Total Bruto dos Produtos ou Serviços.
            string cEANTrib, //GTIN(Global Trade Item Number) da unidade tributável, com 8(OITO), 12 (DOZE), 13 (TREZE) ou 14 (QUATORZE) dígitos, ou o valor vazio(“”), se o produto não possuir este código
            string uTrib, //Unidade Tributável.
            decimal qTrib, //Quantidade Tributável.
            decimal vUnTrib, //Valor Unitário de tributação.
            int indTot, //Indica se valor do Item (vProd) entra no valor total da NF-e (vProd).
            string xPed = null, /* Número do Pedido de Compra(opcional) */
            string nItemPed = null, /* Item do Pedido de Compra (opcional) */
            string CEST = null, /* Código Especificador da Substituição Tributária — CEST(consultar item 7.4 da Nota Técnica 2014/002)(opcional) */
            List<string> NVE = null, //Nomenclatura de Valor Aduaneiro e Estatístico. (opcional)
            decimal? vFrete = null, /*  Valor Total do Frete (opcional) */
            decimal? vSeg = null, /* Valor Total do Seguro (opcional) */
            decimal? vDesc = null, /* Valor do Desconto (opcional) */
            decimal? vOutro = null, /* Outras despesas acessórias (opcional) */
            #region combustivel
            string cProdANP = null, //Código de produto da ANP. Codificação prevista no ⇒ Sistema de Informações de Movimentação de produtos – SIMP.(opcional)
            string descANP = null, //Descrição do produto conforme ANP.(opcional)
            decimal? pGLP = null, //Percentual do GLP derivado do petróleo no produto GLP
            decimal? pGNn = null, //Percentual de Gás Natural Nacional – GLGNn.
            decimal? pGNi = null, //Percentual de Gás Natural Importado – GLGNi
            decimal? vPart = null, //Valor de partida(cobrado no momento da venda)
            string UFCons = null,//UnidadeFederativa de Consumo do Combustível
            //CIDE
            decimal? qBCProd = null, //BC da CIDE.(preencher text box)
            decimal? vAliqProd = null, //Valor da alíquota da CIDE(preenher text box)
            decimal? vCIDE = null, //Valor da CIDE(preencher text box)
            //Encerrante
            int? nBico = null, //Numeração do Bico utilizado na venda. Informar o número sequencial do Bico no ECF.
            int? nBomba = null, //Numeração da Bomba ao qual o bico está código interno do sistema de automação do posto
            int? nTanque = null, //Numeração do Tanque ao qual o bico está código interno do sistema de automação do posto
            decimal? vEncIni = null, //Valor do Instrumento de medição (Encerrante) no início do abastecimento(3 dígitos)
            decimal? vEncFin = null, //Valor do Instrumento de medição (Encerrante) no final do abastecimento(3 dígitos)
            //Percentual de Biodiesel na mistura de óleo diesel
            decimal? pBio = null,
            #endregion //Combustiveis  (opcional)
            string infAdProd = "", //Informações adicionais do produto.(opcional)
            System.Tuple<string, string> obsCont = null, //Item1 = xCampo, Item2=xTexto
            System.Tuple<string, string> obsFisco = null, //Item1 = xCampo, Item2=xTexto
            //Origem do Biodiesel na mistura do óleo diesel
            List<System.Tuple<int, int, decimal>> origComb = null, //indImport: 0 - Nacional, 1 - Estrangeira - Importação direta, 2 - Estrangeira - Adquirida no mercado interno. cUFOrig: Preenche com o Código da UF da Petrobras, utilizar quando a Importação for direta. pOrig: Percentual de biodiesel de origem informado. ⇒ Informe até 3 casas decimais.
            decimal? vTotTrib = null)
        {
            RetornoM = new RetornoM();
            try
            {
                // The counter moves before anything else can fail, so a throw later in this method
                // still leaves ProdAtual advanced even though no det was added. The next item then
                // gets a number with a gap.
                this.Controle.ProdAtual += 1;
                comb det_prod_comb = null;
                obsItem det_prod_obsItem = null;

                //TAG DADOS COMPLEMENTARES DO PRODUTO
                if (!(string.IsNullOrEmpty(cProdANP) && string.IsNullOrEmpty(descANP)) | !string.IsNullOrEmpty(UFCons))
                {
                    // The fuel group is built when either ANP code or description is given, or
                    // when UFCons is given. The non-short-circuit | evaluates both sides, which
                    // changes nothing here.
                    List<Modelo.origComb> comb_origComb = null;
                    //CIDE
                    cide comb_cide = null;
                    // CIDE is emitted only when all three of its values are given; any missing one
                    // drops the whole group rather than sending it partly filled.
                    if (qBCProd.HasValue && vAliqProd.HasValue && vCIDE.HasValue)
                        comb_cide = new cide { qBCProd = qBCProd, vAliqProd = vAliqProd, vCIDE = vCIDE };

                    //encerrante
                    encerrante comb_encerrante = null;
                    if (nBico.HasValue && nTanque.HasValue && vEncFin.HasValue && vEncIni.HasValue)
                        comb_encerrante = new encerrante { nBico = nBico, nBomba = nBomba, nTanque = nTanque, vEncFin = vEncFin.Truncar(3), vEncIni = vEncIni.Truncar(3) };

                    //Origem Combustível(biodiesel
                    if (null != origComb)
                        if (0 < origComb.Count)
                        {
                            // An empty list is treated like null, so origComb is left out instead
                            // of being sent as an empty group.
                            comb_origComb = new List<Modelo.origComb>();
                            foreach (Tuple<int, int, decimal> o in origComb)
                            {
                                comb_origComb.Add(new Modelo.origComb
                                {
                                    indImport = o.Item1,
                                    cUFOrig = o.Item2,
                                    pOrig = o.Item3,
                                });
                            }
                        }

                    // Length cuts are followed by a second trim because cutting may leave a
                    // trailing space; for example "ABC DEF" cut to 4 gives "ABC " and then "ABC".
                    det_prod_comb = new comb
                    {
                        cProdANP = cProdANP.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(9).RemoverEspacoInicioEFim(),
                        descANP = descANP.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(95).RemoverEspacoInicioEFim(),
                        pGLP = pGLP.Truncar(4),
                        pGNn = pGNn.Truncar(4),
                        pGNi = pGNi.Truncar(4),
                        vPart = vPart.Truncar(2),
                        UFCons = UFCons.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(2).RemoverEspacoInicioEFim(),
                        cide = comb_cide,
                        encerrante = comb_encerrante,
                        pBio = pBio.Truncar(4),
                        origComb = comb_origComb,
                    };
                }

                //início código específico para enviar nota para Bloco X na Sefaz
                if (nfe.infNFe.ide.mod == 65 && nfe.infNFe.ide.tpAmb == 2)
                {
                    // Only the first item of a model 65 note in environment 2 gets its description
                    // replaced, because det is still empty when that item is built. Later items
                    // keep their own xProd.
                    if (nfe.infNFe.det.Count == 0)
                        xProd = "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                }

                //Fim código específico para enviar nota para Bloco X na Sefaz


                if (null != obsCont | null != obsFisco)
                {
                    Modelo.obsCont part_obsCont = null;
                    Modelo.obsFisco part_obsFisco = null;
                    if (null != obsCont)
                    {
                        // Field name is limited to 20 characters and text to 60; a null Item1 or
                        // Item2 becomes an empty string through the ?? fallback.
                        part_obsCont = new Modelo.obsCont
                        {
                            xCampo = obsCont.Item1
                                    .RemoverAcentosPoucos()
                                    .RemoverEspacoInicioEFim()
                                    .ReduzirTamanho(20)
                                    .RemoverEspacoInicioEFim() ?? "",
                            xTexto = obsCont.Item2
                                    .RemoverAcentosPoucos()
                                    .RemoverEspacoInicioEFim()
                                    .ReduzirTamanho(60)
                                    .RemoverEspacoInicioEFim() ?? ""
                        };
                    }

                    if (null != obsFisco)
                    {
                        part_obsFisco = new Modelo.obsFisco
                        {
                            xCampo = obsFisco.Item1
                                    .RemoverAcentosPoucos()
                                    .RemoverEspacoInicioEFim()
                                    .ReduzirTamanho(20)
                                    .RemoverEspacoInicioEFim() ?? "",
                            xTexto = obsFisco.Item2
                                    .RemoverAcentosPoucos()
                                    .RemoverEspacoInicioEFim()
                                    .ReduzirTamanho(60)
                                    .RemoverEspacoInicioEFim() ?? ""
                        };
                    }

                    // Both parts are attached as built, so a caller passing only obsFisco gets
                    // obsItem with obsCont null.
                    det_prod_obsItem = new obsItem
                    {
                        obsCont = part_obsCont,
                        obsFisco = part_obsFisco,
                    };
                }

                //Criar e gerar elemento det_prod e jogar variavel(para caso de item de produto combustível)
                det det_prod = new det
                {

                    nItem = this.Controle.ProdAtual,
                    prod = new prod
                    {
                        cProd = cProd.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(60).RemoverEspacoInicioEFim(),
                        cEAN = cEAN.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(14).RemoverEspacoInicioEFim(),
                        xProd = xProd.RemoverAcentosPoucos().RemoverEspacoInicioEFim().ReduzirTamanho(120).RemoverEspacoInicioEFim(),
                        NCM = NCM.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(8).RemoverEspacoInicioEFim(),
                        NVE = NVE == null ? null : NVE,
                        EXTIPI = String.Empty,
                        CFOP = CFOP.RemoverAcentos().RemoverEspacoInicioEFim(),
                        uCom = uCom.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(6).RemoverEspacoInicioEFim(),
                        qCom = qCom.Truncar(4),
                        vUnCom = vUnCom.Truncar(4),
                        vProd = vProd.Truncar(2),
                        cEANTrib = cEANTrib.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(14).RemoverEspacoInicioEFim(),
                        uTrib = uTrib.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(6).RemoverEspacoInicioEFim(),
                        qTrib = qTrib.Truncar(4),
                        vUnTrib = vUnTrib.Truncar(4),
                        vFrete = vFrete.Truncar(2),
                        vSeg = vSeg.Truncar(2),
                        vDesc = vDesc.Truncar(2),
                        vOutro = vOutro.Truncar(2),
                        indTot = indTot,
                        CEST = string.IsNullOrEmpty(CEST.RemoverAcentos().RemoverEspacoInicioEFim()) ? String.Empty : CEST.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(7).RemoverEspacoInicioEFim(),
                        comb = det_prod_comb,
                        xPed = xPed.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(15).RemoverEspacoInicioEFim(),
                        nItemPed = nItemPed.RemoverAcentos().RemoverEspacoInicioEFim().ReduzirTamanho(6).RemoverEspacoInicioEFim(),
                    },
                    imposto = new imposto
                    {
                        vTotTrib = vTotTrib.Truncar(2),
                    },
                    infAdProd = infAdProd
                        .RemoverAcentosPoucos()
                        .RemoverEspacoInicioEFim()
                        .ReduzirTamanho(500)
                        .RemoverEspacoInicioEFim(),
                    obsItem = det_prod_obsItem,
                };

                //OBJ04 Inclui um produto na NFe
                /** TAG PROD Dados dos Produtos e Serviços da NF-e -- ver a parte de combustivel **/
                nfe.infNFe.det.Add(det_prod);

                // Runs after the Add so the item already sits at position ProdAtual in det when it
                // is prepared.
                TAG11_PrepararDadosDet(Controle.ProdAtual);

                // Clearing the local has no effect on the det already added, which keeps its own
                // reference to the fuel group.
                det_prod_comb = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;

            }
            catch (Exception err)
            {
                // Descricao and MensagemResumo get only the message, while Retorno keeps the full
                // exception text with its stack trace.
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            // Called on both paths so the summary is always rebuilt from whichever result was set.
            RetornoM.Resumir();
        }

        /// <summary>
        /// Sets ICMS CST 00 on one item, replacing any ICMS group set before. pICMS and vICMS use
        /// the default Truncar precision; vBC is stored as given.
        /// </summary>
        public void OBJ05_ICMS00(int orig, //Origem da mercadoria:            0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8
            // 1 - Estrangeira - Importação direta, exceto a indicada no código 6               
            // 2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7
            // 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento)
            // 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes
            // 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento)
            // 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX
            // 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX e gás natural
            // 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%
            int modBC, //Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado(%); 1 - Pauta(Valor); 2 - Preço Tabelado Máx.(valor); 3 - Valor da operação.
            decimal vBC, //Valor da BC do ICMS.
            decimal pICMS, //Alíquota do imposto(Como padrão São 2 casa antes da virgula e dois dopois.  Exemplo 12,12 %
            decimal vICMS, //Valor do ICMS.
            int? posicaoProd = null // Posição do produto
            )
        {
            RetornoM = new RetornoM();
            try
            {
                //Determino qual a posição no array "det" o produto ocupa
                int? posProd = posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;

                //Verifico se esta posição é válida
                if (posProd > nfe.infNFe.det.Count)
                    throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                //Decremento 1 para utilizar no array "det"
                posProd = posProd - 1;

                //Check if impostos exists else create it
                if (this.nfe.infNFe.det[(int)posProd].imposto == null)
                    this.nfe.infNFe.det[(int)posProd].imposto = new imposto();

                //Altero os campos desejados
                this.nfe.infNFe.det[(int)posProd].imposto.ICMS = new ICMS00
                {
                    orig = orig, //orig - preencher com (orig)
                    CST = "00", //Tributacao pelo ICMS 00=Tributada integralmente
                    modBC = modBC,
                    vBC = vBC,
                    pICMS = pICMS.Truncar(),
                    vICMS = vICMS.Truncar()
                };

                // Receives the zero-based index, not the one-based item number used above.
                TAG12_PrepararDadosICMS("ICMS00", (int)posProd);
                posProd = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;
            }
            catch (Exception err)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        /// Sets ICMS CST 02 on one item. Quantity and ad rem rate keep 4 decimals, so 0.123456
        /// becomes 0.1234; the value uses the default Truncar precision.
        /// </summary>
        public void OBJ05_ICMS02(int orig,//Origem da mercadoria:            0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8  1 - Estrangeira - Importação direta, exceto a indicada no código 6               2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento)     4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento)            6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX e gás natural           8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70% 
            decimal adRemICMS, //Alíquota do imposto(Como padrão São 2 casa antes da virgula e dois dopois.  Exemplo 12,12 %.[ad rem – para cada item]
            decimal vICMSMono, //Valor do ICMS Próprio do Substituto
            decimal? qBCMono = null,//Quantidade tributada do ICMS.           
            int? posicaoProd = null //Posição do produto na nota
            )
        {
            RetornoM = new RetornoM();
            try
            {
                //Determino qual a posição no array "det" o produto ocupa
                int? posProd = posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;

                //Verifico se esta posição é válida
                if (posProd > nfe.infNFe.det.Count)
                    throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                //Decremento 1 para utilizar no array "det"
                posProd = posProd - 1;

                //Check if impostos exists else create it
                if (this.nfe.infNFe.det[(int)posProd].imposto == null)
                    this.nfe.infNFe.det[(int)posProd].imposto = new imposto();

                //Altero os campos desejados
                this.nfe.infNFe.det[(int)posProd].imposto.ICMS = new ICMS02
                {
                    orig = orig, //orig - Preencher com orig
                    CST = "02", //Tributação pelo ICMS monofásico diferido.
                    qBCMono = qBCMono.Truncar(4),
                    adRemICMS = adRemICMS.Truncar(4),
                    vICMSMono = vICMSMono.Truncar()
                };

                // The same zero-based index as in the det access above is passed on.
                TAG12_PrepararDadosICMS("ICMS02", (int)posProd);

                posProd = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;
            }
            catch (Exception err)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            RetornoM.Resumir();
        }
        /// <summary>
        /// Sets ICMS CST 10 on one item, with own ICMS and ST parts together. Every decimal,
        /// including the optional pMVAST, goes through the default Truncar precision.
        /// </summary>
        public void OBJ05_ICMS10(int orig, //Origem da mercadoria:            0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8  1 - Estrangeira - Importação direta, exceto a indicada no código 6               2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento)     4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento)            6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX e gás natural           8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70% 
            int modBC, //Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado(%); 1 - Pauta(Valor); 2 - Preço Tabelado Máx.(valor); 3 - Valor da operação.
            decimal vBC, //Valor da BC do ICMS.
            decimal pICMS, //Alíquota do imposto(Como padrão São 2 casa antes da virgula e dois dopois.  Exemplo 12,12 %
            decimal vICMS, //Valor do ICMS.
            int modBCST, //odalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Nagativa(valor);  2 - Lista Positiva(valor); 3 - Lista Neutra(valor); 4 - Margem Valor Agregado(%); 5 - Pauta(valor);
            decimal pRedBCST, //Percentual da Redução de BC do ICMS ST.
            decimal vBCST, //Valor da BC do ICMS ST.
            decimal pICMSST, //Alíquota do imposto do ICMSST.
            decimal vICMSST, //Valor do ICMS ST.
            decimal? pMVAST = null, //Percentual da margem de valor Adicionado do ICMS ST
            int? posicaoProd = null
            )
        {
            RetornoM = new RetornoM();
            try
            {
                //Determino qual a posição no array "det" o produto ocupa
                int? posProd = posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;

                //Verifico se esta posição é válida
                if (posProd > nfe.infNFe.det.Count)
                    throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                //Decremento 1 para utilizar no array "det"
                posProd = posProd - 1;

                //Check if impostos exists else create it
                if (this.nfe.infNFe.det[(int)posProd].imposto == null)
                    this.nfe.infNFe.det[(int)posProd].imposto = new imposto();

                //Altero os campos desejados
                this.nfe.infNFe.det[(int)posProd].imposto.ICMS = new ICMS10
                {
                    orig = orig,
                    CST = "10",
                    modBC = modBC,
                    vBC = vBC.Truncar(),
                    pICMS = pICMS.Truncar(),
                    vICMS = vICMS.Truncar(),
                    modBCST = modBCST,
                    //pMVAST
                    pMVAST = pMVAST.Truncar(),
                    //pRedBCST
                    pRedBCST = pRedBCST.Truncar(),
                    //vBCST
                    vBCST = vBCST.Truncar(),
                    //pICMSST
                    pICMSST = pICMSST.Truncar(),
                    //vICMSST
                    vICMSST = vICMSST.Truncar(),                    
                };

                TAG12_PrepararDadosICMS("ICMS10", (int)posProd);
                posProd = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;
            }
            catch (Exception err)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        /// Sets ICMS CST 15 on one item, with own and previously retained monophase parts.
        /// Quantities and ad rem rates keep 4 decimals; values and pRedAdRem use the default
        /// precision. motRedAdRem is stored unchanged, including null.
        /// </summary>
        public void OBJ05_ICMS15(int orig,  //Origem da mercadoria:            0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8  1 - Estrangeira - Importação direta, exceto a indicada no código 6               2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento)     4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento)            6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX e gás natural           8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70% 
                                decimal adRemICMS, //Alíquota do imposto(Como padrão São 2 casa antes da virgula e dois dopois.  Exemplo 12,12 %)
                                decimal vICMSMono, //Valor do ICMS Monofásico Próprio
                                decimal adRemICMSReten, //Alíquota do ICMS Monofásico Sujeito a Retenção.
                                decimal vICMSMonoReten, //Valor do ICMS Monofásico Retido Anteriormente
                                decimal? qBCMono = null,//Quantidade tributada do ICMS Monofásico.
                                decimal? qBCMonoReten = null, //Quantidade tributada do ICMS Monofásico Retido anteriormente
                                decimal? pRedAdRem = null, //Percentual do Ad Rem do ICMS Monofásico do Repasse
                                int? motRedAdRem = null, //Motivo da redução do Ad Rem  1 - Redução Pellets 
                                int? posicaoProd = null )    //Posição do produto no objeto nota
        {
            RetornoM = new RetornoM();
            try
            {
                //Determino qual a posição no array "det" o produto ocupa
                int? posProd = posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;

                //Verifico se esta posição é válida
                if (posProd > nfe.infNFe.det.Count)
                    throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                //Decremento 1 para utilizar no array "det"
                posProd = posProd - 1;

                //Check if impostos exists else create it
                if (this.nfe.infNFe.det[(int)posProd].imposto == null)
                    this.nfe.infNFe.det[(int)posProd].imposto = new imposto();

                //Altero os campos desejados
                this.nfe.infNFe.det[(int)posProd].imposto.ICMS = new ICMS15
                {
                    orig = orig,
                    CST = "15",
                    qBCMono = qBCMono.Truncar(4),
                    adRemICMS = adRemICMS.Truncar(4),
                    vICMSMono = vICMSMono.Truncar(),
                    qBCMonoReten = qBCMonoReten.Truncar(4),
                    adRemICMSReten = adRemICMSReten.Truncar(4),
                    vICMSMonoReten = vICMSMonoReten.Truncar(),
                    pRedAdRem = pRedAdRem.Truncar(),
                    motRedAdRem = motRedAdRem
                };

                TAG12_PrepararDadosICMS("ICMS15", (int)posProd);
                posProd = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;
            }
            catch (Exception err)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            RetornoM.Resumir();
        }
        /// <summary>
        /// Sets ICMS CST 20 on one item. vICMSDeson and motDesICMS are independent optional values;
        /// the method does not require one when the other is given.
        /// </summary>
        public void OBJ05_ICMS20(int orig, //Origem da mercadoria:            0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8  1 - Estrangeira - Importação direta, exceto a indicada no código 6               2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento)     4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento)            6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX e gás natural           8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70% 
            int modBC, //Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado(%); 1 - Pauta(Valor); 2 - Preço Tabelado Máx.(valor); 3 - Valor da operação. 
            decimal pRedBC, //Percentual da Redução de BC do ICMS. 
            decimal vBC, //Valor da BC do ICMS. 
            decimal pICMS, //Alíquota do imposto(Como padrão São 2 casa antes da virgula e dois dopois. Exemplo 12,12 % 
            decimal vICMS, //Valor do ICMS. 
            int? motDesICMS = null, //Motivo da desoneração do ICMS              1- Táxi 3- Produtor Agropecuário 4- Frotista/Locadora 5- Diplomático/Consular 6- Utilitários e Motocicletas da Amazônia Ocidental e Áreas de Livre Comércio(Resolução 714 - 714 / 88 e 790 / 94 - CONTRAN e suas alterações) 7 - SUFRAMA 8 - Venda a Órgãos Públicos 9 - Outros 10 - Deficiente Condutor(Convênio ICMS 38 / 12) 11 - Deficiente Não Condutor(Convênio ICMS 38 / 12) 16 - Olimpíadas Rio 2016 
            decimal? vICMSDeson = null, //Valor do ICMS Desonerado. (deve ser informado caso tenha o motivo da desoneração) 
            int? posicaoProd = null
            )
        {
            RetornoM = new RetornoM();
            try
            {
                //Determino qual a posição no array "det" o produto ocupa
                int? posProd = posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;

                //Verifico se esta posição é válida
                if (posProd > nfe.infNFe.det.Count)
                    throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                //Decremento 1 para utilizar no array "det"
                posProd = posProd - 1;

                //Check if impostos exists else create it
                if (this.nfe.infNFe.det[(int)posProd].imposto == null)
                    this.nfe.infNFe.det[(int)posProd].imposto = new imposto();

                //Altero os campos desejados
                this.nfe.infNFe.det[(int)posProd].imposto.ICMS = new ICMS20
                {
                    orig = orig,
                    CST = "20", //CST=Tributado com redução de base de cálculo(pRedBC)
                    modBC = modBC,
                    pRedBC = pRedBC.Truncar(),
                    vBC = vBC.Truncar(),
                    pICMS = pICMS.Truncar(),
                    vICMS = vICMS.Truncar(),
                    vICMSDeson = vICMSDeson.Truncar(),
                    motDesICMS = motDesICMS
                };

                TAG12_PrepararDadosICMS("ICMS20", (int)posProd);
                posProd = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = String.Empty;
            }
            catch (Exception err)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = err.Message;
                RetornoM.MensagemResumo = err.Message;
                RetornoM.Retorno = err.ToString();
            }
            RetornoM.Resumir();
        }
    }
}
