/*
 * Drives UpdatePackage.DownloadUpdateInfo against a local HTTP address picked per test, first
 * pointing the UpdateServiceUri setting at it. One test serves a releases file through
 * UpdateServer, one points at a port nobody listens on, and one points at a listener that never
 * replies. DownloadUpdateInfo returns while the download is still running, so the tests poll
 * IsDownloading before reading UpToDate, Content and LastDownloadError.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Quadalin.Models;
using Quadalin.Properties;
using Quadalin.Stubs;
using Xunit;

namespace Quadalin.Tests
{
    /// <summary>
    /// UpdatePackage against the update service stand-in on this machine. The tests share the
    /// service address setting, so they run one at a time in this class.
    /// </summary>
    public class UpdatePackageTests
    {
        private static int FreePort()
        {
            // Binding port 0 lets the system pick an unused loopback port; the listener is then
            // stopped so the port is free for the caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static string PointSettingAt(int port)
        {
            var address = "http://127.0.0.1:" + port + "/api/updates/";
            // The returned address is also handed to UpdateServer, so the server and the setting
            // use the same URI.
            Settings.Default["UpdateServiceUri"] = address;
            return address;
        }

        private static void WaitForDownload(UpdatePackage package)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds in all, then fails the test if the
            // download is still running.
            for (var i = 0; i < 200 && package.IsDownloading; i++)
                Thread.Sleep(50);
            Assert.False(package.IsDownloading);
        }

        [Fact]
        public void NotFoundMeansUpToDate()
        {
            var releases = Path.GetTempFileName();
            // The test host is the entry assembly, so its product has no newer release here.
            File.WriteAllText(releases, "<Releases><Release Product=\"quadalin\" Version=\"99.0\" Title=\"Later\" /></Releases>");
            try
            {
                using (new UpdateServer(PointSettingAt(FreePort()), releases))
                {
                    var package = new UpdatePackage();
                    package.DownloadUpdateInfo();
                    WaitForDownload(package);

                    // The test expects the not-found answer to be read as up to date, with no
                    // content and no error.
                    Assert.True(package.UpToDate);
                    Assert.Null(package.Content);
                    Assert.Null(package.LastDownloadError);
                }
            }
            finally
            {
                File.Delete(releases);
            }
        }

        [Fact]
        public void UnreachableServiceGivesAnErrorOnContent()
        {
            // Nothing listens on the freed port, so the connection fails.
            PointSettingAt(FreePort());
            var package = new UpdatePackage();
            package.DownloadUpdateInfo();
            WaitForDownload(package);

            Assert.NotNull(package.LastDownloadError);
            // On failure Content becomes UnsetValue and the error message is reported as the
            // validation error for Content, which makes the package invalid.
            Assert.Same(System.Windows.DependencyProperty.UnsetValue, package.Content);
            Assert.False(package.UpToDate);
            Assert.Equal(package.LastDownloadError.Message, ((IDataErrorInfo)package)["Content"]);
            Assert.False(package.IsValid);
        }

        [Fact]
        public void SecondDownloadWhileOneRunsThrows()
        {
            // A listener that never answers keeps the first download running.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                PointSettingAt(((IPEndPoint)silent.LocalEndpoint).Port);
                var package = new UpdatePackage();
                package.DownloadUpdateInfo();

                // The first call is still waiting on the silent listener, so the second call must
                // throw; the first download is never awaited.
                Assert.True(package.IsDownloading);
                Assert.Throws<InvalidOperationException>(() => package.DownloadUpdateInfo());
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
