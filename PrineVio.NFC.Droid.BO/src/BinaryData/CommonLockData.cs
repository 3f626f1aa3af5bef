/*
 * Holds settings shared by lock operations: read and write delays, a system id, an installation id
 * and three string-to-int lookup tables. GetEquipmentNo reads the container-type table in reverse,
 * finding the key whose value matches a given id. The other members are plain get/set properties
 * with no validation.
 */
using System.Collections.Generic;
using System.Linq;
namespace PrineVio.NFC.Droid.BO.BinaryData
{
    public class CommonLockData : LockDataBase
    {
        private int readMillisecondsDelay;
        /// <summary>
        /// The attribute only informs designers and serializers and does not set the field, so a
        /// new instance reads 0 here until a value is assigned.
        /// </summary>
        [System.ComponentModel.DefaultValue(-1)]
        public int ReadMillisecondsDelay
        {
            get { return readMillisecondsDelay; }
            set { readMillisecondsDelay = value; }
        }

        private int writeMillisecondsDelay;
        [System.ComponentModel.DefaultValue(-1)]
        public int WriteMillisecondsDelay
        {
            get { return writeMillisecondsDelay; }
            set { writeMillisecondsDelay = value; }
        }

        private uint systemId;
        public uint SystemId
        {
            get
            {
                return systemId;
            }

            set
            {
                systemId = value;
            }
        }

        private string installationId;
        public string InstallationId
        {
            get
            {
                return installationId;
            }

            set
            {
                installationId = value;
            }
        }

        private Dictionary<string, int> customerLookups;
        public Dictionary<string, int> CustomerLookups
        {
            get
            {
                return customerLookups;
            }

            set
            {
                customerLookups = value;
            }
        }

        private Dictionary<string, int> containerTypeLookups;
        public Dictionary<string, int> ContainerTypeLookups
        {
            get
            {
                return containerTypeLookups;
            }

            set
            {
                containerTypeLookups = value;
            }
        }

        private Dictionary<string, int> materialLookups;
        public Dictionary<string, int> MaterialLookups
        {
            get
            {
                return materialLookups;
            }

            set
            {
                materialLookups = value;
            }
        }

        public string GetEquipmentNo(int equipmentId, uint slId)
        {
            // ContainerTypeLookups must be set before this call. If several keys map to the same
            // id, the first one in enumeration order wins; for example, {"A":3,"B":5} with
            // equipmentId 5 returns "B".
            var containerTypeLookupKeyValue = this.ContainerTypeLookups.FirstOrDefault(x => x.Value == equipmentId);
            // A dictionary key can never be null, so a null key here means FirstOrDefault returned
            // the default pair because no value matched.
            if (containerTypeLookupKeyValue.Key == null)
            {
                // slId is used only to identify the item in the exception.
                throw new PrineVio.NFC.Droid.BO.Exceptions.ContainerNotRegisteredException(slId.ToString(), "Equipment Nr.");
            }
            return containerTypeLookupKeyValue.Key;
        }
    }
}
