// The phone's touch screen and keys as typed commands (stand-in for the user's fingers): tap, type, pick,
// toggle, select, pull, back, answer, dismiss, wait, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelsaNo.Phone
{
    public sealed partial class Telefone
    {
        public const string Ajuda =
            "comandos: tap <nome|texto> | tap <linha>:<nome|texto> | tap <lista>:<linha>:<nome|texto> | type [<linha>:]<nome> <texto> | " +
            "pick <nome> <item> | toggle <nome> | select [<lista>] <linha> | pull [<lista>] | back | answer [<botão|texto>] | " +
            "dismiss | wait <segundos> | show | quit";

        /// <summary>
        /// Runs one typed command, waits until the app settles, and returns what the phone showed: the lines
        /// since the last command (alerts, toasts, loading) and then the screen.
        /// </summary>
        public string Executar(string comando)
        {
            var linha = (comando ?? "").Trim();
            int espaco = linha.IndexOf(' ');
            var verbo = (espaco < 0 ? linha : linha.Substring(0, espaco)).ToLowerInvariant();
            var resto = espaco < 0 ? "" : linha.Substring(espaco + 1).Trim();
            string erro = null;

            if (Encerrado && verbo != "show" && verbo != "quit")
                return TirarPendentes() + "(app fechado)" + Environment.NewLine;

            switch (verbo)
            {
                case "":
                case "show":
                    break;
                case "wait":
                    double segundos = resto.Length == 0 ? 1 : double.Parse(resto.Replace(',', '.'), CultureInfo.InvariantCulture);
                    Thread.Sleep(TimeSpan.FromSeconds(segundos));
                    EsperarCalmaria();
                    break;
                case "quit":
                    Encerrar();
                    return TirarPendentes() + "(telefone desligado)" + Environment.NewLine;
                default:
                    erro = NaUI(() => NaTela(verbo, resto));
                    EsperarCalmaria();
                    break;
            }
            var saida = TirarPendentes();
            if (erro != null)
                saida += "(" + erro + ")" + Environment.NewLine;
            return saida + Tela();
        }

        // Runs on the UI loop. Returns why nothing happened, or null.
        string NaTela(string verbo, string resto)
        {
            if (_dialogos.Count > 0 && verbo != "answer" && verbo != "dismiss" && verbo != "back")
                return "há um diálogo aberto: answer <botão> ou dismiss";
            switch (verbo)
            {
                case "tap": return Tocar(resto);
                case "type": return Digitar(resto);
                case "pick": return Escolher(resto);
                case "toggle": return Alternar(resto);
                case "select": return Selecionar(resto);
                case "pull": return Puxar(resto);
                case "back": return Voltar();
                case "answer": return Responder(resto);
                case "dismiss": return Dispensar();
                default: return "comando desconhecido. " + Ajuda;
            }
        }

        string Tocar(string alvo)
        {
            if (string.IsNullOrEmpty(alvo))
                return "tap <nome|texto>";

            var partes = alvo.Split(':');
            if (partes.Length >= 2 && int.TryParse(partes[partes.Length - 2], out int linha))
            {
                var lista = Lista(partes.Length > 2 ? partes[0] : null);
                if (lista == null)
                    return "lista não encontrada";
                var celula = Celula(lista, linha);
                if (celula == null)
                    return "linha " + linha + " não existe";
                var dentro = (celula as ViewCell)?.View;
                var elemento = dentro == null ? null : Procurar(dentro, partes[partes.Length - 1]);
                return elemento == null ? "'" + partes[partes.Length - 1] + "' não está na linha " + linha : Acionar(elemento);
            }

            foreach (var item in ItensDaBarra().ToList())
            {
                // A secondary toolbar item is tapped here directly by its name, text or icon,
                // while on a device it is reached only after opening the overflow menu.
                if (Igual(Nome(item), alvo) || Igual(item.Text, alvo) || IgualArquivo(Arquivo(item.IconImageSource), alvo))
                {
                    if (!item.IsEnabled)
                        return alvo + " está desabilitado";
                    ((IMenuItemController)item).Activate();
                    return null;
                }
            }

            foreach (var abas in _cadeia.OfType<TabbedPage>().ToList())
            {
                var aba = abas.Children.FirstOrDefault(p => Igual(p.Title, alvo));
                if (aba != null)
                {
                    abas.CurrentPage = aba;
                    return null;
                }
            }

            var raiz = Conteudo();
            var achado = raiz == null ? null : Procurar(raiz, alvo);
            return achado == null ? "'" + alvo + "' não está na tela" : Acionar(achado);
        }

        string Acionar(Element elemento)
        {
            if (elemento is VisualElement visual && !visual.IsEnabled)
                return "está desabilitado";
            switch (elemento)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return null;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    return null;
                case Switch @switch:
                    @switch.IsToggled = !@switch.IsToggled;
                    return null;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    return null;
                case SearchBar searchBar:
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    return null;
            }
            // A touch goes to the nearest element, itself or a container, that has a tap gesture.
            for (var e = elemento; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
            {
                if (e is View view && Toques(view).Any())
                {
                    foreach (var toque in Toques(view).ToList())
                        toque.SendTapped(view);
                    return null;
                }
            }
            return "nada acontece ao tocar";
        }

        string Digitar(string resto)
        {
            SepararNome(resto, out var nome, out var valor);
            Element raiz = Conteudo();
            // <linha>:<nome> or <lista>:<linha>:<nome>: a field inside a list row.
            var partes = nome.Split(':');
            if (partes.Length >= 2 && int.TryParse(partes[partes.Length - 2], out int linha))
            {
                var lista = Lista(partes.Length > 2 ? partes[0] : null);
                raiz = lista == null ? null : (Celula(lista, linha) as ViewCell)?.View;
                if (raiz == null)
                    return "linha " + linha + " não existe";
                nome = partes[partes.Length - 1];
            }
            var campo = raiz == null ? null : Visiveis(raiz).OfType<InputView>()
                .FirstOrDefault(v => Igual(Rotulo(v), nome) || Igual((v as Entry)?.Placeholder ?? (v as Editor)?.Placeholder ?? (v as SearchBar)?.Placeholder, nome));
            if (campo == null)
                return "campo '" + nome + "' não está na tela";
            if (!campo.IsEnabled || campo.IsReadOnly)
                return "campo '" + nome + "' não aceita texto";
            if (campo.MaxLength >= 0 && valor.Length > campo.MaxLength)
                valor = valor.Substring(0, campo.MaxLength);
            // The whole text is set in one step and Completed is then always raised, unlike a real
            // keyboard, where Text changes once per keystroke and Completed fires only when the
            // user presses the action key.
            campo.Text = valor;
            // The keyboard's action key ends the typing: an Entry's Completed.
            (campo as Entry)?.SendCompleted();
            return null;
        }

        string Escolher(string resto)
        {
            SepararNome(resto, out var nome, out var valor);
            var raiz = Conteudo();
            var elemento = raiz == null ? null : Visiveis(raiz).FirstOrDefault(v => (v is Picker || v is DatePicker || v is TimePicker)
                && (Igual(Rotulo(v), nome) || Igual((v as Picker)?.Title, nome)));
            switch (elemento)
            {
                case Picker picker:
                    if (!picker.IsEnabled)
                        return nome + " está desabilitado";
                    int indice = picker.Items.ToList().FindIndex(i => Igual(i, valor));
                    if (indice < 0)
                        return "'" + valor + "' não está entre as opções: " + string.Join(" | ", picker.Items);
                    picker.SelectedIndex = indice;
                    return null;
                case DatePicker datePicker:
                    if (!DateTime.TryParseExact(valor, new[] { "dd/MM/yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
                        return "data em dd/MM/aaaa";
                    datePicker.Date = data;
                    return null;
                case TimePicker timePicker:
                    if (!TimeSpan.TryParseExact(valor, "hh\\:mm", CultureInfo.InvariantCulture, out var hora))
                        return "hora em HH:mm";
                    timePicker.Time = hora;
                    return null;
                default:
                    return "seletor '" + nome + "' não está na tela";
            }
        }

        string Alternar(string nome)
        {
            var raiz = Conteudo();
            var elemento = raiz == null ? null : Visiveis(raiz).FirstOrDefault(v => (v is Switch || v is CheckBox) && Igual(Rotulo(v), nome));
            if (elemento == null)
                return "'" + nome + "' não está na tela";
            return Acionar(elemento);
        }

        string Selecionar(string resto)
        {
            var partes = resto.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0 || !int.TryParse(partes[partes.Length - 1], out int linha))
                return "select [<lista>] <linha>";
            var lista = Lista(partes.Length > 1 ? partes[0] : null);
            if (lista == null)
                return "lista não encontrada";
            var celula = Celula(lista, linha);
            if (celula == null)
                return "linha " + linha + " não existe";
            if (!lista.IsEnabled || !celula.IsEnabled)
                return "a lista está desabilitada";
            lista.NotifyRowTapped(linha, celula);
            return null;
        }

        string Puxar(string nome)
        {
            var lista = Lista(string.IsNullOrEmpty(nome) ? null : nome);
            if (lista == null)
                return "lista não encontrada";
            if (!lista.IsPullToRefreshEnabled || !lista.RefreshAllowed)
                return "a lista não atualiza ao puxar";
            ((IListViewController)lista).SendRefreshing();
            return null;
        }

        string Voltar()
        {
            if (_dialogos.Count > 0)
                return Dispensar();
            _atividade.OnBackPressed();
            if (_atividade.IsFinishing)
            {
                FecharAtividade();
                Escrever("[app fechado]");
            }
            return null;
        }

        string Responder(string resposta)
        {
            if (_dialogos.Count == 0)
                return "nenhum diálogo aberto";
            var dialogo = _dialogos[_dialogos.Count - 1];
            switch (dialogo)
            {
                case AlertArguments alerta:
                    if (resposta.Length == 0 && alerta.Accept == null)
                        resposta = alerta.Cancel;
                    if (alerta.Accept != null && Igual(alerta.Accept, resposta))
                        Fechar(dialogo, () => alerta.SetResult(true), alerta.Accept);
                    else if (Igual(alerta.Cancel, resposta))
                        Fechar(dialogo, () => alerta.SetResult(false), alerta.Cancel);
                    else
                        return "responda " + string.Join(" ou ", new[] { alerta.Accept, alerta.Cancel }.Where(b => b != null));
                    return null;
                case ActionSheetArguments opcoes:
                    var botao = opcoes.Buttons.Concat(new[] { opcoes.Destruction, opcoes.Cancel }).FirstOrDefault(b => b != null && Igual(b, resposta));
                    if (botao == null)
                        return "responda uma das opções";
                    Fechar(dialogo, () => opcoes.SetResult(botao), botao);
                    return null;
                case PromptArguments pergunta:
                    var texto = pergunta.MaxLength >= 0 && resposta.Length > pergunta.MaxLength ? resposta.Substring(0, pergunta.MaxLength) : resposta;
                    Fechar(dialogo, () => pergunta.SetResult(texto), texto);
                    return null;
            }
            return null;
        }

        string Dispensar()
        {
            if (_dialogos.Count == 0)
                return "nenhum diálogo aberto";
            var dialogo = _dialogos[_dialogos.Count - 1];
            switch (dialogo)
            {
                case AlertArguments alerta:
                    Fechar(dialogo, () => alerta.SetResult(false), alerta.Cancel);
                    break;
                case ActionSheetArguments opcoes:
                    Fechar(dialogo, () => opcoes.SetResult(opcoes.Cancel), opcoes.Cancel);
                    break;
                case PromptArguments pergunta:
                    Fechar(dialogo, () => pergunta.SetResult(null), pergunta.Cancel);
                    break;
            }
            return null;
        }

        void Fechar(object dialogo, Action responder, string resposta)
        {
            _dialogos.Remove(dialogo);
            Escrever("[resposta] " + resposta);
            responder();
        }

        Element Conteudo()
        {
            var raiz = (PaginaAtual as ContentPage)?.Content;
            _anonimos = raiz == null ? new List<Element>() : Anonimos(raiz);
            return raiz;
        }

        ListView Lista(string nome)
        {
            var raiz = Conteudo();
            if (raiz == null)
                return null;
            var listas = Visiveis(raiz).OfType<ListView>().ToList();
            return nome == null ? listas.FirstOrDefault() : listas.FirstOrDefault(l => Igual(Nome(l), nome));
        }

        static Cell Celula(ListView lista, int linha)
        {
            var celulas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            return linha >= 0 && linha < celulas.Count ? celulas[linha] : null;
        }

        // The visible elements under a root, in screen order (list rows are not included).
        static IEnumerable<Element> Visiveis(Element raiz)
        {
            if (raiz is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return raiz;
            if (raiz is ListView)
                yield break;
            foreach (var filho in ((IElementController)raiz).LogicalChildren)
                foreach (var e in Visiveis(filho))
                    yield return e;
        }

        // Finds an element by x:Name first, then by what it shows (text or image file).
        Element Procurar(Element raiz, string alvo)
        {
            var visiveis = Visiveis(raiz).ToList();
            return visiveis.FirstOrDefault(e => Igual(Rotulo(e), alvo))
                ?? visiveis.FirstOrDefault(e => Igual(TextoVisivel(e), alvo))
                ?? visiveis.FirstOrDefault(e => IgualArquivo(ArquivoVisivel(e), alvo));
        }

        static string TextoVisivel(Element e)
        {
            switch (e)
            {
                case Button b: return b.Text;
                case Label l: return TextoDoLabel(l);
                default: return null;
            }
        }

        static string ArquivoVisivel(Element e)
        {
            switch (e)
            {
                case Image i: return Arquivo(i.Source);
                case ImageButton b: return Arquivo(b.Source);
                case Button b: return Arquivo(b.ImageSource);
                default: return null;
            }
        }

        static void SepararNome(string resto, out string nome, out string valor)
        {
            int espaco = resto.IndexOf(' ');
            nome = espaco < 0 ? resto : resto.Substring(0, espaco);
            valor = espaco < 0 ? "" : resto.Substring(espaco + 1);
        }

        static bool Igual(string a, string b) =>
            a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool IgualArquivo(string arquivo, string alvo)
        {
            if (arquivo == null || alvo == null)
                return false;
            string SemPng(string s) => s.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? s.Substring(0, s.Length - 4) : s;
            return Igual(SemPng(arquivo), SemPng(alvo));
        }
    }
}
