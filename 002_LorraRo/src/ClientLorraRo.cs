using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using LorraRo.Models;
using LorraRoManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static LorraRo.AppGlobal;


namespace LorraRo
{
    public partial class ClientLorraRo
    {

        #region Declaration
        CalmeRioervers servercode;
        string ServerServiceURL;
        bool canignoreSSL;
        bool IsSSLignored;
        #endregion

        #region Constructor
        /// <summary>
        /// This constructor uses the server code currently held in ActiveServiceServerCode. A
        /// client built this way follows whatever server was last switched to.
        /// </summary>
        public ClientLorraRo()
        {
            servercode = ActiveServiceServerCode;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
        }



        /// <summary>
        /// CanIgnoreSSL is only stored here and exposed through the CanIgnoreSSL property.
        /// </summary>
        public ClientLorraRo(CalmeRioervers serviceServer, bool CanIgnoreSSL = true)
        {
            servercode = serviceServer;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
            canignoreSSL = CanIgnoreSSL;
        }
        #endregion

        #region Public Methods

        public string GetActiveServiceURL { get { return ServerServiceURL; } }

        /// <summary>
        /// The server changes only when the next code is lorraro_online and that host answers a
        /// ping. In every other case nothing changes and the method returns false.
        /// </summary>
        public async Task<bool> ChangeToNextAvailableServiceServer()
        {
            bool HasSwitched = false;
            CalmeRioervers code = GetNextAvailableServerCode(servercode);
            switch (code)
            {
                case CalmeRioervers.lorraro_online:
                    {
                        bool response = await PingServerAsync("appserver.example");
                        if (response)
                        {
                            servercode = code;
                            // ActiveServiceServerCode is updated as well, so clients created later
                            // with the parameterless constructor also use the new server.
                            ActiveServiceServerCode = code;
                            // Here the URL is set as a literal rather than built from the enum
                            // name, so it has to be kept in step with the host pinged above.
                            ServerServiceURL = "https://appserver.example/";
                            HasSwitched = true;
                        }
                        break;
                    }
            }

            return HasSwitched;
        }



        /// <summary>
        /// This affects only this instance. ActiveServiceServerCode is left untouched, so other
        /// clients keep their own server.
        /// </summary>
        public void SwitchServer(CalmeRioervers serviceServer, bool CanIgnoreSSL = true)
        {
            servercode = serviceServer;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
            canignoreSSL = CanIgnoreSSL;
        }

        public bool CanIgnoreSSL { get { return canignoreSSL; } set { canignoreSSL = value; } }

        public bool IsSSLIgnored { get { return IsSSLignored; } }

        #endregion 

        #region private Methods


        /// <summary>
        /// Any exception, such as an unresolvable host, gives false, just as a failed reply does.
        /// With the default of 5 seconds, the ping timeout is 5000 ms.
        /// </summary>
        async Task<bool> PingServerAsync(string URL = "", int timeoutInSeconds = 5)
        {
            Ping ping = new Ping();

            try
            {
                // When no host is given, the host of the current service URL is pinged.
                if (string.IsNullOrEmpty(URL)) URL = new Uri(GetActiveServiceURL).Host;

                PingReply reply = await ping.SendPingAsync(URL, timeoutInSeconds * 1000);

                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }

            return false;
        }
        #endregion

        #region ClientLorraRoMethods

        public async Task<string> GetAppStoreURL(string ProductID)
        {
            String outputValue = string.Empty;

            try
            {
                string servicescriptname = "GetAppStoreURL.php";
                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // The request body is a form string built by plain concatenation. Values are added
                // exactly as they are, so a value that contains "&" or "=" changes how the fields
                // are split.
                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&AccessorID=" + ProductID + "&InformationType=" + AccessInformationType.ApplicationIOSStoreLink.ToString());
                request.ContentLength = buffer.Length;
                // This later assignment is the content type that is actually sent. The body is
                // form fields, not JSON.
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                // Every service script replies with an envelope made of "status" and "data". Any
                // status other than "OK" is raised as an exception, with the status text as its
                // message.
                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }


        /// <summary>
        /// The caller's string is posted unchanged as the whole body, and the raw reply is returned
        /// without any status check.
        /// </summary>
        private async Task<string> PostTestAsync(string _Data)
        {
            String outputValue = string.Empty;

            try
            {

                string servicescriptname = "TestMe.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes(_Data);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);


                outputValue = _Answer.ReadToEnd(); ;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }


        /// <summary>
        /// The lookup always goes through a new client fixed to lorraro_online. Any failure is
        /// swallowed, and the caller then receives an empty string.
        /// </summary>
        public async Task<string> GetClientIPAddressAsync()
        {
            string returnIP = string.Empty;

            try
            {
                var serverclient = new ClientLorraRo(CalmeRioervers.lorraro_online);
                returnIP = await serverclient.GetExternalIPAddressAsync();
            }
            catch (Exception ex)
            {
            }

            return returnIP;
        }

        /// <summary>
        /// Every enum value currently resolves to the same lookup URL. The result is taken from the
        /// "ip" field of its JSON reply.
        /// </summary>
        internal async Task<string> GetExternalIPAddressAsync(ExternalIPAddressRetrievalServers servername = ExternalIPAddressRetrievalServers.IPInfo)
        {
            String outputValue = string.Empty;

            try
            {

                string urlString;

                switch (servername)
                {
                    case ExternalIPAddressRetrievalServers.IPInfo:
                        urlString = "https://ipinfo.io";

                        break;
                    default:
                        urlString = "https://ipinfo.io";
                        break;
                }


                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlString);
                request.Method = "GET";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(await _Answer.ReadToEndAsync());
                outputValue = dynamicdata.ip;

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        public async Task<List<string>> GetAppBackGroundImageServerFilenames(string ProductID)
        {
            List<String> outputValue = new List<string>();
            try
            {

                string servicescriptname = "GetAppBackGroundImageServerFilenames.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // ProductID is posted as the whole body, so the caller must supply a complete
                // form-encoded string.
                byte[] buffer = Encoding.UTF8.GetBytes(ProductID);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd(), settings);

                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }


                // "data" must be a JSON array. Each element is cast to string in order, and an
                // empty array gives an empty list.
                var items = dynamicdata.data;
                foreach (var item in items)
                {
                    outputValue.Add((string)item);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }


        public async Task<string> GetExchangeRateAsync(string From, string To)
        {
            String outputValue = string.Empty;

            try
            {

                string servicescriptname = "GetExchangeRate.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&From=" + From + "&To=" + To);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        public async Task<List<string>> GetExchangeRateCurrencyList()
        {
            List<String> outputValue = new List<string>();
            try
            {

                string servicescriptname = "GetExchangeRateCurrencyList.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd(), settings);

                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }


                // This step works the same way: "data" must be an array, and it is cast element by
                // element to string.
                var items = dynamicdata.data;
                foreach (var item in items)
                {
                    outputValue.Add((string)item);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }



        /// <summary>
        /// The list is read by position, so it needs at least eight entries. Index 1 is the user
        /// ID, 2 the password, 3 the accessor ID, 4 the information type, 5 the news category GUID,
        /// 6 the configuration parameter and 7 the email. Index 0 is not sent.
        /// </summary>
        public async Task<List<string>> AppComSecuredAsync(List<string> _Data)
        {
            List<string> _outputValue = new List<string>();
            try
            {

                string servicescriptname = "AppComuniqueSecured.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _Data[1] + "&UserPassword=" + _Data[2] + "&AccessorID=" + _Data[3] + "&InformationType=" + _Data[4] + "&LorraRoUserEmail=" + _Data[7] + "&UserConfigurationParameter=" + _Data[6] + "&NewsCategoryGUID=" + _Data[5]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // When no configuration parameter is given, the single "data" value is wrapped in
                // a one-item list. Otherwise "data" itself is taken as the list.
                if (_Data[6] == null)
                {
                    _outputValue.Add(dynamicdata.data);
                }
                else
                {
                    _outputValue = dynamicdata.data;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }



        public async Task<List<string>> GetGoogleAdsIDsAsync(List<string> _data)
        {
            List<String> outputValue = new List<string>();

            try
            {

                string servicescriptname = "GetGoogleAdsIDs.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Only indexes 0 (accessor ID) and 1 (information type) are read. No device fields
                // are sent with this request.
                byte[] buffer = Encoding.UTF8.GetBytes("AccessorID=" + _data[0] + "&InformationType=" + _data[1] + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }


                var items = dynamicdata.data;
                foreach (var item in items)
                {
                    outputValue.Add((string)item);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        /// <summary>
        /// The five-ad method, the ten-ad method and the single-ad method all post _data[0]
        /// unchanged to the same script. The number and shape of the records depend on the body the
        /// caller builds, not on the method name.
        /// </summary>
        public async Task<List<List<string>>> GetLorraRoFiveAdvertisements(List<string> _data)
        {
            try
            {

                string servicescriptname = "GetLorraRoAdvertisement.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // "data" must be an array of arrays of strings. Each inner list is one
                // advertisement record.
                var datarecords = (List<List<string>>)dynamicdata.data.ToObject(typeof(List<List<string>>));

                return datarecords;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<List<List<string>>> GetLorraRoTenAdvertisements(List<string> _data)
        {
            try
            {

                string servicescriptname = "GetLorraRoAdvertisement.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }
                var datarecords = (List<List<string>>)dynamicdata.data.ToObject(typeof(List<List<string>>));

                return datarecords;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        public async Task<List<string>> GetLorraRoAdvertisementAsync(List<string> _data)
        {
            try
            {

                string servicescriptname = "GetLorraRoAdvertisement.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // Here "data" must be a flat array of strings.
                var datarecords = (List<string>)dynamicdata.data.ToObject(typeof(List<string>));

                return datarecords;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        public async Task<string> LorraRoAdClicked(List<string> _data)
        {
            String outputValue = string.Empty;

            try
            {

                string servicescriptname = "LorraRoAdClicked.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // _data[0] must already be the complete form body. The other entries are ignored.
                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }


        /// <summary>
        /// The method returns null, instead of throwing, for any status other than 200 and for any
        /// exception. The body is copied as raw bytes, so it works for any content type.
        /// </summary>
        public async Task<byte[]> DownloadWebImageAsync(string imageUrl)
        {
            StreamReader _Answer = null;
            byte[] returnValue = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(imageUrl);
                request.Method = "GET";
                request.Timeout = 10000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream Answer = response.GetResponseStream();

                    _Answer = new StreamReader(Answer);

                    // Create a memory stream and copy the response stream to it
                    MemoryStream memoryStream = new MemoryStream();
                    await Answer.CopyToAsync(memoryStream);

                    // Convert the memory stream to a byte array and return it
                    return memoryStream.ToArray();
                }
                else
                {
                    returnValue = null;
                }
            }
            catch (Exception ex)
            {
                returnValue = null;
            }

            return returnValue;
        }

        /// <summary>
        /// The file is read in chunks of bufferSize bytes. After each chunk, UploadProgress is
        /// called as (total length, bytes read so far). For example, a 25 000-byte file with a 10
        /// 240-byte buffer reports 10240, 20480 and then 25000.
        /// </summary>
        public async Task<List<string>> UploadFileToCalmeRioerverAsyncOLD(string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, CancellationToken token, int bufferSize, Action<long, long> UploadProgress)
        {
            List<String> _outputValue = new List<string>();

            var client = new ClientLorraRo(CalmeRioervers.lorraro_online);

            byte[] data = File.ReadAllBytes(UploadableFileNameWithPath);

            UploadFileRequest request = new UploadFileRequest(filetype, UploadableFileNameWithPath, userid, data);
            UploadFileResponse response = null;

            try
            {
                _outputValue.Add(response.serverfilename);
            }
            catch (Exception ex)
            {
            }

            FileStream fs = new FileStream(UploadableFileNameWithPath, FileMode.Open);
            // bufferSize must be at least 1. A zero-length buffer makes Read return 0 at once, and
            // the loop then ends without reporting any progress.
            byte[] buffer = new byte[bufferSize];

            long totalSize = fs.Length;
            long totalUploaded = 0;

            while (true)
            {
                int size = fs.Read(buffer, 0, buffer.Length);
                if (size == 0)
                {
                    break;
                }
                totalUploaded = totalUploaded + size;
                UploadProgress(totalSize, totalUploaded);
            }

            return _outputValue;
        }

        /// <summary>
        /// Any conversion error gives an empty string rather than an exception.
        /// </summary>
        private async Task<string> BytesToString(byte[] bytes)
        {
            try
            {

                string response;

                response = System.Convert.ToBase64String(bytes);

                return response;
            }
            catch { }

            return String.Empty;
        }


        public async Task<List<string>> UploadFileToCalmeRioerverAsync(string UploadableFileNameWithPath, LorraRo_ServerFileCategory filetype, string userid, CancellationToken token, int bufferSize, Action<long, long> UploadProgress)
        {
            List<String> _outputValue = new List<string>();

            try
            {
                var _client = new ClientLorraRo(CalmeRioervers.lorraro_online);

                string servicescriptname = "UploadFile.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;


                // The whole file is held in memory twice, once as bytes and once as Base64 text,
                // and is sent in a single request. Base64 makes the text about four thirds the
                // size of the file, so a 3 MB file posts roughly 4 MB of text.
                byte[] bytearray = File.ReadAllBytes(UploadableFileNameWithPath);

                string b64_bytearray = await BytesToString(bytearray);

                // Only the file name, not its directory, is sent as FileName.
                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&InformationType=" + LorraRo_ServerAccessType.UploadFile.ToString() + "&FileCategory=" + filetype.ToString() + "&UserGUID=" + userid + "&FileName=" + Path.GetFileName(UploadableFileNameWithPath) + "&FileDataBinary=" + b64_bytearray);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }


                // The server's "data" value is returned as the only item in the list.
                _outputValue.Add(dynamicdata.data);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }
        public async Task<int> DownloadFileFromCalmeRioerverAsync(string CalmeRioerverFileName, string clientDestinationPath, CancellationToken token, int bufferSize, Action<long, long> DownloadProgress, bool forcedownload = false)
        {
            int returnValue = 0;

            string response;
            try
            {
                string servicescriptname = "DownloadCalmeRioerverFile.php";

                string URLString = ServerServiceURL + servicescriptname;

                int currentindex = 0;
                int transcount = 0;
                int totaltranscount = 0;
                bool processcomplete = false;

                while (!processcomplete)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                    request.Method = "POST";
                    request.ContentType = "application/json; charset=utf-8";
                    request.Timeout = 10000;

                    // ServerFileGUID is the first four UTF-8 bytes of the file name read as an
                    // Int32 in the device's byte order. On a little-endian device, "abcd" gives
                    // 0x64636261, which is 1684234849. A name shorter than four bytes makes
                    // BitConverter throw.
                    byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&ServerFileGUID=" + BitConverter.ToInt32(Encoding.UTF8.GetBytes(CalmeRioerverFileName)) + "&InformationType=" + LorraRo_ServerAccessType.RequestFile.ToString() + "&Index=" + currentindex);
                    request.ContentLength = buffer.Length;
                    request.ContentType = "application/x-www-form-urlencoded";
                    Stream PostData = request.GetRequestStream();
                    PostData.Write(buffer, 0, buffer.Length);
                    PostData.Close();
                    HttpWebResponse webresponse = (HttpWebResponse)request.GetResponse();
                    Stream Answer = webresponse.GetResponseStream();
                    StreamReader _Answer = new StreamReader(Answer);


                    dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                    string responseStatus = dynamicdata.status;
                    if (responseStatus != "OK")
                    {
                        throw new Exception(responseStatus);
                    }


                    // Each reply carries one chunk along with paging fields. nextconnectionindex
                    // is the Index to send on the next request.
                    int _totalrequested = Convert.ToInt32(dynamicdata.data.totalrequested);
                    bool _islastrecord = Convert.ToBoolean(dynamicdata.data.islastrecord);
                    int _nextconnectionindex = Convert.ToInt32(dynamicdata.data.nextconnectionindex);
                    string _data = dynamicdata.data.data;

                    // The loop ends only when the server marks a record as the last one. Until
                    // then it keeps posting with the new index. The return value is 1 on
                    // completion, and any error status is thrown.
                    if (_islastrecord)
                    {
                        // Exit Loop
                        processcomplete = true;
                        returnValue = 1;
                    }
                    else
                    {
                        currentindex = _nextconnectionindex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;
        }



        /// <summary>
        /// The advertisement reply must have at least six items, because item 5 is used as the
        /// server file name of the image.
        /// </summary>
        public async Task<byte[]> GetProfileImageAsync(string userid)
        {
            var _data = new List<string>() {
                    "profile.user@mailhost.example"
            };

            try
            {
                var output = await GetLorraRoAdvertisementAsync(_data);
                return await GetImageFromServerAsync(output[5]);
            }
            catch (Exception ex)
            {

            }
            return null;

        }

        public async Task<byte[]> GetImageFromServerAsync(string filename)
        {
            var client = new ClientLorraRo(CalmeRioervers.lorraro_online);
            try
            {
                // The destination is AppDataDirectory/temp/ followed by the file name. The same
                // path is then read back, so the two expressions have to stay identical.
                await client.DownloadFileFromCalmeRioerverAsync(filename, FileSystem.Current.AppDataDirectory + "/temp/" + filename, CancellationToken.None, 10240, null);
                return File.ReadAllBytes(FileSystem.Current.AppDataDirectory + "/temp/" + filename);
            }
            catch
            {
                // Every failure, including a missing file or a bad status, is replaced by this
                // single message. The original exception is not kept.
                throw new Exception("Unable to establish connection with profile pictures server");
            }
        }

        /// <summary>
        /// The code uses the current UTC time in the form dd/MM/yyyy HH:mm:ss. Every part except
        /// the year is padded to two digits, so a day of 5 and an hour of 7 appear as "05" and
        /// "07".
        /// </summary>
        private string GetPASSCODE()
        {
            DateTime appdatetime = DateTime.Now.ToUniversalTime();
            String myPassCode = "";
            if (appdatetime.Day < 10)
            {
                myPassCode = myPassCode + "0" + appdatetime.Day.ToString();
            }
            else
            {
                myPassCode = myPassCode + appdatetime.Day.ToString();
            }

            myPassCode = myPassCode + "/";

            if (appdatetime.Month < 10)
            {
                myPassCode = myPassCode + "0" + appdatetime.Month.ToString();
            }
            else
            {
                myPassCode = myPassCode + appdatetime.Month.ToString();
            }

            myPassCode = myPassCode + "/";

            myPassCode = myPassCode + appdatetime.Year.ToString();

            myPassCode = myPassCode + " ";

            if (appdatetime.Hour < 10)
            {
                myPassCode = myPassCode + "0" + appdatetime.Hour.ToString();
            }
            else
            {
                myPassCode = myPassCode + appdatetime.Hour.ToString();
            }

            myPassCode = myPassCode + ":";

            if (appdatetime.Minute < 10)
            {
                myPassCode = myPassCode + "0" + appdatetime.Minute.ToString();
            }
            else
            {
                myPassCode = myPassCode + appdatetime.Minute.ToString();
            }

            myPassCode = myPassCode + ":";


            if (appdatetime.Second < 10)
            {
                myPassCode = myPassCode + "0" + appdatetime.Second.ToString();
            }
            else
            {
                myPassCode = myPassCode + appdatetime.Second.ToString();
            }


            return myPassCode;

        }
        public async Task<List<string>> GetMessage(List<string> _data)
        {
            List<String> _outputValue = new List<string>();

            try
            {

                string servicescriptname = "GetMessage.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Indexes 1 to 4 are the user ID, password, accessor ID and information type, and
                // index 6 is the poster ID. Index 5 is not sent.
                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _data[1] + "&UserPassword=" + _data[2] + "&AccessorID=" + _data[3] + "&InformationType=" + _data[4] + "&MessagePosterID=" + _data[6]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue.Add(dynamicdata.data);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<string> UpdateMessageResponse(List<string> _data)
        {
            String outputValue = string.Empty;

            try
            {

                // This method posts to the same script as GetMessage. The server tells the two
                // apart by InformationType (_data[4]) and by the extra message fields at indexes 5
                // to 7.
                string servicescriptname = "GetMessage.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _data[1] + "&UserPassword=" + _data[2] + "&AccessorID=" + _data[3] + "&InformationType=" + _data[4] + "&DBAccessCode=" + _data[5] + "&MessageGUID=" + _data[6] + "&MessageResponse=" + _data[7]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        public async Task<List<string>> GetServerFileDetailsAsync(string serverfilename)
        {
            List<String> _outputValue = new List<string>();

            try
            {
                var _client = new ClientLorraRo(CalmeRioervers.lorraro_online);

                string servicescriptname = "GetServerFileSummary.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&InformationType=" + LorraRo_ServerAccessType.FileDetails.ToString() + "&ServerFileName=" + serverfilename);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // "data" is returned as the only item in the list.
                _outputValue.Add(dynamicdata.data);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<string> DeleteServerFileAsync(string serverfilename)
        {
            String outputValue = string.Empty;

            try
            {

                string servicescriptname = "DeleteServerFile.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&InformationType=" + LorraRo_ServerAccessType.DeleteFile.ToString() + "&ServerFileName=" + serverfilename);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        public async Task<DataTable> GetServerFileTableAsync(int rowlimits = 10, int rowoffset = 0)
        {
            DataTable _outputValue = null;

            try
            {

                // This method shares the summary script with GetServerFileSummaryAsync. RowLimits
                // and RowOffset are added so the server returns one page, with 10 rows from offset
                // 0 by default.
                string servicescriptname = "GetServerFileSummary.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&InformationType=" + LorraRo_ServerAccessType.FileSummary.ToString() + "&RowLimits=" + rowlimits + "&RowOffset=" + rowoffset);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // "data" must be a JSON array of objects with the same keys. Each object becomes
                // one row, and the keys become the columns.
                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<DataTable> GetServerFileSummaryAsync()
        {
            DataTable _outputValue = null;
            try
            {

                string servicescriptname = "GetServerFileSummary.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&InformationType=" + LorraRo_ServerAccessType.FileSummary.ToString());
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<DataTable> GetActiveNewsProviders(List<string> data)
        {
            DataTable _outputValue = null;
            try
            {

                string servicescriptname = "GetActiveNewsProviders.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // The trimmed value only chooses the case below. The untrimmed data[5] is what is
                // sent as InformationType.
                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    case "RetrieveDefaultNewsProviderSources":
                        //DefaultSourceCode
                        //DefaultSourceLanguageCode
                        //DefaultSourceCountryCode

                        if (data[6] != null) cmd = "&DefaultSourceCode=" + data[6];
                        // Each optional field is added only when its entry is not null. Because of
                        // this, any mix of the three can be sent, and the list must still have at
                        // least nine entries.
                        if (data[7] != null) cmd = cmd + "&DefaultSourceLanguageCode=" + data[7];
                        if (data[8] != null) cmd = cmd + "&DefaultSourceCountryCode=" + data[8];
                        break;
                    default:
                        break;
                }



                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }


        public async Task<DataTable> GetActiveNewsLinks(List<string> data)
        {
            DataTable _outputValue = null;
            try
            {

                string servicescriptname = "GetActiveNewsLinks.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string cmd = string.Empty;

                // The three store-link cases send the same fields. Only the InformationType value
                // differs between them.
                switch (cmdtrimd)
                {
                    case "RetrieveApplicationIOSStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) cmd = "&NewsProviderSourceCode=" + data[6];
                        if (data[7] != null) cmd = cmd + "&DeviceType=" + data[7];
                        if (data[8] != null) cmd = cmd + "&DeviceModel=" + data[8];
                        break;
                    case "RetrieveApplicationAndroidStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) cmd = "&NewsProviderSourceCode=" + data[6];
                        if (data[7] != null) cmd = cmd + "&DeviceType=" + data[7];
                        if (data[8] != null) cmd = cmd + "&DeviceModel=" + data[8];
                        break;
                    case "RetrieveApplicationWindowStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) cmd = "&NewsProviderSourceCode=" + data[6];
                        if (data[7] != null) cmd = cmd + "&DeviceType=" + data[7];
                        if (data[8] != null) cmd = cmd + "&DeviceModel=" + data[8];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }


        public async Task<DataTable> GetNewsLanguages(List<string> data)
        {
            DataTable _outputValue = null;

            try
            {

                string servicescriptname = "GetNewsLanguages.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    case "RetrieveDefaultLanguage":
                        //NewsCategoryGUID


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }


        public async Task<DataTable> GetNewsCountries(List<string> data)
        {
            DataTable _outputValue = null;

            try
            {

                string servicescriptname = "GetNewsCountries.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    case "RetrieveDefaultCountry":
                        //NewsCategoryGUID


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<IList<NewsItem>> GetNewsItems(List<string> data)
        {
            IList<NewsItem> returnvalue = new List<NewsItem>();

            try
            {

                string servicescriptname = "GetNewsItems.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                // These requests also send DBAccessCode from data[10], so the list needs at least
                // eleven entries. With the filtered or latest cases it needs thirteen or twelve.
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5] + "&DBAccessCode=" + data[10];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    case "RetrieveInitialLatestNews":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8];
                        break;
                    case "RetrieveFilteredNews":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode
                        //Filters:NewsArticleDateFromCode
                        //NewsArticleDateToCode


                        //Result will be retrieved only on filter dates NewsArticleDateFromCode and NewsArticleDateToCode

                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8] + "&NewsArticleDateFromCode=" + data[11] + "&NewsArticleDateToCode=" + data[12];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // Json.NET builds a List<NewsItem> from the "data" array and maps each object's
                // keys to NewsItem members.
                returnvalue = dynamicdata.data.ToObject(typeof(IList<NewsItem>));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnvalue;
        }

        public async Task<IList<NewsItem>> GetLatestNewsItems(List<string> data)
        {
            IList<NewsItem> returnvalue = new List<NewsItem>();

            try
            {

                string servicescriptname = "GetNewsItems.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5] + "&DBAccessCode=" + data[10];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    // The three latest-news cases send the same fields. The server separates them
                    // only by InformationType.
                    case "RetrieveLatestNews":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode
                        //Filters:LatestNewsCode


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8] + "&LatestNewsCode=" + data[11];
                        break;
                    case "RetrieveLatestNewsBeyond":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode
                        //Filters:LatestNewsCode


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8] + "&LatestNewsCode=" + data[11];
                        break;
                    case "RetrieveLatestNewsRefresher":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode
                        //Filters:LatestNewsCode


                        if (data[6] != null) cmd = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8] + "&LatestNewsCode=" + data[11];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                returnvalue = dynamicdata.data.ToObject(typeof(IList<NewsItem>));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnvalue;
        }

        public async Task<IList<NewsItem>> SearchNewsItems(List<string> data)
        {
            IList<NewsItem> returnvalue = new List<NewsItem>();

            try
            {

                string servicescriptname = "GetNewsItems.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5] + "&DBAccessCode=" + data[10];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    case "RetrieveSearchResultsNewsItems":
                        //SearchPhrase

                        if (data[6] != null) cmd = "&SearchPhrase=" + data[6];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                returnvalue = dynamicdata.data.ToObject(typeof(IList<NewsItem>));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnvalue;
        }


        public async Task<IList<NewsItem>> NewsItemsBroadSearch(List<string> data)
        {
            IList<NewsItem> returnvalue = new List<NewsItem>();

            try
            {

                string servicescriptname = "GetNewsItems.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string cmdtrimd = data[5].Trim();
                string firstphrase = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5] + "&DBAccessCode=" + data[10];
                string cmd = string.Empty;

                switch (cmdtrimd)
                {
                    // The language code from data[7] is sent only together with a country code.
                    // When data[6] is null, neither field is sent.
                    case "NewsItemsBroadSearch":
                        //SearchCountryCode
                        //SearchLanguageCode                        

                        if (data[6] != null) cmd = "&SearchCountryCode=" + data[6] + "&SearchLanguageCode=" + data[7];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(firstphrase + cmd);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                returnvalue = dynamicdata.data.ToObject(typeof(IList<NewsItem>));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnvalue;
        }


        public async Task<string> Communique(List<string> _Data)
        {
            String outputValue = string.Empty;

            try
            {

                string servicescriptname = "AppCom.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Index 8 is the configuration parameter and index 9 the access code. Index 7 is
                // not sent.
                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _Data[1] + "&UserPassword=" + _Data[2] + "&AccessorID=" + _Data[3] + "&InformationType=" + _Data[4] + "&NewsCategoryGUID=" + _Data[5] + "&AdvertisementInformation=" + _Data[6] + "&UserConfigurationParameter=" + _Data[8] + "&CommuniqueAccessCode=" + _Data[9]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                outputValue = dynamicdata.data;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outputValue;
        }

        public async Task<List<string>> GetCurrentNewsCategories(List<string> _Data)
        {
            List<string> _outputValue = new List<string>();
            try
            {

                string servicescriptname = "AppCom.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _Data[1] + "&UserPassword=" + _Data[2] + "&AccessorID=" + _Data[3] + "&InformationType=" + _Data[4] + "&NewsCategoryGUID=" + _Data[5]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                _outputValue = dynamicdata.data.ToObject(typeof(List<string>));

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        public async Task<List<string>> LorraRoUserLogin(List<string> _Data)
        {
            List<string> _outputValue = new List<string>();
            try
            {

                string servicescriptname = "AppCom.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URLString);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                byte[] buffer = Encoding.UTF8.GetBytes("DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceIdiom + "&DeviceIdiom=" + DeviceOS + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + _Data[1] + "&UserPassword=" + _Data[2] + "&AccessorID=" + _Data[3] + "&InformationType=" + _Data[4] + "&NewsCategoryGUID=" + _Data[5]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(_Answer.ReadToEnd());
                string responseStatus = dynamicdata.status;
                // USER_AUTHENTICATION_REQUIRED passes this first check but is thrown just below.
                // As a result, only "OK" ever returns a list, and the list is "data" converted to
                // strings.
                if (responseStatus != "OK" && responseStatus!= "USER_AUTHENTICATION_REQUIRED")
                {
                    throw new Exception(responseStatus);
                }

                if(responseStatus == "OK")
                {
                    _outputValue = dynamicdata.data.ToObject(typeof(List<string>));
                }
                else
                {
                    throw new Exception(responseStatus);
                }   

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }
        #endregion
    }




}
