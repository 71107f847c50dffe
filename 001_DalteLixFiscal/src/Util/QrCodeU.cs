/*
 * Looks up two NFC-e links for a numeric UF code and an environment: one used to build the QR code
 * and one used for consultation. CapturarURls builds every table in memory on each call and merges
 * them into one QR-code list and one consultation list. It then filters both lists by UF and
 * environment and returns the first match of each as a tuple. Because the first match wins, the
 * order of the AddRange calls decides which entry is used when a UF repeats within one
 * environment. An unmatched lookup yields an empty string rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalteLix.Fiscal.Util
{
    /// <summary>
    /// Funcões que ajudam na geração e manipulação do QrCode
    /// </summary>
    public static class QrCodeU
    {

        /// <summary>
        /// Captura uma URL com base na UF e Ambiente informados, de acordo com o layout da NFC-e
        /// </summary>
        /// <param name="uf">UF referente ao endereço</param>
        /// <param name="tipoAmbiente">Tipo de ambiente Homologação ou Produção</param>
        /// <returns>tuple contendo a URL do QrCode e a URL de consulta, de acordo com os padrões informados no layout da NFC-e.
        /// Caso a UF esteja errada, será retornada uma string vazia</returns>
        public static Tuple<string, string> CapturarURls(int uf, EnumeradoresU.TipoAmbiente tipoAmbiente)
        {
            // Both results start empty and change only when a matching entry is found. A UF with
            // no entry in a list therefore gets an empty string for that half of the tuple.
            string url_qrcode = string.Empty, url_consulta = string.Empty;
            // Any exception inside the lookup is caught and thrown again, so callers see the
            // exception rather than an empty result.
            try
            {
                // All these lists are locals rebuilt on every call, and nothing is cached between
                // calls. UrlsQrCodes and UrlsConsultas start empty and are filled below.
                // UrlsComuns1 and UrlsComuns2 hold Producao QR-code links, and UrlsHom1 and
                // UrlsHom2 hold Homologacao ones. Together they give each of the same 27 UF codes
                // exactly one QR-code entry per environment. Each entry is a UF code, a link and
                // an environment; the lookup matches on the code and the environment.
                List<UrlsQrCode> UrlsQrCodes = new List<UrlsQrCode>(),
                                 UrlsConsultas = new List<UrlsQrCode>(),
                                 UrlsComuns1 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(12, "http://www.sefaznet.ac.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Producao), //AC
                                     new UrlsQrCode(27, "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp", EnumeradoresU.TipoAmbiente.Producao), //AL
                                     new UrlsQrCode(16, "https://www.sefaz.ap.gov.br/nfce/nfcep.php", EnumeradoresU.TipoAmbiente.Producao), //AP
                                     new UrlsQrCode(13, "http://sistemas.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp?", EnumeradoresU.TipoAmbiente.Producao), //AM
                                     new UrlsQrCode(29, "http://nfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx", EnumeradoresU.TipoAmbiente.Producao), //BA
                                     new UrlsQrCode(23, "http://nfce.sefaz.ce.gov.br/pages/ShowNFCe.html", EnumeradoresU.TipoAmbiente.Producao), //CE
                                     new UrlsQrCode(52, "http://nfe.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe", EnumeradoresU.TipoAmbiente.Producao), //GO
                                     new UrlsQrCode(21, "http://nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp", EnumeradoresU.TipoAmbiente.Producao), //MA
                                     new UrlsQrCode(51, "http://www.sefaz.mt.gov.br/nfce/consultanfce", EnumeradoresU.TipoAmbiente.Producao), //MT
                                     new UrlsQrCode(50, "http://www.dfe.ms.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Producao), //MS
                                     new UrlsQrCode(15, "https://appnfc.sefa.pa.gov.br/portal/view/consultas/nfce/nfceForm.seam", EnumeradoresU.TipoAmbiente.Producao), //PA
                                     new UrlsQrCode(25, "http://www.sefaz.pb.gov.br/nfce", EnumeradoresU.TipoAmbiente.Producao), //PB
                                     new UrlsQrCode(26, "http://nfce.sefaz.pe.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //PE
                                     new UrlsQrCode(22, "http://www.sefaz.pi.gov.br/nfce/qrcode", EnumeradoresU.TipoAmbiente.Producao), //PI
                                     new UrlsQrCode(33, "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode?", EnumeradoresU.TipoAmbiente.Producao), //RJ
                                     new UrlsQrCode(24, "http://nfce.set.rn.gov.br/consultarNFCe.aspx", EnumeradoresU.TipoAmbiente.Producao), //RN
                                     new UrlsQrCode(43, "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx", EnumeradoresU.TipoAmbiente.Producao), //RS
                                     new UrlsQrCode(11, "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp", EnumeradoresU.TipoAmbiente.Producao), //RO
                                     new UrlsQrCode(14, "https://www.sefaz.rr.gov.br/nfce/servlet/qrcode", EnumeradoresU.TipoAmbiente.Producao), //RR
                                     new UrlsQrCode(31, "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml", EnumeradoresU.TipoAmbiente.Producao)  //MG
                                 },
                                 UrlsComuns2 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(53, "http://www.fazenda.df.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Producao), //DF
                                     new UrlsQrCode(32, "http://app.sefaz.es.gov.br/ConsultaNFCe?", EnumeradoresU.TipoAmbiente.Producao), //ES
                                     new UrlsQrCode(41, "http://www.fazenda.pr.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Producao), //PR
                                     new UrlsQrCode(35, "https://www.nfce.fazenda.sp.gov.br/qrcode", EnumeradoresU.TipoAmbiente.Producao), //SP
                                     new UrlsQrCode(28, "http://www.nfce.se.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Producao), //SE
                                     new UrlsQrCode(17, "http://apps.sefaz.to.gov.br/portal-nfce/qrcodeNFCe", EnumeradoresU.TipoAmbiente.Producao), //TO
                                     new UrlsQrCode(42, "https://sat.sef.sc.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //SC
                                 }
                                 ,
                                 UrlsHom1 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(12, "http://www.hml.sefaznet.ac.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Homologacao), //AC
                                     new UrlsQrCode(27, "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp", EnumeradoresU.TipoAmbiente.Homologacao), //AL
                                     new UrlsQrCode(16, "https://www.sefaz.ap.gov.br/nfcehml/nfce.php", EnumeradoresU.TipoAmbiente.Homologacao), //AP
                                     new UrlsQrCode(13, "https://sistemas.sefaz.am.gov.br/nfceweb-hom/consultarNFCe.jsp?", EnumeradoresU.TipoAmbiente.Homologacao), //AM
                                     new UrlsQrCode(29, "http://hnfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx", EnumeradoresU.TipoAmbiente.Homologacao), //BA
                                     new UrlsQrCode(23, "http://nfceh.sefaz.ce.gov.br/pages/ShowNFCe.html", EnumeradoresU.TipoAmbiente.Homologacao), //CE
                                     new UrlsQrCode(53, "http://dec.fazenda.df.gov.br/ConsultarNFCe.aspx", EnumeradoresU.TipoAmbiente.Homologacao), //DF
                                     new UrlsQrCode(32, "http://homologacao.sefaz.es.gov.br/ConsultaNFCe/qrcode.aspx?", EnumeradoresU.TipoAmbiente.Homologacao), //ES
                                     new UrlsQrCode(52, "http://homolog.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe", EnumeradoresU.TipoAmbiente.Homologacao), //GO
                                     new UrlsQrCode(21, "http://www.hom.nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp", EnumeradoresU.TipoAmbiente.Homologacao), //MA
                                     new UrlsQrCode(51, "http://homologacao.sefaz.mt.gov.br/nfce/consultanfce", EnumeradoresU.TipoAmbiente.Homologacao), //MT
                                     new UrlsQrCode(50, "http://www.dfe.ms.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Homologacao), //MS
                                     new UrlsQrCode(15, "https://appnfc.sefa.pa.gov.br/portal-homologacao/view/consultas/nfce/nfceForm.seam", EnumeradoresU.TipoAmbiente.Homologacao), //PA
                                     new UrlsQrCode(25, "http://www.sefaz.pb.gov.br/nfcehom", EnumeradoresU.TipoAmbiente.Homologacao), //PB
                                     new UrlsQrCode(26, "http://nfcehomolog.sefaz.pe.gov.br/nfce-web/consultarNFCe", EnumeradoresU.TipoAmbiente.Homologacao), //PE
                                     new UrlsQrCode(22, "http://webas.sefaz.pi.gov.br/nfceweb-homologacao/consultarNFCe.jsf", EnumeradoresU.TipoAmbiente.Homologacao), //PI
                                     new UrlsQrCode(33, "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode?", EnumeradoresU.TipoAmbiente.Homologacao), //RJ
                                     new UrlsQrCode(24, "http://hom.nfce.set.rn.gov.br/consultarNFCe.aspx", EnumeradoresU.TipoAmbiente.Homologacao), //RN
                                     new UrlsQrCode(43, "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx", EnumeradoresU.TipoAmbiente.Homologacao), //RS
                                     new UrlsQrCode(11, "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp", EnumeradoresU.TipoAmbiente.Homologacao), //RO
                                     new UrlsQrCode(14, "http://200.174.88.103:8080/nfce/servlet/qrcode", EnumeradoresU.TipoAmbiente.Homologacao), //RR
                                     new UrlsQrCode(17, "http://apps.sefaz.to.gov.br/portal-nfce-homologacao/qrcodeNFCe", EnumeradoresU.TipoAmbiente.Homologacao), //TO
                                     new UrlsQrCode(31, "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml", EnumeradoresU.TipoAmbiente.Homologacao)  //MG
                                 },
                                 UrlsHom2 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(41, "http://www.fazenda.pr.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Homologacao), //PR
                                     new UrlsQrCode(28, "http://www.hom.nfe.se.gov.br/nfce/qrcode?", EnumeradoresU.TipoAmbiente.Homologacao), //SE
                                     new UrlsQrCode(35, "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode", EnumeradoresU.TipoAmbiente.Homologacao), //SP
                                     new UrlsQrCode(42, "https://hom.sat.sef.sc.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao) //SC

                                 },
                                 UrlsConsultasProd = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(12, "www.sefaznet.ac.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //AC
                                     new UrlsQrCode(27, "www.sefaz.al.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //AL
                                     new UrlsQrCode(16, "www.sefaz.ap.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //AP
                                     new UrlsQrCode(13, "www.sefaz.am.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //AM
                                     new UrlsQrCode(23, "www.sefaz.ce.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //CE
                                     new UrlsQrCode(53, "www.fazenda.df.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //DF
                                     new UrlsQrCode(32, "www.sefaz.es.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //ES
                                     new UrlsQrCode(21, "www.sefaz.ma.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //MA
                                     new UrlsQrCode(50, "http://www.dfe.ms.gov.br/nfce", EnumeradoresU.TipoAmbiente.Homologacao), //MS
                                     new UrlsQrCode(15, "www.sefa.pa.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //PA
                                     new UrlsQrCode(41, "http://www.fazenda.pr.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //PR
                                     new UrlsQrCode(26, "nfce.sefaz.pe.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //PE
                                     new UrlsQrCode(22, "www.sefaz.pi.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //PI
                                     new UrlsQrCode(33, "www.fazenda.rj.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //RJ
                                     new UrlsQrCode(24, "www.set.rn.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //RN
                                     new UrlsQrCode(43, "www.sefaz.rs.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //RS
                                     new UrlsQrCode(11, "www.sefin.ro.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //RO
                                     new UrlsQrCode(14, "www.sefaz.rr.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //RR
                                     
                                 },
                                 UrlsConsultasHom = UrlsConsultasProd.Select(x => new UrlsQrCode(x.UF, x.Link, EnumeradoresU.TipoAmbiente.Producao)).ToList(),
                                 #region Não Total
                                 UrlsConsultasIndisponivel1 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(29, "www.sefaz.ba.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //BA
                                     new UrlsQrCode(51, "http://www.sefaz.mt.gov.br/nfce/consultanfce", EnumeradoresU.TipoAmbiente.Producao), //MT
                                     new UrlsQrCode(25, "www.receita.pb.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //PB
                                     new UrlsQrCode(35, "https://www.nfce.fazenda.sp.gov.br/consulta", EnumeradoresU.TipoAmbiente.Producao), //SP
                                     new UrlsQrCode(28, "http://www.nfce.se.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //SE
                                     new UrlsQrCode(52, "www.sefaz.go.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //GO
                                     new UrlsQrCode(31, "https://portalsped.fazenda.mg.gov.br/portalnfce", EnumeradoresU.TipoAmbiente.Producao), //MG
                                     new UrlsQrCode(17, "www.sefaz.to.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao)  //TO
                                 },
                                 UrlsConsultasIndisponivel2 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(29, "www.sefaz.ba.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //BA
                                     new UrlsQrCode(51, "http://www.sefaz.mt.gov.br/nfce/consultanfce", EnumeradoresU.TipoAmbiente.Producao), //MT
                                     new UrlsQrCode(25, "www.receita.pb.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //PB
                                     new UrlsQrCode(35, "https://www.nfce.fazenda.sp.gov.br/consulta", EnumeradoresU.TipoAmbiente.Producao), //SP
                                     new UrlsQrCode(28, "http://www.nfce.se.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //SE
                                     new UrlsQrCode(52, "www.sefaz.go.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //GO
                                     new UrlsQrCode(17, "www.sefaz.to.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao), //TO
                                     new UrlsQrCode(42, "https://sat.sef.sc.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Producao) //SC
                                 },
                                 UrlsConsultasHom1 = new List<UrlsQrCode>()
                                 {
                                     new UrlsQrCode(29, "http://hinternet.sefaz.ba.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //BA
                                     new UrlsQrCode(51, "http://homologacao.sefaz.mt.gov.br/nfce/consultanfce", EnumeradoresU.TipoAmbiente.Homologacao), //MT
                                     new UrlsQrCode(25, "www.receita.pb.gov.br/nfcehom", EnumeradoresU.TipoAmbiente.Homologacao), //PB
                                     new UrlsQrCode(35, "https://www.homologacao.nfce.fazenda.sp.gov.br/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //SP
                                     new UrlsQrCode(28, "http://www.hom.nfe.se.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao), //SE
                                     new UrlsQrCode(52, "http://homolog.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe", EnumeradoresU.TipoAmbiente.Homologacao), //GO
                                     new UrlsQrCode(31, "https://hportalsped.fazenda.mg.gov.br/portalnfce", EnumeradoresU.TipoAmbiente.Homologacao), //MG
                                     new UrlsQrCode(17, "http://homologacao.sefaz.to.gov.br/nfce/consulta.jsf", EnumeradoresU.TipoAmbiente.Homologacao), //TO
                                     new UrlsQrCode(42, "https://hom.sat.sef.sc.gov.br/nfce/consulta", EnumeradoresU.TipoAmbiente.Homologacao) //SC
                                 }
                                    // The declaration ends here. UrlsConsultasHom can read
                                    // UrlsConsultasProd inside the same statement because the
                                    // declarators are initialised left to right. Moving
                                    // UrlsConsultasHom above UrlsConsultasProd would not compile,
                                    // since it would use an unassigned local.
                                    ;
                #endregion

                //Mesclando as URLs dos QrCodes para produção e homologação
                UrlsQrCodes.AddRange(UrlsComuns1); UrlsQrCodes.AddRange(UrlsComuns2);
                // The QR-code list is the production entries followed by the homologation entries.
                // No UF repeats within one environment, so here the order does not change the
                // result. If a duplicate were added later, the first-match rule would ignore it.
                UrlsQrCodes.AddRange(UrlsHom1); UrlsQrCodes.AddRange(UrlsHom2);


                //URLs de consulta
                UrlsConsultas.AddRange(UrlsConsultasProd);
                // The UrlsConsultasProd entries are tagged Homologacao, and UrlsConsultasHom
                // copies the same links tagged Producao. So each of those 18 UFs, such as 33,
                // resolves to the same consultation link in both environments. None of these UFs
                // appears in the lists added after them.
                UrlsConsultas.AddRange(UrlsConsultasHom);
                // UrlsConsultasIndisponivel1 and UrlsConsultasIndisponivel2 share seven UFs with
                // identical links, so for those seven the entry added here is the one found first.
                // MG (31) appears only in this list.
                UrlsConsultas.AddRange(UrlsConsultasIndisponivel1); //Produção
                // SC (42) is the one UF this list adds that the previous list lacks, so SC gets
                // its production consultation link only from here.
                UrlsConsultas.AddRange(UrlsConsultasIndisponivel2); //Produção
                // This list gives the homologation consultation link for the nine UFs missing from
                // UrlsConsultasProd. With it, both environments cover the same 27 codes as the
                // QR-code tables.
                UrlsConsultas.AddRange(UrlsConsultasHom1); //Homologação

                // An entry is kept only when both UF and TipoAmbiente match. Example: uf 35 with
                // Producao finds only the UrlsComuns2 entry, and with Homologacao only the
                // UrlsHom2 entry.
                var l = UrlsQrCodes.Where(x => x.UF == uf && x.TipoAmbiente == tipoAmbiente).ToList();
                // The same filter runs on the consultation list. Example: uf 35 with Producao
                // matches the entries from both unavailable-lists, and index 0 is the
                // UrlsConsultasIndisponivel1 entry because that list was added first. With
                // Homologacao it matches only the UrlsConsultasHom1 entry.
                var l1 = UrlsConsultas.Where(x => x.UF == uf && x.TipoAmbiente == tipoAmbiente).ToList();
                // Only the first match is used. An empty filter result, as for a UF code absent
                // from every table, leaves the empty string set at the start.
                url_qrcode = l.Count > 0 ? l[0].Link : string.Empty;
                // This follows the same rule as the QR-code link, independently of it, so one half
                // of the tuple can be filled while the other is empty.
                url_consulta = l1.Count > 0 ? l1[0].Link : string.Empty;
            }
            catch (Exception e) { throw e; }
            // Item1 is the QR-code link and Item2 the consultation link, and callers rely on that
            // order. Either item may be an empty string.
            return new Tuple<string, string>(url_qrcode, url_consulta);
        }

    }


    /// <summary>
    /// Classe que contém os dados das URLs dos QrCodes
    /// </summary>
    public class UrlsQrCode
    {
        /// <summary>
        /// Código da UF
        /// </summary>
        public int UF { get; set; }
        /// <summary>
        /// Link para captura do QrCode
        /// </summary>
        public string Link { get; set; }
        /// <summary>
        /// Tipo de Ambiente Produção / Homologacao
        /// </summary>
        public EnumeradoresU.TipoAmbiente TipoAmbiente { get; set; }
        /// <summary>
        /// Criação de uma objeto de UrlsQrCode
        /// </summary>
        /// <param name="uf">Código da UF</param>
        /// <param name="link">Link para captura do QrCode</param>
        /// <param name="tipoAmbiente">Tipo de Ambiente Produção / Homologacao</param>
        public UrlsQrCode(int uf, string link, EnumeradoresU.TipoAmbiente tipoAmbiente)
        {
            // The constructor stores the three values as given, with no check on the UF code or
            // the link.
            UF = uf;
            Link = link;
            TipoAmbiente = tipoAmbiente;
        }
    }

}
