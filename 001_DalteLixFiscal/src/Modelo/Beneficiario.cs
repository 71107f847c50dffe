/*
 * Describes the beneficiary of a slip: a name, a CNPJ and an Endereco. The constructor creates the
 * Endereco, so it is non-null until Dispose or an explicit assignment replaces it. ToString joins
 * the filled parts into one line. Dispose disposes the Endereco and clears the strings.
 */
using DalteLix.Fiscal.Util;
using System;

namespace DalteLix.Fiscal.Modelo
{
    public class Beneficiario: IDisposable
    {
        public Beneficiario()
        {
            Endereco = new Endereco();
        }

        public String Nome { get; set; }
        public String Cnpj { get; set; }
        public Endereco Endereco { get; set; }

        public String Resumo { get; set; }

        /// <summary>
        /// Disposes the owned Endereco before it drops the reference. Any exception is caught and
        /// discarded.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                Nome = null;
                Cnpj = null;
                Resumo = null;

                if (Endereco != null)
                {
                    Endereco.Dispose();
                    Endereco = null;
                }
            }
            catch { }
        }

        public void Dispose()
        {
            Finalizar();
        }

        /// <summary>
        /// Adds each part only when it passes ValidacoesU.EhStrValida. A separator goes before a
        /// part only when the result already holds text, so the line never starts with a separator.
        /// For example, Nome "A", Cnpj "B", Logradouro "Rua X" and Numero "10" give "A B - Rua X,
        /// 10".
        /// </summary>
        public override string ToString()
        {
            string resultado = string.Empty;

            if (ValidacoesU.EhStrValida(Nome)) resultado = Nome;
            if (ValidacoesU.EhStrValida(Cnpj))
            {
                resultado += ValidacoesU.EhStrValida(resultado) ? " " : string.Empty;
                resultado += Cnpj;
            }

            // When Endereco is null, for example after Dispose, the result holds at most the name
            // and the CNPJ.
            if (Endereco != null)
            {
                if (ValidacoesU.EhStrValida(Endereco.Logradouro))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? " - " : string.Empty;
                    resultado += Endereco.Logradouro;
                }
                if (ValidacoesU.EhStrValida(Endereco.Numero))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? ", " : string.Empty;
                    resultado += Endereco.Numero;
                }
                if (ValidacoesU.EhStrValida(Endereco.Bairro))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? ", " : string.Empty;
                    resultado += Endereco.Bairro;
                }
                if (ValidacoesU.EhStrValida(Endereco.Cep))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? " - " : string.Empty;
                    resultado += "CEP " + Endereco.Cep;
                }
                if (ValidacoesU.EhStrValida(Endereco.Cidade))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? " - " : string.Empty;
                    resultado += Endereco.Cidade;
                }
                if (ValidacoesU.EhStrValida(Endereco.UF))
                {
                    resultado += ValidacoesU.EhStrValida(resultado) ? " - " : string.Empty;
                    resultado += Endereco.UF;
                }
            }
            return resultado;
        }
    }
}
