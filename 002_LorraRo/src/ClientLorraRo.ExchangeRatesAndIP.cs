/*
 * Calls a remote service and several public IP-echo services over HTTP and turns each reply into a
 * string or a list of strings, so no exception escapes to the caller. Each request method builds a
 * new HttpClient through Platform.CreateRestHttpsHandler, and passes it a handler with a
 * certificate callback only when IsSSLIgnored is set. The three calls to ServerServiceURL send a
 * JSON Accept header and an encrypted PASSCODE header. On a WebException, when canignoreSSL is set
 * and IsSSLignored is not, the method sets IsSSLignored and calls itself again; other failures
 * come back as numeric string codes in place of data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LorraRo;

public partial class ClientLorraRo
{
    public async Task<List<string>> GetCurrentNewsCategories(List<string> _Data)
    {
        try
        {
            var httpClientHandler = new HttpClientHandler();
            // The callback accepts a certificate only when the chain reports SslPolicyErrors.None;
            // this handler is used only on the IsSSLIgnored branch of the next line.
            httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            using HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler());
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The header value is GetPASSCODE() encrypted with AppGlobal.GetPassword, and it is
            // rebuilt on every call.
            client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
            // The caller's list becomes the JSON array body, e.g. ["a","b"].
            var data = JsonConvert.SerializeObject(_Data);
            var response = await client.PostAsync(ServerServiceURL + "news/GetCurrentNewsCategories", new StringContent(data, Encoding.UTF8, "application/json"));
            if (response.IsSuccessStatusCode)
            {
                // A body that is not a JSON string array throws here, and the general catch below
                // turns that into an empty list.
                return JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            }
            else
            {
                return new List<string>();
            }

        }
        catch (WebException ex)
        {
            // Once IsSSLignored is true, this condition is false, so a second WebException in the
            // repeated call falls through to the codes below.
            if (canignoreSSL&&!IsSSLignored)
            {
                IsSSLignored = true;
                return await GetCurrentNewsCategories(_Data);
            }
            List<string> result = new List<string>();
            // The check ignores case: an exception text containing "ssl" or "SSL" gives ["-35"],
            // and any other text gives ["-36"].
            if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                result.Add("-35");
            else
                result.Add("-36");

            return result;
        }
        catch (Exception)
        {
            // Every other failure gives an empty list, just as a non-success status does.
            return new List<string>();
        }
    }

    public async Task<string> GetExchangeRateAsync(string From, string To)
    {
        try
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            using HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler());
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
            //HTTP GET
            var response = await client.GetAsync(ServerServiceURL + "finance/GetExchangeRateAsync?from=" + From + "&to=" + To);
            if (response.IsSuccessStatusCode)
            {
                // The reply is a JSON-encoded string, so deserializing removes its quotes, e.g.
                // "\"4.97\"" becomes 4.97.
                return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // "-11" stands for both a non-success status and any exception that is not a
                // WebException.
                return "-11";
            }

        }
        catch (WebException ex)
        {
            if (canignoreSSL&&!IsSSLignored)
            {
                IsSSLignored = true;
                return await GetExchangeRateAsync(From, To);
            }
            if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                return "-35";
            
           return "-36";
        }
        catch (Exception)
        {
            return "-11";
        }
    }

    public async Task<List<string>> GetExchangeRateCurrencyList()
    {
        try
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            using HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler());
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
            //HTTP GET
            var response = await client.GetAsync(ServerServiceURL + "finance/GetExchangeRateCurrencyList");
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // Failures come inside the list, so callers must check the first element before
                // they use the entries as data.
                return new List<string>() { "-11" };
            }


        }
        catch (WebException ex)
        {
            if (canignoreSSL&&!IsSSLignored)
            {
                IsSSLignored = true;
                return await GetExchangeRateCurrencyList();
            }
            List<string> result = new List<string>();
            if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                result.Add("-35");
            else
                result.Add("-36");
            return result;
        }
        catch (Exception e)
        {
                // Unlike the other methods, this one returns the exception text as a second
                // element after "-11".
                return new List<string>() { "-11", e.ToString() }; 
        }
    }

    /// <summary>
    /// Sends no PASSCODE or Accept header, because the request goes to a public service and not to
    /// ServerServiceURL.
    /// </summary>
    public async Task<string> GetExternalIPAddressAsync(ExternalIPAddressRetrievalServers servername)
    {
        try
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            using HttpClient client = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(httpClientHandler)) : new HttpClient(Platform.CreateRestHttpsHandler());

            client.DefaultRequestHeaders.Accept.Clear();

            HttpResponseMessage response;

            // Each enum value maps to one public IP-echo service; any other value returns "-11"
            // before any request is made.
            if (servername == ExternalIPAddressRetrievalServers.Amazon)
                response = await client.GetAsync("https://checkip.amazonaws.com/");
            else if (servername == ExternalIPAddressRetrievalServers.IPInfo)
                response = await client.GetAsync("https://ipinfo.io/ip");
            else if (servername == ExternalIPAddressRetrievalServers.IPify)
                response = await client.GetAsync("https://api.ipify.org/");
            else if (servername == ExternalIPAddressRetrievalServers.iCanhazip)
                response = await client.GetAsync("https://icanhazip.com/");
            else if (servername == ExternalIPAddressRetrievalServers.WtfisMyIP)
                response = await client.GetAsync("https://wtfismyip.com/text");
            else
                return "-11";


            if (response.IsSuccessStatusCode)
                return (await response.Content.ReadAsStringAsync()).Trim();
            else
            {
                var ErrStatus = response.StatusCode;
                // On failure this returns the status name and not a numeric code, e.g. "NotFound"
                // for a 404 reply.
                return ErrStatus.ToString();
            }

        }
        catch (WebException ex)
        {
            if (canignoreSSL && !IsSSLignored)
            {
                IsSSLignored = true;
                return await GetExternalIPAddressAsync(servername);
            }
            if (ex.ToString().ToUpper().IndexOf("SSL") != -1)
                return "-35";

            return "-36";
        }
        catch (Exception)
        {
            return "-11";
        }
    }
    public async Task<List<string>> IgnoreSSLData(List<string> _data)
    {
       // Always completes with a new one-element list holding "-11".
       return await Task.Run(() =>
        {
            List<string> result = new List<string>() { "-11" };
            return result;
        });
    }

}
