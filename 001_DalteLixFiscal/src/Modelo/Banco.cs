/*
 * Holds the data printed on one payment slip, bank and slip fields alike, as plain strings; dates
 * and amounts are never parsed or checked here. GuardarMensagens copies the first six entries of
 * Mensagens into the fixed fields Mensagem1 to Mensagem6, so call it after Mensagens is filled and
 * before those fields are read. Dispose runs Finalizar, which clears every field to null.
 */
using DalteLix.Fiscal.Util;
using System;
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class Banco : IDisposable
    {
        public String CodigoBanco { get; set; }
        public String NomeBanco { get; set; }
        public String LinhaDigitavel { get; set; }
        public String CodigoBarras { get; set; }

        public String DataDocumento { get; set; }
        public String DataProcessamento { get; set; }
        public String DataVencimento { get; set; }
        public String EspecieDocumento { get; set; }

        /// <summary>       
        /// A - ACEITE ou N - NÃO ACEITE
        /// </summary>
        public String Aceite { get; set; }

        public String AgenciaCodigoBeneficiario { get; set; }
        public String NumeroDocumento { get; set; }
        public String Carteira { get; set; }
        public String NossoNumero { get; set; }

        public String Especie { get; set; }
        public String Quantidade { get; set; }
        public String Valor { get; set; }

        public String ValorDoDocumento { get; set; }
        public String DescontoAbatimento { get; set; }
        public String OutrasDeducoes { get; set; }
        public String MoraMulta { get; set; }
        public String OutrosAcrescimos { get; set; }
        public String ValorCobrado { get; set; }

        public String UsoDoBanco { get; set; }

        /// <summary>
        /// Free-length message lines. GuardarMensagens carries only indexes 0 to 5 into the
        /// numbered fields and ignores any entries after those.
        /// </summary>
        public List<String> Mensagens { get; set; }
        public String Mensagem1 { get; set; }
        public String Mensagem2 { get; set; }
        public String Mensagem3 { get; set; }
        public String Mensagem4 { get; set; }
        public String Mensagem5 { get; set; }
        public String Mensagem6 { get; set; }


        /// <summary>
        /// All six fields are set to empty first, so a shorter list on a later call leaves no text
        /// from an earlier call. A null or empty list leaves all six empty. Each copied entry goes
        /// through FuncoesApoioU.ReduzirTamanho with a limit of 86. For example, a list of three
        /// messages fills Mensagem1 to Mensagem3 and leaves Mensagem4 to Mensagem6 empty.
        /// </summary>
        public void GuardarMensagens()
        {
            Mensagem1 = string.Empty;
            Mensagem2 = string.Empty;
            Mensagem3 = string.Empty;
            Mensagem4 = string.Empty;
            Mensagem5 = string.Empty;
            Mensagem6 = string.Empty;

            if (Mensagens != null)
            {
                if (Mensagens.Count > 0) Mensagem1 = FuncoesApoioU.ReduzirTamanho(Mensagens[0], 86);
                if (Mensagens.Count > 1) Mensagem2 = FuncoesApoioU.ReduzirTamanho(Mensagens[1], 86);
                if (Mensagens.Count > 2) Mensagem3 = FuncoesApoioU.ReduzirTamanho(Mensagens[2], 86);
                if (Mensagens.Count > 3) Mensagem4 = FuncoesApoioU.ReduzirTamanho(Mensagens[3], 86);
                if (Mensagens.Count > 4) Mensagem5 = FuncoesApoioU.ReduzirTamanho(Mensagens[4], 86);
                if (Mensagens.Count > 5) Mensagem6 = FuncoesApoioU.ReduzirTamanho(Mensagens[5], 86);
            }
        }

        /// <summary>
        /// Sets every property to null, then nulls each list entry before it drops the list itself.
        /// Any exception is caught and discarded, so Dispose does not throw from this path.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                CodigoBanco = null;
                NomeBanco = null;
                LinhaDigitavel = null;
                CodigoBarras = null;

                DataDocumento = null;
                DataProcessamento = null;
                DataVencimento = null;
                EspecieDocumento = null;

                Aceite = null;

                AgenciaCodigoBeneficiario = null;
                NumeroDocumento = null;
                Carteira = null;
                NossoNumero = null;

                Especie = null;
                Quantidade = null;
                Valor = null;

                UsoDoBanco = null;

                ValorDoDocumento = null;
                DescontoAbatimento = null;
                OutrasDeducoes = null;
                MoraMulta = null;
                OutrosAcrescimos = null;
                ValorCobrado = null;

                Mensagem1 = null;
                Mensagem2 = null;
                Mensagem3 = null;
                Mensagem4 = null;
                Mensagem5 = null;
                Mensagem6 = null;

                if (Mensagens != null)
                {
                    for (int i = 0; i < Mensagens.Count; i++) Mensagens[i] = null;
                    Mensagens = null;
                }
            }
            catch { }
        }

        public void Dispose()
        {
            Finalizar();
        }
    }
}
