/*
 * Holds the fiscal-document configuration: flat settings as scalar properties, plus nested types
 * for identification, issuer, issuer address, printer and per-state SEFAZ endpoints. The four
 * object-valued properties carry [Ignore], so SQLite-net leaves them out of the table mapping and
 * maps only the scalar settings to columns. The nested object graph therefore lives only on the
 * in-memory or serialized instance, and a row read back from SQLite arrives with URL, Ide,
 * Impressora and Emit left null.
 */
using System.Collections.Generic;
using SQLite;

namespace TelsaNo.NFCe.Model
{
    public class ConfigDMFModel
    {
        /// <summary>
        /// An int, while the other switch-like settings below are strings; TrataExcecao is the only
        /// bool.
        /// </summary>
        public int HabilitaSat { get; set; }
        public string ModeloDocumento { get; set; }
        public string TipoNF { get; set; }
        public string TipoAmbiente { get; set; }
        public string EmpPK { get; set; }
        public string EmpCK { get; set; }
        public string Token { get; set; }
        public string IdToken { get; set; }
        public string ArredondarTruncar { get; set; }
        public string LayoutImpressao { get; set; }
        public string ImpressaoCompleta { get; set; }
        public string NumeracaoAutomatica { get; set; }
        public string LeiDoImposto { get; set; }
        /// <summary>
        /// A bool column, unlike the string flags above, so it reads back as false when never set.
        /// </summary>
        public bool TrataExcecao { get; set; }

        /// <summary>
        /// With [Ignore], SQLite-net does not persist the list, so it is null after a database load
        /// unless it is filled some other way.
        /// </summary>
        [Ignore]
        public List<UrlServidorSefaz> URL { get; set; }
        [Ignore]
        public Identificacao Ide { get; set; }
        [Ignore]
        public ImpressoraConfig Impressora { get; set; }
        [Ignore]
        public Emitente Emit { get; set; }
        /// <summary>
        /// Explicit parameterless constructor that leaves every property at its default (null
        /// strings, zero ints, false bool), which is what SQLite-net and Json.NET use to build
        /// instances.
        /// </summary>
        public ConfigDMFModel()
        {

        }

        public class Identificacao
        {
            public string cUF { get; set; }
            public string cMunFG { get; set; }
            /// <summary>
            /// A string here, while CupomModel.Numero is a long and ImpressoraConfig.Serie an int,
            /// so callers convert between them.
            /// </summary>
            public string nNF { get; set; }
            public string Serie { get; set; }
            public Identificacao()
            {

            }
        }

        public class Emitente
        {
            public string CNPJ { get; set; }
            public string CPF { get; set; }
            public string IE { get; set; }
            public string IM { get; set; }
            public string xNome { get; set; }
            public string CRT { get; set; }
            /// <summary>
            /// Refers to the sibling nested type Endereco declared in this same outer class, not to
            /// a separate model.
            /// </summary>
            public Endereco Endereco { get; set; }
            public Emitente()
            {

            }
        }

        public class Endereco
        {
            public string UF { get; set; }
            public string cMun { get; set; }
            public string xLgr { get; set; }
            public string Nro { get; set; }
            public string xBairro { get; set; }
            public string xMun { get; set; }
            public string CEP { get; set; }
            public Endereco()
            {

            }
        }

        public class ImpressoraConfig
        {
            public string Fabricante { get; set; }
            public string Modelo { get; set; }
            public string NomePareamento { get; set; }
            public string Mac { get; set; }
            public string Timeout { get; set; }
            /// <summary>
            /// The only int on the printer settings; the name matches Identificacao.Serie, which is
            /// a string.
            /// </summary>
            public int Serie { get; set; }
            public ImpressoraConfig()
            {

            }
        }

        /// <summary>
        /// One entry per Estado holding both the homologação and produção endpoints and their query
        /// keys; nothing in this type chooses between the two environments.
        /// </summary>
        public class UrlServidorSefaz
        {
            public string Estado { get; set; }
            public string Homologacao { get; set; }
            public string Producao { get; set; }
            public string ChaveConsultaHomologacao { get; set; }
            public string ChaveConsultaProducao { get; set; }

            public UrlServidorSefaz()
            {

            }
        }
    }
}
