/*
 * Serves a folder's files over HTTP on the loopback address so tests can download from a real URL.
 * The constructor finds a port, registers the listener prefix, starts listening and hands the
 * request loop to a background task. Dispose closes the listener, which ends that loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Nova.Resource.Tests
{
    /// <summary>
    /// Tests only: serves the files of a folder on 127.0.0.1 at a free port; 404 for the rest.
    /// </summary>
    public class FileServer : IDisposable
    {
        private HttpListener listener = new HttpListener();
        public string Folder;
        public string Url;

        public FileServer(string folder)
        {
            Folder = folder;
            // Port 0 makes the OS choose a free port. The number is read and the probe is released
            // so HttpListener can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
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
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose closes the listener, and returning here
                    // ends the loop.
                    return;
                }
                // The path without its leading slash is joined to Folder, so /extra/patch.txt maps
                // to Folder/extra/patch.txt; anything else gets a 404 with an empty body.
                string path = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
