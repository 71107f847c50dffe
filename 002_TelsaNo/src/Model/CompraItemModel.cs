/*
 * One line of a local order stored in SQLite; NumeroPedidoLocal ties it to its CompraModel, and
 * Produto stays out of the table and starts as an empty product.
 */
using SQLite;
using TelsaNo.Models;

namespace TelsaNo.Model
{
    public class CompraItemModel
    {
        public CompraItemModel()
        {
            Produto = new ProdutoVendaModel();
        }

        public int Id { get; set; }
        public int Empresa { get; set; }
        public int CompraId { get; set; }
        public int ProdutoVendaId { get; set; }
        public double Qtde { get; set; }
        public double Total { get; set; }
        public long NumeroPedidoLocal { get; set; }

        [Ignore]
        public virtual ProdutoVendaModel Produto { get; set; }
        public int Posicao { get; set; }




    }
}
