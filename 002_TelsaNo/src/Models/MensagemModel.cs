/*
 * Pairs a phone number string with a message text.
 */
namespace TelsaNo.Models
{
    public class MensagemModel
    {
        public string Telefone { get; set; }
        public string Mensagem { get; set; }
    }
}
