/*
 * Links a partner to its customer and its regular, return and maintenance warehouses;
 * MaintenanceWarehouse returns the same object as Maintenance.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
	public class Partner
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public Customer Customer { get; set; }

		public Warehouse Warehouse { get; set; }

		public Warehouse ReturnWarehouse { get; set; }

		public Warehouse Maintenance { get; set; }

		public Warehouse MaintenanceWarehouse => this.Maintenance;
  }
}
