/*
 * Reads configured image sizes written as "WIDTHxHEIGHT", scales images to fit such a box while
 * keeping their proportions, and crops images. Size lookups feed the width and height that
 * ResizeImageMantainingAspectRatio takes, and zero means leave the size alone.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;

namespace Fenlalio.CommonLibrary.Helpers
{
    public static class ImageHelper
    {
        public static void GetUserPhotoImageSizesFromLocation(string location, ref int width, ref int height)
        {
            // The incoming values of width and height are ignored and always overwritten.
            GetImageSizesFromSetting("UserPhotoImageSize." + location, out width, out height);
        }

        public static void GetCompanyLogoImageSizesFromLocation(string location, out int width, out int height)
        {
            GetImageSizesFromSetting("CompanyLogoImageSize." + location, out width, out height);
        }

        static void GetImageSizesFromSetting(string key, out int width, out int height)
        {
            width = 0;
            height = 0;

            string size = ConfigurationManager.AppSettings[key];
            // A missing setting leaves both sizes at 0, which the resize method treats as keeping
            // the original size.
            if (string.IsNullOrEmpty(size))
                return;

            // "200x150" gives width 200 and height 150. A value without an 'x' or with non-numeric
            // parts throws.
            string[] sizes = size.Split('x');
            width = int.Parse(sizes[0]);
            height = int.Parse(sizes[1]);
        }

        public static MemoryStream ResizeImageMantainingAspectRatio(Stream stream, int width, int height)
        {
            // Rewinds first because the caller may already have read the stream.
            stream.Position = 0;

            using (Image image = Image.FromStream(stream))
            {
                int newWidth = image.Width;
                int newHeight = image.Height;

                // Scales only when both limits are positive. Otherwise the image is redrawn at its
                // own size.
                if (width > 0 && height > 0)
                {
                    // The smaller ratio makes the image fit inside the box. For an 800x600 image
                    // and a 200x200 box, the ratio is min(0.25, 0.333) = 0.25, giving 200x150.
                    // Smaller images are enlarged the same way.
                    double ratio = Math.Min((double)width / image.Width, (double)height / image.Height);
                    newWidth = (int)Math.Round(image.Width * ratio);
                    newHeight = (int)Math.Round(image.Height * ratio);
                }

                using (Bitmap resized = new Bitmap(newWidth, newHeight))
                {
                    using (Graphics graphics = Graphics.FromImage(resized))
                        graphics.DrawImage(image, 0, 0, newWidth, newHeight);

                    // The caller owns the returned stream. After Save its position is at the end,
                    // so it has to be rewound before reading.
                    MemoryStream result = new MemoryStream();
                    // Saves in the source image's format, not the format of the new bitmap.
                    resized.Save(result, image.RawFormat);
                    return result;
                }
            }
        }

        /// <summary>
        /// Height comes before width in the parameters. The caller owns the returned bitmap.
        /// </summary>
        public static Image CropImage(Image image, int height, int width, int x, int y)
        {
            Bitmap cropped = new Bitmap(width, height);

            using (Graphics graphics = Graphics.FromImage(cropped))
                graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(x, y, width, height), GraphicsUnit.Pixel);

            return cropped;
        }
    }
}
