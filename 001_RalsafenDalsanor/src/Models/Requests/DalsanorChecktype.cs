namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// Values are written as integers, so the explicit numbers, gaps included, must stay as they
    /// are.
    /// </summary>
    public enum DalsanorChecktype
    {
        Sell = 1,        // Приход
        Refund = 2,      // Возврат
        DoSell = 3,      // Продажа
        DoRefund = 4,     // Возврат прихода
        NarrowDoSell = 9,      // Узаланган продажа
        NarrowDoRefund = 10,     // Узаланган Возврат прихода
        NarrowDoCredit = 25,    // Узаланган Кредит
        NarrowSell = 22,      // Узаланган Приход
        NarrowRefund = 23,      // Узаланган Возврат
        NarrowCredit = 24,      // Узаланган Кредит
    }
}
