/*
 * A local order row whose computed properties summarize its items: TotalGeral sums the item totals
 * and RetornaProdutoEmLinha lists them as text. Items, customer and address are marked Ignore, so
 * they live in their own tables, joined by NumeroPedidoLocal, and must be loaded and assigned
 * before these properties give results.
 */
using Matcha.BackgroundService;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using TelsaNo.Models;

namespace TelsaNo.Model
{
    public class CompraModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string Numero { get; set; }
        public DateTime Data { get; set; }
        public int UsuarioVendaId { get; set; }
        public int Status { get; set; }
        public string FormaPagto { get; set; }
        public double Troco { get; set; }
        public int EnderecoVendaId { get; set; }
        public bool VendaExterna { get; set; }
        public int CodEntregador { get; set; }
        public bool VendaOffline { get; set; }
        public long NumeroPedidoLocal { get; set; }
        public bool SincronizadoNuvem { get; set; }
        /// <summary>
        /// Stamped with the clock when the object is constructed, so a new order carries its
        /// creation time unless it is set later.
        /// </summary>
        public DateTime UltimaAtualizacao { get; set; } = DateTime.Now;
        public string MultiplasFormas { get; set; }
       

        [Ignore]
        public UsuarioModel Usuario { get; set; }
        [Ignore]
        public List<TelsaNo.Model.CompraItemModel> CompraItem { get; set; }
        [Ignore]
        public virtual EnderecosModelTable Endereco { get; set; }

        [Ignore]
        public double TotalGeral
        {
            get
            {
                // With no item list loaded the total is 0, not an error.
                if (CompraItem == null)
                {
                    return 0;
                }

                double total = 0;
                foreach (var item in CompraItem)
                {
                    total += item.Total;
                }
                return total;
            }
        }

        [Ignore]
        public string RetornaProdutoEmLinha
        {
            get
            {
                string texto = "";
                if (CompraItem != null)
                {
                    // Each item adds "Qtde Produto, "; string.Join over one element just returns
                    // it, so items 2 of X and 1 of Y give "2 X, 1 Y, " with the trailing separator
                    // kept.
                    foreach (var item in CompraItem)
                    {
                        texto += string.Join(",", new String[] { item.Qtde.ToString() + " " + item?.Produto?.Produto + ", " });
                    }
                }

                return texto;

            }
        }

        public string RetornaSincronizadoNuvem
        {
            get
            {
                if (SincronizadoNuvem)
                {
                    return "SIM";
                }
                else
                {
                    return "NÃO";
                }
            }
        }


    }
}
