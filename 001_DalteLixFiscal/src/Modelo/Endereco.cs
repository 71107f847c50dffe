/*
 * Address record whose Dispose only sets its six string properties to null through Finalizar; no
 * other resource is held.
 */
using System;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Postal address of the slip's payee or payer.
    /// </summary>
    public class Endereco : IDisposable
    {
        public String Logradouro { get; set; }
        public String Numero { get; set; }
        public String Bairro { get; set; }
        public String Cidade { get; set; }
        public String UF { get; set; }
        public String Cep { get; set; }

        private void Finalizar()
        {
            try
            {
                Logradouro = null;
                Numero = null;
                Bairro = null;
                Cidade = null;
                UF = null;
                Cep = null;
            }
            catch { }
        }

        /// <summary>
        /// Dispose can be called any number of times, and the object stays usable afterwards
        /// because the properties can simply be set again.
        /// </summary>
        public void Dispose()
        {
            Finalizar();
        }
    }
}
