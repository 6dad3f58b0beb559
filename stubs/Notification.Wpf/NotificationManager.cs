// Stand-in for the Notification.Wpf toast library, which no registry serves here: only the members the
// program calls, on plain WPF. A notice is a small window in the screen's corner; the progress notice
// shows its text and progress until it is disposed and can be cancelled by the user.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Notification.Wpf.Classes;

namespace Notification.Wpf
{
    public enum NotificationType
    {
        None,
        Information,
        Success,
        Warning,
        Error,
    }

    public interface INotificationManager
    {
        void Show(string message, NotificationType type);

        NotifierProgress<(double? Value, string Text, string Detail, bool? IsErrorState)> ShowProgressBar(
            string title, bool showClose, bool showBadge, string customBadgeContent, bool systemBackdrop, int priority,
            string text, bool isIndeterminate, bool canCancel, object? logo, object? foreground, object? background,
            object? customContent, object? titleSettings, object? textSettings, bool focus);
    }

    /// <summary>
    /// Shows its notices on the given dispatcher, or the application's; without an application
    /// nothing is shown.
    /// </summary>
    public class NotificationManager(Dispatcher? dispatcher = null) : INotificationManager
    {
        private Dispatcher? Dispatcher => dispatcher ?? Application.Current?.Dispatcher;

        public void Show(string message, NotificationType type)
        {
            Dispatcher?.InvokeAsync(() =>
            {
                // Only Error gets its own background, and None, Information, Success and Warning
                // all look the same, whereas Notification.Wpf gives each type its own look.
                var window = Corner(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) }, type == NotificationType.Error ? Brushes.MistyRose : Brushes.Honeydew);
                window.Show();
                new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, (s, _) => { ((DispatcherTimer)s!).Stop(); window.Close(); }, window.Dispatcher).Start();
            });
        }

        /// <summary>
        /// Only title, text, isIndeterminate, canCancel, showClose and focus are used. The badge,
        /// backdrop, priority, logo, colours, custom content and text settings are ignored, unlike
        /// Notification.Wpf, which uses them to style the notice.
        /// </summary>
        public NotifierProgress<(double? Value, string Text, string Detail, bool? IsErrorState)> ShowProgressBar(
            string title, bool showClose, bool showBadge, string customBadgeContent, bool systemBackdrop, int priority,
            string text, bool isIndeterminate, bool canCancel, object? logo, object? foreground, object? background,
            object? customContent, object? titleSettings, object? textSettings, bool focus)
        {
            var progress = new NotifierProgress<(double? Value, string Text, string Detail, bool? IsErrorState)>();
            var ui = Dispatcher;
            if (ui is null)
                return progress;

            ui.Invoke(() =>
            {
                var textBlock = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
                var detail = new TextBlock { TextWrapping = TextWrapping.Wrap };
                var bar = new ProgressBar { Height = 8, Minimum = 0, Maximum = 100, IsIndeterminate = isIndeterminate, Margin = new Thickness(0, 6, 0, 6) };
                var panel = new StackPanel { Margin = new Thickness(12), Children = { new TextBlock { Text = title, FontWeight = FontWeights.Bold }, textBlock, bar, detail } };
                if (canCancel || showClose)
                {
                    var cancel = new Button { Content = "✕", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 2, 8, 2) };
                    cancel.Click += (_, _) => progress.CancelByUser();
                    panel.Children.Add(cancel);
                }
                var window = Corner(panel, Brushes.White);
                if (focus)
                    window.Activated += (_, _) => window.Topmost = true;
                window.Show();
                progress.Attach(
                    value => ui.InvokeAsync(() =>
                    {
                        bar.Value = value.Value ?? bar.Value;
                        textBlock.Text = value.Text;
                        detail.Text = value.Detail;
                        detail.Foreground = value.IsErrorState == true ? Brushes.Firebrick : Brushes.Black;
                    }),
                    () => ui.InvokeAsync(window.Close));
            });
            return progress;
        }

        private static Window Corner(UIElement content, Brush background)
        {
            var area = SystemParameters.WorkArea;
            return new Window
            {
                Content = content,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Background = background,
                Left = area.Right - 340,
                Top = area.Bottom - 200,
            };
        }
    }
}

namespace Notification.Wpf.Classes
{
    /// <summary>
    /// A shown progress notice: Report updates it, Cancel is cancelled when the user closes it,
    /// Dispose closes it.
    /// </summary>
    public sealed class NotifierProgress<T> : IProgress<T>, IDisposable
    {
        private readonly CancellationTokenSource _cancel = new();
        private Action<T>? _report;
        private Action? _close;

        public CancellationToken Cancel => _cancel.Token;

        internal void Attach(Action<T> report, Action close)
        {
            _report = report;
            _close = close;
        }

        internal void CancelByUser() => _cancel.Cancel();

        public void Report(T value) => _report?.Invoke(value);

        public void Dispose() => _close?.Invoke();
    }
}
