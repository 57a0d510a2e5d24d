/*
 * Talks to the app's PHP service on the active server. Each request method posts a body to one
 * script under ServerServiceURL and reads back JSON whose status member must be "OK" before its
 * data member is turned into the return type. The base URL is built from a ServiceServers code by
 * replacing underscores with dots, and each instance keeps its own copy. SwitchServer and
 * ChangeToNextAvailableServiceServer replace that copy, so requests made afterwards go to the new
 * base. The news methods read the caller's values from fixed positions of a List<string> and add
 * the device and app values to the form body. A failed request or a non-OK status reaches the
 * caller as an exception.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using LorraRo.Models;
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
        /// <summary>
        /// Server code this instance targets; ServerServiceURL is always rebuilt from it, except in
        /// ChangeToNextAvailableServiceServer, which sets a fixed URL.
        /// </summary>
        ServiceServers servercode;
        string ServerServiceURL;
        /// <summary>
        /// Set by the second constructor and SwitchServer (true unless the caller passes false);
        /// the parameterless constructor leaves it at false.
        /// </summary>
        bool canignoreSSL;
        /// <summary>
        /// Read through IsSSLIgnored; no code here assigns it.
        /// </summary>
        bool IsSSLignored;

        // The device and app values the form-encoded bodies send. The device has no
        // readable serial number or IMEI, so both send the device id the other calls send.
        static string DevicePlatform => Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString();
        static string DeviceModel => Microsoft.Maui.Devices.DeviceInfo.Current.Model;
        static string DeviceSerialNo => GetDeviceID();
        static string DeviceIdiom => Microsoft.Maui.Devices.DeviceInfo.Current.Idiom.ToString();
        static string DeviceOS => Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;
        static string DeviceIMEI => GetDeviceID();
        static string AppVersion => Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
        static string AppBuild => Microsoft.Maui.ApplicationModel.AppInfo.Current.BuildString;
        static string AppName => Microsoft.Maui.ApplicationModel.AppInfo.Current.Name;
        #endregion

        #region Constructor
        /// <summary>
        /// Follows the app-wide ActiveServiceServerCode, so a client made after
        /// ChangeToNextAvailableServiceServer succeeds starts on the switched server.
        /// </summary>
        public ClientLorraRo()
        {
            servercode = ActiveServiceServerCode;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
        }



        /// <summary>
        /// Targets the given server without touching the app-wide ActiveServiceServerCode.
        /// </summary>
        public ClientLorraRo(ServiceServers serviceServer, bool CanIgnoreSSL = true)
        {
            servercode = serviceServer;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
            canignoreSSL = CanIgnoreSSL;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Base URL with trailing slash; PingServerAsync takes its host part when called without a
        /// URL.
        /// </summary>
        public string GetActiveServiceURL { get { return ServerServiceURL; } }

        /// <summary>
        /// The server changes only when the next code is lorraro_online and that host answers a
        /// ping. In every other case nothing changes and the method returns false.
        /// </summary>
        public async Task<bool> ChangeToNextAvailableServiceServer()
        {
            bool HasSwitched = false;
            // Only the lorraro_online result is handled below; any other next code leaves the
            // client unchanged and false is returned.
            ServiceServers code = GetNextAvailableServerCode(servercode);
            switch (code)
            {
                case ServiceServers.lorraro_online:
                    {
                        // The reachability check goes to a fixed host rather than one built from
                        // the code, and its five-second default timeout applies.
                        bool response = await PingServerAsync("appserver.example");
                        if (response)
                        {
                            servercode = code;
                            // Writing the app-wide code as well means clients built later with the
                            // parameterless constructor use this server too.
                            ActiveServiceServerCode = code;
                            // Fixed URL here, not derived from code by the underscore rule, so
                            // GetActiveServiceURL reports this host afterwards.
                            ServerServiceURL = "https://appserver.example/";
                            HasSwitched = true;
                        }
                        break;
                    }
            }

            return HasSwitched;
        }



        /// <summary>
        /// Changes only this instance; the app-wide ActiveServiceServerCode keeps its value, unlike
        /// ChangeToNextAvailableServiceServer.
        /// </summary>
        public void SwitchServer(ServiceServers serviceServer, bool CanIgnoreSSL = true)
        {
            servercode = serviceServer;
            ServerServiceURL = "https://" + servercode.ToString().Replace("_", ".") + "/";
            canignoreSSL = CanIgnoreSSL;
        }

        /// <summary>
        /// Setting this only stores the flag; no request in this class reads it.
        /// </summary>
        public bool CanIgnoreSSL { get { return canignoreSSL; } set { canignoreSSL = value; } }

        public bool IsSSLIgnored { get { return IsSSLignored; } }

        #endregion 

        #region private Methods


        /// <summary>
        /// Returns true on a successful reply and false for a failed status, a timeout or any
        /// exception, so callers never see an error from it.
        /// </summary>
        async Task<bool> PingServerAsync(string URL = "", int timeoutInSeconds = 5)
        {
            Ping ping = new Ping();

            try
            {
                // An empty URL means the current server: the host of GetActiveServiceURL, e.g.
                // "lorraro.online".
                if (string.IsNullOrEmpty(URL)) URL = new Uri(GetActiveServiceURL).Host;

                // With LORRARO_SERVICE_URL set, every host is reached under that base, which can't
                // be pinged; any HTTP answer from it then stands for the ping reply.
                if (Platform.ServiceBase != null)
                {
                    // The timeout is in seconds here, like the ping below; exceeding it throws and
                    // the catch turns that into false.
                    using var http = new HttpClient(Platform.CreateRestHttpsHandler()) { Timeout = TimeSpan.FromSeconds(timeoutInSeconds) };
                    using var answer = await http.GetAsync(URL.Contains("://") ? URL : "https://" + URL + "/");
                    return true;
                }

                // SendPingAsync takes milliseconds, so 5 seconds becomes 5000.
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



        public async Task<List<string>> GetAppBackGroundImageServerFilenames(string ProductID)
        {
            List<String> outputValue = new List<string>();
            try
            {

                string servicescriptname = "GetAppBackGroundImageServerFilenames.php";

                string URLString = ServerServiceURL + servicescriptname;

                // Platform.RestUrl may rewrite the address before the request is created; every
                // request method here goes through it.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                // Overwritten below with the form content type, which is what goes out with the
                // body.
                request.ContentType = "application/json; charset=utf-8";
                // HttpWebRequest timeout in milliseconds: 10 seconds for the response.
                request.Timeout = 10000;

                // The body is ProductID as UTF-8 bytes with no field name, so the script receives
                // the raw string.
                byte[] buffer = Encoding.UTF8.GetBytes(ProductID);
                // Must equal the byte count, not the character count, since non-ASCII characters
                // take more than one UTF-8 byte.
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // The answer is expected as an object with status and data members; read as
                // dynamic, a missing member yields null rather than an error.
                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd(), settings);

                string responseStatus = dynamicdata.status;
                // Any status but "OK", including a missing one, throws with the status text as the
                // message, which the catch below passes on.
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }


                var items = dynamicdata.data;
                // data must be an array; each element is cast to string, so a list of file names
                // comes back in server order.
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
        /// Sends the same request as GetLorraRoTenAdvertisements and GetLorraRoAdvertisementAsync;
        /// only the shape expected back differs.
        /// </summary>
        public async Task<List<List<string>>> GetLorraRoFiveAdvertisements(List<string> _data)
        {
            try
            {

                string servicescriptname = "GetLorraRoAdvertisement.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Only _data[0] goes into the body; other entries are not sent, and an empty list
                // throws ArgumentOutOfRangeException here.
                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // data must be an array of string arrays, e.g. [["a","b"],["c"]]; any other shape
                // makes ToObject throw, and that reaches the caller.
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

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Same single-value body as the five-advertisement call: _data[0] alone.
                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }
                // Expects the same array-of-arrays shape as GetLorraRoFiveAdvertisements.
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

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // _data[0] is the whole body here too.
                byte[] buffer = Encoding.UTF8.GetBytes(_data[0]);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // Unlike the two calls above, data must be a flat array of strings here.
                var datarecords = (List<string>)dynamicdata.data.ToObject(typeof(List<string>));

                return datarecords;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }






        /// <summary>
        /// Downloads a server file to clientDestinationPath (for a folder, under the name the server
        /// sends in FILENAME) through DownloadFileContext and returns its eStatus code, 1 on success.
        /// </summary>
        public async Task<int> DownloadFileFromServiceServerAsync(string serverFileName, string clientDestinationPath, CancellationToken token, int bufferSize, Action<long, long> DownloadProgress, bool forcedownload = false)
        {
            // Each call builds its own context object carrying these arguments and this client, so
            // the download reads the server settings through Client.
            return await new DownloadFileContext { Client = this, serverFileName = serverFileName, clientDestinationPath = clientDestinationPath, token = token, bufferSize = bufferSize, DownloadProgress = DownloadProgress, forcedownload = forcedownload }.DownloadFileAsync();
        }



        /// <summary>
        /// Builds the current UTC time as "dd/MM/yyyy HH:mm:ss"; day 5, month 3, 07:04:09 gives
        /// "05/03/" plus the year, then " 07:04:09".
        /// </summary>
        private string GetPASSCODE()
        {
            DateTime appdatetime = DateTime.Now.ToUniversalTime();
            String myPassCode = "";
            // Each field below 10 gets a leading zero so every part except the year is two digits;
            // values of 10 or more are used as they are.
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

            // The year is not padded, so it keeps its natural four digits.
            myPassCode = myPassCode + appdatetime.Year.ToString();

            myPassCode = myPassCode + " ";

            // Hour is the 24-hour value, 0 to 23, so 13:00 UTC gives "13".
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

        public async Task<DataTable> GetActiveNewsLinks(List<string> data)
        {
            DataTable _outputValue = null;
            try
            {

                string servicescriptname = "GetActiveNewsLinks.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // data[5] is read for every call, so the list needs at least six entries; the
                // trimmed copy only picks the case, while the body sends data[5] untrimmed.
                string informationType = data[5].Trim();
                // Positions: data[1] UserID, data[2] UserPassword, data[3] AccessorID, data[5]
                // InformationType. Values are joined as they are, without form encoding, so a
                // value holding & or = would split into extra fields.
                string commonFields = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceOS + "&DeviceIdiom=" + DeviceIdiom + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string extraFields = string.Empty;

                // All three store-link types add the same fields; any other InformationType sends
                // only the common fields.
                switch (informationType)
                {
                    case "RetrieveApplicationIOSStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) extraFields = "&NewsProviderSourceCode=" + data[6];
                        // This DeviceType comes on top of the one in commonFields, so the body
                        // then carries the field twice, the device's own value first.
                        if (data[7] != null) extraFields = extraFields + "&DeviceType=" + data[7];
                        // Needs at least nine entries in data; a null data[6] leaves extraFields
                        // empty before this, so DeviceType and DeviceModel can still be added
                        // alone.
                        if (data[8] != null) extraFields = extraFields + "&DeviceModel=" + data[8];
                        break;
                    case "RetrieveApplicationAndroidStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) extraFields = "&NewsProviderSourceCode=" + data[6];
                        if (data[7] != null) extraFields = extraFields + "&DeviceType=" + data[7];
                        if (data[8] != null) extraFields = extraFields + "&DeviceModel=" + data[8];
                        break;
                    case "RetrieveApplicationWindowStoreLinks":
                        //NewsProviderSourceCode
                        //DeviceType
                        //DeviceModel                      

                        if (data[6] != null) extraFields = "&NewsProviderSourceCode=" + data[6];
                        if (data[7] != null) extraFields = extraFields + "&DeviceType=" + data[7];
                        if (data[8] != null) extraFields = extraFields + "&DeviceModel=" + data[8];
                        break;
                    default:
                        break;
                }

                // Common and extra fields form one body, e.g.
                // "...&InformationType=RetrieveApplicationIOSStoreLinks&NewsProviderSourceCode=X".
                byte[] buffer = Encoding.UTF8.GetBytes(commonFields + extraFields);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // data must be an array of objects with matching members; each object becomes a
                // row and its member names become columns.
                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }


        /// <summary>
        /// Same body layout as GetActiveNewsLinks, with data[6] as the only extra field.
        /// </summary>
        public async Task<DataTable> GetNewsLanguages(List<string> data)
        {
            DataTable _outputValue = null;

            try
            {

                string servicescriptname = "GetNewsLanguages.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // Needs at least six entries in data; data[6] is read only for
                // RetrieveDefaultLanguage.
                string informationType = data[5].Trim();
                string commonFields = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceOS + "&DeviceIdiom=" + DeviceIdiom + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string extraFields = string.Empty;

                // Only RetrieveDefaultLanguage adds a field; other types send just the common
                // fields.
                switch (informationType)
                {
                    case "RetrieveDefaultLanguage":
                        //NewsCategoryGUID


                        if (data[6] != null) extraFields = "&NewsCategoryGUID=" + data[6];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(commonFields + extraFields);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // Rows come back as a DataTable built from the array of objects in data.
                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }


        /// <summary>
        /// Mirrors GetNewsLanguages, with the RetrieveDefaultCountry type and another script.
        /// </summary>
        public async Task<DataTable> GetNewsCountries(List<string> data)
        {
            DataTable _outputValue = null;

            try
            {

                string servicescriptname = "GetNewsCountries.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                string informationType = data[5].Trim();
                string commonFields = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceOS + "&DeviceIdiom=" + DeviceIdiom + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5];
                string extraFields = string.Empty;

                switch (informationType)
                {
                    // The only type that adds NewsCategoryGUID from data[6]; a null data[6] sends
                    // nothing extra.
                    case "RetrieveDefaultCountry":
                        //NewsCategoryGUID


                        if (data[6] != null) extraFields = "&NewsCategoryGUID=" + data[6];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(commonFields + extraFields);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // Converted the same way as the language list: one row per object in data.
                _outputValue = dynamicdata.data.ToObject<DataTable>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return _outputValue;
        }

        /// <summary>
        /// Uses the same positional data list as the other news calls plus data[10], and returns
        /// the news items the server sends.
        /// </summary>
        public async Task<IList<NewsItem>> GetNewsItems(List<string> data)
        {
            IList<NewsItem> returnvalue = new List<NewsItem>();

            try
            {

                string servicescriptname = "GetNewsItems.php";

                string URLString = ServerServiceURL + servicescriptname;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Platform.RestUrl(URLString));
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 10000;

                // The common fields read data[10] for DBAccessCode, so every call needs at least
                // eleven entries.
                string informationType = data[5].Trim();
                string commonFields = "DeviceType=" + DevicePlatform + "&DeviceModel=" + DeviceModel + "&DeviceSerialNo=" + DeviceSerialNo + "&DeviceOS=" + DeviceOS + "&DeviceIdiom=" + DeviceIdiom + "&DeviceIMEI=" + DeviceIMEI + "&AppVersion=" + AppVersion + "&AppBuild=" + AppBuild + "&AppName=" + AppName + "&UserID=" + data[1] + "&UserPassword=" + data[2] + "&AccessorID=" + data[3] + "&InformationType=" + data[5] + "&DBAccessCode=" + data[10];
                string extraFields = string.Empty;

                // A null data[6] drops all extra fields, including the advertisement codes in
                // data[7] and data[8], even when those are set.
                switch (informationType)
                {
                    case "RetrieveInitialLatestNews":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode


                        if (data[6] != null) extraFields = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8];
                        break;
                    case "RetrieveFilteredNews":
                        //NewsCategoryGUID
                        //AdvertisementArrangementCode
                        //AdvertisementArrangementOrderCode
                        //Filters:NewsArticleDateFromCode
                        //NewsArticleDateToCode


                        //Result will be retrieved only on filter dates NewsArticleDateFromCode and NewsArticleDateToCode

                        if (data[6] != null) extraFields = "&NewsCategoryGUID=" + data[6] + "&AdvertisementArrangementCode=" + data[7] + "&AdvertisementArrangementOrderCode=" + data[8] + "&NewsArticleDateFromCode=" + data[11] + "&NewsArticleDateToCode=" + data[12];
                        break;
                    default:
                        break;
                }

                byte[] buffer = Encoding.UTF8.GetBytes(commonFields + extraFields);
                request.ContentLength = buffer.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                Stream PostData = request.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream Answer = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(Answer);

                dynamic dynamicdata = JsonConvert.DeserializeObject<dynamic>(answerReader.ReadToEnd());
                string responseStatus = dynamicdata.status;
                if (responseStatus != "OK")
                {
                    throw new Exception(responseStatus);
                }

                // data must be an array of objects convertible to NewsItem; Newtonsoft builds a
                // List<NewsItem> for the IList type.
                returnvalue = dynamicdata.data.ToObject(typeof(IList<NewsItem>));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnvalue;
        }



        #endregion
    }




}
