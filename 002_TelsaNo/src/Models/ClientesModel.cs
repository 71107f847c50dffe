using System;
using System.Collections.Generic;
using System.Linq;

namespace TelsaNo.Models
{
    /// <summary>
    /// Customer from the customer API, also kept in SQLite for offline sales; Codigo is the key.
    /// </summary>
    public class ClientesModel
    {
        [SQLite.PrimaryKey]
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string CpfCnpj { get; set; }
        public decimal LimiteNotaAPrazo { get; set; }

        [SQLite.Ignore]
        public List<ClientesPreco> Precos { get; set; } = new List<ClientesPreco>();

        /// <summary>
        /// "123 - NOME (FANTASIA)", the fantasy name only when there is one.
        /// </summary>
        public string RetornaCliente
        {
            get
            {
                if (String.IsNullOrEmpty(this.NomeFantasia))
                {
                    return this.Codigo + " - " + this.Nome;
                }
                return this.Codigo + " - " + this.Nome + " (" + this.NomeFantasia + ")";
            }
        }

        /// <summary>
        /// "RUA X, 10, APTO 1 - BAIRRO - CIDADE/UF", leaving out empty parts.
        /// </summary>
        public string RetornaEndereco
        {
            get
            {
                var endereco = String.Join(", ", new[] { this.Endereco, this.Numero, this.Complemento }.Where(x => !String.IsNullOrWhiteSpace(x)));
                var cidade = String.Join("/", new[] { this.Cidade, this.Uf }.Where(x => !String.IsNullOrWhiteSpace(x)));
                return String.Join(" - ", new[] { endereco, this.Bairro, cidade }.Where(x => !String.IsNullOrWhiteSpace(x)));
            }
        }
    }
}
