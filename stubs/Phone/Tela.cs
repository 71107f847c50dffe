// The phone's screen as text (stand-in for the renderer's drawing): the page on screen with its title, tabs,
// toolbar, visible elements (each with its x:Name or text), list rows and the open dialog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelsaNo.Phone
{
    public sealed partial class Telefone
    {
        static readonly MethodInfo _nomeNoEscopo = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The screen as text.</summary>
        public string Tela() => _looper == null ? "(telefone desligado)" + Environment.NewLine : NaUI(Desenhar);

        string Desenhar()
        {
            var texto = new StringBuilder();
            if (Encerrado || _cadeia.Count == 0)
                return "(app fechado)" + Environment.NewLine;

            var folha = _cadeia[_cadeia.Count - 1];
            var modal = Application.Current.NavigationProxy.ModalStack.Contains(_cadeia[0]);
            var titulada = PaginaComBarra();
            texto.Append("== ").Append(folha.GetType().Name);
            if (titulada != null && !string.IsNullOrEmpty(titulada.Title))
                texto.Append(": ").Append(titulada.Title);
            texto.AppendLine(modal ? " (modal) ==" : " ==");

            foreach (var abas in _cadeia.OfType<TabbedPage>())
                texto.AppendLine("abas: " + string.Join(" | ", abas.Children.Select(p => p == abas.CurrentPage ? "[" + p.Title + "]" : p.Title)));

            if (titulada != null)
            {
                var itens = ItensDaBarra().ToList();
                var primarios = itens.Where(i => i.Order != ToolbarItemOrder.Secondary).Select(DescreverItem).ToList();
                var secundarios = itens.Where(i => i.Order == ToolbarItemOrder.Secondary).Select(DescreverItem).ToList();
                if (primarios.Count > 0)
                    texto.AppendLine("barra: " + string.Join(" | ", primarios));
                if (secundarios.Count > 0)
                    texto.AppendLine("menu: " + string.Join(" | ", secundarios));
                // A page's own title bar content (NavigationPage.TitleView).
                if (NavigationPage.GetTitleView(titulada) is View barraTitulo)
                    DesenharElemento(barraTitulo, "título: ", texto);
            }

            if (folha is ContentPage conteudo && conteudo.Content != null)
            {
                _anonimos = Anonimos(conteudo.Content);
                DesenharElemento(conteudo.Content, "", texto);
            }

            if (_dialogos.Count > 0)
                texto.AppendLine("** " + DescreverDialogo(_dialogos[_dialogos.Count - 1]));
            return texto.ToString();
        }

        // The page whose title the navigation bar shows (the current page of the NavigationPage on screen).
        Page PaginaComBarra()
        {
            for (int i = 0; i < _cadeia.Count - 1; i++)
            {
                if (_cadeia[i] is NavigationPage && NavigationPage.GetHasNavigationBar(_cadeia[i + 1]))
                    return _cadeia[i + 1];
            }
            return null;
        }

        IEnumerable<ToolbarItem> ItensDaBarra() => _cadeia.SelectMany(p => p.ToolbarItems);

        static string DescreverItem(ToolbarItem item)
        {
            var partes = new List<string>();
            var nome = Nome(item);
            if (nome != null)
                partes.Add(nome);
            if (!string.IsNullOrEmpty(item.Text))
                partes.Add(nome != null ? ": " + item.Text : item.Text);
            var icone = Arquivo(item.IconImageSource);
            if (icone != null)
                partes.Add(" (" + icone + ")");
            if (!item.IsEnabled)
                partes.Add(" (desabilitado)");
            return string.Concat(partes).Trim();
        }

        void DesenharElemento(Element elemento, string prefixo, StringBuilder texto)
        {
            if (elemento is VisualElement visual && !visual.IsVisible)
                return;
            var linha = Descrever(elemento, Rotulo(elemento));
            if (linha != null)
                texto.Append(prefixo).AppendLine(linha);

            if (elemento is ListView lista)
            {
                if (lista.HeaderElement != null)
                    DesenharElemento(lista.HeaderElement, prefixo + "  ", texto);
                var celulas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                for (int i = 0; i < celulas.Count; i++)
                    DesenharCelula(celulas[i], prefixo + "  [" + i + "] ", texto);
                if (lista.FooterElement != null)
                    DesenharElemento(lista.FooterElement, prefixo + "  ", texto);
                return;
            }
            if (elemento is Picker || elemento is SearchBar)
                return;
            foreach (var filho in ((IElementController)elemento).LogicalChildren)
                DesenharElemento(filho, prefixo, texto);
        }

        void DesenharCelula(Cell celula, string prefixo, StringBuilder texto)
        {
            switch (celula)
            {
                case ViewCell viewCell when viewCell.View != null:
                    DesenharElemento(viewCell.View, prefixo, texto);
                    break;
                case ImageCell imageCell:
                    texto.Append(prefixo).AppendLine("cell: " + imageCell.Text + " — " + imageCell.Detail + " (" + Arquivo(imageCell.ImageSource) + ")");
                    break;
                case TextCell textCell:
                    texto.Append(prefixo).AppendLine("cell: " + textCell.Text + " — " + textCell.Detail);
                    break;
            }
        }

        static string Descrever(Element elemento, string nome)
        {
            string Linha(string tipo, string valor, string dica = null, string marca = null)
            {
                var m = new List<string>();
                if (marca != null)
                    m.Add(marca);
                if (elemento is VisualElement v && !v.IsEnabled)
                    m.Add("desabilitado");
                if (elemento is View view && Toques(view).Any())
                    m.Add("toque");
                return tipo + (nome != null ? " " + nome : "") + (string.IsNullOrEmpty(dica) ? "" : " [" + dica + "]") + (m.Count > 0 ? " (" + string.Join(", ", m) + ")" : "") + ": " + valor;
            }

            switch (elemento)
            {
                case Label label:
                    var textoLabel = TextoDoLabel(label);
                    if (string.IsNullOrEmpty(textoLabel) && nome == null && !Toques(label).Any())
                        return null;
                    return Linha("label", textoLabel);
                case Button button:
                    return Linha("button", button.Text);
                case ImageButton imageButton:
                    return Linha("imagebutton", Arquivo(imageButton.Source));
                case Entry entry:
                    return Linha("entry", entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text,
                        entry.Placeholder, entry.IsPassword ? "senha" : null);
                case Editor editor:
                    return Linha("editor", editor.Text, editor.Placeholder);
                case SearchBar searchBar:
                    return Linha("search", searchBar.Text, searchBar.Placeholder);
                case Switch @switch:
                    return Linha("switch", @switch.IsToggled ? "ligado" : "desligado");
                case CheckBox checkBox:
                    return Linha("checkbox", checkBox.IsChecked ? "[x]" : "[ ]");
                case Picker picker:
                    // The picker's options are written out beside its value, though on a device
                    // they show only once the picker is opened.
                    return Linha("picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "",
                        picker.Title) + "  {" + string.Join(" | ", picker.Items) + "}";
                case DatePicker datePicker:
                    return Linha("date", datePicker.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                case TimePicker timePicker:
                    return Linha("time", DateTime.Today.Add(timePicker.Time).ToString("HH:mm", CultureInfo.InvariantCulture));
                case Image image:
                    // An image with neither an x:Name nor a tap gesture is left out of the text,
                    // though on a device every visible image is drawn.
                    return Toques(image).Any() || nome != null ? Linha("image", Arquivo(image.Source)) : null;
                case ActivityIndicator indicador:
                    return indicador.IsRunning ? Linha("carregando", "...") : null;
                case ListView lista:
                    var quantidade = ((ITemplatedItemsView<Cell>)lista).TemplatedItems.Count;
                    return Linha("list", quantidade + " linha(s)", null, lista.IsRefreshing ? "atualizando" : null);
                default:
                    return null;
            }
        }

        internal static string TextoDoLabel(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        internal static IEnumerable<TapGestureRecognizer> Toques(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1);

        internal static string Arquivo(ImageSource fonte)
        {
            switch (fonte)
            {
                case FileImageSource arquivo: return arquivo.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return null;
                default: return fonte.GetType().Name;
            }
        }

        // Controls a finger can use but that have no x:Name get a number on screen (#1, #2 ...) to be named by.
        List<Element> _anonimos = new List<Element>();

        static List<Element> Anonimos(Element raiz) =>
            Visiveis(raiz).Where(e => Nome(e) == null && (e is InputView || e is Switch || e is CheckBox || e is Picker
                || e is DatePicker || e is TimePicker || e is Button || e is ImageButton)).ToList();

        string Rotulo(Element elemento)
        {
            var nome = Nome(elemento);
            int indice = nome == null ? _anonimos.IndexOf(elemento) : -1;
            return indice >= 0 ? "#" + (indice + 1) : nome;
        }

        internal static string Nome(Element elemento)
        {
            for (Element e = elemento; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope escopo)
                {
                    var nome = (string)_nomeNoEscopo.Invoke(escopo, new object[] { elemento });
                    if (nome != null)
                        return nome;
                }
            }
            return null;
        }

        static string DescreverDialogo(object argumentos)
        {
            switch (argumentos)
            {
                case AlertArguments alerta:
                    return "alerta: " + alerta.Title + " — " + alerta.Message + " [" + string.Join(" | ", new[] { alerta.Accept, alerta.Cancel }.Where(b => b != null)) + "]";
                case ActionSheetArguments opcoes:
                    var botoes = opcoes.Buttons.Concat(new[] { opcoes.Destruction, opcoes.Cancel }).Where(b => b != null);
                    return "opções: " + opcoes.Title + " [" + string.Join(" | ", botoes) + "]";
                case PromptArguments pergunta:
                    return "pergunta: " + pergunta.Title + " — " + pergunta.Message + (string.IsNullOrEmpty(pergunta.Placeholder) ? "" : " (" + pergunta.Placeholder + ")")
                        + " [" + pergunta.Accept + " | " + pergunta.Cancel + "]";
                default:
                    return argumentos.ToString();
            }
        }

        void NovoDialogo(object argumentos)
        {
            _dialogos.Add(argumentos);
            Escrever("[" + DescreverDialogo(argumentos) + "]");
        }
    }
}
