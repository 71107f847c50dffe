/*
 * Reads the item (det) elements of an NF-e XML and turns each one into calls that record a product
 * and its taxes on this manager. The single method parses the XML text and visits every det in
 * ascending nItem order. For each det it reads product fields with FuncoesApoioU.ProcurarValorTag,
 * converts them through ValidacoesU and ConversoesU, and passes them to OBJ04_AdicionarProduto. It
 * then reads the imposto content of the same det and calls the OBJ05 method for the first ICMS
 * group found, followed by the COFINS, COFINS ST, ISSQN, PIS and PIS ST methods whose groups are
 * present. None of these calls receives an item number, so for each det its product call comes
 * before its tax calls, and the next det is only read after them.
 */
namespace DalteLix.Fiscal.Negocio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using DalteLix.Fiscal.Util;
    using static DalteLix.Fiscal.Util.EnumeradoresU;

    /// <summary>
    /// Classe para gerenciamento de dados para o DFe
    /// </summary>
    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        #region [DADOS E ROBÔ XML (05 - NFe/XML)]  
        /// <summary>
        /// Preencher os dados, através da tag "det" (dentro da tag infNFe)
        /// </summary>
        /// <param name="xmlCons">XML em geral</param>
        private void XML05_NFeXml_Prog_PreencherDadosPorTagDet(string xmlCons)
        {
            // dadosTagTemp is a scratch buffer that nearly every lookup below overwrites, so each
            // value must be converted before the next ProcurarValorTag call replaces it.
            string dadosTagTemp = string.Empty;
            // strTagDet, strTagProd and strTagImposto are declared outside the loop and keep their
            // text from one det to the next; they are only read after being reassigned for the
            // current det.
            string strTagDet = string.Empty;
            string strTagProd = string.Empty;
            string strTagImposto = string.Empty;
            // The four group buffers for COFINS, ISSQN, PIS and ICMS are set to empty before their
            // group is searched for each item, so text from the previous item's group is never
            // read again.
            string strTagCOFINS = string.Empty;
            string strTagISSQN = string.Empty;
            string strTagPIS = string.Empty;
            string strTagICMS = string.Empty;
            // strTag_infAdProd is reused for two contents: first the whole det text used in the
            // NVE search, then the content of the comb group.
            string strTag_infAdProd = string.Empty;

            //3ª etapa - captura os dados, seguindo a tag "det" como referência
            //Os itens será lido de acordo com a quantidade de tag "det" existir
            //A ordem será feito conforme o "nItem"
            XmlDocument docTemp = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources (such as a DTD) that the
            // input refers to.
            docTemp.XmlResolver = null;
            // Malformed XML makes LoadXml throw here, before any product or tax call, so bad input
            // leaves nothing half-registered by this method.
            docTemp.LoadXml(xmlCons);
            // GetElementsByTagName matches by name at any depth and returns the matches in
            // document order; the OrderBy below decides the processing order.
            XmlNodeList listaTagDet = docTemp.GetElementsByTagName("det");
            // Items are ordered by nItem parsed as an integer. For example, det elements with
            // nItem "2", "10" and "1" are visited as 1, 2, 10, whereas a text sort would give "1",
            // "10", "2". OrderBy is stable, so duplicate nItem values keep their document order. A
            // det without nItem causes a NullReferenceException, and a non-integer value causes a
            // FormatException. Because the sort reads every key on the first step, the exception
            // is raised before any item is processed.
            foreach (XmlNode nodeDet in listaTagDet.Cast<XmlNode>().OrderBy(x => Convert.ToInt32(x.Attributes["nItem"].Value)))
            {
                // The flag first records whether the det starts with prod, and is later reused for
                // the imposto check of the same det.
                bool isTagProdExiste = false;
                // InnerXml serializes the det's children without the det element itself, so this
                // text is what every later string lookup searches.
                strTagDet = nodeDet.InnerXml;
                //*** Tag "det" ***

                //Se a tag "det" a primeira posição for a tag "prod", então carrega os dados e prepara chamada do método OBJ04_AdicionarProduto
                if (nodeDet.ChildNodes.Count > 0)
                {
                    // Only the first child node is checked, and it must be named exactly "prod". A
                    // det whose first child is a comment or any other element skips the whole
                    // product section, although the tax section below can still run.
                    isTagProdExiste = nodeDet.ChildNodes[0].Name == "prod";
                    // strTagProd receives the whole det text, including imposto and infAdProd, not
                    // only the prod child. This is why infAdProd and vTotTrib can be found through
                    // it later.
                    strTagProd = strTagDet;
                }
                if (isTagProdExiste)
                {
                    // Every product local is declared inside this block, so each det starts from
                    // these initial values no matter how the previous item ended.
                    string cProd, cEAN, xProd, NCM, CFOP, uCom, cEANTrib, uTrib, impostoInfAdProd;
                    decimal qCom, vUnCom, vProd, qTrib, vUnTrib;
                    int indTot;
                    // The nullable locals declared from here on stay null when their tag is absent
                    // or rejected. OBJ04_AdicionarProduto then receives null rather than zero for
                    // them, which tells it apart from a real zero.
                    string CEST = null;
                    List<string> NVE = null;
                    decimal? vFrete = null;
                    decimal? vSeg = null;
                    decimal? vDesc = null;
                    decimal? vOutro = null;
                    string infANP_cProdANP = null;
                    string infANP_descANP = null;
                    decimal? pGLP = null;
                    decimal? pGNn = null;
                    decimal? pGNi = null;
                    decimal? vPart = null;
                    string UFCons = null;
                    decimal? pBio = null;
                    Tuple<string, string> obsCont = null;
                    Tuple<string, string> obsFisco = null;
                    List<Tuple<int, int, decimal>> listOrigComb = null;
                    // xPed and nItemPed start as empty strings rather than null, so
                    // OBJ04_AdicionarProduto gets "" when the order reference is absent.
                    string infAdProd_xPed = string.Empty;
                    string infAdProd_nItemPed = string.Empty;
                    decimal? infANP_qBCProd = null;
                    decimal? infANP_vAliqProd = null;
                    decimal? infANP_vCIDE = null;
                    int? encerrante_nBico = null;
                    int? encerrante_nBomba = null;
                    int? encerrante_nTanque = null;
                    decimal? encerrante_vEncIni = null;
                    decimal? encerrante_vEncFin = null;
                    decimal? ICMSTot_vTotTrib = null;
                    dadosTagTemp = "";
                    // infAdProd is a sibling of prod inside det; it is found because strTagProd
                    // holds the whole det text.
                    impostoInfAdProd = FuncoesApoioU.ProcurarValorTag(strTagProd, "infAdProd");

                    #region Carregando o obsCont (se houver conteúdo)                
                    // The obsCont content is read first; the two-part tuple is only built from it
                    // when the lookup returns text that EhStrValida accepts.
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "obsCont");
                    if (ValidacoesU.EhStrValida(dadosTagTemp))
                    {
                        // Wrapping the extracted content in a fresh obsCont element lets the same
                        // tag search pick out xCampo and xTexto from it.
                        string obsCont_xml = "<obsCont>" + dadosTagTemp + "</obsCont>";
                        string obsContItem_xCampo = FuncoesApoioU.ProcurarValorTag(obsCont_xml, "xCampo");
                        string obsContItem_xTexto = FuncoesApoioU.ProcurarValorTag(obsCont_xml, "xTexto");
                        // Both parts must pass EhStrValida. If either fails, obsCont stays null
                        // and no partial tuple is ever passed on.
                        if (ValidacoesU.EhStrValida(obsContItem_xCampo) && ValidacoesU.EhStrValida(obsContItem_xTexto))
                            obsCont = new Tuple<string, string>(obsContItem_xCampo, obsContItem_xTexto);

                        obsContItem_xCampo = null;
                        obsContItem_xTexto = null;
                        obsCont_xml = null;

                    }
                    #endregion

                    #region Carregando o obsFisco (se houver conteúdo)                
                    // obsFisco follows the same rule as obsCont: null unless both xCampo and
                    // xTexto are valid strings.
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "obsFisco");
                    if (ValidacoesU.EhStrValida(dadosTagTemp))
                    {
                        string obsFisco_xml = "<obsFisco>" + dadosTagTemp + "</obsFisco>";
                        string obsFiscoItem_xCampo = FuncoesApoioU.ProcurarValorTag(obsFisco_xml, "xCampo");
                        string obsFiscoItem_xTexto = FuncoesApoioU.ProcurarValorTag(obsFisco_xml, "xTexto");
                        if (ValidacoesU.EhStrValida(obsFiscoItem_xCampo) && ValidacoesU.EhStrValida(obsFiscoItem_xTexto))
                            obsFisco = new Tuple<string, string>(obsFiscoItem_xCampo, obsFiscoItem_xTexto);

                        obsFiscoItem_xCampo = null;
                        obsFiscoItem_xTexto = null;
                        obsFisco_xml = null;
                    }
                    #endregion

                    #region [Tag Prod]
                    // The text fields of prod are passed to OBJ04_AdicionarProduto exactly as
                    // ProcurarValorTag returns them, with no validation at this point.
                    cProd = FuncoesApoioU.ProcurarValorTag(strTagProd, "cProd");
                    cEAN = FuncoesApoioU.ProcurarValorTag(strTagProd, "cEAN");
                    xProd = FuncoesApoioU.ProcurarValorTag(strTagProd, "xProd");
                    NCM = FuncoesApoioU.ProcurarValorTag(strTagProd, "NCM");
                    CFOP = FuncoesApoioU.ProcurarValorTag(strTagProd, "CFOP");
                    uCom = FuncoesApoioU.ProcurarValorTag(strTagProd, "uCom");
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "qCom");
                    // Required numeric fields never stay null. When EhNum does not accept the text
                    // (for instance because the tag was not found), the field becomes zero, so a
                    // missing qCom reaches OBJ04_AdicionarProduto as 0.0000M.
                    qCom = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.0000M;
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vUnCom");
                    vUnCom = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.0000M;
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vProd");
                    vProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                    cEANTrib = FuncoesApoioU.ProcurarValorTag(strTagProd, "cEANTrib");
                    uTrib = FuncoesApoioU.ProcurarValorTag(strTagProd, "uTrib");
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "qTrib");
                    qTrib = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.0000M;
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vUnTrib");
                    vUnTrib = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.0000M;
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "indTot");
                    // indTot is read as an integer with the same zero default; text that EhNum
                    // rejects as Inteiro, such as a decimal value, gives 0.
                    indTot = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                    // CEST is passed through as returned by the lookup, without the EhStrValida
                    // check used for xPed and nItemPed.
                    CEST = FuncoesApoioU.ProcurarValorTag(strTagProd, "CEST");

                    //NVE (nomenclatura revisada)
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "NVE");
                    // The det text is copied before the presence check so the NVE parse below
                    // works on the same content the lookups use.
                    strTag_infAdProd = strTagProd;
                    // The single-value lookup only serves as a presence test; when it finds text,
                    // every NVE element is then collected. When it finds none, NVE stays null
                    // instead of becoming an empty list.
                    if (!string.IsNullOrEmpty(dadosTagTemp))
                    {

                        XmlDocument docTempNode = new XmlDocument();
                        // The det text holds several sibling elements, and LoadXml needs a single
                        // root, so the text is wrapped in a prod element before parsing.
                        docTempNode.LoadXml("<prod>" + strTag_infAdProd + "</prod>");
                        // Every NVE at any depth of the det is returned in document order, so the
                        // list keeps the order in which the codes appear.
                        XmlNodeList sNosNVE = docTempNode.GetElementsByTagName("NVE");
                        NVE = new List<string>();
                        foreach (XmlNode itemNVE in sNosNVE)
                        {
                            dadosTagTemp = itemNVE.InnerText;
                            // NVE elements with empty text are skipped, so the list only carries
                            // non-empty codes.
                            if (!string.IsNullOrEmpty(dadosTagTemp))
                                NVE.Add(dadosTagTemp);
                        }
                    }

                    //Outros
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vFrete");
                    // The optional charges (freight, insurance, discount, other) stay null unless
                    // EhNum accepts the text. A present but malformed value is therefore treated
                    // like an absent one, not as zero.
                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                        vFrete = ConversoesU.ParaDec(dadosTagTemp);
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vSeg");
                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                        vSeg = ConversoesU.ParaDec(dadosTagTemp);
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vDesc");
                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                        vDesc = ConversoesU.ParaDec(dadosTagTemp);
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vOutro");
                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                        vOutro = ConversoesU.ParaDec(dadosTagTemp);
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "xPed");
                    // The order number and order item are only replaced when EhStrValida accepts
                    // them; otherwise they keep their empty-string start value.
                    if (ValidacoesU.EhStrValida(dadosTagTemp))
                        infAdProd_xPed = dadosTagTemp;
                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "nItemPed");
                    if (ValidacoesU.EhStrValida(dadosTagTemp))
                        infAdProd_nItemPed = dadosTagTemp;

                    // From here strTag_infAdProd holds the content of the comb group, and all
                    // fuel-related fields are read from that content only.
                    strTag_infAdProd = FuncoesApoioU.ProcurarValorTag(strTagProd, "comb");
                    if (!string.IsNullOrEmpty(strTag_infAdProd))
                    {
                        // CIDE data is searched inside comb, so a CIDE element elsewhere in the
                        // det is not read here.
                        string strTagCIDE = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "CIDE");
                        if (!string.IsNullOrEmpty(strTagCIDE))
                        {
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCIDE, "qBCProd");
                            // These fields are gated by EhStrValida rather than EhNum, so any text
                            // EhStrValida accepts goes straight to ParaDec without a numeric
                            // check.
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                infANP_qBCProd = ConversoesU.ParaDec(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCIDE, "vAliqProd");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                infANP_vAliqProd = ConversoesU.ParaDec(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCIDE, "vCIDE");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                infANP_vCIDE = ConversoesU.ParaDec(dadosTagTemp);

                        }
                        // The encerrante values are read from within comb; each one stays null
                        // unless its text passes EhStrValida.
                        string strTagEncerrante = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "encerrante");
                        if (!string.IsNullOrEmpty(strTagEncerrante))
                        {
                            // The nozzle, pump and tank numbers are converted with ParaInt; the
                            // opening and closing readings below use ParaDec.
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagEncerrante, "nBico");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                encerrante_nBico = ConversoesU.ParaInt(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagEncerrante, "nBomba");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                encerrante_nBomba = ConversoesU.ParaInt(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagEncerrante, "nTanque");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                encerrante_nTanque = ConversoesU.ParaInt(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagEncerrante, "vEncIni");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                encerrante_vEncIni = ConversoesU.ParaDec(dadosTagTemp);
                            dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagEncerrante, "vEncFin");
                            if (ValidacoesU.EhStrValida(dadosTagTemp))
                                encerrante_vEncFin = ConversoesU.ParaDec(dadosTagTemp);

                        }
                        // cProdANP and descANP are passed as found, so they are null only when the
                        // whole comb group is missing.
                        infANP_cProdANP = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "cProdANP");
                        infANP_descANP = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "descANP");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "pGLP");
                        // Once comb exists, pGLP, pGNn, pGNi, vPart and pBio always receive a
                        // value, with 0.00M for absent or non-numeric text. So these nullable
                        // fields are null only for items without a comb group.
                        pGLP = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "pGNn");
                        pGNn = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "pGNi");
                        pGNi = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "vPart");
                        vPart = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        // UFCons is taken as plain text with no check.
                        UFCons = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "UFCons");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTag_infAdProd, "pBio");
                        pBio = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        // The comb content is parsed as its own document, wrapped in a comb root,
                        // so the repeated origComb elements can be enumerated as nodes.
                        XmlDocument docTempNode = new XmlDocument();
                        docTempNode.LoadXml("<comb>" + strTag_infAdProd + "</comb>");
                        // Each origComb element inside comb is returned in document order, so the
                        // list keeps the order in which the origins appear.
                        XmlNodeList sNosEncerMedidor = docTempNode.GetElementsByTagName("origComb");
                        if (sNosEncerMedidor != null)
                        {
                            // The list is only created when at least one origComb exists, so
                            // OBJ04_AdicionarProduto receives null, not an empty list, for fuel
                            // without origin data.
                            if (sNosEncerMedidor.Count > 0)
                            {
                                listOrigComb = new List<Tuple<int, int, decimal>>();
                                foreach (XmlNode itemOrigComb in sNosEncerMedidor.Cast<XmlNode>())
                                {
                                    // The children of each origComb are searched one element at a
                                    // time, so values from different origins are never mixed.
                                    string OrigComb_xml = itemOrigComb.InnerXml;
                                    //indImport
                                    int OrigComb_indImport = 0;
                                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(OrigComb_xml, "indImport");
                                    // Each of the three origin fields falls back to zero when
                                    // EhNum rejects its text, so every origComb element adds
                                    // exactly one tuple.
                                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                                        OrigComb_indImport = ConversoesU.ParaInt(dadosTagTemp);
                                    //cUFOrig
                                    int OrigComb_cUFOrig = 0;
                                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(OrigComb_xml, "cUFOrig");
                                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                                        OrigComb_cUFOrig = ConversoesU.ParaInt(dadosTagTemp);
                                    //pOrig
                                    decimal OrigComb_pOrig = 0.00M;
                                    dadosTagTemp = FuncoesApoioU.ProcurarValorTag(OrigComb_xml, "pOrig");
                                    if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                                        OrigComb_pOrig = ConversoesU.ParaDec(dadosTagTemp);
                                    // The tuple order is (indImport, cUFOrig, pOrig). For example,
                                    // an origComb with indImport 1, cUFOrig 12 and pOrig 60.5
                                    // becomes Tuple(1, 12, 60.5M).
                                    listOrigComb.Add(new Tuple<int, int, decimal>(OrigComb_indImport, OrigComb_cUFOrig, OrigComb_pOrig));
                                    OrigComb_xml = null;
                                }
                            }
                        }

                        docTempNode = null;
                        sNosEncerMedidor = null;
                    }
                    #endregion

                    // The flag is reused to ask whether the second child is imposto. When the det
                    // has only one child, the flag keeps the true value from the prod check, so
                    // vTotTrib is still searched.
                    if (nodeDet.ChildNodes.Count > 1)
                    {
                        isTagProdExiste = nodeDet.ChildNodes[1].Name == "imposto";
                        strTagImposto = strTagDet;
                    }

                    #region [Tag vTotTrib]
                    if (isTagProdExiste)
                    {
                        // vTotTrib sits inside imposto but is found through strTagProd because
                        // that text is the whole det. It stays null when the lookup is empty and
                        // becomes 0.00M when its text is present but not numeric.
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagProd, "vTotTrib");
                        if (!string.IsNullOrEmpty(dadosTagTemp))
                            ICMSTot_vTotTrib = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                    }
                    #endregion

                    #region [Preenchimento do objeto para os produtos]
                    // The product is registered before any tax call for this det. All 43 arguments
                    // are positional and many neighbouring ones share a type, so swapping two of
                    // them still compiles but silently moves a value to another field.
                    OBJ04_AdicionarProduto(
                        cProd,
                        cEAN,
                        xProd,
                        NCM,
                        CFOP,
                        uCom,
                        qCom,
                        vUnCom,
                        vProd,
                        cEANTrib,
                        uTrib,
                        qTrib,
                        vUnTrib,
                        indTot,
                        infAdProd_xPed,
                        infAdProd_nItemPed,
                        CEST,
                        NVE,
                        vFrete,
                        vSeg,
                        vDesc,
                        vOutro,
                        infANP_cProdANP,
                        infANP_descANP,
                        pGLP,
                        pGNn,
                        pGNi,
                        vPart,
                        UFCons,
                        infANP_qBCProd,
                        infANP_vAliqProd,
                        infANP_vCIDE,
                        encerrante_nBico,
                        encerrante_nBomba,
                        encerrante_nTanque,
                        encerrante_vEncIni,
                        encerrante_vEncFin,
                        pBio,
                        impostoInfAdProd,
                        obsCont,
                        obsFisco,
                        listOrigComb,
                        ICMSTot_vTotTrib
                    );

                    #region [Resetar variáveis]
                    // Clearing the product locals after the call marks the end of the product
                    // step; the next det re-declares them anyway.
                    infAdProd_nItemPed = null;
                    infAdProd_xPed = null;
                    UFCons = null;
                    infANP_descANP = null;
                    infANP_cProdANP = null;
                    CEST = null;
                    uTrib = null;
                    cEANTrib = null;
                    uCom = null;
                    CFOP = null;
                    NCM = null;
                    xProd = null;
                    cEAN = null;
                    cProd = null;
                    vUnTrib = vProd = qTrib = vUnCom = qCom = 0.00M;
                    vPart = pGNi = pGNn = pGLP = vOutro = vDesc = vSeg = vFrete = null;
                    indTot = 0;
                    NVE = null;
                    ICMSTot_vTotTrib = encerrante_vEncFin = encerrante_vEncIni =
                        infANP_vCIDE = infANP_vAliqProd = infANP_qBCProd = null;
                    pBio = null;
                    listOrigComb = null;
                    obsCont = null;
                    obsFisco = null;
                    impostoInfAdProd = null;
                    encerrante_nTanque = encerrante_nBomba = encerrante_nBico = null;
                    #endregion


                    #endregion
                }

                // The tax section does not depend on the product section. It runs for any det
                // whose second child node is named imposto, even when there was no prod and so no
                // product call.
                isTagProdExiste = false;
                if (nodeDet.ChildNodes.Count > 1)
                {
                    // As with strTagProd, strTagImposto is the whole det text, so the tax lookups
                    // below also search the prod content.
                    isTagProdExiste = nodeDet.ChildNodes[1].Name == "imposto";
                    strTagImposto = strTagDet;
                }
                if (isTagProdExiste)
                {
                    #region [Tags Impostos]

                    #region [Tags ICMS - Tipo de Impostos]
                    // ICMS groups are tested in a fixed order (00, 10, 20, 30, 40, 51, 60, 70, 90,
                    // Part, ST, then the Simples Nacional groups 101 to 900). Only the first group
                    // found is recorded, and an item with none of these groups gets no OBJ05 call.
                    strTagICMS = string.Empty;
                    // Each branch looks its group up twice, once to test and once to keep its
                    // content. Adding a group means adding both lookups and placing the branch at
                    // the right position in this chain.
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS00")))
                    {
                        #region [Tag ICMS00 - Tributado integralmente]
                        // Lookups for this branch are made on the group content alone, so fields
                        // with the same name in other groups of the det are not picked up.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS00");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        // In ICMS00 every field is required, so each one falls back to zero when
                        // EhNum rejects its text.
                        int ICMS00_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMS00_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMS00_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal ICMS00_pICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal ICMS00_vICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        // Branches for the regular ICMS groups pass a null CSOSN as the last
                        // argument.
                        int? ICMS00_CSOSN = null;
                        // The arguments are passed in the order orig, modBC, vBC, pICMS, vICMS,
                        // CSOSN.
                        OBJ05_ICMS00(ICMS00_orig, ICMS00_modBC, ICMS00_vBC, ICMS00_pICMS, ICMS00_vICMS, ICMS00_CSOSN);

                        #region [Resetar variáveis]

                        // These resets only affect locals of this branch, which go out of scope
                        // when it ends.
                        ICMS00_orig = ICMS00_modBC = 0;
                        ICMS00_vBC = ICMS00_pICMS = ICMS00_vICMS = 0.00M;
                        #endregion

                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS10")))
                    {
                        #region [Tag ICMST10 - Tributado integralmente COM ST]
                        // ICMS10 adds the substitution fields (modBCST, pRedBCST, vBCST, pICMSST,
                        // vICMSST) to the ICMS00 fields, and all of them default to zero.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS10");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS10_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMS10_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMS10_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal ICMS10_pICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal ICMS10_vICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMS10_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal ICMS10_pRedBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMS10_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMS10_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMS10_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        //Pode ser zero ou não conter essa tag (segundo os manuais)                        
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        // pMVAST has three outcomes: null when the lookup returns nothing, the
                        // converted value when EhNum accepts it, and 0.00M when text is present
                        // but rejected.
                        decimal? ICMS10_pMVAST = null;
                        if (!string.IsNullOrEmpty(dadosTagTemp))
                            ICMS10_pMVAST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        int? ICMS10_CSOSN = null;
                        // The argument order matches the read order, with pMVAST just before the
                        // null CSOSN.
                        OBJ05_ICMS10(ICMS10_orig, ICMS10_modBC, ICMS10_vBC, ICMS10_pICMS, ICMS10_vICMS,
                        ICMS10_modBCST, ICMS10_pRedBCST, ICMS10_vBCST, ICMS10_pICMSST, ICMS10_vICMSST, ICMS10_pMVAST,
                        ICMS10_CSOSN);

                        #region [Resetar variáveis]
                        ICMS10_modBCST = ICMS10_modBC = ICMS10_orig = 0;
                        ICMS10_pICMS = ICMS10_pICMSST = ICMS10_pRedBCST = ICMS10_vBC = ICMS10_vBCST = ICMS10_vICMS = ICMS10_vICMSST = 0.00M;
                        ICMS10_pMVAST = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS20")))
                    {
                        #region [Tag ICMS20 - Tributado com redução de base de cálculo]
                        // ICMS20 reads pRedBC between modBC and vBC, and passes it in that same
                        // position.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS20");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS20_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMS20_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        // A missing or non-numeric reduction percentage becomes 0.00M, not null.
                        decimal ICMS20_pRedBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMS20_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal ICMS20_pICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal ICMS20_vICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "motDesICMS");
                        // motDesICMS and vICMSDeson follow the three-way rule: null when absent,
                        // the converted value when numeric, zero when present but rejected by
                        // EhNum.
                        int? ICMS20_motDesICMS = null;
                        if (!string.IsNullOrEmpty(dadosTagTemp))
                            ICMS20_motDesICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDeson");
                        decimal? ICMS20_vICMSDeson = null;
                        if (!string.IsNullOrEmpty(dadosTagTemp))
                            ICMS20_vICMSDeson = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        int? ICMS20_CSOSN = null;
                        // The reason code comes before the relieved amount in the call, matching
                        // the read order.
                        OBJ05_ICMS20(ICMS20_orig, ICMS20_modBC, ICMS20_pRedBC, ICMS20_vBC, ICMS20_pICMS, ICMS20_vICMS, ICMS20_motDesICMS, ICMS20_vICMSDeson, ICMS20_CSOSN);
                        #region [Resetar variáveis]
                        ICMS20_modBC = ICMS20_orig = 0;
                        // The relieved amount is first set to zero and then to null a few steps
                        // later; both only touch branch locals.
                        ICMS20_vICMSDeson = ICMS20_vICMS = ICMS20_vBC = ICMS20_pRedBC = ICMS20_pICMS = 0.00M;
                        ICMS20_motDesICMS = null;
                        ICMS20_vICMSDeson = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS30")))
                    {
                        #region [Tag ICMS30 - Isenta ou não tributada e com cobrança do ICMS por substituição tributária]
                        // ICMS30 reads no modBC, vBC or own-operation ICMS values; only the
                        // substitution fields and the relief data are read.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS30");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS30_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMS30_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMS30_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMS30_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMS30_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "motDesICMS");
                        // Here motDesICMS and vICMSDeson are not nullable, so OBJ05_ICMS30 always
                        // receives a number, with zero when the tag is absent.
                        int ICMS30_motDesICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDeson");
                        decimal ICMS30_vICMSDeson = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        // Although declared nullable, pMVAST always gets a value in this branch:
                        // 0.00M when EhNum rejects the text.
                        decimal? ICMS30_pMVAST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        // pRedBCST stays null unless its text is numeric, unlike pMVAST just
                        // above.
                        decimal? ICMS30_pRedBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS30_pRedBCST = ConversoesU.ParaDec(dadosTagTemp);

                        int? ICMS30_CSOSN = null;
                        // The call takes ten arguments in read order, ending with pMVAST, pRedBCST
                        // and the null CSOSN.
                        OBJ05_ICMS30(ICMS30_orig, ICMS30_modBCST, ICMS30_vBCST, ICMS30_pICMSST, ICMS30_vICMSST, ICMS30_motDesICMS, ICMS30_vICMSDeson, ICMS30_pMVAST, ICMS30_pRedBCST, ICMS30_CSOSN);
                        #region [Resetar variáveis]
                        ICMS30_motDesICMS = ICMS30_modBCST = ICMS30_orig = 0;
                        ICMS30_vICMSDeson = ICMS30_vICMSST = ICMS30_vBCST = ICMS30_pICMSST = 0.00M;
                        ICMS30_pRedBCST = null;
                        ICMS30_pMVAST = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS40")))
                    {
                        #region [Tag ICMS40 - Isenta, não tributada ou diferida]
                        // ICMS40 carries its CST as text taken from the group, which keeps the
                        // exact code string as written in the XML.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS40");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS40_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        string ICMS40_CST = FuncoesApoioU.ProcurarValorTag(strTagICMS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "motDesICMS");
                        int? ICMS40_motDesICMS = null;
                        // The relief reason and amount stay null when absent or non-numeric.
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMS40_motDesICMS = ConversoesU.ParaInt(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDeson");
                        decimal? ICMS40_vICMSDeson = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS40_vICMSDeson = ConversoesU.ParaDec(dadosTagTemp);
                        // ICMS40 passes a literal null instead of a CSOSN variable.
                        OBJ05_ICMS40(ICMS40_orig, ICMS40_CST, ICMS40_motDesICMS, ICMS40_vICMSDeson, null);
                        ICMS40_orig = 0;
                        ICMS40_CST = null;
                        ICMS40_motDesICMS = null;
                        ICMS40_vICMSDeson = null;
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS51")))
                    {
                        #region [Tag ICMS51 - Diferimento]
                        // In ICMS51 only orig and modBC are required; every other value is
                        // nullable and stays null unless EhNum accepts it.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS51");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS51_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMS51_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        decimal? ICMS51_pRedBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_pRedBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal? ICMS51_vBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_vBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal? ICMS51_pICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_pICMS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSOp");
                        decimal? ICMS51_vICMSOp = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_vICMSOp = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pDif");
                        decimal? ICMS51_pDif = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_pDif = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDif");
                        decimal? ICMS51_vICMSDif = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_vICMSDif = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal? ICMS51_vICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS51_vICMS = ConversoesU.ParaDec(dadosTagTemp);

                        int? ICMS51_CSOSN = null;
                        // The order is pRedBC, vBC, pICMS, vICMSOp, pDif, vICMSDif, vICMS, so
                        // vICMS comes last even though it relates to vICMSOp and vICMSDif.
                        OBJ05_ICMS51(ICMS51_orig, ICMS51_modBC, ICMS51_pRedBC, ICMS51_vBC, ICMS51_pICMS, ICMS51_vICMSOp, ICMS51_pDif, ICMS51_vICMSDif, ICMS51_vICMS, ICMS51_CSOSN);
                        #region [Resetar variáveis]
                        ICMS51_modBC = ICMS51_orig = 0;
                        ICMS51_vICMS = ICMS51_vICMSDif = ICMS51_pDif = ICMS51_vICMSOp = ICMS51_pICMS = ICMS51_vBC = ICMS51_pRedBC = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS60")))
                    {
                        #region [Tag ICMS60 - ICMS cobrado anteriormente por substituição tributária]
                        // ICMS60 reads only orig as required; every retained, FCP and effective
                        // value below is nullable.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS60");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS60_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCSTRet");
                        decimal? ICMS60_vBCSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vBCSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSTRet");
                        decimal? ICMS60_vICMSSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vICMSSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pST");
                        decimal? ICMS60_pST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_pST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSubstituto");
                        decimal? ICMS60_vICMSSubstituto = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vICMSSubstituto = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCFCPSTRet");
                        // The three FCP values read below are each checked on their own, so any
                        // one of them can be present while the others stay null.
                        decimal? ICMS60_vBCFCPSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vBCFCPSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pFCPSTRet");
                        decimal? ICMS60_pFCPSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_pFCPSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vFCPSTRet");
                        decimal? ICMS60_vFCPSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vFCPSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        // The effective-base group (pRedBCEfet, vBCEfet, pICMSEfet, vICMSEfet)
                        // follows the same null-when-rejected rule.
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCEfet");
                        decimal? ICMS60_pRedBCEfet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_pRedBCEfet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCEfet");
                        decimal? ICMS60_vBCEfet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vBCEfet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSEfet");
                        decimal? ICMS60_pICMSEfet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_pICMSEfet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSEfet");
                        decimal? ICMS60_vICMSEfet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS60_vICMSEfet = ConversoesU.ParaDec(dadosTagTemp);

                        int? ICMS60_CSOSN = null;
                        // Thirteen arguments: orig, eleven nullable decimals in read order, then
                        // the null CSOSN. Adjacent decimals can be swapped without any compiler
                        // error.
                        OBJ05_ICMS60(ICMS60_orig, ICMS60_vBCSTRet, ICMS60_vICMSSTRet, ICMS60_pST, ICMS60_vICMSSubstituto,
                            ICMS60_vBCFCPSTRet, ICMS60_pFCPSTRet, ICMS60_vFCPSTRet, ICMS60_pRedBCEfet, ICMS60_vBCEfet, ICMS60_pICMSEfet, ICMS60_vICMSEfet, ICMS60_CSOSN);
                        #region [Resetar variáveis]
                        ICMS60_orig = 0;
                        ICMS60_vICMSSubstituto = ICMS60_pST = ICMS60_vICMSSTRet = ICMS60_vBCSTRet = null;
                        ICMS60_vICMSEfet = ICMS60_pICMSEfet = ICMS60_vBCEfet = ICMS60_pRedBCEfet = ICMS60_vFCPSTRet = ICMS60_pFCPSTRet = ICMS60_vBCFCPSTRet = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS70")))
                    {
                        #region [Tag ICMS70 - Com redução de base de cálculo e cobrança do ICMS por substituição tributária]
                        // ICMS70 combines required own-operation and substitution fields, which
                        // default to zero, with optional ones that stay null.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS70");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS70_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMS70_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        decimal ICMS70_pRedBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMS70_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal ICMS70_pICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal ICMS70_vICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMS70_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMS70_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMS70_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMS70_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDeson");
                        // vICMSDeson and motDesICMS are optional here and stay null when EhNum
                        // rejects them.
                        decimal? ICMS70_vICMSDeson = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS70_vICMSDeson = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "motDesICMS");
                        int? ICMS70_motDesICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMS70_motDesICMS = ConversoesU.ParaInt(dadosTagTemp);

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        decimal? ICMS70_pMVAST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS70_pMVAST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMS70_pRedBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS70_pRedBCST = ConversoesU.ParaDec(dadosTagTemp);

                        int? ICMS70_CSOSN = null;
                        // The call order differs from the read order: pMVAST and pRedBCST are
                        // passed before vICMSDeson and motDesICMS. All three decimals are
                        // nullable, so moving one of them still compiles.
                        OBJ05_ICMS70(ICMS70_orig, ICMS70_modBC, ICMS70_pRedBC, ICMS70_vBC, ICMS70_pICMS, ICMS70_vICMS,
                            ICMS70_modBCST, ICMS70_vBCST, ICMS70_pICMSST, ICMS70_vICMSST, ICMS70_pMVAST, ICMS70_pRedBCST,
                            ICMS70_vICMSDeson, ICMS70_motDesICMS, ICMS70_CSOSN);

                        #region [Resetar variáveis]
                        ICMS70_modBCST = ICMS70_modBC = ICMS70_orig = 0;
                        ICMS70_vICMSST = ICMS70_vBCST = ICMS70_pICMSST = ICMS70_vICMS = ICMS70_vBC = ICMS70_pRedBC = ICMS70_pICMS = 0.00M;
                        ICMS70_motDesICMS = null;
                        ICMS70_vICMSDeson = ICMS70_pMVAST = ICMS70_pRedBCST = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS90")))
                    {
                        #region [Tag ICMS90 - Outros]
                        // In ICMS90 only orig and vBC are required; every other field, including
                        // modBC, is nullable.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMS90");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMS90_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMS90_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        // Each optional ICMS90 field is converted only when EhNum accepts its
                        // text, so malformed input arrives as null rather than zero.
                        decimal? ICMS90_pRedBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_pRedBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int? ICMS90_modBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMS90_modBCST = ConversoesU.ParaInt(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal? ICMS90_vBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_vBCST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal? ICMS90_pICMSST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_pICMSST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal? ICMS90_vICMSST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_vICMSST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal? ICMS90_pICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_pICMS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal? ICMS90_vICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_vICMS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int? ICMS90_modBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMS90_modBC = ConversoesU.ParaInt(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        decimal? ICMS90_pMVAST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_pMVAST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMS90_pRedBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_pRedBCST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSDeson");
                        decimal? ICMS90_vICMSDeson = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMS90_vICMSDeson = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "motDesICMS");
                        int? ICMS90_motDesICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMS90_motDesICMS = ConversoesU.ParaInt(dadosTagTemp);
                        int? ICMS90_CSOSN = null;
                        // The arguments follow the read order, which places modBC after vICMS
                        // rather than second as in ICMS00.
                        OBJ05_ICMS90(ICMS90_orig, ICMS90_vBC, ICMS90_pRedBC, ICMS90_modBCST,
                            ICMS90_vBCST, ICMS90_pICMSST, ICMS90_vICMSST, ICMS90_pICMS, ICMS90_vICMS,
                            ICMS90_modBC, ICMS90_pMVAST, ICMS90_pRedBCST, ICMS90_vICMSDeson, ICMS90_motDesICMS, ICMS90_CSOSN);

                        #region [Resetar variáveis]
                        // The ICMS90 locals are cleared one by one after the call.
                        ICMS90_orig = 0;
                        ICMS90_vBC = 0.00M;
                        ICMS90_pRedBC = null;
                        ICMS90_modBCST = null;
                        ICMS90_vBCST = null;
                        ICMS90_pICMSST = null;
                        ICMS90_pRedBCST = null;
                        ICMS90_vICMSST = null;
                        ICMS90_pICMS = null;
                        ICMS90_vICMS = null;
                        ICMS90_modBC = null;
                        ICMS90_pMVAST = null;
                        ICMS90_vICMSDeson = null;
                        ICMS90_motDesICMS = null;
                        #endregion
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSPart")))
                    {
                        #region tag ICMSPart - Partilha do ICMS entre a UF de origem e UF de destino ou para a UF definida na legislação, nas operações com consumidor final.

                        #region [Variaveis ICMSPart]
                        // ICMSPart reads a full ICMS plus substitution set, with the extra pBCOp
                        // and UFST fields.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSPart");

                        #region Recuperando os tags sem os nomes original do contexto

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSPart_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        // As in ICMS40, CST is kept as the text found in the group.
                        string ICMSPart_CST = FuncoesApoioU.ProcurarValorTag(strTagICMS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMSPart_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        decimal ICMSPart_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal ICMSPart_pICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal ICMSPart_vICMS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMSPart_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMSPart_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMSPart_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMSPart_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pBCOp");
                        decimal ICMSPart_pBCOp = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        // UFST is passed as plain text with no validation.
                        string ICMSPart_UFST = FuncoesApoioU.ProcurarValorTag(strTagICMS, "UFST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        // pRedBC, pMVAST and pRedBCST are nullable but always receive a value,
                        // 0.00M when absent or non-numeric.
                        decimal? ICMSPart_pRedBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        decimal? ICMSPart_pMVAST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMSPart_pRedBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        #endregion
                        #endregion

                        // Sixteen arguments, ending with a literal null; CST and UFST are the only
                        // strings, at the second and twelfth positions.
                        OBJ05_ICMSPart(ICMSPart_orig, ICMSPart_CST, ICMSPart_modBC, ICMSPart_vBC, ICMSPart_pICMS, ICMSPart_vICMS,
                            ICMSPart_modBCST, ICMSPart_vBCST, ICMSPart_pICMSST, ICMSPart_vICMSST, ICMSPart_pBCOp, ICMSPart_UFST,
                            ICMSPart_pRedBC, ICMSPart_pMVAST, ICMSPart_pRedBCST, null);

                        ICMSPart_modBC = ICMSPart_modBCST = ICMSPart_orig = 0;
                        ICMSPart_UFST = ICMSPart_CST = null;
                        ICMSPart_vBC = ICMSPart_vBCST = ICMSPart_vICMS = ICMSPart_vICMSST = ICMSPart_pBCOp = ICMSPart_pICMS = ICMSPart_pICMSST = 0.00M;
                        ICMSPart_pRedBC = ICMSPart_pMVAST = ICMSPart_pRedBCST = null;

                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSST")))
                    {
                        #region tag ICMSST - ICMS Retido por Substituição Tributária (Técnica da não cumulatividade)

                        #region [Variaveis ICMSST]
                        // ICMSST reads the retained and destination substitution values.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSST");

                        #region Recuperando os tags sem os nomes original do contexto

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSST_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        string ICMSST_CST = FuncoesApoioU.ProcurarValorTag(strTagICMS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCSTRet");
                        // The four retained and destination values default to zero; only pST and
                        // vICMSSubstituto can stay null.
                        decimal ICMSST_vBCSTRet = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSTRet");
                        decimal ICMSST_vICMSSTRet = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCSTDest");
                        decimal ICMSST_vBCSTDest = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSTDest");
                        decimal ICMSST_vICMSSTDest = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pST");
                        // pST and vICMSSubstituto stay null unless EhNum accepts their text.
                        decimal? ICMSST_pST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSST_pST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSubstituto");
                        decimal? ICMSST_vICMSSubstituto = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSST_vICMSSubstituto = ConversoesU.ParaDec(dadosTagTemp);
                        #endregion
                        #endregion

                        // The call passes the values in read order, followed by a literal null.
                        OBJ05_ICMSST(ICMSST_orig, ICMSST_CST, ICMSST_vBCSTRet, ICMSST_vICMSSTRet, ICMSST_vBCSTDest, ICMSST_vICMSSTDest,
                            ICMSST_pST, ICMSST_vICMSSubstituto, null);

                        ICMSST_orig = 0;
                        ICMSST_CST = null;
                        ICMSST_vBCSTRet = ICMSST_vICMSSTRet = ICMSST_vBCSTDest = ICMSST_vICMSSTDest = 0.00M;
                        ICMSST_pST = null;
                        ICMSST_vICMSSubstituto = null;

                        #endregion
                    }
                    #endregion
                    #region tag ICMSSN101 - Simples Nacional (Permite aproveitamento do crédito)                    

                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN101")))
                    {
                        #region [Variaveis ICMSSN101]
                        // ICMSSN101 reads only orig and the two credit fields.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN101");

                        #region Recuperando os tags sem os nomes original do contexto

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN101_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        // The value is read from the tag "pCredSN" and passed on as the credit
                        // rate argument.
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pCredSN");
                        decimal ICMSSN101_valorAliqCalCredSN = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vCredICMSSN");
                        decimal ICMSSN101_vCredICMSSN = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        #endregion
                        #endregion

                        // The credit rate is passed before the credit amount, followed by a
                        // literal null.
                        OBJ05_ICMSSN101(ICMSSN101_orig, ICMSSN101_valorAliqCalCredSN, ICMSSN101_vCredICMSSN, null);

                        ICMSSN101_orig = 0;
                        ICMSSN101_valorAliqCalCredSN = 0.00M;
                        ICMSSN101_vCredICMSSN = 0.0M;

                    }
                    #endregion
                    #region tag ICMSSN102 - Simples Nacional (Sem Permissão de crédito)
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN102")))
                    {
                        #region [Variaveis ICMSSN102]
                        // ICMSSN102 reads CSOSN as text from the group and passes it through as a
                        // string.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN102");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN102_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        string ICMSSN102_CSOSN = FuncoesApoioU.ProcurarValorTag(strTagICMS, "CSOSN");
                        #endregion


                        // Only orig and the CSOSN text are passed here.
                        OBJ05_ICMSSN102(ICMSSN102_orig, ICMSSN102_CSOSN, null);

                        ICMSSN102_orig = 0;
                        ICMSSN102_CSOSN = null;
                    }
                    #endregion
                    #region tag ICMSSN201 - Simples Nacional (com permissão de crédito e com cobrança do ICMS por substituição tributária)
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN201")))
                    {
                        #region [Variaveis ICMSSN201]
                        // ICMSSN201 has no CSOSN read; all of its numeric fields fall back to
                        // zero.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN201");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN201_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMSSN201_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMSSN201_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMSSN201_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMSSN201_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pCredSN");
                        decimal ICMSSN201_valorAliqCalCredSN = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vCredICMSSN");
                        decimal ICMSSN201_vCredICMSSN = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        // pMVAST and pRedBCST are nullable but always set here, with 0.00M when
                        // rejected, unlike ICMSSN202 where they stay null.
                        decimal? ICMSSN201_pMVAST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMSSN201_pRedBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        #endregion

                        // Ten arguments: the substitution values, then the credit rate and amount,
                        // then pMVAST and pRedBCST.
                        OBJ05_ICMSSN201(ICMSSN201_orig, ICMSSN201_modBCST, ICMSSN201_vBCST, ICMSSN201_pICMSST, ICMSSN201_vICMSST,
                            ICMSSN201_valorAliqCalCredSN, ICMSSN201_vCredICMSSN, ICMSSN201_pMVAST, ICMSSN201_pRedBCST, null);

                        ICMSSN201_orig = ICMSSN201_modBCST = 0;
                        ICMSSN201_vBCST = ICMSSN201_pICMSST = ICMSSN201_vICMSST = ICMSSN201_valorAliqCalCredSN = ICMSSN201_vCredICMSSN = 0.00M;
                        ICMSSN201_pMVAST = ICMSSN201_pRedBCST = null;
                    }
                    #endregion
                    #region tag ICMSSN202 - Simples Nacional (sem permissão de crédito com cobrança do ICMS por substituição tributária)
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN202")))
                    {
                        #region [Variaveis ICMSSN202]
                        // ICMSSN202 reads CSOSN as text, like ICMSSN102.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN202");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN202_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        string ICMSSN202_CSOSN = FuncoesApoioU.ProcurarValorTag(strTagICMS, "CSOSN");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int ICMSSN202_modBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal ICMSSN202_vBCST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal ICMSSN202_pICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal ICMSSN202_vICMSST = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        // In this group pMVAST and pRedBCST stay null when absent or non-numeric.
                        decimal? ICMSSN202_pMVAST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN202_pMVAST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMSSN202_pRedBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN202_pRedBCST = ConversoesU.ParaDec(dadosTagTemp);

                        #endregion

                        // CSOSN is the second argument here, between orig and modBCST.
                        OBJ05_ICMSSN202(ICMSSN202_orig, ICMSSN202_CSOSN, ICMSSN202_modBCST, ICMSSN202_vBCST, ICMSSN202_pICMSST, ICMSSN202_vICMSST, ICMSSN202_pMVAST, ICMSSN202_pRedBCST, null);

                        ICMSSN202_orig = ICMSSN202_modBCST = 0;
                        ICMSSN202_CSOSN = null;
                        ICMSSN202_vBCST = ICMSSN202_pICMSST = ICMSSN202_vICMSST = 0.00M;
                        ICMSSN202_pMVAST = ICMSSN202_pRedBCST = null;
                    }
                    #endregion
                    #region tag ICMSSN500 - Simples Nacional (Cobrado Anteriormente por Substituição Tributária)
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN500")))
                    {
                        #region [Variaveis ICMSSN500]
                        // ICMSSN500 reads only the retained substitution values, each of them
                        // nullable.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN500");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN500_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCSTRet");
                        decimal? ICMSSN500_vBCSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN500_vBCSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSTRet");
                        decimal? ICMSSN500_vICMSSTRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN500_vICMSSTRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pST");
                        decimal? ICMSSN500_pST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN500_pST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSSubstituto");
                        decimal? ICMSSN500_vICMSSubstituto = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN500_vICMSSubstituto = ConversoesU.ParaDec(dadosTagTemp);
                        #endregion

                        // The retained base and amount are passed before pST and vICMSSubstituto.
                        OBJ05_ICMSSN500(ICMSSN500_orig, ICMSSN500_vBCSTRet, ICMSSN500_vICMSSTRet, ICMSSN500_pST, ICMSSN500_vICMSSubstituto, null);

                        ICMSSN500_orig = 0;
                        ICMSSN500_vICMSSTRet = ICMSSN500_vBCSTRet = null;
                        ICMSSN500_pST = ICMSSN500_vICMSSubstituto = null;

                    }
                    #endregion

                    #region tag ICMSSN900 - Simples Nacional (Outros)
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN900")))
                    {
                        #region [Variaveis ICMSSN900]
                        // In ICMSSN900 orig and modBC are required integers; every amount and rate
                        // is nullable.
                        strTagICMS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ICMSSN900");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "orig");
                        int ICMSSN900_orig = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBC");
                        int ICMSSN900_modBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBC");
                        // vBC is nullable here, unlike in the ICMS00 to ICMS70 groups, so a
                        // missing base arrives as null.
                        decimal? ICMSSN900_vBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_vBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBC");
                        decimal? ICMSSN900_pRedBC = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_pRedBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMS");
                        decimal? ICMSSN900_pICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_pICMS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMS");
                        decimal? ICMSSN900_vICMS = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_vICMS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "modBCST");
                        int? ICMSSN900_modBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ICMSSN900_modBCST = ConversoesU.ParaInt(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pMVAST");
                        decimal? ICMSSN900_pMVAST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_pMVAST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pRedBCST");
                        decimal? ICMSSN900_pRedBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_pRedBCST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vBCST");
                        decimal? ICMSSN900_vBCST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_vBCST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pICMSST");
                        decimal? ICMSSN900_pICMSST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_pICMSST = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vICMSST");
                        decimal? ICMSSN900_vICMSST = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_vICMSST = ConversoesU.ParaDec(dadosTagTemp);
                        // As in ICMSSN101, the credit rate is read from "pCredSN".
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "pCredSN");
                        decimal? ICMSSN900_valorAliqCalCredSN = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_valorAliqCalCredSN = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagICMS, "vCredICMSSN");
                        decimal? ICMSSN900_vCredICMSSN = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ICMSSN900_vCredICMSSN = ConversoesU.ParaDec(dadosTagTemp);
                        #endregion

                        // Fifteen arguments in read order; the credit rate and amount come last
                        // before the literal null.
                        OBJ05_ICMSSN900(ICMSSN900_orig, ICMSSN900_modBC, ICMSSN900_vBC, ICMSSN900_pRedBC, ICMSSN900_pICMS, ICMSSN900_vICMS, ICMSSN900_modBCST,
                            ICMSSN900_pMVAST, ICMSSN900_pRedBCST, ICMSSN900_vBCST, ICMSSN900_pICMSST, ICMSSN900_vICMSST, ICMSSN900_valorAliqCalCredSN, ICMSSN900_vCredICMSSN, null);

                        ICMSSN900_orig = ICMSSN900_modBC = 0;
                        ICMSSN900_modBCST = null;
                        ICMSSN900_vBC = ICMSSN900_pRedBC = ICMSSN900_pICMS = ICMSSN900_vICMS = null;
                        ICMSSN900_pMVAST = ICMSSN900_pRedBCST = null;
                        ICMSSN900_vBCST = ICMSSN900_pICMSST = ICMSSN900_vICMSST = null;
                        ICMSSN900_valorAliqCalCredSN = ICMSSN900_vCredICMSSN = null;
                    }
                    #endregion
                    #region [COFINS - Tipo de Imposto]
                    // The COFINS groups are searched whatever happened in the ICMS chain, and only
                    // the first of Aliq, NT, Outr and Qtde is recorded.
                    strTagCOFINS = string.Empty;
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSAliq")))
                    {
                        #region [Tag COFINSAliq - Fração em reais]
                        strTagCOFINS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSAliq");

                        // CST is kept as text; the three values default to zero when rejected.
                        string COFINSAliq_CST = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vBC");
                        decimal COFINSAliq_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "pCOFINS");
                        decimal COFINSAliq_pCOFINS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vCOFINS");
                        decimal COFINSAliq_vCOFINS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        // The arguments are CST, base, rate and amount, followed by a literal
                        // null.
                        OBJ06_COFINSAliq(COFINSAliq_CST, COFINSAliq_vBC, COFINSAliq_pCOFINS, COFINSAliq_vCOFINS, null);
                        COFINSAliq_CST = null;
                        COFINSAliq_vCOFINS = COFINSAliq_pCOFINS = COFINSAliq_vBC = 0.00M;

                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSNT")))
                    {
                        #region [Tag COFINSNT - COFINS não tributada]
                        // COFINSNT carries only its CST.
                        strTagCOFINS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSNT");

                        string COFINSNT_CST = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "CST");
                        OBJ06_COFINSNT(COFINSNT_CST, null);
                        COFINSNT_CST = null;
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSOutr")))
                    {
                        #region [Tag COFINSOutr - COFINS outras]
                        // COFINSOutr keeps every value nullable, so a missing base or rate reaches
                        // OBJ06_COFINSOutr as null rather than zero.
                        decimal? COFINSOutr_vBC = null;
                        decimal? COFINSOutr_pCOFINS = null;
                        decimal? COFINSOutr_qBCProd = null;
                        decimal? COFINSOutr_vCOFINS = null;
                        decimal? COFINSOutr_vAliqProd = null;


                        strTagCOFINS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSOutr");


                        string COFINSOutr_CST = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vBC");
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            COFINSOutr_vBC = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "pCOFINS");
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            COFINSOutr_pCOFINS = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "qBCProd");
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            COFINSOutr_qBCProd = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vAliqProd");
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            COFINSOutr_vAliqProd = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vCOFINS");
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            COFINSOutr_vCOFINS = ConversoesU.ParaDec(dadosTagTemp);
                        // The call order matches the read order: base and rate, then quantity and
                        // unit amount, then the COFINS value.
                        OBJ06_COFINSOutr(COFINSOutr_CST, COFINSOutr_vBC, COFINSOutr_pCOFINS, COFINSOutr_qBCProd, COFINSOutr_vAliqProd, COFINSOutr_vCOFINS, null);
                        COFINSOutr_CST = null;
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSQtde")))
                    {
                        #region [Tag COFINSQtde - Cálculo em Reais]

                        // COFINSQtde reads no CST; only quantity, unit amount and value are
                        // passed.
                        strTagCOFINS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSQtde");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "qBCProd");
                        decimal COFINSQtde_qBCProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vAliqProd");
                        decimal COFINSQtde_vAliqProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagCOFINS, "vCOFINS");
                        decimal COFINSQtde_vCOFINS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        // Arguments are quantity, unit amount and value, followed by a literal
                        // null.
                        OBJ06_COFINSQtde(COFINSQtde_qBCProd, COFINSQtde_vAliqProd, COFINSQtde_vCOFINS, null);
                        COFINSQtde_qBCProd = COFINSQtde_vAliqProd = COFINSQtde_vCOFINS = 0.00M;
                        #endregion
                    }
                    #region [Grupo COFINSST - COFINS ST]
                    // COFINSST is tested with its own if, not as part of the chain above, so an
                    // item can record both a COFINS group and COFINS ST.
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSST")))
                    {
                        #region [Tag COFINSST - Tributação do COFINS ST]

                        // The COFINS ST content is kept in a local used only by this block.
                        string COFINSST_strTagInserirCOFINSST = FuncoesApoioU.ProcurarValorTag(strTagImposto, "COFINSST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(COFINSST_strTagInserirCOFINSST, "vBC");
                        decimal COFINSST_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(COFINSST_strTagInserirCOFINSST, "pCOFINS");
                        decimal COFINSST_pCOFINS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(COFINSST_strTagInserirCOFINSST, "vCOFINS");
                        decimal COFINSST_vCOFINS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(COFINSST_strTagInserirCOFINSST, "qBCProd");
                        decimal COFINSST_qBCProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(COFINSST_strTagInserirCOFINSST, "vAliqProd");
                        decimal COFINSST_vAliqProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        // The call order differs from the read order: vCOFINS is read third but
                        // passed fifth, after qBCProd and vAliqProd, and all five are decimals.
                        OBJ07_COFINSST(COFINSST_vBC, COFINSST_pCOFINS, COFINSST_qBCProd, COFINSST_vAliqProd, COFINSST_vCOFINS, null);
                        COFINSST_qBCProd = COFINSST_vAliqProd = COFINSST_vCOFINS = COFINSST_pCOFINS = COFINSST_vBC = 0.00M;


                        #endregion
                    }
                    #endregion
                    #endregion

                    #region [ISSQN - Tipo de Imposto]
                    // ISSQN is checked on its own, so it can be recorded alongside the ICMS,
                    // COFINS and PIS groups of the same item.
                    strTagISSQN = string.Empty;
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "ISSQN")))
                    {
                        #region [Tag ISSQN - ISSQN]
                        // The lookups below search only the ISSQN content, so ISSQN's vOutro is
                        // read from this group alone.
                        strTagISSQN = FuncoesApoioU.ProcurarValorTag(strTagImposto, "ISSQN");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vBC");
                        decimal ISSQN_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vAliq");
                        decimal ISSQN_vAliq = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vISSQN");
                        decimal ISSQN_vISSQN = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "cMunFG");
                        // The municipality code is read as a long (InteiroLongo), with 0 when
                        // rejected.
                        long ISSQN_cMunFG = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.InteiroLongo) ? ConversoesU.ParaLng(dadosTagTemp) : 0;
                        string ISSQN_cListServ = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "cListServ");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "indISS");
                        // indISS and indIncentivo default to zero when EhNum rejects them.
                        int ISSQN_indISS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        string ISSQN_cServico = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "cServico");
                        string ISSQN_nProcesso = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "nProcesso");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "indIncentivo");
                        int ISSQN_indIncentivo = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro) ? ConversoesU.ParaInt(dadosTagTemp) : 0;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vDeducao");
                        // The deduction, discount and retention amounts stay null unless numeric.
                        decimal? ISSQN_vDeducao = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ISSQN_vDeducao = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vOutro");
                        decimal? ISSQN_vOutro = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ISSQN_vOutro = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vDescIncond");
                        decimal? ISSQN_vDescIncond = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ISSQN_vDescIncond = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vDescCond");
                        decimal? ISSQN_vDescCond = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ISSQN_vDescCond = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "vISSRet");
                        decimal? ISSQN_vISSRet = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal))
                            ISSQN_vISSRet = ConversoesU.ParaDec(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "cMun");
                        // The service municipality and country are nullable here, unlike cMunFG.
                        long? ISSQN_cMun = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.InteiroLongo))
                            ISSQN_cMun = ConversoesU.ParaLng(dadosTagTemp);
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagISSQN, "cPais");
                        int? ISSQN_cPais = null;
                        if (ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Inteiro))
                            ISSQN_cPais = ConversoesU.ParaInt(dadosTagTemp);
                        #endregion

                        // Seventeen positional arguments, ending with a literal null. cMunFG and
                        // cMun are both long values, and cListServ, cServico and nProcesso are
                        // strings, so each same-typed group can be swapped silently.
                        OBJ08_ISSQN(ISSQN_vBC, ISSQN_vAliq, ISSQN_vISSQN, ISSQN_cMunFG, ISSQN_cListServ, ISSQN_indISS, ISSQN_cServico, ISSQN_nProcesso, ISSQN_indIncentivo,
                            ISSQN_vDeducao, ISSQN_vOutro, ISSQN_vDescIncond, ISSQN_vDescCond, ISSQN_vISSRet, ISSQN_cMun, ISSQN_cPais, null);

                        ISSQN_vBC = ISSQN_vAliq = ISSQN_vISSQN = 0.00M;
                        ISSQN_cMunFG = 0;
                        ISSQN_indIncentivo = ISSQN_indISS = 0;
                        ISSQN_cPais = null;
                        ISSQN_nProcesso = ISSQN_cServico = ISSQN_cListServ = null;
                        ISSQN_vOutro = ISSQN_vDeducao = ISSQN_vISSRet = ISSQN_vDescCond = ISSQN_vDescIncond = null;
                        ISSQN_cMun = null;
                        strTagISSQN = null;
                    }
                    #endregion

                    #region [PIS - Tipo de Imposto]
                    // PIS groups follow the COFINS pattern: the first of Aliq, NT, Outr and Qtde
                    // wins, and PIS ST is checked separately.
                    strTagPIS = string.Empty;
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISAliq")))
                    {
                        #region [Tag PISAliq - Alíquota em Porcentagem]
                        strTagPIS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISAliq");

                        string PISAliq_CST = FuncoesApoioU.ProcurarValorTag(strTagPIS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vBC");
                        decimal PISAliq_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "pPIS");
                        decimal PISAliq_pPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vPIS");
                        decimal PISAliq_vPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        // The call passes CST, base, rate and amount, followed by a literal null.
                        OBJ09_PISAliq(PISAliq_CST, PISAliq_vBC, PISAliq_pPIS, PISAliq_vPIS, null);


                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISNT")))
                    {
                        #region [Tag PISNT - PIS não tributado]
                        // PISNT carries only its CST.
                        strTagPIS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISNT");
                        string PISNT_CST = FuncoesApoioU.ProcurarValorTag(strTagPIS, "CST");

                        OBJ09_PISNT(PISNT_CST, null);
                        PISNT_CST = null;
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISOutr")))
                    {
                        #region [Tag PISOutr - PIS outras operações]
                        // Unlike COFINSOutr, PISOutr uses non-nullable values, so an absent base
                        // or rate reaches OBJ09_PISOutr as 0.00M instead of null.
                        strTagPIS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISOutr");

                        string PISOutr_CST = FuncoesApoioU.ProcurarValorTag(strTagPIS, "CST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vBC");
                        decimal PISOutr_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "pPIS");
                        decimal PISOutr_pPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "qBCProd");
                        decimal PISOutr_qBCProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vAliqProd");
                        decimal PISOutr_vAliqProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vPIS");
                        decimal PISOutr_vPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;


                        // The order is CST, base, rate, quantity, unit amount and value, matching
                        // the read order.
                        OBJ09_PISOutr(PISOutr_CST, PISOutr_vBC, PISOutr_pPIS, PISOutr_qBCProd, PISOutr_vAliqProd, PISOutr_vPIS, null);
                        PISOutr_CST = null;
                        #endregion
                    }
                    else if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISQtde")))
                    {
                        #region [Tag PISQtde - Quantidade em Reais]
                        // PISQtde reads no CST, as with COFINSQtde.
                        strTagPIS = FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISQtde");

                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "qBCProd");
                        decimal PISQtde_qBCProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vAliqProd");
                        decimal PISQtde_vAliqProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(strTagPIS, "vPIS");
                        decimal PISQtde_vPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;

                        OBJ09_PISQtde(PISQtde_qBCProd, PISQtde_vAliqProd, PISQtde_vPIS, null);
                        PISQtde_qBCProd = PISQtde_vAliqProd = PISQtde_vPIS = 0.00M;
                        #endregion
                    }
                    // PIS ST sits outside the PIS chain, so it is recorded whenever the group
                    // exists, together with any PIS group.
                    if (!string.IsNullOrEmpty(FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISST")))
                    {
                        #region [Tag PISST - Valor do PIS de Substituição Tributária]
                        string PISST_strTagInserirPISST = FuncoesApoioU.ProcurarValorTag(strTagImposto, "PISST");
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(PISST_strTagInserirPISST, "vBC");
                        decimal PISST_vBC = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(PISST_strTagInserirPISST, "pPIS");
                        decimal PISST_pPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(PISST_strTagInserirPISST, "qBCProd");
                        decimal PISST_qBCProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(PISST_strTagInserirPISST, "vAliqProd");
                        decimal PISST_vAliqProd = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;
                        dadosTagTemp = FuncoesApoioU.ProcurarValorTag(PISST_strTagInserirPISST, "vPIS");
                        decimal PISST_vPIS = ValidacoesU.EhNum(dadosTagTemp, TipoConversao.Decimal) ? ConversoesU.ParaDec(dadosTagTemp) : 0.00M;


                        // Here the argument order matches the read order, unlike the COFINS ST
                        // call.
                        OBJ10_PISST(PISST_vBC, PISST_pPIS, PISST_qBCProd, PISST_vAliqProd, PISST_vPIS, null);
                        PISST_vPIS = 0.00M;
                        PISST_vAliqProd = 0.00M;
                        PISST_qBCProd = 0.00M;
                        PISST_pPIS = 0.00M;
                        PISST_vBC = 0.00M;
                        #endregion
                    }
                    #endregion

                    #region [Resetar variáveis]
                    // The group buffers are cleared once the current item's taxes are recorded;
                    // the next item assigns them again before using them.
                    strTagICMS = null;
                    strTagPIS = null;
                    strTagISSQN = null;
                    strTagCOFINS = null;
                    #endregion
                    #endregion
                }
            }

            #region [Resetar variáveis]

            // Dropping these references at the end affects nothing outside the method, because
            // every field collected has already been handed to the OBJ methods.
            docTemp = null;
            listaTagDet = null;
            strTag_infAdProd = null;
            strTagImposto = null;
            strTagProd = null;
            strTagDet = null;
            dadosTagTemp = null;
            #endregion
        }

        #endregion
    }
}
