using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.Views;

/// <summary>
/// The stored receipts and reports, a page at a time, of every fiscal device or of one.
/// </summary>
public partial class HistoryView : Page
{
    private readonly HistoryViewModel _viewModel;

    public HistoryView()
    {
        InitializeComponent();
        DataContext = _viewModel = Ioc.Default.GetRequiredService<HistoryViewModel>();
        Loaded += (_, _) => _viewModel.InitCommand.Execute(null);
    }

    private void DeviceFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DeviceFilter.SelectedItem is Device device && device != _viewModel.SelectedDevice)
            _viewModel.SelectCommand.Execute(device);
    }
}
