namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// One item of the note, numbered from 1 by nItem.
    /// </summary>
    public class det
    {
        public int nItem { get; set; }
        public prod prod { get; set; }
        public imposto imposto { get; set; }
        public string infAdProd { get; set; }
        public obsItem obsItem { get; set; }
    }
}
