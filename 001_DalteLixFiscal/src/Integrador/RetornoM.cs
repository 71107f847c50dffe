using System;
using DalteLix.Fiscal.Util;

namespace DalteLix.Fiscal.Integrador
{
    /// <summary>
    /// Whole reply of one call. Resumir reduces it to CodigoPrincipal, DescricaoPrincipal,
    /// NivelRetorno and Sucesso, taking the deepest level that produced a code: communication, then
    /// the portal message, then Sefaz.
    /// </summary>
    public class RetornoM : IDisposable
    {
        public RetornoM()
        {
            this.MensagemItem = new MensagemItem();
            this.TipoComunicacao = EnumeradoresU.TipoComunicacao.Nenhuma;
        }
        /// <summary>
        /// (n(2)) Código do status da mensagem enviada.
        /// Tabela referente as mensagens imformações gerados pela aplicação Receptor Invoicy
        /// </summary>
        public string CodigoPrincipal { get; set; }
        /// <summary>
        /// (c(255)) Descrição da mensagem da validação da SEFAZ.
        /// </summary>
        public string DescricaoPrincipal { get; set; }
        /// <summary>
        /// Uma instância de RetornoItemM
        /// </summary>
        public RetornoItemM RetornoItemM { get; set; }
        /// <summary>
        /// Uma instância do Enumerador EnumeradoresU.NivelRetorno
        /// </summary>
        public EnumeradoresU.NivelRetorno NivelRetorno { get; set; }
        /// <summary>
        /// Retorna se a comunicação foi concluída com Sucesso ou não.
        /// </summary>
        public bool Sucesso { get; set; }

        /// <summary>
        ///  Preenchido também com o erro de comunicação no caso de falha de comunicação ou se a SEFAZ estiver fora do ar.
        ///  Esta tag foi criada para facilitar a identificação do erro de comunicação e para evitar que o usuário tenha que alterar o CN da coluna acima.
        /// </summary>
        public string Codigo { get; set; }
        /// <summary>
        ///  Preenchido também com a descrição detalhada do erro de comunicação no caso de falha de comunicação ou se a SEFAZ estiver fora do ar.
        /// </summary>
        public string Descricao { get; set; }
        /// <summary>
        /// Preenchido com o valor recebido no "xMsg" da tag "CStat"
        /// </summary>
        public string MensagemResumo { get; set; }
        /// <summary>
        /// Instância de : MensagemItem
        /// </summary>
        public MensagemItem MensagemItem { get; set; }
        /// <summary>
        /// Retorno da comunicação da URL Base do Cliente.
        /// </summary>

        public string Retorno { get; set; }
        /// <summary>
        /// Enumerador que informa o tipo de comunicação realizada no Portal de Comunicação da Invoicy.
        /// </summary>
        public EnumeradoresU.TipoComunicacao TipoComunicacao { get; set; }
        /// <summary>
        /// Com preenchimento do XML montado pela Invoicy
        /// </summary>
        public string xmlMontada { get; set; }
        /// <summary>
        /// Com preenchimento do XML montado pela Invoicy para a SEGUNDA VIA do DANFE.
        /// </summary>
        public string xmlMontadaSegundaVia { get; set; }
        /// <summary>
        /// Com preenchimento do XML capturado pela Invoicy
        /// </summary>
        public string xmlCapturada { get; set; }
        /// <summary>
        /// Checks run in order and the first that fails decides the result. Sucesso starts false
        /// and becomes true only in the no-message, Nenhuma and final branches. Every exception is
        /// swallowed, leaving whatever fields were set until then.
        /// </summary>
        public void Resumir()
        {
            try
            {
                // The item summary is built before any check, so it reflects the reply even when
                // the call failed at communication level.
                this.RetornoItemM = new RetornoItemM(this.MensagemItem, this.TipoComunicacao);
                this.RetornoItemM.Resumir();
                this.Sucesso = false;
                // "1" is the code ComunicacaoSoap.ExecutaWS sets after a response arrives; any
                // other value, including null, is a communication failure.
                if (this.Codigo != "1")
                {
                    this.CodigoPrincipal = this.Codigo;
                    this.DescricaoPrincipal = this.Descricao;
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.Comunicacao;
                    return;
                }
                // A reply with no message code counts as success at MontandoTags level, using the
                // transport code and text.
                if (ValidacoesU.EhStrInvalida(this.MensagemItem.Codigo))
                {
                    this.CodigoPrincipal = this.Codigo;
                    this.DescricaoPrincipal = this.Descricao;
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.MontandoTags;
                    this.Sucesso = true;
                    return;
                }
                // A message code other than "100" is a portal-level failure reported with the
                // message's own code and text.
                if (this.MensagemItem.Codigo != "100")
                {
                    this.CodigoPrincipal = this.MensagemItem.Codigo;
                    this.DescricaoPrincipal = this.MensagemItem.Descricao;
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.PortalInvoicy;
                    return;
                }

                // Documentos is not null-checked here; a null list throws and the catch leaves
                // Sucesso false.
                if (MensagemItem.Documentos.Count == 0)
                {
                    this.CodigoPrincipal = "-1";
                    this.DescricaoPrincipal = "Falha de Comunicação. Nenhum documento retornado";
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.Comunicacao;
                    return;
                }

                if (MensagemItem.Documentos[0].Documento == null)
                {
                    this.CodigoPrincipal = "-1";
                    this.DescricaoPrincipal = "Falha de Comunicação. Nenhum documento retornado";
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.Comunicacao;
                    return;
                }

                // The result that the communication type needs must exist: the query result for
                // Consulta, the event result for any other type except Nenhuma.
                if ((this.TipoComunicacao == EnumeradoresU.TipoComunicacao.Consulta && MensagemItem.Documentos[0].Documento.RetConsulta == null) || (this.TipoComunicacao != EnumeradoresU.TipoComunicacao.Consulta && this.TipoComunicacao != EnumeradoresU.TipoComunicacao.Nenhuma && MensagemItem.Documentos[0].Documento.RetEvento == null))
                {
                    this.CodigoPrincipal = "-1";
                    this.DescricaoPrincipal = "Falha de Comunicação. Nenhum documento retornado";
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.Comunicacao;
                    return;
                }

                // With Nenhuma there is no result to read, so it succeeds with the transport code.
                if (this.TipoComunicacao == EnumeradoresU.TipoComunicacao.Nenhuma)
                {
                    this.CodigoPrincipal = this.Codigo;
                    this.DescricaoPrincipal = this.Descricao;
                    this.Sucesso = true;
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.MontandoTags;
                    return;
                }

                var dc = MensagemItem.Documentos[0].Documento;

                // Defaults at communication level, then overwritten by the message code and, when
                // present, the Sefaz situation code, so the most specific source wins.
                this.CodigoPrincipal = this.Codigo;
                this.DescricaoPrincipal = this.Descricao;
                this.NivelRetorno = EnumeradoresU.NivelRetorno.Comunicacao;
                this.Sucesso = true;
                // Always true at this point, because the earlier check returned unless the code
                // was "100".
                if (ValidacoesU.EhStrValida(this.MensagemItem.Codigo))
                {
                    this.CodigoPrincipal = this.MensagemItem.Codigo;
                    this.DescricaoPrincipal = this.MensagemItem.Descricao;
                    this.NivelRetorno = EnumeradoresU.NivelRetorno.PortalInvoicy;
                }

                if (this.TipoComunicacao == EnumeradoresU.TipoComunicacao.Consulta)
                {
                    if (ValidacoesU.EhStrValida(dc.RetConsulta.DocSitCodigo))
                    {
                        this.CodigoPrincipal = dc.RetConsulta.DocSitCodigo;
                        this.DescricaoPrincipal = dc.RetConsulta.DocSitDescricao;
                        this.NivelRetorno = EnumeradoresU.NivelRetorno.Sefaz;
                    }
                }
                else
                {
                    if (dc.RetEvento.Situacao != null)
                    {
                        if (ValidacoesU.EhStrValida(dc.RetEvento.Situacao.SitCodigo))
                        {
                            this.CodigoPrincipal = dc.RetEvento.Situacao.SitCodigo;
                            this.DescricaoPrincipal = dc.RetEvento.Situacao.SitDescricao;
                            this.NivelRetorno = EnumeradoresU.NivelRetorno.Sefaz;
                        }
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Disposes the shared MensagemItem along with RetornoItemM; it is also referenced by
        /// RetornoItemM, which is disposed first. NivelRetorno and Sucesso are left as they were.
        /// </summary>
        private void Finalizar()
        {
            try
            {
                this.CodigoPrincipal = null;
                this.DescricaoPrincipal = null;
                this.Codigo = null;
                this.Descricao = null;
                this.MensagemResumo = null;
                this.Retorno = null;
                this.TipoComunicacao = EnumeradoresU.TipoComunicacao.Nenhuma;
                this.xmlMontada = null;
                this.xmlMontadaSegundaVia = null;
                this.xmlCapturada = null;
                if (this.RetornoItemM != null)
                {
                    this.RetornoItemM.Dispose();
                    this.RetornoItemM = null;
                }
                if (this.MensagemItem != null)
                {
                    this.MensagemItem.Dispose();
                    this.MensagemItem = null;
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
    }
}
