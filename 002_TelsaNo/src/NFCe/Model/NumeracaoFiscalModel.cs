/*
 * Carries one fiscal numbering sequence, keyed by company, delivery person, model and series, with
 * the current Numero and sync and active flags.
 */
namespace TelsaNo.NFCe.Model
{
    public class NumeracaoFiscalModel
    {
        public int Empresa { get; set; }
        public int Entregador { get; set; }
        public int Numero { get; set; }
        public int Modelo { get; set; }
        public int Serie { get; set; }
        public bool Sincronizado { get; set; }
        public bool Ativo { get; set; }

        public NumeracaoFiscalModel() { }
    }
}
