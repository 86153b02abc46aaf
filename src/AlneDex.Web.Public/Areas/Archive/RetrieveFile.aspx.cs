/*
 * Serves a stored archive file over HTTP for a query-string key. Page_Load resolves the key to a
 * path under the configured repository, asks the archive client to make the file available, and
 * decodes an optional Base64 download name. It then picks one of three send paths: plain transmit,
 * a resized image, or a cropped and resized user image. Each send method sets the headers, writes
 * the bytes and raises endResponse, so Page_Load ends the response and Render skips the page
 * markup. Any exception is logged with the key and referrer and becomes a client-side alert
 * script, and the page then renders normally.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.Win32;
using AlneDex.Archive.Client;
using AlneDex.Services.Archive;
using Fenlalio.CommonLibrary.AOP;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.CommonLibrary.MvcBase.Helpers;
using Fenlalio.CommonLibrary.MvcLib.StaticContent;

namespace AlneDex.Web.Public.Areas.Archive
{
    public class RetrieveFile : Page
    {
        /// <summary>
        /// Static, so every request to this page overwrites this one shared value.
        /// </summary>
        static IStaticContentHelper _staticContentHelper;
        /// <summary>
        /// Set only by a send method after it has written the file. It stays false on any failure,
        /// so the alert script registered in the catch is rendered.
        /// </summary>
        bool endResponse;
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            _staticContentHelper = ServiceLocator.GetService<IStaticContentHelper>();

            string mimeType = string.Empty;
            string fileName = string.Empty;
            string filePath = string.Empty;

            try
            {
                // Resolved before the archive client is called, so a key whose full path leaves
                // the repository throws here and no retrieval is attempted.
                var repositoryFilePath = GetRepositoryFilePath(Request.QueryString["key"]);
                var archiveClient = new ClientArchive();
                // The returned flag decides whether filePath is set. When it is false, filePath
                // stays empty and the send methods receive an empty path.
                var exists = archiveClient.RetrievePublicFile(Request.QueryString["key"]);

                if (exists)
                    filePath = repositoryFilePath;

                if (Request.QueryString["filename"] != null)
                {
                    // The name arrives as Base64-encoded UTF-8. A malformed value throws
                    // FormatException here, outside the inner try, and goes to the outer catch.
                    fileName = Encoding.UTF8.GetString(Convert.FromBase64String(Request.QueryString["filename"]));

                    try
                    {
                        // A decoded name can itself be a URL whose filename parameter holds
                        // another Base64 name. The loop follows that chain until a name has no '?'
                        // or no filename parameter. For example, 'Get.aspx?filename=' followed by
                        // the Base64 of 'a.pdf' ends with fileName 'a.pdf'.
                        if(fileName.IndexOf('?') != -1)
                        {
                            NameValueCollection nvc = HttpUtility.ParseQueryString(fileName.Substring(fileName.IndexOf('?')));

                            while (!string.IsNullOrEmpty(nvc["filename"]))
                            {
                                fileName = Encoding.UTF8.GetString(Convert.FromBase64String(nvc["filename"]));

                                if (fileName.IndexOf('?') == -1)
                                    break;

                                nvc = HttpUtility.ParseQueryString(fileName.Substring(fileName.IndexOf('?')));
                            }
                        }
                    }
                    catch { }

                    // Computed only when a filename was supplied. Otherwise mimeType stays empty
                    // and the send methods leave ContentType unset.
                    mimeType = GetMimeType(fileName);
                }

                int widthSize = 0;
                int heightSize = 0;

                var location = Request.QueryString["Location"];

                // The flag matches 'true' in any letter case. Any other value, or none, falls
                // through to the company-image check.
                if (Request.QueryString["IsUserImage"] != null && Request.QueryString["IsUserImage"].ToLowerInvariant().Equals(bool.TrueString.ToLower()))
                {
                    // Width and height are derived from Location, but the crop branch below does
                    // not use them.
                    ImageHelper.GetUserPhotoImageSizesFromLocation(location, ref widthSize, ref heightSize);

                    if (!string.IsNullOrEmpty(Request.QueryString["UserImageCropData"]))
                    {
                        var cropData = Request.QueryString["UserImageCropData"];
                        FileWithImageResizeAndCrop(filePath, mimeType, fileName, cropData);
                    }
                    else
                    {
                        FileWithImageResize(filePath, mimeType, fileName, widthSize, heightSize);
                    }
                }
                else if (Request.QueryString["IsCompanyImage"] != null && Request.QueryString["IsCompanyImage"].ToLowerInvariant().Equals(bool.TrueString.ToLower()))
                {
                    // Logo sizes also come from Location, through out parameters rather than ref.
                    ImageHelper.GetCompanyLogoImageSizesFromLocation(location, out widthSize, out heightSize);
                    FileWithImageResize(filePath, mimeType, fileName, widthSize, heightSize);
                }
                else
                {
                    // Neither image flag is set, so the file is sent exactly as stored.
                    File(filePath, mimeType, fileName);
                }
            }
            catch (Exception ex)
            {
                // The key and referrer travel in the exception's Data, so the log entry identifies
                // the failing request.
                ex.Data.Add("FileId", Request.QueryString["key"]);

                if (Request.UrlReferrer != null)
                    ex.Data.Add("URLReferer", Request.UrlReferrer.AbsoluteUri);

                LogHelper.Instance.Error(ex);

                // Title and message are wrapped in single quotes so they become JavaScript string
                // literals in the DisplayAlert call.
                var title = string.Concat("'", CommonLibrarySentences.DocumentsMessages.ErrorDialogTitle.Value, "'");
                var message = string.Concat("'", CommonLibrarySentences.DocumentsMessages.DocumentNotFound.Value, "'");
                var method = "\"GoBackorClose()\"";

                StringBuilder strScript = new StringBuilder();
                // The result is DisplayAlert(title, message, true, "GoBackorClose()", null, null,
                // null). The block is registered on form1 and is emitted only because endResponse
                // stays false on this path.
                strScript.Append(string.Format("<script type=\"text/javascript\">DisplayAlert({0}, {1}, {2}, {3}, {4}, {5}, {6});</script>",
                   title, message, bool.TrueString.ToLower(), method, "null", "null", "null"));
                ScriptManager.RegisterClientScriptBlock(form1, form1.GetType(), "DocumentNotFound", strScript.ToString(), false);
            }

            // Ends the request after the file bytes, so no page output follows them. Anything
            // Response.End throws is ignored.
            if (endResponse)
                try { Response.End(); }
                catch { }
        }

        /// <summary>
        /// When a file was sent, the page's own HTML is suppressed so it is not appended to the
        /// file bytes.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!endResponse)
                base.Render(writer);
        }

        /// <summary>
        /// Headers go out first. The image at path is then resized by ImageHelper to fit width by
        /// height and written as the whole body.
        /// </summary>
        void FileWithImageResize(string path, string mimeType, string filename, int width, int height)
        {
            string headerValue;
            if (!string.IsNullOrEmpty(filename))
            {
                headerValue = GetFileAttachmentHeaderValue(filename); 
                Response.AddHeader("Content-Disposition", headerValue);
            }
            

            if (!string.IsNullOrEmpty(mimeType))
                Response.ContentType = mimeType;

            Stream fileStream = null;
            MemoryStream imageResized = null;
            try
            {
                // FileShare.Read lets other readers open the same file while it is being resized.
                fileStream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                imageResized = ImageHelper.ResizeImageMantainingAspectRatio(fileStream, width, height);

                // ToArray returns the whole buffer regardless of stream position, so the full
                // resized image is written.
                Response.OutputStream.Write(imageResized.ToArray(), 0, Convert.ToInt32(imageResized.Length));
            }
            finally
            {
                // Both streams are closed even when opening, resizing or writing throws.
                // endResponse is then not set and the exception reaches Page_Load's catch.
                if (fileStream != null)
                    fileStream.Close();

                if (imageResized != null)
                    imageResized.Close();
            }

            endResponse = true;
        }

        /// <summary>
        /// Crops the image to the requested box, clamps that box to the image bounds, then resizes
        /// the crop to the clamped width and height.
        /// </summary>
        void FileWithImageResizeAndCrop(string path, string mimeType, string filename, string cropData)
        {
            string headerValue;
            if (!string.IsNullOrEmpty(filename))
            {
                headerValue = GetFileAttachmentHeaderValue(filename);
                Response.AddHeader("Content-Disposition", headerValue);
            }

            if (!string.IsNullOrEmpty(mimeType))
                Response.ContentType = mimeType;

            Stream fileStream = null;
            Stream imageResizedStream = new MemoryStream();
            MemoryStream imageResized = null;
            try
            {
                Image image;
                Image newImg;
                string xCrop = string.Empty;
                string yCrop = string.Empty;
                string height = string.Empty;
                string width = string.Empty;

                int x1 = 0;
                int y1 = 0;
                int widthStart = 0;
                int heightStart = 0;
                int x2 = 0;

                // Values are cut at fixed offsets from each key's first position. This assumes the
                // keys appear in the order x1, y1, width, height, x2, each quoted and followed by
                // a colon with no spaces. For {"x1":10,"y1":20,"width":100,"height":80,"x2":110},
                // x1 is at 2 and y1 at 10. xCrop therefore starts at 6 with length 10-3-(2+3)=2,
                // giving "10". The same method gives "20", "100" and "80".
                if (cropData.Contains("x1") && cropData.Contains("y1") &&
                    cropData.Contains("height") && cropData.Contains("width") &&
                    cropData.Contains("x2"))
                {
                    x1 = cropData.IndexOf("x1");
                    y1 = cropData.IndexOf("y1");
                    widthStart = cropData.IndexOf("width");
                    heightStart = cropData.IndexOf("height");
                    x2 = cropData.IndexOf("x2");

                    // A key found at index 0 counts as absent. The strings then stay empty, and
                    // Int32.Parse below throws FormatException, which Page_Load turns into the
                    // alert.
                    if (x1 != 0 && y1 != 0 && widthStart != 0 && heightStart != 0)
                    {
                        xCrop = cropData.Substring(x1 + 4, (y1 - 3) - (x1 + 3));
                        yCrop = cropData.Substring(y1 + 4, widthStart - 3 - (y1 + 3));
                        width = cropData.Substring(widthStart + 7, heightStart - 3 - (widthStart + 6));
                        height = cropData.Substring(heightStart + 8, x2 - 3 - (heightStart + 7));

                    }
                }

                int cropHeight = Int32.Parse(height);
                int cropWidth = Int32.Parse(width);
                int xOrigCrop = Int32.Parse(xCrop);
                int yOrigCrop = Int32.Parse(yCrop);


                fileStream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                image = Image.FromStream(fileStream);

                // Shrinks the crop so it ends at the bottom edge. For image height 300, y 250 and
                // crop height 100, the new height is 100-(250+100-300)=50.
                if(yOrigCrop + cropHeight > image.Height)
                  cropHeight -= yOrigCrop + cropHeight - image.Height;

                // Applies the same clamp horizontally against the image width.
                if (xOrigCrop + cropWidth > image.Width)
                    cropWidth -= xOrigCrop + cropWidth - image.Width;

                newImg = ImageHelper.CropImage(image, cropHeight, cropWidth, xOrigCrop, yOrigCrop);
                // The crop is saved in the source image's format into memory, and that stream is
                // what the resize step reads.
                newImg.Save(imageResizedStream, image.RawFormat);

                imageResized = ImageHelper.ResizeImageMantainingAspectRatio(imageResizedStream, cropWidth, cropHeight);

                Response.OutputStream.Write(imageResized.ToArray(), 0, Convert.ToInt32(imageResized.Length));
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();

                if (imageResized != null)
                    imageResized.Close();
            }

            endResponse = true;
        }

        /// <summary>
        /// Streams the stored file unchanged through TransmitFile, which sends it without loading
        /// it into memory.
        /// </summary>
        void File(string path, string mimeType, string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                var headerValue = GetFileAttachmentHeaderValue(filename);
                Response.AddHeader("Content-Disposition", headerValue);
            }

            if (!string.IsNullOrEmpty(mimeType))
                Response.ContentType = mimeType;

            Response.TransmitFile(path);

            endResponse = true;
        }

        /// <summary>
        /// URL-encodes each space-separated word and rejoins the words with single spaces, so
        /// spaces stay literal instead of becoming '+'. Runs of spaces collapse: 'my  a&amp;b.pdf'
        /// gives attachment; filename="my a%26b.pdf".
        /// </summary>
        string GetFileAttachmentHeaderValue(string filename)
        {
            StringBuilder filenameBuilder = new StringBuilder();
            var filenameSplit = filename.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < filenameSplit.Length; i++)
            {
                filenameBuilder.Append(HttpUtility.UrlEncode(filenameSplit[i]));
                if (i < filenameSplit.Length - 1)
                    filenameBuilder.Append(" ");
            }

            return string.Format("attachment; filename=\"{0}\"", filenameBuilder.ToString());
        }

        /// <summary>
        /// Joins the Repository setting and the key by plain concatenation, with no separator
        /// inserted. It throws UnauthorizedAccessException when the full joined path does not begin
        /// with the full base path, compared case-insensitively. For example, base 'D:\Repo\' with
        /// key '..\x' resolves to 'D:\x' and fails.
        /// </summary>
        private static string GetRepositoryFilePath(string key)
        {
            string repository = System.Configuration.ConfigurationManager.AppSettings["Repository"];
            string filePath = String.Concat(repository, key);

            string basePath = Path.GetFullPath(string.IsNullOrEmpty(repository) ? "." : repository);
            // A separator is appended only when no repository is configured, so the current
            // directory is the base. A configured repository is used exactly as GetFullPath
            // returns it.
            if (string.IsNullOrEmpty(repository) && !basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            if (!Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The requested file is outside the repository.");

            return filePath;
        }

        // Returns the mime type
        private string GetMimeType(string fileName)
        {
            // Set to a unknown type
            string mimeType = "application/unknown";

            // Get the extension of the file
            string ext = Path.GetExtension(fileName).ToLower();

            // Look in the registry for the correct mime type
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
            // The extension's key under HKEY_CLASSES_ROOT and its Content Type value must both
            // exist, or the default is kept.
            if (regKey != null)
                if (regKey.GetValue("Content Type") != null)
                    mimeType = regKey.GetValue("Content Type").ToString();

            return mimeType;
        }

        /// <summary>
        /// Método que adiciona uma referência de CSS na página.
        /// </summary>
        /// <param name="page">Página de referência</param>
        /// <param name="cssfile">Ficheiro CSS</param>
        public static void IncludeCSS(Page page, string cssfile)
        {
            // Inserted at index 0, so this stylesheet precedes every control already in the
            // header. page.Header must exist, which requires a server-side head element.
            var linkGeneric = new HtmlGenericControl("link");
            linkGeneric.Attributes.Add("rel", "stylesheet");
            linkGeneric.Attributes.Add("href", cssfile);
            linkGeneric.Attributes.Add("type", "text/css");
            page.Header.Controls.AddAt(0, linkGeneric);
        }

        /// <summary>
        /// Método que adiciona uma referência de JS na página.
        /// </summary>
        /// <param name="page">Página de referência</param>
        /// <param name="jsfile">Ficheiro JS</param>
        public static void IncludeJS(Page page, string jsfile)
        {
            var scriptGeneric = new HtmlGenericControl("script");
            scriptGeneric.Attributes.Add("type", "text/javascript");
            scriptGeneric.Attributes.Add("src", jsfile);
            // Appended after any existing header controls, so scripts load in call order.
            page.Header.Controls.Add(scriptGeneric);
        }

        /// <summary>
        /// Método que adiciona um script JS na página.
        /// </summary>
        /// <param name="page">Página de referência</param>
        /// <param name="script">Script JS</param>
        public static void IncludeJSScript(Page page, string script)
        {
            var scriptGeneric = new HtmlGenericControl("script");
            scriptGeneric.Attributes.Add("type", "text/javascript");
            // InnerHtml takes the script text as given, without encoding it.
            scriptGeneric.InnerHtml = script;
            page.Header.Controls.Add(scriptGeneric);
        }

        /// <summary>
        /// Builds Content-Disposition values. GetHeaderValue tries the framework formatter and
        /// falls back to an RFC 2231 encoding when that formatter raises FormatException.
        /// </summary>
        private static class ContentDispositionUtil
        {
            private const string _hexDigits = "0123456789ABCDEF";
            private static void AddByteToStringBuilder(byte b, StringBuilder builder)
            {
                builder.Append("%");
                int i = b;
                // A byte is 0 to 255, so both nibbles index 0 to 15 in _hexDigits. For example,
                // 0xC3 gives 12 and 3, written as %C3.
                AddHexDigitToStringBuilder(i >> 4, builder);
                AddHexDigitToStringBuilder(i % 16, builder);
            }

            private static void AddHexDigitToStringBuilder(int digit, StringBuilder builder)
            {
                builder.Append(_hexDigits[digit]);
            }

            private static string CreateRfc2231HeaderValue(string filename)
            {
                // The filename*=UTF-8'' prefix declares UTF-8 with no language tag. Each UTF-8
                // byte then follows either as-is or percent-escaped.
                StringBuilder sb = new StringBuilder("attachment; filename*=UTF-8''");

                foreach (byte b in Encoding.UTF8.GetBytes(filename))
                {
                    if (IsByteValidHeaderValueCharacter(b))
                    {
                        sb.Append((char)b);
                    }
                    else
                    {
                        AddByteToStringBuilder(b, sb);
                    }
                }

                return sb.ToString();
            }

            public static string GetHeaderValue(string fileName)
            {
                try
                {
                    // Setting FileName and calling ToString produce the header text. A
                    // FormatException from either selects the RFC 2231 fallback.
                    return new System.Net.Mime.ContentDisposition()
                    {
                        FileName = fileName
                    }.ToString();
                }
                catch (FormatException)
                {
                    return CreateRfc2231HeaderValue(fileName);
                }
            }

            private static bool IsByteValidHeaderValueCharacter(byte b)
            {
                // ASCII letters and digits pass through, and the switch admits a few more bytes.
                // Every other byte, including each byte from 0x80 upward in multi-byte UTF-8
                // characters, is percent-escaped.
                if ('0' <= b && b <= '9')
                    return true;
                if ('a' <= b && b <= 'z')
                    return true;
                if ('A' <= b && b <= 'Z')
                    return true;
                switch (b)
                {
                    case 0x21: return true;
                    case 0x23: return false; // causes parsing error in recipient
                    case 0x24: return true;
                    case 0x25: return false;
                    case 0x26: return true;
                    case 0x27: return false; //causes parsing error on Google Chrome
                    case 0x2B: return true;
                    case 0x2C: return false;
                    case 0x2D: return true;
                    case 0x2E: return true;
                    case 0x3A: return true;
                    case 0x5F: return true;
                    case 0x7E: return true;
                    default: return false;
                }
            }
        }
    }
}
