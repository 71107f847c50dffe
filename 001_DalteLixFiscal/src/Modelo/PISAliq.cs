/*
 * PIS group that derives from PIS, so imposto.PIS can hold it; it has a CST and three required
 * amounts.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PISAliq : PIS
    {
        public string CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal vPIS { get; set; }
    }
}
