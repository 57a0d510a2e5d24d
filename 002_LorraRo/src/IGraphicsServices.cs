/*
 * Image services, implemented by GraphicsServices and registered as a singleton: saving in a given
 * format and size, resizing, and reading dimensions.
 */
namespace LorraRo
{
    public interface IGraphicsServices
    {
        /// <summary>
        /// quality defaults to 100 when it is left out.
        /// </summary>
        Task<bool> SaveImageAsync(byte[] imageData, string fileNameWithPath, ImageFormat format, int width, int height, int quality = 100);
        Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height);
        Task<Microsoft.Maui.Graphics.Size> GetImageSizeAsync(byte[] imageData);
        Task<Microsoft.Maui.Graphics.Size> GetImageSizeAsync(string fileNameWithPath);
    }
}
