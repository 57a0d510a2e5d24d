namespace LorraRo
{
    /// <summary>The file checks of the old start-up (AppGlobal.Initialise).</summary>
    internal static class ExtractZipFile
    {
        /// <summary>
        /// The server file (folder/name) to request for the file clientfile: serverfile when it is
        /// that file (same name) and clientfile stays under clientroot, else "". The file code and
        /// source name the caller's category and origin; the service server knows the file by name.
        /// </summary>
        internal static string CheckAndRetrieveZipFile(string clientfile, string serverfile, string clientroot, string code, string source)
        {
            string root = Path.GetFullPath(clientroot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            bool same = string.Equals(Path.GetFileName(clientfile), Path.GetFileName(serverfile), StringComparison.OrdinalIgnoreCase);
            return same && Path.GetFullPath(Path.Combine(root, clientfile)).StartsWith(root, StringComparison.Ordinal) ? serverfile : "";
        }

        /// <summary>A key for one request: the service server's PASSCODE of this moment.</summary>
        internal static string ReturnOAuthKey() => new ClientLorraRo().PassCodeKey;
    }

    public partial class ClientLorraRo
    {
        /// <summary>The PASSCODE header value the JSON calls send (time code, encrypted).</summary>
        internal string PassCodeKey => TextEncryption.Encrypt(GetPASSCODE(), AppGlobal.GetPassword);
    }
}
