/*
 * Main window facade that adds opening the configuration view.
 */
namespace Ralsafen.Payment.Core
{
    public interface IMainWindowsFacade : IWindowsFacade
    {
        void OpenConfigurations();
    }
}
