namespace DalteLix.Fiscal.Util
{
    public static class EnumeradoresU
    {
        /// <summary>
        /// The number is the tpAmb of the document.
        /// </summary>
        public enum TipoAmbiente
        {
            Producao = 1,
            Homologacao = 2
        }

        public enum TipoConversao
        {
            Inteiro,
            InteiroLongo,
            PontoFlutuante,
            PontoFlutuanteLongo,
            Decimal
        }

        public enum TipoComunicacao
        {
            Nenhuma,
            Emissao,
            Consulta,
            Cancelamento,
            Inutilizacao
        }

        public enum NivelRetorno
        {
            Comunicacao,
            MontandoTags,
            PortalInvoicy,
            Sefaz
        }

        public enum QrCodeTamanho
        {
            Normal = 2,
            Tres = 3,
            ExtraGrande = 4
        }

        /// <summary>
        /// The layout only knows i80mm and i58mm; Termica, Epson and Bluetooth print as 80 mm.
        /// </summary>
        public enum Impressora
        {
            i80mm,
            i58mm,
            Termica = i80mm,
            Epson = i80mm,
            Bluetooth = i80mm
        }
    }
}
