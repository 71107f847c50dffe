/*
 * Record of one instant-payment transaction: order id, key and provider strings, QR code as bytes
 * and as text, amount, status and links to customer, order and company. Status is free text rather
 * than WalletsStatusEnum, so values are not limited to that enum. Sincronizado starts false for
 * every new instance.
 */
using System;

namespace TelsaNo.Models
{
    public class PixTransacao
    {
        public int Id { get; set; }
        public string IdOrdem { get; set; }
        public string ChavePixDict { get; set; }
        public string PixPSP { get; set; }
        public byte[] QRCode { get; set; }
        public string QRCodeTexto { get; set; }
        public string Carteira { get; set; }
        public DateTime DataOperacao { get; set; }
        public int CodigoCliente { get; set; }
        public long NumeroPedido { get; set; }
        public double Valor { get; set; }
        public string Status { get; set; }
        public int CodigoEmpresa { get; set; }
        public string IdControleRegistro { get; set; }
        public bool WhatsAppEnviado { get; set; }
        public string Observacao { get; set; }
        public string Cliente { get; set; }
        public string Empresa { get; set; }
        public string OrigemTransacao { get; set; }
        public bool Sincronizado { get; set; } = false;
    }
}
