/*
 * Turns the transport, billing, payment, additional-information, authorized-party and
 * referenced-document sections of an NF-e XML string into calls on the OBJ12–OBJ23 and OBJ02_x
 * methods, with one private method per section. Each method first runs
 * FuncoesApoioU.ProcurarValorTag on the raw string as a presence test for its section, and does
 * nothing when that finds nothing. Single values are pulled straight out of tag text. Repeating
 * groups are walked with a System.Xml XmlDocument loaded from the text, and each element's inner
 * or outer XML is fed back to ProcurarValorTag. Numeric and date text must pass a ValidacoesU
 * check before ConversoesU converts it; otherwise a default or null is used. No field of the class
 * is read or written here: every method works only on its xmlCons argument and locals.
 */
#region USINGS
using System;
using System.Xml;
using System.Collections.Generic;
using DalteLix.Fiscal.Util;
#endregion
namespace DalteLix.Fiscal.Negocio
{
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
          
        #region + "XML07_NFeXml_Prog_PreencherDadosPorTagsTransporte"

        /// <summary>
        /// Reads the transp group: freight mode, carrier, tax retention, vehicle, trailers and
        /// volumes. Most sub-lookups search the transp text, but trailer and volume items are found
        /// by element name across the whole document. When transp is absent, none of OBJ12 to OBJ16
        /// is called. When it is present, OBJ12_Transporta is called exactly once, even if there is
        /// no transporta group.
        /// </summary>
        private void XML07_NFeXml_Prog_PreencherDadosPorTagsTransporte(string xmlCons)
        {

            string _strValorTag = String.Empty;
            string _strValorTagTransp = String.Empty;
            string _strValorTagTransporta = String.Empty;
            string _strStrValorTagRetTransp = String.Empty;
            string _strStrValorTagVeicTransp = String.Empty;
            string _strStrValorTagReboque = String.Empty;
            string _strStrValorTagVol = String.Empty;
            string _strValorTagLacres = String.Empty;

            // Presence test for the whole group; a null or empty result skips every call below.
            _strValorTagTransp = FuncoesApoioU.ProcurarValorTag(xmlCons, "transp");

            if (!string.IsNullOrEmpty(_strValorTagTransp))
            {
                int? _iInt_ModeFrete = 0;
                string _sStr_CNPJ = string.Empty;
                string _sStr_CPF = string.Empty;
                string _sStr_xNome = string.Empty;
                string _sStr_IE = string.Empty;
                string _sStr_xEnder = string.Empty;
                string _sStr_xMun = string.Empty;
                string _sStr_UF = string.Empty;
                string _srtVagao = null;
                string _srtBalsa = null;

                #region modFrete
                _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "modFrete");
                // Text that is missing or not an integer becomes 0, so OBJ12_Transporta always
                // gets a non-null freight mode even though the local is int?.
                _iInt_ModeFrete = (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Inteiro)
                                      ? ConversoesU.ParaInt(_strValorTag)
                                      : 0);
                #endregion

                #region vagao

                // vagao is a direct child of transp, so it is read from the transp text and
                // passed as null when absent.
                _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "vagao");
                // Absent or invalid vagao stays null rather than empty, unlike the carrier fields,
                // which default to string.Empty.
                if (ValidacoesU.EhStrValida(_strValorTag))
                    _srtVagao = _strValorTag;

                #endregion

                #region balsa

                // Same as vagao: balsa is a direct child of transp and is read from the transp
                // text.
                _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "balsa");
                if (ValidacoesU.EhStrValida(_strValorTag))
                    _srtBalsa = _strValorTag;

                #endregion

                #region transportadora

                // When the carrier group fails EhStrValida, all seven carrier fields stay
                // string.Empty, yet OBJ12_Transporta is still called with modFrete, vagao and
                // balsa.
                _strValorTagTransporta = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "transporta");

                if (ValidacoesU.EhStrValida(_strValorTagTransporta))
                {
                    // CNPJ and CPF are read independently and both are passed on, so whichever one
                    // the carrier lacks arrives as whatever ProcurarValorTag returns for a missing
                    // tag.
                    _sStr_CNPJ = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "CNPJ");
                    _sStr_CPF = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "CPF");

                    _sStr_xNome = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "xNome");
                    _sStr_IE = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "IE");
                    _sStr_xEnder = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "xEnder");
                    _sStr_xMun = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "xMun");
                    // Because this lookup is limited to the transporta text, UF elements inside
                    // veicTransp or reboque cannot be picked up here.
                    _sStr_UF = FuncoesApoioU.ProcurarValorTag(_strValorTagTransporta, "UF");

                }
                // Arguments run in this order: freight mode, CNPJ, CPF, name, IE, address,
                // municipality, UF, vagao, balsa.
                OBJ12_Transporta(_iInt_ModeFrete,
                                 _sStr_CNPJ, _sStr_CPF, _sStr_xNome, _sStr_IE, _sStr_xEnder, _sStr_xMun, _sStr_UF, _srtVagao, _srtBalsa);

                _iInt_ModeFrete = null;
                _srtBalsa = null; _srtVagao = null;
                _sStr_UF = null; _sStr_xMun = null; _sStr_xEnder = null; _sStr_IE = null; _sStr_xNome = null;
                _sStr_CPF = null; _sStr_CNPJ = null;
                #endregion


                #region retTransp
                // Tax retention on transport. The whole block, including the OBJ13_RetTransp call,
                // is skipped when retTransp fails EhStrValida.
                _strStrValorTagRetTransp = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "retTransp");
                if (ValidacoesU.EhStrValida(_strStrValorTagRetTransp))
                {
                    #region vServ
                    _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "vServ");
                    // Any amount that is missing or fails the decimal check becomes 0.00m, so
                    // OBJ13_RetTransp never receives null amounts; the same rule applies to the
                    // three values below.
                    var _dec_ValorServ = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                      ? ConversoesU.ParaDec(_strValorTag)
                                      : 0.00m;
                    #endregion

                    #region vlBCRet
                    _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "vBCRet");
                    var _dec_VlBCRetorno = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                      ? ConversoesU.ParaDec(_strValorTag)
                                      : 0.00m;
                    #endregion

                    #region pICMSRet
                    _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "pICMSRet");
                    var _dec_AliqICMSRetorno = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                      ? ConversoesU.ParaDec(_strValorTag)
                                      : 0.00m;
                    #endregion

                    #region vICMSRet
                    _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "vICMSRet");
                    var _dec_ValorICMSRetorno = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                      ? ConversoesU.ParaDec(_strValorTag)
                                      : 0.00m;
                    #endregion

                    #region CFOP do Transportador

                    // CFOP is passed as raw text with no numeric check, so it can reach
                    // OBJ13_RetTransp empty.
                    var _str_CFOPRetorno = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "CFOP");

                    #endregion

                    #region CMunFG
                    _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagRetTransp, "cMunFG");
                    // The municipality code is parsed as a long; missing or non-numeric text gives
                    // 0L.
                    long _lng_CMunCod = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.InteiroLongo)
                                      ? ConversoesU.ParaLng(_strValorTag)
                                      : 0L;
                    #endregion
                    OBJ13_RetTransp(_dec_ValorServ, _dec_VlBCRetorno, _dec_AliqICMSRetorno, _dec_ValorICMSRetorno, _str_CFOPRetorno, _lng_CMunCod);

                    _dec_ValorServ = 0.00M;
                    _dec_ValorICMSRetorno = 0.00M; _dec_AliqICMSRetorno = 0.00M; _dec_VlBCRetorno = 0.00M;
                    _str_CFOPRetorno = null;
                    _lng_CMunCod = 0;

                }
                #endregion


                #region veicTransp
                // Vehicle group: placa, UF and RNTC are passed unvalidated, in a single
                // OBJ14_VeicTransp call made only when the veicTransp text is non-empty.
                _strStrValorTagVeicTransp = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "veicTransp");

                if (!string.IsNullOrEmpty(_strStrValorTagVeicTransp))
                {
                    // Only _strRNTC has an initializer; the other two are definitely assigned by
                    // the lookups below before the call.
                    string _strPlacaVeiculo, _strUF, _strRNTC = null;
                    #region "Placa Veiculo"
                    _strPlacaVeiculo = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVeicTransp, "placa");
                    #endregion

                    #region "UF"
                    _strUF = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVeicTransp, "UF");
                    #endregion

                    #region "RNTC"
                    _strRNTC = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVeicTransp, "RNTC");
                    #endregion

                    OBJ14_VeicTransp(_strPlacaVeiculo, _strUF, _strRNTC);
                    _strRNTC = null;
                    _strUF = null;
                    _strPlacaVeiculo = null;
                }

                #endregion



                #region reboque
                // The presence test looks for reboque in the transp text, but the loop visits
                // elements named reboqueItem, so trailer data reaches OBJ15_Reboque only through
                // reboqueItem elements.
                _strStrValorTagReboque = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "reboque");
                if (!string.IsNullOrEmpty(_strStrValorTagReboque))
                {
                    XmlDocument _xmlDoc_NFe = new XmlDocument();
                    // The full document is loaded, not just transp, so GetElementsByTagName
                    // returns every reboqueItem anywhere in xmlCons, in document order. LoadXml
                    // throws XmlException if xmlCons is not well-formed.
                    _xmlDoc_NFe.LoadXml(xmlCons);
                    var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("reboqueItem");
                    foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                    {
                        // The outer variable is reused as a per-item buffer holding the item's
                        // InnerXml, its children without its own tags, so the lookups below see
                        // only this trailer.
                        _strStrValorTagReboque = _xmlNode.InnerXml;

                        string _strPlacaCarreta, _strUFPlacaCarreta;
                        string _strRNTCPlacaCarreta = null;
                        #region "_strPlacaCarreta"
                        _strPlacaCarreta =
                            FuncoesApoioU.ProcurarValorTag(_strStrValorTagReboque,
                                                           "placa");
                        #endregion

                        #region "_strUFPlacaCarreta"
                        _strUFPlacaCarreta =
                            FuncoesApoioU.ProcurarValorTag(_strStrValorTagReboque,
                                                           "UF");
                        #endregion

                        #region "RNTC"
                        _strRNTCPlacaCarreta = FuncoesApoioU.ProcurarValorTag(_strStrValorTagReboque, "RNTC");
                        #endregion
                        // One call per reboqueItem; two items produce two calls, first item first.
                        OBJ15_Reboque(_strPlacaCarreta, _strUFPlacaCarreta, _strRNTCPlacaCarreta);
                        _strRNTCPlacaCarreta = null;
                        _strUFPlacaCarreta = null;
                        _strPlacaCarreta = null;
                    }
                }
                #endregion
                

                #region vol
                // Volumes follow the trailer pattern: presence is tested on vol within transp, but
                // items are found as volItem across the whole document.
                _strStrValorTagVol = FuncoesApoioU.ProcurarValorTag(_strValorTagTransp, "vol");
                if (!string.IsNullOrEmpty(_strStrValorTagVol))
                {
                    XmlDocument _xmlDoc_NFe = new XmlDocument();
                    
                    _xmlDoc_NFe.LoadXml(xmlCons);
                    var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("volItem");
                    foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                    {
                        // From here on, every volume lookup searches only this item's children.
                        _strStrValorTagVol = _xmlNode.InnerXml;

                        // A fresh list per item means a volume without seals still passes an empty
                        // list, not null, and seals never carry over from one volume to the next.
                        List<string> _lisLacre= new List<string>();
                        // These nullable values stay null when their tag is missing or not
                        // numeric, unlike the retTransp amounts, which fall back to zero.
                        long? _lnlQVol=null;
                        string _strStr_Esp=null;
                        string _strStr_Marca=null;
                        string _strStr_nVol=null;
                        decimal? _decPesoL=null;
                        decimal? _decPesoB=null;

                        #region lacres
                        // lacres is looked up inside this volume's inner XML, so one volume's
                        // seals are never attributed to another.
                        _strValorTagLacres = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol, "lacres");
                        if (!String.IsNullOrEmpty(_strValorTagLacres))
                        {
                            XmlDocument _xmlDoc_NFe_lacres = new XmlDocument();
                            // InnerXml is a run of sibling elements (qVol, esp, lacres and so on)
                            // with no single root, which LoadXml would reject, so it is wrapped in
                            // a volItem element first. Searching this small document keeps
                            // lacresItem matches confined to this volume.
                            _xmlDoc_NFe_lacres.LoadXml("<volItem>"+_strStrValorTagVol+"</volItem>");
                            var _xmlnod_boaFe_lacres = _xmlDoc_NFe_lacres.GetElementsByTagName("lacresItem");
                            _lisLacre = new List<string>();
                            foreach (XmlNode _xmlnod_Lacre in _xmlnod_boaFe_lacres)
                            {
                                _strValorTagLacres = _xmlnod_Lacre.InnerXml;
                                _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagLacres, "nLacre");
                                // Only non-empty nLacre values are kept; for example, three
                                // lacresItem elements where one has an empty nLacre give a
                                // two-entry list.
                                if (!string.IsNullOrEmpty(_strValorTag)) _lisLacre.Add(_strValorTag);  
                            }
                        }

                        #endregion
                        #region qVol
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                 "qVol");
                        // qVol is set only when the text passes the long-integer check; otherwise
                        // null is passed.
                        if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.InteiroLongo)) _lnlQVol = ConversoesU.ParaLng(_strValorTag);
                        #endregion
                        #region esp
                        _strStr_Esp = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                  "esp");
                        #endregion
                        #region marca
                        _strStr_Marca = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                  "marca");
                        #endregion
                        #region nVol
                        _strStr_nVol = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                  "nVol");
                        #endregion
                        #region pesoL
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                 "pesoL");
                        // Net and gross weights follow the same rule: set only for text that
                        // passes the decimal check, otherwise null.
                        if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)) _decPesoL = ConversoesU.ParaDec(_strValorTag);
                        #endregion
                        #region pesoB
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strStrValorTagVol,
                                                                                 "pesoB");
                        if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)) _decPesoB = ConversoesU.ParaDec(_strValorTag);
                        #endregion

                        // One call per volItem, with the seals first, then quantity, species,
                        // brand, numbering, net weight and gross weight.
                        OBJ16_Vol(_lisLacre,_lnlQVol,_strStr_Esp,_strStr_Marca,_strStr_nVol,_decPesoL,_decPesoB);

                        _lisLacre=null;
                        _lnlQVol = null;
                        _strStr_nVol = null;
                        _strStr_Marca = null;
                        _strStr_Esp = null;
                        _decPesoB = null; _decPesoL = null;


                    }
                }
                #endregion
            }
            _strValorTag = null;
            _strStrValorTagVeicTransp = null;
            _strStrValorTagRetTransp = null;
            _strValorTagTransporta = null;
            _strValorTagTransp = null;

            _strValorTagLacres = null;
            _strStrValorTagVol = null;
            _strStrValorTagReboque = null;



        }
        #endregion


        #region + "XML08_NFeXml_Prog_PreencherDadosPorTagCobr"

        /// <summary>
        /// Billing: emits the fat invoice once, then each dup installment. Installments are handled
        /// only inside the fat branch, so a cobr group holding dup elements but no fat produces
        /// neither an OBJ17 nor an OBJ18 call.
        /// </summary>
        private void XML08_NFeXml_Prog_PreencherDadosPorTagCobr(string xmlCons)
        {
            string _strValorTag = String.Empty;
            string _strValorTagCobrança = String.Empty;
            string _strValorTagTemp = String.Empty;
            
            // Presence test; the cobr text is used again later as the body of the document the
            // installment loop searches.
            _strValorTagCobrança = FuncoesApoioU.ProcurarValorTag(xmlCons, "cobr");
            if (!string.IsNullOrEmpty(_strValorTagCobrança))
            {

                // fat is searched in the whole xmlCons, not in the cobr text.
                _strValorTagTemp = FuncoesApoioU.ProcurarValorTag(xmlCons, "fat");
                if (!string.IsNullOrEmpty(_strValorTagTemp))
                {

                    #region nFat
                        string _strValorTagnFat;
                        _strValorTagnFat = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "nFat");
                    #endregion

                    #region vOrig
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "vOrig");
                        // A missing or non-numeric invoice amount becomes null, not 0; vDesc and
                        // vLiq below follow the same rule.
                        decimal? _decValorTagvOrig = (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                                          ? ConversoesU.ParaDec(_strValorTag)
                                                          : (decimal?) null);
                    #endregion

                    #region vDesc
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "vDesc");
                        decimal? _decValorTagvDesc = (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                                          ? ConversoesU.ParaDec(_strValorTag)
                                                          : (decimal?) null);
                    #endregion

                    #region vLiq
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "vLiq");
                        decimal? _decValorTagvLiq = (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                                         ? ConversoesU.ParaDec(_strValorTag)
                                                         : (decimal?) null);
                    #endregion
                    
                    // The invoice is emitted before any installment.
                    OBJ17_Cobr_Fat(_strValorTagnFat, _decValorTagvOrig, _decValorTagvDesc, _decValorTagvLiq);

                    // This presence test on dup runs over the whole document, but the loop itself
                    // only looks inside cobr.
                    _strValorTagTemp = FuncoesApoioU.ProcurarValorTag(xmlCons, "dup");
                    if(!string.IsNullOrEmpty(_strValorTagTemp))
                    {
                        XmlDocument _xmlDoc_NFe = new XmlDocument();

                        // The inner text of cobr is a sequence of fat and dup siblings without a
                        // single root, so it is wrapped in a cobr element to satisfy LoadXml. As a
                        // result, dup elements outside cobr are never visited.
                        _xmlDoc_NFe.LoadXml("<cobr>" + _strValorTagCobrança + "</cobr>");
                        var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("dup");
                        foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                        {
                            // Each installment's inner XML becomes the search text for its nDup,
                            // vDup and dVenc.
                            _strValorTagTemp = _xmlNode.InnerXml;

                            #region nDup
                            string _strValorTagnDup;
                            _strValorTagnDup = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "nDup");
                            #endregion


                            #region vDup
                            _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "vDup");
                            // The installment value defaults to 0.00m when missing or not a
                            // decimal, unlike the invoice amounts, which become null.
                            var _decValorTagDup = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal)
                                              ? ConversoesU.ParaDec(_strValorTag)
                                              : 0.00m;
                            #endregion

                            #region dVenc
                            // Every T is replaced by a space before the date check, so a value
                            // shaped like yyyy-MM-ddThh:mm:ss is tested as yyyy-MM-dd hh:mm:ss; a
                            // plain yyyy-MM-dd passes through unchanged.
                            _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagTemp, "dVenc").Replace("T", " ");
                            // A due date that fails ValidacoesU.EhData is passed as null.
                            DateTime? _dtTimeValorTagVenc = (ValidacoesU.EhData(_strValorTag)
                                                                 ? ConversoesU.ParaData(_strValorTag)
                                                                 : (DateTime?) null);
                            #endregion
                            
                            // One call per dup, in document order, passing value, number and due
                            // date in that order.
                            OBJ18_Dup(_decValorTagDup, _strValorTagnDup, _dtTimeValorTagVenc);
                        }
                    }
                    _strValorTagnFat = null;
                    _decValorTagvDesc = 0.00M;
                    _decValorTagvLiq = _decValorTagvOrig = _decValorTagvDesc;
                }

            }
        }
        #endregion

        #region + "XML09_NFeXml_Prog_PreencherDadosPorTagPag"

        /// <summary>
        /// Payment: one OBJ19_Pag call per detPag element anywhere in the document. vTroco is read
        /// once from the pag group, so every call gets the same change value. The card fields are
        /// read per detPag, but only when a card tag exists somewhere in xmlCons.
        /// </summary>
        private void XML09_NFeXml_Prog_PreencherDadosPorTagPag(string xmlCons)
        {
            string _strValorTag = string.Empty;
            string _strValorTagPag = FuncoesApoioU.ProcurarValorTag(xmlCons, "pag");
            if(ValidacoesU.EhStrValida(_strValorTagPag))
            {
                // The pag text is rewrapped in pag tags; its only later use is the vTroco lookup.
                _strValorTagPag = "<pag>" + _strValorTagPag + "</pag>";

                // The detPag presence test runs on the whole document, not on the pag text.
                string _strValorTagDetPag = FuncoesApoioU.ProcurarValorTag(xmlCons, "detPag");
                if(ValidacoesU.EhStrValida(_strValorTagDetPag))
                {
                    XmlDocument _xmlDoc_NFe = new XmlDocument();

                    _xmlDoc_NFe.LoadXml(xmlCons);
                    var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("detPag");
                    foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                    {
                        // OuterXml, unlike the InnerXml used for trailers and volumes, keeps the
                        // detPag element's own tags in the search text.
                        _strValorTagDetPag = _xmlNode.OuterXml;

                        #region indPag
                            int? _iInt_indPag = null;
                            _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"indPag");
                            // indPag stays null when the tag is missing or not an integer.
                            if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Inteiro))
                                _iInt_indPag = ConversoesU.ParaInt(_strValorTag);
                        #endregion

                        #region tPag
                            string _strtPag = FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"tPag");
                        #endregion

                        #region vPag
                            var _decVlPag = 0.00M;
                            _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"vPag");
                            // vPag keeps its 0.00M default unless the text passes the decimal
                            // check.
                            if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal))
                                _decVlPag = ConversoesU.ParaDec(_strValorTag);
                        #endregion

                        #region xPag
                        // xPag defaults to an empty string, not null, when it fails EhStrValida.
                        var _strxPag ="";
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"xPag");
                        if (ValidacoesU.EhStrValida(_strValorTag))
                            _strxPag = _strValorTag;
                        #endregion

                        #region vTroco
                        decimal? _decVlTroco = null;
                        // This value is looked up in the pag text, not in this detPag, so it
                        // repeats for each payment; for example, two detPag elements and one
                        // vTroco give two calls with the same change.
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagPag, "vTroco");
                        if (ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Decimal))
                            _decVlTroco = ConversoesU.ParaDec(_strValorTag);
                        #endregion

                        // card is tested against the whole xmlCons, so once any detPag has a card
                        // group, every detPag goes through the lookups below, each reading from
                        // its own detPag text.
                        string _strValorTagCard = FuncoesApoioU.ProcurarValorTag(xmlCons, "card");
                        string _stxCNPJ = null;
                        // tpIntegra ends up 0 both when card is absent and when its text is not an
                        // integer.
                        int _iIntDirNFe = 0;
                        string _stxAut = null;
                        string _strTBand = null;
                        if (ValidacoesU.EhStrValida(_strValorTagCard))
                        {
                            #region tpIntegra

                            _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"tpIntegra");
                            _iIntDirNFe = ValidacoesU.EhNum(_strValorTag, EnumeradoresU.TipoConversao.Inteiro)
                                                  ? ConversoesU.ParaInt(_strValorTag)
                                                  : 0;


                            #endregion
                            #region CNPJ

                            // The local starts as null, and string concatenation treats null as
                            // empty, so += leaves exactly the lookup result, or an empty string if
                            // that result is null. Without card the value stays null. tBand and
                            // cAut below behave the same way.
                            _stxCNPJ += FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"CNPJ");


                            #endregion
                            #region tBand

                            _strTBand += FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"tBand");


                            #endregion
                            #region cAut

                            _stxAut +=FuncoesApoioU.ProcurarValorTag(_strValorTagDetPag,"cAut");

                            #endregion

                        }

                        // The integration type goes first, followed by tPag, vPag and indPag, then
                        // the card fields, then xPag and the shared change.
                        OBJ19_Pag(_iIntDirNFe, _strtPag, _decVlPag, _iInt_indPag, _stxCNPJ, _strTBand, _stxAut, _strxPag, _decVlTroco);

                        _iIntDirNFe = 0;
                        _decVlPag = 0.00M;
                        _iInt_indPag = null;
                        _strxPag = null;
                        _stxAut = null;
                        _strTBand = null;
                        _stxCNPJ = null;
                        _strtPag = null;
                        _strValorTagCard = null;
                        _decVlTroco = null;
                    }
                    _xmlDoc_NFe = null;
                    _xmlnod_boaFe = null;
                }
                _strValorTagDetPag = null;
            }
            _strValorTagPag = null;
            _strValorTag = null;
        }
        #endregion
        
        #region + "XML10_NFeXml_Prog_PreencherDadosPorTagInfAdic"

        /// <summary>
        /// Additional information: one OBJ20_InfAdic call with the fiscal and complementary texts,
        /// then calls for the obsCont, obsFisco and procRef elements found in the whole document.
        /// All four steps run only when infAdic is present.
        /// </summary>
        private void XML10_NFeXml_Prog_PreencherDadosPorTagInfAdic(string xmlCons)
        {
            string _strValorTag = String.Empty;

            string _strValorTagInfAdic = FuncoesApoioU.ProcurarValorTag(xmlCons, "infAdic");

            if (!string.IsNullOrEmpty(_strValorTagInfAdic))
            {
                #region infCpl
                    string _strValorInfClp;
                    string _strValorTagFisco = ".";
                    _strValorTagFisco = FuncoesApoioU.ProcurarValorTag(_strValorTagInfAdic, "infAdFisco");

                    _strValorInfClp = FuncoesApoioU.ProcurarValorTag(_strValorTagInfAdic,"infCpl");
                #endregion
                // Called once whenever infAdic was found, even if both texts are empty.
                OBJ20_InfAdic(_strValorTagFisco, _strValorInfClp);
                _strValorInfClp = null;
                _strValorTagFisco = null;


                XmlDocument _xmlDoc_NFe = new XmlDocument();

                // A fresh parse of the whole document; obsCont elements are collected from
                // anywhere in it, not only from inside infAdic.
                _xmlDoc_NFe.LoadXml(xmlCons);
                var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("obsCont");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region ObsCont

                    if (_xmlNode.Attributes != null)
                        {
                            string _strStr_xCampoObsCont = string.Empty;
                            string _strStr_textobsCont = string.Empty;

                            // xCampo is an attribute rather than a child, so it is read from
                            // Attributes. InnerText joins all descendant text of the element.
                            XmlAttribute _xmlAttr_xCampoObsCont = _xmlNode.Attributes["xCampo"];
                            if (_xmlAttr_xCampoObsCont != null) _strStr_xCampoObsCont = _xmlAttr_xCampoObsCont.Value;
                            var _xmlTextobsCont = _xmlNode.InnerText;
                            if (_xmlTextobsCont != null) _strStr_textobsCont = _xmlTextobsCont;

                            // Both the field name and the text must be non-empty; an obsCont
                            // without xCampo or with empty text is skipped without any call.
                            if (!string.IsNullOrEmpty(_strStr_xCampoObsCont) && !string.IsNullOrEmpty(_strStr_textobsCont))
                                OBJ21_InfAdic_ObsCont(_strStr_xCampoObsCont, _strStr_textobsCont);

                            _strStr_textobsCont = null;
                            _strStr_xCampoObsCont = null;
                        }
                    #endregion

                }
                // The same document and rule apply to obsFisco: xCampo plus non-empty text,
                // otherwise no OBJ22 call.
                _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("obsFisco");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region ObsFisco

                    if (_xmlNode.Attributes != null)
                        {
                            string _strStr_xCampoObsFisco= string.Empty;
                            string _strStr_textobsFisco= string.Empty;

                            XmlAttribute _xmlAttr_xCampoObsFisco = _xmlNode.Attributes["xCampo"];
                            if (_xmlAttr_xCampoObsFisco != null) _strStr_xCampoObsFisco = _xmlAttr_xCampoObsFisco.Value;
                            var _xmlTextobsFisco = _xmlNode.InnerText;
                            if (_xmlTextobsFisco != null) _strStr_textobsFisco = _xmlTextobsFisco;

                            if (!string.IsNullOrEmpty(_strStr_xCampoObsFisco) && !string.IsNullOrEmpty(_strStr_textobsFisco))
                                OBJ22_InfAdic_ObsFisco(_strStr_xCampoObsFisco, _strStr_textobsFisco);

                            _strStr_textobsFisco = null;
                            _strStr_xCampoObsFisco = null;
                        }
                    #endregion
                }
                _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("procRef");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region ProcRef
                        string _strStr_procRefnProc=string.Empty;
                        int _strStr_procRefindProc=0;
                        // The indexer returns the first child element named nProc, and InnerText
                        // gives its text.
                        string _strStr_procRefTempnProc=_xmlNode["nProc"].InnerText;
                        if (!string.IsNullOrEmpty(_strStr_procRefTempnProc))
                            _strStr_procRefnProc = _strStr_procRefTempnProc;
                        string _strStr_procRefTempindProc =_xmlNode["indProc"].InnerText;
                        // indProc falls back to 0 when its text is not an integer.
                        if (ValidacoesU.EhNum(_strStr_procRefTempindProc, EnumeradoresU.TipoConversao.Inteiro))
                            _strStr_procRefindProc = ConversoesU.ParaInt(_strStr_procRefTempindProc);



                        // A procRef without nProc text produces no OBJ23 call.
                        if (!string.IsNullOrEmpty(_strStr_procRefnProc))
                            OBJ23_InfAdic_ProcRef(_strStr_procRefnProc,_strStr_procRefindProc);

                        _strStr_procRefnProc = null;
                        _strStr_procRefindProc = 0;
                       #endregion
                    
                }
                
            }
        }
        #endregion

        #region + "XML11_NFeXml_Prog_PreencherDadosPorTagAutXML"

        /// <summary>
        /// Authorized parties: one OBJ02_5_NOVO_AutorizacaoXml call per autXML element anywhere in
        /// the document, with a flag showing whether a CNPJ was found.
        /// </summary>
        private void XML11_NFeXml_Prog_PreencherDadosPorTagAutXML(string xmlCons)
        {
            string _strValorTag = String.Empty;
            string _strValorTag2 = string.Empty;
            bool _isCNPJ=false;
            

            string _strValorTagInfAdic = FuncoesApoioU.ProcurarValorTag(xmlCons, "autXML");

            if (!string.IsNullOrEmpty(_strValorTagInfAdic))
            {
                XmlDocument _xmlDoc_NFe = new XmlDocument();

                _xmlDoc_NFe.LoadXml(xmlCons);
                var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("autXML");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region AutrXML

                    _strValorTagInfAdic = _xmlNode.OuterXml;
                    if (!string.IsNullOrEmpty(_strValorTagInfAdic))
                    {
                        // This is a substring test on the element's whole outer XML: any
                        // occurrence of CNPJ marks the entry as CNPJ, otherwise the CPF tag is
                        // read. For example, an autXML holding only a CPF child gives false and
                        // the CPF value.
                        _isCNPJ = _strValorTagInfAdic.Contains("CNPJ");
                        _strValorTag = _isCNPJ ? "CNPJ" : "CPF";
                        _strValorTag2 = FuncoesApoioU.ProcurarValorTag(_strValorTagInfAdic, _strValorTag);
                        // The found number is passed as both the second and the third argument.
                        OBJ02_5_NOVO_AutorizacaoXml(_isCNPJ,_strValorTag2,_strValorTag2);
                    }
                    #endregion
                }
                
            }
            _strValorTag = null;
            _strValorTag2 = null;
            _isCNPJ = false;
            _strValorTagInfAdic = null;
        }
        #endregion



        #region + "XML12_NFeXml_Prog_PreencherDadosPorTagRefNFe"

        /// <summary>
        /// Referenced NF-e keys: reads the refNFe child of each NFref element and emits it when
        /// valid.
        /// </summary>
        private void XML12_NFeXml_Prog_PreencherDadosPorTagRefNFe(string xmlCons)
        {
            string _strValorTag = string.Empty;
            // The presence test uses refNFe, but the loop visits every NFref element, including
            // ones that reference other document kinds; the refNFe lookup below filters those out.
            string _strValorTagRefNFe =
                FuncoesApoioU.ProcurarValorTag(xmlCons, "refNFe");
            if (!String.IsNullOrEmpty(_strValorTagRefNFe))
            {
                XmlDocument _xmlDoc_NFe = new XmlDocument();

                // Each reference reader in this file parses xmlCons again, so a document with
                // several reference kinds is loaded once per reader.
                _xmlDoc_NFe.LoadXml(xmlCons);
                var  _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("NFref");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region RefNFe

                    // OuterXml keeps the NFref tags around the search text.
                    _strValorTagRefNFe = _xmlNode.OuterXml;
                    if (!String.IsNullOrEmpty(_strValorTagRefNFe))
                    {
                        _strValorTag = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFe,
                                                      "refNFe");
                        // Only values passing EhStrValida are emitted, one call per qualifying
                        // NFref.
                        if (ValidacoesU.EhStrValida(_strValorTag))
                            OBJ02_1_NOVO_ReferenciaNFeChave(_strValorTag);
                    }
                    #endregion
                }
                
               
            }
            _strValorTag = null;
            _strValorTagRefNFe = null;
        }
        #endregion

        #region + "XML13_NFeXml_Prog_PreencherDadosPorTagRefNF"

        /// <summary>
        /// One OBJ02_2 call per refNF element anywhere in the document, with its six identifying
        /// fields as raw text.
        /// </summary>
        private void XML13_NFeXml_Prog_PreencherDadosPorTagRefNF(string xmlCons)
        {
            // Presence is tested on NFref; the refNF elements themselves are then found by name.
            string _strValorTagRefNF = FuncoesApoioU.ProcurarValorTag(xmlCons, "NFref");

            if (!String.IsNullOrEmpty(_strValorTagRefNF))
            {
                XmlDocument _xmlDoc_NFe = new XmlDocument();

                _xmlDoc_NFe.LoadXml(xmlCons);
                var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("refNF");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region RefNF

                    _strValorTagRefNF = _xmlNode.OuterXml;
                    if (!String.IsNullOrEmpty(_strValorTagRefNF))
                    {
                       var _strStr_CUF = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "cUF");
                        var _strAAMMRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "AAMM");
                        var _strCNPJRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "CNPJ");
                        var _StrmodeloRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "mod");
                        var _strserieRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "serie");
                        var _strnNFRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNF, "nNF");
                        // None of these fields is validated; empty lookups are passed as they
                        // come.
                        OBJ02_2_NOVO_InformacaoNFModelo_1_A1_Referenciada(_strStr_CUF, _strAAMMRef, _strCNPJRef, _StrmodeloRef,
                                                                          _strserieRef, _strnNFRef);
                        _strnNFRef = null;
                        _strserieRef = null;
                        _StrmodeloRef = null;
                        _strCNPJRef = null;
                        _strAAMMRef = null;
                        _strStr_CUF = null;
                    }
                    #endregion
                }
            }
            _strValorTagRefNF = null;
        }
        #endregion

        #region + "XML14_NFeXml_Prog_PreencherDadosPorTagRefNFP"

        /// <summary>
        /// One OBJ02_3 call per refNFP element, with a flag showing whether a CPF was found.
        /// </summary>
        private void XML14_NFeXml_Prog_PreencherDadosPorTagRefNFP(string xmlCons)
        {
            bool _isCPF=false;
            var _strValorTagRefNFP = FuncoesApoioU.ProcurarValorTag(xmlCons, "NFref");
            
            if (!String.IsNullOrEmpty(_strValorTagRefNFP))
            {
                XmlDocument _xmlDoc_NFe = new XmlDocument();

                _xmlDoc_NFe.LoadXml(xmlCons);
                var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("refNFP");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region RefNFP

                    _strValorTagRefNFP = _xmlNode.OuterXml;
                    if (!String.IsNullOrEmpty(_strValorTagRefNFP))
                    {
                        var _strStr_CUF = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "cUF");
                        var _strAAMMRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "AAMM");
                        var _strCNPJRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "CNPJ");
                        var _strCPFRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "CPF");
                        var _strIERef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "IE");
                        var _StrmodeloRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "mod");
                        var _strserieRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "serie");
                        var _strnNFRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefNFP, "nNF");
                        // The flag is true when the CPF lookup passes EhStrValida; CNPJ and CPF
                        // are both passed regardless.
                        _isCPF = ValidacoesU.EhStrValida(_strCPFRef);
                        OBJ02_3_NOVO_InformacaoNFProdutorRualReferenciada(_isCPF,_strStr_CUF, _strAAMMRef, _strCNPJRef, _strCPFRef,_strIERef,_StrmodeloRef,_strserieRef, _strnNFRef);
                        _strnNFRef = null;
                        _strserieRef = null;
                        _StrmodeloRef = null;
                        _strIERef = null;
                        _strCPFRef = null;
                        _strCNPJRef = null;
                        _strAAMMRef = null;
                        _strStr_CUF = null;
                    }
                    #endregion
                }
            }
            _isCPF = false;
            _strValorTagRefNFP = null;
        }
        #endregion

        #region + "XML15_NFeXml_Prog_PreencherDadosPorTagRefECF"

        /// <summary>
        /// One OBJ02_4 call per refECF element, with mod, nECF and nCOO as raw text.
        /// </summary>
        private void XML15_NFeXml_Prog_PreencherDadosPorTagRefECF(string xmlCons)
        {
            var _strValorTagRefECF = FuncoesApoioU.ProcurarValorTag(xmlCons, "NFref");
            
            if (!String.IsNullOrEmpty(_strValorTagRefECF))
            {
                XmlDocument _xmlDoc_NFe = new XmlDocument();

                _xmlDoc_NFe.LoadXml(xmlCons);
                var _xmlnod_boaFe = _xmlDoc_NFe.GetElementsByTagName("refECF");
                foreach (XmlNode _xmlNode in _xmlnod_boaFe)
                {
                    #region RefECF

                    _strValorTagRefECF = _xmlNode.OuterXml;
                    if (!String.IsNullOrEmpty(_strValorTagRefECF))
                    {
                        var _StrmodeloRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefECF, "mod");
                        var _strnECFRef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefECF, "nECF");
                        var _strnCOORef = FuncoesApoioU.ProcurarValorTag(_strValorTagRefECF, "nCOO");
                        // No field is validated, so a refECF with empty children still produces a
                        // call.
                        OBJ02_4_NOVO_InformacaoCupomFiscalReferenciada(_StrmodeloRef, _strnECFRef, _strnCOORef);
                        _strnCOORef = null;
                        _strnECFRef = null;
                        _StrmodeloRef = null;
                    }
                    #endregion
                }
            }
            _strValorTagRefECF = null;
        }
        #endregion

       
    }
}
