/*
 * Turns the tax and total data held in the in-memory nfe object into XML text for an electronic
 * fiscal document. Five per-item methods each build one tax group (COFINS, COFINS ST, ISSQN, PIS
 * or PIS ST) for the item at posicaoProd. Each puts that group into the item's text in
 * Controle.DadosDet, in place of a marker made of Controle.CodInicio, the group name and
 * Controle.CodFim. A string argument picks which variant to write, and an unrecognised value
 * leaves the item text as it was. TAG18 builds the invoice-level total block on its own and stores
 * it in Controle.DadosTotal.
 */
using System;
using DalteLix.Fiscal.Util;
using DalteLix.Fiscal.Modelo;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        #region Privado
        /// <summary>
        /// Builds the COFINS group for one item. The cofins string must name the runtime type of
        /// imposto.COFINS, because each branch casts to that type and a mismatch throws
        /// InvalidCastException. posicaoProd indexes both nfe.infNFe.det and Controle.DadosDet, so
        /// the two lists must line up item for item; an index past either end throws.
        /// </summary>
        private void TAG13_PrepararDadosCofins(string cofins, int posicaoProd)
        {
            // The marker text this group replaces in the item's text, built from the shared
            // delimiters around the group name.
            string search = Controle.CodInicio + "COFINS" + Controle.CodFim;
            // The opening tag goes in first, and every recognised branch appends its variant plus
            // the closing </COFINS>. That way replace ends up either a complete element or empty.
            string replace = "<COFINS>";

            // Each variant writes only its own fields, in a fixed order. For example, COFINSNT
            // with a CST of 07 yields <COFINS><COFINSNT><CST>07</CST></COFINSNT></COFINS>. Decimal
            // fields pass through FuncoesApoioU.FormatoDecimalString, while CST is concatenated as
            // it stands.
            if (cofins == "COFINSAliq")
                replace += "<COFINSAliq><CST>" + ((COFINSAliq)nfe.infNFe.det[posicaoProd].imposto.COFINS).CST + "</CST><vBC>" + FuncoesApoioU.FormatoDecimalString(((COFINSAliq)nfe.infNFe.det[posicaoProd].imposto.COFINS).vBC) + "</vBC><pCOFINS>" + FuncoesApoioU.FormatoDecimalString(((COFINSAliq)nfe.infNFe.det[posicaoProd].imposto.COFINS).pCOFINS) + "</pCOFINS><vCOFINS>" + FuncoesApoioU.FormatoDecimalString(((COFINSAliq)nfe.infNFe.det[posicaoProd].imposto.COFINS).vCOFINS) + "</vCOFINS></COFINSAliq></COFINS>";
            else if (cofins == "COFINSQtde")
                replace += "<COFINSQtde><CST>" + ((COFINSQtde)nfe.infNFe.det[posicaoProd].imposto.COFINS).CST + "</CST><qBCProd>" + FuncoesApoioU.FormatoDecimalString(((COFINSQtde)nfe.infNFe.det[posicaoProd].imposto.COFINS).qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(((COFINSQtde)nfe.infNFe.det[posicaoProd].imposto.COFINS).vAliqProd) + "</vAliqProd><vCOFINS>" + FuncoesApoioU.FormatoDecimalString(((COFINSQtde)nfe.infNFe.det[posicaoProd].imposto.COFINS).vCOFINS) + "</vCOFINS></COFINSQtde></COFINS>";
            else if (cofins == "COFINSNT")
                replace += "<COFINSNT><CST>" + ((COFINSNT)nfe.infNFe.det[posicaoProd].imposto.COFINS).CST + "</CST></COFINSNT></COFINS>";
            else if (cofins == "COFINSOutr")
                replace += "<COFINSOutr><CST>" + ((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).CST + "</CST><vBC>" + FuncoesApoioU.FormatoDecimalString(((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).vBC) + "</vBC><pCOFINS>" + FuncoesApoioU.FormatoDecimalString(((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).pCOFINS) + "</pCOFINS><qBCProd>" + FuncoesApoioU.FormatoDecimalString(((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).vAliqProd) + "</vAliqProd><vCOFINS>" + FuncoesApoioU.FormatoDecimalString(((COFINSOutr)nfe.infNFe.det[posicaoProd].imposto.COFINS).vCOFINS) + "</vCOFINS></COFINSOutr></COFINS>";
            else
                replace = string.Empty;

            // An unknown variant has set replace to empty, so the item text is not touched and its
            // marker remains. Otherwise SubstituirString gets the item's text, the marker and the
            // fragment, and its result is stored back in the same slot.
            if (!string.IsNullOrEmpty(replace))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], search, replace);

            replace = null;
            search = null;
        }

        /// <summary>
        /// Builds the COFINS ST group for one item. Unlike COFINS, it has a single shape with no
        /// inner wrapper element and no CST. Its five values come straight from imposto.COFINSST,
        /// with no cast.
        /// </summary>
        private void TAG14_PrepararDadosCofinsST(string cofinsST, int posicaoProd)
        {
            // Marker for the COFINS ST group in the item's text.
            string search = Controle.CodInicio + "COFINSST" + Controle.CodFim;
            string replace = "<COFINSST>";

            // Only the exact value "COFINSST" produces output. The five fields are always written,
            // in this order, each through the decimal formatter.
            if (cofinsST == "COFINSST")
                replace += "<vBC>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.COFINSST.vBC) + "</vBC><pCOFINS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.COFINSST.pCOFINS) + "</pCOFINS><qBCProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.COFINSST.qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.COFINSST.vAliqProd) + "</vAliqProd><vCOFINS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.COFINSST.vCOFINS) + "</vCOFINS></COFINSST>";
            else
                replace = string.Empty;

            // Same guard as the other groups: an empty replace leaves the item text unchanged.
            if (!string.IsNullOrEmpty(replace))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], search, replace);

            replace = null;
            search = null;
        }
        
        /// <summary>
        /// Builds the ISSQN group for one item. The parameter, named cofinsST, carries the value
        /// "ISSQN" that selects this group. All data is read from imposto.ISSQN for the item at
        /// posicaoProd.
        /// </summary>
        private void TAG15_PrepararDadosISSQN(string cofinsST, int posicaoProd)
        {
            // Marker for the ISSQN group in the item's text.
            string search = Controle.CodInicio + "ISSQN" + Controle.CodFim;
            string replace = "<ISSQN>";

            // Some fields are optional: vDeducao, vOutro, vDescIncond and vDescCond are written
            // only when they have a value. A null cMun is left out and a null cPais is written as
            // 1058, Brazil's code. The other fields are always present, in this order. Codes such
            // as cMunFG, indISS and indIncentivo go out through ToString rather than the decimal
            // formatter.
            if (cofinsST == "ISSQN")
                replace += "<vBC>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vBC) + "</vBC><vAliq>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vAliq) + "</vAliq><vISSQN>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vISSQN) + "</vISSQN><cMunFG>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.cMunFG.ToString() +"</cMunFG><cListServ>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.cListServ + "</cListServ>" + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDeducao.HasValue ? "<vDeducao>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDeducao) + "</vDeducao>" : string.Empty) + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.vOutro.HasValue ? "<vOutro>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vOutro) + "</vOutro>" : string.Empty) + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDescIncond.HasValue ? "<vDescIncond>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDescIncond) + "</vDescIncond>" : string.Empty) + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDescCond.HasValue ? "<vDescCond>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vDescCond) + "</vDescCond>" : string.Empty) + "<vISSRet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.ISSQN.vISSRet) + "</vISSRet><indISS>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.indISS.ToString() + "</indISS><cServico>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.cServico + "</cServico>" + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.cMun.HasValue ? "<cMun>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.cMun.ToString() + "</cMun>" : string.Empty) + (nfe.infNFe.det[posicaoProd].imposto.ISSQN.cPais.HasValue ? "<cPais>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.cPais.ToString() + "</cPais>" : "<cPais>1058</cPais>") +  "<nProcesso>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.nProcesso + "</nProcesso><indIncentivo>" + nfe.infNFe.det[posicaoProd].imposto.ISSQN.indIncentivo.ToString() + "</indIncentivo></ISSQN>";
            else
                replace = string.Empty;

            // Writes the ISSQN fragment into the item's text only when the selector matched.
            if (!string.IsNullOrEmpty(replace))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], search, replace);

            replace = null;
            search = null;
        }

        /// <summary>
        /// Builds the PIS group for one item. It mirrors the COFINS method: the pis string must
        /// name the runtime type of imposto.PIS or the cast throws. The same index must be valid in
        /// both nfe.infNFe.det and Controle.DadosDet.
        /// </summary>
        private void TAG16_PrepararDadosPIS(string pis, int posicaoProd)
        {
            // Marker for the PIS group. It is built the same way as the PIS ST marker, just with a
            // shorter name between the delimiters.
            string search = Controle.CodInicio + "PIS" + Controle.CodFim;
            string replace = "<PIS>";

            // PISAliq writes CST, vBC, pPIS and vPIS. PISQtde swaps base and rate for qBCProd and
            // vAliqProd. PISNT writes only CST. PISOutr writes both the value-based and the
            // quantity-based pairs before vPIS.
            if (pis == "PISAliq")
                replace += "<PISAliq><CST>" + ((PISAliq)nfe.infNFe.det[posicaoProd].imposto.PIS).CST + "</CST><vBC>" + FuncoesApoioU.FormatoDecimalString(((PISAliq)nfe.infNFe.det[posicaoProd].imposto.PIS).vBC) + "</vBC><pPIS>" + FuncoesApoioU.FormatoDecimalString(((PISAliq)nfe.infNFe.det[posicaoProd].imposto.PIS).pPIS) + "</pPIS><vPIS>" + FuncoesApoioU.FormatoDecimalString(((PISAliq)nfe.infNFe.det[posicaoProd].imposto.PIS).vPIS) + "</vPIS></PISAliq></PIS>";
            else if (pis == "PISQtde")
                replace += "<PISQtde><CST>" + ((PISQtde)nfe.infNFe.det[posicaoProd].imposto.PIS).CST + "</CST><qBCProd>" + FuncoesApoioU.FormatoDecimalString(((PISQtde)nfe.infNFe.det[posicaoProd].imposto.PIS).qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(((PISQtde)nfe.infNFe.det[posicaoProd].imposto.PIS).vAliqProd) + "</vAliqProd><vPIS>" + FuncoesApoioU.FormatoDecimalString(((PISQtde)nfe.infNFe.det[posicaoProd].imposto.PIS).vPIS) + "</vPIS></PISQtde></PIS>";
            else if (pis == "PISNT")
                replace += "<PISNT><CST>" + ((PISNT)nfe.infNFe.det[posicaoProd].imposto.PIS).CST + "</CST></PISNT></PIS>";
            else if (pis == "PISOutr")
                replace += "<PISOutr><CST>" + ((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).CST + "</CST><vBC>" + FuncoesApoioU.FormatoDecimalString(((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).vBC) + "</vBC><pPIS>" + FuncoesApoioU.FormatoDecimalString(((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).pPIS) + "</pPIS><qBCProd>" + FuncoesApoioU.FormatoDecimalString(((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).vAliqProd) + "</vAliqProd><vPIS>" + FuncoesApoioU.FormatoDecimalString(((PISOutr)nfe.infNFe.det[posicaoProd].imposto.PIS).vPIS) + "</vPIS></PISOutr></PIS>";
            else
                replace = string.Empty;

            // An unknown variant leaves replace empty, and the item text keeps its marker.
            if (!string.IsNullOrEmpty(replace))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], search, replace);

            replace = null;
            search = null;
        }

        /// <summary>
        /// Builds the PIS ST group for one item from imposto.PISST. Like COFINS ST, it has one
        /// shape, with no inner wrapper and no CST.
        /// </summary>
        private void TAG17_PrepararDadosPISST(string pisST, int posicaoProd)
        {
            // Marker for the PIS ST group in the item's text.
            string search = Controle.CodInicio + "PISST" + Controle.CodFim;
            string replace = "<PISST>";

            // Only the exact value "PISST" produces output. The five fields are always written in
            // this fixed order.
            if (pisST == "PISST")
                replace += "<vBC>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.PISST.vBC) + "</vBC><pPIS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.PISST.pPIS) + "</pPIS><qBCProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.PISST.qBCProd) + "</qBCProd><vAliqProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.PISST.vAliqProd) + "</vAliqProd><vPIS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[posicaoProd].imposto.PISST.vPIS) + "</vPIS></PISST>";
            else
                replace = string.Empty;

            // Same guard as the other groups: nothing is written when no variant matched.
            if (!string.IsNullOrEmpty(replace))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], search, replace);

            replace = null;
            search = null;
        }

        /// <summary>
        /// Builds the invoice-level total block from nfe.infNFe.total. It does not use markers: it
        /// assigns the finished text straight to Controle.DadosTotal. The parts are appended in
        /// sequence, so the order of the steps below is the order of elements in the output.
        /// </summary>
        private void TAG18_PrepararDadosTotal()
        {
            // Plain assignment replaces whatever DadosTotal held before, so running this again
            // rebuilds the block rather than adding to it. ICMSTot is always written. Its nullable
            // members (vFCPUFDest, vICMSUFDest, vICMSUFRemet and the six mono fields) appear only
            // when they have a value. The others are always present, in the order shown.
            Controle.DadosTotal = "<total><ICMSTot><vBC>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vBC) + "</vBC><vICMS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMS) + "</vICMS><vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSDeson) + "</vICMSDeson>" + (nfe.infNFe.total.ICMSTot.vFCPUFDest.HasValue ? "<vFCPUFDest>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vFCPUFDest) + "</vFCPUFDest>" : string.Empty) + (nfe.infNFe.total.ICMSTot.vICMSUFDest.HasValue ? "<vICMSUFDest>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSUFDest) + "</vICMSUFDest>" : string.Empty) + (nfe.infNFe.total.ICMSTot.vICMSUFRemet.HasValue ? "<vICMSUFRemet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSUFRemet) + "</vICMSUFRemet>" : string.Empty) + "<vFCP>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vFCP) + "</vFCP><vBCST>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vBCST) + "</vBCST><vST>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vST) + "</vST><vFCPST>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vFCPST) + "</vFCPST><vFCPSTRet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vFCPSTRet) + "</vFCPSTRet>" + (nfe.infNFe.total.ICMSTot.qBCMono.HasValue ? "<qBCMono>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.qBCMono) + "</qBCMono>" : string.Empty) + (nfe.infNFe.total.ICMSTot.vICMSMono.HasValue ? "<vICMSMono>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSMono) + "</vICMSMono>" : string.Empty) + (nfe.infNFe.total.ICMSTot.qBCMonoReten.HasValue ? "<qBCMonoReten>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.qBCMonoReten) + "</qBCMonoReten>" : string.Empty) + (nfe.infNFe.total.ICMSTot.vICMSMonoReten.HasValue ? "<vICMSMonoReten>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSMonoReten) + "</vICMSMonoReten>" : string.Empty) + (nfe.infNFe.total.ICMSTot.qBCMonoRet.HasValue ? "<qBCMonoRet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.qBCMonoRet) + "</qBCMonoRet>" : string.Empty) + (nfe.infNFe.total.ICMSTot.vICMSMonoRet.HasValue ? "<vICMSMonoRet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vICMSMonoRet) + "</vICMSMonoRet>" : string.Empty) + "<vProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vProd) + "</vProd><vFrete>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vFrete) + "</vFrete><vSeg>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vSeg) + "</vSeg><vDesc>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vDesc) + "</vDesc><vII>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vII) + "</vII><vIPI>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vIPI) + "</vIPI><vIPIDevol>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vIPIDevol) + "</vIPIDevol><vPIS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vPIS) + "</vPIS><vCOFINS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vCOFINS) + "</vCOFINS><vOutro>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vOutro) + "</vOutro><vNF>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vNF) + "</vNF><vTotTrib>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ICMSTot.vTotTrib) + "</vTotTrib></ICMSTot>";

            // ISSQNtot is added only when that object exists, and each of its children is
            // optional. The decimal fields and cRegTrib need HasValue, and dCompet needs to pass
            // ValidacoesU.EhStrValida. For example, with only vServ set to 100, the result is
            // <ISSQNtot> holding a single <vServ> with the formatted 100. With every field empty,
            // the bare <ISSQNtot></ISSQNtot> pair is still written.
            if (nfe.infNFe.total.ISSQNtot != null)
                Controle.DadosTotal += "<ISSQNtot>" + (nfe.infNFe.total.ISSQNtot.vServ.HasValue ? "<vServ>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vServ) + "</vServ>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vBC.HasValue ? "<vBC>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vBC) + "</vBC>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vISS.HasValue ? "<vISS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vISS) + "</vISS>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vPIS.HasValue ? "<vPIS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vPIS) + "</vPIS>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vCOFINS.HasValue ? "<vCOFINS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vCOFINS) + "</vCOFINS>" : string.Empty) + (ValidacoesU.EhStrValida(nfe.infNFe.total.ISSQNtot.dCompet) ? "<dCompet>" + nfe.infNFe.total.ISSQNtot.dCompet + "</dCompet>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vDeducao.HasValue ? "<vDeducao>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vDeducao) + "</vDeducao>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vOutro.HasValue ? "<vOutro>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vOutro) + "</vOutro>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vDescIncond.HasValue ? "<vDescIncond>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vDescIncond) + "</vDescIncond>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vDescCond.HasValue ? "<vDescCond>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vDescCond) + "</vDescCond>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.vISSRet.HasValue ? "<vISSRet>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.ISSQNtot.vISSRet) + "</vISSRet>" : string.Empty) + (nfe.infNFe.total.ISSQNtot.cRegTrib.HasValue ? "<cRegTrib>" + nfe.infNFe.total.ISSQNtot.cRegTrib.ToString() + "</cRegTrib>" : string.Empty) + "</ISSQNtot>";

            // retTrib follows the same pattern: it is added only when the object exists, and each
            // of its seven values appears only when it has one.
            if (nfe.infNFe.total.retTrib != null)
                Controle.DadosTotal += "<retTrib>" + (nfe.infNFe.total.retTrib.vRetPIS.HasValue ? "<vRetPIS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vRetPIS) + "</vRetPIS>" : string.Empty) + (nfe.infNFe.total.retTrib.vRetCOFINS.HasValue ? "<vRetCOFINS>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vRetCOFINS) + "</vRetCOFINS>" : string.Empty) + (nfe.infNFe.total.retTrib.vRetCSLL.HasValue ? "<vRetCSLL>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vRetCSLL) + "</vRetCSLL>" : string.Empty) + (nfe.infNFe.total.retTrib.vBCIRRF.HasValue ? "<vBCIRRF>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vBCIRRF) + "</vBCIRRF>" : string.Empty) + (nfe.infNFe.total.retTrib.vIRRF.HasValue ? "<vIRRF>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vIRRF) + "</vIRRF>" : string.Empty) + (nfe.infNFe.total.retTrib.vBCRetPrev.HasValue ? "<vBCRetPrev>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vBCRetPrev) + "</vBCRetPrev>" : string.Empty) + (nfe.infNFe.total.retTrib.vRetPrev.HasValue ? "<vRetPrev>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.total.retTrib.vRetPrev) + "</vRetPrev>" : string.Empty) + "</retTrib>";

            // The closing tag must be appended last, after the optional ISSQNtot and retTrib
            // blocks, so that they end up inside <total>.
            Controle.DadosTotal += "</total>";
        }
        #endregion
    }
}
