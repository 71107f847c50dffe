/*
 * SQLite row for local settings with an auto-incremented key, a last-update time and a local order
 * counter.
 */
using System;

namespace TelsaNo.Models
{
    public class ConfigLocalModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public DateTime UltimaAtualizacaoCadastro { get; set; }
        public long NumeroPedidoLocal { get; set; }

    }
}
