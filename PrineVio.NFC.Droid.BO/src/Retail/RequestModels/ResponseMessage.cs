/*
 * Error reply with an error code and the property and value it concerns.
 */
namespace PrineVio.NFC.Droid.BO.Retail.RequestModels
{
  public class ResponseMessage
  {
    public ErrorCode ErrorCode { get; set; }

    public string Property { get; set; }

    public string Value { get; set; }
  }
}
