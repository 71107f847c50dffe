/*
 * Login result record; most of its fields line up by name with Global members such as CodEmpresa,
 * NomeUsuario, Placa and VersaoAPP. ExigePlaca has no same-named Global member.
 */
namespace TelsaNo.Models
{
    public class UsuarioLogado
    {
        public int CodEmpresa { get; set; }
        public int CodUsuario { get; set; }
        public string NomeEmpresa { get; set; }
        public string NomeUsuario { get; set; }
        public string TipoEmpresa { get; set; }
        public bool OffLine { get; set; }
        public int IdUsuario { get; set; }
        /// <summary>
        /// Kept out of the saved JSON; the login's password goes to SecureStorage.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Senha { get; set; }
        public bool Logado { get; set; }
        public string Mensagem { get; set; }
        public string Foto { get; set; }
        public int CodFilial { get; set; }
        /// <summary>
        /// Goes with Placa; the Global counterparts are named ExigePlacaEntregador and Placa.
        /// </summary>
        public bool ExigePlaca { get; set; }
        public string Placa { get; set; }
        public bool AtivarModoOffLine { get; set; }
        public string VersaoAPP { get; set; }
    }
}
