using System.Text;
using Newtonsoft.Json;

namespace LorraRo
{
    /// <summary>
    /// The file-content call of the old start-up (AppGlobal.Initialise), made as ClientLorraRo's
    /// JSON calls are: a JSON string list posted to the service server with the key given
    /// (ExtractZipFile.ReturnOAuthKey) as its PASSCODE header.
    /// </summary>
    internal static class TokenHeaderCommunicator
    {
        /// <summary>
        /// A file's content, Base64 (for file "File=Password": the password its content request
        /// sends); "" when the server gives none.
        /// </summary>
        internal static async Task<string> GetFileContentWithPasswordKeyAndAuthHeaderAsync(string clientid, int index, string appversion, int userid, string file, string password, string key)
        {
            try
            {
                using HttpClient http = new HttpClient(Platform.CreateRestHttpsHandler());
                http.DefaultRequestHeaders.Add("PASSCODE", key);
                string body = JsonConvert.SerializeObject(new List<string> { clientid, index.ToString(), appversion, userid.ToString(), file, password });
                using HttpResponseMessage response = await http.PostAsync(new ClientLorraRo().GetActiveServiceURL + "server/GetFileContent", new StringContent(body, Encoding.UTF8, "application/json"));
                return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()) : "";
            }
            catch (Exception) { return ""; }
        }
    }
}
