/*
 * Fetches server data over HTTP for the client: a profile image as bytes, one file's details as a
 * string list, a file summary and a paged file table as DataTables, and an incident lookup parsed
 * from XML into NewsItem objects. Each request method builds its own HttpClient through
 * Platform.CreateRestHttpsHandler and passes it the certificate-callback handler only when
 * IsSSLIgnored is true. Exceptions raised in the request block are caught and turned into empty
 * results, or, for file details, a coded string list. On a WebException, a method that finds
 * canignoreSSL true and IsSSLignored false sets IsSSLignored and calls itself once with the same
 * arguments; that flag is shared by all these methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using static System.Net.Http.HttpResponseMessage;
using System.Net.Http;
using System.Net.Http.Json;
using LorraRo.Models;
using static System.Net.Mime.MediaTypeNames;
namespace LorraRo;

public partial class ClientLorraRo
{
    public async Task<List<List<string>>> GetMultipleServerFileDetailsAsync(List<string> _data)
    {           
            var result = await Task.Run(async () =>
            {
                return new List<List<string>>();
            }   
            ); return result;        
    }


    /// <summary>
    /// Returns the image bytes only on HTTP 200; any other status or exception yields an empty
    /// array. The userid goes into the filename query parameter as it stands, with no escaping.
    /// </summary>
    public async Task<byte[]> GetProfileImageAsync(string userid)
    {
            byte[] result;
            try
            {
                // The callback accepts a server certificate only when SslPolicyErrors is None;
                // this handler is used only on the IsSSLIgnored branch below.
                var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };
                var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
                var property = $"{ServerServiceURL}" + $"server/GetProfileImageStreamAsync?filename={userid}";
                using (var response = await httpClient.GetAsync(property))
                {
                    if (response.StatusCode == HttpStatusCode.OK) result = await response.Content.ReadAsByteArrayAsync(); else result = Array.Empty<byte>();
                }
            }
            catch (WebException ex)
            {
                // A single retry: IsSSLignored is set before the recursive call, so a second
                // WebException in that call skips this block and returns an empty array.
                if (canignoreSSL == true)
                {
                    if (IsSSLignored == false)
                    {
                        IsSSLignored = true;
                        result = await GetProfileImageAsync(userid);
                        return result;
                    }
                }
                result = Array.Empty<byte>();
            }
            catch (Exception)
            {
                result = Array.Empty<byte>();
            }
            return result;
    }

    public async Task<List<string>> GetServerFileDetailsAsync(string serverfilename)
    {
        List<string> result;
        try
        {
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
            };
              using (var httpClient = (IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler())))
              {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The PASSCODE header carries GetPASSCODE() encrypted by
                    // TextEncryption.Encrypt with AppGlobal.GetPassword. It is added to each new
                    // client because default headers belong to the client instance.
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    var property = $"{ServerServiceURL}" + $"server/GetServerFileDetailsAsync?ServerfileName={serverfilename}"; 
                using (var response = await httpClient.GetAsync(property))
                {
                    // On 200 the JSON body is read as a list of strings. Otherwise element 0 is
                    // "-11" and element 1 holds the status text, e.g. a 404 gives "HttpClient
                    // Return Code :NotFound<br/>" followed by the content object's ToString().
                    if (response.StatusCode == HttpStatusCode.OK) result = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync()); else result = new List<string>() { "-11", "HttpClient Return Code :" + response.StatusCode.ToString() + "<br/>" + response.Content?.ToString() };
                }
              }
            }
            catch (WebException ex)
            {
                    // The same one-shot retry as in GetProfileImageAsync; the recursive result is
                    // returned as is, error codes included.
                    if ((canignoreSSL == true))
                    {
                        if ((IsSSLignored == false))
                        {
                            IsSSLignored = true;
                            result = await GetServerFileDetailsAsync(serverfilename);
                            return result;
                        }
                    }
                    List<string> list = new List<string>();
                    // The WebException is classified by its full text: if "SSL" appears in any
                    // letter case, the code is "-35", otherwise "-36". No message is added, so the
                    // list has one element.
                    if (ex.ToString().ToUpper().IndexOf("SSL") != -1 )
                        list.Add("-35");
                    else
                        list.Add("-36");
                    result = list;
            }
            catch (Exception ex)
            {
                    // Other exceptions reuse code "-11", with the full exception text as the
                    // second element, so callers can read element 0 as the code for every failure
                    // path.
                    result = new List<string>() { "-11", ex.ToString() };
            }

        return result;        
        }

    public async Task<DataTable> GetServerFileSummaryAsync()
    {
            DataTable result;
            try
            {
                var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };
                using (var httpClient = (IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler())))
                {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                var property = $"{ServerServiceURL}" + $"server/GetServerFileSummaryAsync";
                using (var response = await httpClient.GetAsync(property))
                {
                    // A non-200 status gives an empty DataTable with no columns, the same value
                    // the catch blocks return, so callers cannot tell a failed request from an
                    // empty summary.
                    if (response.StatusCode == HttpStatusCode.OK)
                        result = JsonConvert.DeserializeObject<DataTable>(await response.Content.ReadAsStringAsync());
                    else
                        result = new DataTable();
                }
                }
            }
            catch (WebException ex)
            {
                if (canignoreSSL == true)
                {
                    if (IsSSLignored == false)
                    {
                        IsSSLignored = true;
                        result = await GetServerFileSummaryAsync();
                        return result;
                    }
                }
                result = new DataTable();
            }
            catch (Exception)
            {
                result = new DataTable();
            }

            return result;
    }


    /// <summary>
    /// Both arguments are sent unchecked as query values; for example rowlimits 50 and rowoffset
    /// 100 request "server/GetServerFileTableAsync?rowlimits=50&amp;rowoffset=100". Results and
    /// failures are handled as in GetServerFileSummaryAsync.
    /// </summary>
    public async Task<DataTable> GetServerFileTableAsync(int rowlimits, int rowoffset)
    {
            DataTable result;
            try
            {
                var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
                };
                using (var httpClient = (IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler())))
                {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                var property = $"{ServerServiceURL}" + "server/GetServerFileTableAsync?rowlimits=" + rowlimits.ToString() + "&rowoffset=" + rowoffset.ToString();
                using (var response = await httpClient.GetAsync(property))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                        result = JsonConvert.DeserializeObject<DataTable>(await response.Content.ReadAsStringAsync());
                    else
                        result = new DataTable();
                }
                }
            }
            catch (WebException ex)
            {
                    if (canignoreSSL == true)
                {
                    if (IsSSLignored == false)
                    {
                        IsSSLignored = true;
                        result = await GetServerFileTableAsync(rowlimits, rowoffset);
                        return result;
                    }
                }
                result = new DataTable();
            }
            catch (Exception)
            {
                result = new DataTable();
            }
            return result;
    }


    public async Task<IList<NewsItem>> GetTwilio(List<string> data)
    {
            // The handler and client are created outside the try, so an exception from
            // Platform.CreateRestHttpsHandler here is not caught by this method.
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
            };
            var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler());
            IList<NewsItem> items;
            try
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                // Only data[0] is used, as the incidentNumber parameter. An empty list throws
                // ArgumentOutOfRangeException, which the general catch turns into an empty list.
                string property = $"{ServerServiceURL}" + "TWIA/LOOKUP?incidentNumber=" + data[0];
                using (var response = await httpClient.GetAsync(property))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string strContent = await response.Content.ReadAsStringAsync();
                        XmlDocument xmlDoc = new XmlDocument();
                        // The body must be well-formed XML; if it is not, LoadXml throws
                        // XmlException and the general catch returns an empty list.
                        xmlDoc.LoadXml(strContent);
                        // Every XPath is absolute from a CrimeLogItem root, and Item(0) takes the
                        // first match. If any element is missing, Item(0) is null, InnerText
                        // throws NullReferenceException, and the result is an empty list rather
                        // than a partial item. Disposition joins two nodes; for example "Closed"
                        // and "Open" become "Closed, Case Status: Open". The list holds at most
                        // one item.
                        items = new List<NewsItem>()
                               {
                                  new NewsItem() { Number = xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/incidentNumber").Item(0).InnerText, Date = xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/sort_Date").Item(0).InnerText, Location = xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/locationAddress").Item(0).InnerText , Narrative = xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/crimeArea").Item(0).InnerText, Disposition = xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/disposition").Item(0).InnerText + ", Case Status: " + xmlDoc.DocumentElement.SelectNodes("/CrimeLogItem/status").Item(0).InnerText }
                               };
                    }
                    else items = new List<NewsItem>();
                }
            }

            catch (WebException ex)
            {
                    if ((canignoreSSL == true) )
                    {
                        if ((IsSSLignored == false))
                        {
                            IsSSLignored = true;
                            items = await GetTwilio(data);
                            // The recursive result is checked for null before it is returned, so
                            // this path hands back an empty list rather than null.
                            if (items != null) return items; else return new List<NewsItem>();
                        }
                    }
                    items = new List<NewsItem>();
            }
            catch (Exception)
            {
                items = new List<NewsItem>();
            }

            return items;
        }
    }
