/*
 * Holds a product with its prices and the fiscal data needed to describe it on a tax document:
 * PIS, COFINS and ICMS settings, NCM, CFOP, CEST and unit codes, barcodes, and fuel-related ANP
 * fields. It has no SQLite attributes and is attached to CupomItens only in memory.
 */
namespace TelsaNo.NFCe.Model
{
    public class ProdutoModel
    {
        /// <summary>
        /// Not marked as a primary key, unlike the coupon models; Codigo is the value
        /// CupomItens.CodigoProduto holds.
        /// </summary>
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Codigo { get; set; }
        public string Produto { get; set; }
        public string Obs { get; set; }
        /// <summary>
        /// Prices are double while the tax rates below are decimal, so mixing them in arithmetic
        /// needs an explicit conversion.
        /// </summary>
        public double PrecoCheio { get; set; }
        public double PrecoApp { get; set; }
        public string Foto { get; set; }
        public string PisCst { get; set; }
        public decimal PisAliquota { get; set; }
        public string CodSituacaoPis { get; set; }
        public string CofinsCst { get; set; }
        public decimal CofinsAliquota { get; set; }
        public string CodSituacaoCofins { get; set; }
        public string ICMSCst { get; set; }
        /// <summary>
        /// ICMS calculation-base mode as an int, while the CST codes are strings.
        /// </summary>
        public int ICMSModBC { get; set; }
        public decimal ICMSAliquota { get; set; }
        public string NCM { get; set; }
        public string CFOP { get; set; }
        public string UN { get; set; }
        public string CEST { get; set; }
        /// <summary>
        /// Separate commercial and taxable barcode and unit fields, so each may hold a different
        /// value.
        /// </summary>
        public string cEAN { get; set; }
        public string cEANTrib { get; set; }
        public string UNTrib { get; set; }
        public string DescricaoAnp { get; set; }
        public string CodANP { get; set; }
        /// <summary>
        /// These decimal fields default to 0 when unset.
        /// </summary>
        public decimal pGLP { get; set; }
        public decimal pGNn { get; set; }
        public decimal pGNi { get; set; }
        public decimal vPart { get; set; }
        public string cBenef { get; set; }
        public decimal adRemICMSRet { get; set; }

        public ProdutoModel() { }
    }
}
