/*
 * Sends one text request over a new TCP connection and returns the whole text reply, using the
 * same encoding both ways.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using dormetro.tds.Common.Exceptions;

namespace dormetro.tds.Socket
{
    /// <summary>
    /// TCP客户端帮助类
    /// </summary>
    public sealed class TcpClientHelper
    {
        /// <summary>
        /// 向Tcp服务端发送报文请求并接收响应
        /// </summary>
        /// <param name="url">Tcp服务端地址</param>
        /// <param name="requestMsg">请求报文字符串</param>
        /// <param name="encode">编码器</param>
        /// <returns></returns>
        public string SendMsgToTcpAddress(Uri url,string requestMsg,Encoding encode)
        {
            string responseMsg = "";
            //Tcp客户端
            TcpClient tc = null;
            //网络流
            NetworkStream stream = null;
            //读取流
            StreamReader reader = null;
            try
            {
                //创建Tcp客户端
                tc = new TcpClient(url.Host, url.Port);
                //获取发送报文的字节数组
                byte[] data = encode.GetBytes(requestMsg);
                //发送报文
                tc.Client.Send(data);
                //接收网络响应流
                stream = tc.GetStream();
                //读取响应流
                reader = new StreamReader(stream, encode);
                //获取响应报文
                responseMsg = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any failure in connecting, sending or reading is rethrown as QmException with
                // the url in the message and the original exception as inner exception.
                throw new QmException("向[" + url.ToString() + "]发送报文失败！" + ex.Message, ex);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (stream != null) stream.Close();
                if (tc != null) tc.Close();
            }
            return responseMsg;
        }
    }
}
