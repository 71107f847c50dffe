/*
 * Card payment data; tpIntegra is an int and defaults to 0, and the other members are text.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class card
    {
        public int tpIntegra { get; set; }
        public string CNPJ { get; set; }
        public string tBand { get; set; }
        public string cAut { get; set; }
    }
}
