/*
 * IPI variant with an int CST code and nullable amounts. A null amount marks a value that was
 * never set, which is different from zero.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class IPITrib : IPIBase
    {
        public int CST { get; set; }

        public decimal? vBC { get; set; }

        public decimal? pIPI { get; set; }

        public decimal? qUnid { get; set; }

        public decimal? vUnid { get; set; }

        public decimal? vIPI { get; set; }
    }
}
