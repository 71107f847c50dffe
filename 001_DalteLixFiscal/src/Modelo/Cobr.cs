/*
 * Billing group with an optional fat record and a list of dup entries. The constructor creates the
 * list empty, so entries can be added at once.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class cobr
    {
        public cobr()
        {
            this.dup = new List<dup>();
        }
        public fat fat { get; set; }
        public List<dup> dup { get; set; }
    }
}
