// Stand-in for the web server (IIS; Debian's xsp4 does not start under its Mono): no part of the
// library. Serves the .asmx files of a folder through Mono's own System.Web, on 127.0.0.1:
//     mono WebHost.exe FOLDER PORT
// An HttpListener hands each request to HttpRuntime.ProcessRequest in the application's domain.
// The folder's bin/ holds the site's assemblies; this one copies itself there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    [Serializable]
    public class Answer
    {
        public int Status;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body;
    }

    /// <summary>Lives in the application's domain and runs one request at a time there.</summary>
    public class Host : MarshalByRefObject
    {
        public Answer Process(string verb, string path, string query, string[][] headers, byte[] body)
        {
            Answer answer = new Answer();
            MemoryStream output = new MemoryStream();
            HttpRuntime.ProcessRequest(new Request(verb, path, query, headers, body, answer, output));
            answer.Body = output.ToArray();
            return answer;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>Passes on the method, the headers and the body, and takes the response.</summary>
    internal class Request : SimpleWorkerRequest
    {
        private readonly string _verb;
        private readonly string[][] _headers;
        private readonly byte[] _body;
        private readonly Answer _answer;
        private readonly MemoryStream _output;

        public Request(string verb, string path, string query, string[][] headers, byte[] body, Answer answer, MemoryStream output)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            _verb = verb;
            _headers = headers;
            _body = body;
            _answer = answer;
            _output = output;
        }

        public override string GetHttpVerbName() { return _verb; }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            string name = GetKnownRequestHeaderName(index);
            return _headers.Where(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)).Select(h => h[1]).FirstOrDefault();
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return _headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        }

        /// <summary>
        /// The status description is ignored, so the client gets HttpListener's standard reason
        /// phrase for the code instead of any custom text the application set, which IIS would pass
        /// on.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { _answer.Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { _answer.Headers.Add(new KeyValuePair<string, string>(name, value)); }
        public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            string bin = Path.Combine(folder, "bin");
            Directory.CreateDirectory(bin);
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(bin, "WebHost.exe"), true);
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("serving " + folder + " on http://127.0.0.1:" + args[1] + "/");
            // Requests are taken and answered one at a time on this thread, each response fully
            // buffered in memory before it is sent, whereas IIS serves requests concurrently and
            // can stream responses.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                string[][] headers = context.Request.Headers.AllKeys.Select(k => new[] { k, context.Request.Headers[k] }).ToArray();
                Answer answer = host.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'), headers, body.ToArray());
                context.Response.StatusCode = answer.Status;
                foreach (KeyValuePair<string, string> header in answer.Headers.Where(h => h.Key != "Content-Length"))
                {
                    context.Response.AppendHeader(header.Key, header.Value);
                }
                context.Response.ContentLength64 = answer.Body.Length;
                context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                context.Response.Close();
            }
        }
    }
}
