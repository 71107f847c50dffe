/*
 * One payment entry with a string tPag code and nullable amounts. card stays null unless it is
 * assigned.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class detPag
    {
        public int? indPag { get; set; }
        public string tPag { get; set; }
        public string xPag { get; set; }
        public decimal? vPag { get; set; }
        public card card { get; set; }
    }
}
