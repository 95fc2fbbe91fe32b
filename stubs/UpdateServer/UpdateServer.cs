// A stand-in for Quadalin's update service, not the service itself: it answers the one request
// that UpdatePackage sends, GET {base}{product}/{version}, from the releases in releases.xml.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Quadalin.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        private const string DtoNamespace = "http://schemas.datacontract.org/2004/07/TalleRelWebAPI.DTOs";

        private readonly HttpListener listener = new HttpListener();
        private readonly string releasesFile;

        /// <summary>
        /// Listens at prefix, such as "http://127.0.0.1:8080/api/updates/", and answers from the
        /// releases file, read at each request.
        /// </summary>
        public UpdateServer(string prefix, string releasesFile)
        {
            this.releasesFile = releasesFile;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/api/updates/";
            var releases = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "releases.xml");
            using (new UpdateServer(prefix, releases))
            {
                Console.WriteLine("Update service stand-in at " + prefix + "; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    var body = Answer(context.Request.Url.AbsolutePath);
                    response.StatusCode = body == null ? 404 : 200;
                    if (body == null)
                        continue;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.ContentType = "application/xml; charset=utf-8";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// The UpdateDTO of the newest release of the product newer than the version asked for,
        /// or null when there is none.
        /// </summary>
        private string Answer(string path)
        {
            var parts = path.TrimEnd('/').Split('/');
            Version asked;
            if (parts.Length < 2 || !Version.TryParse(parts[parts.Length - 1], out asked))
                return null;
            var product = parts[parts.Length - 2];

            var newest = XDocument.Load(releasesFile).Root.Elements("Release")
                .Where(release => string.Equals((string)release.Attribute("Product"), product, StringComparison.OrdinalIgnoreCase))
                .Select(release => new { Release = release, Version = Version.Parse((string)release.Attribute("Version")) })
                .Where(release => release.Version > asked)
                .OrderByDescending(release => release.Version)
                .FirstOrDefault();
            if (newest == null)
                return null;

            XNamespace ns = DtoNamespace;
            return new XElement(ns + "UpdateDTO",
                new XElement(ns + "Title", (string)newest.Release.Attribute("Title")),
                new XElement(ns + "UpdatedVersion", newest.Version.ToString()),
                new XElement(ns + "Description", (string)newest.Release.Element("Description"))).ToString();
        }
    }
}
