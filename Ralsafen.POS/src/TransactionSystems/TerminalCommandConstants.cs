namespace Ralsafen.POS.TransactionSystems;

/// <summary>
/// Each value is the ASCII code of the operation letter sent on the wire, e.g. Sale 83 is 'S' and
/// Refund 82 is 'R'.
/// </summary>
public enum TerminalOperation : int
{
    OpDataReq = 63, /* Опрос состояния */

    CashWithdrawal = 72, /* Снятие наличных */

    BalanceReq = 66, /* Запрос сальдо */

    CardVerify = 86, /* Проверка карты */

    PinChange = 112, /* Смена ПИН-кода */

    PinSet = 115, /* Установка ПИН-кода */

    Deposit = 68, /* Внесение наличных в пп3 */

    Sale = 83, /* Продажа */

    Refund = 82, /* Возврат */

    Preauthorisation = 80, /* Предавторизация */

    /// <summary>
    /// Done outside the session, unlike the other operations.
    /// </summary>
    EndPreauthorisation = 70, /*Завершение предавторизации (вне сессии)*/

    Cancel = 67, /* Отмена */

    CancelAfterClose = 99, /* Отмена после закрытия (Day) */

    Correction = 65, /* Корректировка */

    CheckConnection = 118, /* Проверка свзяи с АТМ */

    DayClose = 76, /* Закрытие дня */

    ReceiptCopy = 81, /* Печать копии чека для клиента */

    ReportCopy = 113, /* Печать копии контрольной ленты */

    KeyLoad = 75, /* Загрузка ключей */

    ParametersDownload = 78, /* Загрузка параметров */

    PrintReceiptCopy = 88, /* Печать копии чека по выборке */

    /// <summary>
    /// The operation used by ITerminal.ForceCancelAsync.
    /// </summary>
    ForcedCancel = 114, /* Принудительная отмена */
    
    RequestTerminalId = 84 /* Запрос номера терминала */
}

/// <summary>
/// Single control bytes exchanged around packets. Both STX and SYN mark the start of a packet.
/// </summary>
public enum TerminalDataTypes : byte
{
    STX = 0x02, /* Маркер  начала пакета – STX */
    ENQ = 0x05, /* Запит сеансу – ENQ */
    ACK = 0x06, /* Подтверждение - ACK */
    EOT = 0x04, /* Завершение сеанса связи – EOT */
    DC4 = 0x14, /* Повтор предыдущего сообщения – DC4 */
    /// <summary>
    /// This value is 0x0A, line feed, not the ASCII DLE code 0x10. It is kept as it stands because
    /// it is what goes on the wire.
    /// </summary>
    DLE = 0x0A, /*Подтверждение данных – DLE */
    ETB = 0x17, /*Предложение отключиться – ETB */
    SUB = 0x1A, /*Запрет совершения платежной операции - SUB */
    BEL = 0x07, /*Выключение звукового сигнала на электронном журнале - BEL */
    SYN = 0x16, /* Маркер начала пакета – SYN */
    CAN = 0x18, /*Квитанция с задержанной отсечкой - CAN */
}

internal enum ProtocolSymbols : byte
{
    /// <summary>
    /// ASCII '=', which divides a field's name from its value.
    /// </summary>
    FieldDataSeparator = 61,
    /// <summary>
    /// ASCII FS (0x1C), which divides one field from the next.
    /// </summary>
    FieldSeparator = 28,
}

internal enum Symbols : byte
{
    /// <summary>
    /// FS, written after a field when another one follows.
    /// </summary>
    FS = 28,
}
