/*
 * Transport retention amounts; the four values are required decimals, CFOP is text, and cMunFG is
 * a long.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class retTransp
    {
        public decimal vServ { get; set; }
        public decimal vBCRet { get; set; }
        public decimal pICMSRet { get; set; }
        public decimal vICMSRet { get; set; }
        public string CFOP { get; set; }
        public long cMunFG { get; set; }
    }
}
