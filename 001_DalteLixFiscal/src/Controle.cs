/*
 * Accumulates the text pieces of one fiscal document while it is being assembled: one string per
 * section named after its tag, a list with one entry per item, the assembled XML and the returned
 * XML. It also keeps helper state shared by the builder. This includes the tax group names, the
 * start and end markers used to build placeholders such as the NFREF one, the current product
 * index, the check digit and key, and flags for key calculation and contingency. ResetarDadosTags
 * blanks the sections between documents, and Finalizar, also run by Dispose, nulls everything.
 */
using System;
using System.Collections.Generic;

namespace DalteLix.Fiscal
{
    public class Controle : IDisposable
    {
        public string DadosIDE { get; set; }
        public string DadosEmit { get; set; }
        public string DadosDest { get; set; }
        public string DadosAutXML { get; set; }
        public string DadosNFref { get; set; }
        public string DadosRetirada { get; set; }
        public string DadosEntrega { get; set; }
        public string DadosInfRespTec { get; set; }
        public string DadosInfNFeSupl { get; set; }
        public string DadosAssinatura { get; set; }
        /// <summary>
        /// ResetarDadosTags replaces this with a new list rather than clearing it, so a reference
        /// held elsewhere keeps the old items.
        /// </summary>
        public List<string> DadosDet { get; set; }
        public string DadosTotal { get; set; }
        public string DadosTransp { get; set; }
        public string DadosTransporta { get; set; }
        public string DadosRetTransp { get; set; }
        public string DadosVeicTransp { get; set; }
        public string DadosReboque { get; set; }
        public string DadosVol { get; set; }
        public string DadosCobr { get; set; }
        public string DadosFat { get; set; }
        public string DadosDup { get; set; }
        public string DadosPag { get; set; }
        public string DadosCard { get; set; }
        public string DadosInfAdic { get; set; }
        public string DadosObsCont { get; set; }
        public string DadosObsFisco { get; set; }
        public string DadosProcRef { get; set; }

        public string DadosXML { get; set; }

        public string DadosRetornoXML { get; set; }
        /// <summary>
        /// The constructor fills this with eight tax group names in a fixed order, and nothing here
        /// changes it afterwards.
        /// </summary>
        public List<string> ListaImpostos { get; set; }

        public string CodInicio { get; set; }
        public string CodFim { get; set; }
        /// <summary>
        /// ResetarDadosTags does not touch this. Only the initializer and Finalizar set it to zero.
        /// </summary>
        public int ProdAtual { get; set; } = 0;
        public int Cdv { get; set; } = 0;
        public string Chave { get; set; }
        public string CodNFrefIDE { get; set; }
        public bool SegundaViaControle { get; set; } = false;

        public bool CalcularChave { get; set; }
        public bool EmContingencia { get; set; }

        public Controle()
        {
            DadosDet = new List<string>();
            ListaImpostos = new List<string>();
            ListaImpostos.Add("ICMS");
            ListaImpostos.Add("IPI");
            ListaImpostos.Add("II");
            ListaImpostos.Add("PIS");
            ListaImpostos.Add("PISST");
            ListaImpostos.Add("COFINS");
            ListaImpostos.Add("COFINSST");
            ListaImpostos.Add("ISSQN");
            // Delimiters that wrap a name to make a placeholder; with NFREF this gives
            // "[$&_NFREF_&$]".
            CodInicio = "[$&_";
            CodFim = "_&$]";
            CodNFrefIDE = CodInicio + "NFREF" + CodFim;
            SegundaViaControle = false;
            Chave = string.Empty;
            // Key calculation is on by default, and Finalizar turns it off.
            CalcularChave = true;
            // Passing false also blanks DadosIDE, which later resets keep by default.
            ResetarDadosTags(false);
        }
        /// <summary>
        /// The default of true keeps DadosIDE, so the identification section survives between
        /// resets. DadosXML, DadosRetornoXML, Chave, Cdv, ProdAtual, CalcularChave and
        /// SegundaViaControle are left as they are.
        /// </summary>
        public void ResetarDadosTags(bool naoResetarIde = true)
        {
            if (!naoResetarIde)
                DadosIDE = string.Empty;
            DadosEmit = string.Empty;
            DadosDest = string.Empty;
            DadosAutXML = string.Empty;
            DadosNFref = string.Empty;
            DadosRetirada = string.Empty;
            DadosEntrega = string.Empty;
            DadosInfRespTec = string.Empty;
            DadosDet = new List<string>();
            DadosTotal = string.Empty;
            DadosTransp = string.Empty;
            DadosTransporta = string.Empty;
            DadosRetTransp = string.Empty;
            DadosVeicTransp = string.Empty;
            DadosReboque = string.Empty;
            DadosVol = string.Empty;
            DadosCobr = string.Empty;
            DadosFat = string.Empty;
            DadosDup = string.Empty;
            DadosPag = string.Empty;
            DadosCard = string.Empty;
            DadosInfAdic = string.Empty;
            DadosObsCont = string.Empty;
            DadosObsFisco = string.Empty;
            DadosProcRef = string.Empty;
            DadosInfNFeSupl = string.Empty;
            DadosAssinatura = string.Empty;
            // Every reset clears contingency mode, whatever its earlier value.
            EmContingencia = false;
        }
        /// <summary>
        /// Nulls the text fields and both lists, so the object can no longer build documents. A
        /// later ResetarDadosTags would restore the sections and DadosDet, but ListaImpostos,
        /// CodInicio, CodFim and CodNFrefIDE would stay null.
        /// </summary>
        public void Finalizar()
        {
            DadosNFref = DadosAutXML = DadosDest = DadosEmit = DadosIDE = null;
            DadosAssinatura = DadosInfNFeSupl = DadosInfRespTec = DadosEntrega = DadosRetirada = null;
            DadosTotal = DadosVol = DadosReboque = DadosVeicTransp = DadosRetTransp = DadosTransporta = DadosTransp = null;
            DadosDup = DadosFat = DadosCobr = null;
            DadosCard = DadosPag = null;
            DadosProcRef = null;
            DadosObsFisco = DadosObsCont = DadosInfAdic = null;
            DadosRetornoXML = DadosXML = null;
            CodFim = CodInicio = null;
            ProdAtual = Cdv = 0;
            CodNFrefIDE = null;
            SegundaViaControle = false;
            CalcularChave = false;
            EmContingencia = false;
            Chave = null;
            // Each list's items are nulled before the list itself. Any exception is swallowed, so
            // the second list is still cleared.
            try
            {
                if (DadosDet != null)
                {
                    for (int i = 0; i < DadosDet.Count; i++)
                        DadosDet[i] = null;
                }
                DadosDet = null;
            }
            catch
            {
            }
            try
            {
                if (ListaImpostos != null)
                {
                    for (int i = 0; i < ListaImpostos.Count; i++)
                        ListaImpostos[i] = null;
                }
                ListaImpostos = null;
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            Finalizar();
        }
    }
}
