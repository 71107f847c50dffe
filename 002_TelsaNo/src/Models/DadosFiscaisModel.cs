/*
 * Plain data record for a fiscal document linked to a company and an order. Most fields are
 * nullable, so readers must handle missing values. Id, Numero, Modelo and Serie are not nullable
 * and read as zero until set.
 */
using System;

namespace TelsaNo.Models
{
    public class DadosFiscaisModel
    {
        public int Id { get; set; }
        public int? Empresa { get; set; }
        public int? Pedido { get; set; }
        public string TipoDoc { get; set; }
        public DateTime? DataEmissao { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public string Chave { get; set; }
        public string Protocolo { get; set; }
        public int? TipoEnvio { get; set; }
        public int? WS2 { get; set; }
        public bool? Cancelada { get; set; }
        public bool? Sincronizado { get; set; }
        public long Numero { get; set; }
        public int Modelo { get; set; }
        public int Serie { get; set; }
        public DateTime? DataSincronizacao { get; set; }
    }
}
