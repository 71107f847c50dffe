using System;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Service;

namespace TelsaNo.ViewModel
{
    public class DadosFiscaisVM
    {
        /// <summary>
        /// True only when the receipt status WS2 is 100, 108, 109 or 111 and the receipt is not
        /// cancelled. A null WS2 counts as 0. A lookup error is passed on, so the order is not
        /// taken as not issued.
        /// </summary>
        public async Task<bool> VerificaSePedidoJaFoiEmitidoFiscalmente(int codempresa, int codpedido)
        {
            try
            {
                DadosFiscaisModel dados = await new DadosFiscaisService().GetDadosFiscaisPorNumeroPedido(codempresa, codpedido);

                if (dados == null)
                    return false;

                if (dados != null)
                {
                    if (dados.WS2.GetValueOrDefault() == 100 && dados.Cancelada == false
                    || dados.WS2.GetValueOrDefault() == 108 && dados.Cancelada == false
                    || dados.WS2.GetValueOrDefault() == 109 && dados.Cancelada == false
                    || dados.WS2.GetValueOrDefault() == 111 && dados.Cancelada == false)
                        return true;
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
