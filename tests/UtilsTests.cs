/*
 * Tests the Utils helpers, some against a local HTTP server. OneShotServer picks a free port by
 * briefly starting a TcpListener on port 0. It answers one request on a background task with a
 * given status and body and records that request's User-Agent. On Dispose it waits up to five
 * seconds for that task before closing the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace JalleLor.Tests
{
    public class UtilsTests
    {
        //Отдает один ответ на 127.0.0.1 и запоминает User-Agent запроса
        private sealed class OneShotServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Task serving;
            public string Url { get; }
            public string UserAgent { get; private set; }

            public OneShotServer(int status, string body)
            {
                // Port 0 makes the system choose a free port; the probe stops so HttpListener can
                // bind the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                serving = Task.Run(() =>
                {
                    // Blocks until the first request arrives; later requests get no answer.
                    var context = listener.GetContext();
                    UserAgent = context.Request.UserAgent;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
            }

            public void Dispose()
            {
                // Waiting first lets the response finish before Close; the 5000 ms cap keeps a
                // test from hanging when no request came.
                serving.Wait(5000);
                listener.Close();
            }
        }

        [Fact]
        public void PlayersOnlineIsReadAsLoadOnlineReadsIt()
        {
            using(var server = new OneShotServer(200, "{\"online\":42}"))
            {
                var onlineData = Utils.Utils.GetHTTP(server.Url);
                // Between finds online": and stops at the next }, leaving "42".
                Assert.Equal("42", Utils.Utils.Between(onlineData, "online\":", "}"));
                Assert.Equal(LauncherConfigs.userAgent, server.UserAgent);
            }
        }

        [Fact]
        public void GetHTTPFailsWhereTheServerAnswersWithAnError()
        {
            using(var server = new OneShotServer(404, "{\"online\":42}"))
            {
                // The body is sent anyway, but the 404 status makes the fetch throw WebException.
                Assert.Throws<WebException>(() => Utils.Utils.GetHTTP(server.Url));
            }
        }

        [Fact]
        public void DeleteListIsReadLineByLine()
        {
            // Mixes \r\n and \n endings; ReadLine splits on both, and the trailing newline adds no
            // empty line.
            using(var server = new OneShotServer(200, "patch-ruRU-4.mpq\r\npatch-5.mpq\n"))
            {
                var reader = Utils.Utils.GetHTTPStreamReader(server.Url);
                var lines = new List<string>();
                while(reader.ReadLine() is String line)
                {
                    lines.Add(line);
                }
                Assert.Equal(new[] { "patch-ruRU-4.mpq", "patch-5.mpq" }, lines);
            }
        }

        [Fact]
        public void GetSizeNamesEachUnit()
        {
            Assert.Equal("512 Б", Utils.Utils.GetSize(512));
            // 2048 bytes divide once by 1024 to 2, and the "0.##" format drops the zero decimals.
            Assert.Equal("2 КБ", Utils.Utils.GetSize(2048));
            Assert.Equal("5 МБ", Utils.Utils.GetSize(5L * 1024 * 1024));
            Assert.Equal("3 ГБ", Utils.Utils.GetSize(3L * 1024 * 1024 * 1024));
            // ГБ is the last unit, so 2048 GiB is not divided further.
            Assert.Equal("2048 ГБ", Utils.Utils.GetSize(2048L * 1024 * 1024 * 1024));
        }

        [Fact]
        public void RemoveAttributeClearsReadOnlyAndKeepsTheRest()
        {
            var attributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive;
            Assert.Equal(FileAttributes.Hidden | FileAttributes.Archive, Utils.Utils.RemoveAttribute(attributes, FileAttributes.ReadOnly));
            Assert.Equal(FileAttributes.Archive, Utils.Utils.RemoveAttribute(FileAttributes.Archive, FileAttributes.ReadOnly));
        }

        [Fact]
        public void BetweenIsEmptyWhereAMarkerIsMissing()
        {
            Assert.Equal(string.Empty, Utils.Utils.Between("{\"players\":42}", "online\":", "}"));
            // The start marker is present but no } follows it, which also gives empty.
            Assert.Equal(string.Empty, Utils.Utils.Between("{\"online\":42", "online\":", "}"));
            // The leading } is ignored because end is searched only after start.
            Assert.Equal("7", Utils.Utils.Between("}{\"online\":7}", "online\":", "}"));
        }
    }
}
