/*
 * Plain data carrier for one boleto as deserialized from the server's JSON; the service reads
 * these properties to build the printable slip, and it overwrites NumeroDocumento and appends to
 * Mensagem while doing so.
 */
namespace TelsaNo.Boleto.Model
{
    public class BoletoModel
    {
        public int Id { get; set; }

        public int Empresa { get; set; }

        public int Entregador { get; set; }

        public int Pedido { get; set; }

        public int CodigoBanco { get; set; }

        public string NomeBanco { get; set; }

        public string LinhaDigitavel { get; set; }

        public string Codigobarras { get; set; }

        /// <summary>
        /// The dates arrive as strings and are parsed with Convert.ToDateTime when the slip is
        /// built, so their format must parse under the current culture.
        /// </summary>
        public string DataDocumento { get; set; }

        public string DataProcessamento { get; set; }

        public string DataVencimento { get; set; }

        public string NumeroDocumento { get; set; }

        public int Carteira { get; set; }

        public string Agencia { get; set; }

        public string NossoNumero { get; set; }

        public float Valor { get; set; }

        public string Mensagem { get; set; }
    }
}
