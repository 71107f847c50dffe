using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS30 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:30, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 -	TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="modBCST">int:3 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:modBCST, Pai:ICMSSN900, ICMS: Modalidade de determinação da BC do ICMS ST: 0 – Preço tabelado ou máximo sugerido; 1 – Lista Negativa (valor); 2 – Lista Positiva (valor); 3 – Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor).</param>
        /// <param name="vBCST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:vBCST, Pai:ICMSSN900, ICMS: Valor da BC do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:pICMSST, Pai:ICMSSN900, ICMS: Alíquota do imposto do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:vICMSST, Pai:ICMSSN900, ICMS: Valor do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="motDesICMS">int:7 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:motDesICMS, Motivo da desoneração do ICMS: 3 - Uso na agropecuária; 7 - SUFRAMA; 9 - Outros (Obs.: a partir de 01/04/2016 o motivo de desoneração 8 - SUSPENSÃO foi descontinuado ) Caso o campo vICMSDeson seja igual a “0” (zero) este campo não deverá ser informado.</param>
        /// <param name="vICMSDeson">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:vICMSDeson, Pai:ICMSSN900, ICMS: Valor do ICMS desonerado, Entre 0.00 e 999999999999.99</param>
        /// <param name="pMVAST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:pMVAST, Pai:ICMSSN900, ICMS: Percentual da margem de valor Adicionado do ICMS ST, Entre 0.00 e 1000.00</param>
        /// <param name="pRedBCST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS30, TAG-Filha:pRedBCST, Pai:ICMSSN900, Percentual da Redução de BC do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS30(int orig, int modBCST, decimal vBCST, decimal pICMSST, decimal vICMSST, int motDesICMS, decimal vICMSDeson,  decimal? pMVAST, decimal? pRedBCST = null, int? posicaoProd = null)
        {
            // A new result object is created on every call, so the result of a previous call is
            // discarded.
            RetornoM = new RetornoM();
            try
            {
                // Positions are 1-based: a posicaoProd above zero picks that item; null, zero or a
                // negative value falls back to Controle.ProdAtual, the current item of the
                // invoice.
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                // Checked while the position is still 1-based, so the last item (position equal to
                // Count) passes. With 3 items, position 3 is accepted and 4 raises the error.
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                // Converts to the 0-based index of det, for example position 3 becomes index 2.
                posicao = posicao == null ? null : posicao - 1;
                
                // The imposto group is created only when absent, so other taxes already set on the
                // item are kept.
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // Replaces any ICMS group set earlier on this item, so calling another OBJ05_ICMS
                // method for the same item swaps the tax situation. Monetary values are truncated
                // to 2 decimals, not rounded: 10.999 becomes 10.99.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS30()
                {
                    orig = orig,
                    CST = "30",
                    modBCST = modBCST,

                    pMVAST = FuncoesApoioU.Truncar(pMVAST,2),
                    pRedBCST = FuncoesApoioU.Truncar(pRedBCST, 2),
                    vBCST = FuncoesApoioU.Truncar(vBCST, 2),
                    pICMSST = FuncoesApoioU.Truncar(pICMSST, 2),
                    vICMSST = FuncoesApoioU.Truncar(vICMSST, 2),
                    vICMSDeson = FuncoesApoioU.Truncar(vICMSDeson,2),
                    motDesICMS = motDesICMS,
                };

                // Runs after the new group is assigned, because the preparation reads the ICMS
                // group stored at this index under the given type name.
                TAG12_PrepararDadosICMS(nameof(ICMS30), (int)posicao);
                posicao = null;
                
                // Code "1" with an empty Retorno is the success result. The catch block below uses
                // "-1".
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                // Any failure, including an out-of-range position, ends here. Descricao gets the
                // short message and Retorno gets the full exception text.
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            // Runs on both the success and the failure path, after the result fields are filled.
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS40 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:40, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 -	TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="CST">string -	Código da situação tributária: 40, 41 ou 50.</param>
        /// <param name="motDesICMS">int? Valores que ocupam a respectiva posição em: vICMSDeson, pode ser null, valor usado para somente este produto, valor calculado com base no DFeTab, deve usar motDesICMS e vICMSDeson</param>
        /// <param name="vICMSDeson">decimal? Valores que ocupam a respectiva posição em: motDesICMS, pode ser null, valor usado para somente este produto, valor calculado com base no DFeTab, deve usar motDesICMS e vICMSDeson</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS40(int orig, string CST, int? motDesICMS = null, decimal? vICMSDeson = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // CST is checked before anything on the item is touched, so an invalid code leaves
                // the item unchanged. Only "40", "41" and "50" are accepted, and the check is
                // case- and space-sensitive.
                if (CST != "40" && CST != "41" && CST != "50") throw new Exception("O código CST tem que ser igual a 40, 41 ou 50 para a utilização da função ICMS40!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // Unlike the other methods, the CST is not fixed here: the validated value passed
                // in is stored.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS40()
                {
                    orig = orig,
                    CST = CST,
                    vICMSDeson = FuncoesApoioU.Truncar(vICMSDeson, 2),
                    motDesICMS = motDesICMS,
                };

                // Must follow the assignment above, for the same reason as in the other ICMS
                // methods.
                TAG12_PrepararDadosICMS(nameof(ICMS40), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS51 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:51, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 - TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="modBC">int:3  -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:modBC, Pai:ICMSSN101, ICMSSN900, Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máximo (valor); 3 - Valor da operação</param>
        /// <param name="pRedBC">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:pRedBC, Pai:ICMSSN101, ICMSSN900, Percentual da Redução de BC, Entre 0.00 e 100.00, pRedBC – Percentual da Redução de BC (válido até 31/03/16 – v2.0).FCI – Ficha de Conteúdo de Importação: pRedBc – para produtos com conteúdo de importação.</param>
        /// <param name="vBC">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:vBC, Pai:ICMSSN101, ICMSSN900, Valor da BC do ICMS, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMS">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:pICMS, Alíquota do imposto.</param>
        /// <param name="vICMSOp">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:vICMSOp, Valor do ICMS da operação.</param>
        /// <param name="pDif">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:pDif, Percentual do diferimento.</param>
        /// <param name="vICMSDif">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:vICMSDif, Valor do ICMS diferido.</param>
        /// <param name="vICMS">decimal? -	TAG-Pai:ICMS, TAG:ICMS51, TAG-Filha:vICMS, Valor do ICMS.</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS51(int orig, int modBC, decimal? pRedBC = null, decimal? vBC = null, decimal? pICMS = null, decimal? vICMSOp = null, decimal? pDif = null, decimal? vICMSDif = null, decimal? vICMS = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // All fields are optional. Nulls stay null and percentages and values are
                // truncated to 2 decimals.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS51()
                {
                    orig = orig,
                    CST = "51",
                    modBC = modBC,
                    pRedBC = FuncoesApoioU.Truncar(pRedBC, 2),
                    vBC = FuncoesApoioU.Truncar(vBC, 2),
                    pICMS = FuncoesApoioU.Truncar(pICMS, 2),
                    vICMSOp = FuncoesApoioU.Truncar(vICMSOp, 2),
                    pDif = FuncoesApoioU.Truncar(pDif, 2),
                    vICMSDif = FuncoesApoioU.Truncar(vICMSDif, 2),
                    vICMS = FuncoesApoioU.Truncar(vICMS, 2),
                };

                TAG12_PrepararDadosICMS(nameof(ICMS51), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS53 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:53, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 - TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="qBCMonoDif">decimal? -	TAG-Pai:ICMS, TAG:ICMS53 ou ICMSPart, TAG-Filha:qBCMonoDif, Pai: ICMS53 ou ICMSPart, Quantidade tributada do ICMS monofásico próprio com substituição tributária, Entre 0 e 99999999999.9999</param>
        /// <param name="adRemICMSDif">decimal? -	TAG-Pai:ICMS, TAG:ICMS53 ou ICMSPart, TAG-Filha:adRemICMSDif, Pai: ICMS53 ou ICMSPart, Alíquota ad rem do imposto monofásico próprio com substituição tributária, Entre 0.0000 e 999.9999</param>
        /// <param name="vICMSMonoDif">decimal? -	TAG-Pai:ICMS, TAG:ICMS53 ou ICMSPart, TAG-Filha:vICMSMonoDif, Pai: ICMS53 ou ICMSPart, Valor do ICMS monofásico próprio com substituição tributária, Entre 0.00 e 999999999999.99</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS53(int orig, decimal? qBCMonoDif, decimal? adRemICMSDif, decimal? vICMSMonoDif, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS53()
                {
                    orig = orig,
                    CST = "53",
                    qBCMonoDif = FuncoesApoioU.Truncar(qBCMonoDif, 4),
                    adRemICMSDif = FuncoesApoioU.Truncar(adRemICMSDif, 4),
                    vICMSMonoDif = FuncoesApoioU.Truncar(vICMSMonoDif, 2),
                };

                TAG12_PrepararDadosICMS(nameof(ICMS53), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS60 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:60, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 - TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="vBCSTRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vBCSTRet, Pai: ICMS60, Valor do BC do ICMS ST retido, Entre 0.00 e 999999999999.99</param>
        /// <param name="vICMSSTRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vICMSSTRet, Pai: ICMS60, Valor do ICMS ST retido, Entre 0.00 e 999999999999.99</param>
        /// <param name="pST">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:pST, Aliquota suportada pelo consumidor final, Entre 0.0000 e 100.0000</param>
        /// <param name="vICMSSubstituto">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vICMSSubstituto, Pai: ICMS60, Valor do ICMS próprio do Substituto cobrado em operação anterior – V2.0., Entre 0.00 e 999999999999.99</param>
        /// <param name="vBCFCPSTRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vBCFCPSTRet, Pai: ICMS60, Valor da BC do Fundo de Combate à Pobreza(FCP) retido anteriormente por ST</param>
        /// <param name="pFCPSTRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:pFCPSTRet, Pai: ICMS60, Percentual do Fundo de Combate à Pobreza(FCP) retido anteriormente por ST, Entre 0.0000 e 100.0000</param>
        /// <param name="vFCPSTRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vFCPSTRet, Pai: ICMS60, Valor do Fundo de Combate à Pobreza(FCP) retido anteriormente por ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pRedBCEfet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:pRedBCEfet, Pai: ICMS60, Percentual de redução da BC na operação efetiva, Entre 0.0000 e 100.0000</param>
        /// <param name="vBCEfet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vBCEfet, Pai: ICMS60, Valor da BC na operação efetiva, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMSEfet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:pICMSEfet, Pai: ICMS60, Alíquota do ICMS na operação efetiva, Entre 0.0000 e 100.0000</param>
        /// <param name="vICMSEfet">decimal? -	TAG-Pai:ICMS, TAG:ICMS60, TAG-Filha:vICMSEfet, Pai: ICMS60, Valor do ICMS na operação efetiva, Entre 0.00 e 999999999999.99</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS60(int orig, decimal? vBCSTRet = null, decimal? vICMSSTRet = null, decimal? pST = null, decimal? vICMSSubstituto = null, decimal? vBCFCPSTRet = null, decimal? pFCPSTRet = null, decimal? vFCPSTRet = null, decimal? pRedBCEfet = null, decimal? vBCEfet = null, decimal? pICMSEfet = null, decimal? vICMSEfet = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS60()
                {
                    orig = orig,
                    CST = "60",
                    vBCSTRet = FuncoesApoioU.Truncar(vBCSTRet, 2),
                    vICMSSTRet = FuncoesApoioU.Truncar(vICMSSTRet, 2),
                    pST = FuncoesApoioU.Truncar(pST, 4),
                    vICMSSubstituto = FuncoesApoioU.Truncar(vICMSSubstituto, 2),
                    vBCFCPSTRet = FuncoesApoioU.Truncar(vBCFCPSTRet, 2),
                    pFCPSTRet = FuncoesApoioU.Truncar(pFCPSTRet, 4),
                    vFCPSTRet = FuncoesApoioU.Truncar(vFCPSTRet, 2),
                    pRedBCEfet = FuncoesApoioU.Truncar(pRedBCEfet, 4),
                    vBCEfet = FuncoesApoioU.Truncar(vBCEfet, 2),
                    pICMSEfet = FuncoesApoioU.Truncar(pICMSEfet, 4),
                    vICMSEfet = FuncoesApoioU.Truncar(vICMSEfet, 2),
                };

                TAG12_PrepararDadosICMS(nameof(ICMS60), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS61 Nota Fiscal: 55 e 65
        /// </summary>
        /// <param name="orig">int:1 TAG-Pai:orig, CST:61, O nacional, exceto as indicadas nos códigos 3,4,5 e 8 - TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="qBCMonoRet">decimal? -	TAG-Pai:ICMS, TAG:ICMS61, TAG-Filha:qBCMonoRet, Pai: ICMS61, Quantidade tributada anteriormente sujeita ao ICMS monofásico próprio com substituição tributária, Entre 0 e 99999999999.9999</param>
        /// <param name="adRemICMSRet">decimal -	TAG-Pai:ICMS, TAG:ICMS61, TAG-Filha:adRemICMSRet, Pai: ICMS61, Alíquota ad rem do imposto monofásico próprio com substituição tributária, Entre 0.0000 e 999.9999</param>
        /// <param name="vICMSMonoRet">decimal -	TAG-Pai:ICMS, TAG:ICMS61, TAG-Filha:vICMSMonoRet, Pai: ICMS61, Valor do ICMS monofásico próprio com substituição tributária, Entre 0.00 e 999999999999.99</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS61(int orig, decimal adRemICMSRet, decimal vICMSMonoRet, decimal? qBCMonoRet, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS61()
                {
                    orig = orig,
                    CST = "61",
                    qBCMonoRet = FuncoesApoioU.Truncar(qBCMonoRet, 4),
                    adRemICMSRet = FuncoesApoioU.Truncar(adRemICMSRet, 4),
                    vICMSMonoRet = FuncoesApoioU.Truncar(vICMSMonoRet, 2),
                };

                TAG12_PrepararDadosICMS(nameof(ICMS61), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS70 Nota Fiscal 55 e 65.
        /// </summary>
        /// <param name="orig">int:1 O nacional, exceto as indicadas nos códigos 3,4,5 e 8 - TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="modBC">int:3 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:modBC, Pai:ICMSSN101, ICMSSN900, Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máximo (valor); 3 - Valor da operação</param>
        /// <param name="pRedBC">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:pRedBC, Pai:ICMSSN101, ICMSSN900, Percentual da Redução de BC, Entre 0.00 e 100.00, pRedBC – Percentual da Redução de BC (válido até 31/03/16 – v2.0).	FCI – Ficha de Conteúdo de Importação: pRedBc – para produtos com conteúdo de importação.</param>
        /// <param name="vBC">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:vBC, Pai:ICMSSN101, ICMSSN900, Valor da BC do ICMS, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMS">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:pICMS, Alíquota do imposto.</param>
        /// <param name="vICMS">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:vICMS, Valor do ICMS.</param>
        /// <param name="modBCST">int:3 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:modBCST, Pai:ICMSSN900, ICMS: Modalidade de determinação da BC do ICMS ST: 0 – Preço tabelado ou máximo sugerido; 1 – Lista Negativa (valor); 2 – Lista Positiva (valor); 3 – Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor).</param>
        /// <param name="vBCST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:vBCST, Pai:ICMSSN900, ICMS: Valor da BC do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:pICMSST, Pai:ICMSSN900, ICMS: Alíquota do imposto do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:vICMSST, Pai:ICMSSN900, ICMS: Valor do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pMVAST">decimal? -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:pMVAST, Pai:ICMSSN900, ICMS: Percentual da margem de valor Adicionado do ICMS ST, Entre 0.00 e 1000.00</param>
        /// <param name="pRedBCST">decimal? -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:pRedBCST, Pai:ICMSSN900, Percentual da Redução de BC do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSDeson">decimal? -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:vICMSDeson, Pai:ICMSSN900, ICMS: Valor do ICMS desonerado, Entre 0.00 e 999999999999.99</param>
        /// <param name="motDesICMS">int? -	TAG-Pai:ICMS, TAG:ICMS70, TAG-Filha:motDesICMS, Motivo da desoneração do ICMS: 3 - Uso na agropecuária; 7 - SUFRAMA; 9 - Outros (Obs.: a partir de 01/04/2016 o motivo de desoneração 8 - SUSPENSÃO foi descontinuado ) Caso o campo vICMSDeson seja igual a “0” (zero) este campo não deverá ser informado.</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS70(int orig, int modBC, decimal pRedBC, decimal vBC, decimal pICMS, decimal vICMS, int modBCST, decimal vBCST, decimal pICMSST, decimal vICMSST, decimal? pMVAST = null, decimal? pRedBCST = null,  decimal? vICMSDeson = null, int? motDesICMS = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // The own-operation fields (modBC to vICMS) and the ST fields (modBCST onward) are
                // both filled in the same group. In the ST fields only pMVAST, pRedBCST,
                // vICMSDeson and motDesICMS may be null.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS70()
                {
                    orig = orig,
                    CST = "70",
                    modBC = modBC,
                    pRedBC = FuncoesApoioU.Truncar(pRedBC, 2),
                    vBC = FuncoesApoioU.Truncar(vBC, 2),
                    pICMS = FuncoesApoioU.Truncar(pICMS, 2),
                    vICMS = FuncoesApoioU.Truncar(vICMS, 2),
                    modBCST = modBCST,

                    pMVAST = FuncoesApoioU.Truncar(pMVAST, 2),
                    pRedBCST = FuncoesApoioU.Truncar(pRedBCST, 2),
                    vBCST = FuncoesApoioU.Truncar(vBCST, 2),
                    pICMSST = FuncoesApoioU.Truncar(pICMSST, 2),
                    vICMSST = FuncoesApoioU.Truncar(vICMSST, 2),
                    vICMSDeson = FuncoesApoioU.Truncar(vICMSDeson, 2),
                    motDesICMS = motDesICMS,
                };
                TAG12_PrepararDadosICMS(nameof(ICMS70), (int)posicao);
                posicao = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  IMPOSTO, TAG-Pai:ICMS, TAG:ICMS90 Nota Fiscal: 55 e 65.
        /// </summary>
        /// <param name="orig">int:1 O nacional, exceto as indicadas nos códigos 3,4,5 e 8 -	TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="vBC">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:vBC, Pai:ICMSSN101, ICMSSN900, Valor da BC do ICMS, Entre 0.00 e 999999999999.99</param>
        /// <param name="pRedBC">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:pRedBC, Pai:ICMSSN101, ICMSSN900, Percentual da Redução de BC, Entre 0.00 e 100.00, pRedBC – Percentual da Redução de BC (válido até 31/03/16 – v2.0).FCI – Ficha de Conteúdo de Importação: pRedBc – para produtos com conteúdo de importação.</param>
        /// <param name="modBCST">int? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:modBCST, Pai:ICMSSN900, ICMS: Modalidade de determinação da BC do ICMS ST: 0 – Preço tabelado ou máximo sugerido; 1 – Lista Negativa (valor); 2 – Lista Positiva (valor); 3 – Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor).</param>
        /// <param name="vBCST">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:vBCST, Pai:ICMSSN900, ICMS: Valor da BC do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMSST">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:pICMSST, Pai:ICMSSN900, ICMS: Alíquota do imposto do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSST">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:vICMSST, Pai:ICMSSN900, ICMS: Valor do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMS">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:pICMS, Alíquota do imposto.</param>
        /// <param name="vICMS">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:vICMS, Valor do ICMS.</param>
        /// <param name="modBC">int? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:modBC, Pai:ICMSSN101, ICMSSN900, Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máximo (valor); 3 - Valor da operação</param>
        /// <param name="pMVAST">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:pMVAST, Pai:ICMSSN900, ICMS: Percentual da margem de valor Adicionado do ICMS ST, Entre 0.00 e 1000.00</param>
        /// <param name="pRedBCST">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:pRedBCST, Pai:ICMSSN900, Percentual da Redução de BC do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSDeson">decimal? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:vICMSDeson, Pai:ICMSSN900, ICMS: Valor do ICMS desonerado, Entre 0.00 e 999999999999.99</param>
        /// <param name="motDesICMS">int? -	TAG-Pai:ICMS, TAG:ICMS90, TAG-Filha:motDesICMS, Motivo da desoneração do ICMS: 3 - Uso na agropecuária; 7 - SUFRAMA; 9 - Outros (Obs.: a partir de 01/04/2016 o motivo de desoneração 8 - SUSPENSÃO foi descontinuado ) Caso o campo vICMSDeson seja igual a “0” (zero) este campo não deverá ser informado.</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMS90(int orig, decimal vBC, decimal? pRedBC = null, int? modBCST = null, decimal? vBCST = null, decimal? pICMSST = null, decimal? vICMSST = null, decimal? pICMS = null, decimal? vICMS = null, int? modBC = null, decimal? pMVAST = null, decimal? pRedBCST = null, decimal? vICMSDeson = null, int? motDesICMS = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // Only orig and vBC are required. Every other field stays null when not given.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMS90()
                {
                    orig = orig,
                    CST = "90",
                    modBC = modBC,
                    vBC = FuncoesApoioU.Truncar(vBC, 2),
                    pRedBC = FuncoesApoioU.Truncar(pRedBC, 2),
                    pICMS = FuncoesApoioU.Truncar(pICMS, 2),
                    vICMS = FuncoesApoioU.Truncar(vICMS, 2),

                    modBCST = modBCST,
                    pMVAST = FuncoesApoioU.Truncar(pMVAST, 2),
                    pRedBCST = FuncoesApoioU.Truncar(pRedBCST, 2),
                    vBCST = FuncoesApoioU.Truncar(vBCST, 2),
                    pICMSST = FuncoesApoioU.Truncar(pICMSST, 2),
                    vICMSST = FuncoesApoioU.Truncar(vICMSST, 2),
                    vICMSDeson = FuncoesApoioU.Truncar(vICMSDeson, 2),
                    motDesICMS = motDesICMS,
                };
                TAG12_PrepararDadosICMS(nameof(ICMS90), (int)posicao);
                posicao = null;
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  T2.0- IMPOSTO, TAG:ICMS, TAG-Pai/Filha: ICMSPart, TAG-Pai:ICMS, TAG:ICMS10 Nota Fiscal: 55 e 65.
        /// </summary>
        /// <param name="orig">int:1 O nacional, exceto as indicadas nos códigos 3,4,5 e 8 -	TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="CST">string:"10" -	TAG-Pai:ICMSPart, TAG:ICMSPart, TAG-Filha:CST, Pai: ICMSPart, Tabela B.10 Tributação do ICMS p/ subst. Tributária = 10; Tabela B.17 Tributação do ICMS = 90</param>
        /// <param name="modBC">int:0 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:modBC, Pai:ICMSSN101, ICMSSN900, Modalidade de determinação da BC do ICMS: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máximo (valor); 3 - Valor da operação</param>
        /// <param name="vBC">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:vBC, Pai:ICMSSN101, ICMSSN900, Valor da BC do ICMS, Entre 0.00 e 999999999999.99</param>
        /// <param name="pRedBC">decimal? -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:pRedBC, Pai:ICMSSN101, ICMSSN900, Percentual da Redução de BC, Entre 0.00 e 100.00, pRedBC – Percentual da Redução de BC (válido até 31/03/16 – v2.0).	FCI – Ficha de Conteúdo de Importação: pRedBc – para produtos com conteúdo de importação.</param>
        /// <param name="pICMS">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:pICMS, Alíquota do imposto.</param>
        /// <param name="vICMS">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:vICMS, Valor do ICMS.</param>
        /// <param name="modBCST">int:3 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:modBCST, Pai: ICMSSN900, Modalidade de determinação da BC do ICMS ST: 0 – Preço tabelado ou máximo sugerido; 1 – Lista Negativa (valor); 2 – Lista Positiva (valor); 3 – Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor).</param>
        /// <param name="vBCST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:vBCST, Pai: ICMSSN900, Valor da BC do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:pICMSST, Pai: ICMSSN900, Alíquota do imposto do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="vICMSST">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:vICMSST, Pai: ICMSSN900, Valor do ICMS ST, Entre 0.00 e 999999999999.99</param>
        /// <param name="pBCOp">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMSPart, TAG-Filha:pBCOp, Pai: ICMSPart, Percentual da BC operação própria ou percentual do diferimento parcial do ICMS, Entre 0.00 e 100.00</param>
        /// <param name="UFST">string:"SP" -	TAG-Pai:ICMS, TAG:ICMS10 e TAG:ICMSPart, TAG-Filha:UFST, Pai: ICMSSN900 e ICMSPart, UF para qual é devido o ICMS ST. Total, Tamanho 2</param>
        /// <param name="pRedBCST">decimal? -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:pRedBCST, Pai:ICMSSN900, Percentual da Redução de BC do ICMS ST, Entre 0.00 e 100.00</param>
        /// <param name="pMVAST">decimal? -	TAG-Pai:ICMS, TAG:ICMS10, TAG-Filha:pMVAST, Pai: ICMSSN900, ICMS: Percentual da margem de valor Adicionado do ICMS ST, Entre 0.00 e 1000.00</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMSPart(int orig, string CST, int modBC, decimal vBC, decimal pICMS, decimal vICMS, int modBCST, decimal vBCST, decimal pICMSST, decimal vICMSST, decimal pBCOp, string UFST, decimal? pRedBC = null, decimal? pMVAST = null, decimal? pRedBCST = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // Only "10" or "90" are accepted for the partition group. The check happens before
                // the item is changed.
                if (CST != "10" && CST != "90") throw new Exception("O código CST tem que ser igual a 10 ou 90 para a utilização da função ICMSPart!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                // The CST given by the caller is stored as is, after the check above.
                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMSPart()
                {

                    orig = orig,
                    CST = CST,
                    modBC = modBC,
                    vBC = FuncoesApoioU.Truncar(vBC, 2),
                    pRedBC = FuncoesApoioU.Truncar(pRedBC, 2),
                    pICMS = FuncoesApoioU.Truncar(pICMS, 2),
                    vICMS = FuncoesApoioU.Truncar(vICMS, 2),
                    modBCST = modBCST,
                    pMVAST = FuncoesApoioU.Truncar(pMVAST, 2),
                    pRedBCST = FuncoesApoioU.Truncar(pRedBCST, 2),
                    vBCST = FuncoesApoioU.Truncar(vBCST, 2),
                    pICMSST = FuncoesApoioU.Truncar(pICMSST, 2),
                    vICMSST = FuncoesApoioU.Truncar(vICMSST, 2),

                    pBCOp = FuncoesApoioU.Truncar(pBCOp, 2),
                    UFST = FuncoesApoioU.ReduzirTamanho(UFST, 2)
                };

                TAG12_PrepararDadosICMS(nameof(ICMSPart), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

        /// <summary>
        ///  T2.0- IMPOSTO, TAG:ICMS, TAG-SF: ICMSST, TAG-PF: ICMS50 Nota Fiscal: 55 e 65.
        /// </summary>
        /// <param name="orig">int:1 O nacional, exceto as indicadas nos códigos 3,4,5 e 8 -	TAG-Pai:orig Origem da mercadoria: 0 - Nacional;1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno; 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% e inferior ou igual a 70%; 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam o Decreto-Lei nº 288/67, e as Leis nºs 8.248/91, 8.387/91, 10.176/01 e 11.484/07; 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40%; 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX e gás natural; 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural; 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70%.</param>
        /// <param name="CST">string:"50" -	TAG-Pai:ICMSST, TAG:ICMSST, TAG-Filha:CST, Pai: ICMSST, Tabela B.10 Tributação do ICMS p/ subst. Tributária = 50.</param>
        /// <param name="vBCSTRet">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:vBCSTRet, Pai: ICMSST, ICMSST: Valor do BC do ICMS ST retido, Entre 0.00 e 999999999999.99</param>
        /// <param name="vICMSSTRet">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:vICMSSTRet, Pai: ICMSST, ICMSST: Valor do ICMS ST retido, Entre 0.00 e 999999999999.99</param>
        /// <param name="vBCSTDest">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:vBCSTDest, Pai: ICMSST, ICMSST: Valor do BC do ICMS ST da UF destino, Entre 0.00 e 999999999999.99</param>
        /// <param name="vICMSSTDest">decimal:0.00 -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:vICMSSTDest, Pai: ICMSST, ICMSST: Valor do ICMS ST da UF destino, Entre 0.00 e 999999999999.99</param>
        /// <param name="pST">decimal? -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:pST, Pai: ICMSST, Aliquota suportada pelo consumidor final, Entre 0.00 e 100.00</param>
        /// <param name="vICMSSubstituto">decimal? -	TAG-Pai:ICMS, TAG:ICMSST, TAG-Filha:vICMSSubstituto, Pai: ICMSST, Valor do ICMS próprio do Substituto cobrado em operação anterior – V2.0., Entre 0.00 e 999999999999.99</param>
        /// <param name="posicaoProd">int:0 -	Posição do produto na nota, caso colocado 0 será o último produto adicionado ou quando posicao não for informado este parâmetro é opcional, caso não informado será utilizado a posição atual do produto na nota.</param>
        public void OBJ05_ICMSST(int orig, string CST, decimal vBCSTRet, decimal vICMSSTRet, decimal vBCSTDest, decimal vICMSSTDest, decimal? pST = null, decimal? vICMSSubstituto = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? posicao = posicaoProd != null && posicaoProd > 0 ? posicaoProd : Controle.ProdAtual;
                
                if (posicao > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");

                posicao = posicao == null ? null : posicao - 1;
                
                if (nfe.infNFe.det[(int)posicao].imposto == null)
                    nfe.infNFe.det[(int)posicao].imposto = new imposto();

                nfe.infNFe.det[(int)posicao].imposto.ICMS = new ICMSST()
                {
                    orig = orig,
                    CST = CST,
                    vBCSTRet = FuncoesApoioU.Truncar(vBCSTRet, 2),
                    vICMSSTRet = FuncoesApoioU.Truncar(vICMSSTRet, 2),
                    vBCSTDest = FuncoesApoioU.Truncar(vBCSTDest, 2),
                    vICMSSTDest = FuncoesApoioU.Truncar(vICMSSTDest, 2),
                    pST = FuncoesApoioU.Truncar(pST, 4),
                    vICMSSubstituto = FuncoesApoioU.Truncar(vICMSSubstituto, 2),
                };

                TAG12_PrepararDadosICMS(nameof(ICMSST), (int)posicao);
                posicao = null;
                
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception e)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = e.Message;
                RetornoM.MensagemResumo = e.Message;
                RetornoM.Retorno = e.ToString();
            }
            RetornoM.Resumir();
        }

    }
}
