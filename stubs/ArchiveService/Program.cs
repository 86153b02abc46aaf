// Stand-in for the AlneDex archive service, which can't be had here: serves the files of
// a folder over plain HTTP on 127.0.0.1, as ClientArchive asks for them.
//   GET files/{key}                               the file's bytes (404 where the folder has none)
//   GET hash/{key}?location=L&algorithm=SHA256    the base64 of that hash of the file's bytes
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ArchiveService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[1]);
            listener.Start();
            Console.WriteLine("Archive stand-in serving {0} at {1}", folder, args[1]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, folder);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            string[] segments = context.Request.Url.AbsolutePath.TrimStart('/').Split('/', 2);
            string filePath = Path.Combine(folder, Uri.UnescapeDataString(segments[segments.Length - 1]));

            if (!File.Exists(filePath))
            {
                context.Response.StatusCode = 404;
                return;
            }

            byte[] content = File.ReadAllBytes(filePath);
            if (segments[0] == "hash")
            {
                using HashAlgorithm algorithm = (HashAlgorithm)CryptoConfig.CreateFromName(context.Request.QueryString["algorithm"]);
                content = Encoding.ASCII.GetBytes(Convert.ToBase64String(algorithm.ComputeHash(content)));
            }

            context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
