// Stand-in for the Android and Java platform members LorraRo and MyNoteBook call (no Android
// workload here). Bitmap decoding, scaling and compressing are handed on to SkiaSharp; files are
// files; Settings.Secure.AndroidId is this stand-in device's id, made once and kept in the app's
// data folder; the location manager knows no last location; a platform colour carries nothing, as
// nothing is drawn with it.
using SkiaSharp;

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new();
    }
}

namespace Android.Content
{
    public class ContentResolver { }

    public class Context
    {
        public const string LocationService = "location";
        public ContentResolver ContentResolver { get; } = new();
        /// <summary>
        /// Any name other than LocationService gives null here, and each call makes a new
        /// LocationManager; on Android, other known service names give their system service.
        /// </summary>
        public object GetSystemService(string name) => name == LocationService ? new Android.Locations.LocationManager() : null;
    }
}

namespace Android.Locations
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public Location GetLastKnownLocation(string provider) => null;
    }
}

namespace Android.OS
{
    // Only named by `using Android.OS;` (DeviceServices.cs, AccountLinkforRecovery.cs); nothing in it is called here.
    static class Namespace { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The resolver is ignored, and any name, not only AndroidId, gets its own file holding
            /// 16 random hex digits. On Android, Settings.Secure.getString gives null for a setting
            /// that does not exist.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                string file = Path.Combine(FileSystem.AppDataDirectory, name);
                if (!File.Exists(file))
                    File.WriteAllText(file, Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant());
                return File.ReadAllText(file).Trim();
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color { }

    public class Bitmap : IDisposable
    {
        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new(SKEncodedImageFormat.Webp);
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
        }

        internal SKBitmap Pixels;
        internal Bitmap(SKBitmap pixels) { Pixels = pixels ?? throw new ArgumentException("not an image"); }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => new(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight),
                filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using SKData data = Pixels.Encode(format.Format, quality);
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }

        public void Recycle() { Pixels?.Dispose(); }
        public void Dispose() { Pixels?.Dispose(); }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InPurgeable { get; set; }
        }

        /// <summary>
        /// Bytes that cannot be decoded throw ArgumentException here, through the Bitmap
        /// constructor. Android's decodeByteArray returns null instead.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
            => new(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
            => DecodeByteArray(data, offset, length);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Lang
{
    public class Object { }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { }
    }
}

namespace Java.IO
{
    public class FileOutputStream : FileStream
    {
        public FileOutputStream(string name) : base(name, FileMode.Create, FileAccess.Write) { }
    }
}

namespace Microsoft.Maui.Platform
{
    public static class AndroidColorExtensions
    {
        public static Android.Graphics.Color ToPlatform(this Microsoft.Maui.Graphics.Color color) => new();

        /// <summary>The platform view of a handler is not a native widget here: nothing is drawn.</summary>
        public static void SetBackgroundColor(this object platformView, Android.Graphics.Color color) { }
    }
}
