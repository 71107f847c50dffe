/*
 * Contract for printing operations on a fiscal printer: a DANFE from an integration object with
 * optional receipt, separator lines and blank breaks, a generic payment receipt, a boleto and free
 * text lines. All operations are asynchronous, and the line and break methods return an int
 * result.
 */
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Negocio;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelsaNo.Interface
{
    public interface IImpressaoNF
    {
        Task ImprimirDanfe(GerenciaIntegracaoDFe gerenciaIntegracaoDFe, bool imprimirRecibo);
        Task<int> ImprimirLinha();
        Task<int> ImprimirQuebra(int quantidadeQuebra);
        Task<int> ImprimirLinhaTracejada();
        Task<int> ImprimirLinhaPontilhada();
        /// <summary>
        /// The receipt takes payment description, customer, order number, amount, payment date and
        /// courier name as separate values.
        /// </summary>
        Task ImprimirReciboGenericoAsync(string descricaoPagamento, string nomeCliente, long pedido, double valor, DateTime dtPagamento, string nomeEntregador);
        /// <summary>
        /// The fully qualified type keeps this Boleto apart from the TelsaNo.Boleto namespace.
        /// </summary>
        Task ImprimirBoleto(DalteLix.Fiscal.Modelo.Boleto boleto, bool recibo = false);
        Task ImprimirTextosAsync(List<string> texto);
    }
}
