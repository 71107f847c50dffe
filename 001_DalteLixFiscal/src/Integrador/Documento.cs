/*
 * Holds the two kinds of per-document result, a query result and an event result. The constructor
 * creates both, so neither is null unless set so later. Dispose disposes and nulls each in its own
 * try block, so a failure on the first still lets the second be released.
 */
using System;

namespace DalteLix.Fiscal.Integrador
{
    public class Documento : IDisposable
    {
        public Documento()
        {
            this.RetConsulta = new RetConsulta();
            this.RetEvento = new RetEvento();
        }
        public RetConsulta RetConsulta { get; set; }
        public RetEvento RetEvento { get; set; }
        private void Finalizar()
        {
            try
            {
                if (this.RetConsulta != null)
                {
                    this.RetConsulta.Dispose();
                    this.RetConsulta = null;
                }
            }
            catch
            {
            }
            try
            {
                if (this.RetEvento != null)
                {
                    this.RetEvento.Dispose();
                    this.RetEvento = null;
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
