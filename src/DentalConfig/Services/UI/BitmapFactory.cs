/*
 * Loads images either from a file path as a GDI+ Bitmap or from a byte array as a frozen WPF
 * BitmapSource.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace DentalConfig.Services.UI
{
	internal class BitmapFactory : IBitmapFactory
	{
		public Bitmap CreateFromPath(string path)
		{
			// A missing file yields null instead of an exception.
			if (!File.Exists(path))
				return null;

			return new Bitmap(path);
		}

		public BitmapSource CreateSourceFromBytes(byte[] fileContent)
		{
			using (var memoryStream = new MemoryStream(fileContent))
			{
				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				// OnLoad decodes the image during EndInit, so the stream can be disposed when the
				// using block ends.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.StreamSource = memoryStream;
				bitmap.EndInit();
				// Freezing makes the image read-only and usable from threads other than the one
				// that created it.
				bitmap.Freeze();

				return bitmap;
			}
		}
	}
}
