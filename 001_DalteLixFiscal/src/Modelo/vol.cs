/*
 * One transported volume: count, kind, brand, number and weights. The constructor creates the
 * lacres list empty. The two weights are nullable and are not compared with each other.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class vol
    {
        public vol()
        {
            lacres = new List<lacres>();
        }

        public long? qVol { get; set; }
        public string esp { get; set; }
        public string marca { get; set; }
        public string nVol { get; set; }
        public decimal? pesoL { get; set; }
        public decimal? pesoB { get; set; }

        public List<lacres> lacres { get; set; }
    }
}
