/*
 * Exercises TcpClientHelper.SendMsgToTcpAddress against a listener on the loopback address.
 * Binding to port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
 * The first test runs a one-shot server on a background task that captures the request and answers
 * with it. The second test stops its listener before connecting and expects a QmException whose
 * message names the target address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using dormetro.tds.Common.Exceptions;
using dormetro.tds.Socket;
using Xunit;

namespace dormetro.tds.Tests
{
    public class TcpClientTests
    {
        [Fact]
        public void SendsTheRequestAndReadsTheWholeAnswer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The request "请求" is 6 UTF-8 bytes, well inside the 1024-byte buffer. Leaving the
            // using block closes the connection, which marks the end of the answer.
            Task<string> server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[1024];
                    string request = Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    // The 5000 dots make the answer several times the buffer size, so the final
                    // assertion passes only if the helper collects the whole answer.
                    byte[] answer = Encoding.UTF8.GetBytes("回复:" + request + new string('.', 5000));
                    stream.Write(answer, 0, answer.Length);
                    return request;
                }
            });

            string response = new TcpClientHelper().SendMsgToTcpAddress(new Uri("tcp://127.0.0.1:" + port), "请求", Encoding.UTF8);
            listener.Stop();
            // Result blocks until the server task ends and rethrows any exception raised on the
            // server side.
            Assert.Equal("请求", server.Result);
            Assert.Equal("回复:请求" + new string('.', 5000), response);
        }

        [Fact]
        public void NothingListeningGivesQmException()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener at once leaves the port with nothing listening, so the connect
            // attempt is refused.
            listener.Stop();
            QmException ex = Assert.Throws<QmException>(() => new TcpClientHelper().SendMsgToTcpAddress(new Uri("tcp://127.0.0.1:" + port), "x", Encoding.UTF8));
            Assert.StartsWith("向[tcp://127.0.0.1:" + port + "/]发送报文失败！", ex.Message);
        }
    }
}
