/*
 * SQLite row holding one product price for a customer and company; the Id key is not
 * auto-incremented.
 */
using System;

namespace TelsaNo.Models
{
    public class ClientesPreco
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int CodCliente { get; set; }
        public string Produto { get; set; }
        public Decimal Preco { get; set; }
        public DateTime UltimaAtualizacao { get; set; }
    }
}
