using System;

namespace DalteLix.Fiscal.Integrador
{
    /// <summary>
    /// Header data of a queried document. All values are kept as text exactly as received; nothing
    /// here parses dates, amounts or CNPJ digits.
    /// </summary>
    public class Resumo : IDisposable
    {
        public string DocDataEmissao { get; set; }
        public string DocFusoHorario { get; set; }
        /// <summary>
        /// DigestValue da NF-e processada. Utilizado para conferir a integridade da NF-e original
        /// recebida pelo destinatário e para assinar Carta de Correção (CC) e Pedido de Cancelamento de NFe.
        /// </summary>
        public string DocDigestValue { get; set; }
        /// <summary>
        /// (x(2-60)) Razão Social ou Nome do emitente
        /// R2.2.2.3 - Nome/Razão Social do Emitente
        /// Preencher com o Nome da empresa emitente.
        /// Em caso de NF-e homologação, se for informado o nome fantasia no campo xFant, então neste campo
        /// será gravado o mesmo conteúdo do campo xFant. Caso não seja informado o nome fantasia neste campo será
        /// gravado “NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL”.
        /// </summary>
        public string DocNomeEmitente { get; set; }
        /// <summary>
        /// (N(14))  CNPJ do Emitente
        /// R2.2.2.2 - CNPJ do Emitente.
        /// Informar o número de inscrição no CNPJ do Emitente.
        /// CPF deve ser informado no campo E02.
        /// Nota: Informar somente os dígitos sem qualquer tipo de pontuação.
        /// </summary>
        public string DocCNPJEmitente { get; set; }
        /// <summary>
        /// (N(14))  CNPJ do Destino.
        /// Informar o número de inscrição no CNPJ do Destino.
        /// CPF deve ser informado no campo E02.
        /// Nota: Informar somente os dígitos sem qualquer tipo de pontuação.
        /// </summary>
        public string DocCNPJDestinatario { get; set; }
        /// <summary>
        /// (x(2-60), p/NT2012.003) Nome/Razão Social do destinatário. 
        ///     Ref. a NT2012.003 v 1.02:
        ///     No campo Nome/Razão Social [2.2.6.3], quando preenchido com "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" e em
        /// operação de homologação, caso seja passado um nome o mesmo será ignorado.
        /// </summary>
        public string DocNomeDestinatario { get; set; }
        /// <summary>
        /// (N, 2-15, 2 decimais) Valor Total da NF-e. É o resultado de :
        /// Soma dos Valor Total dos Produtos, (+) Valor Frete, (+) Valor do Seguro, (+) Outras Despesas (Valor Aduaneiro), (-) Valor Desconto (+) Valor Total do II,
        /// (+) Valor Total do IPI, (+) Vlr. ICMS Substituição, (+) Valor do PIS, (+) Valor da COFINS, (+) Valor do ICMS partilha Destino, (+) Valor do ICMS partilha Remetente e (+) Valor do FCP
        /// </summary>
        public string DocVlrTotal { get; set; }
        /// <summary>
        /// Only clears strings; the empty catch keeps Dispose from throwing.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                this.DocDataEmissao = null;
                this.DocFusoHorario = null;
                this.DocDigestValue = null;
                this.DocNomeEmitente = null;
                this.DocCNPJEmitente = null;
                this.DocCNPJDestinatario = null;
                this.DocNomeDestinatario = null;
                this.DocVlrTotal = null;
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            this.Finalizar();
        }
    }
}
