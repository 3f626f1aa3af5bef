/*
 * Reads and writes NFC tags for the current Android activity through static state that every call
 * shares. StartListeningAsync turns on foreground dispatch, so tag intents come back to
 * CurrentActivity. ExtractPayload takes a delivered intent and SetTag takes the tag.
 * ReadPayloadAsync checks the registration and then waits on a cancellation token. ExtractPayload
 * cancels that token once it has stored the first record's payload, and the read returns that
 * payload. WriteTagAsync reuses the type of the last extracted record to write a new message to
 * the tag given to SetTag.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Runtime;
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Exceptions;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrineVio.NFC.Droid.Comm
{
	public class Nfc : Java.Lang.Object
	{
		/// <summary>
		/// Last record taken by ExtractPayload, or null for a tag with no message. WriteTagAsync
		/// reuses its type for the record it writes.
		/// </summary>
		private static NdefRecord Record;
		/// <summary>
		/// Payload of that record, or an empty array. ReadPayloadAsync resets it to empty before
		/// waiting and treats a length of zero as no data.
		/// </summary>
		private static byte[] ReadedData;
		/// <summary>
		/// Token of the read in progress; cancelling it ends ReadPayloadAsync's wait. Each new read
		/// cancels the previous token and replaces it.
		/// </summary>
		private static CancellationTokenSource ReadingCancellationToken;
		private static object LockObject;
		private static CancellationTokenSource ManualStopReadingCancellationToken;
		private static bool ManualStopReading = false;
		private static int VibrateDuration = 1500;
		private static Tag TaggedTag;

		/// <summary>
		/// Must be set before any NFC call, because the adapter lookups, the pending intent and
		/// foreground dispatch are all built from it.
		/// </summary>
		public static Activity CurrentActivity;
		public static IRegistrationModule _registrationModule;
		/// <summary>
		/// Used by ReadPayloadAsync for a 500 ms pulse when a read starts, so it must be assigned
		/// before reading.
		/// </summary>
		public static Vibrator Vibrator;

		/// <summary>
		/// Stores the module that CheckRegistration consults. Until this is called, reads go ahead
		/// without any license check.
		/// </summary>
		public static void Setup(IRegistrationModule registrationModule)
		{
			try
			{
				_registrationModule = registrationModule;
			}
			catch (Exception ex)
			{
				BRIDALIA.Loggers.ApplicationLogger.LogError("Setup", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns false when the app lacks the NFC permission; otherwise returns whether the
		/// device has a default NFC adapter.
		/// </summary>
		public static async Task<bool> IsAvailableAsync()
		{
			try
			{
				NfcAdapter adapter = NfcAdapter.GetDefaultAdapter(Nfc.CurrentActivity.BaseContext);

				if (Android.App.Application.Context.CheckCallingOrSelfPermission(Android.Manifest.Permission.Nfc) != Android.Content.PM.Permission.Granted)
				{
					return false;
				}

				return adapter != null;
			}
			catch
			{
				throw;
			}
		}

		public static Task<bool> IsEnabledAsync()
		{
			// A missing adapter counts as disabled instead of throwing.
			return Task.FromResult(NfcAdapter.GetDefaultAdapter(Nfc.CurrentActivity.BaseContext)?.IsEnabled ?? false);
		}

		/// <summary>
		/// Listens for an NFC scan
		/// </summary>
		public static async Task StartListeningAsync()
		{
			try
			{
				var adapter = NfcAdapter.GetDefaultAdapter(Nfc.CurrentActivity.BaseContext);

				// Availability is checked before the enabled state, so a device without NFC
				// reports "not available" rather than "not enabled".
				if (!await IsAvailableAsync())
				{
					throw new PrineVio.NFC.Droid.BO.Exceptions.InvalidOperationException("NFC is not available");
				}
				if (!await IsEnabledAsync())
				{
					throw new PrineVio.NFC.Droid.BO.Exceptions.InvalidOperationException("NFC is not enabled");
				}

				var intentFilter = new IntentFilter(NfcAdapter.ActionTagDiscovered);
				var intentFilters = new IntentFilter[] { intentFilter };
				// SingleTop makes the tag intent go to the running activity instead of starting a
				// new instance of it.
				var intent = new Intent(Nfc.CurrentActivity, Nfc.CurrentActivity.GetType()).AddFlags(ActivityFlags.SingleTop);
				var pendingIntent = PendingIntent.GetActivity(Nfc.CurrentActivity, 0, intent, 0);
				// Only tags that expose the Ndef technology are dispatched.
				var techListsArray = new string[][] { new string[] { Java.Lang.Class.FromType(typeof(Ndef)).Name } };

				// From here on, discovered tags reach CurrentActivity while it is in the
				// foreground, until StopListeningAsync disables dispatch.
				adapter.EnableForegroundDispatch(Nfc.CurrentActivity, pendingIntent, intentFilters, techListsArray);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Sets the tag.
		/// </summary>
		/// <param name="tag"></param>
		public static void SetTag(Tag tag)
		{
			TaggedTag = tag;
		}

		/// <summary>
		/// Resets the tag.
		/// </summary>
		public static void ResetTag()
		{
			TaggedTag = null;
		}

		/// <summary>
		/// Stops listening for an NFC scan
		/// </summary>
		public static async Task StopListeningAsync()
		{
			try
			{
				var adapter = NfcAdapter.GetDefaultAdapter(Nfc.CurrentActivity.BaseContext);

				// A missing adapter is skipped. Cancelling the token also ends any pending
				// ReadPayloadAsync wait, which then returns null unless a payload arrived first.
				adapter?.DisableForegroundDispatch(Nfc.CurrentActivity);

				ReadingCancellationToken?.Cancel();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Extract the payload from the activity intent
		/// </summary>
		/// <param name="intent"></param>
		public static void ExtractPayload(Intent intent)
		{
			BRIDALIA.Loggers.ApplicationLogger.LogInfo($"OnNewIntent");

			var messages = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);

			BRIDALIA.Loggers.ApplicationLogger.LogInfo($"intent: {intent}, messages: {messages}, messages count: {messages?.Length}");

			// Only the first record of the first NDEF message is kept. A blank tag carries no
			// message, so the waiting read ends without a payload.
			Record = messages?.Length > 0 ? ((NdefMessage)messages[0]).GetRecords()[0] : null;

			BRIDALIA.Loggers.ApplicationLogger.LogInfo($"Record: {Record?.ToString()}");

			// A record without a payload leaves an empty array, which ReadPayloadAsync treats the
			// same as no data.
			ReadedData = Record?.GetPayload() ?? new byte[0];

			// The payload is stored before the token is cancelled, so the woken reader sees the
			// new value.
			ReadingCancellationToken?.Cancel();
		}

		/// <summary>
		/// Reads the data 
		/// </summary>
		/// <param name="seconds"></param>
		/// <returns></returns>
		internal static async Task<byte[]> ReadPayloadAsync(int seconds)
		{
			try
			{
				var start = DateTime.Now;
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"START WaitForReadDataAsync ...");

				// Throws for an unlicensed, expired or over-limit registration before any waiting
				// starts.
				CheckRegistration();

				BRIDALIA.Loggers.ApplicationLogger.LogInfo("Setting readed data to null");
				byte[] readedData = null;
				// Clears any payload from an earlier tag, so only one that arrives during this
				// wait is returned.
				ReadedData = new byte[0];

				// Ends an older read that is still waiting, then gives this read its own token.
				ReadingCancellationToken?.Cancel();
				ReadingCancellationToken = new CancellationTokenSource();

				Vibrator.Vibrate(500);

				//We'll be waiting for a touch
				var waitForTouch = Task.Delay(seconds < 0 ? Timeout.Infinite : seconds * 1000, ReadingCancellationToken.Token);
				BRIDALIA.Loggers.ApplicationLogger.LogInfo("Infinite loop: Waiting...");

				// ContinueWith runs whether the delay ends by cancellation or not, so this await
				// completes normally on cancellation instead of throwing TaskCanceledException.
				// ExtractPayload or StopListeningAsync cancelling the token ends the wait, or the
				// given seconds passing; a negative value waits without end.
				await waitForTouch.ContinueWith(_ => { ManualStopReading = true; });

				// An empty payload gives a null result, whether the wait timed out, was stopped,
				// or the tag was blank.
				if (ReadedData.Length != 0)
				{
					BRIDALIA.Loggers.ApplicationLogger.LogInfo("Sucessfully readed data");
					readedData = ReadedData;
				}
				else
				{
					BRIDALIA.Loggers.ApplicationLogger.LogWarning($"There is no readed data ReadedData.Length = {ReadedData.Length}");
				}

				// A call lasting over six hours from its own start throws
				// RegistrationExpiredException, even if data arrived.
				if (DateTime.Now.Subtract(start).TotalHours > 6)
				{
					BRIDALIA.Loggers.ApplicationLogger.LogError($"TimeStampExpiredException");
					throw new RegistrationExpiredException();
				}

				return readedData;
			}
			catch (Exception ex)
			{
				BRIDALIA.Loggers.ApplicationLogger.LogError("exception", ex);
				throw;
			}
		}

		/// <summary>
		/// Writes data as one well-known record with the type of the record last read, so
		/// ExtractPayload must first have seen a tag carrying a message. Returns true on success;
		/// any failure is logged and rethrown.
		/// </summary>
		internal static async Task<bool> WriteTagAsync(byte[] data, int vibrateDuration)
		{
			Ndef ndef = null;
			try
			{
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"START WriteDataAsync");

				var newNdefMessage = new NdefMessage(new NdefRecord(NdefRecord.TnfWellKnown, Record.GetTypeInfo(), null, data));
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"newNdefMessage: {newNdefMessage?.ToString()}");

				if (TaggedTag is null)
					throw new Exception("Tag is null");

				// GetNdefInstance returns null when the tag does not support Ndef.
				ndef = GetNdefInstance(TaggedTag);
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"ndef: {ndef?.ToString()}");

				await ndef.ConnectAsync();
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"Connected");

				// The write runs only when the tag is connected and writable; otherwise it fails.
				if (ndef.IsConnected && ndef.IsWritable)
				{
					BRIDALIA.Loggers.ApplicationLogger.LogInfo($"Writing new message...");
					await ndef.WriteNdefMessageAsync(newNdefMessage);
				}
				else
					throw new Exception("Tag is not connected or not writable");

				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"END WriteDataAsync");
				return true;
			}
			catch (Exception ex)
			{
				BRIDALIA.Loggers.ApplicationLogger.LogError($"Error on WriteDataAsync", ex);
				throw;
			}
			finally
			{
				// The connection is released after every write, so the tag can be connected again.
				ndef?.Close();
			}
		}

		/// <summary>
		/// Writes a fixed byte payload as one well-known record of the given type, synchronously,
		/// to an Ndef that the caller has already connected.
		/// </summary>
		public static void WriteData(Ndef ndef, byte[] type)
		{
			byte[] btyearmonth = new byte[] { 0x1B, 0x02, 0x41, 0x02, 0, 0, 0, 0x99, 0xDF, 0xA3, 0x57, 0, 0, 0, 0, 0x8F, 0x12, 0x1B, 0x03 };
			NdefMessage message = new NdefMessage(new NdefRecord(NdefRecord.TnfWellKnown, type, null, btyearmonth));
			ndef.WriteNdefMessage(message);
		}

		/// <summary>
		/// Does nothing when Setup was never called. Otherwise it maps the module's status to an
		/// exception, letting Active and any unlisted status pass.
		/// </summary>
		private static void CheckRegistration()
		{
			if (_registrationModule is null)
			{
				BRIDALIA.Loggers.ApplicationLogger.LogError("_registrationModule is null");
				return;
			}

			try
			{
				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"START CheckRegistration");

				var registrationStatusStruct = _registrationModule.CheckRegistration();

				BRIDALIA.Loggers.ApplicationLogger.LogInfo($"registration status: {nameof(registrationStatusStruct)}: {registrationStatusStruct.Status}");

				switch (registrationStatusStruct.Status)
				{
					case LicenseStatus.Active:
						break;
					case LicenseStatus.Unlicensed:
						throw new UnlicensedException();
					case LicenseStatus.Expired:
						throw new RegistrationExpiredException();
					case LicenseStatus.HandheldsRegistrationLimitExceeded:
						throw new RegistrationLimitExceededException();
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				BRIDALIA.Loggers.ApplicationLogger.LogError("Error on CheckRegistration", ex);
				throw;
			}
		}

		private static Ndef GetNdefInstance(Tag tag)
		{
			Ndef ndef = Ndef.Get(tag);

			if (ndef is null)
			{
				return null;
			}

			return ndef;
		}
	}
}
