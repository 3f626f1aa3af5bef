using Android.Nfc;
using Android.Nfc.Tech;
using BRIDALIA.Loggers;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.BinaryData;
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Exceptions;
using PrineVio.NFC.Droid.BO.Helpers;
using PrineVio.NFC.Droid.BO.Retail;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrineVio.NFC.Droid.Comm
{
    /// <summary>
    /// Provides access to the communication layer of the NFC operations, like Register, Pickup, etc.
    /// </summary>
    public class Communication
    {
        #region private members

        /// <summary>
        /// These fields keep the last parsed inputs between calls on the shared instance.
        /// IdentifyAsync reads the container type and location values left here by an earlier
        /// operation.
        /// </summary>
        private CommonLockData _commonLockData;
        private IList<ContainerTypeLockData> _containerTypeLockDataItems;
        private LocationLockData _locationLockData;

        private int sessionTimeout;

        #endregion

        #region static members

        /// <summary>
        /// Contains the instance of the communication layer.
        /// </summary>
        private static Communication _instance = null;

        /// <summary>
        /// Contains registration model to get access to the registered user informations.
        /// </summary>
        private static IRegistrationModule _registrationModule = null;

        /// <summary>
        /// Contains informations about starting NFC sessions, stored by SLIds.
        /// </summary>
        private static Dictionary<uint, HandshakeStartSessionCommand> _nfcSessionContainer = new Dictionary<uint, HandshakeStartSessionCommand>();

        /// <summary>
        /// Access object to acces the nfc session container thread save.
        /// </summary>
        private static object _lockNfcSessionContainerObject = new object();

        /// <summary>
        /// Access object for thread safe access to _instance.
        /// </summary>
        private static object _lockObject = new object();

        #endregion

        #region constructors

        /// <summary>
        /// Avoids the usage of the default constructor.
        /// </summary>
        private Communication()
        {
            this.sessionTimeout = 5;
        }

        /// <summary>
        /// Avoids the usage of the default constructor.
        /// </summary>
        private Communication(int sessionTimeout) : this()
        {
            this.sessionTimeout = sessionTimeout;
            // Timeouts of 5 or less are raised to 5.
            if (this.sessionTimeout <= 5)
                this.sessionTimeout = 5;
        }

        #endregion

        #region public members

        /// <summary>
        /// Gets a instance of the communcication service.
        /// </summary>
        /// <returns>Instance of the communication service.</returns>
        public static Communication Instance
        {
            get
            {
                // Init must run first. Until it has, every access throws.
                if (_instance == null)
                {
                    throw new Exception("No user informations found. Please check the registration first.");
                }
                return _instance;
            }
        }

		public Android.OS.Vibrator Vibrator;

		#endregion

		#region event handling
		
		EventHandler _deviceDetected = null;
		public event EventHandler DeviceDetected
		{
			add
			{
				// The handler is added without a lock. The swap is retried until no other thread
				// has changed the delegate in between.
				EventHandler handler = _deviceDetected;
				EventHandler assumed;
				do
				{
					assumed = handler;
					EventHandler newhandler = (EventHandler)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _deviceDetected, newhandler, assumed);
				} while ((object)handler != (object)assumed);
			}
			remove
			{
				EventHandler handler = _deviceDetected;
				EventHandler assumed;
				do
				{
					assumed = handler;
					EventHandler newhandler = (EventHandler)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _deviceDetected, newhandler, assumed);
				} while ((object)handler != (object)assumed);
			}
		}
		void OnDeviceDetected()
		{
			// Subscribers are called on a thread pool thread, not on the detecting thread.
			System.Threading.Tasks.Task.Run(RaiseDeviceDetected);
		}
		void OnDeviceDetected(object sender, System.EventArgs e)
		{
			OnDeviceDetected();
		}

		private void RaiseDeviceDetected()
		{
			if (_deviceDetected == null)
				return;
			_deviceDetected(this, System.EventArgs.Empty);
		}

		#endregion

		#region contract module

		public static void Init(IRegistrationModule registrationModule)
        {
            lock (_lockObject)
            {
                // Only the first Init creates the instance. Later calls leave both the instance
                // and the registration module unchanged.
                if (_instance == null)
                {
                    _instance = new Communication();
                    _registrationModule = registrationModule;
                }
            }
        }

        #endregion

        #region session handling

        /// <summary>
        /// Aborts the current session.
        /// </summary>
        /// <returns>Async task.</returns>
        public async Task Abort()
        {
            try
            {

            }
            catch (Exception)
            {

                throw;
            }
        }

        #endregion

        #region communcation layer

        /// <summary>
        /// Registers a device.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="siteNo">Site No.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="equipmentLockData">Container type lock datas.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <param name="forceRegister">information about overwriting an existing registration.</param>
        /// <returns>Information to the device.</returns>
        public async Task<LockData> RegisterAsync(Ndef ndef, string siteNo, string employeeNo, byte[] generalLockData, byte[] equipmentLockData, bool writeAllowed, bool forceRegister = false)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData, equipmentLockData);

                        // The parsed general lock data is stored on the shared instance, so
                        // concurrent operations overwrite each other's value.
                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        var containerTypeLockData = TryGetCommonLockData<ContainerTypeLockData>(equipmentLockData);

                        // read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        // if no data found we assume that the chip is not existing, so we abort
                        if (lastLockDataState == null) return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { SiteNo = siteNo, EmployeeNo = employeeNo, EquipmentNo = containerTypeLockData.EquipmentNo };

                        // update new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check if registration wich is done on the last status is possible
                        newOrUpdatedLockData.CheckRegistrable(forceRegister);

                        // do writing only if desired by the application
                        if (writeAllowed)
                        {
                            var stateMachineData = GetCommonLockData(_commonLockData, containerTypeLockData, null, newOrUpdatedLockData, WorkingMode.Neutral);

                            // write data to chip
                            await WriteData(ndef, stateMachineData);

                            // write log of state change
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.ContainerMaintenance, 0);
                            newOrUpdatedLockData.State = State.Verified;
                        }
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:Register(string, byte[], byte[], bool, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Submits a Retail tag.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="equipmentLockData">Container type lock datas.</param>
        /// <param name="locationLockData">Location lock data.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="transactionId">Unique transaction id.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns>Information to the device.</returns>
        public async Task<LockData> SubmitAsync(Ndef ndef, byte[] generalLockData, IList<byte[]> equipmentLockData, byte[] locationLockData, string employeeNo, Guid transactionId, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData, equipmentLockData, locationLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        _containerTypeLockDataItems = TryGetContainerTypeLockData<ContainerTypeLockData>(equipmentLockData);
                        _locationLockData = TryGetCommonLockData<LocationLockData>(locationLockData);

                        //read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        // if no data found we assume that the chip is not existing, so we abort
                        if (lastLockDataState == null) return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { CustomerId = _locationLockData.CustomerId, EmployeeNo = employeeNo, TransactionId = transactionId, EquipmentNo = _locationLockData.EquipmentNo, OrderNo = _locationLockData.OrderNo, OrderLineNo = _locationLockData.OrderLineNo };

                        // update new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check if submit on the retrieved values is possible
                        newOrUpdatedLockData.CheckSubmittable();

                        // do writing if desired
                        if (writeAllowed)
                        {
                            var stateMachineData = GetCommonLockData(_commonLockData, _containerTypeLockDataItems, _locationLockData, newOrUpdatedLockData, WorkingMode.Assigned);

                            // write data to chip
                            await WriteData(ndef, stateMachineData);

                            // write log of state change
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.CustomerTransfering);
                            newOrUpdatedLockData.State = State.Submitted;
                            newOrUpdatedLockData.ProtectionClass = _locationLockData.ProtectionClass;
                            newOrUpdatedLockData.MaterialNo = _locationLockData.MaterialNo;
                        }

                        // A submit ends any stored pickup session for this SLId, so a later pickup
                        // correction finds nothing for it.
                        RemoveValuesFromNfcSessionContainer(newOrUpdatedLockData.SLId);
                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:Submit(string, byte[], bool, bool) failed.", ex);
                        throw ex;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a correction submission for the SLId parameter.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="locationLockData">Location lock data.</param>
        /// <param name="slId">SLId of the correction lock.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="transactionId">Unique transaction id.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns></returns>
        public async Task<LockData> CorrectSubmissionAsync(Ndef ndef, byte[] generalLockData, byte[] locationLockData, uint slId, string employeeNo,
                                                    Guid transactionId, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        _locationLockData = TryGetCommonLockData<LocationLockData>(locationLockData);

                        // read last lock data state
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null)
                            return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { CustomerId = _locationLockData.CustomerId, EmployeeNo = employeeNo, TransactionId = transactionId };

                        // update to new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check: slid must match
                        newOrUpdatedLockData.CheckSLIdMatch(slId);

                        // check if the transaction state is identical
                        newOrUpdatedLockData.CheckSubmitCorrectable();

                        // do writing only if desired by the application
                        if (writeAllowed)
                        {
                            var newLockDataState = GetSubmitCorrectionLockData(_commonLockData, newOrUpdatedLockData);
                            await WriteData(ndef, newLockDataState);

                            // write log, because the data is successful written in the chip
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.CustomerRevoking);

                            // update chip state
                            newOrUpdatedLockData.State = State.Verified;
                        }

                        // remove session
                        RemoveValuesFromNfcSessionContainer(newOrUpdatedLockData.SLId);
                        VerifyNfcSession(newOrUpdatedLockData);
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:CorrectSubmit(string, byte[], bool, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Posts a pickup for the datas parameter.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="equipmentLockData">Container type lock data.</param>
        /// <param name="locationLockData">Location lock data.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="transactionId">Unique transaction identification.</param>
        /// <param name="forcePickup">Information about the character of supervision.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns>Information to the device.</returns>
        public async Task<LockData> PickupAsync(Ndef ndef, byte[] generalLockData, IList<byte[]> equipmentLockData, byte[] locationLockData, string employeeNo,
                                                    Guid transactionId, bool forcePickup, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData, equipmentLockData, locationLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        _containerTypeLockDataItems = TryGetContainerTypeLockData<ContainerTypeLockData>(equipmentLockData);
                        _locationLockData = TryGetCommonLockData<LocationLockData>(locationLockData);

                        // read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        // if no data found we assume that the chip is not existing, so we abort
                        if (lastLockDataState == null) return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { CustomerId = _locationLockData.CustomerId, EmployeeNo = employeeNo, TransactionId = transactionId, EquipmentNo = _locationLockData.EquipmentNo, OrderNo = _locationLockData.OrderNo, OrderLineNo = _locationLockData.OrderLineNo };

                        // update new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check if pickup is possible
                        newOrUpdatedLockData.CheckPickupable(forcePickup);

                        // do writing only if desired by the application
                        if (writeAllowed)
                        {
                            var stateMachineData = GetCommonLockData(_commonLockData, _containerTypeLockDataItems,
                                _locationLockData, newOrUpdatedLockData, WorkingMode.Sealed);

                            // write data to chip
                            await WriteData(ndef, stateMachineData);

                            // write log of state change
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.CustomerRemoving);
                            newOrUpdatedLockData.State = State.PickedUp;
                            newOrUpdatedLockData.ProtectionClass = _locationLockData.ProtectionClass;
                            newOrUpdatedLockData.MaterialNo = _locationLockData.MaterialNo;
                        }

                        // A pickup does not clear the session, because CorrectPickupAsync needs
                        // the handshake stored during the write.
                        VerifyNfcSession(newOrUpdatedLockData);
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:Pickup(byte[], byte[], byte[], LockData, string, Guid, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a pickup for the datas parameter.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="equipmentLockData">Container type lock data.</param>
        /// <param name="getLocationLockData">Provider of the location lock data by system id and supply point lookup id.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="transactionId">Unique transaction identification.</param>
        /// <param name="forcePickup">Information about the character of supervision.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns>Information to the device.</returns>
        public async Task<LockData> PickupAsync(Ndef ndef, byte[] generalLockData, IList<byte[]> equipmentLockData, Func<uint, uint, Task<byte[]>> getLocationLockData, string employeeNo,
                                                    Guid transactionId, bool forcePickup, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData, equipmentLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        _containerTypeLockDataItems = TryGetContainerTypeLockData<ContainerTypeLockData>(equipmentLockData);

                        // read last state
                        var lastLockDataState = await Nfc.ReadPayloadAsync(-1);
                        // if no data found we assume that the chip is not existing, so we abort
                        if (lastLockDataState == null) return null;

                        uint systemId = 0;
                        uint supplyPointLookupId = 0;

                        // The system id and supply point lookup id are taken from the tag payload
                        // and then used to fetch the matching location lock data.
                        LockData.GetParameters(lastLockDataState, out systemId, out supplyPointLookupId);

                        var locationLockData = await getLocationLockData(systemId, supplyPointLookupId);
                        _locationLockData = TryGetCommonLockData<LocationLockData>(locationLockData);

                        var newOrUpdatedLockData = new LockData() { CustomerId = _locationLockData.CustomerId, EmployeeNo = employeeNo, TransactionId = transactionId, EquipmentNo = _locationLockData.EquipmentNo, OrderNo = _locationLockData.OrderNo, OrderLineNo = _locationLockData.OrderLineNo };

                        // update new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check if pickup is possible
                        newOrUpdatedLockData.CheckPickupable(forcePickup);

                        // do writing only if desired by the application
                        if (writeAllowed)
                        {
                            var stateMachineData = GetCommonLockData(_commonLockData, _containerTypeLockDataItems,
                                _locationLockData, newOrUpdatedLockData, WorkingMode.Sealed);

                            // write data to chip
                            await Nfc.WriteTagAsync(stateMachineData, -1);

                            // write log of state change
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.CustomerRemoving);
                            newOrUpdatedLockData.State = State.PickedUp;
                            newOrUpdatedLockData.ProtectionClass = _locationLockData.ProtectionClass;
                            newOrUpdatedLockData.MaterialNo = _locationLockData.MaterialNo;
                        }

                        VerifyNfcSession(newOrUpdatedLockData);
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:Pickup(byte[], byte[], byte[], LockData, string, Guid, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts correction pickup for the SLId parameter.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="locationLockData">Location lock data.</param>
        /// <param name="slId">SLId of the correction lock.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="transactionId">Unique transaction id.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns></returns>
        public async Task<LockData> CorrectPickupAsync(Ndef ndef, byte[] generalLockData, byte[] locationLockData, uint slId, string employeeNo,
                                                    Guid transactionId, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);
                        _locationLockData = TryGetCommonLockData<LocationLockData>(locationLockData);

                        // read last lock data state
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null)
                            return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { CustomerId = _locationLockData.CustomerId, EmployeeNo = employeeNo, TransactionId = transactionId };

                        // update to new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // check: slid must match
                        newOrUpdatedLockData.CheckSLIdMatch(slId);

                        // check if the transaction state is identical
                        newOrUpdatedLockData.CheckPickupCorrectable();

                        // do writing only if desired by the application
                        if (writeAllowed)
                        {
                            // write corrections commands to chip
                            var newLockDataState = GetPickupCorrectionLockData(_commonLockData, newOrUpdatedLockData);
                            await WriteData(ndef, newLockDataState);

                            // write log, because the data is successful written in the chip
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.CustomerPickupRevoking);

                            // update chip state from the last pickup session; without one, the
                            // supply point's working mode was written
                            newOrUpdatedLockData.State = LockData.GetStateFromWorkingMode(newOrUpdatedLockData.PickupHandshakeCommand?.WorkingMode ?? WorkingMode.Standard);
                            // State, protection class and material number are restored from the
                            // handshake stored at the last pickup, if any, not taken from the new input.
                            if (newOrUpdatedLockData.PickupHandshakeCommand != null)
                            {
                                newOrUpdatedLockData.ProtectionClass = LockData.GetProtectionClassFromGroups(newOrUpdatedLockData.PickupHandshakeCommand.Groups);
                                newOrUpdatedLockData.MaterialNo = LockData.GetMaterialNumber((int)newOrUpdatedLockData.PickupHandshakeCommand.MaterialTypeLookupId, _commonLockData);
                            }
                        }

                        RemoveValuesFromNfcSessionContainer(newOrUpdatedLockData.SLId);
                        VerifyNfcSession(newOrUpdatedLockData);
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication:CorrectPickup(byte[], byte[], LockData) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unregisters a container.
        /// </summary>
        /// <param name="siteNo">Site No.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="slId">SLId of the container wich is going to be unregistered.</param>
        /// <returns>Information as LockData object to the device.</returns>
        public async Task<LockData> UnregisterAsync(string siteNo, string employeeNo, uint slId)
        {
            try
            {
                return await Task.Run(() =>
                {
                    try
                    {
                        var result = new LockData() { SiteNo = siteNo, EmployeeNo = employeeNo, SLId = slId };
                        // Registration events with codes 3 and then 1 are logged without any
                        // contact with a tag. The tag itself is not changed.
                        result.GenerateEvent(null, AutoEventCode.ContainerMaintenance, 3);
                        result.GenerateEvent(null, AutoEventCode.ContainerMaintenance, 1);
                        result.State = State.Unregistered;
                        return result;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.Unregister(byte[], String, String, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unregisters a Retail tag which is attached to a container by NFC.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="siteNo">Site No.</param>
        /// <param name="employeeNo">Employee No.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="writeAllowed">Information about the writeability .</param>
        /// <returns>Information about the unregistration as LockData object.</returns>
        public async Task<LockData> UnregisterAsync(Ndef ndef, string siteNo, string employeeNo, byte[] generalLockData, bool writeAllowed)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);

                        // read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        // if no data found we assume that the chip is not existing, so we abort
                        if (lastLockDataState == null) return null;

                        // prepare return value
                        var newOrUpdatedLockData = new LockData() { SiteNo = siteNo, EmployeeNo = employeeNo };

                        // update new lock data values
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // do unregistration only if desired by application
                        if (writeAllowed)
                        {
                            // perform unregister on chip
                            var newLockDataState = GetCommonLockData(_commonLockData, new ContainerTypeLockData(), null, newOrUpdatedLockData, WorkingMode.Production);
                            await WriteData(ndef, newLockDataState);

                            // write log of state change
                            newOrUpdatedLockData.GenerateEvent(_commonLockData, AutoEventCode.ContainerMaintenance, 1);
                            newOrUpdatedLockData.State = State.Unregistered;
                        }

                        // remove session
                        RemoveValuesFromNfcSessionContainer(newOrUpdatedLockData.SLId);
                        VerifyNfcSession(newOrUpdatedLockData);
                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.Unregister(byte[], String, String, bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Identifies a container.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <returns>Information about the identification as LockData object.</returns>
        public async Task<LockData> IdentifyAsync(Ndef ndef, byte[] generalLockData)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);

                        // read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null) return null;

                        // indentify (no state will be changed.)
                        var newOrUpdatedLockData = new LockData();
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);
                        // Identify writes a response frame to the tag even though the state does
                        // not change.
                        var identificationResponse = GetCommonLockData(_commonLockData, _containerTypeLockDataItems, _locationLockData, newOrUpdatedLockData, WorkingMode.Undefined);
                        await WriteData(ndef, identificationResponse);

                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.Identify(byte[], byte[], bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the state if a container.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="state">New state of the container.</param>
        /// <returns>Information about the state setting as LockData object.</returns>
        [Obsolete]
        public async Task<LockData> SetStateAsync(Ndef ndef, byte[] generalLockData, State state)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        // check parameters
                        CheckParameters(generalLockData);

                        _commonLockData = TryGetCommonLockData<CommonLockData>(generalLockData);

                        // read last state
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null) return null;

                        var newOrUpdatedLockData = new LockData();
                        newOrUpdatedLockData.Update(lastLockDataState, _commonLockData);

                        // The comparison is with an empty string, so any equipment number that is
                        // non-empty after the IsNullOrEmpty check leads to the exception.
                        if (!string.IsNullOrEmpty(newOrUpdatedLockData.EquipmentNo) && newOrUpdatedLockData.EquipmentNo.ToUpperInvariant() != "".ToUpperInvariant())
                            throw new BO.Exceptions.InvalidOperationException("");

                        // write the working mode of the new state
                        var stateMachineData = GetCommonLockData(_commonLockData, new ContainerTypeLockData(), null, newOrUpdatedLockData, TransferState(state));
                        await WriteData(ndef, stateMachineData);

                        // remove session
                        RemoveValuesFromNfcSessionContainer(newOrUpdatedLockData.SLId);
                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.Identify(byte[], byte[], bool) failed.", ex);
                        throw;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Prepares a shipment of a Retail tag. The tag can switch to a shipment mode for tranport to another destination.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="shipment">Shipment to prepare.</param>
        /// <returns>Lock data.</returns>
        public async Task<LockData> PrepareShipmentAsync(Ndef ndef, Shipment shipment)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        //Get lock data from tag.
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null)
                            return null;

                        //Write data to tag
                        var newOrUpdatedLockData = await WriteShipment(lastLockDataState, ndef, shipment, ShipmentState.Prepare);
                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.PrepareShipmentAsync(Ndef, Shipment) failed.", ex);
                        throw ex;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the Retail tag ready for shipment. A tag which is switched to shipment mode will get an acknowledgement to to transport.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="shipment">Shipment to ready for.</param>
        /// <returns>Lock data.</returns>
        public async Task<LockData> ReadyForShippingAsync(Ndef ndef, Shipment shipment)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        //Get lock data from tag.
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null)
                            return null;

                        var newOrUpdatedLockData = await WriteShipment(lastLockDataState, ndef, shipment, ShipmentState.Ready);
                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.ReadyForShippingAsync(Ndef, Shipment) failed.", ex);
                        throw ex;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Puts a tag into a shipped mode, that a tag is shipped for one or more days.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="shipment">Shipment to set shipment mode for.</param>
        /// <returns>Lock data.</returns>
        public async Task<LockData> ReturnShipmentAsync(Ndef ndef, Shipment shipment)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        //Get lock data from tag.
                        var lastLockDataState = GetLockDataState(ndef);
                        if (lastLockDataState == null)
                            return null;

                        var newOrUpdatedLockData = await WriteShipment(lastLockDataState, ndef, shipment, ShipmentState.Return);
                        VerifyNfcSession(newOrUpdatedLockData);

                        return newOrUpdatedLockData;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogError("Communication.ReturnShipmentAsync(Ndef, Shipment) failed.", ex);
                        throw ex;
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts a State into a LockData WorkingMode.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private WorkingMode TransferState(State state)
        {
            // Submitted maps to SupplyPoint, not Submit. Any state that is not listed maps to
            // Register.
            switch (state)
            {
                case State.PreSubmitted:
                    return WorkingMode.Assigned;
                case State.Submitted:
                    return WorkingMode.Standard;
                case State.PickedUp:
                    return WorkingMode.Sealed;
                case State.Emptied:
                    return WorkingMode.Emptied;
                default:
                    return WorkingMode.Neutral;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Analyzes the general lock data and returns the correction commands for the Tag.
        /// </summary>
        /// <param name="generalLockData">General boundary container.</param>
        /// <param name="lockData">Reference to the lock data to update on demand.</param>
        /// <returns>Byte array for the Tag.</returns>
        private byte[] GetPickupCorrectionLockData(CommonLockData generalLockData, LockData lockData)
        {
            IEnumerable<byte[]> resultString = new List<byte[]>();

            // search in StateMachineData
            var generalBoundaryContainer = JsonConvert.DeserializeObject<CommonLockData>(JsonConvert.SerializeObject(generalLockData));

            // MERs
            resultString = resultString.Concat(GetNfcSessionDtpData(lockData.SLId)).ToArray();

            // add handshake
            lockData.PickupHandshakeCommand = GetNfcSessionData(lockData.SLId);

            if (generalBoundaryContainer?.Commands != null)
            {
                DTPHandler h = new DTPHandler();
                // Walks the list from the end so that RemoveAt only shifts entries that have
                // already been visited. Entries still to be checked keep their index.
                for (int i = generalBoundaryContainer.Commands.Count - 1; i >= 0; i--)
                {
                    var command = h.CreateDTPCommand(generalBoundaryContainer.Commands[i]);

                    // check if command type is 11/09 = marker
                    if (command.CommandCode.SequenceEqual(new byte[] { 17, 9 }) && command.DestinationAddress != uint.MaxValue)
                    {
                        // change write marker value; get value from device informations
                        generalBoundaryContainer.Commands[i] = CreateCommandSetMarker(command, GetMarkerMode(lockData.SLId)); // Tag MarkerMode
                    }

                    // Besides the rebuilt markers, only two kinds of command survive. One is a
                    // working mode command (17/17) whose destination equals the session's working
                    // mode (a stored Pickup maps to SupplyPoint). The other is the UTC command
                    // (2/0). Everything else, including markers addressed to uint.MaxValue, is
                    // removed.
                    if (!command.CommandCode.SequenceEqual(new byte[] { 17, 9 }) || command.DestinationAddress == uint.MaxValue)
                    {
                        // keep only the working mode of the last session and the UTC command
                        if (!command.CommandCode.SequenceEqual(new byte[] { 17, 17 }) || command.DestinationAddress != GetWorkingModeOfNfcSession(lockData.SLId))
                        {
                            if (!command.CommandCode.SequenceEqual(new byte[] { 2, 0 }))
                            {
                                generalBoundaryContainer.Commands.RemoveAt(i);
                            }
                        }
                    }
                }
                resultString = resultString.Concat(generalBoundaryContainer.Commands);
            }

            return ConvertFormString(resultString, lockData).ToArray();
        }

        /// <summary>
        /// Analyzes the general lock data and returns the submit correction commands for the Tag.
        /// </summary>
        /// <param name="generalLockData">General boundary container.</param>
        /// <param name="lockData">Reference to the lock data.</param>
        /// <returns>Byte array for the Tag.</returns>
        private byte[] GetSubmitCorrectionLockData(CommonLockData generalLockData, LockData lockData)
        {
            IEnumerable<byte[]> resultString = new List<byte[]>();

            // search in StateMachineData
            var generalBoundaryContainer = JsonConvert.DeserializeObject<CommonLockData>(JsonConvert.SerializeObject(generalLockData));

            if (generalBoundaryContainer?.Commands != null)
            {
                var h = new DTPHandler();
                for (int i = generalBoundaryContainer.Commands.Count - 1; i >= 0; i--)
                {
                    var command = h.CreateDTPCommand(generalBoundaryContainer.Commands[i]);

                    // For a submit correction, only the Register working mode command (17/17 with
                    // destination Register) and the UTC command (2/0) are kept.
                    if (!command.CommandCode.SequenceEqual(new byte[] { 17, 17 }) || command.DestinationAddress != (uint)WorkingMode.Neutral)
                    {
                        if (!command.CommandCode.SequenceEqual(new byte[] { 2, 0 }))
                        {
                            generalBoundaryContainer.Commands.RemoveAt(i);
                        }
                    }
                }

                resultString = resultString.Concat(generalBoundaryContainer.Commands);
            }

            return ConvertFormString(resultString, lockData).ToArray();
        }

        /// <summary>
        /// Gets the data as a byte array containing the state machine data.
        /// </summary>
        /// <param name="generalBoundaryContainer">General boundary container.</param>
        /// <param name="equipmentType">Selected equipment type.</param>
        /// <param name="locationLockData">Additional container type lock data.</param>
        /// <param name="lockData">Location lock data to write.</param>
        /// <param name="workingMode">Working mode for the operation.</param>
        /// <returns>State machine data as byte array.</returns>
        private byte[] GetCommonLockData(CommonLockData generalBoundaryContainer, ContainerTypeLockData equipmentType, LocationLockData locationLockData, LockData lockData, WorkingMode workingMode)
        {
            IEnumerable<byte[]> resultString = new List<byte[]>();

            // search in StateMachineData
            var boundaryContainer = JsonConvert.DeserializeObject<CommonLockData>(JsonConvert.SerializeObject(generalBoundaryContainer));
            // Deep copies are made here as well, so the container type and location command lists
            // can be edited without touching the parsed inputs. A null input serializes to "null"
            // and comes back as null.
            var equipmentTypeContainer = JsonConvert.DeserializeObject<ContainerTypeLockData>(JsonConvert.SerializeObject(equipmentType));
            var equipmentContainer = JsonConvert.DeserializeObject<LocationLockData>(JsonConvert.SerializeObject(locationLockData));

            // container type commands
            if (workingMode != WorkingMode.Undefined && workingMode != WorkingMode.Sealed && equipmentTypeContainer?.Commands != null)
            {
                var h = new DTPHandler();
                for (int i = equipmentTypeContainer.Commands.Count - 1; i >= 0; i--)
                {
                    // Only the command code is compared here, so every 17/28 entry is removed, not
                    // just the first one.
                    if (h.CreateDTPCommand(equipmentTypeContainer.Commands[i]).CommandCode.SequenceEqual(new byte[] { 17, 28 }) && equipmentContainer != null)
                    {
                        equipmentTypeContainer.Commands.RemoveAt(i);
                    }
                }

                resultString = resultString.Concat(equipmentTypeContainer.Commands);
            }

            // location commands
            if (workingMode != WorkingMode.Undefined && equipmentContainer?.Commands != null)
            {
                var h = new DTPHandler();
                for (int i = equipmentContainer.Commands.Count - 1; i >= 0; i--)
                {
                    var command = h.CreateDTPCommand(equipmentContainer.Commands[i]);

                    // The location's 17/28 command is replaced with a new 17/28 frame that carries
                    // the equipment id of the tag being written.
                    if (command.CommandCode.SequenceEqual(new byte[] { 17, 28 }))
                    {
                        equipmentContainer.Commands[i] = CreateCommandSetSupplyPoint(command, lockData.EquipmentId);
                    }
                    else if (workingMode == WorkingMode.Sealed &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 11 }) &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 9 }) &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 2 }) &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 28 }))
                    {
                        equipmentContainer.Commands.RemoveAt(i);
                    }
                }

                resultString = resultString.Concat(equipmentContainer.Commands);
            }

            // general commands
            if (boundaryContainer?.Commands != null)
            {
                var h = new DTPHandler();
                for (int i = boundaryContainer.Commands.Count - 1; i >= 0; i--)
                {
                    var command = h.CreateDTPCommand(boundaryContainer.Commands[i]);
                    // The branches below are tested in order and the first match removes the
                    // command. A command that matches none is kept.
                    var isMarker = command.CommandCode.SequenceEqual(new byte[] { 17, 9 });

                    // When location data is present, every general marker is dropped, whatever its
                    // destination.
                    if (isMarker && equipmentContainer != null)
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (command.CommandCode.SequenceEqual(new byte[] { 17, 17 }) && command.DestinationAddress != (uint)workingMode)
                    {
                        // remove working modes of other operations
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (workingMode != WorkingMode.Production && command.CommandCode.SequenceEqual(new byte[] { 17, 28 }))
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (workingMode == WorkingMode.Production &&
                             !isMarker &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 28 }) &&
                             !command.CommandCode.SequenceEqual(new byte[] { 2, 0 }))
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (isMarker && workingMode == WorkingMode.Production && command.DestinationAddress != uint.MaxValue)
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (isMarker && workingMode != WorkingMode.Production && command.DestinationAddress == uint.MaxValue)
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (workingMode == WorkingMode.Sealed &&
                             !command.CommandCode.SequenceEqual(new byte[] { 17, 17 }) &&
                             !command.CommandCode.SequenceEqual(new byte[] { 2, 0 }))
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (workingMode == WorkingMode.Undefined && !command.CommandCode.SequenceEqual(new byte[] { 2, 0 }))
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                    else if (workingMode != WorkingMode.Emptied && command.CommandCode.SequenceEqual(new byte[] { 48, 1 }))
                    {
                        boundaryContainer.Commands.RemoveAt(i);
                    }
                }

                resultString = resultString.Concat(boundaryContainer.Commands);
            }

            // store the session of a pickup for later corrections
            if (workingMode == WorkingMode.Sealed)
            {
                AddOrUpdateNfcSession(lockData.SLId, lockData.HandshakeCommand);
            }

            // The frame order is container type commands, then location commands, then general
            // commands. The result is empty when lockData has no handshake command.
            return ConvertFormString(resultString, lockData).ToArray();
        }

        /// <summary>
        /// Gets the data as a byte array containing the state machine data.
        /// </summary>
        /// <param name="generalBoundaryContainer">General boundary container.</param>
        /// <param name="equipmentTypes">List of equipment types that are available.</param>
        /// <param name="locationLockData">Additional container type lock data.</param>
        /// <param name="lockData">Location lock data to write.</param>
        /// <param name="workingMode">Working mode for the operation.</param>
        /// <returns>State machine data as byte array.</returns>
        private byte[] GetCommonLockData(CommonLockData generalBoundaryContainer, IList<ContainerTypeLockData> equipmentTypes, LocationLockData locationLockData, LockData lockData, WorkingMode workingMode)
        {
            // determine the container type to send
            ContainerTypeLockData selectedContainer = null;
            // Identify needs no container type, so it passes null and skips the lookup, along with
            // the exceptions it can raise.
            if (workingMode != WorkingMode.Undefined)
            {
                // FirstOrDefault on key/value pairs yields a default pair with a null Key when no
                // lookup maps to the tag's EquipmentId. That case is reported as an unregistered
                // container.
                var containerTypeLookup = generalBoundaryContainer.ContainerTypeLookups.FirstOrDefault(e => e.Value == lockData.EquipmentId);
                if (containerTypeLookup.Key == null)
                    throw new ContainerNotRegisteredException(lockData.SLId.ToString(), string.Empty);

                // The lookup key is matched against EquipmentNo. If the lookup exists but none of
                // the supplied container types carries that number, an EquipmentNotFoundException
                // is raised.
                selectedContainer = equipmentTypes.FirstOrDefault(e => e.EquipmentNo == containerTypeLookup.Key);
                if (selectedContainer == null)
                    throw new EquipmentNotFoundException(containerTypeLookup.Key, "WASO not found.");
            }

            return GetCommonLockData(generalBoundaryContainer, selectedContainer, locationLockData, lockData, workingMode);
        }

        /// <summary>
        /// Puts a list of list of bytes to a list of bytes as data to send with NFC.
        /// </summary>
        /// <param name="dtpData">DTP Handshake as list of list of byte (byte[])</param>
        /// <param name="lockData">LockData object.</param>
        /// <returns>List of bytes for the NFC interface.</returns>
        private IEnumerable<byte> ConvertFormString(IEnumerable<byte[]> dtpData, LockData lockData)
        {
            // Without a handshake there is no session key for encryption, so nothing is produced.
            // WriteData would then write a record with an empty payload.
            if (lockData == null || lockData.HandshakeCommand == null)
            {
                return new List<byte>();
            }

            // The symmetric key comes from the tag's own handshake session data, so frames
            // encrypted here match only that tag and session.
            var encryption = new SymmetricEncryption(lockData.HandshakeCommand.SessionData);
            var resultString = new List<byte>();

            try
            {
                DTPHandler h = new DTPHandler();
                // This is the tag clock minus the phone clock, in seconds, using local time on
                // both sides.
                var timeDifference = DateTime.Now.Subtract(lockData.HandshakeCommand.CurrentLockDateTime).TotalSeconds;

                // A difference of more than 10 seconds either way triggers a clock set. For
                // example, a tag 15 s behind gives a difference of 15, so a time set frame (17/16)
                // is inserted in front of every UTC command frame (2/0).
                var timeTest = timeDifference > 10d || timeDifference < -10d;
                var utcCommand = new byte[] { 2, 0 };

                foreach (var item in dtpData)
                {
                    // Only the first command found in each item decides whether it is the UTC
                    // command.
                    var dtpCommand = h.FindDTPCommands(item)[0];

                    // Plain frames are returned unchanged. Frames whose flag bits ask for
                    // encryption are rebuilt with encrypted data.
                    var data = GetDtpFrameWithEncryptedData(item, lockData, encryption);

                    // check if item is UTC command and the tag time differs
                    if (timeTest && dtpCommand != null && dtpCommand.CommandCode.SequenceEqual(utcCommand))
                    {
                        // set the current time before
                        var utcSetForSend = CreateDTPUtcForSendToDevice();
                        resultString = resultString.Concat(utcSetForSend).ToList();
                    }

                    resultString = resultString.Concat(data).ToList();
                }
            }
            catch (Exception) { throw; }

            return resultString;
        }

        /// <summary>
        /// Generates a valid array of bytes for the Tag. It encrypts data on demand.
        /// </summary>
        /// <param name="dtpFrame">Dtp frame to examine.</param>
        /// <param name="lockData">Container informations.</param>
        /// <param name="encryption">Encryption object to encrypt data on demand.</param>
        /// <returns></returns>
        private byte[] GetDtpFrameWithEncryptedData(byte[] dtpFrame, LockData lockData, SymmetricEncryption encryption)
        {
            // Bits 4 and 5 of the protocol format byte at index 2 mark a frame whose data has to
            // be encrypted. If neither bit is set, the frame is passed through untouched.
            var checkDtp = dtpFrame[2]; // DTP Command Position 3 = index 2

            if (!checkDtp.IsBitSet(4) && !checkDtp.IsBitSet(5))
                return dtpFrame;

            var h = new DTPHandler();
            var foundCommand = h.FindDTPCommands(dtpFrame);
            // Exactly one command is expected per frame. A frame containing none also fails this
            // check.
            if (foundCommand == null || foundCommand.Count != 1)
                throw new BO.Exceptions.InvalidOperationException("Found more than one dtp command in dtp byte[]");

            // we need only the data
            // the first command is enough
            var dtpCommand = foundCommand[0];

            // The data is encrypted with the session key, the command's source address and the
            // tag's SystemId. The original frame's DataLength and CRC are copied unchanged after
            // this.
            var resultString = encryption.Encrypt(dtpCommand.Data, dtpCommand.SourceAddress, lockData.SystemId);
            var result = new List<byte>();
            try
            {
                // now encrypt
                result = new List<byte>()
                {
                    (byte)ControlSequence.ESC,
                    (byte)ControlSequence.STX,
                    dtpCommand.ProtocolFormat
                };

                if (dtpCommand.UseTypeOfFrame == UseTypeOfFrame.On)
                {
                    result = result.Concat(new byte[] { dtpCommand.TypeOfFrame }).ToList();
                }

                result = result.Concat(dtpCommand.CommandCode)
                                    .Concat(BitConverter.GetBytes(dtpCommand.DataLength))
                                    .ToList();

                if (dtpCommand.UseSourceDestinationAddress == UseSourceDestinationAddress.On)
                {
                    result = result.Concat(BitConverter.GetBytes(dtpCommand.SourceAddress)).Concat(BitConverter.GetBytes(dtpCommand.DestinationAddress)).ToList();
                }

                if (dtpCommand.UseSequenceNumber == UseSequenceNumber.On)
                {
                    result = result.Concat(BitConverter.GetBytes(dtpCommand.SequenceNumber)).ToList();
                }

                result = result.Concat(resultString)
                                .Concat(BitConverter.GetBytes(dtpCommand.CRC))
                                .Concat(new byte[] { (byte)ControlSequence.ESC, (byte)ControlSequence.ETX })
                                .ToList();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Stop_B3Command convert failed. ", ex);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the supply point command set.
        /// </summary>
        /// <param name="command">Command to use as basic command.</param>
        /// <param name="equipmentId">Equipment id to use.</param>
        /// <returns>Changed command.</returns>
        private byte[] CreateCommandSetSupplyPoint(DTPCommand command, int equipmentId)
        {
            // The data is rebuilt as bytes 0 to 5 from the source, then bytes 6 to 9 replaced by
            // the equipment id as 4 bytes, then bytes 10 to 13 from the source. That gives 14
            // bytes from a source of at least 14. Any bytes past 13 are dropped, and a shorter
            // source gives a shorter result.
            var dataPart = command.Data.Take(6).ToList();
            dataPart.AddRange(BitConverter.GetBytes((uint)equipmentId));
            dataPart.AddRange(command.Data.Skip(10).Take(4));

            var writeCommand = new DTPCommand();
            // Whatever command came in, the result is always a 17/28 frame with no addresses,
            // sequence number or type of frame.
            writeCommand.CommandCode = new byte[] { 17, 28 };
            writeCommand.CommandDirection = CommandDirection.Request;
            writeCommand.UseSequenceNumber = UseSequenceNumber.Off;
            writeCommand.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
            writeCommand.UseTypeOfFrame = UseTypeOfFrame.Off;
            writeCommand.Data = dataPart.ToArray();

            return writeCommand.GetNFCByteArray();
        }

        /// <summary>
        /// Gets the marker command set.
        /// </summary>
        /// <param name="command">Command to use as basic command.</param>
        /// <param name="markerMode">Marker mode to use.</param>
        /// <returns>Changed command.</returns>
        private byte[] CreateCommandSetMarker(DTPCommand command, byte markerMode)
        {
            // The data is rebuilt as bytes 0 to 32 from the source, byte 33 replaced by the marker
            // mode, then bytes 34 to 51. That gives 52 bytes from a source of at least 52.
            var dataPart = command.Data.Take(33).ToList();
            dataPart.Add(markerMode);
            dataPart.AddRange(command.Data.Skip(34).Take(18));

            var writeCommand = new DTPCommand();
            writeCommand.CommandCode = new byte[] { 17, 9 };
            writeCommand.CommandDirection = CommandDirection.Request;
            writeCommand.UseSequenceNumber = UseSequenceNumber.Off;
            writeCommand.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
            writeCommand.UseTypeOfFrame = UseTypeOfFrame.Off;
            writeCommand.Data = dataPart.ToArray();

            return writeCommand.GetNFCByteArray();
        }

        /// <summary>
        /// Creates the DTP utc command and generates a DTP0026 utc command as bytes.
        /// </summary>
        /// <returns>DTP command as byte.</returns>
        private byte[] CreateDTPUtcForSendToDevice()
        {
            // send UTC
            var dateTimeUtc = DateTime.Now;
            var utcDtpData = new List<byte>
            {
                0 // set time
            };
            // The time follows the leading 0 byte as seconds, produced by the ToByteArrayAsSeconds
            // extension.
            utcDtpData = utcDtpData.Concat(dateTimeUtc.ToByteArrayAsSeconds(true)).ToList();

            var utc = new DTPCommand();
            utc.CommandCode = new byte[] { 17, 16 };
            utc.CommandDirection = CommandDirection.Request;
            utc.UseSequenceNumber = UseSequenceNumber.Off;
            utc.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
            utc.UseTypeOfFrame = UseTypeOfFrame.Off;

            utc.Data = utcDtpData.ToArray();
            return utc.GetNFCByteArray();
        }

        /// <summary>
        /// Interprets the other bytes that contains DTP commands.
        /// </summary>
        /// <param name="uint8Array">DTP data as byte array.</param>
        /// <param name="lockData">Container informations.</param>
        /// <returns>DTP data as IEnumerable of byte.</returns>
        private byte[] GetDtpDataInterpretedDTP26(byte[] uint8Array, LockData lockData)
        {
            return new byte[0];
        }

        private void VerifyNfcSession(LockData lockData)
        {

        }

        /// <summary>
        /// Tries to extract a common lock data model from a byte array.
        /// </summary>
        /// <typeparam name="T">Type of the common lock data model to extract.</typeparam>
        /// <param name="data">Data to extract the common lock data model from.</param>
        /// <returns>Common lock data model extracted from the byte data.</returns>
        private T TryGetCommonLockData<T>(byte[] data) where T : LockDataBase
        {
            // Inputs have already passed CheckParameters in the public methods. The one exception
            // is the location data in the correction methods, which is not checked there.
            return LockDataBase.FromByteArray<T>(data);
        }

        /// <summary>
        /// Tries to extract a list of container type lock data objects from a list fo arrays of bytes.
        /// </summary>
        /// <typeparam name="T">Type of fhe list of container type lock data objects.</typeparam>
        /// <param name="data">List of the list of byte array.</param>
        /// <returns>List of extracted container type lock data objects.</returns>
        private IList<T> TryGetContainerTypeLockData<T>(IList<byte[]> data) where T : LockDataBase
        {
            IList<T> resultList = new List<T>();

            // A null list throws here. An empty list gives an empty result, which later makes the
            // container lookup fail with EquipmentNotFoundException.
            foreach (var equipment in data)
            {
                resultList.Add(this.TryGetCommonLockData<T>(equipment));
            }
            return resultList;
        }

        /// <summary>
        /// Checks if the given parameters are valid, otherwise throws an exception.
        /// </summary>
        /// <param name="parameterObjects">Objects to check.</param>
        private void CheckParameters(params object[] parameterObjects)
        {
            foreach (var obj in parameterObjects)
            {
                // Each argument must be non-null. A byte array must have at least one byte, and a
                // list of byte arrays must have at least one entry. The entries inside such a list
                // are not checked.
                if (obj == null || (obj is byte[] && (obj as byte[]).Length == 0) || (obj is IList<byte[]> && (obj as IList<byte[]>).Count == 0))
                {
                    throw new BO.Exceptions.ArgumentException("No parameters are allowed to be null or empty.");
                }
            }
        }

        /// <summary>
        /// Reads the current lock data state from the tag after checking the license.
        /// </summary>
        /// <returns>Payload of the first record of the tag.</returns>
        private byte[] GetLockDataState(Ndef ndef)
        {
            ApplicationLogger.LogInfo("Reading from NFC tag");
            // The licence is checked before every read, so an invalid licence stops the operation
            // before anything is written.
            CheckModuleLicense();
            ApplicationLogger.LogInfo("NFC data read ready.");

            // read from chip; a tag without a message gives null
            return ndef.CachedNdefMessage?.GetRecords()[0].GetPayload();
        }

        private static NdefRecord[] ReadNdefMessage(Ndef ndef)
        {
            return ndef.CachedNdefMessage.GetRecords();
        }

        /// <summary>
        /// Writes a Retail tag.
        /// </summary>
        /// <param name="ndef">Nfc connection.</param>
        /// <param name="generalLockData">General lock data.</param>
        /// <param name="shipment">Container type lock datas.</param>
        /// <param name="shipmentState">Shipment state.</param>
        /// <returns>LockData object after writing the tag.</returns>
        private static async Task<LockData> WriteShipment(byte[] generalLockData, Ndef ndef, Shipment shipment, ShipmentState shipmentState)
        {
            var result = new LockData();
            // The shipment's container SLIds are passed along with the target state when the
            // result is built from the tag data.
            result.Update(generalLockData, shipment.Containers.Select(x => x.SLId), shipmentState);

            byte[] data = null;
            // Each state has its own payload builder. Any other state returns null without writing
            // to the tag.
            switch (shipmentState)
            {
                case ShipmentState.Prepare:
                    data = new PrepareShipmentPayloadBuilder().CreateTeleControlCommand(shipment, result.SLId);
                    break;
                case ShipmentState.Ready:
                    data = new ShipmentPayloadBuilder().CreateTeleControlCommand(shipment, result.SLId);
                    break;
                case ShipmentState.Return:
                    data = new ProtocolFile().CreateTeleControlCommand(shipment, result.SLId);
                    break;
                default:
                    return null;
            }

            await WriteData(ndef, data);
            return result;
        }

        public static async Task WriteData(Ndef ndef, byte[] data)
        {
            try
            {
                var recs = ReadNdefMessage(ndef);
                // The new message holds one well-known record that reuses the type of the current
                // first record, has no id, and carries the built data as payload.
                NdefMessage msg = new NdefMessage(new NdefRecord(NdefRecord.TnfWellKnown, recs[0].GetTypeInfo(), null, data));
                await ndef.WriteNdefMessageAsync(msg);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the module license. Throws an exception if the license is not valid.
        /// </summary>
        private static void CheckModuleLicense()
        {
            // check license first if a registration module is set
            if (_registrationModule != null)
            {
                try
                {
                    ApplicationLogger.LogInfo("Checking registration.");
                    var regInfo = _registrationModule.CheckRegistration();
                    ApplicationLogger.LogInfo(string.Format("Registration check result: {0}", "null", "null", regInfo.Status));
                    // A status not listed here is treated the same as Ok.
                    switch (regInfo.Status)
                    {
                        case LicenseStatus.Active:
                            break;
                        case LicenseStatus.Unlicensed:
                            throw new UnlicensedException();
                        case LicenseStatus.Expired:
                            throw new RegistrationExpiredException();
                        case LicenseStatus.HandheldsRegistrationLimitExceeded:
                            throw new RegistrationLimitExceededException();
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("Exception occured while checking registration.", ex);
                    throw ex;
                }
            }
            else
            {
                // Without a registration module, the missing module is only logged and the tag is
                // still read.
                ApplicationLogger.LogError("Nfc does not work, because the instance of the registration module has not been passed to the service.");
            }
        }

        #endregion

        #region session informations

        /// <summary>
        /// Setups a nfc session. Called before a nfc command is sent.
        /// </summary>
        /// <param name="slId">Session ID.</param>
        private void AddOrUpdateNfcSession(uint slId, HandshakeStartSessionCommand value)
        {
            // All session access goes through this lock because the operations run on thread pool
            // tasks. An existing entry for the SLId is overwritten.
            lock (_lockNfcSessionContainerObject)
            {
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    _nfcSessionContainer[slId] = value;
                }
                else
                {
                    _nfcSessionContainer.Add(slId, value);
                }
            }
        }

        /// <summary>
        /// Gets the marker mode from the nfc session container by SLId.
        /// </summary>
        /// <param name="slId">SLId to find in the nfc session container.</param>
        /// <returns>Marker mode which was sent before to the Tag.</returns>
        private byte GetMarkerMode(uint slId)
        {
            // When no session is stored, marker mode 1 is used.
            var result = (byte)1;
            lock (_lockNfcSessionContainerObject)
            {
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    result = _nfcSessionContainer[slId].MarkerMode;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the working mode from the last nfc session container by SLId.
        /// </summary>
        /// <param name="slId">SLId to find in the nfc session container.</param>
        /// <returns>Working mode which was sent before to the Tag.</returns>
        private uint GetWorkingModeOfNfcSession(uint slId)
        {
            // A stored Pickup session is mapped to SupplyPoint. With no session stored,
            // SupplyPoint is returned as well.
            var result = WorkingMode.Standard;
            lock (_lockNfcSessionContainerObject)
            {
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    result = _nfcSessionContainer[slId].WorkingMode;
                    switch (result)
                    {
                        case WorkingMode.Sealed:

                            // Supply point
                            result = WorkingMode.Standard;
                            break;
                        default:
                            break;
                    }

                }
            }
            return (uint)result;
        }

        /// <summary>
        /// Gets the last nfc session stored in the nfc session container by the SLId.
        /// </summary>
        /// <param name="slId">SLId to find in the nfc session container.</param>
        /// <returns>HandshakeStartSession object which was sent before to the Tag.</returns>
        private HandshakeStartSessionCommand GetNfcSessionData(uint slId)
        {
            lock (_lockNfcSessionContainerObject)
            {
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    return _nfcSessionContainer[slId];
                }
                else return null;
            }
        }

        /// <summary>
        /// Gets the first DTP informations written in the handshake session.
        /// </summary>
        /// <param name="slId">SLId to find in the nfc session container.</param>
        /// <returns>DTP informations as list of bytes but with DTP delimiters at start and end.</returns>
        private IList<byte[]> GetNfcSessionDtpData(uint slId)
        {
            lock (_lockNfcSessionContainerObject)
            {
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    var responses = new List<byte[]>();

                    var session = _nfcSessionContainer[slId];
                    var customerLookupId = session.CustomerLookupId;
                    // The data is four zero bytes followed by the low three bytes of
                    // CustomerLookupId in machine byte order. For example, 0x00123456 gives
                    // 0,0,0,0,0x56,0x34,0x12 on a little-endian device, and the highest byte is
                    // dropped.
                    var data = new byte[] { 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(customerLookupId).Take(3)).ToArray();

                    var writeCommandGeneralConfig = new DTPCommand();
                    writeCommandGeneralConfig.CommandCode = new byte[] { 17, 2 };
                    writeCommandGeneralConfig.CommandDirection = CommandDirection.Request;
                    writeCommandGeneralConfig.UseSequenceNumber = UseSequenceNumber.Off;
                    writeCommandGeneralConfig.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
                    writeCommandGeneralConfig.UseTypeOfFrame = UseTypeOfFrame.Off;
                    writeCommandGeneralConfig.Data = data;
                    responses.Add(writeCommandGeneralConfig.GetNFCByteArray());

                    // The data is a 0 byte, the UseEmptyCheckCard flag, then CustomerLookupId,
                    // ContainerTypeLookupId and MaterialTypeLookupId, each in BitConverter layout.
                    data = new byte[] { 0 }
                              .Concat(new byte[] { session.UseEmptyCheckCard })
                                .Concat(BitConverter.GetBytes(session.CustomerLookupId))
                                .Concat(BitConverter.GetBytes(session.ContainerTypeLookupId))
                                .Concat(BitConverter.GetBytes(session.MaterialTypeLookupId))
                                .ToArray();

                    var writeCommandPickupConfig = new DTPCommand();
                    writeCommandPickupConfig.CommandCode = new byte[] { 17, 28 };
                    writeCommandPickupConfig.CommandDirection = CommandDirection.Request;
                    writeCommandPickupConfig.UseSequenceNumber = UseSequenceNumber.Off;
                    writeCommandPickupConfig.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
                    writeCommandPickupConfig.UseTypeOfFrame = UseTypeOfFrame.Off;
                    writeCommandPickupConfig.Data = data;
                    responses.Add(writeCommandPickupConfig.GetNFCByteArray());

                    // A 0 byte followed by the session's group bytes.
                    data = new byte[] { 0 }.Concat(session.Groups).ToArray();

                    var writeCommandValue = new DTPCommand();
                    writeCommandValue.CommandCode = new byte[] { 17, 11 };
                    writeCommandValue.CommandDirection = CommandDirection.Request;
                    writeCommandValue.UseSequenceNumber = UseSequenceNumber.Off;
                    writeCommandValue.UseSourceDestinationAddress = UseSourceDestinationAddress.Off;
                    writeCommandValue.UseTypeOfFrame = UseTypeOfFrame.Off;
                    writeCommandValue.Data = data;
                    responses.Add(writeCommandValue.GetNFCByteArray());

                    // The frames are always produced in the order 17/2, 17/28, 17/11. With no
                    // session stored, the list is empty.
                    return responses.ToArray();
                }
                else return new List<byte[]>();
            }
        }

        /// <summary>
        /// Removes all informations related to the SLId in the NFC session container.
        /// </summary>
        /// <param name="slId">SLId to remove.</param>
        private void RemoveValuesFromNfcSessionContainer(uint slId)
        {
            lock (_lockNfcSessionContainerObject)
            {
                // Removing an SLId that has no stored session does nothing.
                if (_nfcSessionContainer.ContainsKey(slId))
                {
                    _nfcSessionContainer.Remove(slId);
                }
            }
        }

        #endregion
    }
}
