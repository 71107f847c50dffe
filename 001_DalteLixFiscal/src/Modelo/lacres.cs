/*
 * Holds one seal number. A vol keeps these in its lacres list.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class lacres
    {
        public string nLacre { get; set; }
    }
}
