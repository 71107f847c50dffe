/*
 * An address row saved for each local order and linked to it by NumeroPedidoLocal, with uppercased
 * display strings built from its parts.
 */
using SQLite;
using System;

namespace TelsaNo.Model
{
    public class EnderecosModelTable 
    {
        private string _nome;

        public int Id { get; set; }
        public string Cep { get; set; }

        public string Endereco { get; set; }

        public string Numero { get; set; }

        public string Complemento { get; set; }

        public string Referencia { get; set; }

        public string Bairro { get; set; }

        public string Cidade { get; set; }

        public string Uf { get; set; }

        public long NumeroPedidoLocal { get; set; }

        /// <summary>
        /// The stored value is kept as given; only reading uppercases it, and a null name stays
        /// null.
        /// </summary>
        public string Nome { get => _nome?.ToUpper(); set => _nome = value; }

        public int UsuarioVendaId { get; set; }
        public bool Padrao { get; set; }

        [Ignore]
        public virtual string EnderecoFormatado
        {
            get
            {
                // Concatenation turns null parts into empty text, so Endereco "Rua A" with no
                // Numero gives "RUA A, ".
                return (Endereco + ", " + Numero).ToUpper();
            }
        }

        [Ignore]
        public virtual string CidadeEstado
        {
            get
            {
                return (Bairro + ", " + Cidade + "/" + Uf).ToUpper();
            }
        }



    }
}
