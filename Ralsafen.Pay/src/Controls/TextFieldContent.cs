/*
 * Content control carrying a header and a text value as dependency properties, both null by
 * default, for templates and bindings to display; it adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsafen.Pay.Controls;

public class TextFieldContent : ContentControl
{
    public static readonly DependencyProperty HeaderTextProperty =
        DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(TextFieldContent),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextFieldContent), new PropertyMetadata(null));

    public string HeaderText
    {
        get { return (string)GetValue(HeaderTextProperty); }
        set { SetValue(HeaderTextProperty, value); }
    }

    public string? Text
    {
        get { return (string?)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }
}
