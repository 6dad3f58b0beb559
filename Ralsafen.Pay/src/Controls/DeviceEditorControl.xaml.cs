/*
 * Editor for a device whose form is driven by a DeviceEditViewModel in DataContext. Saving runs
 * the view model's save command and raises Saved with the built device only when validation
 * passes. Choosing a printer family also adjusts the connection type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.Controls;

/// <summary>
/// Carries the device built from the view model after a save that passed validation.
/// </summary>
public class DeviceSavedEventArgs(Device device) : EventArgs
{
    public Device Device { get; } = device;
}

public partial class DeviceEditorControl
{
    public DeviceEditorControl()
    {
        InitializeComponent();
    }

    public event EventHandler<DeviceSavedEventArgs>? Saved;

    /// <summary>
    /// The save is awaited before the error check, so HasErrors and IsInvalid reflect that save;
    /// any failure leaves Saved unraised.
    /// </summary>
    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DeviceEditViewModel vm) return;
        await vm.SaveCommand.ExecuteAsync(null);
        if (vm.HasErrors || vm.IsInvalid) return;
        Saved?.Invoke(this, new DeviceSavedEventArgs(vm.BuildDevice()));
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not DeviceEditViewModel vm) return;
        // The Dalsanor families connect by neither TCP nor COM and force the Drivers connection.
        // Other families leave Drivers for Serial but keep any other choice.
        if (vm.PrinterFamily is { Id: PrinterType.DalsanorEmulator } or { Id: PrinterType.Dalsanor })
        {
            vm.ConnectionType = ConnectionType.Drivers;
            return;
        }

        // For example, moving from Dalsanor (Drivers) to another family switches the connection to
        // Serial, while TCP stays TCP.
        if (vm.ConnectionType == ConnectionType.Drivers) vm.ConnectionType = ConnectionType.Serial;
    }
}
