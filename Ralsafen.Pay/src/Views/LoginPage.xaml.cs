/*
 * Chooses which one of four panels to show when the page loads, based on the shared application
 * context: settings, devices, login or welcome, checked in that order. The login button signs in
 * through the login service and stores the result in the context. It switches to the welcome panel
 * only when a user comes back. The other buttons hand off to the root navigator to open the
 * settings, work or devices pages.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Pay.Services.Navigator;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Core.Application.Context;
using System.Windows;
using System.Windows.Controls;

namespace Ralsafen.Pay.Views;

/// <summary>
/// Interaction logic for LoginPage.xaml
/// </summary>
public partial class LoginPage : Page
{
    private Payment.Core.Application.Context.ApplicationContext _context;
    public LoginPage()
    {
        InitializeComponent();
        _context = Ioc.Default.GetRequiredService<ApplicationContext>();
        Loaded += LoginPage_Loaded;
    }

    private void LoginPage_Loaded(object sender, RoutedEventArgs e)
    {
        SetupData();
    }

    private void SetupData()
    {
        // Checked first, so a missing host shows the settings panel even when devices or a user
        // are also absent.
        if (_context?.Configuration?.Host == null)
        {
            IsSettingsNeeded();
            return;
        }

        if (_context is not null && !_context.HasDevices)
        {
            IsDeviceNeeded();
            return;
        }

        // Reached only once a host is set and devices exist, so the login prompt comes last before
        // the welcome panel.
        if (_context!.User == null)
        {
            IsLoginNeeded();
            return;
        }

        ShowWelcome();
    }

    private void ShowWelcome()
    {
        HideAll();
        welcome.Visibility = Visibility.Visible;
    }

    private void IsDeviceNeeded()
    {
        HideAll();
        NeedDevices.Visibility = Visibility.Visible;
    }

    private void IsLoginNeeded()
    {
        HideAll();
        NeedLogin.Visibility = Visibility.Visible;
    }

    private void IsSettingsNeeded()
    {
        HideAll();
        NeedSettings.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Each panel method calls this first, so exactly one panel is visible afterwards.
    /// </summary>
    private void HideAll()
    {
        welcome.Visibility = Visibility.Collapsed;
        NeedLogin.Visibility = Visibility.Collapsed;
        NeedDevices.Visibility = Visibility.Collapsed;
        NeedSettings.Visibility = Visibility.Collapsed;
    }

    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        var user = await Ioc.Default.GetRequiredService<ILoginService>().LoginAsync(true);
        // The result is passed to the context even when it is null.
        _context.SetUser(user);
        // On a null user the current panel stays visible.
        if (user != null)
        {
            ShowWelcome();
        }
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetRequiredService<RootNavigatorService>().NavigateSettings();
    }

    private void Fiscal_printers_Click(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetRequiredService<RootNavigatorService>().NavigateWork();
    }

    private void Devices_Click(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetRequiredService<RootNavigatorService>().NavigateDevices();
    }
}
