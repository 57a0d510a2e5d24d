/*
 * Converts between plain strings and SecureString. Secure copies each character into a new
 * SecureString, or returns null for null, empty or whitespace input. GetString and Unsecure both
 * marshal the SecureString into unmanaged memory that is zeroed and freed afterwards. GetString
 * returns an empty string if copying fails.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace LorraRo {
    internal static class SecureStringExtension {
        public static string GetString(this SecureString source) {
            int passwordLength = source.Length;
            string password = string.Empty;
            char[] chars = new char[passwordLength];
            IntPtr bstr = IntPtr.Zero;
            try {
                bstr = Marshal.SecureStringToBSTR(source);
                // Copies exactly Length UTF-16 chars starting at the BSTR pointer.
                Marshal.Copy(bstr, chars, 0, passwordLength);
                password = string.Join(string.Empty, chars);

            } catch {
                // The finally block still zeroes and frees the BSTR before this value is returned.
                return string.Empty;

            } finally {
                if (bstr != IntPtr.Zero) {
                    Marshal.ZeroFreeBSTR(bstr);
                }
            }

            return password;
        }

        public static SecureString? Secure(this string? value) {
            SecureString secure = new SecureString();
            // Whitespace-only input yields null, not an empty SecureString.
            if (!string.IsNullOrWhiteSpace(value)) {
                char[]? charArray = value.ToCharArray();
                int x = 0;
                while (x < charArray.Length) {
                    char c = charArray[x];
                    secure.AppendChar(c);
                    x++;
                }

            } else {
                return null;
            }

            return secure;
        }

        public static string Unsecure(this System.Security.SecureString value) {
            IntPtr intPointer = IntPtr.Zero;

            try {
                intPointer = Marshal.SecureStringToGlobalAllocUnicode(value);

                return Marshal.PtrToStringUni(intPointer);
            } finally {
                Marshal.ZeroFreeGlobalAllocUnicode(intPointer);
            }
        }
    }
}
