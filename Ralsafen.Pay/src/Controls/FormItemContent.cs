/*
 * Form field wrapper that shows a validation message beside its content. It follows the
 * INotifyDataErrorInfo errors of its DataContext for the property named by PropertyName. It
 * subscribes to ErrorsChanged on each new context and unsubscribes from the previous one. Each
 * refresh takes the first ValidationResult for that name and writes it into the templated ErrorBox
 * and ErrorIcon. Until OnApplyTemplate has found those parts, refreshes change nothing visible.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralsafen.Pay.Properties;
using Wpf.Ui.Controls;

namespace Ralsafen.Pay.Controls;

[TemplatePart(Name = "Input")]
[TemplatePart(Name = "ErrorIcon", Type = typeof(SymbolIcon))]
[TemplatePart(Name = "ErrorBox", Type = typeof(TextBlock))]
public class FormItemContent : ContentControl
{
    public static readonly DependencyProperty HeaderTextProperty =
        DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(FormItemContent),
            new PropertyMetadata(null));

    public static readonly DependencyProperty PropertyNameProperty =
        DependencyProperty.Register(nameof(PropertyName), typeof(string), typeof(FormItemContent),
            new PropertyMetadata(PropertyNameProperty, OnPropertyNamePropertyChanged));

    /// <summary>
    /// Content found inside the Input presenter when the template is applied.
    /// </summary>
    private Control? _control;

    private TextBlock? _errorBlock;

    /// <summary>
    /// Context currently subscribed to, kept so its handler can be removed when DataContext
    /// changes.
    /// </summary>
    private INotifyDataErrorInfo? _oldDataContext;
    private SymbolIcon? _symbolIcon;

    public FormItemContent()
    {
        DataContextChanged += FormItemContent_DataContextChanged;
    }

    private void FormItemContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old context's subscription is removed, so a replaced context no longer updates this
        // field, and the new context's errors are shown.
        RefreshErrors();
        if (_oldDataContext != null) _oldDataContext.ErrorsChanged -= DataContext_ErrorsChanged;

        // A context without error support gets no subscription, and RefreshErrors has already
        // cleared the message for it.
        if (e.NewValue is INotifyDataErrorInfo notify)
        {
            _oldDataContext = notify;
            _oldDataContext.ErrorsChanged += DataContext_ErrorsChanged;
        }
    }

    private void DataContext_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
    {
        RefreshErrors();
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The template must supply Input as a ContentPresenter and the error parts as TextBlock
        // and SymbolIcon, or these casts throw.
        var input = (ContentPresenter)GetTemplateChild("Input");
        _errorBlock = (TextBlock)GetTemplateChild("ErrorBox");
        _symbolIcon = (SymbolIcon)GetTemplateChild("ErrorIcon");


        _control = input.Content as Control;
    }

    public string HeaderText
    {
        get { return (string)GetValue(HeaderTextProperty); }
        set { SetValue(HeaderTextProperty, value); }
    }

    public string PropertyName
    {
        get { return (string)GetValue(PropertyNameProperty); }
        set { SetValue(PropertyNameProperty, value); }
    }


    private static void OnPropertyNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        // Only a non-empty new name triggers a refresh; setting it to null or empty leaves the
        // current message as it is.
        if (args.NewValue is string { Length: > 0 }) ((FormItemContent)sender).RefreshErrors();
    }

    /// <summary>
    /// Errors for the field come from GetErrors(PropertyName); with no name or no
    /// INotifyDataErrorInfo context the message is cleared.
    /// </summary>
    private void RefreshErrors()
    {
        var name = PropertyName;
        if (name is not null && DataContext is INotifyDataErrorInfo notify)
        {
            var errors = notify.GetErrors(name);
            // Only ValidationResult entries count: if the context reports errors as plain strings,
            // for example, none match and the field shows no error.
            var rez = errors.OfType<ValidationResult>().FirstOrDefault();
            SetError(rez);
        }

        else
        {
            SetError(null);
        }
    }

    /// <summary>
    /// Null hides and empties the text block and hides the icon. A result shows both, using the
    /// generic ValidationError text when the result carries no message. Parts not yet found are
    /// skipped.
    /// </summary>
    private void SetError(ValidationResult? error)
    {
        if (_errorBlock != null)
            if (error is null)
            {
                _errorBlock.Visibility = Visibility.Collapsed;
                _errorBlock.Text = "";
            }
            else
            {
                _errorBlock.Visibility = Visibility.Visible;
                _errorBlock.Text = error.ErrorMessage ?? Strings.ValidationError;
            }

        if (_symbolIcon is not null) _symbolIcon.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
    }
}
