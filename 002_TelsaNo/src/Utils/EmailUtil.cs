/*
 * Sends HTML e-mails with document links through the SMTP server set in Global: one method sends
 * the NFe PDF and XML links, the other the NFC-e QR code URL. Each method checks its inputs, then
 * on a worker thread shows a loading dialog, picks a greeting from the hour, sets up an SSL
 * SmtpClient and sends synchronously. They handle failure differently. SendEmailNFe reports every
 * failure by toast and returns false, while SendEmailNFCe returns false silently on missing input
 * and rethrows send errors.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Service;
using static Xamarin.Forms.Application;

namespace TelsaNo.Utils
{
    public class EmailUtil
    {
        #region " SendEmailNFe"
        /// <summary>
        /// Returns true only after SmtpClient.Send completed; every validation failure or exception
        /// shows a toast and yields false, so nothing propagates to the caller.
        /// </summary>
        public async Task<bool> SendEmailNFe(string assunto, string emailDestinatario, string linkPDF, string linkXML)
        {
            try
            {
                // The checks sit inside try, so their early returns still pass through the finally
                // that hides the dialog, although it was never shown on those paths.
                if (string.IsNullOrEmpty(emailDestinatario))
                {
                    NFCe.Service.Util.ExibirToast("E-mail Não enviado. E-mail Inválido!");
                    return false;
                }

                if (!Validadores.ValidarEmail(emailDestinatario))
                {
                    NFCe.Service.Util.ExibirToast("E-mail Não enviado. E-mail Inválido!");
                    return false;
                }

                if (string.IsNullOrEmpty(linkPDF) || string.IsNullOrEmpty(linkXML))
                {
                    NFCe.Service.Util.ExibirToast("E-mail Não foi enviado!");
                    return false;
                }

                // Dialog, greeting and the blocking Send all run inside Task.Run so the calling
                // thread is not held during the SMTP exchange; an exception thrown inside is
                // rethrown at the await and reaches the catch below.
                await Task.Run(() =>
               {
                   NFCe.Service.Util.ExibirDialog.Show("Enviando E-mail para\n" + emailDestinatario + "\nAguarde ...");
                   using (SmtpClient smtp = new SmtpClient())
                   {
                       DateTime hrAtual = DateTime.Now;
                       string saudacaoDia = string.Empty;

                       // Hour runs 0 to 23: 7 to 11 gives Bom dia, 12 to 17 Boa tarde, and every
                       // other hour, 0 to 6 included, Boa noite; at 06:30 the hour is 6, which
                       // fails the > 6 test, so the mail opens with Boa noite.
                       if (hrAtual.Hour > 6 && (hrAtual.Hour < 12))
                           saudacaoDia = "Bom dia";
                       else if (hrAtual.Hour >= 12 && hrAtual.Hour < 18)
                           saudacaoDia = "Boa tarde";
                       else
                           saudacaoDia = "Boa noite";

                       smtp.Host = Models.Global.SmtpHost;
                       smtp.Port = Models.Global.SmtpPorta;
                       smtp.EnableSsl = true;
                       smtp.UseDefaultCredentials = false;
                       smtp.Credentials = new NetworkCredential("nfe@mailer.example", "SMTP_PASSWORD");

                       using (MailMessage Email = new MailMessage())
                       {
                           Email.From = new MailAddress("nfe@mailer.example", Models.Global.NomeEmpresa);
                           // MailAddressCollection.Add accepts a comma-separated list, so a
                           // semicolon-separated recipient string is added as several addresses.
                           Email.To.Add(emailDestinatario.Replace(";", ","));
                           Email.Subject = assunto;

                           // Link values go into the href attributes as given; IsBodyHtml below
                           // makes mail clients render the <br/> and anchor tags.
                           Email.Body = saudacaoDia + ".<br/>Segue abaixo dados referente a sua Nota Fiscal." + "<br/><br/>" + "<a href =\"" + linkPDF + "\"> Clique aqui para visualizar o DANFE</a>" + "<br/>" + "<a href =\"" + linkXML + "\"> Clique aqui para visualizar o XML</a>" + "<br/><br/>" + "<br/>Att " + Models.Global.NomeEmpresa + "." + "<br/><br/>*Não precisa responder este e-mail.<br/>";
                           Email.IsBodyHtml = true;
                           smtp.Send(Email);
                       }
                   }
               });

                NFCe.Service.Util.ExibirToast("E-mail Enviado com Sucesso!");
                return true;
            }
            catch (System.Exception)
            {
                NFCe.Service.Util.ExibirToast("E-mail Não foi enviado!");
                return false;
            }
            finally { NFCe.Service.Util.ExibirDialog.Hide(); }
        }
        #endregion

        #region " SendEmailNFCe"
        public async Task<bool> SendEmailNFCe(string assunto, string emailDestinatario, string urlQrCode)
        {
            try
            {

                // Unlike SendEmailNFe, missing input returns false with no toast, and the address
                // format is not checked.
                if (string.IsNullOrEmpty(emailDestinatario)) { return false; }
                if (string.IsNullOrEmpty(urlQrCode)) { return false; }

                await Task.Run(() =>
                {
                    NFCe.Service.Util.ExibirDialog.Show("Enviando E-mail. Aguarde ...");
                    using (SmtpClient smtp = new SmtpClient())
                    {
                        DateTime hrAtual = DateTime.Now;
                        string saudacaoDia = string.Empty;

                        if (hrAtual.Hour > 6 && (hrAtual.Hour < 12))
                            saudacaoDia = "Bom dia";
                        else if (hrAtual.Hour >= 12 && hrAtual.Hour < 18)
                            saudacaoDia = "Boa tarde";
                        else
                            saudacaoDia = "Boa noite";

                        smtp.Host = Models.Global.SmtpHost;
                        smtp.Port = Models.Global.SmtpPorta;
                        smtp.EnableSsl = true;
                        smtp.UseDefaultCredentials = false;
                        smtp.Credentials = new NetworkCredential("nfe@mailer.example", "SMTP_PASSWORD");

                        using (MailMessage Email = new MailMessage())
                        {
                            Email.From = new MailAddress("nfe@mailer.example", Models.Global.NomeEmpresa);
                            Email.To.Add(emailDestinatario.Replace(";", ","));
                            Email.Subject = assunto;

                            Email.Body = saudacaoDia + ".<br/>Segue abaixo dados referente ao seu Cupom Fiscal." + "<br/><br/>" + "<a href =\"" + urlQrCode + "\"> Clique aqui para visualizar a NFC-e</a>" + "<br/>" + "Att " + Models.Global.NomeEmpresa + "." + "<br/><br/>*Não precisa responder este e-mail.<br/>";
                            Email.IsBodyHtml = true;

                            smtp.Send(Email);
                        }
                    }
                });

                return true;
            }
            catch (System.Exception)
            {
                // Send errors reach the caller after the finally hides the dialog; this method
                // shows no toast on success or failure.
                throw;
            }
            finally { NFCe.Service.Util.ExibirDialog.Hide(); }
        }
        #endregion
    }
}
