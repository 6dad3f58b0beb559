/*
 * Binds the page to the settings view model and runs its load command every time the page loads.
 * The save button runs the save command, then reports the outcome in a snackbar.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Wpf.Ui.Controls;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Pay.Properties;

namespace Ralsafen.Pay.Views;

/// <summary>
/// Interaction logic for SettingsView.xaml
/// </summary>
public partial class SettingsView : Page
{
    public SettingsView()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetRequiredService<SettingsViewModel>();
        Loaded += (_, _) => ((SettingsViewModel)DataContext).LoadCommand.Execute(null);
    }

    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
        {
            return;
        }
        await vm.SaveCommand.ExecuteAsync(null);
        // Read after saving, so validation failures show the error message instead of the success
        // one.
        if (vm.HasErrors)
        {
            await snackbar.ShowAsync(Strings.Error, Strings.ValidationError);
            return;
        }
        await snackbar.ShowAsync(Strings.Success, Strings.SuccessSaved);
    }
}
