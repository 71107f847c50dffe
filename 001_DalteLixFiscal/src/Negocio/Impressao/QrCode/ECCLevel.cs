/*
 * Defines four levels, L through H, with integer values 0 to 3.
 */
namespace DalteLix.Fiscal.Negocio.Impressao.QrCode
{
    public enum ECCLevel
    {
        L = 0,
        M = 1,
        Q = 2,
        H = 3
    }
}
