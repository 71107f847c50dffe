using System;
using System.Net.NetworkInformation;

namespace DalteLix.Fiscal.Util
{
    public class InternetU
    {
        ///<summary>
        ///Verifica se a máquina esta conectada a internet, utilizando
        ///uma lista de sites no ping para as verificações
        ///</summary>
        ///<returns>Se existe internet</returns>
        ///<example>
        ///<code>
        ///if(Conectado())
        ///    ... sim existe internet, pode mandar trafegar algo
        ///else
        ///    ... não existe internet
        ///</code>
        ///</example>
        public static bool Conectado()
        {
            bool existe = NetworkInterface.GetIsNetworkAvailable();

            // No pings are sent when no network interface is available, so the method returns
            // false at once.
            if (existe)
            {
                //Tempo em milisegundos que o ping tera para responder, sendo que depois disso
                //ja da como sem internet
                int timeout = 1000; //ms

                //Lista de site que vai ser pingados
                String[] sitesPing = new[] { "www.google.com", "www.yahoo.com.br", "www.youtube.com", "www.bing.com.br" };

                Ping ping = new Ping();
                // Sites are tried in order and the first successful reply returns true. A failed,
                // timed-out or throwing ping moves on to the next site, so with four sites the
                // worst case waits about 4 x 1000 ms.
                foreach (String site in sitesPing)
                {
                    try
                    {
                        PingReply res = ping.Send(site, timeout);
                        if (res.Status == IPStatus.Success)
                            return true;
                    }
                    catch { }
                }
            }
            return false;
        }
    }
}
