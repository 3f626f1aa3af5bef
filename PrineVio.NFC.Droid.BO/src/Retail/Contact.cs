/*
 * Plain contact details for a destination: name, email and phone.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
	public class Contact
	{
		public string Name { get; set; }

		public string Email { get; set; }

		public string Phone { get; set; }
	}
}
