/*
 * Carries the command, site number, employee number and write permission passed along with an NFC
 * request.
 */
namespace PrineVio.NFC.Droid.BO
{
  using PrineVio.NFC.Droid.BO.Enums;

  public class NfcIntentExtra
  {
    public Command Command { get; set; }
    
    public string SiteNo { get; set; }

    public string EmployeeNo { get; set; }
    
    public bool WriteAllowed { get; set; }
  }
}
