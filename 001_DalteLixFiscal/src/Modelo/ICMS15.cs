/*
 * ICMS group that derives from ICMSBase; the quantities, pRedAdRem and motRedAdRem are nullable,
 * and the rate and value pairs are required.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS15 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? qBCMono { get; set; }
        public decimal adRemICMS { get; set; }
        public decimal vICMSMono { get; set; }
        /// <summary>
        /// The Reten trio mirrors the first trio, again with only its quantity nullable.
        /// </summary>
        public decimal? qBCMonoReten { get; set; }
        public decimal adRemICMSReten { get; set; }
        public decimal vICMSMonoReten { get; set; }
        public decimal? pRedAdRem { get; set; }
        public int? motRedAdRem { get; set; }
    }
}
