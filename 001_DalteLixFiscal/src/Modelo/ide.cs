/*
 * Identification block of the note; the numeric codes are ints or longs, and the optional parts
 * use nullable types.
 */
using System;
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Identification of the note; NFref stays null until a reference is added.
    /// </summary>
    public class ide
    {
        public int cUF { get; set; }
        /// <summary>
        /// cNF is text while nNF is a long, so cNF keeps any leading zeros that a number would
        /// drop.
        /// </summary>
        public string cNF { get; set; }
        public string natOp { get; set; }
        public int mod { get; set; }
        public int serie { get; set; }
        public long nNF { get; set; }
        /// <summary>
        /// dhEmi is a DateTimeOffset, so it keeps its offset from UTC; dhSaiEnt may be null.
        /// </summary>
        public DateTimeOffset dhEmi { get; set; }
        public DateTimeOffset? dhSaiEnt { get; set; }
        public int tpNF { get; set; }
        public int idDest { get; set; }
        public int cMunFG { get; set; }
        public List<NFref> NFref { get; set; }
        public int tpImp { get; set; }
        public int tpEmis { get; set; }
        /// <summary>
        /// cDV is a plain int; nothing in this class computes it from the other members.
        /// </summary>
        public int cDV { get; set; }
        public int tpAmb { get; set; }
        public int finNFe { get; set; }
        public int indFinal { get; set; }
        public int indPres { get; set; }
        /// <summary>
        /// indIntermed is nullable, unlike the other ind members, which read as 0 when not set.
        /// </summary>
        public int? indIntermed { get; set; }
        public int procEmi { get; set; }
        public string verProc { get; set; }
        /// <summary>
        /// dhCont and xJust are optional together: a nullable date and a string that default to
        /// null.
        /// </summary>
        public DateTimeOffset? dhCont { get; set; }
        public string xJust { get; set; }
    }
}
