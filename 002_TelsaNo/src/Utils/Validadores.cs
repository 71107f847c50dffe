using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TelsaNo.Utils
{
    public static class Validadores
    {
        public static bool ValidarEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Accepts a CPF (11 digits) or CNPJ (14 digits), masked or not, whose check digits match.
        /// </summary>
        public static bool ValidarCPFCNPJ(string cpfCnpj)
        {
            if (string.IsNullOrWhiteSpace(cpfCnpj))
                return false;

            var numeros = cpfCnpj.Where(char.IsDigit).Select(c => c - '0').ToArray();

            // All-equal sequences (000..., 111...) pass the check-digit formula but are invalid.
            if (numeros.Distinct().Count() == 1)
                return false;

            if (numeros.Length == 11)
                return DigitoConfere(numeros, 9, new[] { 10, 9, 8, 7, 6, 5, 4, 3, 2 })
                    && DigitoConfere(numeros, 10, new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });

            if (numeros.Length == 14)
                return DigitoConfere(numeros, 12, new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 })
                    && DigitoConfere(numeros, 13, new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 });

            return false;
        }

        /// <summary>
        /// Modulo 11: the digit at posicao is 11 - (weighted sum % 11), or 0 when that is 10 or 11.
        /// </summary>
        static bool DigitoConfere(int[] numeros, int posicao, int[] pesos)
        {
            var resto = pesos.Select((peso, i) => peso * numeros[i]).Sum() % 11;
            return numeros[posicao] == (resto < 2 ? 0 : 11 - resto);
        }
    }
}
