/*
 * Username and password pair sent for login.
 */
namespace PrineVio.NFC.Droid.BO.Retail
{
  public class LoginModel
  {
    public string Username { get; set; }
    public string Password { get; set; }
  }
}
