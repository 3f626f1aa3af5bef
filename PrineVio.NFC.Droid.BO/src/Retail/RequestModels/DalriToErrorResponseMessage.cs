/*
 * Error whose Message holds JSON; Data parses it into a ResponseMessage anew on each read.
 */
namespace PrineVio.NFC.Droid.BO.Retail.RequestModels
{
  public class DalriToErrorResponseMessage
  {
    public string Message { get; set; }

    public ResponseMessage Data => Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseMessage>(this.Message);
  }
}
