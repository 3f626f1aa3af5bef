/*
 * Holds what the app knows about one container lock and builds it from raw NFC tag data. Update
 * splits the bytes into DTP commands with DTPHandler, reads the first as the start-session
 * handshake and the second as the ident reply, and copies their fields into the properties. The
 * overload taking CommonLockData also derives State and the lookup fields and checks the system
 * id. The Check methods then guard workflow steps by throwing a specific exception when State does
 * not allow them, and ToByteArray persists the non-ignored properties as JSON with a checksum.
 */
namespace PrineVio.NFC.Droid.BO
{
  using System.Collections.Generic;
  using System.Linq;
  using System;
  using System.Text;
  using BRIDALIA.Loggers;
  using PrineVio.NFC.Droid.BO.BinaryData;
  using PrineVio.NFC.Droid.BO.Enums;
  using PrineVio.NFC.Droid.BO.Exceptions;
  using PrineVio.NFC.Droid.BO.Helpers;
  using Newtonsoft.Json;

  public class LockData
  {
    /// <summary>
    /// Backing list for Events, created on first read. Each entry pairs a customer number with the
    /// raw bytes of an event command; the overload of Update without lookup data uses 0 as the
    /// number. Nothing here clears the list, so repeated Update or GenerateEvent calls append to
    /// it.
    /// </summary>
    private List<KeyValuePair<int, byte[]>> events;

    public List<KeyValuePair<int, byte[]>> Events
    {
      get
      {
        if (this.events == null)
        {
          this.events = new List<KeyValuePair<int, byte[]>>();
        }
        return this.events;
      }
    }

    public uint SLId { get; set; }

    public uint SystemId { get; set; }

    public string SiteNo { get; set; }

    public bool BatteryLowDetected { get; set; }

    public byte BatteryRestCapacity { get; set; }

    public DateTime BatteryLastReadOn { get; set; }

    public ushort DeviceType { get; set; }

    public ushort HardwareVersion { get; set; }

    /// <summary>
    /// Pads to four digits and puts a dot after the first two, e.g. 105 gives "0105" and then
    /// "01.05"; a value above 9999 keeps all its digits, so 12345 gives "12.345".
    /// </summary>
    [JsonIgnore]
    public string HardwareVersionFormatted => this.HardwareVersion.ToString("D4").Insert(2, ".");

    public ushort SoftwareVersion { get; set; }

    [JsonIgnore]
    public string SoftwareVersionFormatted => this.SoftwareVersion.ToString("D4").Insert(2, ".");

    public byte[] SessionData { get; set; }

    public string CustomerId { get; set; }

    public string EquipmentNo { get; set; }

    /// <summary>
    /// Container type lookup id from the handshake as an int, or -1 while no handshake has been
    /// parsed; Update uses it to look up EquipmentNo.
    /// </summary>
    [JsonIgnore]
    public int EquipmentId => this.HandshakeCommand?.ContainerTypeLookupId != null ? (int)this.HandshakeCommand.ContainerTypeLookupId : -1;

    /// <summary>
    /// Not serialized; only the CommonLockData overload of Update sets it, and the Check methods
    /// read it.
    /// </summary>
    [JsonIgnore]
    public State State { get; set; }

    [JsonIgnore]
    public WorkingMode WorkingMode { get; set; }

    [JsonIgnore]
    public string Status
    {
      get
      {
        // Display label for State; any value without a case gives "---".
        switch (this.State)
        {
          case State.Unregistered:
            return "Leer";
          case State.Verified:
            return "Verifiziert";
          case State.PreSubmitted:
            return "Vorübergehend aufgegeben";
          case State.Submitted:
            return "Aufgegeben";
          case State.PickedUp:
            return "Abgeholt";
          case State.Emptied:
            return "Geleert";
          default:
            return "---";
        }
      }
    }

    [JsonIgnore]
    public string ProtectionClass { get; set; }

    [JsonIgnore]
    public string MaterialNo { get; set; }

    [JsonIgnore]
    public string LocationNo { get; set; }

    public string EmployeeNo { get; set; }

    public Guid TransactionId { get; set; }

    public string OrderNo { get; set; }

    public int OrderLineNo { get; set; }

    /// <summary>
    /// Serializes every property not marked JsonIgnore to UTF-8 JSON, so State, the parsed commands
    /// and the lookup-derived fields are not in the output, and then appends a CRC16 of those JSON
    /// bytes.
    /// </summary>
    public byte[] ToByteArray()
    {
      var json = JsonConvert.SerializeObject(this);
      var jsonByteArray = Encoding.UTF8.GetBytes(json);
      var crc = jsonByteArray.CRC16();

      // The checksum bytes come from BitConverter in machine byte order and follow the JSON
      // directly, with no separator or length field.
      return jsonByteArray.Concat(BitConverter.GetBytes(crc)).ToArray();
    }

    [JsonIgnore]
    public HandshakeStartSessionCommand HandshakeCommand { get; set; }

    [JsonIgnore]
    public HandshakeStartSessionCommand PickupHandshakeCommand { get; set; }

    [JsonIgnore]
    public GetIdentCommand GetIdentCommand { get; set; }

    /// <summary>
    /// The ids 0 and 0xFFFFFFFF are accepted without comparison; any other mismatch throws
    /// SLIdException carrying both ids.
    /// </summary>
    public void CheckSLIdMatch(uint slId)
    {
      if (slId == 0 || slId == 0xFFFFFFFF)
      {
        return;
      }

      if (this.SLId != slId)
      {
        throw new SLIdException(this.SLId.ToString(), slId.ToString(), $"Ungültiger SL-Id. Der Scanner-Transponder wurde nicht auf den gewählten Behälter geschrieben! Zeitkritische Situation!");
      }
    }

    public void CheckPickupable(bool forcePickup)
    {
      // With forcePickup only an already PickedUp container is rejected, so every other state
      // passes. Without it, every state at or after PickedUp in the declared order of State is
      // rejected, so the outcome depends on that enum ordering.
      if ((forcePickup && this.State == State.PickedUp) || (!forcePickup && this.State >= State.PickedUp))
      {
        throw new ContainerNotSubmittedException(this.SLId.ToString(), this.Status, "Der Behälter hat einen ungültigen Status und kann daher nicht abgeholt werden!");
      }
    }

    public void CheckPickupCorrectable()
    {
      if (this.State != State.PickedUp)
      {
        throw new ContainerPickupNotCorrectableException(this.SLId.ToString(), $"Der Behälter befindet sich nicht im Status 'Abgeholt'! Nur Behälter, welche abgeholt bzw. im Status 'Abgeholt' sind, können korrigiert werden!");
      }
    }

    public void CheckSubmittable()
    {
      if (this.State != State.Verified)
      {
        throw new ContainerNotVerifiedException(this.SLId.ToString(), this.Status, "Der Behälter hat einen ungültigen Status und kann daher nicht aufgegeben werden!");
      }
    }

    public void CheckSubmitCorrectable()
    {
      // Only PreSubmitted or Submitted containers can be corrected.
      if (this.State != State.PreSubmitted && this.State != State.Submitted)
      {
        throw new ContainerSubmissionNotCorrectableException(this.SLId.ToString(), $"Der Behälter befindet sich nicht im Status 'Aufgegeben' oder 'Vorübergehend aufgegeben'! Nur Behälter, welche vorübergehend aufgegeben oder im Status 'Aufgegeben' sind, können korrigiert werden!");
      }
    }

    /// <summary>
    /// forceRegister skips the check entirely; otherwise only Unregistered passes.
    /// </summary>
    public void CheckRegistrable(bool forceRegister)
    {
      if (forceRegister)
      {
        return;
      }

      if (this.State != State.Unregistered)
      {
        throw new ContainerAlreadyRegisteredException(this.SLId.ToString(), $"Der Behälter ist bereits erfasst worden! Der Behälter muss erst ausgebucht werden, bevor er erneut erfasst werden kann.");
      }
    }

    /// <summary>
    /// The tag's system id and supply point (customer) lookup id. Both outputs stay zero when no
    /// data is given; the first DTP command must be the handshake.
    /// </summary>
    public static void GetParameters(byte[] fromNfcData, out uint systemId, out uint supplyPointLookupId)
    {
      systemId = 0;
      supplyPointLookupId = 0;
      if (fromNfcData == null)
      {
        return;
      }

      var dtpHandler = new DTPHandler();
      var hsCmds = dtpHandler.FindDTPCommands(fromNfcData);

      // Only the first command is read; any later commands in the data are ignored.
      var handshakeCommand = new HandshakeStartSessionCommand(hsCmds[0]);

      systemId = handshakeCommand.SystemId;
      supplyPointLookupId = handshakeCommand.CustomerLookupId;
    }

    /// <summary>
    /// Returns the value of the first CustomerLookups entry whose key equals CustomerId, or 0 when
    /// CustomerId is empty or no lookups are given. The result is the key stored with each event.
    /// </summary>
    public int GetCustomerNumber(CommonLockData commonLockData)
    {
      if (string.IsNullOrEmpty(this.CustomerId) || commonLockData == null || commonLockData.CustomerLookups == null)
      {
        return 0;
      }

      var customerLookupKeyValue = commonLockData.CustomerLookups.FirstOrDefault(x => x.Key == this.CustomerId);

      return customerLookupKeyValue.Value;
    }

    /// <summary>
    /// Reverse lookup: returns the key of the first CustomerLookups entry whose value equals
    /// locationNo, or null without lookup data. Update passes the handshake's customer lookup id
    /// here.
    /// </summary>
    public static string GetLocationNumber(int locationNo, CommonLockData commonLockData)
    {
      if (commonLockData == null || commonLockData.CustomerLookups == null)
      {
        return null;
      }

      var customerLookupKeyValue = commonLockData.CustomerLookups.FirstOrDefault(x => x.Value == locationNo);

      return customerLookupKeyValue.Key;
    }

    /// <summary>
    /// Same reverse lookup as GetLocationNumber, over MaterialLookups.
    /// </summary>
    public static string GetMaterialNumber(int materialNo, CommonLockData commonLockData)
    {
      if (commonLockData == null || commonLockData.MaterialLookups == null)
      {
        return null;
      }

      var materialLookupKeyValue = commonLockData.MaterialLookups.FirstOrDefault(x => x.Value == materialNo);

      return materialLookupKeyValue.Key;
    }

    /// <summary>
    /// Refreshes the lock from tag data without lookup data. Events are stored under key 0, State
    /// is left unchanged, and the SL id is checked against the known containers. A null input
    /// changes nothing.
    /// </summary>
    public void Update(byte[] fromNfcData, IEnumerable<uint> containerSLIds, ShipmentState state)
    {
      if (fromNfcData == null)
      {
        return;
      }

      var dtpHandler = new DTPHandler();
      var dtpCmds = dtpHandler.FindDTPCommands(fromNfcData);

      foreach (var dtpCmd in dtpCmds)
      {
        // auto event?
        if (dtpCmd.CommandCode.SequenceEqual(new byte[] { 0x10, 0x01 }))
        {
          // Auto events are appended before any validation below, so they remain in Events even if
          // a later step throws.
          this.Events.Add(new KeyValuePair<int, byte[]>(0, dtpCmd.FullCommandData));
        }
      }

      // first DTP command is the handshake (start session)
      this.HandshakeCommand = new HandshakeStartSessionCommand(dtpCmds[0]);
      // Commands are read by position: index 0 is taken as the handshake and index 1 as the ident
      // reply. The lock's SL id is the handshake's source address.
      this.SLId = this.HandshakeCommand.SourceAddress;
      this.SystemId = this.HandshakeCommand.SystemId;
      this.SessionData = this.HandshakeCommand.SessionData;

      this.BatteryRestCapacity = this.HandshakeCommand.BatteryRestCapacity;
      // The low-battery flag comes from bit 2 of the handshake status flags; this overload stamps
      // the read time in UTC.
      this.BatteryLowDetected = this.HandshakeCommand.StatusFlags.IsBitSet(2);
      this.BatteryLastReadOn = DateTime.UtcNow;

      this.WorkingMode = this.HandshakeCommand.WorkingMode;

      // only check against the known containers if a list is given and it is no return
      if (state != ShipmentState.Return && containerSLIds != null && !containerSLIds.Contains(this.SLId))
      {
        // Return shipments and a null list skip this check. When it throws, the handshake fields
        // above are already set but the device info below is not.
        throw new ContainerNotFoundException(this.SLId.ToString(), $"Der Behälter konnte nicht in der App gefunden werden! Bitte kontaktieren Sie einen Administrator und teilen Sie die Information dem Experten Bernd Hanwacker mit.");
      }

      // second dtp command to get device info
      this.GetIdentCommand = new GetIdentCommand(dtpCmds[1]);

      this.DeviceType = this.GetIdentCommand.DeviceType;
      this.HardwareVersion = this.GetIdentCommand.HardwareVersion;
      this.SoftwareVersion = this.GetIdentCommand.SoftwareVersion;
    }

    /// <summary>
    /// Full refresh with lookup data. Events are keyed by customer number; State, protection class,
    /// material and location are derived from the handshake; the system id must match
    /// commonLockData; and registered containers get their equipment number.
    /// </summary>
    public void Update(byte[] fromNfcData, CommonLockData commonLockData)
    {
      if (fromNfcData == null)
      {
        return;
      }

      var dtpHandler = new DTPHandler();
      var dtpCmds = dtpHandler.FindDTPCommands(fromNfcData);

      foreach (var dtpCmd in dtpCmds)
      {
        // auto event?
        if (dtpCmd.CommandCode.SequenceEqual(new byte[] { 0x10, 0x01 }))
        {
          // Each event uses the customer number of the current CustomerId, which this method does
          // not change.
          this.Events.Add(new KeyValuePair<int, byte[]>(this.GetCustomerNumber(commonLockData), dtpCmd.FullCommandData));
        }
      }
      
      // first DTP command is the handshake (start session)
      this.HandshakeCommand = new HandshakeStartSessionCommand(dtpCmds[0]);
      this.SLId = this.HandshakeCommand.SourceAddress;
      this.SystemId = this.HandshakeCommand.SystemId;
      this.SessionData = this.HandshakeCommand.SessionData;

      this.BatteryRestCapacity = this.HandshakeCommand.BatteryRestCapacity;
      this.BatteryLowDetected = this.HandshakeCommand.StatusFlags.IsBitSet(2);
      // This overload stamps the read time in local time.
      this.BatteryLastReadOn = DateTime.Now;

      this.WorkingMode = this.HandshakeCommand.WorkingMode;
      // State first follows the working mode and may be overridden to Unregistered below.
      this.State = GetStateFromWorkingMode(this.HandshakeCommand.WorkingMode);
      this.ProtectionClass = GetProtectionClassFromGroups(this.HandshakeCommand.Groups);
      this.MaterialNo = GetMaterialNumber((int)this.HandshakeCommand.MaterialTypeLookupId, commonLockData);
      this.LocationNo = GetLocationNumber((int)this.HandshakeCommand.CustomerLookupId, commonLockData);
      
      // A mismatch throws after State and the lookup fields are set but before the ident command
      // is parsed.
      if (commonLockData.SystemId != this.HandshakeCommand.SystemId)
      {
        throw new InvalidSystemIdException(this.HandshakeCommand.SystemId.ToString(), commonLockData.SystemId.ToString(), "Der Behälter hat eine ungültige Systemkennung! Für diese Applikation sind nur Behälter mit der freigegebenen Systemkennung erlaubt!");
      }

      // second dtp command to get device info
      this.GetIdentCommand = new GetIdentCommand(dtpCmds[1]);

      this.DeviceType = this.GetIdentCommand.DeviceType;
      this.HardwareVersion = this.GetIdentCommand.HardwareVersion;
      this.SoftwareVersion = this.GetIdentCommand.SoftwareVersion;
      
      // if no lookups are assigned, mark it as unregistered
      if (this.HandshakeCommand.CustomerLookupId == 0xFFFFFFFF
      && this.HandshakeCommand.ContainerTypeLookupId == 0xFFFFFFFF 
      && this.HandshakeCommand.MaterialTypeLookupId == 0xFFFFFFFF)
      {
        // When all three lookup ids are 0xFFFFFFFF, no lookups are assigned, so the state derived
        // from the working mode is discarded.
        this.State = State.Unregistered;
      }

      if (this.State != State.Unregistered)
      {
        // Looks up EquipmentNo from the container type lookup id and the SL id; an Unregistered
        // container keeps any earlier value.
        this.EquipmentNo = commonLockData?.GetEquipmentNo(this.EquipmentId, this.SLId);
      }
    }

    /// <summary>
    /// Returns "---" for missing or empty groups; otherwise the label depends only on bit 2 of the
    /// first group byte.
    /// </summary>
    public static string GetProtectionClassFromGroups(byte[] groups)
    {
      string protectionClass = "---";
      if (groups == null || groups.Length == 0)
      {
        return protectionClass;
      }

      protectionClass = "WKZ";
      if (groups[0].IsBitSet(2))
      {
        protectionClass = "WKZ OHNE SICHTSCHEIBE";
      }

      return protectionClass;
    }

    /// <summary>
    /// Any working mode without a case maps to Unregistered.
    /// </summary>
    public static State GetStateFromWorkingMode(WorkingMode workingMode)
    {
      switch (workingMode)
      {
        case WorkingMode.Neutral:
          return State.Verified;
        case WorkingMode.Assigned:
          return State.PreSubmitted;
        case WorkingMode.Standard:
          return State.Submitted;
        case WorkingMode.Sealed:
          return State.PickedUp;
        case WorkingMode.Emptied:
          return State.Emptied;
        default:
          return State.Unregistered;
      }
    }

    public void GenerateEvent(CommonLockData commonLockData, AutoEventCode eventCode)
    {
      this.GenerateEvent(commonLockData, eventCode, 0x0000);
    }

    public void GenerateEvent(CommonLockData commonLockData, AutoEventCode eventCode, ushort eventFlags)
    {
      // Builds a get-event command for the code and flags and appends it under the current
      // customer number, alongside the auto events read by Update.
      var dtpHandler = new DTPHandler();
      var getEventData = dtpHandler.CreateGetEventCommand(eventCode, eventFlags);
      this.Events.Add(new KeyValuePair<int, byte[]>(this.GetCustomerNumber(commonLockData), getEventData));
    }
  }
}
