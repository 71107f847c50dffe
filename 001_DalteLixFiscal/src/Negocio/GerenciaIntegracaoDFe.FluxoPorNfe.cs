/*
 * Turns an electronic invoice already parsed into nfe_ into a fixed sequence of builder calls,
 * emits it, and records the outcome in a shared RetornoM. The single async method walks the
 * invoice in a fixed order: issuer, identification, recipient, referenced documents, XML access
 * authorizations, pickup and delivery places, items with their taxes, totals, transport, billing,
 * payment, additional info and technical contact. It ends with the QR code URL, but only for model
 * 65 when a certificate is configured. After every OBJ builder call the same RetornoM is handed to
 * FNC09_ValidarRetorno before the next group is added. Any exception inside the try block lands in
 * one catch that stores a -1 result. Both paths then call Resumir and attach RetornoM to nfe.
 */
namespace DalteLix.Fiscal.Negocio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using DalteLix.Fiscal.Integrador;
    using DalteLix.Fiscal.Modelo;
    using DalteLix.Fiscal.Util;

    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        /// <summary>
        /// Runs the whole fill-then-emit flow without letting an exception from its try block
        /// escape, so callers learn the outcome only through RetornoM and nfe.RetornoM. The order
        /// is fixed: every builder call happens before FNC01_EmitirAsync, and the final code check
        /// comes after it, so a negative code written during emission still ends as a failure.
        /// </summary>
        public async Task GerenciaIntegracaoDfeAsync_COM_NOVO_FluxoDePreenchimento()
        {
            // A fresh RetornoM is created before the try, so the catch block and the closing
            // Resumir call always have an object to write to, and nothing from a previous run on
            // this instance carries over.
            this.RetornoM = new RetornoM();
            try
            {
                #region BUSCAR DADOS DA NFE
                #region EMIT
                // The issuer group and its address are both mandatory. If either is missing, the
                // code throws here, nothing else is built or emitted, and the catch records code
                // -1 with this message.
                var tag_emit = this.nfe_.infNFe.emit;
                if (tag_emit == null) throw new Exception("A tag [emit] não pode ser nula");
                if (tag_emit.enderEmit == null) throw new Exception("A tag [enderEmit] não pode ser nula");
                // The issuer's name, state registration and tax regime come from emit itself, and
                // the address fields come from enderEmit. Fantasy name, complement and phone are
                // passed after the CEP, not next to the other name fields.
                this.OBJ01_IniciarDadosDaEmpresa(tag_emit.xNome, tag_emit.IE, tag_emit.CRT,
                    tag_emit.enderEmit.xLgr, tag_emit.enderEmit.nro, tag_emit.enderEmit.xBairro, tag_emit.enderEmit.cMun,
                    tag_emit.enderEmit.xMun, tag_emit.enderEmit.UF, tag_emit.enderEmit.CEP, tag_emit.xFant, tag_emit.enderEmit.xCpl, tag_emit.enderEmit.fone);
                // Passes the shared RetornoM, just updated by the preceding builder call, to
                // FNC09_ValidarRetorno. The same pairing of one OBJ call followed by this call
                // repeats for every group below.
                this.FNC09_ValidarRetorno(this.RetornoM);
                #endregion EMIT
                #region IDE
                var tag_ide = this.nfe_.infNFe.ide;
                if (tag_ide == null) throw new Exception("A tag [ide] não pode ser nula");
                // The optional exit/entry and contingency timestamps stay null when absent. When
                // present they, like dhEmi, are converted with UtcDateTime, which drops the
                // offset; for example 10:00 at -03:00 becomes 13:00 in UTC.
                DateTime? dhsaient = null; if (tag_ide.dhSaiEnt.HasValue) dhsaient = tag_ide.dhSaiEnt.Value.UtcDateTime;
                DateTime? dhCont = null; if (tag_ide.dhCont.HasValue) dhCont = tag_ide.dhCont.Value.UtcDateTime;
                this.OBJ02_IniciarDadosNFe(tag_ide.cUF, tag_ide.natOp, tag_ide.serie, tag_ide.nNF, tag_ide.dhEmi.UtcDateTime, dhsaient, tag_ide.cMunFG,
                     tag_ide.idDest, tag_ide.indFinal, tag_ide.indPres, tag_ide.tpEmis, tag_ide.indIntermed, tag_ide.finNFe, tag_ide.tpImp, dhCont, tag_ide.xJust);
                this.FNC09_ValidarRetorno(this.RetornoM);
                #endregion IDE
                #region NOVO 1 DEST
                // The recipient is required only when the configured model, as converted by
                // ConversoesU.ParaDoc, equals 55. For any other value a missing dest is accepted,
                // and the whole recipient step is skipped.
                var tag_dest = this.nfe_.infNFe.dest; if (tag_dest == null && ConversoesU.ParaDoc(Configuracoes.Modelo) == 55) throw new Exception("A tag [dest] não pode ser nula");
                // Through the null-conditional, a null dest also meets this condition, but with
                // model 55 the line above has already thrown in that case. With other models, a
                // dest without enderDest is accepted and reaches the builder with null address
                // fields.
                if (tag_dest?.enderDest == null && ConversoesU.ParaDoc(Configuracoes.Modelo) == 55) throw new Exception("A tag [enderDest] não pode ser nula");
                if (tag_dest != null)
                {
                    // The first argument is whether the CNPJ passes ValidacoesU.EhStrValida,
                    // passed alongside both CNPJ and CPF. Address fields arrive through
                    // null-conditionals, so a missing enderDest yields nulls and the municipality
                    // code falls back to 0.
                    this.OBJ03_IniciarDadosDestinatario(ValidacoesU.EhStrValida(tag_dest.CNPJ), tag_dest.CNPJ, tag_dest.CPF,
                        tag_dest.xNome,
                        tag_dest.indIEDest, tag_dest.IE, tag_dest.ISUF,
                        tag_dest?.enderDest?.xLgr, tag_dest?.enderDest?.nro, tag_dest?.enderDest?.xBairro, tag_dest?.enderDest?.cMun ?? 0,
                        tag_dest?.enderDest?.xMun, tag_dest?.enderDest?.UF, tag_dest?.enderDest?.CEP, tag_dest?.email,
                        tag_dest?.enderDest?.xCpl, tag_dest?.enderDest?.fone);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion NOVO 1 DEST
                #region IDE.NOVO_1.1 REF
                // Referenced documents are read from ide. One NFref entry can carry several kinds
                // at once, and each non-null kind is sent in turn, so a single entry can produce
                // up to four builder calls. A null list skips the whole block.
                var tng_idRef = tag_ide.NFref;
                if (tng_idRef != null)
                {
                    foreach (var item in tng_idRef)
                    {
                        //1.1 - Chave De Acesso Da NFe Referenciada
                        if (ValidacoesU.EhStrValida(item.refNFe))
                        {
                            // Only an access key of exactly 44 characters is forwarded. A
                            // non-empty key of, say, 43 or 45 characters passes the validity check
                            // above but is then skipped, with no error.
                            if (item.refNFe.Length == 44)
                            {
                                this.OBJ02_1_NOVO_ReferenciaNFeChave(item.refNFe);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                        //1.2 - NOVO l.2 Informacao Nota Fiscal Modelo 1 / 1 - A1 Referenciada
                        if (item.refNF != null)
                        {
                            // The model 1/1A reference is sent field by field: state, year-month,
                            // CNPJ, model, series and number, each as read.
                            this.OBJ02_2_NOVO_InformacaoNFModelo_1_A1_Referenciada(item.refNF.cUF, item.refNF.AAMM,
                                item.refNF.CNPJ, item.refNF.mod, item.refNF.serie, item.refNF.nNF);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }

                        //1.3 - Informação Nota Fiscal De Produtor Rural Referenciada
                        if (item.refNFP != null)
                        {
                            // As with the recipient, the first argument is whether the producer's
                            // CNPJ passes EhStrValida, followed by state, year-month, CPF and
                            // CNPJ.
                            this.OBJ02_3_NOVO_InformacaoNFProdutorRualReferenciada(ValidacoesU.EhStrValida(item.refNFP.CNPJ), item.refNFP.cUF, item.refNFP.AAMM, item.refNFP.CPF, item.refNFP.CNPJ,
                                item.refNFP.IE, item.refNFP.mod, item.refNFP.serie, item.refNFP.nNF);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }

                        //1.4 - NfCe Referenciada CF e-CF
                        if (item.refECF != null)
                        {
                            // A referenced fiscal coupon needs only its model, the ECF number and
                            // the operation counter.
                            this.OBJ02_4_NOVO_InformacaoCupomFiscalReferenciada(item.refECF.mod, item.refECF.nECF, item.refECF.nCOO);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                }
                #endregion IDE
                #region HEADER 6.4 - AUTORIZAR ACESSO AO XML
                // Each authorized CNPJ or CPF in autXML gets its own builder call, in list order.
                // A null list skips the step.
                if (this.nfe_.infNFe.autXML != null)
                {
                    var autorizaCnpjEcpf = this.nfe_.infNFe.autXML;
                    foreach (var item in autorizaCnpjEcpf)
                    {
                        // The same CNPJ-validity flag pattern decides, inside the builder, between
                        // the CNPJ and CPF passed together.
                        this.OBJ02_5_NOVO_AutorizacaoXml(ValidacoesU.EhStrValida(item.CNPJ), item.CNPJ, item.CPF);
                        this.FNC09_ValidarRetorno(this.RetornoM);
                    }
                }
                #endregion HEADER 6.4 - AUTORIZAR ACESSO AO XML
                #region NOVO_ LOCAL-RETIRADA
                if (this.nfe_.infNFe.retirada != null)
                {
                    var retirada = this.nfe_.infNFe.retirada;
                    // Pickup and delivery share one argument layout: CNPJ validity flag, CNPJ,
                    // CPF, address, name, CEP, contacts, IE and country. Each is sent only when
                    // its group is present.
                    this.OBJ02_6_NOVO_Retirada(ValidacoesU.EhStrValida(retirada.CNPJ), retirada.CNPJ, retirada.CPF, retirada.xLgr, retirada.nro, retirada.xCpl, retirada.xBairro, retirada.cMun,
                        retirada.xMun, retirada.UF, retirada.xNome, retirada.CEP, retirada.fone, retirada.email, retirada.IE, retirada.cPais, retirada.xPais);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion NOVO_ LOCAL-RETIRADA
                #region NOVO_ LOCAL-ENTREGA
                if (this.nfe_.infNFe.entrega != null)
                {
                    var entrega = this.nfe_.infNFe.entrega;
                    this.OBJ02_7_NOVO_Entrega(ValidacoesU.EhStrValida(entrega.CNPJ), entrega.CNPJ, entrega.CPF, entrega.xLgr, entrega.nro, entrega.xCpl, entrega.xBairro, entrega.cMun,
                        entrega.xMun, entrega.UF, entrega.xNome, entrega.CEP, entrega.fone, entrega.email, entrega.IE, entrega.cPais, entrega.xPais);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion NOVO_ LOCAL-ENTREGA
                #region DET
                // The message mentions only null, but an empty item list throws the same
                // exception. An invoice without items therefore never reaches emission.
                if (this.nfe_.infNFe.det == null || this.nfe_.infNFe.det.Count == 0) throw new Exception("A tag [det] não pode ser nula");
                // Items are sent sorted by nItem, not in list order; items numbered 3, 1, 2 are
                // added as 1, 2, 3. Each item's product call and all of its tax groups are sent
                // before the next item starts.
                foreach (var tag_det in this.nfe_.infNFe.det.OrderBy(x => x.nItem))
                {
                    // A missing additional product text is sent as an empty string, not as null.
                    string infAdProd = tag_det.infAdProd ?? "";

                    var tag_prod = tag_det.prod;
                    // The fuel, CIDE and pump-meter groups are all optional. The null-conditional
                    // chain turns any missing level into null arguments instead of an exception.
                    comb tag_comb = tag_prod?.comb;
                    cide tag_cide = tag_comb?.cide;
                    encerrante tag_enc = tag_comb?.encerrante;
                    var tag_imp = tag_det?.imposto;

                    // Each fuel origin becomes a tuple of import indicator, origin state code and
                    // percentage, in the order the list holds them.
                    List<Tuple<int, int, decimal>> origensCombustivel = tag_comb?.origComb == null ? null : tag_comb?.origComb?.Select(x => new Tuple<int, int, decimal>(x.indImport, x.cUFOrig, x.pOrig)).ToList();


                    // The supplier and tax-authority item observations each become a field/text
                    // pair only when both obsItem and the inner group exist. Otherwise they are
                    // null.
                    var infoForn = tag_det.obsItem != null ? tag_det.obsItem.obsCont != null ? new Tuple<string, string>(tag_det.obsItem.obsCont.xCampo, tag_det.obsItem.obsCont.xTexto) : null : null;
                    var infoFisco = tag_det.obsItem != null ? tag_det.obsItem.obsFisco != null ? new Tuple<string, string>(tag_det.obsItem.obsFisco.xCampo, tag_det.obsItem.obsFisco.xTexto) : null : null;
                    // An empty origin list is normalized to null, so the builder receives the same
                    // value whether the list is absent or empty.
                    if (origensCombustivel != null)
                        if (origensCombustivel.Count == 0)
                            origensCombustivel = null;

                    string cEAN = tag_prod.cEAN;
                    string cEANTrib = tag_prod.cEANTrib;

                    // A zero approximate tax total is sent as null, while any other value passes
                    // through; for example, 0 becomes null and 12.50 stays 12.50.
                    decimal? valorTotalTributos = tag_imp.vTotTrib == 0 ? (decimal?)null : tag_imp.vTotTrib;

                    // The GTIN rule depends on the model in nfe.ide.mod. For model 55, an invalid
                    // cEAN blanks both codes. For model 65, an invalid cEAN replaces both codes with
                    // the literal "SEM GTIN". Any other case keeps them as read.
                    if (this.nfe.infNFe.ide.mod == 55 && ValidacoesU.EhStrInvalida(tag_prod.cEAN))
                    {
                        // Only cEAN is tested here. cEANTrib is overwritten as well, even when it
                        // held a valid code of its own.
                        cEANTrib = cEAN = string.Empty;
                    }

                    else if (this.nfe.infNFe.ide.mod == 65 && ValidacoesU.EhStrInvalida(tag_prod.cEAN))
                    {
                        cEANTrib = cEAN = "SEM GTIN";
                    }

                    // Receives the possibly adjusted cEAN and cEANTrib, fuel values that are null
                    // when their groups are missing, and the derived text, observation pairs,
                    // origin list and tax total built above.
                    this.OBJ04_AdicionarProduto(tag_prod.cProd, cEAN, tag_prod.xProd, tag_prod.NCM, tag_prod.CFOP, tag_prod.uCom, tag_prod.qCom, tag_prod.vUnCom, tag_prod.vProd, cEANTrib, tag_prod.uTrib,
                        tag_prod.qTrib, tag_prod.vUnTrib, tag_prod.indTot, tag_prod.xPed, tag_prod.nItemPed, tag_prod.CEST, tag_prod.NVE, tag_prod.vFrete, tag_prod.vSeg, tag_prod.vDesc, tag_prod.vOutro,
                        tag_comb?.cProdANP, tag_comb?.descANP, tag_comb?.pGLP, tag_comb?.pGNn, tag_comb?.pGNi, tag_comb?.vPart, tag_comb?.UFCons, tag_cide?.qBCProd, tag_cide?.vAliqProd, tag_cide?.vCIDE,
                        tag_enc?.nBico, tag_enc?.nBomba, tag_enc?.nTanque, tag_enc?.vEncIni, tag_enc?.vEncFin, tag_comb?.pBio, infAdProd, infoForn, infoFisco, origensCombustivel, valorTotalTributos);
                    this.FNC09_ValidarRetorno(this.RetornoM);

                    #region ICMS
                    // A null imposto skips every tax group of the item without error. Each tax
                    // section below re-checks it separately.
                    if (tag_imp != null)
                    {
                        if (tag_imp.ICMS != null)
                        {
                            // The ICMS variant is chosen by exact runtime type equality, so only
                            // the listed classes match. A subclass of one of them, or any other
                            // type, falls through every branch and no ICMS call is made for the
                            // item. Every ICMS builder call gets null as its last argument.
                            if (tag_imp.ICMS.GetType() == typeof(ICMS00))
                            {
                                Modelo.ICMS00 tag_aux;
                                tag_aux = (Modelo.ICMS00)tag_imp.ICMS;
                                // The normal taxed case passes origin, base mode, base, rate and
                                // amount as read.
                                this.OBJ05_ICMS00(tag_aux.orig, tag_aux.modBC, tag_aux.vBC, tag_aux.pICMS, tag_aux.vICMS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS02))
                            {
                                Modelo.ICMS02 tag_aux;
                                tag_aux = (Modelo.ICMS02)tag_imp.ICMS;
                                // Single-phase ICMS passes the ad rem rate, the single-phase
                                // amount and the quantity base.
                                this.OBJ05_ICMS02(tag_aux.orig, tag_aux.adRemICMS, tag_aux.vICMSMono, tag_aux.qBCMono, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS10))
                            {
                                Modelo.ICMS10 tag_aux;
                                tag_aux = (Modelo.ICMS10)tag_imp.ICMS;
                                // A null pRedBCST is passed as 0 through GetValueOrDefault, while
                                // the other optional substitution values keep their nullability.
                                this.OBJ05_ICMS10(tag_aux.orig, tag_aux.modBC, tag_aux.vBC, tag_aux.pICMS, tag_aux.vICMS,
                                    tag_aux.modBCST, tag_aux.pRedBCST.GetValueOrDefault(),
                                    tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pMVAST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS15))
                            {
                                Modelo.ICMS15 tag_aux;
                                tag_aux = (Modelo.ICMS15)tag_imp.ICMS;
                                // Combines own and retained single-phase values, each with its
                                // rate and quantity base, plus the reduction percentage and its
                                // reason.
                                this.OBJ05_ICMS15(tag_aux.orig, tag_aux.adRemICMS, tag_aux.vICMSMono, tag_aux.adRemICMSReten, tag_aux.vICMSMonoReten,
                                    tag_aux.qBCMono, tag_aux.qBCMonoReten, tag_aux.pRedAdRem, tag_aux.motRedAdRem, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS20))
                            {
                                Modelo.ICMS20 tag_aux;
                                tag_aux = (Modelo.ICMS20)tag_imp.ICMS;
                                // A missing vBC is passed as 0, while pRedBC, the exemption reason
                                // and the exempted amount go through as read.
                                this.OBJ05_ICMS20(tag_aux.orig, tag_aux.modBC, tag_aux.pRedBC, tag_aux.vBC.GetValueOrDefault(), tag_aux.pICMS, tag_aux.vICMS, tag_aux.motDesICMS, tag_aux.vICMSDeson, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS30))
                            {
                                Modelo.ICMS30 tag_aux;
                                tag_aux = (Modelo.ICMS30)tag_imp.ICMS;
                                // A missing exemption reason and a missing exempted amount both
                                // become 0, while pMVAST and pRedBCST stay nullable.
                                this.OBJ05_ICMS30(tag_aux.orig, tag_aux.modBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST,
                                    tag_aux.motDesICMS.GetValueOrDefault(), tag_aux.vICMSDeson.GetValueOrDefault(),
                                    tag_aux.pMVAST, tag_aux.pRedBCST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS40))
                            {
                                Modelo.ICMS40 tag_aux;
                                tag_aux = (Modelo.ICMS40)tag_imp.ICMS;
                                // Unlike most variants, CST itself is forwarded, because this
                                // single class is used for more than one exempt situation.
                                this.OBJ05_ICMS40(tag_aux.orig, tag_aux.CST, tag_aux.motDesICMS, tag_aux.vICMSDeson, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS51))
                            {
                                Modelo.ICMS51 tag_aux;
                                tag_aux = (Modelo.ICMS51)tag_imp.ICMS;
                                // Deferred ICMS passes the operation amount, the deferral
                                // percentage and the deferred amount, in addition to the normal
                                // base and rate values.
                                this.OBJ05_ICMS51(tag_aux.orig, tag_aux.modBC, tag_aux.pRedBC, tag_aux.vBC, tag_aux.pICMS, tag_aux.vICMSOp, tag_aux.pDif,
                                    tag_aux.vICMSDif, tag_aux.vICMS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS53))
                            {
                                Modelo.ICMS53 tag_aux;
                                tag_aux = (Modelo.ICMS53)tag_imp.ICMS;
                                // Deferred single-phase ICMS passes the quantity base, the ad rem
                                // rate and the deferred amount.
                                this.OBJ05_ICMS53(tag_aux.orig, tag_aux.qBCMonoDif, tag_aux.adRemICMSDif, tag_aux.vICMSMonoDif, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS60))
                            {
                                Modelo.ICMS60 tag_aux;
                                tag_aux = (Modelo.ICMS60)tag_imp.ICMS;
                                // Previously retained substitution passes the retained base and
                                // amount, the substitute's own ICMS, the retained FCP values and
                                // the effective-taxation values.
                                this.OBJ05_ICMS60(tag_aux.orig, tag_aux.vBCSTRet, tag_aux.vICMSSTRet, tag_aux.pST, tag_aux.vICMSSubstituto, tag_aux.vBCFCPSTRet,
                                    tag_aux.pFCPSTRet, tag_aux.vFCPSTRet, tag_aux.pRedBCEfet, tag_aux.vBCEfet, tag_aux.pICMSEfet, tag_aux.vICMSEfet, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS61))
                            {
                                Modelo.ICMS61 tag_aux;
                                tag_aux = (Modelo.ICMS61)tag_imp.ICMS;
                                // Previously retained single-phase ICMS passes the rate, the
                                // amount and the quantity base.
                                this.OBJ05_ICMS61(tag_aux.orig, tag_aux.adRemICMSRet, tag_aux.vICMSMonoRet, tag_aux.qBCMonoRet, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS70))
                            {
                                Modelo.ICMS70 tag_aux;
                                tag_aux = (Modelo.ICMS70)tag_imp.ICMS;
                                // Reduced base with substitution passes the normal values first,
                                // then the substitution values, then the exempted amount and its
                                // reason.
                                this.OBJ05_ICMS70(tag_aux.orig, tag_aux.modBC, tag_aux.pRedBC, tag_aux.vBC, tag_aux.pICMS, tag_aux.vICMS,
                                    tag_aux.modBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pMVAST, tag_aux.pRedBCST, tag_aux.vICMSDeson, tag_aux.motDesICMS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMS90))
                            {
                                Modelo.ICMS90 tag_aux;
                                tag_aux = (Modelo.ICMS90)tag_imp.ICMS;
                                // The argument order differs from the class layout: vBC and pRedBC
                                // come before modBCST, and modBC is passed after vICMS.
                                this.OBJ05_ICMS90(tag_aux.orig, tag_aux.vBC, tag_aux.pRedBC, tag_aux.modBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST,
                                    tag_aux.pICMS, tag_aux.vICMS, tag_aux.modBC, tag_aux.pMVAST, tag_aux.pRedBCST, tag_aux.vICMSDeson, tag_aux.motDesICMS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSPart))
                            {
                                Modelo.ICMSPart tag_aux;
                                tag_aux = (Modelo.ICMSPart)tag_imp.ICMS;
                                // The partition case forwards CST, pBCOp and UFST along with both
                                // the normal and the substitution values.
                                this.OBJ05_ICMSPart(tag_aux.orig, tag_aux.CST, tag_aux.modBC, tag_aux.vBC, tag_aux.pICMS, tag_aux.vICMS, tag_aux.modBCST, tag_aux.vBCST,
                                    tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pBCOp, tag_aux.UFST, tag_aux.pRedBC, tag_aux.pMVAST, tag_aux.pRedBCST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN101))
                            {
                                Modelo.ICMSSN101 tag_aux;
                                tag_aux = (Modelo.ICMSSN101)tag_imp.ICMS;
                                // Simples Nacional with credit passes only origin, credit rate and
                                // credit amount.
                                this.OBJ05_ICMSSN101(tag_aux.orig, tag_aux.pCredSN, tag_aux.vCredICMSSN, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN102))
                            {
                                Modelo.ICMSSN102 tag_aux;
                                tag_aux = (Modelo.ICMSSN102)tag_imp.ICMS;
                                // CSOSN is forwarded because this class covers more than one
                                // Simples Nacional code.
                                this.OBJ05_ICMSSN102(tag_aux.orig, tag_aux.CSOSN, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN201))
                            {
                                Modelo.ICMSSN201 tag_aux;
                                tag_aux = (Modelo.ICMSSN201)tag_imp.ICMS;
                                // Simples Nacional with credit and substitution passes the
                                // substitution values first, then the credit pair.
                                this.OBJ05_ICMSSN201(tag_aux.orig, tag_aux.modBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pCredSN, tag_aux.vCredICMSSN,
                                    tag_aux.pMVAST, tag_aux.pRedBCST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN202))
                            {
                                Modelo.ICMSSN202 tag_aux;
                                tag_aux = (Modelo.ICMSSN202)tag_imp.ICMS;
                                // CSOSN is forwarded, and there are no credit values, unlike the
                                // 201 case.
                                this.OBJ05_ICMSSN202(tag_aux.orig, tag_aux.CSOSN, tag_aux.modBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pMVAST, tag_aux.pRedBCST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN500))
                            {
                                Modelo.ICMSSN500 tag_aux;
                                tag_aux = (Modelo.ICMSSN500)tag_imp.ICMS;
                                // Previously retained substitution under Simples Nacional passes
                                // the same four retention values as the ICMS60 case, without the
                                // FCP and effective fields.
                                this.OBJ05_ICMSSN500(tag_aux.orig, tag_aux.vBCSTRet, tag_aux.vICMSSTRet, tag_aux.pST, tag_aux.vICMSSubstituto, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSSN900))
                            {
                                Modelo.ICMSSN900 tag_aux;
                                tag_aux = (Modelo.ICMSSN900)tag_imp.ICMS;
                                // A missing modBC is passed as 0, while all the other optional
                                // values of this catch-all variant stay nullable.
                                this.OBJ05_ICMSSN900(tag_aux.orig, tag_aux.modBC.GetValueOrDefault(), tag_aux.vBC, tag_aux.pRedBC, tag_aux.pICMS, tag_aux.vICMS, tag_aux.modBCST, tag_aux.pMVAST,
                                    tag_aux.pRedBCST, tag_aux.vBCST, tag_aux.pICMSST, tag_aux.vICMSST, tag_aux.pCredSN, tag_aux.vCredICMSSN, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.ICMS.GetType() == typeof(ICMSST))
                            {
                                Modelo.ICMSST tag_aux;
                                tag_aux = (Modelo.ICMSST)tag_imp.ICMS;
                                // The substitution-transfer case passes retained and destination
                                // bases and amounts with CST.
                                this.OBJ05_ICMSST(tag_aux.orig, tag_aux.CST, tag_aux.vBCSTRet, tag_aux.vICMSSTRet, tag_aux.vBCSTDest, tag_aux.vICMSSTDest, tag_aux.pST, tag_aux.vICMSSubstituto, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                    #endregion ICMS
                    #region COFINS
                    if (tag_imp != null)
                    {
                        if (tag_imp.COFINS != null)
                        {
                            // COFINS follows the same exact-type dispatch as ICMS: an unlisted
                            // type sends nothing for the item.
                            if (tag_imp.COFINS.GetType() == typeof(COFINSAliq))
                            {
                                Modelo.COFINSAliq tag_aux;
                                tag_aux = (Modelo.COFINSAliq)tag_imp.COFINS;
                                // The percentage-rate case passes CST, base, rate and amount as
                                // read.
                                this.OBJ06_COFINSAliq(tag_aux.CST, tag_aux.vBC, tag_aux.pCOFINS, tag_aux.vCOFINS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.COFINS.GetType() == typeof(COFINSNT))
                            {
                                Modelo.COFINSNT tag_aux;
                                tag_aux = (Modelo.COFINSNT)tag_imp.COFINS;
                                // The non-taxed case needs only the CST.
                                this.OBJ06_COFINSNT(tag_aux.CST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.COFINS.GetType() == typeof(COFINSOutr))
                            {
                                Modelo.COFINSOutr tag_aux;
                                tag_aux = (Modelo.COFINSOutr)tag_imp.COFINS;
                                // The other-operations case passes both the percentage form and
                                // the quantity form as read, leaving the builder to use whichever
                                // is filled.
                                this.OBJ06_COFINSOutr(tag_aux.CST, tag_aux.vBC, tag_aux.pCOFINS, tag_aux.qBCProd, tag_aux.vAliqProd, tag_aux.vCOFINS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.COFINS.GetType() == typeof(COFINSQtde))
                            {
                                Modelo.COFINSQtde tag_aux;
                                tag_aux = (Modelo.COFINSQtde)tag_imp.COFINS;
                                // The quantity-based case passes the quantity base, the rate per
                                // unit and the amount, with no CST.
                                this.OBJ06_COFINSQtde(tag_aux.qBCProd, tag_aux.vAliqProd, tag_aux.vCOFINS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                    #endregion COFINS
                    #region COFINSST
                    if (tag_imp != null)
                    {
                        if (tag_imp.COFINSST != null)
                        {
                            // COFINSST and PISST are single groups, each sent whenever present,
                            // with both percentage and quantity fields.
                            var tag_aux = tag_imp.COFINSST;
                            this.OBJ07_COFINSST(tag_aux.vBC, tag_aux.pCOFINS, tag_aux.qBCProd, tag_aux.vAliqProd, tag_aux.vCOFINS, null);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                    #endregion COFINSST
                    #region ISSQN
                    if (tag_imp != null)
                    {
                        if (tag_imp.ISSQN != null)
                        {
                            var tag_aux = tag_imp.ISSQN;
                            // cMun is passed twice: once defaulted to 0, and later as the original
                            // nullable value. When the municipality is missing, the builder
                            // therefore receives both 0 and null.
                            this.OBJ08_ISSQN(tag_aux.vBC, tag_aux.vAliq, tag_aux.vISSQN, tag_aux.cMun.GetValueOrDefault(), tag_aux.cListServ, tag_aux.indISS, tag_aux.cServico,
                                tag_aux.nProcesso, tag_aux.indIncentivo, tag_aux.vDeducao, tag_aux.vOutro, tag_aux.vDescIncond, tag_aux.vDescCond, tag_aux.vISSRet, tag_aux.cMun, tag_aux.cPais, null);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                    #endregion ISSQN
                    #region PIS
                    if (tag_imp != null)
                    {
                        if (tag_imp.PIS != null)
                        {
                            // PIS uses the same exact-type dispatch as COFINS, and the four
                            // variants map one-to-one to the four OBJ09 calls.
                            if (tag_imp.PIS.GetType() == typeof(PISAliq))
                            {
                                Modelo.PISAliq tag_aux;
                                tag_aux = (Modelo.PISAliq)tag_imp.PIS;
                                this.OBJ09_PISAliq(tag_aux.CST, tag_aux.vBC, tag_aux.pPIS, tag_aux.vPIS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.PIS.GetType() == typeof(PISNT))
                            {
                                Modelo.PISNT tag_aux;
                                tag_aux = (Modelo.PISNT)tag_imp.PIS;
                                this.OBJ09_PISNT(tag_aux.CST, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.PIS.GetType() == typeof(PISOutr))
                            {
                                Modelo.PISOutr tag_aux;
                                tag_aux = (Modelo.PISOutr)tag_imp.PIS;
                                // Every optional PISOutr value defaults to 0, so a missing base or
                                // rate arrives as 0, not null. COFINSOutr above passes its values
                                // as read.
                                this.OBJ09_PISOutr(tag_aux.CST, tag_aux.vBC.GetValueOrDefault(), tag_aux.pPIS.GetValueOrDefault(), tag_aux.qBCProd.GetValueOrDefault(), tag_aux.vAliqProd.GetValueOrDefault(), tag_aux.vPIS.GetValueOrDefault(), null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                            else if (tag_imp.PIS.GetType() == typeof(PISQtde))
                            {
                                Modelo.PISQtde tag_aux;
                                tag_aux = (Modelo.PISQtde)tag_imp.PIS;
                                // The quantity-based case has no CST, as in COFINSQtde.
                                this.OBJ09_PISQtde(tag_aux.qBCProd, tag_aux.vAliqProd, tag_aux.vPIS, null);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                    #endregion PIS
                    #region PISST
                    if (tag_imp != null)
                    {
                        if (tag_imp.PISST != null)
                        {
                            var tag_aux = tag_imp.PISST;
                            this.OBJ10_PISST(tag_aux.vBC, tag_aux.pPIS, tag_aux.qBCProd, tag_aux.vAliqProd, tag_aux.vPIS, null);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                    #endregion PISST
                }
                #endregion DET
                #region TOTAL
                // Totals are mandatory. If total itself is null, this property access throws a
                // NullReferenceException before the explicit check, and the catch records it like
                // any other error.
                var tag_Total = this.nfe_.infNFe.total.ICMSTot;
                if (tag_Total == null) throw new Exception("A tag [ICMSTot] não pode ser nula");
                // Only vICMSDeson, vFCP and vIPIDevol are defaulted to 0 when absent. All other
                // totals, including the single-phase quantities and amounts, are passed as read.
                this.OBJ11_ICMSTot(tag_Total.vBC, tag_Total.vICMS, tag_Total.vICMSDeson.GetValueOrDefault(),
                    tag_Total.vFCP.GetValueOrDefault(), tag_Total.vBCST, tag_Total.vST, tag_Total.vFCPST, tag_Total.vFCPSTRet,
                    tag_Total.vProd, tag_Total.vFrete, tag_Total.vSeg, tag_Total.vDesc, tag_Total.vII, tag_Total.vIPI,
                    tag_Total.vIPIDevol.GetValueOrDefault(), tag_Total.vPIS, tag_Total.vCOFINS, tag_Total.vOutro, tag_Total.vNF,
                    tag_Total.vTotTrib, tag_Total.vFCPUFDest, tag_Total.vICMSUFDest, tag_Total.vICMSUFRemet,
                    tag_Total.qBCMono, tag_Total.vICMSMono, tag_Total.qBCMonoReten, tag_Total.vICMSMonoReten, tag_Total.qBCMonoRet, tag_Total.vICMSMonoRet);
                this.FNC09_ValidarRetorno(this.RetornoM);
                if (this.nfe_.infNFe.total.ISSQNtot != null)
                {
                    var tag_ISSQNTot = this.nfe_.infNFe.total.ISSQNtot;
                    // Service totals are sent only when dCompet passes ValidacoesU.EhData, and the
                    // value is converted with ConversoesU.ParaData only after that check. With an
                    // invalid date the whole group is skipped without error.
                    if (ValidacoesU.EhData(tag_ISSQNTot.dCompet))
                    {
                        this.OBJ11_2_ISSQNtot(ConversoesU.ParaData(tag_ISSQNTot.dCompet), tag_ISSQNTot.vServ, tag_ISSQNTot.vBC, tag_ISSQNTot.vISS, tag_ISSQNTot.vPIS, tag_ISSQNTot.vCOFINS, tag_ISSQNTot.vDeducao, tag_ISSQNTot.vOutro, tag_ISSQNTot.vDescIncond, tag_ISSQNTot.vDescCond, tag_ISSQNTot.vISSRet, tag_ISSQNTot.cRegTrib);
                        this.FNC09_ValidarRetorno(this.RetornoM);
                    }
                }
                if (this.nfe_.infNFe.total.retTrib != null)
                {
                    var rettrib = this.nfe_.infNFe.total.retTrib;
                    // Retained federal taxes are sent as one group whenever retTrib exists.
                    this.OBJ11_3_RetTrib(rettrib.vRetPIS, rettrib.vRetCOFINS, rettrib.vRetCSLL, rettrib.vBCIRRF, rettrib.vIRRF, rettrib.vBCRetPrev, rettrib.vRetPrev);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion TOTAL
                #region TRANSP

                // The transport group is optional. Without it, no carrier, retention, vehicle,
                // trailer or volume call is made.
                if (this.nfe_.infNFe.transp != null)
                {
                    var tagTransp = this.nfe_.infNFe.transp;

                    var transportadora = tagTransp.transporta;
                    // A missing carrier still produces this call, with empty strings for every
                    // carrier field, so modFrete, vagao and balsa are recorded whenever transp
                    // exists.
                    this.OBJ12_Transporta(tagTransp.modFrete,
                        transportadora?.CNPJ ?? string.Empty,
                        transportadora?.CPF ?? string.Empty,
                        transportadora?.xNome ?? string.Empty,
                        transportadora?.IE ?? string.Empty,
                        transportadora?.xEnder ?? string.Empty,
                        transportadora?.xMun ?? string.Empty,
                        transportadora?.UF ?? string.Empty,
                        tagTransp.vagao, tagTransp.balsa);
                    this.FNC09_ValidarRetorno(this.RetornoM);

                    if (this.nfe_.infNFe.transp.retTransp != null)
                    {
                        var tag_RetTransp = this.nfe_.infNFe.transp.retTransp;
                        // Retained ICMS on transport is sent only when its group exists.
                        this.OBJ13_RetTransp(tag_RetTransp.vServ, tag_RetTransp.vBCRet, tag_RetTransp.pICMSRet, tag_RetTransp.vICMSRet, tag_RetTransp.CFOP, tag_RetTransp.cMunFG);
                        this.FNC09_ValidarRetorno(this.RetornoM);
                    }

                    if (this.nfe_.infNFe.transp.veicTransp != null)
                    {
                        var tag_VeicTransp = this.nfe_.infNFe.transp.veicTransp;
                        // Only one vehicle is read; trailers are handled as a list below.
                        this.OBJ14_VeicTransp(tag_VeicTransp.placa, tag_VeicTransp.UF, tag_VeicTransp.RNTC);
                        this.FNC09_ValidarRetorno(this.RetornoM);
                    }

                    if (this.nfe_.infNFe.transp.reboque != null)
                    {
                        if (this.nfe_.infNFe.transp.reboque.Count > 0)
                        {
                            foreach (var item in this.nfe_.infNFe.transp.reboque)
                            {
                                // Each trailer produces one call, in list order.
                                this.OBJ15_Reboque(item.placa, item.UF, item.RNTC);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                    //TOTAL.TRANSP.VOL
                    if (this.nfe_.infNFe.transp.vol != null)
                    {
                        if (this.nfe_.infNFe.transp.vol.Count > 0)
                        {
                            foreach (var item in this.nfe_.infNFe.transp.vol)
                            {
                                // lacre stays null when the volume has no seal list, and becomes a
                                // list (possibly empty) when it does, so the builder can tell the
                                // two cases apart.
                                List<string> lacre = null;//sem as tags
                                if (item.lacres != null)
                                {
                                    lacre = new List<string>();
                                    foreach (var itemLACRE in item.lacres)
                                        lacre.Add(itemLACRE.nLacre);
                                }
                                // One call per volume, with its seal numbers, quantity, species,
                                // brand, numbering and net and gross weights.
                                this.OBJ16_Vol(lacre, item.qVol, item.esp, item.marca, item.nVol, item.pesoL, item.pesoB);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                }

                #endregion TRANSP
                //7. Grupo de Cobrança
                #region COBR
                if (this.nfe_.infNFe.cobr != null)
                {
                    // The invoice summary and the installments are independent: either can be sent
                    // without the other.
                    if (this.nfe_.infNFe.cobr.fat != null)
                    {
                        var tagCobrFat = this.nfe_.infNFe.cobr.fat;
                        this.OBJ17_Cobr_Fat(tagCobrFat.nFat, tagCobrFat.vOrig, tagCobrFat.vDesc, tagCobrFat.vLiq);
                        this.FNC09_ValidarRetorno(this.RetornoM);
                    }
                    if (this.nfe_.infNFe.cobr.dup != null)
                    {
                        foreach (var tagDup in this.nfe_.infNFe.cobr.dup)
                        {
                            // Each installment is sent in list order with its amount, number and
                            // due date.
                            this.OBJ18_Dup(tagDup.vDup, tagDup.nDup, tagDup.dVenc);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                }
                #endregion COBR
                //8. Grupo de Informações de Pagamento 
                #region PAG
                if (this.nfe_.infNFe.pag != null)
                {
                    var tagPag = this.nfe_.infNFe.pag;
                    if (tagPag.detPag != null)
                    {
                        if (tagPag.detPag.Count > 0)
                        {
                            foreach (var item in tagPag.detPag)
                            {
                                var tagDetPagCard = item.card;

                                // Card data is optional. Without a card, tpIntegra is sent as 0
                                // and the card CNPJ, brand and authorization code as null. A
                                // missing vPag becomes 0, and the same vTroco from pag is repeated
                                // with every payment entry.
                                this.OBJ19_Pag(tagDetPagCard == null ? 0 : tagDetPagCard.tpIntegra, item.tPag, item.vPag.GetValueOrDefault(), item.indPag, tagDetPagCard?.CNPJ, tagDetPagCard?.tBand, tagDetPagCard?.cAut, item.xPag, tagPag.vTroco);
                                this.FNC09_ValidarRetorno(this.RetornoM);
                            }
                        }
                    }
                }
                #endregion PAG
                #region INFDIC
                //9. Grupo de Informações Adicionais 
                if (this.nfe_.infNFe.infAdic != null)
                {
                    var tagInfAdic = this.nfe_.infNFe.infAdic;
                    // The two free-text fields are sent once, and then each observation and
                    // process reference list is sent item by item.
                    this.OBJ20_InfAdic(tagInfAdic.infAdFisco, tagInfAdic.infCpl);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                    if (tagInfAdic.obsCont != null)
                    {
                        foreach (var item in tagInfAdic.obsCont)
                        {
                            this.OBJ21_InfAdic_ObsCont(item.xCampo, item.xTexto);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                    if (tagInfAdic.obsFisco != null)
                    {
                        foreach (var item in tagInfAdic.obsFisco)
                        {
                            this.OBJ22_InfAdic_ObsFisco(item.xCampo, item.xTexto);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                    if (tagInfAdic.procRef != null)
                    {
                        foreach (var item in tagInfAdic.procRef)
                        {
                            // Each process reference passes its number and its source indicator.
                            this.OBJ23_InfAdic_ProcRef(item.nProc, item.indProc);
                            this.FNC09_ValidarRetorno(this.RetornoM);
                        }
                    }
                }
                #endregion INFDIC
                #region NOVO 9.1 INF-RESPONSAVEL-TECNICO
                if (this.nfe_.infNFe.infRespTec != null)
                {
                    var tag_InfRespTec = this.nfe_.infNFe.infRespTec;
                    // The technical contact passes CNPJ, contact, e-mail and phone together with
                    // the CSRT id and hash.
                    this.OBJ23_1_NOVO_ResponsavelTecnico(tag_InfRespTec.CNPJ, tag_InfRespTec.xContato, tag_InfRespTec.email, tag_InfRespTec.fone,
                        tag_InfRespTec.idCSRT, tag_InfRespTec.hashCSRT);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion NOVO 9.1 INF-RESPONSAVEL-TECNICO
                //9.2 - URL DO QRCode
                if (this.nfe.infNFe.ide.mod == 65 && this.Configuracoes.Certificado != null)
                {
                    // This step runs only when the model in nfe is 65 and a certificate is
                    // configured. Both arguments are null.
                    this.OBJ23_2_NOVO_UrlQRCode(null, null);
                    this.FNC09_ValidarRetorno(this.RetornoM);
                }
                #endregion BUSCAR DADOS DA NFE 
                // Emission runs only after every group above was added without an exception. Any
                // earlier throw skips it entirely.
                await this.FNC01_EmitirAsync();
                #region VALIDA RETORNO FINAL
                RetornoM final = this.RetornoM;
                // A negative code left in RetornoM after emission becomes an exception carrying
                // its Descricao, so the catch turns it into the standard -1 result. A code that is
                // zero or positive counts as success.
                if (ConversoesU.ParaInt(final.Codigo) < 0)
                    throw new Exception(final.Descricao);
                // On success, all four result fields are overwritten with fixed completion values,
                // and whatever emission stored in Retorno is cleared.
                this.RetornoM.Codigo = "1";
                this.RetornoM.Descricao = "Concluído";
                this.RetornoM.MensagemResumo = "1 - Concluído";
                this.RetornoM.Retorno = string.Empty;
                #endregion VALIDA RETORNO FINAL
            }
            catch (Exception err)
            {
                // Every failure ends here with code -1: a missing required tag, a builder call or
                // emission throwing, or a negative final code. Descricao and MensagemResumo get
                // the message, and Retorno gets the full exception text with its stack trace.
                this.RetornoM.Codigo = "-1";
                this.RetornoM.Descricao = err.Message;
                this.RetornoM.MensagemResumo = err.Message;
                this.RetornoM.Retorno = err.ToString();
            }
            // Runs after both the success and the failure path: Resumir is called, and RetornoM is
            // then assigned to nfe.RetornoM, where the caller reads the outcome.
            this.RetornoM.Resumir();
            this.nfe.RetornoM = this.RetornoM;
        }
    }
}
