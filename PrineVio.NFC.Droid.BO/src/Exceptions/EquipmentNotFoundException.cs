/*
 * An exception that derives from LocalizedException and carries an EquipmentKey string. Only the
 * (equipmentKey, message) constructor assigns the key, and the parameterless and inner-exception
 * constructors leave it null.
 */
using System;
namespace PrineVio.NFC.Droid.BO.Exceptions
{
    public class EquipmentNotFoundException : LocalizedException
    {
        readonly string equipmentKey;

        public EquipmentNotFoundException()
        {
        }

        public EquipmentNotFoundException(string equipmentKey, String message) : base(message)
        {
            this.equipmentKey = equipmentKey;
        }

        public EquipmentNotFoundException(String message, Exception inner) : base(message, inner)
        {
        }

        public string EquipmentKey
        {
            get { return equipmentKey; }
        }
    }
}
