using System.Net;
using System.Net.Http;

namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Models
{
    /// <summary>
    /// Snapshot taken once in the constructor; private setters keep it unchanged afterwards.
    /// </summary>
    public class RestApiTargetResponse
 {
  public RestApiTargetResponse(HttpResponseMessage response)
   {
    SetStatusCode(response.StatusCode);
    // True only for status codes 200 through 299.
    SetIsSuccessStatusCode(response.IsSuccessStatusCode);
    // Blocks until the whole body is read, so Content stays usable after the response is disposed.
    SetContent(response.Content.ReadAsStringAsync().Result);
   }

  /// <summary>
  /// Gets the HTTP status code for the HTTP response.
  /// </summary>
  public HttpStatusCode StatusCode { get; private set; }
  private void SetStatusCode(HttpStatusCode value) { StatusCode = value; }

  /// <summary>
  /// Gets a value that indicates if the HTTP response was successful.
  /// </summary>
  public bool IsSuccessStatusCode { get; private set; }
  private void SetIsSuccessStatusCode(bool value) { IsSuccessStatusCode = value; }


  /// <summary>
  /// Gets the content of a HTTP response message as a string.
  /// </summary>
  public string Content { get; private set; }
  private void SetContent(string value) { Content = value; }


  public override string ToString()
   {
    return string.Format("[RestApiTargetResponse StatusCode : {0}, IsSuccessStatusCode : {1}, Content : {2}]",
        StatusCode, IsSuccessStatusCode, Content);
   }
 }
}
