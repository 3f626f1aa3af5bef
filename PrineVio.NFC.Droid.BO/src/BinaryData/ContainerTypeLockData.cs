/*
 * Adds a single equipment number on top of LockDataBase. The property is virtual, so derived
 * classes may override how it is read or stored.
 */
using PrineVio.NFC.Droid.Utilities;
namespace PrineVio.NFC.Droid.BO.BinaryData
{
    public class ContainerTypeLockData : LockDataBase
    {
        private string equipmentNo;
        public virtual string EquipmentNo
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

    }
}
