/*
 * Provides a synchronous JSON HTTP client for ITarget. The constructor fixes one base address from
 * an optional base URL and app mode. Get and Post each create a new HttpClient for that address,
 * ask for JSON, add a bearer token if one is given, block on the call, wrap the reply in a
 * RestApiTargetResponse and log it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Contracts;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Models;
using Newtonsoft.Json;
using BRIDALIA.Loggers;

namespace PrineVio.NFC.Droid.RestApi.Clients.DalriTo
{
    public class RestApiHelper
  : ITarget
 {
  private string BaseUri = "https://api.example{0}/";

  /// <param name="baseUrl">Base address of the service; the default host when not given.</param>
  public RestApiHelper(string appMode, string baseUrl = null)
   {
   // When baseUrl is "x/" and appMode is "test", the trailing slash is trimmed and the result is
   // "x/test/"; with an empty appMode the result is "x/". Without baseUrl, the default template
   // gets "/test" or nothing.
   BaseUri = string.Format(string.IsNullOrEmpty(baseUrl) ? BaseUri : baseUrl.TrimEnd('/') + "{0}/"
    , string.IsNullOrEmpty(appMode)
    ? string.Empty
    : "/" + appMode);
   }
   public RestApiTargetResponse Get(string uri, string jsonRequest, string apiToken = null)
   {
    using var httpClient = new HttpClient();
    // Relative uris resolve against BaseUri, and the trailing slash keeps its last segment, so
    // "items" under "x/test/" becomes "x/test/items".
    httpClient.BaseAddress = new Uri(BaseUri);
    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

    StringContent jsonContent = null;

    //create information to send in body
    jsonContent = CreateJsonContent(jsonRequest, jsonContent);
    //get authentication
    SetAuthentication(apiToken, httpClient);

    // get http response
    using HttpResponseMessage httpResponse = httpClient.GetAsync(uri).Result;

    // The body is read into a string here, before the using declaration disposes the response when
    // the method ends.
    RestApiTargetResponse retVal = new RestApiTargetResponse(httpResponse);

    ApplicationLogger.LogInfo("Get :: " + uri + " " + httpResponse.ToString() + " [");

    return retVal;
   }

  public RestApiTargetResponse Post(string uri, string jsonRequest, string apiToken = null)
   {
    using var httpClient = new HttpClient();
    httpClient.BaseAddress = new Uri(BaseUri);
    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

    StringContent jsonContent = null;

    //create information to send in body
    jsonContent = CreateJsonContent(jsonRequest, jsonContent);
    //get authentication
    SetAuthentication(apiToken, httpClient);

    // get http response
    using HttpResponseMessage httpResponse = httpClient.PostAsync(uri,jsonContent).Result;

    RestApiTargetResponse retVal = new RestApiTargetResponse(httpResponse);

    ApplicationLogger.LogInfo("Get :: " + uri + " " + httpResponse.ToString() + " [");

    return retVal;
   }

  private string AuthenticationHeaderParser
  { get; set; }
        = string.Empty;


  /// <summary>
  /// A blank or null token leaves out the Authorization header entirely.
  /// </summary>
  private void SetAuthentication(string apiToken, HttpClient httpClient)
  {
    if (!string.IsNullOrWhiteSpace(apiToken))
    {
     httpClient.DefaultRequestHeaders.Authorization = 
      new AuthenticationHeaderValue("Bearer", apiToken);
    }
  }

  /// <summary>
  /// When jsonRequest is blank, the content passed in is returned unchanged, and callers pass null.
  /// </summary>
  private StringContent CreateJsonContent(string jsonRequest, StringContent jsonContent) 
  {
   if (!string.IsNullOrWhiteSpace(jsonRequest))
   {
     jsonContent = new StringContent(jsonRequest,
      Encoding.UTF8,
      "application/json");
   }

   return jsonContent;
  }
 }
}
