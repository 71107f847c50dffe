namespace DalteLix.Fiscal.Negocio
{
    using DalteLix.Fiscal.Integrador;
    using DalteLix.Fiscal.Modelo;
    using DalteLix.Fiscal.Util;
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    public partial class GerenciaIntegracaoDFe : IDisposable
    {
        //
        // Resumo:
        //     Obtém ou Define as informações que iniciarão a comunicação com o Webservices do Sefaz.
        public Configuracoes Configuracoes { get; set; }
        //
        // Resumo:
        //     Obtém ou Define um objeto para comunicação com o Webservices do Sefaz
        public Controle Controle { get; set; }
        //
        // Resumo:
        //     Define novo modelo de objeto de retorno para Delphi utilizar
        public RetornoM RetornoM { get; set; }
        //
        // Resumo:
        //     Obtém ou define para você implementar os dados da nota que você irá referenciar
        //     o resultado
        public nfe nfe { get; set; }
        //
        // Resumo:
        //     Obtém ou define para você implementar os dados da nota que você irá referenciar
        //     o resultado
        public nfe nfe_ { get; set; }
        //
        // Resumo:
        //     Auxilia a inicializar os objetos, quando tem-se uma nota já existente.
        private bool InstanciaContingenciaIniciada { get; set; }

        //
        // Resumo:
        //     Inicializa um gerenciador com configurações padrões. Padrão modelo 55, padrão
        //     versão "4.00", padrão 40 de Timeout, padrão "1.0.0.0 de Versão do Produto",
        //     QrCodeTamanho padrão ExtraGrande para NFC-e.
        public GerenciaIntegracaoDFe(DalteLix.Fiscal.Util.EnumeradoresU.TipoAmbiente tipoAmbiente, string tipoEmpresa, string cnpjEmissor, string chaveParceiro, string chaveAcesso, string cIdToken, string csc, X509Certificate2 certificado = null, string senhaCertificado = null, int modelo = 55, DalteLix.Fiscal.Util.EnumeradoresU.QrCodeTamanho qrCodeTamanho = DalteLix.Fiscal.Util.EnumeradoresU.QrCodeTamanho.ExtraGrande, long nNFContingencia = 0L, int serieContingencia = 0, int timeOutComunicacaoInvoicy = 40, string nomeProduto = "RennonorMobile", string versaoProduto = "1.0.0.0", string versao = "4.00")
        {
            nfe = new nfe();
            nfe.NFe_xmlns = "http://www.portalfiscal.inf.br/nfe";
            nfe.infNFe = new infNFe();
            nfe.infNFe.ide = new ide();
            nfe.infNFe.emit = new emit();
            nfe.infNFe.dest = new dest();
            nfe.infNFe.retirada = new retirada();
            nfe.infNFe.entrega = new entrega();
            nfe.infNFe.autXML = new List<autXML>();
            nfe.infNFe.total = new total();
            nfe.infNFe.det = new List<det>();
            nfe.infNFe.pag = new pag();
            nfe.infNFe.pag.detPag = new List<detPag>();
            nfe.infNFe.transp = new transp();
            nfe.infNFe.cobr = new cobr();
            nfe.infNFe.infAdic = new infAdic();
            nfe.infNFeSupl = new infNFeSupl();
            nfe.RetornoM = new RetornoM();

            InformacoesU.CapturarDadosDaDLL();
            Configuracoes = new Configuracoes(tipoAmbiente, tipoEmpresa, cnpjEmissor, chaveParceiro, chaveAcesso, cIdToken, csc, certificado, senhaCertificado, modelo, qrCodeTamanho, nNFContingencia, serieContingencia, timeOutComunicacaoInvoicy, nomeProduto, versaoProduto, versao);
            this.Controle = new Controle();
            RetornoM = new RetornoM();

            this.Controle.EmContingencia = false;
            InstanciaContingenciaIniciada = false;
        }

        //
        // Resumo:
        //     Inicializa um gerenciador.
        //
        // Parâmetros:
        //   configuracoes:
        //     Obtém ou Define as informações que iniciarão a comunicação com o Webservices do
        //     Sefaz.
        public GerenciaIntegracaoDFe(Configuracoes configuracoes)
        {
            nfe = new nfe();
            nfe.NFe_xmlns = "http://www.portalfiscal.inf.br/nfe";
            nfe.infNFe = new infNFe();
            nfe.infNFe.ide = new ide();
            nfe.infNFe.emit = new emit();
            nfe.infNFe.dest = new dest();
            nfe.infNFe.retirada = new retirada();
            nfe.infNFe.entrega = new entrega();
            nfe.infNFe.autXML = new List<autXML>();
            nfe.infNFe.total = new total();
            nfe.infNFe.det = new List<det>();
            nfe.infNFe.pag = new pag();
            nfe.infNFe.pag.detPag = new List<detPag>();
            nfe.infNFe.transp = new transp();
            nfe.infNFe.cobr = new cobr();
            nfe.infNFe.infAdic = new infAdic();
            nfe.infNFeSupl = new infNFeSupl();
            nfe.RetornoM = new RetornoM();

            InformacoesU.CapturarDadosDaDLL();
            Configuracoes = configuracoes;
            this.Controle = new Controle();
            RetornoM = new RetornoM();

            this.Controle.EmContingencia = false;
            InstanciaContingenciaIniciada = false;
        }

        //
        // Resumo:
        //     Inicializa um gerenciador.
        //
        // Parâmetros:
        //   configuracoes:
        //     Obtém ou Define as informações que iniciarão a comunicação com o Webservices do
        //     Sefaz.
        public GerenciaIntegracaoDFe(nfe nfe, Configuracoes configuracoes)
        {
            this.nfe = new nfe();
            this.nfe.NFe_xmlns = "http://www.portalfiscal.inf.br/nfe";
            this.nfe.infNFe = new infNFe();
            this.nfe.infNFe.ide = new ide();
            this.nfe.infNFe.emit = new emit();
            this.nfe.infNFe.dest = new dest();
            this.nfe.infNFe.retirada = new retirada();
            this.nfe.infNFe.entrega = new entrega();
            this.nfe.infNFe.autXML = new List<autXML>();
            this.nfe.infNFe.total = new total();
            this.nfe.infNFe.det = new List<det>();
            this.nfe.infNFe.pag = new pag();
            this.nfe.infNFe.pag.detPag = new List<detPag>();
            this.nfe.infNFe.transp = new transp();
            this.nfe.infNFe.cobr = new cobr();
            this.nfe.infNFe.infAdic = new infAdic();
            this.nfe.infNFeSupl = new infNFeSupl();

            InformacoesU.CapturarDadosDaDLL();
            Configuracoes = configuracoes;
            this.Controle = new Controle();
            RetornoM = new RetornoM();

            this.Controle.EmContingencia = false;
            InstanciaContingenciaIniciada = false;

            // The note passed in is kept as nfe_, and this.nfe starts as a fresh empty structure;
            // the passed note itself gets a new RetornoM.
            this.nfe_ = nfe;
            nfe.RetornoM = new RetornoM();
        }

        //
        // Resumo:
        //     Inicializa um gerenciador.
        //
        // Parâmetros:
        //   configuracoes:
        //     Obtém ou Define as informações que iniciarão a comunicação com o Webservices do
        //     Sefaz.
        public GerenciaIntegracaoDFe(string XmlNFe, Configuracoes configuracoes)
        {
            nfe = new nfe();
            nfe.NFe_xmlns = "http://www.portalfiscal.inf.br/nfe";
            nfe.infNFe = new infNFe();
            nfe.infNFe.ide = new ide();
            nfe.infNFe.emit = new emit();
            nfe.infNFe.dest = new dest();
            nfe.infNFe.retirada = new retirada();
            nfe.infNFe.entrega = new entrega();
            nfe.infNFe.autXML = new List<autXML>();
            nfe.infNFe.total = new total();
            nfe.infNFe.det = new List<det>();
            nfe.infNFe.pag = new pag();
            nfe.infNFe.pag.detPag = new List<detPag>();
            nfe.infNFe.transp = new transp();
            nfe.infNFe.cobr = new cobr();
            nfe.infNFe.infAdic = new infAdic();
            nfe.infNFeSupl = new infNFeSupl();
            nfe.RetornoM = new RetornoM();

            InformacoesU.CapturarDadosDaDLL();
            Configuracoes = configuracoes;
            this.Controle = new Controle();
            RetornoM = new RetornoM();

            this.Controle.EmContingencia = false;
            this.Controle.CalcularChave = false;
            // Loading the XML runs with EmContingencia and CalcularChave both false, so a key read
            // from the XML stays in use rather than being recalculated.
            this.XML01_NFeXml_Prog_PreencherDadosComXml(0, XmlNFe);

            // Only this constructor sets InstanciaContingenciaIniciada to true, marking that the
            // instance was built from an existing note.
            InstanciaContingenciaIniciada = true;
        }

        private void Finalizar()
        {
            if (this.Controle != null)
                this.Controle.Dispose();
            this.Controle = null;

            // These are static values, so they are cleared for every instance that shares them,
            // not just this one.
            InformacoesU.VersaoProduto = null;
            InformacoesU.NomeProduto = null;

            try
            {
                if (this.Configuracoes != null)
                {
                    this.Configuracoes.Dispose();
                    this.Configuracoes = null;
                }
                if (this.RetornoM != null)
                {
                    this.RetornoM.Dispose();
                    this.RetornoM = null;
                }
            }
            catch { }

            // Finalizar expects nfe and nfe.infNFe to be non-null; a second Dispose call would
            // throw here, because infNFe is set to null at the end.
            this.nfe.NFe_xmlns = null;
            this.nfe.infNFe.ide = null;
            this.nfe.infNFe.emit = null;
            this.nfe.infNFe.dest = null;
            this.nfe.infNFe.total = null;
            this.nfe.infNFe.transp = null;
            this.nfe.infNFe.cobr = null;
            this.nfe.infNFe.infAdic = null;
            // autXML is set to null here, before the block below that clears each entry, so that
            // loop never runs.
            this.nfe.infNFe.autXML = null;
            this.nfe.infNFe.retirada = null;
            this.nfe.infNFe.entrega = null;
            this.nfe.infNFe.infRespTec = null;
            this.nfe.infNFeSupl = null;

            try
            {
                if (this.nfe.infNFe.autXML != null)
                {
                    for (int i = 0; i < this.nfe.infNFe.autXML.Count; i++)
                    {
                        this.nfe.infNFe.autXML[i].CNPJ = null;
                        this.nfe.infNFe.autXML[i].CPF = null;
                    }
                    this.nfe.infNFe.autXML = null;
                }
            }
            catch { }

            try
            {
                if (this.nfe.infNFe.det != null)
                {
                    for (int i = 0; i < this.nfe.infNFe.det.Count; i++)
                    {
                        this.nfe.infNFe.det[i].nItem = 0;
                        this.nfe.infNFe.det[i].infAdProd = null;
                        this.nfe.infNFe.det[i].prod = null;
                        this.nfe.infNFe.det[i].imposto = null;
                        this.nfe.infNFe.det[i].obsItem = null;
                    }
                    this.nfe.infNFe.det = null;
                }
            }
            catch { }

            try
            {
                if (this.nfe.infNFe.pag != null)
                {
                    if (this.nfe.infNFe.pag.detPag != null)
                    {
                        for (int i = 0; i < this.nfe.infNFe.pag.detPag.Count; i++)
                        {
                            this.nfe.infNFe.pag.detPag[i].indPag = 0;
                            this.nfe.infNFe.pag.detPag[i].tPag = null;
                            this.nfe.infNFe.pag.detPag[i].xPag = null;
                            this.nfe.infNFe.pag.detPag[i].vPag = null;
                            this.nfe.infNFe.pag.detPag[i].card = null;
                        }
                        this.nfe.infNFe.pag.detPag = null;
                    }
                    this.nfe.infNFe.pag.vTroco = null;
                    this.nfe.infNFe.pag = null;
                }
            }
            catch { }

            this.nfe.infNFe = null;
        }

        //
        // Resumo:
        //     Método para finalizar a classe!
        public void Dispose()
        {
            Finalizar();
        }

        //
        // Resumo:
        //     Obrigatório: Método para processar os dados do Emitente!
        //
        // Parâmetros:
        //   cnpj: CNPJ do Emissor: O CNPJ das NF-e e o CPF das NFC-e.
        //
        //   xNome: Razão Social / Nome do emitente
        //
        //   xFant: Nome fantasia
        //
        //   ie: Inscrição Estadual do emitente
        //
        //   crt: Código de Regime Tributário: 1=Simples Nacional; 2=Simples Nacional - excesso
        //     de sublimite de receita bruta; Preencher com (3)-Regime Normal. (v2.0)
        //
        //   xLgr: Endereço
        //
        //   nro: Informe o número, (S/N) = Sem Número
        //
        //   xCpl: Complemento
        //
        //   xBairro: Bairro
        //
        //   cMun: Código do município - utilizar a tabela do IBGE.
        //
        //   xMun: Nome do município
        //
        //   cep: CEP
        //
        //   fone: Telefone
        //
        //   uf: Sigla da UF
        public void OBJ01_IniciarDadosDaEmpresa(string xNome, string ie, int crt, string xLgr, string nro, string xBairro, long cMun, string xMun, string uf, string cep, string xFant = null, string xCpl = null, string fone = null)
        {
            // Each public step replaces RetornoM, so callers must read the result after every call
            // before making the next one.
            RetornoM = new RetornoM();
            try
            {
                // CNPJ always comes from Configuracoes.CnpjEmissor; the emit block has no
                // parameter for it.
                nfe.infNFe.emit = new emit
                {
                    CNPJ = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(this.Configuracoes.CnpjEmissor)),

                    xNome = FuncoesApoioU.RemoverEspacoInicioEFim(
                                FuncoesApoioU.ReduzirTamanho(
                                    FuncoesApoioU.RemoverEspacoInicioEFim(
                                        FuncoesApoioU.RemoverAcentos(xNome)), 60)),

                    xFant = string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(xFant))) ?
                            string.Empty
                            :
                            FuncoesApoioU.RemoverEspacoInicioEFim(
                                FuncoesApoioU.ReduzirTamanho(
                                    FuncoesApoioU.RemoverEspacoInicioEFim(
                                        FuncoesApoioU.RemoverAcentos(xFant)), 60)),

                    IE = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(ie)),

                    IEST = string.Empty,

                    IM = string.Empty,

                    CNAE = string.Empty,

                    CRT = crt,

                    enderEmit = new enderEmit
                    {
                        xLgr = FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(xLgr)), 60)),

                        nro = FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(nro)), 60)),

                        xCpl = string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xCpl))) ?
                               string.Empty
                               :
                               FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(xCpl)),

                        xBairro = FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(xBairro)), 60)),

                        cMun = cMun,

                        xMun = FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(xMun)), 60)),

                        UF = FuncoesApoioU.RemoverEspacoInicioEFim(
                                FuncoesApoioU.ReduzirTamanho(
                                    FuncoesApoioU.RemoverEspacoInicioEFim(
                                        FuncoesApoioU.RemoverAcentosGeral(uf)), 2)),

                        CEP = FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(cep)), 8)),
                        cPais = 1058,
                        xPais = "BRASIL",

                        fone = string.IsNullOrEmpty(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentosGeral(fone))) ?
                               string.Empty
                               :
                               FuncoesApoioU.RemoverEspacoInicioEFim(
                                    FuncoesApoioU.ReduzirTamanho(
                                        FuncoesApoioU.RemoverEspacoInicioEFim(
                                            FuncoesApoioU.RemoverAcentosGeral(fone)), 14))
                    }
                };

                // The emit object must be built completely before TAG01 runs, since the tag step
                // reads from nfe.infNFe.emit.
                TAG01_PrepararDadosEmit();

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }

        //
        // Resumo:
        //     Obrigatório: Método para processar os dados da Nota de Produto!
        //
        //   cUF: Código da UF do Emitente do Documento Fiscal.
        //
        //   natOp: Natureza da operação.
        //
        //   serie: Série do Documento Fiscal.
        //
        //   nNF: Número do Documento Fiscal.
        //
        //   dhEmi: Data e hora de emissão do Documento Fiscal.
        //
        //   dhSaiEnt: Data e hora de saída ou de entrada da mercadoria/produto.
        //
        //   cMunFG: Código do Município de Ocorrência do Fato Gerador.
        //
        //   idDest: Identificador de local de destino da operação
        //
        //   indFinal: Indica operação com consumidor final: 0=Não; 1=Consumidor final;
        //
        //   indPres: Indicador de presença do comprador no estabelecimento comercial no momento
        //     da operação: 0=Não se aplica; 1=Operação presencial;
        //
        //   tpEmis: Forma de Emissão da NF-e: 1=Normal 0 - Emissão normal - Eletronica - (Recomendado);
        //     9 - Contingência offline NFC-e - Físico (Não recomendado).
        //
        //   finNFe: Finalidade de emissão da NF-e: 1=NF-e normal; 2=NF-e complementar; 3=NF-e
        //     de ajuste; 4=Devolução de mercadoria.
        //
        //   tpImp: Formato de impressão do DANFE: 0=Sem DANFE; 1=DANFE normal, Retrato; 2=DANFE
        //     normal, Paisagem; 3=DANFE Simplificado; 4=DANFE NFC-e; 5=DANFE NFC-e em mensagem
        //     eletrônica.
        //
        //   dhCont: Data e Hora da entrada em contingência
        //
        //   xJust: Justificativa da entrada em contingência.
        public void OBJ02_IniciarDadosNFe(int cUF, string natOp, int serie, long nNF, DateTime dhEmi, DateTime? dhSaiEnt, int cMunFG, int idDest = 1, int indFinal = 1, int indPres = 1, int tpEmis = 1, int? indIntermed = null, int finNFe = 1, int? tpImp = null, DateTime? dhCont = null, string xJust = null)
        {
            RetornoM = new RetornoM();
            try
            {
                ChaveNFe chaveNFe = null;

                // A stored key is split only when it is exactly 44 characters and CalcularChave is
                // false; in any other case chaveNFe stays null and the override block below is
                // skipped.
                if (this.Controle.Chave.Length == 44)
                    if (!this.Controle.CalcularChave)
                        chaveNFe = ChaveFiscalU.SepararDadosChave(this.Controle.Chave);

                //Informando o modelo
                int mod = ConversoesU.ParaDoc(this.Configuracoes.Modelo);

                // cNF is derived from the two-digit year, the month and nNF; for example, an
                // emission in March 2024 passes 24 and 3.
                string cNF = ChaveFiscalU.CalcularCNF(int.Parse(dhEmi.ToString("yy")), int.Parse(dhEmi.ToString("MM")), nNF);

                int tpNF = 1;

                //Informar o formato do DANFE: 0-Sem DANFE; 1-DANFE normal, retrato; 2-DANFE normal, paisagem; 3-DANFE Simplificado; 4-DANFE NFC-e; 5-DANFE NFC-e em mensagem eletrônica. NFC-e com o tpEmis=[1,2,4,5] no QRCode: Imprime no formato DANFE NFC-e; NFC-e com tpEmis=[9] no QRCode: Imprime no formato DANFE em mensagem eletrônica.
                int tpImpressao = tpImp == null ? (mod == 65 ? 4 : 3) : tpImp.GetValueOrDefault();

                int procEmi = 0;

                // The key is computed from the arguments passed in; a 44-character key that was
                // already loaded is put back below, together with the ide fields it overrides.
                string chaveCarregada = this.Controle.Chave;
                DadosChaveFiscal chave = ChaveFiscalU.ObterChave(cUF, dhEmi, this.nfe.infNFe.emit.CNPJ, mod, serie, nNF, tpEmis, ConversoesU.ParaInt(cNF));
                this.Controle.Chave = chave.Chave;
                this.Controle.Cdv = chave.DigitoVerificador;

                // Values from a loaded key take precedence only when CalcularChave is false and
                // the model is 65 or SegundaViaControle is set; otherwise the arguments passed in
                // are used as given.
                if (chaveNFe != null && !this.Controle.CalcularChave && (mod == 65 || this.Controle.SegundaViaControle))
                {
                    //Verificar se o CNPJ da nota bate com o CNPJ do emissor da nota
                    if (this.nfe.infNFe.emit.CNPJ != chaveNFe.CNPJ)
                        throw new Exception("O CNPJ do emissor é diferente do CNPJ da chave fiscal da NFC-e");

                    //Verificar se estamos gerando uma NFC-e emitida em contingencia
                    if ((chaveNFe.tpEmis == 9) && (mod == 65))
                        this.Controle.EmContingencia = true;

                    //Ajustar os dados transientes com os dados chave da chave NFe
                    cUF = chaveNFe.cUF;
                    mod = chaveNFe.mod;
                    serie = chaveNFe.serie;
                    nNF = chaveNFe.nNF;
                    tpEmis = chaveNFe.tpEmis;
                    cNF = chaveNFe.cNF;
                    this.Controle.Chave = chaveCarregada;
                    this.Controle.Cdv = chaveNFe.cDV;
                }

                // The Id prefix comes from ConversoesU.ParaDoc with the fixed value 55, whatever
                // model is configured, followed by the 44-character key held in Controle.Chave.
                nfe.infNFe.Id = ConversoesU.ParaDoc((int)55) + this.Controle.Chave;
                nfe.infNFe.versao = this.Configuracoes.Versao;

                nfe.infNFe.ide = new ide
                {
                    cUF = cUF, //Este item esta sendo obtido pela string chave.
                    cNF = cNF,
                    natOp = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(natOp)), 60)),
                    mod = mod,
                    serie = serie,
                    nNF = nNF,
                    dhEmi = dhEmi,
                    dhSaiEnt = dhSaiEnt == null ? (DateTimeOffset?)null : dhSaiEnt.GetValueOrDefault(),
                    tpNF = tpNF,
                    idDest = idDest,
                    cMunFG = cMunFG,
                    NFref = new List<NFref>(),
                    tpImp = tpImpressao,
                    tpEmis = tpEmis,
                    cDV = this.Controle.Cdv,
                    tpAmb = (int)this.Configuracoes.TipoAmbiente,
                    finNFe = finNFe,
                    indFinal = indFinal,
                    indPres = indPres,
                    indIntermed = indIntermed,
                    procEmi = procEmi,
                    verProc = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(this.Configuracoes.NomeProduto + " " + this.Configuracoes.VersaoProduto)), 20)),
                    dhCont = dhCont == null ? (DateTimeOffset?)null : dhCont.GetValueOrDefault(),
                    xJust = xJust
                };

                // The ide object must be assigned before TAG02 runs, since the tag step reads it.
                TAG02_PrepararDadosIde();

                procEmi = 0;
                finNFe = 0;
                tpNF = 0;
                mod = 0;
                tpImp = null;
                cNF = null;
                chave = null;

                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }

        // NOVO
        //
        // Resumo:
        //     Opcional: Informar apenas uma unica referência por nota para outra NFC-e do próprio
        //     emitente!
        //
        // Parâmetros:
        //   refNFe: Chave de acesso da NF-e referenciadas
        public void OBJ02_1_NOVO_ReferenciaNFeChave(string refNFe)
        {
            RetornoM = new RetornoM();
            try
            {
                // nNF equal to 0 is treated as meaning that OBJ02_IniciarDadosNFe has not been
                // called yet.
                if (this.nfe.infNFe.ide == null || this.nfe.infNFe.ide.nNF == 0)
                    throw new Exception("INICIE PRIMEIRO O MÉTODO DE CONFIGURAÇÃO DA IDE [OBJ2_IniciarDadosNFe]");

                // Only the length is checked after trimming; the characters are not checked to be
                // digits. Null input fails here with an exception that is reported in RetornoM.
                if ((FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(refNFe))).Length != 44)
                    throw new Exception("O VALOR DE [REFNFE] DEVE CORRESPONDER A 44 NÚMEROS! DETALHES.: LENGTH = " + (FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(refNFe))).Length.ToString());

                if (this.nfe.infNFe.ide.NFref == null)
                    this.nfe.infNFe.ide.NFref = new List<NFref>();

                // Each call appends to NFref; nothing here enforces only one reference per note.
                this.nfe.infNFe.ide.NFref.Add(new NFref { refNFe = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.RemoverAcentos(refNFe)) });

                // The tag step gets the index of the entry that was just added.
                this.TAG07_PrepararDadosNFref(this.nfe.infNFe.ide.NFref.Count - 1);
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }

        // NOVO
        //
        // Resumo:
        //     Informar apenas uma unica referência por nota fiscal modelo 1/1A (Não eletrônica)!
        //     NFC-e emitida pelo contribuinte com a NF modelo 1 ou 1A referenciada.
        //
        // Parâmetros:
        //   cUF: Código do UF do emitente da NF-e referenciada
        //
        //   AAMM: Ano e Mês de emissão da NF-e referenciada
        //
        //   CNPJ: CNPJ do emitente da NF-e referenciada
        //
        //   mod: Código do Modelo do Documento Fiscal
        //
        //   serie: Série do Documento Fiscal
        //
        //   nNF: Número do Documento Fiscal
        public void OBJ02_2_NOVO_InformacaoNFModelo_1_A1_Referenciada(string cUF, string AAMM, string CNPJ, string mod, string serie, string nNF)
        {
            RetornoM = new RetornoM();
            try
            {
                if (this.nfe.infNFe.ide == null || this.nfe.infNFe.ide.nNF == 0)
                    throw new Exception("INICIE PRIMEIRO O MÉTODO DE CONFIGURAÇÃO DA IDE [OBJ2_IniciarDadosNFe]");

                if (this.nfe.infNFe.ide.NFref == null)
                    this.nfe.infNFe.ide.NFref = new List<NFref>();

                this.nfe.infNFe.ide.NFref.Add(new NFref
                {
                    refNFe = string.Empty,

                    refNF = new refNF
                    {
                        cUF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(cUF), 2)),
                        AAMM = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(AAMM), 4)),
                        CNPJ = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(CNPJ), 14)),
                        mod = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(mod), 2)),
                        serie = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(serie), 3)),
                        nNF = FuncoesApoioU.RemoverEspacoInicioEFim(FuncoesApoioU.ReduzirTamanho(FuncoesApoioU.RemoverAcentos(nNF), 9))
                    }
                });

                this.TAG08_PrepararDados_RefNF(this.nfe.infNFe.ide.NFref.Count - 1);
                RetornoM.Codigo = "1";
                RetornoM.Descricao = "Concluído";
                RetornoM.MensagemResumo = "1 - Concluído";
                RetornoM.Retorno = string.Empty;
            }
            catch (Exception ex)
            {
                RetornoM.Codigo = "-1";
                RetornoM.Descricao = ex.Message;
                RetornoM.MensagemResumo = ex.Message;
                RetornoM.Retorno = ex.ToString();
            }
            RetornoM.Resumir();
        }
    }
}
