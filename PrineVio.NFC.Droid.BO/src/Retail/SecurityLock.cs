using BRIDALIA.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PrineVio.NFC.Droid.Utilities;

namespace PrineVio.NFC.Droid.BO.Retail
{
    public class SecurityLock
    {
        /// <summary>
        /// Identifier of the lock
        /// </summary>
        private string _Id;
        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        /// <summary>
        /// Count of the generated Mastercodes
        /// </summary>
        private int _MastercodesCount = 3;
        public int MastercodesCount
        {
            get { return _MastercodesCount; }
            set { _MastercodesCount = value; }
        }

        private int _MastercodesDigitsLength = 8;
        public int MastercodesDigitsLength
        {
            get { return _MastercodesDigitsLength; }
            set { _MastercodesDigitsLength = value; }
        }

        /// <summary>
        /// Starts empty rather than null, so callers can append chunks without a null check.
        /// </summary>
        private List<byte[]> _LockData = new List<byte[]>();
        public List<byte[]> LockData
        {
            get { return _LockData; }
            set { _LockData = value; }
        }
        /// <summary>
        /// Verification data of the lock, cleared together with LockData.
        /// </summary>
        private List<byte[]> _LockVerification;
        public List<byte[]> LockVerification
        {
            get { return _LockVerification; }
            set { _LockVerification = value; }
        }
        /// <summary>
        /// List of generated Mastercodes
        /// </summary>
        private List<string> _MastercodesList;
        public List<string> MasterCodes
        {
            get { return _MastercodesList; }
            set { _MastercodesList = value; }
        }
        /// <summary>
        /// The lock is prepared to be sent to the Secolo
        /// </summary>
        private bool _Prepared;
        public bool Prepared
        {
            get { return _Prepared; }
            set { _Prepared = value; }
        }
        /// <summary>
        /// All LockData chunks are sent from Server by InstallationId and LockId
        /// </summary>
        private bool _Ready;
        public bool Ready
        {
            get { return _Ready; }
            set { _Ready = value; }
        }

        /// <summary>
        /// The lock is returned from customer. Normaly its ok if return it to the Secolo and reset it. But if we detect that the lock was never opened we doesn't need to send a reset request
        /// </summary>
        private bool _Returned;
        public bool Returned
        {
            get { return _Returned; }
            set { _Returned = value; }
        }

        private DateTime _LastSuccsesfullyModifiedState;
        public DateTime LastSuccsesfullyModifiedState
        {
            get { return _LastSuccsesfullyModifiedState; }
            set { _LastSuccsesfullyModifiedState = value; }
        }


        /// <summary>
        /// Readies the given lock of a new shipment: its master codes are generated once.
        /// </summary>
        public void AutoRecognizeObsoletLock(SecurityLock securityLock)
        {
            securityLock.GenerateMasterCodes();
        }

        public void GenerateMasterCodes()
        {
            // Codes are kept only when the list already holds exactly MastercodesCount entries;
            // any other count, including an empty list, regenerates the whole set.
            if (MasterCodes != null && MasterCodes.Count == MastercodesCount)
            { return; }

            // The list is replaced before filling, so a failure part way leaves a shorter list
            // that the next call regenerates.
            MasterCodes = new List<string>();
            try
            {
                // With the defaults this yields 3 codes of 8 digits each; a count of zero or less
                // leaves an empty list.
                for (int i = 0; i < MastercodesCount; i++)
                {
                    MasterCodes.Add(Utils.GenerateMasterCode(MastercodesDigitsLength));
                }
            }
            catch (Exception ec)
            {
                // The error is logged here and then thrown again to the caller.
                ApplicationLogger.LogError("@GenerateMasterCodes", ec);
                throw ec;
            }
        }
    }
}
