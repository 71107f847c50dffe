/*
 * Holds a QR code string and a key lookup URL, both as plain strings.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class infNFeSupl
    {
        public string qrCode { get; set; }
        public string urlChave { get; set; }
    }
}
