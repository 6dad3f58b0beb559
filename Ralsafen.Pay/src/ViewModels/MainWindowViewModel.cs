/*
 * Decides whether the main window shows the home view or the login view. Refresh copies three
 * flags from ApplicationContext. It runs once in the constructor and must be called again to pick
 * up later changes, since nothing here watches the context. A change to any of the three flags
 * re-raises all four derived properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ralsafen.Payment.Core.Application.Context;
using System.Windows;

namespace Ralsafen.Pay.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private readonly ApplicationContext _context;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeVisible))]
    [NotifyPropertyChangedFor(nameof(LoginVisible))]
    [NotifyPropertyChangedFor(nameof(IsHomeEnabled))]
    [NotifyPropertyChangedFor(nameof(IsLoginEnabled))] 
    private bool _isConfigured;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeVisible))]
    [NotifyPropertyChangedFor(nameof(LoginVisible))]
    [NotifyPropertyChangedFor(nameof(IsHomeEnabled))]
    [NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
    private bool _hasDevice;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeVisible))]
    [NotifyPropertyChangedFor(nameof(LoginVisible))]
    [NotifyPropertyChangedFor(nameof(IsHomeEnabled))]
    [NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
    private bool _signed;

    public MainWindowViewModel(ApplicationContext context)
    {
        _context = context;
        Refresh();
    }

    /// <summary>
    /// Home needs all three flags set. Login is its exact complement, so exactly one of the two
    /// views is visible and enabled at any time.
    /// </summary>
    public bool IsHomeEnabled => Signed && HasDevice && IsConfigured;
    public bool IsLoginEnabled => !Signed || !HasDevice || !IsConfigured;
    public Visibility HomeVisible => Signed && HasDevice && IsConfigured ? Visibility.Visible : Visibility.Collapsed;
    public Visibility LoginVisible => Signed && HasDevice && IsConfigured ? Visibility.Collapsed : Visibility.Visible;

    public void Refresh()
    {
       // Each generated setter raises change notifications only when the new value differs from
       // the old one.
       IsConfigured = _context.IsConfigured;
       HasDevice = _context.HasDevices;
       Signed = _context.IsAuthorized;
    }
    
}
