namespace TelsaNo.Models
{
    /// <summary>
    /// Buyer block of a Shipay order; the snake_case names are the JSON field names.
    /// </summary>
    public class NewOrderCompradorModel
    {
        public string name { get; set; }
        public string cpf_cnpj { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
    }
}
