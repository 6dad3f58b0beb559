/*
 * Binds the window to its view models and keeps the menu current. The context's user,
 * configuration and device events each trigger a view-model refresh. The navigator gets the
 * window's frame and shows the home page once the window has loaded. Closing the window undoes the
 * subscriptions and clears the navigator.
 */
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Pay.Services.Navigator;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Payment.Core.Application.Context;

namespace Ralsafen.Pay;

/// <summary>
/// The menu of pages and, beside them, the selected device's events; the menu follows the context's
/// user, configuration and devices.
/// </summary>
public partial class MainWindow : Window
{
    private readonly ApplicationContext _context;
    private readonly MainWindowViewModel _viewModel;
    private readonly RootNavigatorService _navigator;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel = Ioc.Default.GetRequiredService<MainWindowViewModel>();
        NotificationsPanel.DataContext = Ioc.Default.GetRequiredService<NotificationListViewModel>();
        _context = Ioc.Default.GetRequiredService<ApplicationContext>();
        _context.UserChanged += Refresh;
        _context.ConfigurationChanged += Refresh;
        _context.DeviceChanged += Refresh;
        _navigator = Ioc.Default.GetRequiredService<RootNavigatorService>();
        _navigator.Set(Navigation);
        Loaded += (_, _) => _navigator.NavigateHome();
        Closed += (_, _) =>
        {
            // Unsubscribing stops the context from calling Refresh on a closed window and from
            // holding it through these handlers.
            _context.UserChanged -= Refresh;
            _context.ConfigurationChanged -= Refresh;
            _context.DeviceChanged -= Refresh;
            _navigator.Clear();
        };
    }

    /// <summary>
    /// Dispatcher.Invoke runs the refresh on the window's thread, whichever thread raised the
    /// event, and blocks that thread until the refresh finishes.
    /// </summary>
    private void Refresh(object? sender, EventArgs e) => Dispatcher.Invoke(_viewModel.Refresh);
}
