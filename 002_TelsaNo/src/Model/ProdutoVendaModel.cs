/*
 * A saleable product with a resolved photo location.
 */
using SQLite;
using System;

namespace TelsaNo.Model
{
    public class ProdutoVendaModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Codigo { get; set; }
        public string Produto { get;  set; }
        public string Obs { get;  set; }
        public double PrecoCheio { get; set; }
        public double PrecoApp { get; set; }
        public string Foto { get; set; }

        public string RetornaFoto
        {
            get
            {
                string texto = null;
                if (!string.IsNullOrEmpty(this.Foto))
                {
                    // A leading slash marks a server-relative path: the "/api/" in Global.Uri is
                    // swapped for it, so a Uri ending in "/api/" with Foto "/img/a.png" yields the
                    // Uri's prefix plus "/img/a.png"; any other Foto is returned as is, and an
                    // empty one gives null.
                    if (this.Foto.Substring(0, 1) == "/")
                    {

                        texto = TelsaNo.Models.Global.Uri.Replace("/api/", this.Foto);
                    }
                    else
                    {
                        texto = this.Foto;
                    }

                 
                }
                return texto;
            }
        }

        public bool PermiteAlterarPreco { get; set; } = true;

    }
}
