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

        private static Bitmap RotateImage(System.Drawing.Image b, float Angle)
        {
            //create a new empty bitmap to hold rotated image
            float wHalf = b.Width / 2f;
            float hHalf = b.Height / 2f;

            // Negated so this corner math turns the same way as Graphics.RotateTransform, which is
            // clockwise on screen for a positive angle.
            var angleRad = -(float)(Angle / 180d * Math.PI);

            var rect = new PointF[] {new PointF(-wHalf, -hHalf), new PointF(wHalf, -hHalf), new PointF(wHalf, hHalf), new PointF(-wHalf, hHalf)};

            //Calculate the rotation
            for (int i = 0; i < 4; i++)
            {
                var pt = rect[i];
                var rectI = new PointF((float) (pt.X * Math.Cos(angleRad) - pt.Y * Math.Sin(angleRad)), (float) (pt.X * Math.Sin(angleRad) + pt.Y * Math.Cos(angleRad)));
                rect[i] = rectI;
            }

            //calc bbox
            float minX = rect[0].X;
            float maxX = minX;
            float minY = rect[0].Y;
            float maxY = minY;
            for (int i = 1; i < 4; i++)
            {
                var pt = rect[i];
                minX = Math.Min(minX, pt.X);
                maxX = Math.Max(maxX, pt.X);
                minY = Math.Min(minY, pt.Y);
                maxY = Math.Max(maxY, pt.Y);
            }

            //rotated and oriented width/height
            var rowh = new SizeF(maxX - minX, maxY - minY);
            // The canvas is the rotated bounding box, e.g. a 100x50 image at 90 degrees needs
            // 50x100.
            Bitmap returnBitmap = new Bitmap((int) Math.Ceiling(rowh.Width), (int) Math.Ceiling(rowh.Height));
            // Keeps the source DPI so the printed size is unchanged.
            returnBitmap.SetResolution(b.HorizontalResolution, b.VerticalResolution);

            //create a new graphics context from empty image and rotate it
            using (Graphics g = Graphics.FromImage(returnBitmap))
            {
                //set rotation point to center of image.
                g.TranslateTransform(rowh.Width / 2f, rowh.Height / 2f);
                //rotate
                g.RotateTransform(Angle);
                //put back image on it's center point.
                g.TranslateTransform(-b.Width / 2f, -b.Height / 2f);
                //paint current image into graphics area. (rotate it)
                g.DrawImage(b, 0, 0);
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
