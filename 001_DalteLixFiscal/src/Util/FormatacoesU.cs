/*
 * Formatting helpers for ISO-style dates, zero-padded numbers, and currency amounts in reais
 * written out in Portuguese words. EscreverExtenso splits the amount into reais and centavos.
 * InteiroPorExtenso breaks each whole number into groups of three digits and names the scale of
 * each. CentenaPorExtenso writes a single group from 1 to 999 using the word tables.
 */
using System;

namespace DalteLix.Fiscal.Util
{
    public static class FormatacoesU
    {
        public static string ParaString_2Posicoes(this DateTime data)
        {
            // DateTime.MinValue is treated as no date and gives null.
            return data == DateTime.MinValue ? null : data.ToString("yyyy-MM-dd");
        }
        public static string StringPosicoes(this int numero, int posicoes)
        {
            // Pads with zeros to at least posicoes digits, so 7 with 3 gives "007"; longer numbers
            // are not cut.
            return numero.ToString("D" + (posicoes).ToString());
        }

        private static readonly string[] Unidades = { "", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove", "dez", "onze", "doze", "treze", "quatorze", "quinze", "dezesseis", "dezessete", "dezoito", "dezenove" };
        private static readonly string[] Dezenas = { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
        private static readonly string[] Centenas = { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };
        private static readonly string[] EscalasSingular = { "", "mil", "milhão", "bilhão", "trilhão" };
        private static readonly string[] EscalasPlural = { "", "mil", "milhões", "bilhões", "trilhões" };

        /// <summary>
        /// Amount in words, rounded to cents: 1234.56 gives "mil duzentos e trinta e quatro reais e
        /// cinquenta e seis centavos"; 1000000 gives "um milhão de reais".
        /// </summary>
        public static string EscreverExtenso(this decimal valor)
        {
            // The sign is kept aside while the rest works on the absolute value. An amount that
            // rounds to zero gives "zero reais" with no sign, and -0.5 gives "menos cinquenta
            // centavos".
            string sinal = valor < 0 ? "menos " : "";
            valor = Math.Round(Math.Abs(valor), 2, MidpointRounding.AwayFromZero);
            long reais = (long)Math.Truncate(valor);
            int centavos = (int)((valor - reais) * 100);

            string textoReais = string.Empty;
            if (reais > 0)
                textoReais = InteiroPorExtenso(reais) + (reais == 1 ? " real" : (reais % 1000000 == 0 ? " de reais" : " reais"));
            string textoCentavos = centavos > 0 ? InteiroPorExtenso(centavos) + (centavos == 1 ? " centavo" : " centavos") : string.Empty;

            if (reais == 0 && centavos == 0)
                return "zero reais";
            if (reais == 0)
                return sinal + textoCentavos;
            return sinal + textoReais + (centavos > 0 ? " e " + textoCentavos : string.Empty);
        }

        private static string InteiroPorExtenso(long numero)
        {
            var grupos = new System.Collections.Generic.List<int>();
            // Groups come out lowest first, so 1234 gives [234, 1], which the next loop reads from
            // the highest.
            for (long n = numero; n > 0; n /= 1000)
                grupos.Add((int)(n % 1000));

            string resultado = string.Empty;
            for (int i = grupos.Count - 1; i >= 0; i--)
            {
                int grupo = grupos[i];
                if (grupo == 0)
                    continue;
                // A thousands group of exactly 1 is just "mil", not "um mil". Other groups take
                // the singular scale word when equal to 1 and the plural otherwise.
                string texto = i == 1 && grupo == 1 ? "mil" : CentenaPorExtenso(grupo) + (i > 0 ? " " + (grupo == 1 ? EscalasSingular[i] : EscalasPlural[i]) : string.Empty);
                if (resultado.Length > 0)
                    resultado += (grupo < 100 || grupo % 100 == 0) ? " e " : " ";
                resultado += texto;
            }
            return resultado;
        }

        private static string CentenaPorExtenso(int numero)
        {
            // Exactly 100 is "cem"; 101 to 199 use "cento", as in "cento e um".
            if (numero == 100)
                return "cem";
            int centena = numero / 100;
            int resto = numero % 100;
            string texto = Centenas[centena];
            if (resto > 0)
            {
                // Below 20 the Unidades table is used directly, so 17 gives "dezessete". Otherwise
                // tens and units are joined with " e ", as in "quarenta e cinco".
                string dezena = resto < 20 ? Unidades[resto] : Dezenas[resto / 10] + (resto % 10 > 0 ? " e " + Unidades[resto % 10] : string.Empty);
                texto = texto.Length > 0 ? texto + " e " + dezena : dezena;
            }
            return texto;
        }

    }
}
