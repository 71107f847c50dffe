using DalteLix.Fiscal.Integrador;
using System;
using System.Linq;
using DalteLix.Fiscal.Util;
using DalteLix.Fiscal.Modelo;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        // Tabela OBJ05 - TAG Relativas aos Impostos

        #region TAG OBJ05 - ICMSSN101
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN101. Caso o ICMSSN101 já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="pCredSN">#OBRIGATÓRIO Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05.</param>
        /// <param name="vCredICMSSN">#OBRIGATÓRIO Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN101(int orig, decimal pCredSN, decimal vCredICMSSN, int? posicaoProd = null)
        {
            // A fresh result object replaces any result left by an earlier call, so a caller never
            // reads a stale code or message. Every path below fills it, and the finally block
            // summarizes it.
            RetornoM = new RetornoM();

            try
            {
                // A missing, zero or negative position falls back to the current product in
                // Controle.ProdAtual. The position is 1-based, like the list shown in the system.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // The check runs on the 1-based value, so position equal to Count is accepted.
                // With 3 items, positions 1 to 3 pass and 4 is rejected. If the position is still
                // null, the comparison is false and the check passes; the later .Value then
                // throws, and the catch block reports that error.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Turns the 1-based position into a list index. For example, position 3 becomes
                // index 2.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // The imposto container is created only when absent. Groups already on it,
                    // such as COFINS set by another call, are kept.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN101
                {
                    orig = orig,  /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = "101",
                    pCredSN = pCredSN.Truncar(2), /* #OBRIGATÓRIO Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05. */
                    vCredICMSSN = vCredICMSSN.Truncar(2) /* #OBRIGATÓRIO Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05. */
                };

                // Runs after the new ICMS group is assigned, so the preparation step works on this
                // group and not on a previous one. The group name passed must match the class
                // assigned above.
                TAG12_PrepararDadosICMS("ICMSSN101", _posicaoProd.Value);

                // Clears only the local variable; Controle.ProdAtual is left unchanged.
                _posicaoProd = null;

                // Success is code "1" with empty Retorno. Failure uses "-1" and keeps the full
                // exception text in Retorno.
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including an index or null-position failure,
                // ends up here. It is reported through RetornoM rather than rethrown to the
                // caller.
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                // Runs on both the success path and the failure path, so MensagemResumo and the
                // other fields are always summarized before return.
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ05 - ICMSSN102
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN102. Caso o ICMSSN102 já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="CSOSN">#OBRIGATÓRIO CSOSN, tag CSOSN do OBJ05. (Deve ser igual a: 102 ou 103 ou 300 ou 400).</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN102(int orig, string CSOSN, int? posicaoProd = null)
        {
            // Resets the result so only this call's outcome is reported.
            RetornoM = new RetornoM();

            try
            {
                // A null, zero or negative position uses the current product; otherwise it is the
                // 1-based item number.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }
                // Only CSOSN 102, 103, 300 and 400 map to the ICMSSN102 group. Any other code,
                // including null or "", fails here before the item is touched.
                if (CSOSN != "102" && CSOSN != "103" && CSOSN != "300" && CSOSN != "400") { throw new Exception("O código CSOSN tem que ser igual a 102, 103, 300 ou 400 para a utilização da função ICMSSN102!"); }

                // The 1-based position becomes a 0-based index only after both checks pass. A
                // rejected call leaves the item unchanged.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN102
                {
                    orig = orig, /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = CSOSN /* #OBRIGATÓRIO CSOSN, tag CSOSN do OBJ05. 102 ou 103 ou 300 ou 400. */
                };

                // Called after assignment so it sees the ICMSSN102 group just set.
                TAG12_PrepararDadosICMS("ICMSSN102", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ05 - ICMSSN201
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN201. Caso o ICMSSN201 já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="modBCST">#OBRIGATÓRIO Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05.</param>
        /// <param name="pMVAST">Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05.</param>
        /// <param name="pRedBCST">Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05.</param>
        /// <param name="vBCST">#OBRIGATÓRIO Valor da BC do ICMS ST, tag vBCST do OBJ05.</param>
        /// <param name="pICMSST">#OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05.</param>
        /// <param name="vICMSST">#OBRIGATÓRIO Valor do ICMS ST, tag vICMSST do OBJ05.</param>
        /// <param name="pCredSN">#OBRIGATÓRIO Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05.</param>
        /// <param name="vCredICMSSN">#OBRIGATÓRIO Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN201(int orig, int modBCST, decimal vBCST, decimal pICMSST, decimal vICMSST, decimal pCredSN, decimal vCredICMSSN, decimal? pMVAST = null, decimal? pRedBCST = null, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Same position rule: when the argument is null or not positive,
                // Controle.ProdAtual decides the item.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // The upper bound is checked against the 1-based value, before the decrement.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Converts to a 0-based index for det.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing, so other tax groups on the item survive.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN201
                {
                    orig = orig,  /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = "201",
                    modBCST = modBCST, /* #OBRIGATÓRIO Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05. */
                    pMVAST = pMVAST.Truncar(2), /* Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05. */
                    pRedBCST = pRedBCST.Truncar(2), /* Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05. */
                    vBCST = vBCST.Truncar(2), /* #OBRIGATÓRIO Valor da BC do ICMS ST, tag vBCST do OBJ05. */
                    pICMSST = pICMSST.Truncar(2), /* #OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05. */
                    vICMSST = vICMSST.Truncar(2), /* #OBRIGATÓRIO Valor do ICMS ST, tag vICMSST do OBJ05. */
                    pCredSN = pCredSN.Truncar(2), /* #OBRIGATÓRIO Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05. */
                    vCredICMSSN = vCredICMSSN.Truncar(2) /* #OBRIGATÓRIO Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05. */
                };

                // Runs after the ICMSSN201 group replaces whatever ICMS group the item had before.
                TAG12_PrepararDadosICMS("ICMSSN201", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ05 - ICMSSN202
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN202. Caso o ICMSSN202 já exista super-poderá sobrepor os dados.
        /// <para><br />Obs: Modalidade de determinação da BC do ICMS ST devem respeitar o preenchimento de seu respectivo grupo:
        /// <br />      Grupo modBCST = 0: informar vBCST, pICMSST e vICMSST;
        /// <br />      Grupo modBCST = 4: informar vBCST, pMVAST, pICMSST e vICMSST;
        /// <br />      Grupo modBCST = 5: informar vBCST, pICMSST e vICMSST.</para>
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="CSOSN">#OBRIGATÓRIO CSOSN, tag CSOSN do OBJ05. (Deve ser igual a: 202 ou 203).</param>
        /// <param name="modBCST">#OBRIGATÓRIO Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05.</param>
        /// <param name="pMVAST">Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05.</param>
        /// <param name="pRedBCST">Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05.</param>
        /// <param name="vBCST">#OBRIGATÓRIO Valor da BC do ICMS ST, tag vBCST do OBJ05.</param>
        /// <param name="pICMSST">#OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05.</param>
        /// <param name="vICMSST">#OBRIGATÓRIO Valor do ICMS ST, tag vICMSST do OBJ05.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN202(int orig, string CSOSN, int modBCST, decimal vBCST, decimal pICMSST, decimal vICMSST, decimal? pMVAST = null, decimal? pRedBCST = null, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Falls back to the current product when no positive position is given.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // The index check comes before the CSOSN check. A bad position is reported even
                // when the code is also invalid.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }
                // Only 202 and 203 are accepted for the ICMSSN202 group. The modBCST-dependent
                // fields listed in the summary are not checked here.
                if (CSOSN != "202" && CSOSN != "203") { throw new Exception("O código CSOSN tem que ser igual a 202 ou 203 para a utilização da função ICMSSN202!"); }

                // 1-based to 0-based, done after validation so failed calls change nothing.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // The container is created only when absent, keeping existing PIS or COFINS
                    // groups.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN202
                {
                    orig = orig,  /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = CSOSN,
                    modBCST = modBCST, /* #OBRIGATÓRIO Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05. */
                    pMVAST = pMVAST.Truncar(2), /* Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05. */
                    pRedBCST = pRedBCST.Truncar(2), /* Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05. */
                    vBCST = vBCST.Truncar(2), /* #OBRIGATÓRIO Valor da BC do ICMS ST, tag vBCST do OBJ05. */
                    pICMSST = pICMSST.Truncar(2), /* #OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05. */
                    vICMSST = vICMSST.Truncar(2), /* #OBRIGATÓRIO Valor do ICMS ST, tag vICMSST do OBJ05. */
                };

                // Called after assignment with the 0-based index.
                TAG12_PrepararDadosICMS("ICMSSN202", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ05 - ICMSSN500
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN500. Caso o ICMSSN500 já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="vBCSTRet">Valor da BC do ICMS ST retido, tag vBCSTRet do OBJ05.</param>
        /// <param name="vICMSSTRet">Valor do ICMS ST retido, tag vICMSSTRet do OBJ05.</param>
        /// <param name="pST">Alíquota suportada pelo Consumidor Final, tag pST do OBJ05.</param>
        /// <param name="vICMSSubstituto">Valor do ICMS próprio do Substituto, tag vICMSSubstituto do OBJ05.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN500(int orig, decimal? vBCSTRet = null, decimal? vICMSSTRet = null, decimal? pST = null, decimal? vICMSSubstituto = null, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Same fallback to the current product for a null or non-positive position.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Rejects positions beyond the item count, on the 1-based value.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Converts to a 0-based index.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN500
                {
                    orig = orig,  /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = "500",
                    vBCSTRet = vBCSTRet.Truncar(2), /* Valor da BC do ICMS ST retido, tag vBCSTRet do OBJ05. */
                    vICMSSTRet = vICMSSTRet.Truncar(2), /* Valor do ICMS ST retido, tag vICMSSTRet do OBJ05. */
                    pST = pST.Truncar(4), /* Alíquota suportada pelo Consumidor Final, tag pST do OBJ05. */
                    vICMSSubstituto = vICMSSubstituto.Truncar(2), /* Valor do ICMS próprio do Substituto, tag vICMSSubstituto do OBJ05. */
                };

                // All retained-ST fields are optional and may reach this step as null.
                TAG12_PrepararDadosICMS("ICMSSN500", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ05 - ICMSSN900
        /// <summary>
        /// Função responsável por passar a OBJ05 referente ao ICMSSN900. Caso o ICMSSN900 já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="orig">#OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno).</param>
        /// <param name="modBC">#OBRIGATÓRIO Modalidade de determinação da Base de Cálculo: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máx. (valor); 3 - Valor da Operação, tag modBC do OBJ05.</param>
        /// <param name="vBC">#OBRIGATÓRIO Valor da BC do ICMS ST, tag vBC do OBJ05.</param>
        /// <param name="pRedBC">#OBRIGATÓRIO Percentual da redução de BC do ICMS ST, tag pRedBC do OBJ05.</param>
        /// <param name="pICMS">#OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMS do OBJ05.</param>
        /// <param name="vICMS">#OBRIGATÓRIO Valor do ICMS ST, tag vICMS do OBJ05.</param>
        /// <param name="modBCST">Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05.</param>
        /// <param name="pMVAST">Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05.</param>
        /// <param name="pRedBCST">Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05.</param>
        /// <param name="vBCST">Valor da BC do ICMS ST, tag vBCST do OBJ05.</param>
        /// <param name="pICMSST">Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05.</param>
        /// <param name="vICMSST">Valor do ICMS ST, tag vICMSST do OBJ05.</param>
        /// <param name="pCredSN">Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05.</param>
        /// <param name="vCredICMSSN">Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ05_ICMSSN900(int orig, int modBC, decimal? vBC = null, decimal? pRedBC = null, decimal? pICMS = null, decimal? vICMS = null, int? modBCST = null, decimal? pMVAST = null, decimal? pRedBCST = null, decimal? vBCST = null, decimal? pICMSST = null, decimal? vICMSST = null, decimal? pCredSN = null, decimal? vCredICMSSN = null, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();

            try
            {
                // Same position fallback rule as the other groups.
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Upper-bound check on the 1-based value.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Converts to a 0-based index.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação do ICMS
                nfe.infNFe.det[_posicaoProd.Value].imposto.ICMS = new ICMSSN900
                {
                    orig = orig,  /* #OBRIGATÓRIO Origem da mercadoria, tag orig do OBJ05. (Origem da mercadoria: 0 - Nacional; 1 - Estrangeira - Importação direta; 2 - Estrangeira - Adquirida no mercado interno). */
                    CSOSN = "900",
                    modBC = modBC, /* #OBRIGATÓRIO Modalidade de determinação da Base de Cálculo: 0 - Margem Valor Agregado (%); 1 - Pauta (Valor); 2 - Preço Tabelado Máx. (valor); 3 - Valor da Operação, tag modBC do OBJ05. */
                    vBC = vBC.Truncar(2), /* #OBRIGATÓRIO Valor da BC do ICMS ST, tag vBC do OBJ05. */
                    pRedBC = pRedBC.Truncar(2), /* #OBRIGATÓRIO Percentual da redução de BC do ICMS ST, tag pRedBC do OBJ05. */
                    pICMS = pICMS.Truncar(2), /* #OBRIGATÓRIO Alíquota do imposto do ICMS ST, tag pICMS do OBJ05. */
                    vICMS = vICMS.Truncar(2), /* #OBRIGATÓRIO Valor do ICMS ST, tag vICMS do OBJ05. */
                    modBCST = modBCST, /* Modalidade de determinação da BC do ICMS ST: 0 - Preço tabelado ou máximo sugerido; 1 - Lista Negativa (valor); 2 - Lista Positiva (valor); 3 - Lista Neutra (valor); 4 - Margem Valor Agregado (%); 5 - Pauta (valor), tag modBCST do OBJ05. */
                    pMVAST = pMVAST.Truncar(2), /* Percentual da margem de valor adicionado do ICMS ST, tag pMVAST do OBJ05. */
                    pRedBCST = pRedBCST.Truncar(2), /* Percentual da Redução de BC do ICMS ST, tag pRedBCST do OBJ05. */
                    vBCST = vBCST.Truncar(2), /* Valor da BC do ICMS ST, tag vBCST do OBJ05. */
                    pICMSST = pICMSST.Truncar(2), /* Alíquota do imposto do ICMS ST, tag pICMSST do OBJ05. */
                    vICMSST = vICMSST.Truncar(2), /* Valor do ICMS ST, tag vICMSST do OBJ05. */
                    pCredSN = pCredSN.Truncar(2), /* Alíquota aplicável de cálculo do crédito (Simples Nacional), tag pCredSN do OBJ05. */
                    vCredICMSSN = vCredICMSSN.Truncar(2), /* Valor Crédito do ICMS que pode ser aproveitado nos termos do art. 23 da LC 123 (Simples Nacional), tag vCredICMSSN do OBJ05. */
                };

                // Every value except orig and modBC may be null when this runs.
                TAG12_PrepararDadosICMS("ICMSSN900", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        // Tabela  OBJ06 - TAG Relativas ao PIS-COFINS

        #region TAG OBJ06 - COFINSAliq 
        /// <summary>
        /// Função responsável por passar a OBJ06 referente ao COFINSAliq. Caso o COFINSAliq já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="CST">#OBRIGATÓRIO CST, tag CST do OBJ09. (Deve ser igual a: 01 ou 02).</param>
        /// <param name="vBC">#OBRIGATÓRIO Valor da Base de Cálculo da COFINS, tag vBC do OBJ09.</param>
        /// <param name="pCOFINS">#OBRIGATÓRIO Alíquota da COFINS (em percentual), tag pCOFINS do OBJ09.</param>
        /// <param name="vCOFINS">#OBRIGATÓRIO Valor da COFINS, tag vCOFINS do OBJ09.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ06_COFINSAliq(string CST, decimal vBC, decimal pCOFINS, decimal vCOFINS, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Validar todos os itens da lista antes de passar adiante
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Bound check before the CST check. An out-of-range position wins over a bad CST
                // in the reported message.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }
                // Only CST 01 and 02 fit the COFINSAliq group. The comparison is on the exact
                // string, so "1" without the leading zero is rejected.
                if (CST != "01" && CST != "02") { throw new Exception("O código CST tem que ser igual a 01 ou 02 para a utilização da função COFINSAliq!"); }
         
                // 1-based to 0-based, after all validation.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Creating only when absent keeps any ICMS group set earlier on the same item.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação da cofins
                nfe.infNFe.det[_posicaoProd.Value].imposto.COFINS = new COFINSAliq
                {
                    CST = CST, /* #OBRIGATÓRIO CST, tag CST do OBJ09. */
                    vBC = vBC.Truncar(2), /* #OBRIGATÓRIO Valor da Base de Cálculo da COFINS, tag vBC do OBJ09. */
                    pCOFINS = pCOFINS.Truncar(2), /* #OBRIGATÓRIO Alíquota da COFINS (em percentual), tag pCOFINS do OBJ09. */
                    vCOFINS = vCOFINS.Truncar(2), /* #OBRIGATÓRIO Valor da COFINS, tag vCOFINS do OBJ09. */
                };

                // Replaces any prior COFINS variant on the item before preparation runs, since
                // COFINS holds one group at a time.
                TAG13_PrepararDadosCofins("COFINSAliq", _posicaoProd.Value);
  
                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ06 - COFINSQtde 
        /// <summary>
        /// Função responsável por passar a OBJ06 referente ao COFINSQtde. Caso o COFINSQtde já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="qBCProd"> #OBRIGATÓRIO Quantidade Vendida, tag qBCProd do OBJ09.</param>
        /// <param name="vAliqProd">#OBRIGATÓRIO Alíquota da COFINS (em reais), tag vAliqProd do OBJ09.</param>
        /// <param name="vCOFINS">#OBRIGATÓRIO Valor da COFINS, tag vCOFINS do OBJ09.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ06_COFINSQtde(decimal qBCProd, decimal vAliqProd, decimal vCOFINS, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Validar todos os itens da lista antes de passar adiante
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // No CST parameter here; the CST is fixed below, so only the position is
                // validated.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Converts to a 0-based index.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação da cofins
                nfe.infNFe.det[_posicaoProd.Value].imposto.COFINS = new COFINSQtde
                {
                    CST = "03",
                    qBCProd = qBCProd.Truncar(2), /* #OBRIGATÓRIO Quantidade Vendida, tag qBCProd do OBJ09. */
                    vAliqProd = vAliqProd.Truncar(2), /* #OBRIGATÓRIO Alíquota da COFINS (em reais), tag vAliqProd do OBJ09. */
                    vCOFINS = vCOFINS.Truncar(2), /* #OBRIGATÓRIO Valor da COFINS, tag vCOFINS do OBJ09. */
                };

                // The group always carries CST "03" when it reaches this step.
                TAG13_PrepararDadosCofins("COFINSQtde", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ06 - COFINSNT 
        /// <summary>
        /// Função responsável por passar a OBJ06 referente ao COFINSNT. Caso o COFINSNT já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="CST">#OBRIGATÓRIO CST, tag CST do OBJ09. (Deve ser igual a: 04 ou 05 ou 06 ou 07 ou 08 ou 09).</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ06_COFINSNT(string CST, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Validar todos os itens da lista antes de passar adiante
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Position checked first, on the 1-based value.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }
                // Accepts only the two-digit codes 04 to 09 as exact strings; "4" or " 04" fail.
                if (CST != "04" && CST != "05" && CST != "06" && CST != "07" && CST != "08" && CST != "09") { throw new Exception("O código CST tem que ser igual a 04, 05, 06, 07, 08, ou 09 para a utilização da função COFINSNT!"); }

                // Converts to a 0-based index.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação da cofins
                nfe.infNFe.det[_posicaoProd.Value].imposto.COFINS = new COFINSNT
                {
                    CST = CST /* #OBRIGATÓRIO CST, tag CST do OBJ09. */
                };

                // COFINSNT carries only the CST, so no amounts are prepared for it.
                TAG13_PrepararDadosCofins("COFINSNT", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        #region TAG OBJ06 - COFINSOutr 
        /// <summary>
        /// Função responsável por passar a OBJ06 referente ao COFINSOutr. Caso o COFINSOutr já exista super-poderá sobrepor os dados.
        /// <para><br />REGRAS DE PREENCHIMENTO DAS TAGS DE PIS e COFINS 
        /// <br />Tipo de Operação com Alíquotas por produto ou serviço referente a: 
        /// <br />- Cálculo do Imposto por Alíquota:
        /// <br />     * informar os valores dos campos qBCProd e vAliqProd para a Base de Cálculo: tag pai do grupo (PISOutr / COFINSOutr); 
        /// <br />     * informar os valores dos campos vBC e pPIS (para o PIS) ou valores dos campos vBC e pCOFINS (para o COFINS) para o Imposto: tag pai do grupo (PISOutr / COFINSOutr); 
        /// <br />     * Cálculo do Imposto por Unidade de Medida:
        /// <br />     * informar os valores dos campos qBCProd e vAliqProd para o Imposto do PIS e COFINS: tag PISOutr / COFINSOutr (vBC = 0.00, pPIS = 0.00 para o PIS, vBC = 0.00, pCOFINS = 0.00 para o COFINS).</para>
        /// </summary>
        /// <param name="CST">#OBRIGATÓRIO CST, tag CST do OBJ09. (Deve ser igual a: 49 ou 50 ou 51 ou 52 ou 53 ou 54 ou 55 ou 56 ou 60 ou 61 ou 62 ou 63 ou 64 ou 65 ou 66 ou 67 ou 70 ou 71 ou 72 ou 73 ou 74 ou 75 ou 98 ou 99).</param>
        /// <param name="vBC">Valor da Base de Cálculo da COFINS, tag vBC do OBJ09.</param>
        /// <param name="pCOFINS">Alíquota da COFINS (em percentual), tag pCOFINS do OBJ09.</param>
        /// <param name="qBCProd">Quantidade Vendida, tag qBCProd do OBJ09.</param>
        /// <param name="vAliqProd">Alíquota da COFINS (em reais), tag vAliqProd do OBJ09.</param>
        /// <param name="vCOFINS">Valor da COFINS, tag vCOFINS do OBJ09.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ06_COFINSOutr(string CST, decimal? vBC = null, decimal? pCOFINS = null, decimal? qBCProd = null, decimal? vAliqProd = null, decimal? vCOFINS = null, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Validar todos os itens da lista antes de passar adiante
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Position checked first, on the 1-based value.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }
                // The accepted codes are 49 to 56, 60 to 67, 70 to 75, 98 and 99, as exact
                // two-digit strings. Codes between these ranges, such as 57 or 76, are rejected.
                if (CST != "49" && CST != "50" && CST != "51" && CST != "52" && CST != "53" && CST != "54" && CST != "55" && CST != "56" && CST != "60" && CST != "61" && CST != "62" && CST != "63" && CST != "64" && CST != "65" && CST != "66" && CST != "67" && CST != "70" && CST != "71" && CST != "72" && CST != "73" && CST != "74" && CST != "75" && CST != "98" && CST != "99") 
                { 
                    throw new Exception("O código CST tem que ser igual a 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98 ou 99 para a utilização da função COFINSOutr!"); 
                }

                // Converts to a 0-based index after validation.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }

                // Criação da cofins
                nfe.infNFe.det[_posicaoProd.Value].imposto.COFINS = new COFINSOutr
                {
                    CST = CST, /* #OBRIGATÓRIO CST, tag CST do OBJ09. */
                    vBC = vBC == null ? 0.00M : vBC, /* Valor da Base de Cálculo da COFINS, tag vBC do OBJ09. */
                    pCOFINS = pCOFINS == null ? 0.00M : pCOFINS.Truncar(2), /* Alíquota da COFINS (em percentual), tag pCOFINS do OBJ09. */
                    qBCProd = qBCProd == null ? 0.00M : qBCProd.Truncar(2), /* Quantidade Vendida, tag qBCProd do OBJ09. */
                    vAliqProd = vAliqProd == null ? 0.00M : vAliqProd.Truncar(2), /* Alíquota da COFINS (em reais), tag vAliqProd do OBJ09. */
                    vCOFINS = vCOFINS == null ? 0.00M : vCOFINS.Truncar(2), /* Valor da COFINS, tag vCOFINS do OBJ09. */
                };

                // Null amounts have already become 0.00, so preparation receives no null values
                // for this group. This matches the rule in the summary that unused fields go as
                // 0.00.
                TAG13_PrepararDadosCofins("COFINSOutr", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion

        // Tabela  OBJ07 - TAG Relativas ao PIS-COFINS-ST

        #region TAG OBJ07 - COFINSST
        /// <summary>
        /// Função responsável por passar a OBJ07 referente ao COFINSST. Caso o COFINSST já exista super-poderá sobrepor os dados.
        /// </summary>
        /// <param name="vBC">#OBRIGATÓRIO Valor da Base de Cálculo da COFINSST, tag vBC do OBJ10.</param>
        /// <param name="pCOFINS">#OBRIGATÓRIO Alíquota da COFINSST (em percentual), tag pCOFINS do OBJ10.</param>
        /// <param name="qBCProd">#OBRIGATÓRIO Quantidade Vendida, tag qBCProd do OBJ10.</param>
        /// <param name="vAliqProd">#OBRIGATÓRIO Alíquota da COFINSST (em reais), tag vAliqProd do OBJ10.</param>
        /// <param name="vCOFINS">#OBRIGATÓRIO Valor da COFINSST, tag vCOFINS do OBJ10.</param>
        /// <param name="posicaoProd">Posição da lista de produtos, sendo o primeiro igual a 1 como no sistema. Se não informado, assume o mesmo que o EscolhendoProduto.</param>
        public void OBJ07_COFINSST(decimal vBC, decimal pCOFINS, decimal qBCProd, decimal vAliqProd, decimal vCOFINS, int? posicaoProd = null)
        {
            // Resets the result for this call.
            RetornoM = new RetornoM();

            try
            {
                // Validar todos os itens da lista antes de passar adiante
                int? _posicaoProd = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;

                // Only the position is validated; COFINSST has no CST here.
                if (_posicaoProd > nfe.infNFe.det.Count) { throw new Exception("Erro ao tentar acessar o produto. Index incorreto!"); }

                // Converts to a 0-based index.
                _posicaoProd -= 1;

                // Criação do imposto
                if (nfe.infNFe.det[_posicaoProd.Value].imposto == null)
                {
                    // Created only when missing. COFINSST is a separate property from COFINS, so
                    // both can coexist on one item.
                    nfe.infNFe.det[_posicaoProd.Value].imposto = new imposto();
                }
             
                // Criação da cofins
                nfe.infNFe.det[_posicaoProd.Value].imposto.COFINSST = new COFINSST
                {
                    vBC = vBC.Truncar(2),  /* #OBRIGATÓRIO Valor da Base de Cálculo da COFINSST, tag vBC do OBJ10. */
                    pCOFINS = pCOFINS.Truncar(2), /* #OBRIGATÓRIO Alíquota da COFINSST (em percentual), tag pCOFINS do OBJ10. */
                    qBCProd = qBCProd.Truncar(2), /* #OBRIGATÓRIO Quantidade Vendida, tag qBCProd do OBJ10. */
                    vAliqProd = vAliqProd.Truncar(2),/* #OBRIGATÓRIO Alíquota da COFINSST (em reais), tag vAliqProd do OBJ10. */
                    vCOFINS = vCOFINS.Truncar(2), /* #OBRIGATÓRIO Valor da COFINSST, tag vCOFINS do OBJ10. */
                };

                // Uses the COFINS-ST preparation step rather than the COFINS one, matching the
                // separate COFINSST property.
                TAG14_PrepararDadosCofinsST("COFINSST", _posicaoProd.Value);

                _posicaoProd = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            finally
            {
                RetornoM.Resumir();
            }
        }
        #endregion
    }
}
