/*
 * Payment method record; Codigo may be null, and UltimaAtualizacao defaults to the local time at
 * construction.
 */
using System;

namespace TelsaNo.Models
{
    public class MeioPagamento
    {
        public int id { get; set; }
        public int Empresa { get; set; }
        public int? Codigo { get; set; }
        public string Descricao { get; set; }
        public DateTime UltimaAtualizacao { get; set; } = DateTime.Now;
    }
}
