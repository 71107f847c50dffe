/*
 * Reads the totals section of a fiscal document's XML text and forwards the values, in up to three
 * groups, to the OBJ11 methods. The ICMSTot block is required: its text is extracted first, each
 * child tag is read from that text alone, and the values go to OBJ11_ICMSTot. The ISSQNtot and
 * retTrib blocks are optional, and each is forwarded to OBJ11_2_ISSQNtot or OBJ11_3_RetTrib only
 * when its text is present. Two conventions apply throughout: the twenty core ICMSTot amounts fall
 * back to 0.00, while every other field stays null unless its tag holds a number.
 */
using System;
using DalteLix.Fiscal.Util;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Takes the whole XML as a string and returns nothing; its results reach other code only
        /// through the OBJ11 calls. When ICMSTot is present, OBJ11_ICMSTot is always called before
        /// either optional group.
        /// </summary>
        private void XML06_NFeXml_Prog_PreencherDadosPorTagICMSTot(string xmlCons)
        {
            // Holds the raw text of the most recently read tag; it is overwritten before each
            // conversion, so it never carries a value from one field to the next.
            string sAux = string.Empty;
            // These amounts are always sent to OBJ11_ICMSTot as plain decimals, so a missing tag
            // and a real zero both arrive as 0.00.
            decimal vBC, vICMS, vICMSDeson, vFCP, vBCST, vST, vFCPST, vFCPSTRet,
                    vProd, vFrete, vSeg, vDesc, vII, vIPI, vIPIDevol, vPIS, vCOFINS, vOutro, vNF, vTotTrib;
            // Left null when the tag is absent or not numeric, so OBJ11_ICMSTot can tell "not
            // informed" apart from an actual 0.00.
            decimal? vFCPUFDest = null, vICMSUFDest = null, vICMSUFRemet = null,
                    qBCMono = null, vICMSMono = null, qBCMonoReten = null, vICMSMonoReten = null,
                    qBCMonoRet = null, vICMSMonoRet = null;

            // Searches the full document once. Every later ICMSTot lookup searches only this
            // extracted text, so a same-named child such as vBC inside ISSQNtot cannot be picked
            // up here.
            string strTagICMSTot = FuncoesApoioU.ProcurarValorTag(xmlCons, "ICMSTot");
            // A null or empty block aborts before any OBJ11 call, so none of the three groups is
            // forwarded for that XML.
            if (string.IsNullOrEmpty(strTagICMSTot)) throw new Exception("Não foi encontrado a tag ICMSTot");

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vBC");
            // Pattern for all twenty core fields: the text is converted only when EhNum accepts it
            // as a decimal; otherwise the field becomes 0.00. For example, an absent vBC, or one
            // whose text EhNum rejects, reaches OBJ11_ICMSTot as 0.00.
            vBC = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMS");
            vICMS = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSDeson");
            vICMSDeson = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vFCP");
            vFCP = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vBCST");
            vBCST = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vST");
            vST = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vFCPST");
            vFCPST = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vFCPSTRet");
            vFCPSTRet = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vProd");
            vProd = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vFrete");
            vFrete = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vSeg");
            vSeg = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vDesc");
            vDesc = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vII");
            vII = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vIPI");
            vIPI = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vIPIDevol");
            vIPIDevol = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vPIS");
            vPIS = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vCOFINS");
            vCOFINS = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vOutro");
            vOutro = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vNF");
            // vNF is taken exactly as written in the XML; nothing here recomputes it from vProd,
            // vFrete, vDesc or the other parts, or checks it against them.
            vNF = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;

            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vTotTrib");
            vTotTrib = ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal) ? ConversoesU.ParaDec(sAux) : 0.00M;
            //vFCPUFDest/vICMSUFDest/vICMSUFRemet
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vFCPUFDest");
            // Unlike the fields above, these three have no 0.00 fallback; a non-numeric or missing
            // tag leaves them null.
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vFCPUFDest = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSUFDest");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vICMSUFDest = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSUFRemet");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vICMSUFRemet = ConversoesU.ParaDec(sAux);
            //qBCMono/vICMSMono/qBCMonoReten/vICMSMonoReten/qBCMonoRet/vICMSMonoRet
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "qBCMono");
            // Each of the six quantity and amount fields for this group is read independently, so
            // any subset of them can be null.
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) qBCMono = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSMono");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vICMSMono = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "qBCMonoReten");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) qBCMonoReten = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSMonoReten");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vICMSMonoReten = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "qBCMonoRet");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) qBCMonoRet = ConversoesU.ParaDec(sAux);
            sAux = FuncoesApoioU.ProcurarValorTag(strTagICMSTot, "vICMSMonoRet");
            if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vICMSMonoRet = ConversoesU.ParaDec(sAux);

            // All arguments are positional and mostly share the decimal or decimal? type.
            // Reordering them would still compile while sending values into the wrong parameters,
            // so this list must match OBJ11_ICMSTot's signature exactly.
            OBJ11_ICMSTot(vBC, vICMS, vICMSDeson, vFCP, vBCST, vST, vFCPST, vFCPSTRet,
                        vProd, vFrete, vSeg, vDesc, vII, vIPI, vIPIDevol, vPIS, vCOFINS, vOutro, vNF, vTotTrib,
                         vFCPUFDest, vICMSUFDest, vICMSUFRemet,
                         qBCMono, vICMSMono, qBCMonoReten, vICMSMonoReten,
                        qBCMonoRet, vICMSMonoRet);

            vBC = vICMS = vICMSDeson = vFCP = vBCST = vST = vFCPST = vFCPSTRet = vProd = vFrete = vSeg = vDesc = vII = vIPI = vIPIDevol = vPIS = vCOFINS = vOutro = vNF = vTotTrib = 0.00M;
            vFCPUFDest = vICMSUFDest = vICMSUFRemet = null;
            vICMSMonoRet = qBCMonoRet = vICMSMonoReten = qBCMonoReten = vICMSMono = qBCMono = null;
            //ISSQNtot
            string strTagISSQNTot = FuncoesApoioU.ProcurarValorTag(xmlCons, "ISSQNtot");
            // The lookup runs against the whole document, not the ICMSTot text. When EhStrValida
            // rejects the result, the whole block is skipped and OBJ11_2_ISSQNtot is never called.
            if (ValidacoesU.EhStrValida(strTagISSQNTot))
            {
                // dCompet is not nullable and has no numeric-style guard, so whatever ParaData
                // returns for the tag's text, even when the tag is empty, is passed straight to
                // OBJ11_2_ISSQNtot.
                DateTime dCompet;
                // The _2 suffixes keep these apart from the ICMSTot locals of the same tag names.
                // vBC, vPIS, vCOFINS and vOutro here are searched only inside the ISSQNtot text.
                decimal? vServ = null, vBC_2 = null, vISS = null, vPIS_2 = null, vCOFINS_2 = null, vDeducao = null,
                        vOutro_2 = null, vDescIncond = null, vDescCond = null, vISSRet = null;
                int? cRegTrib = null;

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "dCompet");
                // No EhNum or EhStrValida check runs before this conversion, so an empty or
                // malformed dCompet depends entirely on how ParaData handles it.
                dCompet = ConversoesU.ParaData(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vServ");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vServ = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vBC");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vBC_2 = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vISS");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vISS = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vPIS");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vPIS_2 = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vCOFINS");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vCOFINS_2 = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vDeducao");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vDeducao = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vOutro");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vOutro_2 = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vDescIncond");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vDescIncond = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vDescCond");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vDescCond = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "vISSRet");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vISSRet = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagISSQNTot, "cRegTrib");
                // This is the only field in the method checked and converted as an integer rather
                // than a decimal.
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Inteiro)) cRegTrib = ConversoesU.ParaInt(sAux);

                // Runs at most once per call, and only after all eleven optional values and
                // dCompet have been read.
                OBJ11_2_ISSQNtot(dCompet, vServ, vBC_2, vISS, vPIS_2, vCOFINS_2, vDeducao,
                                vOutro_2, vDescIncond, vDescCond, vISSRet, cRegTrib);

                (vServ, vBC_2, vISS, vPIS_2, vCOFINS_2, vDeducao, vOutro_2, vDescIncond, vDescCond, vISSRet, cRegTrib) = (null, null, null, null, null, null, null, null, null, null, null);
            }
            //retTrib
            string strTagRetTrib = FuncoesApoioU.ProcurarValorTag(xmlCons, "retTrib");
            // Follows the same rule as ISSQNtot. The block is searched in the whole document, and
            // OBJ11_3_RetTrib is called only when EhStrValida accepts the extracted text.
            if (ValidacoesU.EhStrValida(strTagRetTrib))
            {
                // All seven retention fields are nullable with no zero fallback, so
                // OBJ11_3_RetTrib receives null for every tag that is missing or not numeric.
                decimal? vRetPIS = null, vRetCOFINS = null, vRetCSLL = null,
                        vBCIRRF = null, vIRRF = null, vBCRetPrev = null, vRetPrev = null;

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vRetPIS");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vRetPIS = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vRetCOFINS");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vRetCOFINS = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vRetCSLL");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vRetCSLL = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vBCIRRF");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vBCIRRF = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vIRRF");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vIRRF = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vBCRetPrev");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vBCRetPrev = ConversoesU.ParaDec(sAux);

                sAux = FuncoesApoioU.ProcurarValorTag(strTagRetTrib, "vRetPrev");
                if (ValidacoesU.EhNum(sAux, EnumeradoresU.TipoConversao.Decimal)) vRetPrev = ConversoesU.ParaDec(sAux);

                // Argument order must match OBJ11_3_RetTrib's parameters, because all seven
                // arguments are decimal? and a swap would compile unnoticed.
                OBJ11_3_RetTrib(vRetPIS, vRetCOFINS, vRetCSLL, vBCIRRF, vIRRF, vBCRetPrev, vRetPrev);

                (vRetPIS, vRetCOFINS, vRetCSLL, vBCIRRF, vIRRF, vBCRetPrev, vRetPrev) = (null, null, null, null, null, null, null);
            }

            // Clears the three extracted block strings at the end of the method. This does not
            // affect anything already passed to the OBJ11 calls.
            strTagRetTrib = null; strTagISSQNTot = null; strTagICMSTot = null;
        }
    }
}
