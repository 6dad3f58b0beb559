using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Pay.ViewModels;

namespace Ralsafen.Pay.Views;

/// <summary>
/// The fiscal devices at work: a shift per device, its reports, service receipts and events.
/// </summary>
public partial class WorkView : Page
{
    private readonly HomeViewModel _viewModel;

    public WorkView()
    {
        InitializeComponent();
        DataContext = _viewModel = Ioc.Default.GetRequiredService<HomeViewModel>();
        Loaded += (_, _) => _viewModel.LoadCommand.Execute(null);
    }

    /// <summary>
    /// The device chosen here (or preselected by Load) loads its data.
    /// </summary>
    private void Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
            _viewModel.SelectCommand.Execute(null);
    }
}
