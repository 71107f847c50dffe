/*
 * Renders the ICMS tax group of one invoice item as XML text and puts it into that item's prepared
 * detail text. The caller passes a variant name and an item index. The method reads the tax object
 * from nfe.infNFe.det at that index and casts it to the class matching the name. It concatenates
 * that object's fields into nested elements and swaps the fragment in for an "ICMS" placeholder in
 * Controle.DadosDet at the same index. Both collections must already be filled and indexed in
 * step, and the placeholder must already sit in the entry, before this runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using MemoryStream = System.IO.MemoryStream;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Each branch reads the item's ICMS object through a cast to the class named by icms, so
        /// the string and the runtime type must agree; a mismatch throws InvalidCastException
        /// before anything is written. A posicaoProd outside either collection throws from the
        /// indexer. The comparisons use string ==, which is ordinal and case-sensitive, so "icms00"
        /// or a null icms matches no branch.
        /// </summary>
        private void TAG12_PrepararDadosICMS(string icms, int posicaoProd)
        {

            // The placeholder is Controle.CodInicio, the literal ICMS and Controle.CodFim joined
            // together. The detail text is searched for exactly this string, so any change to
            // those delimiters must match how the placeholder was first written into
            // Controle.DadosDet.
            string tag = Controle.CodInicio + "ICMS" + Controle.CodFim;
            // The outer <ICMS> element is opened once here, shared by every branch. Each branch
            // appends its own inner element and must end with both its own closing tag and
            // </ICMS>. A new variant added without the trailing </ICMS> would leave the item XML
            // unbalanced.
            string valor = "<ICMS>";

            // Every field of this variant is written unconditionally: orig and modBC through
            // ToString, CST inserted as is, and the three amounts through
            // FuncoesApoioU.FormatoDecimalString. No null checks guard these reads.
            if (icms == "ICMS00")
            {
                // Element order in the output is exactly the order of concatenation here. Moving a
                // piece of the expression changes the order of the child elements in the emitted
                // XML.
                valor += "<ICMS00><orig>" + ((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                    + ((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC><vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC><pICMS>"
                    + FuncoesApoioU.FormatoDecimalString(((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS><vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS00)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS></ICMS00></ICMS>";
            }
            else if (icms == "ICMS02")
            {
                // qBCMono is the one optional element in this variant. When it is null the whole
                // <qBCMono> element, tags included, is left out rather than emitted empty.
                // adRemICMS and vICMSMono are always written.
                valor += "<ICMS02><orig>" + ((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>"
                       + (((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMono != null ? "<qBCMono>" + FuncoesApoioU.FormatoDecimalString(((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMono) + "</qBCMono>" : String.Empty) + "<adRemICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMS) + "</adRemICMS><vICMSMono>" + FuncoesApoioU.FormatoDecimalString(((ICMS02)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMono) + "</vICMSMono></ICMS02></ICMS>";
            }
            else if (icms == "ICMS10")
            {
                // modBCST sits between vICMS and the optional pMVAST and pRedBCST. Each optional
                // value is skipped entirely when null, so with both null the output goes straight
                // from </modBCST> to <vBCST>. The three ST amounts after them are always written.
                valor += "<ICMS10><orig>" + ((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                       + ((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC><vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC><pICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS><vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS><modBCST>" + ((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString()
                       + "</modBCST>" + (((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS10)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST></ICMS10></ICMS>";
            }
            else if (icms == "ICMS15")
            {
                // Four members are optional here: qBCMono, qBCMonoReten, pRedAdRem and
                // motRedAdRem. motRedAdRem is inserted as is, without the decimal formatter, while
                // the numeric members pass through FormatoDecimalString. adRemICMS, vICMSMono,
                // adRemICMSReten and vICMSMonoReten are always emitted.
                valor += "<ICMS15><orig>" + ((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>"
                       + (((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMono != null ? "<qBCMono>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMono) + "</qBCMono>" : String.Empty) + "<adRemICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMS) + "</adRemICMS><vICMSMono>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMono) + "</vICMSMono>"
                       + (((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoReten != null ? "<qBCMonoReten>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoReten) + "</qBCMonoReten>" : String.Empty) + "<adRemICMSReten>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMSReten)
                       + "</adRemICMSReten><vICMSMonoReten>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMonoReten) + "</vICMSMonoReten>" + (((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedAdRem != null ? "<pRedAdRem>" + FuncoesApoioU.FormatoDecimalString(((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedAdRem) + "</pRedAdRem>" : String.Empty) +
                       (((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).motRedAdRem != null ? "<motRedAdRem>" + ((ICMS15)nfe.infNFe.det[posicaoProd].imposto.ICMS).motRedAdRem + "</motRedAdRem>" : String.Empty) + "</ICMS15></ICMS>";
            }
            else if (icms == "ICMS20")
            {
                // pRedBC is written unconditionally in this branch, unlike ICMS51, ICMS90 and
                // ICMSSN900, where it is optional. Only vICMSDeson and motDesICMS are
                // null-guarded, and motDesICMS is inserted as is. If only vICMSDeson is set, the
                // fragment ends with <vICMSDeson>…</vICMSDeson></ICMS20></ICMS>.
                valor += "<ICMS20><orig>" + ((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                       + ((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC><pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC><vBC>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC><pICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS><vICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS>" + (((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson != null ? "<vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson) + "</vICMSDeson>" : String.Empty) +
                       (((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS != null ? "<motDesICMS>" + ((ICMS20)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS + "</motDesICMS>" : String.Empty) + "</ICMS20></ICMS>";
            }
            else if (icms == "ICMS30")
            {
                // This variant has no modBC, vBC, pICMS or vICMS and starts directly with modBCST.
                // pMVAST, pRedBCST, vICMSDeson and motDesICMS are optional. vBCST, pICMSST and
                // vICMSST are always written between them.
                valor += "<ICMS30><orig>" + ((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBCST>"
                       + ((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>" + (((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null
                           ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>"
                           : String.Empty) + (((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST>" + (((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson != null
                           ? "<vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson) + "</vICMSDeson>"
                           : String.Empty) +
                       (((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS != null ? "<motDesICMS>" + ((ICMS30)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS + "</motDesICMS>" : String.Empty) + "</ICMS30></ICMS>";
            }
            else if (icms == "ICMS40")
            {
                // Apart from orig and CST, both remaining members are optional. With vICMSDeson
                // and motDesICMS both null, the fragment reduces to orig and CST inside <ICMS40>.
                valor += "<ICMS40><orig>" + ((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>" + (((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson != null
                           ? "<vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson) + "</vICMSDeson>"
                           : String.Empty) +
                       (((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS != null ? "<motDesICMS>" + ((ICMS40)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS + "</motDesICMS>" : String.Empty) + "</ICMS40></ICMS>";
            }
            else if (icms == "ICMS51")
            {
                // After modBC, every member of this variant is null-guarded: pRedBC, vBC, pICMS,
                // vICMSOp, pDif, vICMSDif and vICMS. Any subset can therefore appear, keeping this
                // fixed relative order. With all of them null, the output is orig, CST and modBC
                // only.
                valor += "<ICMS51><orig>" + ((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                       + ((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC>" + (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC != null ? "<pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC>" : String.Empty) + (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC != null ? "<vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC>" : String.Empty) +
                       (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS != null ? "<pICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS>" : String.Empty) +
                       (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSOp != null ? "<vICMSOp>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSOp) + "</vICMSOp>" : String.Empty) +
                       (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pDif != null ? "<pDif>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).pDif) + "</pDif>" : String.Empty) +
                       (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDif != null ? "<vICMSDif>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDif) + "</vICMSDif>" : String.Empty) +
                       (((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS != null ? "<vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS51)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS>" : String.Empty) + "</ICMS51></ICMS>";
            }
            else if (icms == "ICMS53")
            {
                // All three monophase members of this variant are optional and are checked one by
                // one. With none set, <ICMS53> holds only orig and CST.
                valor += "<ICMS53><orig>" + ((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>"
                       + (((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoDif != null ? "<qBCMonoDif>" + FuncoesApoioU.FormatoDecimalString(((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoDif) + "</qBCMonoDif>" : String.Empty) +
                       (((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMSDif != null ? "<adRemICMSDif>" + FuncoesApoioU.FormatoDecimalString(((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMSDif) + "</adRemICMSDif>" : String.Empty) +
                       (((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMonoDif != null ? "<vICMSMonoDif>" + FuncoesApoioU.FormatoDecimalString(((ICMS53)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMonoDif) + "</vICMSMonoDif>" : String.Empty) + "</ICMS53></ICMS>";
            }
            else if (icms == "ICMS60")
            {
                // Every member after CST is null-guarded and emitted in this order: the retained
                // ST base, pST, the substitute's own ICMS and the retained ST value, then the
                // three FCP ST retained values, then the four effective-base values. For example,
                // with only pST and vBCEfet set, exactly those two elements appear between </CST>
                // and </ICMS60>.
                valor += "<ICMS60><orig>" + ((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>" + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTRet != null ? "<vBCSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTRet) + "</vBCSTRet>" : String.Empty) + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST != null ? "<pST>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST) + "</pST>" : String.Empty) + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto != null ? "<vICMSSubstituto>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto) + "</vICMSSubstituto>" : String.Empty) + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTRet != null ? "<vICMSSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTRet) + "</vICMSSTRet>" : String.Empty) +
                       (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCFCPSTRet != null ? "<vBCFCPSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCFCPSTRet) + "</vBCFCPSTRet>" : String.Empty) +
                       (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pFCPSTRet != null ? "<pFCPSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pFCPSTRet) + "</pFCPSTRet>" : String.Empty) +
                       (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vFCPSTRet != null ? "<vFCPSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vFCPSTRet) + "</vFCPSTRet>" : String.Empty) +
                       (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCEfet != null ? "<pRedBCEfet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCEfet) + "</pRedBCEfet>" : String.Empty) +
                       (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCEfet != null ? "<vBCEfet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCEfet) + "</vBCEfet>" : String.Empty) + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSEfet != null ? "<pICMSEfet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSEfet) + "</pICMSEfet>" : String.Empty) + (((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSEfet != null ? "<vICMSEfet>" + FuncoesApoioU.FormatoDecimalString(((ICMS60)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSEfet) + "</vICMSEfet>" : String.Empty) + "</ICMS60></ICMS>";
            }
            else if (icms == "ICMS61")
            {
                // qBCMonoRet is optional, but adRemICMSRet and vICMSMonoRet are always written
                // through the decimal formatter. The guard on the first member is the only null
                // check in this branch.
                valor += "<ICMS61><orig>" + ((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>" + (((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoRet != null ? "<qBCMonoRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).qBCMonoRet) + "</qBCMonoRet>" : String.Empty) + "<adRemICMSRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).adRemICMSRet)
                       + "</adRemICMSRet><vICMSMonoRet>" + FuncoesApoioU.FormatoDecimalString(((ICMS61)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSMonoRet) + "</vICMSMonoRet></ICMS61></ICMS>";
            }
            else if (icms == "ICMS70")
            {
                // This branch combines the ICMS20 layout (modBC, pRedBC, vBC, pICMS and vICMS, all
                // mandatory) with the ICMS10 ST block (modBCST, optional pMVAST and pRedBCST, then
                // vBCST, pICMSST and vICMSST). It ends with the optional vICMSDeson and motDesICMS
                // pair.
                valor += "<ICMS70><orig>" + ((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                       + ((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC><pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC><vBC>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC><pICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS><vICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS><modBCST>" + ((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>"
                       + (((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST>" + (((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson != null ? "<vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson) + "</vICMSDeson>" : String.Empty) +
                       (((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS != null ? "<motDesICMS>" + ((ICMS70)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS + "</motDesICMS>" : String.Empty) + "</ICMS70></ICMS>";
            }
            else if (icms == "ICMS90")
            {
                // Nearly every member here is optional, including modBC and modBCST, which are
                // compared to null before ToString. vBC is the exception: it is written after the
                // optional pRedBC with no null check. A fragment with only orig, CST and vBC set
                // would read <ICMS90><orig>…</orig><CST>…</CST><vBC>…</vBC></ICMS90></ICMS>.
                valor += "<ICMS90><orig>" + ((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST>"
                       + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC != null ? "<modBC>" + ((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC != null ? "<pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC>" : String.Empty) + "<vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC)
                       + "</vBC>" + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS != null ? "<pICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS != null ? "<vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST != null ? "<modBCST>" + ((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>" : String.Empty) +
                       (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) +
                       (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST != null ? "<vBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST != null ? "<pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST != null ? "<vICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST>" : String.Empty) + (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson != null ? "<vICMSDeson>" + FuncoesApoioU.FormatoDecimalString(((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSDeson) + "</vICMSDeson>" : String.Empty) +
                       (((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS != null ? "<motDesICMS>" + ((ICMS90)nfe.infNFe.det[posicaoProd].imposto.ICMS).motDesICMS + "</motDesICMS>" : String.Empty) + "</ICMS90></ICMS>";
            }
            else if (icms == "ICMSPart")
            {
                // Only pRedBC, pMVAST and pRedBCST are optional in this variant; everything else
                // is always emitted. pRedBC comes after vBC here, while ICMS20 and ICMS70 write it
                // before vBC. The fragment closes with pBCOp through the decimal formatter and
                // UFST inserted as is.
                valor += "<ICMSPart><orig>" + ((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><modBC>"
                       + ((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC><vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC>" + (((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC != null ? "<pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC>" : String.Empty) + "<pICMS>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS><vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS><modBCST>" + ((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString()
                       + "</modBCST>" + (((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST><pBCOp>" + FuncoesApoioU.FormatoDecimalString(((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).pBCOp) + "</pBCOp><UFST>" + ((ICMSPart)nfe.infNFe.det[posicaoProd].imposto.ICMS).UFST + "</UFST></ICMSPart></ICMS>";
            }
            else if (icms == "ICMSST")
            {
                // The four retained and destination ST values are written unconditionally, in the
                // order vBCSTRet, vICMSSTRet, vBCSTDest, vICMSSTDest. After them come the optional
                // pST and vICMSSubstituto.
                valor += "<ICMSST><orig>" + ((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CST>" + ((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).CST + "</CST><vBCSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTRet) + "</vBCSTRet><vICMSSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTRet) + "</vICMSSTRet><vBCSTDest>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTDest) + "</vBCSTDest><vICMSSTDest>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTDest) + "</vICMSSTDest>" + (((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST != null ? "<pST>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST) + "</pST>" : String.Empty) + (((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto != null ? "<vICMSSubstituto>" + FuncoesApoioU.FormatoDecimalString(((ICMSST)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto) + "</vICMSSubstituto>" : String.Empty) + "</ICMSST></ICMS>";
            }
            else if (icms == "ICMSSN101")
            {
                // The Simples Nacional variants starting here write a CSOSN element in place of
                // CST, inserted as is. In this one, pCredSN and vCredICMSSN are both mandatory and
                // pass through FormatoDecimalString.
                valor += "<ICMSSN101><orig>" + ((ICMSSN101)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN101)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN><pCredSN>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSSN101)nfe.infNFe.det[posicaoProd].imposto.ICMS).pCredSN) + "</pCredSN><vCredICMSSN>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN101)nfe.infNFe.det[posicaoProd].imposto.ICMS).vCredICMSSN) + "</vCredICMSSN></ICMSSN101></ICMS>";
            }
            else if (icms == "ICMSSN102")
            {
                // This is the smallest fragment, with no optional members. If orig renders as 0
                // and CSOSN is 102, the stored text is
                // <ICMS><ICMSSN102><orig>0</orig><CSOSN>102</CSOSN></ICMSSN102></ICMS>.
                valor += "<ICMSSN102><orig>" + ((ICMSSN102)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN102)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN></ICMSSN102></ICMS>";
            }
            else if (icms == "ICMSSN201")
            {
                // This branch follows the same ST block as ICMS10 after CSOSN, with optional
                // pMVAST and pRedBCST and mandatory vBCST, pICMSST and vICMSST. It then appends
                // the mandatory pCredSN and vCredICMSSN credit pair.
                valor += "<ICMSSN201><orig>" + ((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN><modBCST>"
                       + ((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>" + (((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST><pCredSN>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).pCredSN) + "</pCredSN><vCredICMSSN>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN201)nfe.infNFe.det[posicaoProd].imposto.ICMS).vCredICMSSN) + "</vCredICMSSN></ICMSSN201></ICMS>";
            }
            else if (icms == "ICMSSN202")
            {
                // This branch is identical to ICMSSN201 up to vICMSST but writes no credit
                // elements, closing right after </vICMSST>.
                valor += "<ICMSSN202><orig>" + ((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN><modBCST>"
                       + ((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>" + (((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + "<vBCST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST><pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST><vICMSST>"
                       + FuncoesApoioU.FormatoDecimalString(((ICMSSN202)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST></ICMSSN202></ICMS>";
            }
            else if (icms == "ICMSSN500")
            {
                // All four members after CSOSN are optional and keep the same order used by ICMS60
                // for the same names: vBCSTRet, pST, vICMSSubstituto, vICMSSTRet.
                valor += "<ICMSSN500><orig>" + ((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN>" + (((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTRet != null ? "<vBCSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCSTRet) + "</vBCSTRet>" : String.Empty) + (((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST != null ? "<pST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).pST) + "</pST>" : String.Empty) + (((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto != null ? "<vICMSSubstituto>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSubstituto) + "</vICMSSubstituto>" : String.Empty) + (((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTRet != null ? "<vICMSSTRet>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN500)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSSTRet) + "</vICMSSTRet>" : String.Empty) + "</ICMSSN500></ICMS>";
            }
            else if (icms == "ICMSSN900")
            {
                // Every member after CSOSN is null-guarded here, from modBC through vCredICMSSN,
                // so the fragment can range from just orig and CSOSN to all fifteen elements. The
                // relative order is fixed: base block, ST block, then the credit pair.
                valor += "<ICMSSN900><orig>" + ((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).orig.ToString() + "</orig><CSOSN>" + ((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).CSOSN + "</CSOSN>" + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC != null ? "<modBC>" + ((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBC.ToString() + "</modBC>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC != null ? "<vBC>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBC) + "</vBC>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC != null ? "<pRedBC>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBC) + "</pRedBC>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS != null ? "<pICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMS) + "</pICMS>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS != null ? "<vICMS>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMS) + "</vICMS>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST != null ? "<modBCST>" + ((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).modBCST.ToString() + "</modBCST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST != null ? "<pMVAST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pMVAST) + "</pMVAST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST != null ? "<pRedBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pRedBCST) + "</pRedBCST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST != null ? "<vBCST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vBCST) + "</vBCST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST != null ? "<pICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pICMSST) + "</pICMSST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST != null ? "<vICMSST>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vICMSST) + "</vICMSST>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pCredSN != null ? "<pCredSN>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).pCredSN) + "</pCredSN>" : String.Empty) + (((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vCredICMSSN != null ? "<vCredICMSSN>" + FuncoesApoioU.FormatoDecimalString(((ICMSSN900)nfe.infNFe.det[posicaoProd].imposto.ICMS).vCredICMSSN) + "</vCredICMSSN>" : String.Empty) + "</ICMSSN900></ICMS>";
            }
            else
            {
                // An unrecognized icms value clears the opening <ICMS> already placed in valor.
                // The emptiness check below then skips the replacement, and the item's placeholder
                // stays in the detail text unchanged.
                valor = String.Empty;
            }

            // The detail entry, the placeholder and the built fragment go to
            // FuncoesApoioU.SubstituirString, and its result replaces the entry in
            // Controle.DadosDet at the same index. The lookup works on text only, so the
            // placeholder must still be present in the entry when this method is called.
            if (!String.IsNullOrEmpty(valor))
                Controle.DadosDet[posicaoProd] = FuncoesApoioU.SubstituirString(Controle.DadosDet[posicaoProd], tag, valor);

            valor = null;
            tag = null;
        }
    }
}
