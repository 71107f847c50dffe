/*
 * Holds one delivery record stored in SQLite: customer and address, products, amount, payment,
 * driver, status and dates. Read-only properties turn raw fields into display values: a password
 * mark, a priority icon name, a status label and a name fallback. Itens and ShipayRetorno are
 * excluded from the table, so they are null after a load until the caller fills them. Reading
 * RetornaSePago can change Troco, so that getter is not free of side effects.
 */
using DalteLix.Fiscal.Util;
using System;
using System.Collections.Generic;

namespace TelsaNo.Models
{
    public class Entregas
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Entregador { get; set; }
        public string Cliente { get; set; }
        public string RazaoSocial { get; set; }
        public int CodCliente { get; set; }
        public string CPFCNPJ { get; set; }
        public string IE { get; set; }
        public string Endereco { get; set; }
        public int Nota { get; set; }
        public string Produtos { get; set; }
        public double Valor { get; set; }
        public string FormaPagto { get; set; }
        public string Vendedor { get; set; }
        public DateTime Data { get; set; }
        public int Status { get; set; }
        public int MotivoCancelada { get; set; }
        public int Avaliacao { get; set; }
        public string Telefone { get; set; }
        public DateTime? DataConclusao { get; set; }
        public int? Prioridade { get; set; }
        public string Cidade { get; set; }
        public string Cep { get; set; }
        public string Email { get; set; }
        public string CodMunicipio { get; set; }
        public string UF { get; set; }
        public string MeioPagamento { get; set; }
        public bool Alterado { get; set; }
        public bool Pago { get; set; }
        public string Senha { get; set; }
        public string Observacao { get; set; }
        public double Troco { get; set; }
        public int MarcaGas { get; set; }
        public bool EntregaUrgente { get; set; }
        public bool FiscalEmitidoGerencial { get; set; }
        public bool RevendedorDeGas { get; set; }
        public int CodFilial { get; set; }

        /// <summary>
        /// Not a column; it has no initializer, so it stays null after loading until it is set.
        /// </summary>
        [SQLite.Ignore]
        public List<Item> Itens { get; set; }
        /// <summary>
        /// Gives "-" when Senha is null or empty, so a blank value still shows a mark; any other
        /// Senha comes back unchanged.
        /// </summary>
        public string RetornaSenha
        {
            get
            {
                if (String.IsNullOrEmpty(this.Senha))
                {
                    return "-";
                }
                else
                {
                    return this.Senha;
                }
            }
        }
        /// <summary>
        /// Only Prioridade 1 gives an icon file name. A value of 2, null or any other value gives
        /// null; for example, Prioridade 3 yields null.
        /// </summary>
        public string RetornaImagemPrioridade
        {
            get
            {
                if (this.Prioridade == 2)
                {
                    return null;
                }
                else if (this.Prioridade == 1)
                {
                    return "iconprioridade.png";
                }
                else
                {
                    return null;
                }
            }
        }
        public string RetornarStatus
        {
            get
            {
                // Maps codes 0 to 4 to fixed labels, and any other code gives "--"; for example,
                // Status 2 yields "Entregue" and Status 7 yields "--".
                switch (this.Status)
                {
                    case 0:
                        return "Pendente";
                    case 1:
                        return "Entregando";
                    case 2:
                        return "Entregue";
                    case 3:
                        return "Cancelada";
                    case 4:
                        return "Visualizada";
                    default:
                        return "--";
                }
            }
        }
        /// <summary>
        /// Returns true when the record is not paid. When Pago is true, reading it also sets Troco
        /// to 0; for example, Pago true with Troco 12.5 returns false and leaves Troco at 0.
        /// </summary>
        public bool RetornaSePago
        {
            get
            {
                if (this.Pago)
                {
                    this.Troco = 0;
                }
                return !this.Pago;
            }
        }
        public string ValorProduto { get; set; }
        public DateTime? DataVencimentoRegistro { get; set; }
        public DateTime? DataVencimentoMangueira { get; set; }

        /// <summary>
        /// Coordinates are kept as strings, and nothing here parses them or checks their range.
        /// </summary>
        public string LatitudeEntrega { get; set; }
        public string LongitudeEntrega { get; set; }

        /// <summary>
        /// Not a column; it holds the payment-order reply for this record in memory only.
        /// </summary>
        [SQLite.Ignore]
        public NewOrderReturn ShipayRetorno { get; set; }
        /// <summary>
        /// Falls back to Cliente when RazaoSocial is null or empty, so the result may still be null
        /// if Cliente is also unset.
        /// </summary>
        [SQLite.Ignore]
        public string RetornaRazaoSocial
        {
            get
            {
                if (String.IsNullOrEmpty(this.RazaoSocial))
                {
                    return this.Cliente;
                }
                return this.RazaoSocial;
            }
        }


    }
}
