/*
 * Operation codes for checks; the values are explicit, not sequential, so new members must not
 * shift existing numbers.
 */
namespace Ralsafen.Dalsanor.Models.Requests
{
    public enum DalsanorChecktype
    {
        Sale = 1,
        XReport = 12,
        ZReport = 13,
        ShiftStatus = 14,
        OpenShift = 15,

        Login = 40,

        GetInfo = 41,

        Return = 100
    }
}
