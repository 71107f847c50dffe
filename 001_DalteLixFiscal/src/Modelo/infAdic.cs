/*
 * Additional information: two free-text fields plus lists of obsCont, obsFisco and procRef. The
 * constructor creates all three lists empty, so entries can be added without null checks.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class infAdic
    {
        public infAdic()
        {
            this.obsCont = new List<obsCont>();
            this.obsFisco = new List<obsFisco>();
            this.procRef = new List<procRef>();
        }
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
        public List<obsCont> obsCont { get; set; }
        public List<obsFisco> obsFisco { get; set; }
        public List<procRef> procRef { get; set; }
    }
}
