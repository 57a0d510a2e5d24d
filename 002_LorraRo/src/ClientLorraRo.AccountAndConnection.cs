/*
 * Client-side calls to a LorraRo web service: ChangePassWord, AuthenticateVerificationOTP and
 * Communique each serialize a list of strings to JSON, POST it to a path under ServerServiceURL,
 * and return either the deserialized reply or a negative code string. They share the SSL flags: a
 * WebException can set IsSSLignored and retry the same call once. ConnectToServer rotates
 * servercode through the ServiceServers enum, pinging each host, and rewrites ServerServiceURL
 * when one answers, so it should run before the POST methods whenever the current server is
 * unreachable. GetStreamFromFile turns a byte array into text.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.Net;

namespace LorraRo
{
    public partial class ClientLorraRo
    {
        public async Task<string> ChangePassWord(List<string> _data)
        {
            string _Responce = "";
            try
            {
                // The client choice reads IsSSLIgnored: when true, the handler below is wrapped,
                // and its callback accepts a certificate only when SslPolicyErrors is None;
                // otherwise CreateRestHttpsHandler is called with no argument.
                using (var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; }
                })
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))

                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The PASSCODE header carries GetPASSCODE() run through TextEncryption.Encrypt
                    // with AppGlobal.GetPassword; Communique sends no such header.
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));
                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_data);
                    var httpResponse = await httpClient.PostAsync(ServerServiceURL + "user/ChangePassword",
                        new StringContent(jsonString, Encoding.UTF8, "application/json"));
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        // DeserializeObject<string> expects the body to be a JSON string such as
                        // "\"ok\"", and a body of another JSON type throws, which the general
                        // catch turns into "-11".
                        _Responce = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(await httpResponse.Content.ReadAsStringAsync());
                    }
                    else
                        _Responce = "-11";
                }
            }
            catch (WebException exc)
            {
                // The retry guard reads IsSSLignored and sets it before recursing, so the nested
                // call sees it true and cannot recurse again; the flag stays set for every later
                // call.
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    _Responce = await ChangePassWord(_data);
                    return _Responce;
                }
                // Only when no retry happens does the exception text decide the code: any "SSL" in
                // it, in any case, gives "-35", and anything else gives "-36".
                if (exc.ToString().ToUpper().IndexOf("SSL") != -1)
                {
                    _Responce = "-35";
                    return _Responce;
                }
                _Responce = "-36";
            }
            catch (Exception)
            {
                // Every other failure, including a thrown deserialization or a null reply, returns
                // "-11", the same code as a non-success HTTP status.
                _Responce = "-11";
            }
            return _Responce;
        }

        public async Task<string> AuthenticateVerificationOTP(List<string> _Data)
        {
            string _final = "";
            try
            {
                using (var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; }
                })
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("PASSCODE", TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword));

                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_Data);

                    var httpResponse = await httpClient.PostAsync(ServerServiceURL + "User/VerifyOTP",
                                        new StringContent(jsonString, Encoding.UTF8, "application/json"));

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        // The untyped DeserializeObject accepts any JSON value and ToString
                        // renders it as text; a body that deserializes to null makes ToString
                        // throw, which ends in "-11".
                        _final = JsonConvert.DeserializeObject(await httpResponse.Content.ReadAsStringAsync()).ToString();
                    }
                    else
                        _final = "-11";
                }
            }
            catch (WebException exc)
            {
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    _final = await AuthenticateVerificationOTP(_Data);
                    return _final;
                }
                if (exc.ToString().ToUpper().IndexOf("SSL") != -1)
                {
                    _final = "-35";
                    return _final;
                }
                _final = "-36";
            }
            catch (Exception)
            {
                _final = "-11";
            }
            return _final;
        }

        public async Task<string> Communique(List<string> _Data)
        {
            string _final = "";
            try
            {
                using (var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; }
                })
                using (var httpClient = IsSSLIgnored ? new HttpClient(Platform.CreateRestHttpsHandler(handler)) : new HttpClient(Platform.CreateRestHttpsHandler()))
                {
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_Data);

                    var httpResponse = await httpClient.PostAsync(ServerServiceURL + "server/Communique",
                                        new StringContent(jsonString, Encoding.UTF8, "application/json"));

                    // Without the PASSCODE header this request depends on the server accepting it
                    // unauthenticated, and a non-success status reads as "-11".
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        _final = JsonConvert.DeserializeObject(await httpResponse.Content.ReadAsStringAsync()).ToString();
                    }
                    else
                        _final = "-11";
                }
            }
            catch (WebException exc)
            {
                if (canignoreSSL && !IsSSLignored)
                {
                    IsSSLignored = true;
                    _final = await Communique(_Data);
                    return _final;
                }
                if (exc.ToString().ToUpper().IndexOf("SSL") != -1)
                {
                    _final = "-35";
                    return _final;
                }
                _final = "-36";
            }
            catch (Exception)
            {
                _final = "-11";
            }
            return _final;
        }

        /// <summary>
        /// Returns true once a server answers PingServerAsync with the value 5, leaving servercode
        /// and ServerServiceURL pointing at it; on false both are unchanged.
        /// </summary>
        public async Task<bool> ConnectToServer()
        {
            bool isok = false;
            var serverc = servercode;
            // The first pass runs only while IsSSLignored is false; if it finds nothing and
            // canignoreSSL allows, the flag is set so the second, identical pass runs straight
            // after.
            if (!IsSSLignored)
            {
                // Now start from the next server.
                serverc = servercode;
                // Starting one past servercode, the loop walks the enum and wraps, so the current
                // server is pinged last; with three names, index 1 steps to 2, and index 2 steps
                // to services_lorraro_com.
                while (true)
                {
                    // Next server
                    if ((int)serverc < Enum.GetNames(typeof(ServiceServers)).Length - 1)
                        serverc += 1;
                    else
                        serverc = ServiceServers.services_lorraro_com;

                    // Ping that
                    string final = "https://" + serverc.ToString().Replace("_", ".") + "/";
                    if (await PingServerAsync(final, 5))
                    {
                        // We found a server
                        isok = true;
                        servercode = serverc;
                        ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
                        break;
                    }

                    // Shouldn't loop forever...
                    if (servercode == serverc)
                        break;
                }

                // Setting IsSSLignored here also changes which handler later POST calls build,
                // through the flag that the retry logic reads.
                if (!isok && canignoreSSL)
                {
                    IsSSLignored = true;
                }
            }

            // Also entered directly when IsSSLignored was already true on arrival, in which case
            // only this pass runs.
            if (IsSSLignored)
            {
                // Now start from the next server.
                serverc = servercode;
                while (true)
                {
                    // Next server
                    if ((int)serverc < Enum.GetNames(typeof(ServiceServers)).Length - 1)
                        serverc += 1;
                    else
                        serverc = ServiceServers.services_lorraro_com;

                    // Ping that
                    string final = "https://" + serverc.ToString().Replace("_", ".") + "/";
                    // The ping happens before the wrap-around check, so the original servercode is
                    // tried once before the loop gives up.
                    if (await PingServerAsync(final, 5))
                    {
                        // We found a server
                        isok = true;
                        servercode = serverc;
                        ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
                        break;
                    }

                    // Shouldn't loop forever...
                    if (servercode == serverc)
                        break;
                }
            }

            return isok;
        }

        /// <summary>
        /// StreamReader over the bytes reads with UTF-8 by default and detects a byte order mark if
        /// present; an empty array gives an empty string.
        /// </summary>
        public async Task<string> GetStreamFromFile(byte[] bytes)
        {
            using (var mem = new MemoryStream(bytes))
            using (var reader = new StreamReader(mem))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
