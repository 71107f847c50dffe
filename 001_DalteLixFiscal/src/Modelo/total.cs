/*
 * Groups the ICMSTot, ISSQNtot and retTrib totals. None of them is created here, so each starts
 * null.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class total
    {
        public ICMSTot ICMSTot { get; set; }
        public ISSQNtot ISSQNtot { get; set; }
        public retTrib retTrib { get; set; }
    }
}
