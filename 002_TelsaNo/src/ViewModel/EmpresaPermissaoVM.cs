/*
 * Reads the permission settings of the current branch from empresapermissao/{code} under
 * Global.Uri. A wait dialog is shown during the call and hidden in a finally.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Models;
using TelsaNo.Utils;

namespace TelsaNo.ViewModel
{
    public class EmpresaPermissaoVM
    {
        public EmpresaPermissaoVM()
        {
        }
        
        public async Task<EmpresaPermissao> GetPermissao(int empresa)
        {
            // The argument is overwritten with Global.CodFilial, so the branch stored in Global
            // decides which permissions are read, whatever value the caller passes.
            empresa = Global.CodFilial;
            EmpresaPermissao p = new EmpresaPermissao();

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                new ServicosViewModel().ShowDialog("Aguarde");

                HttpClient _cliente = new HttpClient();

                string strUri = Models.Global.Uri+string.Format("empresapermissao/{0}", empresa);

                p = (JsonConvert.DeserializeObject<EmpresaPermissao>(await _cliente.GetStringAsync(strUri)));

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                new ServicosViewModel().HideDialog();
            }

            return p;
        }
    }
}
