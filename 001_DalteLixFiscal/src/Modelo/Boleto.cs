/*
 * Groups one payment slip. The constructor creates Banco, Beneficiario and PagadorAvalista.
 * Dispose disposes each of the three and clears LocalPagamento.
 */
using System;

namespace DalteLix.Fiscal.Modelo
{
    public class Boleto : IDisposable
    {
        public Boleto()
        {
            Banco = new Banco();
            Beneficiario = new Beneficiario();
            PagadorAvalista = new PagadorAvalista();
        }

        public Banco Banco { get; set; }
        public String LocalPagamento { get; set; }
        public Beneficiario Beneficiario { get; set; }
        public PagadorAvalista PagadorAvalista { get; set; }

        /// <summary>
        /// Each part is released in its own try block, so a failure while disposing one part does
        /// not stop the others from being disposed. Caught exceptions are discarded.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                LocalPagamento = null;
                if (Banco != null)
                {
                    Banco.Dispose();
                    Banco = null;
                }
            }
            catch { }

            try
            {
                if (Beneficiario != null)
                {
                    Beneficiario.Dispose();
                    Beneficiario = null;
                }
            }
            catch { }

            try
            {
                if (PagadorAvalista != null)
                {
                    PagadorAvalista.Dispose();
                    PagadorAvalista = null;
                }
            }
            catch { }
        }

        public void Dispose()
        {
            Finalizar();
        }
    }
}
