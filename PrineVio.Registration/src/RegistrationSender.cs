/*
 * Fetches registration data from the licence service over HTTP. ReadStoredData overrides the base
 * source method. It builds an ApiKey header from an encrypted date string, then POSTs the
 * encrypted RegistrationRequest wrapped in a DataHolder as JSON. It returns the raw response body
 * as a UTF-8 string. The provider inherited from the base class encrypts both the header and the
 * body. Any exception is logged and then rethrown.
 */
using BRIDALIA.Loggers;
using PrineVio.Registration.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

internal sealed class RegistrationSender : RegistrationSource
{
    private readonly string _systemId;
    private readonly string _serviceEndpoint;
    private readonly string _handheldUid;
    private readonly string _installationId;
    /// <summary>
    /// The identifiers go to the base constructor and are also kept here for building the request
    /// body.
    /// </summary>
    public RegistrationSender(string systemId, string installationId, string handheldUid, string serviceEndpoint, ICipher cryptographyProvider) : base(cryptographyProvider, systemId, installationId, handheldUid)
    {
        _systemId = systemId;
        _serviceEndpoint = serviceEndpoint;
        _handheldUid = handheldUid;
        _installationId = installationId;

    }

    protected override string ReadStoredData()
    {
        try
        {
            var container = ServiceConnectionString();

            var request = WebRequest.Create(_serviceEndpoint);

            // WebRequest.Timeout is in milliseconds, so this waits up to 100 seconds.
            request.Timeout = 100000;

            request.ContentType = "application/json";

            request.Method = "POST";

            // The header value is the encrypted date string from ServiceConnectionString, so it
            // changes whenever the UTC date changes.
            request.Headers.Add("ApiKey", $"{container}");

            using (var sw = new StreamWriter(request.GetRequestStream()))
            {
                var postData = new RegistrationRequest()
                {
                    SystemId = _systemId,
                    HandheldUid = _handheldUid,
                    SystemDate = DateTime.UtcNow.Date,
                    InstallationId = _installationId,
                };

                // The request is serialized, encrypted, wrapped and serialized again, so the body
                // is a JSON object whose Data field holds the ciphertext string.
                var obj = JsonConvert.SerializeObject(new DataHolder<string>(provider.Encrypt(JsonConvert.SerializeObject(postData))));

                sw.Write(obj);
            }


            using (var response = request.GetResponse())
            {
                var stream = response.GetResponseStream();

                if (stream.CanRead)
                {
                    var byteCollection = new List<byte>();

                    var buffer = new byte[1];

                    // This reads one byte per call until Read returns 0. Decoding only after the
                    // loop keeps multi-byte UTF-8 characters whole.
                    while (stream.Read(buffer, 0, buffer.Length) > 0)
                    {
                        byteCollection.AddRange(buffer);
                    }

                    var json = Encoding.UTF8.GetString(byteCollection.ToArray());

                    return json;
                }
            }

        }
        catch (Exception ex)
        {
            ApplicationLogger.LogError("RetreiveLicenseFromServer", ex);
            throw ex;
        }

        // Reached only when the response stream reports that it cannot be read.
        return string.Empty;
    }

    private string ServiceConnectionString()
    {
        // Day, month and year come from UtcNow without zero padding and are joined by hyphens
        // after the looked-up prefix.
        var dateString = StringResources.Lookup(329953825) + $"{DateTime.UtcNow.Date.Day}-{DateTime.UtcNow.Date.Month}-{DateTime.UtcNow.Date.Year}";

        return provider.Encrypt(dateString);
    }
}
