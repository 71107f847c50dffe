/*
 * Process reference with a string number and an int indicator that defaults to zero.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class procRef
    {
        public string nProc { get; set; }
        public int indProc { get; set; }
    }
}
