/*
 * Body of the note that ties the groups together; each group is a reference, and the two lists are
 * plain List instances.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// The note body; GerenciaIntegracaoDFe creates the groups and the det and autXML lists.
    /// </summary>
    public class infNFe
    {
        public string versao { get; set; }
        public string Id { get; set; }
        public ide ide { get; set; }
        public emit emit { get; set; }
        public dest dest { get; set; }
        public retirada retirada { get; set; }
        public entrega entrega { get; set; }
        /// <summary>
        /// autXML and det are Lists, so their order is kept as added; det items also carry their
        /// own nItem.
        /// </summary>
        public List<autXML> autXML { get; set; }
        public List<det> det { get; set; }
        /// <summary>
        /// total, transp, cobr and pag stay null until assigned.
        /// </summary>
        public total total { get; set; }
        public transp transp { get; set; }
        public cobr cobr { get; set; }
        public pag pag { get; set; }
        public infAdic infAdic { get; set; }
        public infRespTec infRespTec { get; set; }
    }
}
