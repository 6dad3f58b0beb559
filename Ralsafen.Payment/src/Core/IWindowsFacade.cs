/*
 * Base window facade that closes a window with a boolean result.
 */
namespace Ralsafen.Payment.Core
{
    public interface IWindowsFacade
    {
        void Close(bool result);
    }
}
