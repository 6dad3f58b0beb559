/*
 * Shift control for a cashier, with a text box for the cashier's name and one button that starts
 * or stops the shift. CurrentCashier and the text box mirror each other through
 * NameChangedCallback and text_TextChanged. This code reads Started but never sets it. Each change
 * of Started locks or unlocks the name box and, through Clear, reloads the name and the button
 * caption. The button runs StartCommand or StopCommand depending on Started.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsafen.Pay.Properties;

namespace Ralsafen.Pay.Controls;

/// <summary>
/// Interaction logic for CashierControl.xaml
/// </summary>
public partial class CashierControl : UserControl
{
    /// <summary>
    /// Run with a null parameter when the button is clicked while not started; a null command makes
    /// the click do nothing.
    /// </summary>
    public static readonly DependencyProperty StartCommandProperty =
        DependencyProperty.Register(nameof(StartCommand), typeof(ICommand), typeof(CashierControl),
            new PropertyMetadata(default(ICommand)));

    public ICommand? StartCommand
    {
        get { return GetValue(StartCommandProperty) as ICommand; }
        set { SetValue(StartCommandProperty, value); }
    }

    public static readonly DependencyProperty StopCommandProperty =
        DependencyProperty.Register(nameof(StopCommand), typeof(ICommand),
            typeof(CashierControl),
            new PropertyMetadata(default(ICommand)));

    public ICommand? StopCommand
    {
        get { return GetValue(StopCommandProperty) as ICommand; }
        set { SetValue(StopCommandProperty, value); }
    }

    /// <summary>
    /// Each change of the name is copied into the text box, and typing copies it back. The round
    /// trip stops because a dependency property's callback runs only when its value actually
    /// changes.
    /// </summary>
    public static readonly DependencyProperty CurrentCashierProperty =
        DependencyProperty.Register(nameof(CurrentCashier), typeof(string), typeof(CashierControl),
            new PropertyMetadata(default(string), NameChangedCallback));

    public string? CurrentCashier
    {
        get { return GetValue(CurrentCashierProperty) as string; }
        set { SetValue(CurrentCashierProperty, value); }
    }

    /// <summary>
    /// The false default does not run DeviceChangedCallback, so until Started first changes, the
    /// box and button keep the state they were created with.
    /// </summary>
    public static readonly DependencyProperty StartedProperty =
        DependencyProperty.Register(nameof(Started), typeof(bool), typeof(CashierControl),
            new PropertyMetadata(false, DeviceChangedCallback));

    public bool Started
    {
        get { return (bool)GetValue(StartedProperty); }
        set { SetValue(StartedProperty, value); }
    }

    public CashierControl()
    {
        InitializeComponent();

        Unloaded += CashierControl_Unloaded;
    }

    private void CashierControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }


    private static void NameChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CashierControl control)
        {
            control.text.Text = e.NewValue?.ToString() ?? "";
        }
    }

    private static void DeviceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not CashierControl control) return;
        // The name can be edited only while no shift is running: true disables the box and false
        // enables it.
        control.text.IsEnabled = e.NewValue is bool && (bool)e.NewValue == false;
        control.Clear();
    }

    /// <summary>
    /// Reloads the box from CurrentCashier and picks the caption: Stop while started, StartShift
    /// otherwise.
    /// </summary>
    private void Clear()
    {
        text.Text = CurrentCashier;

        if (Started)
        {
            StartButton.Content = Strings.Stop;
        }
        else
        {
            StartButton.Content = Strings.StartShift;
        }
    }

    private void text_TextChanged(object sender, TextChangedEventArgs e)
    {
        CurrentCashier = text.Text;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // The command is chosen from the current state, so the same button toggles the shift.
        if (Started)
        {
            StopCommand?.Execute(null);
        }
        else
        {
            StartCommand?.Execute(null);
        }
    }
}
