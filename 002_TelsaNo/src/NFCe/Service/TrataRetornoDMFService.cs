/*
 * Translates the integer result of an NFC-e closing operation into a Portuguese message for the
 * user; the class is static and keeps no state.
 */
namespace TelsaNo.NFCe.Service
{
    public static class TrataRetornoDMFService
    {
        /// <summary>
        /// Codes 1 to 3 are success outcomes, with 3 and 2 meaning closing in online or offline
        /// contingency. Code 0 is a printer communication failure, and negative values are errors.
        /// Codes without a branch, such as -5, -7 or 5, fall through to an empty string, never
        /// null.
        /// </summary>
        public static string tCFEncerrar_NFCe(int retorno)
        {
            string Result = string.Empty;

            if (retorno == 3)
            {
                Result = "Encerramento realizado em contingência Online";
            }
            else if (retorno == 2)
            {
                Result = "Encerramento realizado em contingência Offline";
            }
            else if (retorno == 1)
            {
                Result = "Operação realizada com sucesso";
            }
            else if (retorno == 0)
            {
                Result = "Falha na comunicação com a impressora";
            }
            else if (retorno == -1)
            {
                Result = "Erro ao obter retorno do webservice";
            }
            else if (retorno == -2)
            {
                Result = "Chave Inválida";
            }
            else if (retorno == -3)
            {
                Result = "falha no schema XML";
            }
            else if (retorno == -4)
            {
                Result = "XML fora do padrão";
            }
            else if (retorno == -6)
            {
                Result = "Nota já cadastrada na base de dados";
            }
            else if (retorno == -8)
            {
                Result = "Usuário não Autorizado";
            }
            else if (retorno == -9)
            {
                Result = "Usuário não Licenciado";
            }
            else if (retorno == -10)
            {
                Result = "Ambiente não Identificado";
            }
            else if (retorno == -13)
            {
                Result = "Tipo de Documento não identificado";
            }
            else if (retorno == -14)
            {
                Result = "Erro de comunicação com o webservice";
            }
            else if (retorno == -52)
            {
                Result = "Erro na manipulação de arquivos";
            }
            else if (retorno == -99)
            {
                // One code covers three possible parameter problems, so all three lines are
                // returned joined by newlines.
                Result = "O parâmetro de Chave da Empresa esta vazia ou invalida" +
                    "\nO parâmetro de Identificação de PDV esta vazio ou invalido" +
                    "\nParâmetro fora da especificação";
            }
            else if (retorno == -124)
            {
                Result = "Número de série inválido";
            }
            else if (retorno == -125)
            {
                Result = "Número de série inválido para Contingência";
            }
            else if (retorno == -135)
            {
                Result = "NFCe fora do estado necessário para encerrar";
            }
            return Result;
        }
    }
}
