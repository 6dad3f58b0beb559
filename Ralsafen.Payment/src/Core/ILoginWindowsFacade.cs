/*
 * Login window facade that adds reading the entered password.
 */
namespace Ralsafen.Payment.Core
{
    public interface ILoginWindowsFacade : IWindowsFacade
    {
        string GetPassword();
    }
}
