/*
 * Entry for a service cash operation: the user types an amount and the button passes ValueSum to
 * Command. A positive value is labelled as service in and a negative one as service out.
 * Keystrokes are filtered in Value_PreviewTextInput, and Value_TextChanged re-checks the final
 * text, zeroing the value and clearing the text when it is not a valid amount. Both go through
 * Normalize, which parses the text and stores the number in _value and ValueSum. The _value copy
 * lets the ValueSum callback tell the control's own updates from outside ones.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsafen.Pay.Properties;

namespace Ralsafen.Pay.Controls;

/// <summary>
/// Interaction logic for ServiceReceiptControl.xaml
/// </summary>
public partial class ServiceReceiptControl : UserControl
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ServiceReceiptControl),
            new PropertyMetadata(default(ICommand)));

    /// <summary>
    /// The amount, whose callback writes any outside change into the text box.
    /// </summary>
    public static readonly DependencyProperty ValueSumProperty =
        DependencyProperty.Register(nameof(ValueSum), typeof(double), typeof(ServiceReceiptControl),
            new PropertyMetadata(0d, PropertyChangedCallback));

    /// <summary>
    /// Last number the control itself parsed or received. Normalize sets it before ValueSum, so the
    /// callback sees no difference and leaves the user's text as typed.
    /// </summary>
    private double _value;

    public ServiceReceiptControl()
    {
        InitializeComponent();

        Reset();
    }

    public ICommand? Command
    {
        get { return GetValue(CommandProperty) as ICommand; }
        set { SetValue(CommandProperty, value); }
    }

    public double ValueSum
    {
        get { return (double)GetValue(ValueSumProperty); }
        set { SetValue(ValueSumProperty, value); }
    }

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ServiceReceiptControl)d;

        // Only outside changes rewrite the box, formatted in the invariant culture. Setting
        // ValueSum to 12.5 from a binding shows 12.5, while a typed 12,5 has already put 12.5 in
        // _value and stays as typed.
        if (control._value != (double)e.NewValue)
        {
            control._value = (double)e.NewValue;
            control.Value.Text = ((double)e.NewValue).ToString(CultureInfo.InvariantCulture);
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // The parameter is ValueSum itself, sign included, matching the in or out caption shown.
        Command?.Execute(ValueSum);
    }


    /// <summary>
    /// Picks the caption and label from the sign: zero and above give the service-in texts, and
    /// below zero gives the service-out texts, with the amount formatted through Strings.Culture.
    /// </summary>
    private void Reset(double value = default)
    {
        button.Content = Strings.ServiceIn;
        label.Content = string.Format(Strings.Culture, Strings.ServiceInSum, value);


        if (value < 0)
        {
            label.Content = string.Format(Strings.Culture, Strings.ServiceOutSum, value);
            button.Content = Strings.ServiceOut;
            return;
        }

        label.Content = string.Format(Strings.Culture, Strings.ServiceInSum, value);
        button.Content = Strings.ServiceIn;
    }

    private void Value_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox txt) return;

        // Changes that bypass preview input, such as deletions, are checked here as well; a valid
        // text has already updated ValueSum inside Normalize.
        Normalize(txt.Text, out var invalid);


        if (string.IsNullOrWhiteSpace(txt.Text) || invalid)
        {
            _value = 0;
            ValueSum = _value;
            // A lone minus sign is kept so a negative amount can still be typed, but it counts as
            // zero; any other invalid text is wiped.
            if (invalid && txt.Text != "-")
            {
                txt.Text = "";
            }
        }


        Reset(ValueSum);
    }

    /// <summary>
    /// Optional minus, at least one digit, an optional '.' or ',' and at most two more digits: 12,5
    /// passes, while 12.345 and .5 do not.
    /// </summary>
    [GeneratedRegex(@"^(-?)\d+[.,]?\d{0,2}$")]
    private static partial Regex numberRegex();


    private void Normalize(string fullText, out bool invalid)
    {
        if (numberRegex().IsMatch(fullText) == false)
        {
            invalid = true;
            return;
        }


        // Parsing uses the invariant culture, so '.' (or the ',' the pattern allows) is the decimal
        // point whatever the system locale.
        invalid = !double.TryParse(fullText.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out var dv);

        if (invalid == false)
        {
            _value = dv;
            ValueSum = dv;
        }
    }


    private void Value_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox txt) return;

        // The keystroke is judged on the text it would produce in place of the selection. A valid
        // result already updates ValueSum here.
        var fullText = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength).Insert(txt.SelectionStart, e.Text);

        // A lone minus starts a negative amount; it would fail the pattern, so it is let through
        // without parsing.
        if (fullText == "-")
        {
            e.Handled = false;
            return;
        }


        Normalize(fullText, out var invalid);
        // Handled blocks the keystroke when the resulting text fails, so typing a third decimal
        // digit has no effect.
        e.Handled = invalid;
    }
}
