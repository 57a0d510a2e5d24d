using System.Threading.Tasks;

namespace App.Utilities
{
    sealed internal class FileOutputHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Java.IO.FileOutputStream is an Android binding type, so this file builds only for
        /// Android.
        /// </summary>
        internal static Java.IO.FileOutputStream FileOutput;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class RandomHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// One Random instance shared through this field, null until it is created and stored.
        /// </summary>
        internal static System.Random Random;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class IpLookupHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one user location result of type UserLocation_ExtremeIpLookUp.
        /// </summary>
        internal static LorraRo.Models.UserLocation_ExtremeIpLookUp IpLookup;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class PageHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one MAUI page.
        /// </summary>
        internal static Microsoft.Maui.Controls.Page Page;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class FileStreamHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one open FileStream. Nothing here owns it or disposes of it.
        /// </summary>
        internal static System.IO.FileStream FileStream;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class DeviceServicesHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds an IDeviceServices implementation for code that does not get it through dependency
        /// injection.
        /// </summary>
        internal static LorraRo.IDeviceServices DeviceServices;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class BorderHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        internal static Microsoft.Maui.Controls.Border Border;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class BinaryReaderHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        internal static System.IO.BinaryReader BinaryReader;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class ActionHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one parameterless callback, which does nothing until it is assigned.
        /// </summary>
        internal static System.Action Action;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class ObjectHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// An untyped slot: readers must cast the value to the type the writer stored.
        /// </summary>
        internal static object Value;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class CryptoStreamHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one CryptoStream. Disposing of it is left to whoever stores it.
        /// </summary>
        internal static System.Security.Cryptography.CryptoStream CryptoStream;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class BinaryWriterHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        internal static System.IO.BinaryWriter BinaryWriter;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class GraphicsServicesHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds an IGraphicsServices implementation outside dependency injection.
        /// </summary>
        internal static LorraRo.IGraphicsServices GraphicsServices;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class StringListHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds a list reference: callers that read it share and change the same list.
        /// </summary>
        internal static System.Collections.Generic.List<string> Strings;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class StreamHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        internal static System.IO.Stream Stream;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class ConditionHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds a condition callback, which is null until it is set, so calling it before then
        /// throws.
        /// </summary>
        internal static System.Func<bool> Condition;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }

    sealed internal class ImageSourceHolder
    {
        /// <summary>
        /// The icon a new LorraRoEntry shows first; null (no icon) until something sets it.
        /// </summary>
        internal static Microsoft.Maui.Controls.ImageSource HeaderImageSource;
    }

    sealed internal class SecureStringHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        /// <summary>
        /// Holds one SecureString.
        /// </summary>
        internal static System.Security.SecureString SecureText;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }
}
