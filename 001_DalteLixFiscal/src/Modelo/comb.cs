/*
 * Fuel-product data with a nested cide, an encerrante and a list of origComb. The class has no
 * constructor, so origComb, cide and encerrante all start null and must be created before use.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class comb
    {
        public string cProdANP { get; set; }
        public string descANP { get; set; }
        public decimal? pGLP { get; set; }
        public decimal? pGNn { get; set; }
        public decimal? pGNi { get; set; }
        public decimal? vPart { get; set; }
        public string UFCons { get; set; }

        public cide cide { get; set; }
        public encerrante encerrante { get; set; }

        public decimal? pBio { get; set; }
        public List<origComb> origComb { get; set; }

    }
}
