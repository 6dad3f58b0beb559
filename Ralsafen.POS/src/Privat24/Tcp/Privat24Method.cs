namespace Ralsafen.POS.Privat24.Tcp;

/// <summary>
/// Определяет вид операции, выполняемой экземпляром
/// терминала.
/// </summary>
public enum Privat24Method
{
    /// <summary>
    /// Выполнение тестового запроса к терминалу
    /// </summary>
    PingDevice,
    /// <summary>
    /// Выполнение сервисной операции.
    /// </summary>
    ServiceMessage,
    /// <summary>
    /// Выполнение операции продажи
    /// </summary>
    Purchase,
    /// <summary>
    /// Выполнение операции возврата
    /// </summary>
    Refund,
    /// <summary>
    /// Выполнение операции дополнительного снятия средств
    /// </summary>
    Withdrawal,
    /// <summary>
    /// Выполнение операции частичного снятия средств
    /// </summary>
    WithdrawalPartly,
    /// <summary>
    /// Выполнение операции проверки связи с устройством
    /// </summary>
    CheckConnection,
    /// <summary>
    /// Выполнение операции чтения карты банка (платежная карта)
    /// </summary>
    ReadCardBank,
    /// <summary>
    /// Выполнение операции получения информации по устройству
    /// </summary>
    GetTerminalInfo,
    /// <summary>
    /// Выполнение операции получения баланса на карте клиента
    /// </summary>
    GetBalance,
    /// <summary>
    /// Выполнение операций возврата
    /// </summary>
    ServiceRefund,
    /// <summary>
    /// Выполнение операций типа "Прочие операции"
    /// </summary>
    ServiceGeneric,

}
