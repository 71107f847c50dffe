/*
 * A plain address with postal-lookup fields such as Cep, Ibge and Gia; it has no SQLite
 * attributes, unlike EnderecosModelTable, which names street and city Endereco and Cidade.
 */
namespace TelsaNo.Model
{
	public class EnderecosModel
	{

		#region Propriedades

		public string Cep { get; set; }

		public string Logradouro { get; set; }

		public string Complemento { get; set; }

		public string Referencia { get; set; }

		public string Bairro { get; set; }

		public string Localidade { get; set; }

		public string Uf { get; set; }

		public string Unidade { get; set; }

		public string Ibge { get; set; }

		public string Gia { get; set; }

		public string NomeEndereco { get; set; }

		public bool Padrao { get; set; }

		#endregion
	}
}
