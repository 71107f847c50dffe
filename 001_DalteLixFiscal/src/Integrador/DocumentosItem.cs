/*
 * Wraps one Documento, created in the constructor. Dispose disposes it and sets the reference to
 * null, swallowing any exception so disposal never throws.
 */
using System;

namespace DalteLix.Fiscal.Integrador
{
    public class DocumentosItem : IDisposable
    {
        public DocumentosItem()
        {
            this.Documento = new Documento();
        }
        public Documento Documento { get; set; }
        private void Finalizar()
        {
            try
            {
                if (this.Documento != null)
                {
                    this.Documento.Dispose();
                    this.Documento = null;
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
