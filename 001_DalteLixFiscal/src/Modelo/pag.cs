/*
 * Payment group. The empty constructor leaves detPag null, so callers must create the list before
 * adding entries.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class pag
    {
        public pag()
        {
        }

        public decimal? vTroco { get; set; }

        public List<detPag> detPag { get; set; }


    }
}
