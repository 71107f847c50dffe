/*
 * Holds a status code and its description as strings. RetEvento owns one, and Dispose only sets
 * both back to null.
 */
using System;

namespace DalteLix.Fiscal.Integrador
{
    public class Situacao : IDisposable
    {
        public string SitCodigo { get; set; }
        public string SitDescricao { get; set; }
        private void Finalizar()
        {
            try
            {
                this.SitCodigo = null;
                this.SitDescricao = null;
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
