namespace TelsaNo.Models
{
    /// <summary>
    /// One line of a delivery order, parsed from Entregas.Produtos and ValorProduto.
    /// </summary>
    public class Item
    {
        public string Codigo { get; set; }
        public string Produto { get; set; }
        public decimal Qtde { get; set; }
        public decimal Preco { get; set; }
        public decimal Total { get; set; }
        public string Observacao { get; set; }
    }
}
