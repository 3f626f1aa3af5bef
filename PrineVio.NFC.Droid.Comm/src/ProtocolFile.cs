/*
 * Builds one tele-control byte payload for a shipment by appending command blocks from the base
 * class in a fixed order, with PIN codes gathered from the shipment's tenant and its partner.
 */
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Retail;
using System.Collections.Generic;
using System.Linq;

internal sealed class ProtocolFile : DtpCommandBase
{
    /// <summary>
    /// Creates the content of the allowlist file.
    /// </summary>
    /// <param name="shipment">The shipment.</param>
    /// <param name="slId">The SLId of the lock.</param>
    /// <returns></returns>
    internal override byte[] CreateTeleControlCommand(Shipment shipment, uint slId)
    {
        // A null shipment yields an empty array instead of a payload.
        if (shipment is null)
            return new byte[0];

        var result = new List<byte>();

        // Non-null PINs are chained lazily in this order: partner return warehouse, partner
        // maintenance, tenant return warehouse, tenant maintenance. Any missing link in a chain
        // contributes nothing, and duplicates are kept.
        var additionalPins = (shipment?.Tenant?.Partner?.ReturnWarehouse?.Pins?.Where(p => p != null) ?? Enumerable.Empty<ulong?>())
            .Concat(shipment?.Tenant?.Partner?.Maintenance?.Pins?.Where(p => p != null) ?? Enumerable.Empty<ulong?>())
            .Concat(shipment?.Tenant?.ReturnWarehouse?.Pins?.Where(p => p != null) ?? Enumerable.Empty<ulong?>())
            .Concat(shipment?.Tenant?.Maintenance?.Pins?.Where(p => p != null) ?? Enumerable.Empty<ulong?>());

        // Blocks go out in this order: working mode (Assigned), device info, PIN codes, time sync,
        // init.
        return result
            .Concat(BuildWorkingModeCommand(WorkingMode.Assigned))
            .Concat(BuildDeviceInfoCommand())
            .Concat(BuildPinCodesCommand(additionalPins))
            .Concat(BuildTimeSyncCommand())
            .Concat(BuildInitCommand())
            .ToArray();
    }
}
