using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Transport data; the two lists are created here so callers can add items without a null
    /// check.
    /// </summary>
    public class transp
    {
        public transp()
        {
            reboque = new List<reboque>();
            vol = new List<vol>();
        }
        public int? modFrete { get; set; } //0-Por conta do emitente; 1-Por conta do destinatário/remetente; 2-Por conta de terceiros;

        //Opcionais
        public transporta transporta { get; set; }
        public retTransp retTransp { get; set; }
        public veicTransp veicTransp { get; set; }

        public List<reboque> reboque { get; set; }

        public List<vol> vol { get; set; }
        public string vagao { get; set; } // Identificação do vagão
        public string balsa { get; set; } // Identificação da balsa
    }
}
