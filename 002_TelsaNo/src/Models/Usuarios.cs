/*
 * Declares three records. UsuarioModel holds customer data with addresses and per-customer prices.
 * Usuarios holds an app user with company, device, version and position fields. Localizar holds
 * one latitude and longitude pair as strings.
 */
using System;
using System.Collections.Generic;
using TelsaNo.Model;

namespace TelsaNo.Models
{
    public class UsuarioModel
    {
        public int Id { get; set; }
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Senha { get; set; }
        public string Telefone { get; set; }
        public DateTime? Nascimento { get; set; }
        public string Sexo { get; set; }
        public string IdOneSignal { get; set; }
        public bool Ativo { get; set; }
        /// <summary>
        /// Excluded from the SQLite table and declared virtual; it has no initializer, so it is
        /// null until assigned.
        /// </summary>
        [SQLite.Ignore]
        public virtual List<EnderecosModel> Enderecos { get; set; }
        public string Foto { get; set; }
        public int CodigoIndicador { get; set; }
        /// <summary>
        /// A public field rather than a property, starting as an empty list, so it is not null
        /// unless it is set to null.
        /// </summary>
        public List<ClientesPreco> Precos = new List<ClientesPreco>();
        public long NumeroPedidoLocal { get; set; }
        public decimal LimiteNotaAPrazo { get; set; }
    }

    public class Usuarios
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string NomeEmpresa { get; set; }
        public string Nome { get; set; }
        public int Codigo { get; set; }
        public string Senha { get; set; }
        public string Tipo { get; set; }
        public string Imei { get; set; }
        public string Modelo { get; set; }
        public bool Autorizado { get; set; }
        public string So { get; set; }
        public string Versao { get; set; }
        public string IdOneSignal { get; set; }
        public bool OffLine { get; set; }
        /// <summary>
        /// Position is stored as text, in the same form as Localizar.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Mensagem { get; set; }
        public string Foto { get; set; }
        public string VersaoAPP { get; set; }
        public int CodFilial { get; set; }
        public string Placa { get; set; }
    }

    /// <summary>
    /// Global.UltimaLocalizacao starts as an instance of this class with both coordinates null.
    /// </summary>
    public class Localizar
    {
        public int Id { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
