/*
 * Holds location-related lock values as plain get/set properties on top of LockDataBase, with no
 * validation or conversion. All of them are strings except the order line number, which is an int.
 */
using PrineVio.NFC.Droid.Utilities;
namespace PrineVio.NFC.Droid.BO.BinaryData
{
    public class LocationLockData : LockDataBase
    {
        private string customerId;

        public string CustomerId
        {
            get
            {
                return customerId;
            }

            set
            {
                customerId = value;
            }
        }

        private string equipmentNo;

        /// <summary>
        /// Unlike ContainerTypeLockData.EquipmentNo, this property is not virtual, so a derived
        /// class can only hide it.
        /// </summary>
        public string EquipmentNo
        {
            get
            {
                return equipmentNo;
            }

            set
            {
                equipmentNo = value;
            }
        }

        private string protectionClass;

        public string ProtectionClass
        {
            get
            {
                return protectionClass;
            }

            set
            {
                protectionClass = value;
            }
        }

        private string materialNo;

        public string MaterialNo
        {
            get
            {
                return materialNo;
            }

            set
            {
                materialNo = value;
            }
        }

        private string orderNo;

        public string OrderNo
        {
            get
            {
                return orderNo;
            }

            set
            {
                orderNo = value;
            }
        }

        /// <summary>
        /// When this is never assigned it stays 0, while the string fields of this class stay null.
        /// </summary>
        private int orderLineNo;

        public int OrderLineNo
        {
            get
            {
                return orderLineNo;
            }

            set
            {
                orderLineNo = value;
            }
        }
    }
}
