// Stand-in for the WPF-UI control library (namespace Wpf.Ui.Controls, XAML namespace
// http://schemas.lepo.co/wpfui/2022/xaml), which no registry serves here: only the members the program
// uses, on plain WPF controls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls;

/// <summary>
/// Empty body: none of the library Button's own members, such as Appearance or Icon, exist here, so
/// it acts exactly as a plain WPF Button.
/// </summary>
public class Button : System.Windows.Controls.Button
{
}

public class TextBox : System.Windows.Controls.TextBox
{
}

public enum InfoBarSeverity
{
    Informational,
    Success,
    Warning,
    Error,
}

/// <summary>
/// A bar with a title and a message, coloured by its severity; shown only while IsOpen is true.
/// </summary>
public class InfoBar : Border
{
    public static readonly DependencyProperty TitleProperty = Register(nameof(Title), typeof(string), null);
    public static readonly DependencyProperty MessageProperty = Register(nameof(Message), typeof(string), null);
    public static readonly DependencyProperty SeverityProperty = Register(nameof(Severity), typeof(InfoBarSeverity), InfoBarSeverity.Informational);
    public static readonly DependencyProperty IsOpenProperty = Register(nameof(IsOpen), typeof(bool), false);

    private readonly TextBlock _title = new() { FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap };

    public InfoBar()
    {
        Padding = new Thickness(8);
        BorderThickness = new Thickness(1);
        Child = new StackPanel { Children = { _title, _message } };
        Update();
    }

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Message { get => (string?)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
    public InfoBarSeverity Severity { get => (InfoBarSeverity)GetValue(SeverityProperty); set => SetValue(SeverityProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

    private static DependencyProperty Register(string name, Type type, object? defaultValue) =>
        DependencyProperty.Register(name, type, typeof(InfoBar), new PropertyMetadata(defaultValue, (d, _) => ((InfoBar)d).Update()));

    private void Update()
    {
        _title.Text = Title;
        _message.Text = Message;
        Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
        (Background, BorderBrush) = Severity switch
        {
            InfoBarSeverity.Success => (Brushes.Honeydew, Brushes.SeaGreen),
            InfoBarSeverity.Warning => (Brushes.LightYellow, Brushes.DarkGoldenrod),
            InfoBarSeverity.Error => (Brushes.MistyRose, Brushes.Firebrick),
            _ => (Brushes.AliceBlue, Brushes.SteelBlue),
        };
    }
}

/// <summary>
/// A warning sign beside a field.
/// </summary>
public class SymbolIcon : TextBlock
{
    public SymbolIcon()
    {
        // The glyph is fixed and no Symbol property exists here, unlike the library's SymbolIcon,
        // which draws the icon chosen by its Symbol property from an icon font.
        Text = "⚠";
        Foreground = Brushes.OrangeRed;
    }
}

/// <summary>
/// A bar that shows a title and a message for a few seconds.
/// </summary>
public class Snackbar : Border
{
    private readonly TextBlock _title = new() { FontWeight = FontWeights.Bold };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap };

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
        VerticalAlignment = VerticalAlignment.Bottom;
        Padding = new Thickness(12);
        Background = Brushes.WhiteSmoke;
        BorderBrush = Brushes.Gray;
        BorderThickness = new Thickness(1);
        Child = new StackPanel { Children = { _title, _message } };
    }

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(3);

    public async Task ShowAsync(string title, string message)
    {
        await Dispatcher.InvokeAsync(() =>
        {
            _title.Text = title;
            _message.Text = message;
            Visibility = Visibility.Visible;
        });
        await Task.Delay(Timeout);
        await Dispatcher.InvokeAsync(() => Visibility = Visibility.Collapsed);
    }
}

/// <summary>
/// A menu entry of NavigationCompact: its Tag names the page, PageType is the page it shows.
/// </summary>
public class NavigationItem : ListBoxItem
{
    public Type? PageType { get; set; }
}

/// <summary>
/// A menu of pages beside the frame that shows the selected one; each page is made once.
/// </summary>
[ContentProperty(nameof(Items))]
public class NavigationCompact : DockPanel
{
    private readonly ListBox _menu = new() { MinWidth = 140 };
    private readonly Frame _frame = new() { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
    private readonly Dictionary<Type, object> _pages = [];

    public NavigationCompact()
    {
        SetDock(_menu, Dock.Left);
        Children.Add(_menu);
        Children.Add(_frame);
        _menu.ItemsSource = Items;
        _menu.SelectionChanged += (_, _) =>
        {
            if (_menu.SelectedItem is NavigationItem { PageType: { } type })
                Show(type);
        };
    }

    public ObservableCollection<NavigationItem> Items { get; } = [];

    public int SelectedPageIndex
    {
        get => _menu.SelectedIndex;
        set => _menu.SelectedIndex = value;
    }

    public bool Navigate(string pageTag) => Select(Items.FirstOrDefault(x => Equals(x.Tag, pageTag)));

    public bool Navigate(Type pageType)
    {
        if (Select(Items.FirstOrDefault(x => x.PageType == pageType)))
            return true;
        Show(pageType);
        return true;
    }

    private bool Select(NavigationItem? item)
    {
        if (item is null)
            return false;
        _menu.SelectedItem = item;
        return true;
    }

    private void Show(Type pageType)
    {
        if (!_pages.TryGetValue(pageType, out var page))
            _pages[pageType] = page = Activator.CreateInstance(pageType)!;
        _frame.Navigate(page);
    }
}
