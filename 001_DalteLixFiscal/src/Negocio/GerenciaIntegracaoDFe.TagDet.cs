/*
 * Builds the XML text of one NF-e item (the det element) from the in-memory nfe model and adds it
 * to Controle.DadosDet. Optional sub-fragments are built first: the fuel group with its CIDE,
 * encerrante and origComb children, and the NVE list. They are then joined, in a fixed order, into
 * the prod group, the imposto group, infAdProd and obsItem. The tax body inside imposto comes from
 * FuncoesApoioU.CriarString over Controle.CodInicio, Controle.CodFim and Controle.ListaImpostos
 * with no item index, so those must already hold this item's taxes when the method is called.
 */
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;
using System;
using System.Collections.Generic;
using System.Security;

namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Método responsável por Obter os dados relacionados com a TAG da Nota (TAG11)
        /// </summary>
        private void TAG11_PrepararDadosDet(int prodAtual)
        {
            // prodAtual is the 1-based item number written to the nItem attribute, and prod is the
            // matching index into det. For example, prodAtual 3 reads det[2] and writes nItem="3".
            // A prodAtual of 0 would give index -1 and the first det access would throw.
            int prod = prodAtual - 1;
            // Each fragment starts empty so that an absent group adds nothing when the fragments
            // are concatenated into the final string.
            string comb = string.Empty;
            string NVE = string.Empty;
            string cide = string.Empty;
            string encerrante = string.Empty;
            string origComb = string.Empty;

            // Without a comb object, comb stays empty and no fuel group is written, even if other
            // fuel data exists elsewhere.
            if(nfe.infNFe.det[prod].prod.comb != null)
            {
                if(nfe.infNFe.det[prod].prod.comb.cide != null)
                {
                    // When a CIDE object is present, all three values are written, each formatted
                    // by FuncoesApoioU.FormatoDecimalString.
                    cide = "<CIDE>" +
                                    "<qBCProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.cide.qBCProd) + "</qBCProd>" +
                                    "<vAliqProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.cide.vAliqProd) + "</vAliqProd>" +
                                    "<vCIDE>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.cide.vCIDE) + "</vCIDE>" +
                                  "</CIDE>";
                }

                if(nfe.infNFe.det[prod].prod.comb.encerrante != null)
                {
                    // nBico and nTanque are always written, and nBomba only when the nullable has
                    // a value. The order nBico, nBomba, nTanque, vEncIni, vEncFin is fixed by the
                    // concatenation.
                    encerrante = "<encerrante>" +
                                        "<nBico>" + nfe.infNFe.det[prod].prod.comb.encerrante.nBico.ToString() + "</nBico>" +
                                        (nfe.infNFe.det[prod].prod.comb.encerrante.nBomba.HasValue ? "<nBomba>" + nfe.infNFe.det[prod].prod.comb.encerrante.nBomba.ToString() + "</nBomba>" : string.Empty) +
                                        "<nTanque>" + nfe.infNFe.det[prod].prod.comb.encerrante.nTanque.ToString() + "</nTanque>" +
                                        "<vEncIni>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.encerrante.vEncIni) + "</vEncIni>" +
                                        "<vEncFin>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.encerrante.vEncFin) + "</vEncFin>" +
                                    "</encerrante>";
                }

                if(nfe.infNFe.det[prod].prod.comb.origComb != null)
                {
                    // Each list entry appends its own origComb element in list order, so two
                    // entries give two sibling elements and an empty list gives none.
                    foreach(Modelo.origComb ori in nfe.infNFe.det[prod].prod.comb.origComb)
                    {
                        origComb += "<origComb>" +
                                        "<indImport>" + ori.indImport.ToString() + "</indImport>" +
                                        "<cUFOrig>" + ori.cUFOrig.ToString() + "</cUFOrig>" +
                                        "<pOrig>" + FuncoesApoioU.FormatoDecimalString(ori.pOrig) + "</pOrig>" +
                                    "</origComb>";
                    }
                }

                // Child order is fixed here: the ANP fields, the gas percentages, vPart, UFCons,
                // then CIDE, encerrante, pBio and origComb. cProdANP, descANP and UFCons are cut
                // to 9, 95 and 2 characters before escaping, so an escaped value can end up
                // longer. For example, a 2-character UFCons containing '&' becomes 6 characters.
                // UFCons is written even when empty. Nullable values are written only when they
                // have a value.
                comb = "<comb>" +
                                (!string.IsNullOrEmpty(nfe.infNFe.det[prod].prod.comb.cProdANP) ? "<cProdANP>" + SecurityElement.Escape(FuncoesApoioU.ReduzirTamanho(nfe.infNFe.det[prod].prod.comb.cProdANP, 9)) + "</cProdANP>" : string.Empty) +
                                (!string.IsNullOrEmpty(nfe.infNFe.det[prod].prod.comb.descANP) ? "<descANP>" + SecurityElement.Escape(FuncoesApoioU.ReduzirTamanho(nfe.infNFe.det[prod].prod.comb.descANP, 95)) + "</descANP>" : string.Empty) +
                                (nfe.infNFe.det[prod].prod.comb.pGLP.HasValue ? "<pGLP>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.pGLP) + "</pGLP>" : string.Empty) +
                                (nfe.infNFe.det[prod].prod.comb.pGNn.HasValue ? "<pGNn>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.pGNn) + "</pGNn>" : string.Empty) +
                                (nfe.infNFe.det[prod].prod.comb.pGNi.HasValue ? "<pGNi>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.pGNi) + "</pGNi>" : string.Empty) +
                                (nfe.infNFe.det[prod].prod.comb.vPart.HasValue ? "<vPart>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.vPart) + "</vPart>" : string.Empty) +
                                "<UFCons>" + SecurityElement.Escape(FuncoesApoioU.ReduzirTamanho(nfe.infNFe.det[prod].prod.comb.UFCons, 2)) + "</UFCons>" +
                                cide + encerrante +
                                (nfe.infNFe.det[prod].prod.comb.pBio.HasValue ? "<pBio>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.comb.pBio) + "</pBio>" : string.Empty) +
                                origComb +
                           "</comb>";
                cide = string.Empty; encerrante = string.Empty;
            }

            // A null or empty NVE list leaves NVE empty, so no NVE elements go into prod.
            List<string> ListaNVE = nfe.infNFe.det[prod].prod.NVE;
            if(ListaNVE != null)
            {
                if(ListaNVE.Count > 0)
                {
                    NVE = string.Empty;

                    foreach(string NVEs in ListaNVE)
                    {
                        // Null or empty entries are skipped, so the list ["A", "", "B"] produces
                        // exactly two NVE elements.
                        if(!string.IsNullOrEmpty(NVEs))
                            NVE += "<NVE>" + SecurityElement.Escape(NVEs) + "</NVE>";
                    }
                }
            }

            //TAG11 "det"
            string prod1 = "<det nItem=\"" + prodAtual.ToString() + "\">" +

            #region TAG12 - Grupo "prod" 
            "<prod>" +
            "<cProd>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.cProd) + "</cProd>" +
            (nfe.infNFe.det[prod].prod.cEAN != string.Empty ? "<cEAN>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.cEAN) + "</cEAN>" : "<cEAN/>") +
            "<xProd>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.xProd) + "</xProd>" +
            "<NCM>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.NCM) + "</NCM>" +
            NVE +
            (nfe.infNFe.det[prod].prod.CEST != string.Empty ? "<CEST>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.CEST) + "</CEST>" : string.Empty) +
            "<CFOP>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.CFOP) + "</CFOP>" +
            "<uCom>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.uCom) + "</uCom>" +
            "<qCom>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.qCom) + "</qCom>" +
            "<vUnCom>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vUnCom) + "</vUnCom>" +
            "<vProd>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vProd) + "</vProd>" +
            (nfe.infNFe.det[prod].prod.cEANTrib != string.Empty ? "<cEANTrib>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.cEANTrib) + "</cEANTrib>" : "<cEANTrib/>") +
            "<uTrib>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.uTrib) + "</uTrib>" +
            "<qTrib>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.qTrib) + "</qTrib>" +
            "<vUnTrib>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vUnTrib) + "</vUnTrib>" +
            (nfe.infNFe.det[prod].prod.vFrete.HasValue ? "<vFrete>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vFrete) + "</vFrete>" : string.Empty) +
            (nfe.infNFe.det[prod].prod.vSeg.HasValue ? "<vSeg>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vSeg) + "</vSeg>" : string.Empty) +
            (nfe.infNFe.det[prod].prod.vDesc.HasValue ? "<vDesc>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vDesc) + "</vDesc>" : string.Empty) +
            (nfe.infNFe.det[prod].prod.vOutro.HasValue ? "<vOutro>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].prod.vOutro) + "</vOutro>" : string.Empty) +
            "<indTot>" + nfe.infNFe.det[prod].prod.indTot.ToString() + "</indTot>" +
            (nfe.infNFe.det[prod].prod.xPed != string.Empty ? "<xPed>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.xPed) + "</xPed>" : string.Empty) +
            (nfe.infNFe.det[prod].prod.nItemPed != string.Empty ? "<nItemPed>" + SecurityElement.Escape(nfe.infNFe.det[prod].prod.nItemPed) + "</nItemPed>" : string.Empty) +
            comb +
            "</prod>" +
            #endregion

            #region TAG13 - Grupo "imposto"
            "<imposto>" +
            (nfe.infNFe.det[prod].imposto.vTotTrib.HasValue ? "<vTotTrib>" + FuncoesApoioU.FormatoDecimalString(nfe.infNFe.det[prod].imposto.vTotTrib) + "</vTotTrib>" : string.Empty) +
            FuncoesApoioU.CriarString(this.Controle.CodInicio, this.Controle.CodFim, this.Controle.ListaImpostos) +
            "</imposto>" +
            #endregion
            (ValidacoesU.EhStrValida(nfe.infNFe.det[prod].infAdProd) ? "<infAdProd>" + SecurityElement.Escape(nfe.infNFe.det[prod].infAdProd) + "</infAdProd>" : string.Empty) +
            (nfe.infNFe.det[prod].obsItem != null ? "<obsItem>" +
                                                     (nfe.infNFe.det[prod].obsItem.obsCont != null ? "<obsCont xCampo=\"" + SecurityElement.Escape(nfe.infNFe.det[prod].obsItem.obsCont.xCampo) + "\"><xTexto>" + SecurityElement.Escape(nfe.infNFe.det[prod].obsItem.obsCont.xTexto) + "</xTexto></obsCont>" : string.Empty) +
                                                     (nfe.infNFe.det[prod].obsItem.obsFisco != null ? "<obsFisco xCampo=\"" + SecurityElement.Escape(nfe.infNFe.det[prod].obsItem.obsFisco.xCampo) + "\"><xTexto>" + SecurityElement.Escape(nfe.infNFe.det[prod].obsItem.obsFisco.xTexto) + "</xTexto></obsFisco>" : string.Empty) +
                                                   "</obsItem>" : string.Empty) +
            "</det>";

            // In the det string above, cEAN and cEANTrib become self-closing empty elements when
            // they equal string.Empty, while CEST, xPed and nItemPed are dropped in that case. The
            // freight, insurance, discount, other-cost and vTotTrib amounts appear only when their
            // nullables hold a value. infAdProd is included only when ValidacoesU.EhStrValida
            // accepts it. An obsItem with neither obsCont nor obsFisco is still written, as an
            // empty obsItem element.
            this.Controle.DadosDet.Add(prod1);

            prod = 0; prod1 = null; comb = null; origComb = null; NVE = null; cide = null; encerrante = null;
        }
    }
}
