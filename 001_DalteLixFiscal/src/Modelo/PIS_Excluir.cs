/*
 * Class with no members and no base type, so it stands apart from the PIS hierarchy.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PIS_Excluir
    {
        public PIS_Excluir()
        {
        }
    }
}
