/*
 * A tenant with a partner and several warehouses; each warehouse has an id, a name and a list of
 * nullable pin numbers.
 */
using System.Collections.Generic;

namespace PrineVio.NFC.Droid.BO.Retail
{
    public class Tenant
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Partner Partner { get; set; }
        public Warehouse Warehouse { get; set; }
        public Warehouse ReturnWarehouse { get; set; }

        /// <summary>
        /// Maintenance and the read-only MaintenanceWarehouse share this field, so setting
        /// Maintenance changes both.
        /// </summary>
        private Warehouse _Maintanance;
        public Warehouse Maintenance
        {
            get { return _Maintanance; }
            set { _Maintanance = value; }
        }
        public Warehouse MaintenanceWarehouse
        {
            get { return _Maintanance; }
        }

    }
    public class Warehouse
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public List<ulong?> Pins { get; set; }
    }
}
