/*
 * Holds the current NavigationCompact control, which is set and cleared at runtime. Navigation
 * requests return false while no control is present. Each Navigate reads the field once into a
 * local, so a concurrent Clear cannot null it between the check and the call.
 */
using System.Threading;
using Wpf.Ui.Controls;

namespace Ralsafen.Pay.Services.Navigator;
/// <summary>
/// Root Navigation Service designed to navigate within the Application.
/// </summary>
public class RootNavigatorService
{
    private NavigationCompact? _navigation;

    public RootNavigatorService()
    {
        // Do Nothing.
    }

    public void Set(NavigationCompact navigation)
    {
        Interlocked.Exchange(ref _navigation, navigation);
    }

    public bool NavigateHome() => Navigate("Home");

    public bool NavigateSettings() => Navigate("Settings");

    public bool NavigateDevices() => Navigate("Devices");

    public bool NavigateWork() => Navigate("Work");
    /// <summary>
    /// This page is addressed by the tag "History".
    /// </summary>
    public bool NavigateReports() => Navigate("History");

    public bool Navigate(string pageTag)
    {
        var local = _navigation;
        return local is not null && local.Navigate(pageTag);
    }

    /// <summary>
    /// The index is not validated here, so once a control is set this returns true for any index.
    /// </summary>
    public bool Navigate(int pageIndex)
    {
        var local = _navigation;
        if (local is null)
        {
            return false;
        }

        local.SelectedPageIndex = pageIndex;
        return true;
    }

    public bool Navigate(Type page)
    {
        var local = _navigation;
        return local is not null && local.Navigate(page);
    }

    public void Clear()
    {
        Interlocked.Exchange(ref _navigation, null);
    }
}
