/*
 * Stores one company's registration and operating data as a SQLite-net row. Besides fiscal
 * identifiers and address fields, it records a CEP range and an opening-hours window, both of
 * which may be left unset.
 */
using SQLite;
using System;
using Xamarin.Forms;

namespace TelsaNo.NFCe.Model
{
    public class DadosEmpresaModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// The business company code, separate from the auto-increment Id, which SQLite assigns
        /// only on insert.
        /// </summary>
        public int Empresa { get; set; }
        public string Nome { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        /// <summary>
        /// CEP bounds kept as strings, so comparing them as strings only matches numeric order when
        /// both have the same length.
        /// </summary>
        public string CepInicial { get; set; }
        public string CepFinal { get; set; }
        /// <summary>
        /// Nullable, so a company can be stored with no hours; note the lowercase f in Horafinal
        /// when mapping columns.
        /// </summary>
        public TimeSpan? HoraInicial { get; set; }
        public TimeSpan? Horafinal { get; set; }
        public string Telefone { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string CodMunicipio { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Municipio { get; set; }
        public string Cep { get; set; }
        /// <summary>
        /// Nullable int here, while Emitente.CRT in the configuration model is a string.
        /// </summary>
        public int? CRT { get; set; }

        public DadosEmpresaModel() { }
    }
}
