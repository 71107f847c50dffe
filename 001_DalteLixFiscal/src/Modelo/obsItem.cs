/*
 * Optional obsCont and obsFisco for an item. Both start null.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class obsItem
    {
        public obsCont obsCont { get; set; }
        public obsFisco obsFisco { get; set; }
    }
}
