/*
 * Carries a returned message code and description plus its list of DocumentosItem; the constructor
 * starts the list empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace DalteLix.Fiscal.Integrador
{
    public class MensagemItem : IDisposable
    {
        public MensagemItem()
        {
            this.Documentos = new List<DocumentosItem>();
        }
        public string Codigo { get; set; } 
        public string Descricao { get; set; }
        public List<DocumentosItem> Documentos { get; set; } 
        private void Finalizar()
        {
            try
            {
                this.Codigo = null;
                this.Descricao = null;
                if (this.Documentos != null)
                {
                    // Each element is disposed in its own try, so one failing item does not stop
                    // the rest. Null entries are skipped. Afterwards the list itself is dropped,
                    // leaving Documentos null.
                    for (int i = 0; i < this.Documentos.Count; i++)
                    {
                        try
                        {
                            if (this.Documentos[i] != null)
                            {
                                this.Documentos[i].Dispose();
                                this.Documentos[i] = null;
                            }
                        }
                        catch
                        {
                        }
                    }
                    this.Documentos = null;
                }
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            this.Finalizar();
        }
    }
}
