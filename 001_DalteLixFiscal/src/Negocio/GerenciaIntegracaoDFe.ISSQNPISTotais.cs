/*
 * Fills in the tax groups of one item of the document held in nfe (ISSQN, PIS and PIS ST) and sets
 * its ICMSTot totals, either from caller values or, in the private variant, by summing over the
 * items. Each public item method picks an item from posicaoProd, or from Controle.ProdAtual when
 * that is null or not positive. It turns that 1-based position into an index into nfe.infNFe.det,
 * creates the item's imposto if it is missing, and replaces one group in it. It then calls the
 * matching TAG15 to TAG18 preparer. Failures inside the try are not thrown: every method starts a
 * new RetornoM, sets code 1 or -1 with the exception text, and calls Resumir, so callers must read
 * RetornoM after each call.
 */
using DalteLix.Fiscal.Integrador;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.Linq;


namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Stores an ISSQN group on the chosen item, replacing any earlier one, so a second call on
        /// the same item keeps only the second set of values. Every monetary value, required or
        /// optional, goes through Truncar with 2. Codes and indicators such as cMunFG, indISS and
        /// indIncentivo are stored as given, with no range check.
        /// </summary>
        public void OBJ08_ISSQN(decimal vBC, decimal vAliq, decimal vISSQN, long cMunFG, string cListServ, int indISS, string cServico, string nProcesso, int indIncentivo, decimal? vDeducao = null,
            decimal? vOutro = null, decimal? vDescIncond = null, decimal? vDescCond = null, decimal? vISSRet = null, long? cMun = null, int? cPais = null, int? posicaoProd = null)
        {
            // A fresh RetornoM per call means a result from an earlier call never survives into
            // this one, even when this call fails.
            RetornoM = new RetornoM();
            try
            {
                // posicaoProd is used only when it is set and above zero; null, 0 or a negative
                // value fall back to Controle.ProdAtual. For example, posicaoProd 3 selects the
                // third item, which becomes index 2 below.
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                // Only the upper bound is checked: a position equal to Count is accepted and
                // becomes the last index, while Count + 1 throws here. Positions of 0 or below are
                // not rejected by this check.
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // Converts the 1-based position to the 0-based index used both for det and for the
                // preparer call.
                p = p - 1;

                // Creating imposto only when it is missing keeps groups already stored on the
                // item, such as ICMS or PIS from earlier calls; only the ISSQN property is
                // replaced below.
                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                nfe.infNFe.det[p.Value].imposto.ISSQN = new ISSQN()
                {
                    vBC = vBC.Truncar(2),
                    vAliq = vAliq.Truncar(2),
                    vISSQN = vISSQN.Truncar(2),
                    cMunFG = cMunFG,
                    cListServ = cListServ,
                    vDeducao = vDeducao.Truncar(2),
                    vOutro = vOutro.Truncar(2),
                    vDescIncond = vDescIncond.Truncar(2),
                    vDescCond = vDescCond.Truncar(2),
                    vISSRet = vISSRet.Truncar(2),
                    indISS = indISS,
                    cServico = cServico,
                    cMun = cMun,
                    cPais = cPais,
                    nProcesso = nProcesso,
                    indIncentivo = indIncentivo,
                };

                // Runs only after the new ISSQN object is attached to the item and receives the
                // 0-based index, not the 1-based position. If it throws, the group stays attached
                // while RetornoM reports -1.
                TAG15_PrepararDadosISSQN("ISSQN", p.Value);

                p = null;
                // On success the code is "1" and Retorno is empty; every method in this class sets
                // the same four values.
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                // Descricao and MensagemResumo carry only the message, while Retorno carries
                // ex.ToString(), which includes the exception type and stack trace.
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            // Runs on both the success and the failure path, after Codigo and the texts are set.
            RetornoM.Resumir();
        }
        /// <summary>
        /// Stores a PISAliq group for CST 01 or 02. All four OBJ09 methods assign the same
        /// imposto.PIS property, so this replaces whichever PIS group the item had before.
        /// </summary>
        public void OBJ09_PISAliq(string CST, decimal vBC, decimal pPIS, decimal vPIS, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // CST is compared as an exact string, so "1" or " 01" is rejected. The check comes
                // before anything is written, so a rejected CST leaves the item untouched.
                if (CST != "01" && CST != "02") throw new Exception("O código CST tem que ser igual a 01 ou 02 para a utilização da função PISAliq!");
                p = p - 1;

                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                nfe.infNFe.det[p.Value].imposto.PIS = new PISAliq()
                {
                    CST = CST,
                    vBC = vBC.Truncar(2),
                    pPIS = pPIS.Truncar(2),
                    vPIS = vPIS.Truncar(2)
                };

                // Passes "PISAliq" as the group name; the other PIS methods pass their own names
                // to the same preparer.
                TAG16_PrepararDadosPIS("PISAliq", p.Value);

                p = null;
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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Takes no CST parameter and does no CST check: the stored group always gets CST "03".
        /// qBCProd and vAliqProd go through Truncar with 2 here, whereas OBJ10_PISST uses 4 for the
        /// same fields.
        /// </summary>
        public void OBJ09_PISQtde(decimal qBCProd, decimal vAliqProd, decimal vPIS, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                p = p - 1;

                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                nfe.infNFe.det[p.Value].imposto.PIS = new PISQtde()
                {
                    CST = "03",
                    qBCProd = qBCProd.Truncar(2),
                    vAliqProd = vAliqProd.Truncar(2),
                    vPIS = vPIS.Truncar(2),
                };

                TAG16_PrepararDadosPIS("PISQtde", p.Value);

                p = null;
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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Stores a PISNT group that carries only the CST; no base, rate or value is set on it.
        /// </summary>
        public void OBJ09_PISNT(string CST, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // Accepts exactly the two-digit strings 04 to 09; any other value throws before
                // the item is touched.
                if (CST != "04" && CST != "05" && CST != "06" && CST != "07" && CST != "08" && CST != "09") throw new Exception("O código CST tem que ser igual a 04, 05, 06, 07, 08 ou 09 para a utilização da função PISNT!");
                p = p - 1;

                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                nfe.infNFe.det[p.Value].imposto.PIS = new PISNT()
                {
                    CST = CST
                };

                TAG16_PrepararDadosPIS("PISNT", p.Value);

                p = null;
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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Stores a PISOutr group carrying both the base and percentage pair and the quantity and
        /// rate pair, each through Truncar with 2. Its CST list does not overlap those of
        /// OBJ09_PISAliq and OBJ09_PISNT or the fixed 03 of OBJ09_PISQtde.
        /// </summary>
        public void OBJ09_PISOutr(string CST, decimal vBC, decimal pPIS, decimal qBCProd, decimal vAliqProd, decimal vPIS, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                // Allowed values are 49 to 56, 60 to 67, 70 to 75, 98 and 99; codes in the gaps,
                // such as 57 or 76, are rejected.
                if (CST != "49" && CST != "50" && CST != "51" && CST != "52" && CST != "53" && CST != "54" && CST != "55" && CST != "56"
                    && CST != "60" && CST != "61" && CST != "62" && CST != "63" && CST != "64" && CST != "65" && CST != "66" && CST != "67"
                    && CST != "70" && CST != "71" && CST != "72" && CST != "73" && CST != "74" && CST != "75" && CST != "98" && CST != "99")
                    throw new Exception("O código CST tem que ser igual a 49, 50, 51, 52, 53, 54, 55, 56, 60, 61, 62, 63, 64, 65, 66, 67, 70, 71, 72, 73, 74, 75, 98 ou 99 para a utilização da função PISOutr!");
                p = p - 1;

                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                // Both pairs are stored even when one of them is zero; nothing here checks which
                // pair the caller meant to use.
                nfe.infNFe.det[p.Value].imposto.PIS = new PISOutr()
                {
                    CST = CST,
                    vBC = vBC.Truncar(2),
                    pPIS = pPIS.Truncar(2),
                    qBCProd = qBCProd.Truncar(2),
                    vAliqProd = vAliqProd.Truncar(2),
                    vPIS = vPIS.Truncar(2)
                };

                TAG16_PrepararDadosPIS("PISOutr", p.Value);

                p = null;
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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Writes imposto.PISST, a property separate from imposto.PIS, so it sits beside any group
        /// set by the OBJ09 methods instead of replacing it. It takes no CST and performs no CST
        /// check.
        /// </summary>
        public void OBJ10_PISST(decimal vBC, decimal pPIS, decimal qBCProd, decimal vAliqProd, decimal vPIS, int? posicaoProd = null)
        {
            RetornoM = new RetornoM();
            try
            {
                int? p = (posicaoProd != null && posicaoProd > 0) ? posicaoProd : Controle.ProdAtual;
                if (p > nfe.infNFe.det.Count) throw new Exception("Erro ao tentar acessar o produto. Index incorreto!");
                p = p - 1;

                if (nfe.infNFe.det[p.Value].imposto == null) nfe.infNFe.det[p.Value].imposto = new imposto();

                nfe.infNFe.det[p.Value].imposto.PISST = new PISST()
                {
                    vBC = vBC.Truncar(2),
                    pPIS = pPIS.Truncar(2),
                    qBCProd = qBCProd.Truncar(4),
                    vAliqProd = vAliqProd.Truncar(4),
                    vPIS = vPIS.Truncar(2),
                };

                // Uses its own preparer, TAG17, with the group name "PISST".
                TAG17_PrepararDadosPISST("PISST", p.Value);

                p = null;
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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Builds the totals from the items instead of taking them from the caller. Only vProd,
        /// vDesc, vTotTrib, vBC, vICMS, vBCST and vST are summed. Every other total, including vPIS, vCOFINS,
        /// vIPI and vFrete, stays zero. Any failure, for example an item without imposto or ICMS,
        /// is caught and reported as -1.
        /// </summary>
        private void OBJ11_ICMSTot_Totalizar()
        {
            RetornoM = new RetornoM();
            try
            {
                // All totals start at zero so that the += steps and the final vNF formula work on
                // defined values. Nullable fields such as vICMSDeson are set to 0 rather than left
                // null.
                ICMSTot icmsTot = new ICMSTot()
                {
                    vBC = 0,
                    vICMS = 0
                };

                icmsTot.vICMSDeson = 0;
                icmsTot.vFCPUFDest = 0;
                icmsTot.vICMSUFDest = 0;
                icmsTot.vICMSUFRemet = 0;
                icmsTot.vFCP = 0;
                icmsTot.vBCST = 0;
                icmsTot.vST = 0;
                icmsTot.vFCPST = 0;
                icmsTot.vFCPSTRet = 0;
                icmsTot.qBCMono = 0;
                icmsTot.vICMSMono = 0;
                icmsTot.qBCMonoReten = 0;
                icmsTot.vICMSMonoReten = 0;
                icmsTot.qBCMonoRet = 0;
                icmsTot.vICMSMonoRet = 0;
                icmsTot.vFrete = 0;
                icmsTot.vSeg = 0;
                icmsTot.vII = 0;
                icmsTot.vIPI = 0;
                icmsTot.vPIS = 0;
                icmsTot.vIPIDevol = 0;
                icmsTot.vCOFINS = 0;
                icmsTot.vOutro = 0;
                icmsTot.vNF = 0;

                // prod.vProd is summed directly, while vDesc and vTotTrib use GetValueOrDefault,
                // so an item with no discount or no vTotTrib adds 0 instead of failing.
                icmsTot.vProd = nfe.infNFe.det.Sum(p => p.prod.vProd);
                icmsTot.vDesc = nfe.infNFe.det.Sum(p => p.prod.vDesc.GetValueOrDefault());
                icmsTot.vTotTrib = nfe.infNFe.det.Sum(p => p.imposto.vTotTrib.GetValueOrDefault());

                // Each item adds according to the exact runtime type of its ICMS group. GetType()
                // == typeof matches only that class, not a derived one, and a type with no branch
                // adds nothing. Example: an ICMS00 item with vBC 100.00 and vICMS 18.00 plus an
                // ICMS51 item with vBC 50.00 give vBC 150.00 and vICMS 18.00.
                foreach (var det in nfe.infNFe.det)
                {
                    if (det.imposto.ICMS.GetType() == typeof(ICMS00))
                    {
                        icmsTot.vBC += ((ICMS00)det.imposto.ICMS).vBC;
                        icmsTot.vICMS += ((ICMS00)det.imposto.ICMS).vICMS;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS10))
                    {
                        icmsTot.vBC += ((ICMS10)det.imposto.ICMS).vBC;
                        icmsTot.vICMS += ((ICMS10)det.imposto.ICMS).vICMS;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS20))
                    {
                        // The ICMS20 base is nullable and read with .Value, so a null base throws
                        // and aborts the whole totalization instead of counting as zero.
                        icmsTot.vBC += ((ICMS20)det.imposto.ICMS).vBC.Value;
                        icmsTot.vICMS += ((ICMS20)det.imposto.ICMS).vICMS;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS30))
                    {
                        // For ICMS30 the ST base and ST value are added into the vBCST and
                        // vST totals.
                        icmsTot.vBCST += ((ICMS30)det.imposto.ICMS).vBCST;
                        icmsTot.vST += ((ICMS30)det.imposto.ICMS).vICMSST;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS40))
                    {
                        // ICMS40 adds zero to both totals. ICMS60, every ICMSSN type and ICMSST
                        // below do the same, so they reach vNF only through vProd and vDesc.
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS51))
                    {
                        // As with ICMS20, .Value on a null base throws. ICMS51 adds its base to
                        // vBC but nothing to vICMS.
                        icmsTot.vBC += ((ICMS51)det.imposto.ICMS).vBC.Value;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS60))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS70))
                    {
                        // ICMS70 adds its own base and ICMS, as ICMS00 and ICMS10 do. Its ST
                        // fields are not read, since vBCST and vST grow only in the ICMS30 branch.
                        icmsTot.vBC += ((ICMS70)det.imposto.ICMS).vBC;
                        icmsTot.vICMS += ((ICMS70)det.imposto.ICMS).vICMS;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMS90))
                    {
                        // ICMS90 contributes its base to vBC but nothing to vICMS.
                        icmsTot.vBC += ((ICMS90)det.imposto.ICMS).vBC;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN101))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN102))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN201))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN202))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN500))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSSN900))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSPart))
                    {
                        // ICMSPart adds its base and ICMS in the same way as ICMS00.
                        icmsTot.vBC += ((ICMSPart)det.imposto.ICMS).vBC;
                        icmsTot.vICMS += ((ICMSPart)det.imposto.ICMS).vICMS;
                    }
                    else if (det.imposto.ICMS.GetType() == typeof(ICMSST))
                    {
                        icmsTot.vBC += 0;
                        icmsTot.vICMS += 0;
                    }
                }

                // Every term other than vProd, vDesc and vST is still zero here, so this reduces to
                // vProd - vDesc + vST. For example, items of 100.00 and 50.00 with a 10.00 discount and no ST give
                // vNF 140.00.
                icmsTot.vNF = icmsTot.vProd - icmsTot.vDesc - icmsTot.vICMSDeson.GetValueOrDefault() + icmsTot.vST + icmsTot.vFCPST + icmsTot.vFrete + icmsTot.vSeg + icmsTot.vOutro + icmsTot.vII + icmsTot.vIPI + icmsTot.vIPIDevol.GetValueOrDefault();

                // total is replaced with an object holding only ICMSTot, so any other content of
                // an earlier total is discarded. Because this assignment comes after all the sums,
                // a failure above leaves the earlier total in place.
                nfe.infNFe.total = new total()
                {
                    ICMSTot = icmsTot
                };

                // Called without an index, after the new total is in place, since the total covers
                // the whole document rather than one item.
                TAG18_PrepararDadosTotal();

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
            RetornoM.Resumir();
        }
        /// <summary>
        /// Stores the totals as supplied instead of summing the items as OBJ11_ICMSTot_Totalizar
        /// does. vNF and the other values are not checked against the items or against each other.
        /// Each value, including the quantity fields qBCMono, qBCMonoReten and qBCMonoRet, goes
        /// through Truncar with 2.
        /// </summary>
        public void OBJ11_ICMSTot(decimal vBC, decimal vICMS, decimal vICMSDeson, decimal vFCP, decimal vBCST, decimal vST, decimal vFCPST, decimal vFCPSTRet, decimal vProd,
                decimal vFrete, decimal vSeg, decimal vDesc, decimal vII, decimal vIPI, decimal vIPIDevol, decimal vPIS, decimal vCOFINS, decimal vOutro, decimal vNF, decimal vTotTrib,
                decimal? vFCPUFDest = null, decimal? vICMSUFDest = null, decimal? vICMSUFRemet = null, decimal? qBCMono = null, decimal? vICMSMono = null, decimal? qBCMonoReten = null,
                decimal? vICMSMonoReten = null, decimal? qBCMonoRet = null, decimal? vICMSMonoRet = null)
        {
            RetornoM = new RetornoM();
            try
            {
                // Optional parameters default to null and go through the nullable Truncar form,
                // whereas the summing path sets the same fields to 0.
                ICMSTot icmsTot = new ICMSTot()
                {
                    vBC = vBC.Truncar(2),
                    vICMS = vICMS.Truncar(2),
                    vICMSDeson = vICMSDeson.Truncar(2),
                    vFCPUFDest = vFCPUFDest.Truncar(2),
                    vICMSUFDest = vICMSUFDest.Truncar(2),
                    vICMSUFRemet = vICMSUFRemet.Truncar(2),
                    vFCP = vFCP.Truncar(2),
                    vBCST = vBCST.Truncar(2),
                    vST = vST.Truncar(2),
                    vFCPST = vFCPST.Truncar(2),
                    vFCPSTRet = vFCPSTRet.Truncar(2),
                    qBCMono = qBCMono.Truncar(2),
                    vICMSMono = vICMSMono.Truncar(2),
                    qBCMonoReten = qBCMonoReten.Truncar(2),
                    vICMSMonoReten = vICMSMonoReten.Truncar(2),
                    qBCMonoRet = qBCMonoRet.Truncar(2),
                    vICMSMonoRet = vICMSMonoRet.Truncar(2),
                    vProd = vProd.Truncar(2),
                    vFrete = vFrete.Truncar(2),
                    vSeg = vSeg.Truncar(2),
                    vDesc = vDesc.Truncar(2),
                    vII = vII.Truncar(2),
                    vIPI = vIPI.Truncar(2),
                    vIPIDevol = vIPIDevol.Truncar(2),
                    vPIS = vPIS.Truncar(2),
                    vCOFINS = vCOFINS.Truncar(2),
                    vOutro = vOutro.Truncar(2),
                    vNF = vNF.Truncar(2),
                    vTotTrib = vTotTrib.Truncar(2)
                };

                // As in the summing path, the whole total is replaced, and only if building
                // icmsTot did not throw.
                nfe.infNFe.total = new total()
                {
                    ICMSTot = icmsTot
                };

                TAG18_PrepararDadosTotal();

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
            RetornoM.Resumir();
        }
    }
}
