using DalteLix.Fiscal.Integrador;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Root of the note: infNFe, the supplementary QR data, the signature and the result of the last call.
    /// </summary>
    public class nfe
    {
        public string NFe_xmlns { get; set; }
        public infNFe infNFe { get; set; }
        public infNFeSupl infNFeSupl { get; set; }
        public Signature Signature { get; set; }
        public RetornoM RetornoM { get; set; }
    }
}
