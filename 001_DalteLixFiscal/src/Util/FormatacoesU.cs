using System;

namespace DalteLix.Fiscal.Util
{
    public static class FormatacoesU
    {
        public static string ParaString_2Posicoes(this DateTime data)
        {
            // DateTime.MinValue means no date and returns null.
            return data == DateTime.MinValue ? null : data.ToString("yyyy-MM-dd");
        }
        public static string StringPosicoes(this int numero, int posicoes)
        {
            // 7 with 3 positions gives "007". A longer number is not truncated.
            return numero.ToString("D" + (posicoes).ToString());
        }

    }
}
