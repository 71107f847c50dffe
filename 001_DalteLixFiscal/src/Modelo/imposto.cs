namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Taxes of an item; ICMS, PIS and COFINS hold one of their variant groups.
    /// </summary>
    public class imposto
    {
        public decimal? vTotTrib { get; set; }
        public ICMSBase ICMS { get; set; }
        public ISSQN ISSQN { get; set; }
        public PIS PIS { get; set; }
        public PISST PISST { get; set; }
        public COFINSBase COFINS { get; set; }
        public COFINSST COFINSST { get; set; }
    }
}
