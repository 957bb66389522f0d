/*
 * Provides image helpers built on System.Drawing. CreateRotateImageMemoryStream decodes a stream
 * and rotates it by any angle into a bitmap just large enough for the rotated bounds. It
 * re-encodes the result in the source format. SaveToFileAsImage rewinds a stream and writes it to
 * a file, and GetRotateFlipTypeInverse maps a RotateFlipType to the transform that undoes it.
 */
#pragma warning disable format
using System.Drawing;
using System.IO;

namespace DentalConfig.Utils;

public class ImageUtils
{
    /// <summary>
    /// The result is encoded with the source image's RawFormat. The returned stream is left
    /// positioned at its end after Save, so it must be rewound before reading, as SaveToFileAsImage
    /// does.
    /// </summary>
    public static Stream CreateRotateImageMemoryStream(Stream s, double angle)
    {
        var img = Image.FromStream(s);
        using var rotImg = RotateImage(img, (float)angle);

        var memStream = new MemoryStream();
        rotImg.Save(memStream, img.RawFormat);

        return memStream;
    }

    private static Bitmap RotateImage(Image b, float Angle)
    {
        float w = b.Width / 2f;
        float h = b.Height / 2f;
        // Degrees become negated radians. For example, 90 gives -π/2, which is the angle used to
        // rotate the corners below.
        float radianAngle = -(float)(Angle / 180d * Math.PI);
        // The corners are relative to the image centre, so rotating them gives the extent of the
        // rotated image around that centre.
        var corners = new PointF[]
        {
            new PointF(-w, -h),
            new PointF(w, -h),
            new PointF(w, h),
            new PointF(-w, h),
        };
        for (int i = 0; i < 4; ++i)
        {
            var cur = corners[i];
            // This is the standard 2D rotation of each corner about the origin.
            var after = new PointF((float)(cur.X * Math.Cos(radianAngle) - cur.Y * Math.Sin(radianAngle)),
                (float)(cur.X * Math.Sin(radianAngle) + cur.Y * Math.Cos(radianAngle)));
            corners[i] = after;
        }

        float minX = corners[0].X, maxX = minX;
        float minY = corners[0].Y, maxY = minY;
        for (int i = 1; i < 4; ++i)
        {
            var cur = corners[i];
            minX = Math.Min(minX, cur.X);
            maxX = Math.Max(maxX, cur.X);
            minY = Math.Min(minY, cur.Y);
            maxY = Math.Max(maxY, cur.Y);
        }

        // The bounding box of the rotated corners sets the new size. A 100×50 image at 45° is
        // about 106.07×106.07, which rounds up to 107×107; at 90° it is 50×100.
        SizeF rotatedSize = new SizeF(maxX - minX, maxY - minY);
        Bitmap returnBitmap =
            new Bitmap((int)Math.Ceiling(rotatedSize.Width), (int)Math.Ceiling(rotatedSize.Height));
        // The source DPI is copied so the rotated image keeps the same physical size.
        returnBitmap.SetResolution(b.HorizontalResolution, b.VerticalResolution);
        using (Graphics g = Graphics.FromImage(returnBitmap))
        {
            // GDI+ applies these transforms in reverse order. The image is first shifted so its
            // centre is at the origin, then rotated by Angle, then moved to the centre of the new
            // bitmap.
            g.TranslateTransform(rotatedSize.Width / 2, rotatedSize.Height / 2);
            g.RotateTransform(Angle);
            g.TranslateTransform(-b.Width / 2f, -b.Height / 2f);
            g.DrawImage(b, 0, 0);
        }

        return returnBitmap;
    }

    /// <summary>
    /// The 90° and 270° rotations swap, and the other cases are their own inverses. The FlipY names
    /// share values with the FlipX cases, so they are covered too.
    /// </summary>
    public static RotateFlipType GetRotateFlipTypeInverse(RotateFlipType type)
    {
        switch (type)
        {
            case RotateFlipType.RotateNoneFlipNone:
                {
                    return RotateFlipType.RotateNoneFlipNone;
                }
            case RotateFlipType.Rotate90FlipNone:
                {
                    return RotateFlipType.Rotate270FlipNone;
                }
            case RotateFlipType.Rotate180FlipNone:
                {
                    return RotateFlipType.Rotate180FlipNone;
                }
            case RotateFlipType.Rotate270FlipNone:
                {
                    return RotateFlipType.Rotate90FlipNone;
                }
            case RotateFlipType.RotateNoneFlipX:
                {
                    return RotateFlipType.RotateNoneFlipX;
                }
            case RotateFlipType.Rotate90FlipX:
                {
                    return RotateFlipType.Rotate90FlipX;
                }
            case RotateFlipType.Rotate180FlipX:
                {
                    return RotateFlipType.Rotate180FlipX;
                }
            case RotateFlipType.Rotate270FlipX:
                {
                    return RotateFlipType.Rotate270FlipX;
                }
            default:
                {
                    // Only values outside the defined enum reach this branch.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
        }
    }

    public static void SaveToFileAsImage(string destPath, Stream s)
    {
        // The stream is rewound so that a stream just written, such as the one from
        // CreateRotateImageMemoryStream, is copied from its start. This requires a seekable
        // stream.
        s.Seek(0, SeekOrigin.Begin);
        // FileMode.Create overwrites an existing file at destPath.
        using (var file = new FileStream(destPath, FileMode.Create, FileAccess.Write))
        {
            s.CopyTo(file);
        }
    }
}
#pragma warning restore format
