/*
 * Reference to a receipt, with the model, the number and the counter all held as strings.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class refECF
    {
        public string mod { get; set; }
        public string nECF { get; set; }
        public string nCOO { get; set; }
    }
}
