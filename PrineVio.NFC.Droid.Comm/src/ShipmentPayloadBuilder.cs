/*
 * Builds one byte array for a shipment by joining command blocks in a fixed order: sealed working
 * mode, device info, status, destination PINs, lock master codes, time sync, init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Retail;

internal sealed class ShipmentPayloadBuilder : DtpCommandBase
{
	public ShipmentPayloadBuilder ( )
	{
	}

	internal override byte [ ] CreateTeleControlCommand ( Shipment shipment , uint slId )
	{
		// A null shipment yields an empty array and no commands.
		if ( shipment is null )
			return Array.Empty<byte> ( );

		var pinList = new List<byte> ( );

		// Null-conditional chain yields null when any link is missing; null and zero PINs are dropped.
		IEnumerable<ulong?> pins = shipment?.Tenant?.Partner?.Customer?.Destination?.Pins?.Where ( x => x != null && x != 0 );

		// Uses the first container whose sensor is not a barcode; no such container or lock gives
		// null.
		IEnumerable<string> masterCodes = shipment?.Containers?.FirstOrDefault ( x => x.Sensor != Sensor.Barcode )?.SecurityLock?.MasterCodes;

		// Concatenation order sets the byte order of the result.
		return pinList
			.Concat ( BuildWorkingModeCommand ( WorkingMode.Sealed ) )
			.Concat ( BuildDeviceInfoCommand ( ) )
			.Concat ( BuildStatusCommand ( ) )
			.Concat ( BuildPinCodesCommand ( pins ) )
			.Concat ( BuildPinCodesCommand ( masterCodes ) )
			.Concat ( BuildTimeSyncCommand ( ) )
			.Concat ( BuildInitCommand ( ) )
			.ToArray ( );

	}
}
