/*
 * Models one issued consumer fiscal coupon as a SQLite-net row, with items and products attached
 * only in memory. Read-only [Ignore] properties turn the row's Cancelado, TipoEmissao and Chave
 * values into the status text, colour, button visibility and document number that a Xamarin.Forms
 * view can bind to. The displayed number is cut out of the access key through
 * Util.RetornarNumeroNFCe, not taken from the Numero column.
 */
using System;
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;
using TelsaNo.NFCe.Service;

namespace TelsaNo.NFCe.Model
{
    public class CupomModel
    {
        /// <summary>
        /// SQLite assigns Id on insert, so it stays 0 on a new instance until the row is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string Pedido { get; set; }
        public string Cliente { get; set; }
        public string CPFCNPJ { get; set; }
        public string Chave { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public string Protocolo { get; set; }
        public string FormaPagto { get; set; }
        public string MeioPagamento { get; set; }
        public int TipoEmissao { get; set; }
        public int NFCeWS2 { get; set; }
        public bool Sincronizado { get; set; }
        public bool Cancelado { get; set; }
        public long Numero { get; set; }
        public int Modelo { get; set; }
        public int Serie { get; set; }
        public string QrCodeUrl { get; set; }
        public string UrlXML { get; set; }
        public string UrlPDF { get; set; }
        public string MensagemObrigatoria { get; set; }
        public DateTime? DataSincronizacao { get; set; }

        /// <summary>
        /// Computed, not stored; it shows the button only while the coupon is not cancelled.
        /// </summary>
        [Ignore]
        public bool RetornarVisibilidadeButton
        {
            get
            {
                return !Cancelado;
            }
        }

        [Ignore]
        public string RetornarStatusTexto
        {
            get
            {
                // Cancelado wins over TipoEmissao, so a cancelled coupon always reads "*Cancelado"
                // whatever its emission type.
                if (Cancelado)
                {
                    return "*Cancelado";
                }
                else if (TipoEmissao == 1)
                {
                    return "*Autorizado";
                }
                else
                {
                    // Any TipoEmissao other than 1 falls here with its value shown; for example 9
                    // gives "*Contingência (9)", and an unset 0 gives "*Contingência (0)".
                    return $"*Contingência ({TipoEmissao})";
                }
            }
        }

        /// <summary>
        /// Follows the same order as RetornarStatusTexto, so the text and colour always agree: red
        /// for cancelled, green for type 1, orange otherwise.
        /// </summary>
        [Ignore]
        public Color RetornarCorStatus
        {
            get
            {
                if (Cancelado)
                {
                    return Color.Red;
                }
                else if (TipoEmissao == 1)
                {
                    return Color.Green;
                }
                else
                {
                    return Color.FromRgb(211, 84, 0);
                }
            }
        }

        [Ignore]
        public string RetornaNumeroNFCe
        {
            get
            {
                // A null, empty or whitespace Chave shows "--".
                if (!string.IsNullOrWhiteSpace(this.Chave))
                {
                    // A non-blank key whose length is not exactly 44 returns an empty string from
                    // the helper, not "--"; with a 44-character key this yields the 9 characters
                    // at positions 25 to 33.
                    return Util.RetornarNumeroNFCe(this.Chave);
                }
                else
                {
                    return "--";
                }
            }
        }

        /// <summary>
        /// With [Ignore], items are not stored in the coupon row and must be loaded and attached
        /// separately.
        /// </summary>
        [Ignore]
        public List<CupomItens> Itens { get; set; }

        public CupomModel() { }

        /// <summary>
        /// Item row with its own auto-increment Id that holds a Chave and no CupomModel Id.
        /// </summary>
        public class CupomItens
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Chave { get; set; }
            public int CodigoProduto { get; set; }
            public decimal Qtde { get; set; }
            public decimal Valor { get; set; }
            /// <summary>
            /// Total is stored independently of Qtde and Valor; nothing here recomputes it from
            /// them.
            /// </summary>
            public decimal Total { get; set; }

            [Ignore]
            public ProdutoModel Produto { get; set; }

            public CupomItens() 
            { 
            
            }
        }
    }
}
