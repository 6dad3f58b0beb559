/*
 * Turns button clicks into calls on bindable ICommand properties and shows or hides the optional
 * buttons according to the printer family. The X, Z, duplicate and void buttons pass a null
 * parameter. The periodic report packs the two picked dates and the full flag into
 * PeriodicReportArgs. The custom report passes the selected list index in CustomReportArgs.
 * Setting PrinterFamily runs a change callback that collapses any controls the family does not
 * support. If a command is left unbound, its button click does nothing.
 */
using Ralsafen.Payment.Data.Entities;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using UI = Wpf.Ui.Controls;

namespace Ralsafen.Pay.Controls;

/// <summary>
/// Логика взаимодействия для WorkControl.xaml
/// </summary>
public partial class WorkControl : UserControl
{
    /// <summary>
    /// Registered with no metadata, so the command is null until a binding or caller sets it, and
    /// its click handler then does nothing.
    /// </summary>
    public static readonly DependencyProperty XReportCommandProperty =
        DependencyProperty.Register("XReportCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand XReportCommand
    {
        get => GetValue(XReportCommandProperty) as ICommand;
        set => SetValue(XReportCommandProperty, value);
    }

    public static readonly DependencyProperty ZReportCommandProperty =
        DependencyProperty.Register("ZReportCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand ZReportCommand
    {
        get => GetValue(ZReportCommandProperty) as ICommand;
        set => SetValue(ZReportCommandProperty, value);
    }

    public static readonly DependencyProperty DuplicateCommandProperty =
        DependencyProperty.Register("DuplicateCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand DuplicateCommand
    {
        get => GetValue(DuplicateCommandProperty) as ICommand;
        set => SetValue(DuplicateCommandProperty, value);
    }

    public static readonly DependencyProperty VoidReceiptCommandProperty =
        DependencyProperty.Register("VoidReceiptCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand VoidReceiptCommand
    {
        get => GetValue(VoidReceiptCommandProperty) as ICommand;
        set => SetValue(VoidReceiptCommandProperty, value);
    }

    public static readonly DependencyProperty PeriodicReportCommandProperty =
        DependencyProperty.Register("PeriodicReportCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand PeriodicReportCommand
    {
        get => GetValue(PeriodicReportCommandProperty) as ICommand;
        set => SetValue(PeriodicReportCommandProperty, value);
    }

    public static readonly DependencyProperty CustomReportCommandProperty =
        DependencyProperty.Register("CustomReportCommand", typeof(ICommand), typeof(WorkControl));

    public ICommand CustomReportCommand
    {
        get => GetValue(CustomReportCommandProperty) as ICommand;
        set => SetValue(CustomReportCommandProperty, value);
    }

    /// <summary>
    /// This is the only property here with a change callback, so only changes to the printer family
    /// refresh button visibility.
    /// </summary>
    public static readonly DependencyProperty PrinterFamilyProperty =
        DependencyProperty.Register("PrinterFamily", typeof(FiscalPrinterFamily), typeof(WorkControl)
            , new PropertyMetadata(PrinterFamily_PropertyChangedCallback));

    public FiscalPrinterFamily PrinterFamily
    {
        get => GetValue(PrinterFamilyProperty) as FiscalPrinterFamily;
        set => SetValue(PrinterFamilyProperty, value);
    }

    public WorkControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WPF calls this static callback for every instance whose PrinterFamily changes, and d is that
    /// instance.
    /// </summary>
    private static void PrinterFamily_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is WorkControl control)
        {
            control.AlignVisibility(e.NewValue as FiscalPrinterFamily);
        }
    }

    /// <summary>
    /// A null family counts as full support and leaves all three areas visible. Otherwise each
    /// capability flag picks Visible or Collapsed, and a collapsed area takes up no layout space.
    /// </summary>
    private void AlignVisibility(FiscalPrinterFamily family)
    {
        VoidCheckButton.Visibility = family == null || family.VoidCheckSupport ? Visibility.Visible : Visibility.Collapsed;
        DuplicateCheckButton.Visibility = family == null || family.DuplicateCheckSupport ? Visibility.Visible : Visibility.Collapsed;
        ExtendedReportsGrid.Visibility = family == null || family.ExtendedReportsSupport ? Visibility.Visible : Visibility.Collapsed;
    }

    private void XReport_Click(object sender, RoutedEventArgs e)
    {
        // The null-conditional call makes a click a no-op when no command is bound.
        XReportCommand?.Execute(null);
    }

    private void ZReport_Click(object sender, RoutedEventArgs e)
    {
        ZReportCommand?.Execute(null);
    }

    private void Duplicate_Click(object sender, RoutedEventArgs e)
    {
        DuplicateCommand?.Execute(null);
    }

    private void Void_Click(object sender, RoutedEventArgs e)
    {
        VoidReceiptCommand?.Execute(null);
    }

    private void Periodic_Click(object sender, RoutedEventArgs e)
    {
        DateTime? from = From.SelectedDate;
        DateTime? to = To.SelectedDate;
        // An unchecked box and an indeterminate box (a null IsChecked) both count as false.
        var isFull = this.IsFull.IsChecked.GetValueOrDefault();

        // Both dates must be picked. If either is empty, the method returns without running the
        // command and gives the user no message.
        if (!from.HasValue || !to.HasValue)
        {
            return;
        }

        PeriodicReportCommand?.Execute(new PeriodicReportArgs(from.Value, to.Value, isFull));
    }

    private void CustomReport_Click(object sender, RoutedEventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected, and that -1 is passed on unchanged to the
        // command.
        int selectedItem = CustomReportSelect.SelectedIndex;
        CustomReportCommand?.Execute(new CustomReportArgs(selectedItem));
    }
}
