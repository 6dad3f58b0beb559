/*
 * Carries only a device's Id and Name, with record value equality.
 */
namespace Ralsafen.Payment.Core.Models;

public record DeviceDto(int Id, string Name);
