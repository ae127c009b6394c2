using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MediaImaging = System.Windows.Media.Imaging;
using Win32API.Headers;
using Win32API.Modules;

namespace CoreLib.Imaging
{
    public static class Imaging
    {
        /// <summary>
        /// Encodes a WPF image in the format that the file extension names (.png, .jpg, .bmp, .gif, .tif).
        /// </summary>
        public static byte[] GetEncodedImageData(System.Windows.Media.ImageSource image, string extension)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            MediaImaging.BitmapEncoder encoder;
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                    encoder = new MediaImaging.JpegBitmapEncoder();
                    break;
                case "bmp":
                    encoder = new MediaImaging.BmpBitmapEncoder();
                    break;
                case "gif":
                    encoder = new MediaImaging.GifBitmapEncoder();
                    break;
                case "tif":
                case "tiff":
                    encoder = new MediaImaging.TiffBitmapEncoder();
                    break;
                case "png":
                    encoder = new MediaImaging.PngBitmapEncoder();
                    break;
                default:
                    throw new ArgumentException("Unsupported image format " + extension, "extension");
            }

            encoder.Frames.Add(MediaImaging.BitmapFrame.Create((MediaImaging.BitmapSource)image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Captures a window, or the screen when the window handle is zero (all screens when <paramref name="allScreens"/> is set).
        /// </summary>
        public static Bitmap CaptureWindowImage(IntPtr window, bool allScreens)
        {
            Rectangle bounds;
            if (window != IntPtr.Zero)
            {
                RECT rect;
                if (!User32.GetWindowRect(window, out rect))
                    throw new System.ComponentModel.Win32Exception();
                bounds = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
            }
            else
            {
                bounds = allScreens ? SystemInformation.VirtualScreen : Screen.PrimaryScreen.Bounds;
            }

            var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size, CopyPixelOperation.SourceCopy);
            return bitmap;
        }

        /// <summary>
        /// Encodes a bitmap as JPEG of the given quality (0 to 100).
        /// </summary>
        public static byte[] DrawingBitmapToByte(Bitmap bitmap, int compression)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Max(0, Math.Min(100, compression)));
                bitmap.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        public static Bitmap Resize(Bitmap bitmap, int height, int width)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, width, height);
            }
            return result;
        }
    }
}
