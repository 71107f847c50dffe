/*
 * Product data of an item; the amounts are decimals, and per-item additions such as freight and
 * discount are nullable.
 */
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Product data of an item; NVE and comb stay null unless set.
    /// </summary>
    public class prod
    {
        public string cProd { get; set; }
        /// <summary>
        /// cEAN and cEANTrib are text, so leading zeros are kept.
        /// </summary>
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public List<string> NVE { get; set; }
        public string CEST { get; set; }
        public string EXTIPI { get; set; }
        public string CFOP { get; set; }
        public string uCom { get; set; }
        /// <summary>
        /// qCom, vUnCom and vProd are stored separately, and nothing here checks that vProd equals
        /// qCom times vUnCom.
        /// </summary>
        public decimal qCom { get; set; }
        public decimal vUnCom { get; set; }
        public decimal vProd { get; set; }
        public string cEANTrib { get; set; }
        public string uTrib { get; set; }
        /// <summary>
        /// The Trib quantity and unit price are independent of the Com pair and must be filled in
        /// their own right.
        /// </summary>
        public decimal qTrib { get; set; }
        public decimal vUnTrib { get; set; }
        /// <summary>
        /// vFrete, vSeg, vDesc and vOutro are nullable, so an item can leave them out instead of
        /// giving 0.
        /// </summary>
        public decimal? vFrete { get; set; }
        public decimal? vSeg { get; set; }
        public decimal? vDesc { get; set; }
        public decimal? vOutro { get; set; }
        /// <summary>
        /// indTot is a required int that defaults to 0.
        /// </summary>
        public int indTot { get; set; }
        public string xPed { get; set; }
        public string nItemPed { get; set; }
        public comb comb { get; set; }
    }
}
