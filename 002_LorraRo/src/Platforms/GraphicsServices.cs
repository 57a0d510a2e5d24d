/*
 * Decodes, rescales, re-encodes and measures images given as byte arrays or files, using Android
 * Bitmap and BitmapFactory. Each async method wraps a local function and runs it through Task.Run,
 * so decoding and encoding happen off the caller's thread, while ResizeImage does its work
 * synchronously. Sizes come back as MAUI Size values. The save and measure methods catch any
 * exception and return false or a 1x1 size instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Graphics;

namespace LorraRo.Platforms
{
    public  class GraphicsServices : IGraphicsServices
    {
        public GraphicsServices() { }

        /// <summary>
        /// Stretches the image to exactly width by height without keeping its aspect ratio, encodes
        /// it in the chosen format and writes it to fileNameWithPath. Returns false if any step
        /// throws. A format other than JPEG, PNG or WEBP leaves the stream empty, so a zero-byte
        /// file is written and true is still returned.
        /// </summary>
        public async Task<bool> SaveImageAsync(byte[] imageData, string fileNameWithPath, ImageFormat format, int width, int height, int quality = 100) {

            async Task<bool> InBackground() {
                try {
                    Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                    // The false filter argument scales without bilinear filtering.
                    Bitmap newImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);

                    using MemoryStream stream = new();
                    //Convert the instance of bitmap to byte[]
                    if(format == ImageFormat.JPEG) { newImage.Compress(Bitmap.CompressFormat.Jpeg, quality, stream); }
                    if (format == ImageFormat.PNG) { newImage.Compress(Bitmap.CompressFormat.Png, quality, stream); }
                    if (format == ImageFormat.WEBP) { newImage.Compress(Bitmap.CompressFormat.Webp, quality, stream); }

                    //write the file
                    Java.IO.FileOutputStream fs = new(fileNameWithPath);
                    using (fs) {
                        await fs.WriteAsync(stream.ToArray());
                        fs.Flush();
                    }

                    fs = null;
                    originalImage.Dispose();
                    newImage.Dispose();
                    return true;
                } catch { return false; }
            };
            return await Task.Run(InBackground); 
        }

        /// <summary>
        /// Stretches the image to exactly width by height, truncating both floats to int, and
        /// re-encodes it as JPEG at quality 100. Unlike SaveImageAsync, exceptions reach the
        /// awaiting caller.
        /// </summary>
        public async Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height) {
            byte[] InBackground() {
                using Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                using Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
                using MemoryStream stream = new();
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                return stream.ToArray();
            }
            return await Task.Run(InBackground);
        }
        /// <summary>
        /// Scales the image so that its longer side equals the matching target dimension and the
        /// other side keeps the original proportion, then returns the result encoded as PNG.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            var options = new BitmapFactory.Options() { InPurgeable = true };
            Bitmap resizableImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            
            float newHeight = 0;
            float newWidth = 0;

            var initial_height = resizableImage.Height;
            var initial_width = resizableImage.Width;
            
            // Example: a 400x200 image with width 100 takes the else branch, so aspect_ratio is 4
            // and newHeight is 50. A square image also takes the else branch.
            if (initial_height > initial_width){
                newHeight = height;
                var aspect_ratio = initial_height / height;
                newWidth = initial_width / aspect_ratio;
            }
            else{                
                newWidth = width;
                var aspect_ratio = initial_width / width;
                newHeight = initial_height / aspect_ratio;
            }            
            
            //Resize image from here if needed
            var resizedImage = Bitmap.CreateScaledBitmap(resizableImage, (int)newWidth, (int)newHeight, true);
            // Recycle frees each bitmap's pixel memory once it is no longer needed: the source
            // after scaling and the result after compression.
            resizableImage.Recycle();

            // convert the resizedImage bitmap to bytes array and return it
            using(var stream = new MemoryStream())
            {   
                bool success = resizedImage.Compress(Bitmap.CompressFormat.Png, 100, stream);            
                resizedImage.Recycle();
                return stream.ToArray();                
            }
        } 

        /// <summary>
        /// Returns the decoded pixel width and height, or 1 by 1 if decoding throws.
        /// </summary>
        public async Task<Microsoft.Maui.Graphics.Size> GetImageSizeAsync(byte[] imageData) {
            Microsoft.Maui.Graphics.Size InBackground() {
                try {
                    Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                    return new Microsoft.Maui.Graphics.Size((double)originalImage.Width, (double)originalImage.Height);
                }
                catch { return new Microsoft.Maui.Graphics.Size(1d, 1d); }
            }
            return await Task.Run(InBackground);
        }

        /// <summary>
        /// Reads the whole file into memory and measures it like the byte-array overload, so a
        /// missing or unreadable file also yields 1 by 1.
        /// </summary>
        public async Task<Microsoft.Maui.Graphics.Size> GetImageSizeAsync(string fileNameWithPath) {
            Microsoft.Maui.Graphics.Size InBackground() {
                try {
                    byte[] imageData = File.ReadAllBytes(fileNameWithPath);
                    Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                     return new Microsoft.Maui.Graphics.Size((double)originalImage.Width, (double)originalImage.Height);
                }
                catch { return new Microsoft.Maui.Graphics.Size(1d, 1d); }
            }
            return await Task.Run(InBackground);
        }

    }
}
