namespace DentalConfig.Services.UI
{
    using System.Drawing;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Bitmap factory
    /// </summary>
    public interface IBitmapFactory
    {
        /// <summary>
        /// Creates the from path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Bitmap from path</returns>
        Bitmap CreateFromPath(string path);

        /// <summary>
        /// Returns a WPF BitmapSource, whereas CreateFromPath returns a System.Drawing Bitmap.
        /// </summary>
        BitmapSource CreateSourceFromBytes(byte[] fileContent);
    }
}
