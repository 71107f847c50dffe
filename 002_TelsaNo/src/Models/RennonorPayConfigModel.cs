using System;

namespace TelsaNo.Models
{
    /// <summary>
    /// Wallet credentials for a company. RennonorPayDataToken is null until a token time has been
    /// recorded.
    /// </summary>
    public class RennonorPayConfigModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string RennonorPayAccessKey { get; set; }
        public string RennonorPaySecretKey { get; set; }
        public string RennonorPayClientId { get; set; }
        public DateTime? RennonorPayDataToken { get; set; }
        public string RennonorPayToken { get; set; }
    }
}
