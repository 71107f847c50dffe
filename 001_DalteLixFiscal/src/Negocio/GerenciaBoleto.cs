/*
 * Collects the data for a bank slip into one Boleto object, filled by three setter methods: one
 * for the issuing company, one for the payer, and one for the bank and slip fields. Each setter
 * builds a fresh sub-object, so calling it again overwrites what the earlier call stored. The
 * calls may come in any order because each one writes a separate property. Text inputs that are
 * null, empty or only whitespace become empty strings. After Dispose the Boleto property is null,
 * so a later setter call throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using DalteLix.Fiscal.Modelo;
using DalteLix.Fiscal.Util;

namespace DalteLix.Fiscal.Negocio
{
    public class GerenciaBoleto : IDisposable
    {
        public Boleto Boleto { get; set; }
        /// <summary>
        /// The Boleto is created here so that the OBJ methods can assign into it without a null
        /// check.
        /// </summary>
        public GerenciaBoleto()
        {
            this.Boleto = new Modelo.Boleto();
        }
        public void OBJ01_DadosEmpresa(string nomeEmpresa, string cnpj, string logradouro, string numero, string bairro, string cidade, string uf, string cep)
        {
            // A field is kept only when EhStrValida returns true, which means non-null and not
            // blank after Trim. Otherwise it is stored as an empty string, so these properties are
            // never null.
            this.Boleto.Beneficiario = new Beneficiario()
            {
                Nome = (nomeEmpresa.EhStrValida() ? nomeEmpresa.ReduzirTamanho(22) : string.Empty),
                Cnpj = (cnpj.EhStrValida() ? cnpj.ReduzirTamanho(25) : string.Empty),
                Endereco = new Endereco()
                {
                    Logradouro = (logradouro.EhStrValida() ? logradouro : string.Empty),
                    Numero = (numero.EhStrValida() ? numero : string.Empty),
                    Bairro = (bairro.EhStrValida() ? bairro : string.Empty),
                    Cidade = (cidade.EhStrValida() ? cidade : string.Empty),
                    UF = (uf.EhStrValida() ? uf : string.Empty),
                    Cep = (cep.EhStrValida() ? cep : string.Empty)
                }
            };

            // Resumo is taken from Beneficiario.ToString() only after the object above is fully
            // assigned, so the summary reflects the values just stored.
            this.Boleto.Beneficiario.Resumo = this.Boleto.Beneficiario.ToString().ReduzirTamanho(86);
        }

        /// <summary>
        /// comCNPJ decides which document is kept. With true only Cnpj is filled and Cpf is
        /// emptied; with false it is the reverse. Passing both numbers still yields one.
        /// </summary>
        public void OBJ02_DadosCliente(bool comCNPJ, string cnpj, string cpf, string nome, string logradouro, string numero, string bairro, string cidade, string uf, string cep)
        {
            this.Boleto.PagadorAvalista = new PagadorAvalista()
            {
                Nome = (nome.EhStrValida() ? nome.ReduzirTamanho(28) : string.Empty),
                Cnpj = (cnpj.EhStrValida() && comCNPJ ? cnpj.ReduzirTamanho(28) : string.Empty),
                Cpf = (cpf.EhStrValida() && !comCNPJ ? cpf.ReduzirTamanho(28) : string.Empty),
                Endereco = new Endereco()
                {
                    Logradouro = (logradouro.EhStrValida() ? logradouro : string.Empty),
                    Numero = (numero.EhStrValida() ? numero : string.Empty),
                    Bairro = (bairro.EhStrValida() ? bairro : string.Empty),
                    Cidade = (cidade.EhStrValida() ? cidade : string.Empty),
                    UF = (uf.EhStrValida() ? uf : string.Empty),
                    Cep = (cep.EhStrValida() ? cep : string.Empty)
                }
            };
            // Both summaries come from the finished PagadorAvalista, one from
            // ResumirPagadorAvalista and one from ToString, and each passes through
            // ReduzirTamanho(86).
            this.Boleto.PagadorAvalista.ResumoPagadorAvalista = this.Boleto.PagadorAvalista.ResumirPagadorAvalista().ReduzirTamanho(86);
            this.Boleto.PagadorAvalista.ResumoEndereco = this.Boleto.PagadorAvalista.ToString().ReduzirTamanho(86);
        }

        public void OBJ03_DadosBoleto(string nomeBanco, int codigoBanco, string linhaDigitavel, string codigobarras, 
                                      string agenciaCodigoBeneficiario, string carteira, string numeroDocumento, 
                                      string nossoNumero,DateTime dataDocumento, DateTime dataVencimento, DateTime dataProcessamento, decimal valorDoDocumento,
                                      List<string> mensagens, string localPagamento, decimal? descontoAbatimento = null, decimal? outrasDeducoes = null,
                                      decimal? moraMulta = null, decimal? outrosAcrescimos = null, decimal? valorCobrado = null,
                                      string usoDoBanco = null, string quantidade = null, string valor = null, string especie = "R$",
                                      string especieDocumento = "DM", string aceite = "N")
        {
            // This check runs before anything is assigned, so seven or more messages leave the
            // Boleto untouched. mensagens must not be null, because reading Count on null throws.
            if (mensagens.Count > 6) throw new Exception("Não é permitido mais de 6 mensagens para o campo [Instruções de responsabilidade do beneficiário]");
            this.Boleto.LocalPagamento = localPagamento.ReduzirTamanho(86);
            // Numbers become display text here. codigoBanco is padded to three digits: 1 gives
            // "001", while 1234 stays "1234". Dates use dd/MM/yyyy. Amounts use N2 in the current
            // culture, so 1234.5 reads "1.234,50" under pt-BR. A null optional amount becomes an
            // empty string.
            this.Boleto.Banco = new Modelo.Banco()
            {
                NomeBanco = (nomeBanco.EhStrValida() ? nomeBanco.ReduzirTamanho(15) : string.Empty),
                CodigoBanco = $"{codigoBanco:000}",
                LinhaDigitavel = (linhaDigitavel.EhStrValida() ? linhaDigitavel : string.Empty),
                Carteira = (carteira.EhStrValida() ? carteira.ReduzirTamanho(16) : string.Empty),
                Especie = (especie.EhStrValida() ? especie.ReduzirTamanho(10) : string.Empty),
                CodigoBarras = (codigobarras.EhStrValida() ? codigobarras : string.Empty),
                NumeroDocumento = (numeroDocumento.EhStrValida() ? numeroDocumento.ReduzirTamanho(15) : string.Empty),
                NossoNumero = (nossoNumero.EhStrValida() ? nossoNumero.ReduzirTamanho(25) : string.Empty),
                DataDocumento = dataDocumento.ToString("dd/MM/yyyy"),
                DataVencimento = dataVencimento.ToString("dd/MM/yyyy"),
                DataProcessamento = dataProcessamento.ToString("dd/MM/yyyy"),
                Quantidade = (quantidade.EhStrValida() ? quantidade.ReduzirTamanho(16) : string.Empty),
                Valor = (valor.EhStrValida() ? valor.ReduzirTamanho(15) : string.Empty),
                ValorDoDocumento = valorDoDocumento.ToString("N2"),
                DescontoAbatimento = (descontoAbatimento == null ? string.Empty : descontoAbatimento.Value.ToString("N2")),
                OutrasDeducoes = (outrasDeducoes == null ? string.Empty : outrasDeducoes.Value.ToString("N2")),
                MoraMulta = (moraMulta == null ? string.Empty : moraMulta.Value.ToString("N2")),
                OutrosAcrescimos = (outrosAcrescimos == null ? string.Empty : outrosAcrescimos.Value.ToString("N2")),
                ValorCobrado = (valorCobrado == null ? string.Empty : valorCobrado.Value.ToString("N2")),
                UsoDoBanco = (usoDoBanco.EhStrValida() ? usoDoBanco.ReduzirTamanho(16) : string.Empty),
                EspecieDocumento = (especieDocumento.EhStrValida() ? especieDocumento.ReduzirTamanho(10) : string.Empty),
                Aceite = (aceite.EhStrValida() ? aceite.ReduzirTamanho(5) : string.Empty),
                AgenciaCodigoBeneficiario = (agenciaCodigoBeneficiario.EhStrValida() ? agenciaCodigoBeneficiario.ReduzirTamanho(22) : string.Empty),
                Mensagens = mensagens
            };
            // GuardarMensagens is called on the new Banco, so it must come after the assignment
            // that gives Banco its Mensagens list.
            this.Boleto.Banco.GuardarMensagens();
        }

        /// <summary>
        /// The null check together with the reset to null makes a second Dispose do nothing. The
        /// empty catch swallows any exception thrown by Boleto.Dispose.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                if (this.Boleto != null)
                {
                    this.Boleto.Dispose();
                    this.Boleto = null;
                }
            }
            catch { }
        }
        public void Dispose()
        {
            this.Finalizar();
        }
    }
}
