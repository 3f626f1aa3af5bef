/*
 * Builds the payload that prepares a lock for a shipment. It gathers non-zero PINs from two
 * warehouses and the customer destination, takes the master codes of the first container that has
 * a security lock, and joins seven command frames from DtpCommandBase.
 */
using System.Collections.Generic;
using System.Linq;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Helpers;
using PrineVio.NFC.Droid.BO.Retail;

internal sealed class PrepareShipmentPayloadBuilder : DtpCommandBase
{
    #region ctor.

    public PrepareShipmentPayloadBuilder()
    {
        // do nothing special here
    }

    #endregion

    #region implemented abstract members of DtpCommandBase

    internal override byte[] CreateTeleControlCommand(Shipment shipment, uint slId)
    {
        // A null shipment gives an empty payload.
        if (shipment == null)
            return new byte[0];

        var ret = new List<byte>();

        // A missing link in any chain yields an empty sequence, and nulls and zeros are dropped so
        // each pin has a Value.
        var pins = shipment?.Tenant?.Partner?.Warehouse?.Pins?.Where(x => x != null && x != 0)
                   ?? Enumerable.Empty<ulong?>();
        pins = pins.Concat(shipment?.Tenant?.Warehouse?.Pins?.Where(x => x != null && x != 0)
                           ?? Enumerable.Empty<ulong?>());
        pins = pins.Concat(shipment?.Tenant?.Partner?.Customer?.Destination?.Pins?.Where(x => x != null && x != 0)
                           ?? Enumerable.Empty<ulong?>());

        var securityLock = shipment?.Containers?.FirstOrDefault(x => x.SecurityLock != null)?.SecurityLock;

        var masterCodes = securityLock?.MasterCodes;

        // Order: working mode Emptied, device info, status, pins, master codes, time sync, init; a
        // null or empty PIN source adds nothing.
        ret.AddRange(BuildWorkingModeCommand(WorkingMode.Emptied));

        ret.AddRange(BuildDeviceInfoCommand());

        ret.AddRange(BuildStatusCommand());

        ret.AddRange(BuildPinCodesCommand(pins));

        ret.AddRange(BuildPinCodesCommand(masterCodes));

        ret.AddRange(BuildTimeSyncCommand());

        ret.AddRange(BuildInitCommand());

        return ret.ToArray();
    }

    #endregion
}
