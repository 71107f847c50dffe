/*
 * Holds process-wide mutable state as static properties: the logged-in user and company, server
 * and mail settings, feature flags, payment token, vehicle plate and the last known location. Any
 * code can read or write these members, and nothing synchronizes access. Many flags share names
 * with members of EmpresaPermissao and UsuarioLogado. Two members compute values instead of
 * storing them. RetornaFoto builds a picture path from Uri and Foto, and CodFilial falls back to
 * CodEmpresa while no branch code is set.
 */
using System;
using System.Collections.Generic;

namespace TelsaNo.Models
{
    public static class Global
    {
        public static string NomeEmpresaWhiteLabel { get; set; }
        public static int CodEmpresa { get; set; }
        public static string NomeEmpresa { get; set; }
        public static string NomeUsuario { get; set; }
        public static int IdUsuario { get; set; }
        public static string TipoEmpresa { get; set; }
        public static int CodUsuario { get; set; }
        /// <summary>
        /// Must be non-empty whenever Foto is set and RetornaFoto is read, because its last
        /// character is cut off there.
        /// </summary>
        public static string Uri { get; set; }
        /// <summary>
        /// Server addresses; the host may point them elsewhere before App is created.
        /// </summary>
        public static string UriMobileApi { get; set; } = "https://mobileapi.example/";
        public static string UriViaCep { get; set; } = "https://viacep.com.br/";
        public static string UriTabelaIBPT { get; set; } = "http://www.tabelas-fiscais.example/";
        public static string SmtpHost { get; set; } = "smtp.gmail.com";
        public static int SmtpPorta { get; set; } = 587;
        public static string IdOneSignal { get; set; }
        public static int Alteracao { get; set; }
        public static string TipoAlteracao { get; set; }
        public static int IDAlteracao { get; set; }
        public static bool OffLine { get; set; }
        public static bool Logado { get; set; }
        public static string Senha { get; set; }
        public static bool LoginAutomatico { get; set; }
        public static string Mensagem { get; set; }
        public static string Foto { get; set; }
        public static bool GpsOcupado { get; set; }
        public static bool PermiteVendaOffLine { get; set; }


        /// <summary>
        /// Drops the last character of Uri and appends Foto; for example, Uri "abc/" with Foto
        /// "/x.png" gives "abc/x.png". When Foto is null or empty, it gives the fallback image name
        /// and never touches Uri.
        /// </summary>
        public static string RetornaFoto
        {
            get
            {
                if (!String.IsNullOrEmpty(Global.Foto))
                {
                    return Global.Uri.Substring(0, Global.Uri.Length - 1) + Global.Foto;
                }
                else
                {
                    return "icohomem.png";
                }
            }
        }

        public static List<MarcaGasModel> MarcaGas { get; set; }
        public static bool AppVenda { get; set; }
        public static bool AppEntrega { get; set; }
        public static bool UsaNFCe { get; set; }
        public static bool UsaNFe { get; set; }
        public static bool UsaBoleto { get; set; }
        public static bool VendaExternaEntrega { get; set; }
        public static bool EnviaSmsEntrega { get; set; }
        public static string CaminhoPabxSms { get; set; }
        public static string UfEmpresa { get; set; }
        public static string NomeImpressora { get; set; } = "";
        public static DalteLix.Fiscal.Util.EnumeradoresU.Impressora TipoImpressora { get; set; } = DalteLix.Fiscal.Util.EnumeradoresU.Impressora.Termica;
        public static bool AtivarModoOffLine { get; set; }
        public static bool PermiteEntregadorLigarParaCliente { get; set; }
        public static bool InformacoesFiscaisChecadas { get; set; }
        public static bool UsuarioHabilitadoFiscal { get; set; }
        public static bool UsaRennonorPay { get; set; }

        public static bool ShipayConfigurado { get; set; }
        public static string ShiPayEndPoint { get; set; }
        /// <summary>
        /// Null until a token is stored; nothing here refreshes it.
        /// </summary>
        public static ShipayTokenModel ShipayToken { get; set; }
        public static string Placa { get; set; }
        public static bool PlacaConfirmada { get; set; }
        public static bool PermissaoLocalizacaoOK { get; set; }
        public static bool ExigePlacaEntregador { get; set; }
        public static string PathArquivosApp { get; set; }
        /// <summary>
        /// Reads as DateTime.MinValue until the first assignment.
        /// </summary>
        public static DateTime DataUltimoEnvioLocalizacao { get; set; }

        public static bool CapturarGeolocalizacaoAoFinalizarPedido { get; set; }

        public static int VersaoSDKAndroid { get; set; }

        public static string VersaoAPP { get; set; }

        /// <summary>
        /// Zero is the "not set" marker read by CodFilial.
        /// </summary>
        private static int _codFilial = 0;
        /// <summary>
        /// Starts as an instance with null coordinates, so readers get an object rather than null
        /// before any fix.
        /// </summary>
        public static Localizar UltimaLocalizacao { get; set; } = new Localizar();

        /// <summary>
        /// Returns CodEmpresa while the stored branch code is 0; for example, with CodEmpresa 5 it
        /// gives 5 until set to 7, then 7. Setting 0 restores the fallback.
        /// </summary>
        public static int CodFilial { get
            {
                if(_codFilial == 0)
                {
                    return CodEmpresa;
                } else
                {
                    return _codFilial;
                }
            }
            set
            {
                _codFilial = value;
            }
        }


    }
}
