/*
 * Breaks each delivery's product text into quantity and product pairs and collects them in
 * ResumoQtde.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;

namespace TelsaNo.ViewModel
{
    public class ResumoEntregasViewModel
    {

        /// <summary>
        /// Pairs accumulate across calls on the same instance; each call returns a new list copy
        /// holding all of them.
        /// </summary>
        public List<ResumoEntregasModel> ResumoQtde = new List<ResumoEntregasModel>();
        public ResumoEntregasViewModel() { }

        public async Task<List<ResumoEntregasModel>> GetResumoQtde(List<Entregas> lstEntregas)
        {

            try
            {

                foreach (var _entrega in lstEntregas)
                {
                    string[] _produtosConcatenado = _entrega.Produtos.Split(',').ToArray();

                    if (_produtosConcatenado.Count() > 0)
                    {
                        for (int i = 0; i < _produtosConcatenado.Count(); i++)
                        {
                            var _produtosInfo = _produtosConcatenado[i].TrimStart().Split(' ').ToList();
                            // An entry with no space after the quantity is skipped.
                            if (_produtosInfo != null && _produtosInfo.Count > 1)
                                ResumoQtde.Add(new ResumoEntregasModel { Qtde = Convert.ToDouble(_produtosInfo[0].ToString()), Produto = string.Join(" ", _produtosInfo.Skip(1)) });
                        }
                    }
                    else
                    {
                        string[] _produtosInfo = _entrega.Produtos.TrimStart().Split(' ').ToArray();
                        ResumoQtde.Add(new ResumoEntregasModel { Qtde = Convert.ToDouble(_produtosInfo[0].ToString()), Produto = _produtosInfo[1].ToString() });
                    }
                }

                return ResumoQtde.ToList();

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
