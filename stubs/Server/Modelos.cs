// Stand-in servers: the records the company API, the customer API, ViaCEP and the IBPT table hold and answer with.
// Property names are the app's model property names (its JSON names), so the app reads them as its own classes.
using System.Text.Json.Serialization;

namespace TelsaNo.Server
{
    public class Usuarios
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string NomeEmpresa { get; set; }
        public string Nome { get; set; }
        public int Codigo { get; set; }
        public string Senha { get; set; }
        public string Tipo { get; set; }
        public string Imei { get; set; }
        public string Modelo { get; set; }
        public bool Autorizado { get; set; }
        public string So { get; set; }
        public string Versao { get; set; }
        public string IdOneSignal { get; set; }
        public bool OffLine { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Mensagem { get; set; }
        public string Foto { get; set; }
        public string VersaoAPP { get; set; }
        public int CodFilial { get; set; }
        public string Placa { get; set; }
    }

    public class Localizar
    {
        public int Id { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class EmpresaPermissao
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public bool AppVenda { get; set; }
        public bool AppEntrega { get; set; }
        public bool UsaNFCe { get; set; }
        public bool UsaNFe { get; set; }
        public bool UsaBoleto { get; set; }
        public bool VendaExternaEntrega { get; set; }
        public bool EnviaSmsEntrega { get; set; }
        public string CaminhoPabxSms { get; set; }
        public bool UsaRennonorPay { get; set; }
        public bool CapturarGeolocalizacaoAoFinalizarPedido { get; set; }
        public bool PermiteVendaOffLine { get; set; }
        public bool ExigePlacaAoLogarNoApp { get; set; }
        public bool PermiteEntregadorLigarParaCliente { get; set; }
    }

    public class MensagemModel
    {
        public string Telefone { get; set; }
        public string Mensagem { get; set; }
    }

    public class SmsEnviado
    {
        public int Empresa { get; set; }
        public string CaminhoPabxSms { get; set; }
        public string Telefone { get; set; }
        public string Mensagem { get; set; }
        public DateTime Data { get; set; }
    }

    public class MarcaGasModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Codigo { get; set; }
        public string Marca { get; set; }
        public int Prioridade { get; set; }
        public object UrlImagem { get; set; }
    }

    public class Entregas
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Entregador { get; set; }
        public string Cliente { get; set; }
        public string RazaoSocial { get; set; }
        public int CodCliente { get; set; }
        public string CPFCNPJ { get; set; }
        public string IE { get; set; }
        public string Endereco { get; set; }
        public int Nota { get; set; }
        public string Produtos { get; set; }
        public double Valor { get; set; }
        public string FormaPagto { get; set; }
        public string Vendedor { get; set; }
        public DateTime Data { get; set; }
        public int Status { get; set; }
        public int MotivoCancelada { get; set; }
        public int Avaliacao { get; set; }
        public string Telefone { get; set; }
        public DateTime? DataConclusao { get; set; }
        public int? Prioridade { get; set; }
        public string Cidade { get; set; }
        public string Cep { get; set; }
        public string Email { get; set; }
        public string CodMunicipio { get; set; }
        public string UF { get; set; }
        public string MeioPagamento { get; set; }
        public bool Alterado { get; set; }
        public bool Pago { get; set; }
        public string Senha { get; set; }
        public string Observacao { get; set; }
        public double Troco { get; set; }
        public int MarcaGas { get; set; }
        public bool EntregaUrgente { get; set; }
        public bool FiscalEmitidoGerencial { get; set; }
        public bool RevendedorDeGas { get; set; }
        public int CodFilial { get; set; }
        public string ValorProduto { get; set; }
        public DateTime? DataVencimentoRegistro { get; set; }
        public DateTime? DataVencimentoMangueira { get; set; }
        public string LatitudeEntrega { get; set; }
        public string LongitudeEntrega { get; set; }
    }

    public class TransferirEntrega
    {
        public int Id { get; set; }
        public int NovoEntregador { get; set; }
    }

    public class MeioPagamento
    {
        public int id { get; set; }
        public int Empresa { get; set; }
        public int? Codigo { get; set; }
        public string Descricao { get; set; }
        public DateTime UltimaAtualizacao { get; set; }
    }

    /// <summary>
    /// One product row answers both the sale list (ProdutoVendaModel) and the fiscal table (ProdutoModel).
    /// </summary>
    public class ProdutoModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Codigo { get; set; }
        public string Produto { get; set; }
        public string Obs { get; set; }
        public double PrecoCheio { get; set; }
        public double PrecoApp { get; set; }
        public string Foto { get; set; }
        public bool PermiteAlterarPreco { get; set; } = true;
        public string PisCst { get; set; }
        public decimal PisAliquota { get; set; }
        public string CodSituacaoPis { get; set; }
        public string CofinsCst { get; set; }
        public decimal CofinsAliquota { get; set; }
        public string CodSituacaoCofins { get; set; }
        public string ICMSCst { get; set; }
        public int ICMSModBC { get; set; }
        public decimal ICMSAliquota { get; set; }
        public string NCM { get; set; }
        public string CFOP { get; set; }
        public string UN { get; set; }
        public string CEST { get; set; }
        public string cEAN { get; set; }
        public string cEANTrib { get; set; }
        public string UNTrib { get; set; }
        public string DescricaoAnp { get; set; }
        public string CodANP { get; set; }
        public decimal pGLP { get; set; }
        public decimal pGNn { get; set; }
        public decimal pGNi { get; set; }
        public decimal vPart { get; set; }
        public string cBenef { get; set; }
        public decimal adRemICMSRet { get; set; }
    }

    public class NumeracaoFiscalModel
    {
        public int Empresa { get; set; }
        public int Entregador { get; set; }
        public int Numero { get; set; }
        public int Modelo { get; set; }
        public int Serie { get; set; }
        public bool Sincronizado { get; set; }
        public bool Ativo { get; set; }
    }

    public class DadosEmpresaModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string Nome { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string CepInicial { get; set; }
        public string CepFinal { get; set; }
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
        public int? CRT { get; set; }
    }

    public class ConfigDMFModel
    {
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
        public bool TrataExcecao { get; set; }
    }

    public class DadosFiscaisModel
    {
        public int Id { get; set; }
        public int? Empresa { get; set; }
        public int? Pedido { get; set; }
        public string TipoDoc { get; set; }
        public DateTime? DataEmissao { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public string Chave { get; set; }
        public string Protocolo { get; set; }
        public int? TipoEnvio { get; set; }
        public int? WS2 { get; set; }
        public bool? Cancelada { get; set; }
        public bool? Sincronizado { get; set; }
        public long Numero { get; set; }
        public int Modelo { get; set; }
        public int Serie { get; set; }
        public DateTime? DataSincronizacao { get; set; }
    }

    public class BoletoModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Entregador { get; set; }
        public int Pedido { get; set; }
        public int CodigoBanco { get; set; }
        public string NomeBanco { get; set; }
        public string LinhaDigitavel { get; set; }
        public string Codigobarras { get; set; }
        public string DataDocumento { get; set; }
        public string DataProcessamento { get; set; }
        public string DataVencimento { get; set; }
        public string NumeroDocumento { get; set; }
        public int Carteira { get; set; }
        public string Agencia { get; set; }
        public string NossoNumero { get; set; }
        public float Valor { get; set; }
        public string Mensagem { get; set; }
    }

    public class RennonorPayConfigModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public string RennonorPayAccessKey { get; set; }
        public string RennonorPaySecretKey { get; set; }
        public string RennonorPayClientId { get; set; }
        public DateTime? RennonorPayDataToken { get; set; }
        public string RennonorPayToken { get; set; }
    }

    public class ClientesModel
    {
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string CpfCnpj { get; set; }
        public decimal LimiteNotaAPrazo { get; set; }

        /// <summary>
        /// When the record last changed on the server; the downloads send only what changed after the app's cutoff.
        /// </summary>
        [JsonIgnore]
        public DateTime UltimaAtualizacao { get; set; }
    }

    public class ClientesPreco
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int CodCliente { get; set; }
        public string Produto { get; set; }
        public decimal Preco { get; set; }
        public DateTime UltimaAtualizacao { get; set; }
    }

    /// <summary>
    /// ViaCEP's reply, with ViaCEP's field names.
    /// </summary>
    public class CepModel
    {
        /// <summary>
        /// ViaCEP answers a CEP that does not exist with a reply carrying an erro field set to
        /// true; this class has no property for it, so a reply parsed into it cannot show that
        /// case, and one built from it never sends it.
        /// </summary>
        public string cep { get; set; }
        public string logradouro { get; set; }
        public string complemento { get; set; }
        public string unidade { get; set; }
        public string bairro { get; set; }
        public string localidade { get; set; }
        public string uf { get; set; }
        public string estado { get; set; }
        public string regiao { get; set; }
        public string ibge { get; set; }
        public string gia { get; set; }
        public string ddd { get; set; }
        public string siafi { get; set; }
    }

    /// <summary>
    /// One row of the IBPT table (codigo;ex;tipo;descricao;nacionalfederal;importadosfederal;estadual;municipal;
    /// vigenciainicio;vigenciafim;chave;versao;fonte).
    /// </summary>
    public class IbptLinha
    {
        public string Codigo { get; set; }
        public string Ex { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public decimal NacionalFederal { get; set; }
        public decimal ImportadosFederal { get; set; }
        public decimal Estadual { get; set; }
        public decimal Municipal { get; set; }
        public string VigenciaInicio { get; set; }
        public string VigenciaFim { get; set; }
        public string Chave { get; set; }
        public string Versao { get; set; }
        public string Fonte { get; set; }
    }

    public class CredencialSmtp
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
}
