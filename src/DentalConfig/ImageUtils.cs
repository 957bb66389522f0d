using System;
using System.Drawing;
using System.IO;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace DentalConfig
{
    public class ImageUtils
    {
        public static Stream CreateRotateImageMemoryStream(Stream s, double angle)
        {
            System.Drawing.Image img = System.Drawing.Image.FromStream(s);

            // The source image is never disposed here, and the returned stream is left positioned
            // at its end.
            using (System.Drawing.Bitmap bmp = RotateImage(img, (float) angle))
            {
                MemoryStream memoryStream = new MemoryStream();
                bmp.Save(memoryStream, img.RawFormat);
                return memoryStream;
            }
        }

        private static Bitmap RotateImage(System.Drawing.Image image, float angle)
        {
            //create a new empty bitmap to hold rotated image
            float wHalf = image.Width / 2f;
            float hHalf = image.Height / 2f;

            // Negated so this corner math turns the same way as Graphics.RotateTransform, which is
            // clockwise on screen for a positive angle.
            var angleRad = -(float)(angle / 180d * Math.PI);

            var corners = new PointF[] {new PointF(-wHalf, -hHalf), new PointF(wHalf, -hHalf), new PointF(wHalf, hHalf), new PointF(-wHalf, hHalf)};

            //Calculate the rotation
            for (int i = 0; i < 4; i++)
            {
                var pt = corners[i];
                var rotatedCorner = new PointF((float) (pt.X * Math.Cos(angleRad) - pt.Y * Math.Sin(angleRad)), (float) (pt.X * Math.Sin(angleRad) + pt.Y * Math.Cos(angleRad)));
                corners[i] = rotatedCorner;
            }

            //calc bbox
            float minX = corners[0].X;
            float maxX = minX;
            float minY = corners[0].Y;
            float maxY = minY;
            for (int i = 1; i < 4; i++)
            {
                var pt = corners[i];
                minX = Math.Min(minX, pt.X);
                maxX = Math.Max(maxX, pt.X);
                minY = Math.Min(minY, pt.Y);
                maxY = Math.Max(maxY, pt.Y);
            }

            //rotated and oriented width/height
            var rotatedSize = new SizeF(maxX - minX, maxY - minY);
            // The canvas is the rotated bounding box, e.g. a 100x50 image at 90 degrees needs
            // 50x100.
            Bitmap returnBitmap = new Bitmap((int) Math.Ceiling(rotatedSize.Width), (int) Math.Ceiling(rotatedSize.Height));
            // Keeps the source DPI so the printed size is unchanged.
            returnBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            //create a new graphics context from empty image and rotate it
            using (Graphics g = Graphics.FromImage(returnBitmap))
            {
                //set rotation point to center of image.
                g.TranslateTransform(rotatedSize.Width / 2f, rotatedSize.Height / 2f);
                //rotate
                g.RotateTransform(angle);
                //put back image on it's center point.
                g.TranslateTransform(-image.Width / 2f, -image.Height / 2f);
                //paint current image into graphics area. (rotate it)
                g.DrawImage(image, 0, 0);
            }

            //return new image, with just the original image on it, rotated as specified by angle passed into function call.
            return returnBitmap;
        }

        public static void SaveToFileAsImage(string destPath, Stream s)
        {
            // Rewinds first because streams from CreateRotateImageMemoryStream end positioned at
            // their end.
            s.Seek(0, SeekOrigin.Begin);
            using (Stream file = new FileStream(destPath, FileMode.Create, FileAccess.Write))
            {
                s.CopyTo(file);
            }
        }
    }
}
