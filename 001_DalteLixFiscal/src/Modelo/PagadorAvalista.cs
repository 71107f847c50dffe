/*
 * Describes the payer or guarantor of the receivables, with an optional Endereco, and builds two
 * one-line text summaries. ResumirPagadorAvalista joins name, CNPJ and CPF, and ToString joins the
 * address parts. Neither method writes ResumoPagadorAvalista or ResumoEndereco; only Finalizar
 * touches them here, setting them to null. Dispose clears the strings and disposes Endereco when
 * present.
 */
using System;
using DalteLix.Fiscal.Util;

namespace DalteLix.Fiscal.Modelo
{
    public class PagadorAvalista : IDisposable
    {
        /// <summary>
        /// Nome do pagador ou avalista das duplicatas do título a receber. 
        /// </summary>
        public string Nome { get; set; }
        /// <summary>
        /// CNPJ do pagador ou avalista das duplicatas do título a receber. 
        /// </summary>
        public string Cnpj { get; set; }
        /// <summary>
        /// CPF do pagador ou avalista das duplicatas do título a receber. 
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// Endereco -> Preenchimento obrigatório para emissão de NFS-e e CT-e.
        /// Preenchimento obrigatório nos demais modelos, no caso de operação com exterior.
        /// </summary>
        public Endereco Endereco { get; set; }
        public string ResumoPagadorAvalista { get; set; }

        public string ResumoEndereco { get; set; }
        private void Finalizar()
        {
            try
            {
                this.Nome = null;
                this.Cnpj = null;
                this.Cpf = null;
                this.ResumoPagadorAvalista = null;
                this.ResumoEndereco = null;
                if (this.Endereco != null)
                {
                    this.Endereco.Dispose();
                    this.Endereco = null;
                }
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            this.Finalizar();
        }
        /// <summary>
        /// Parts that fail the EhStrValida check are skipped, and a label is added only when text
        /// comes before it. Example: Nome "N" and Cnpj "1" give "N - CNPJ: 1". With no Nome, Cnpj
        /// "1" and Cpf "2" give "1 - CPF: 2", so a leading number carries no label.
        /// </summary>
        public string ResumirPagadorAvalista()
        {

            string resumo = String.Empty;

            if (ValidacoesU.EhStrValida(Nome))
            {
                resumo = Nome;
            }
            if (ValidacoesU.EhStrValida(Cnpj))
            {
                resumo += ValidacoesU.EhStrValida(resumo) ? " - CNPJ: " : String.Empty;
                resumo += Cnpj;
            }
            if (ValidacoesU.EhStrValida(Cpf))
            {
                resumo += ValidacoesU.EhStrValida(resumo) ? " - CPF: " : String.Empty;
                resumo += Cpf;
            }

            return resumo;
        }
        /// <summary>
        /// Returns the address summary, not the name, and an empty string when Endereco is null.
        /// Street, number and district are joined by ", ", then CEP, city and UF by " - ". For
        /// example, Logradouro "Rua A", Numero "10" and Cidade "B" give "Rua A, 10 - B".
        /// </summary>
        public override string ToString()
        {

            string resumo = String.Empty;

            if (Endereco != null)
            {

                if (ValidacoesU.EhStrValida(Endereco.Logradouro))
                {
                    resumo = Endereco.Logradouro;
                }

                if (ValidacoesU.EhStrValida(Endereco.Numero))
                {
                    resumo += ValidacoesU.EhStrValida(resumo) ? ", " : String.Empty;
                    resumo += Endereco.Numero;
                }

                if (ValidacoesU.EhStrValida(Endereco.Bairro))
                {
                    resumo += ValidacoesU.EhStrValida(resumo) ? ", " : String.Empty;
                    resumo += Endereco.Bairro;
                }

                if (ValidacoesU.EhStrValida(Endereco.Cep))
                {
                    resumo += ValidacoesU.EhStrValida(resumo) ? " - " : String.Empty;
                    resumo += Endereco.Cep;
                }
                if (ValidacoesU.EhStrValida(Endereco.Cidade))
                {
                    resumo += ValidacoesU.EhStrValida(resumo) ? " - " : String.Empty;
                    resumo += Endereco.Cidade;
                }
                if (ValidacoesU.EhStrValida(Endereco.UF))
                {
                    resumo += ValidacoesU.EhStrValida(resumo) ? " - " : String.Empty;
                    resumo += Endereco.UF;
                }
            }

            return resumo;
        }
    }
}
