using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Responses
{
    /// <summary>
    /// Every block after result and message is nullable and stays null when omitted by the service.
    /// </summary>
    public record DalsanorShiftInfoResponse(
        [property: JsonPropertyName("result")]
        bool Result,
        [property: JsonPropertyName("message")]
        string Message,
        [property: JsonPropertyName("processingCenterOnline")]
        bool? ProcessingCenterOnline,
        [property: JsonPropertyName("registrationInfo")]
        RegistrationInfo? RegistrationInfo,
        [property: JsonPropertyName("operationalSignsOfDevice")]
        OperationalSignsOfDevice? OperationalSignsOfDevice,
        [property: JsonPropertyName("sendingQueue")]
        SendingQueue? SendingQueue,
        [property: JsonPropertyName("shiftStatus")]
        ShiftStatus? ShiftStatus
    ) : BaseDalsanorResponse(Result, Message);

    public record RegistrationInfo(
        [property: JsonPropertyName("owner_tin")]
        string? OwnerTin,
        [property: JsonPropertyName("kkm_id")] string? KkmId,
        [property: JsonPropertyName("kkm_reg_id")]
        string? KkmRegId
    );

    /// <summary>
    /// Each flag is nullable: null means the field was absent, which is not the same as false.
    /// KkmLockStatus is text, not a flag.
    /// </summary>
    public record OperationalSignsOfDevice(
        [property: JsonPropertyName("receiptIsNotOpened")]
        bool? ReceiptIsNotOpened,
        [property: JsonPropertyName("shiftIsExpired")]
        bool? ShiftIsExpired,
        [property: JsonPropertyName("fiscalMemoryOverflowEvent")]
        bool? FiscalMemoryOverflowEvent,
        [property: JsonPropertyName("ofdSendDelayed")]
        bool? OfdSendDelayed,
        [property: JsonPropertyName("kkmLockStatus")]
        string? KkmLockStatus,
        [property: JsonPropertyName("fiscalMemoryOverflow")]
        bool? FiscalMemoryOverflow,
        [property: JsonPropertyName("ofdContractExpired")]
        bool? OfdContractExpired,
        [property: JsonPropertyName("printerHeadIsOpened")]
        bool? PrinterHeadIsOpened,
        [property: JsonPropertyName("paperIsOut")]
        bool? PaperIsOut,
        [property: JsonPropertyName("printerError")]
        bool? PrinterError
    );

    /// <summary>
    /// Null means no count was given, which is distinct from a queue count of zero.
    /// </summary>
    public record SendingQueue(
        [property: JsonPropertyName("queueCount")]
        int? QueueCount
    );

    /// <summary>
    /// ShiftOpen null means the state is unknown, not that the shift is closed.
    /// </summary>
    public record ShiftStatus(
        [property: JsonPropertyName("shiftOpen")]
        bool? ShiftOpen,
        [property: JsonPropertyName("notSentCount")]
        int? NotSentCount
    );

}
