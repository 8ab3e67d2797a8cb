/*
 * Exchanges text and file bytes with a peer over a TcpClient and its NetworkStream, converting
 * text with Encoding.Default. Text reads block for the first chunk, then keep reading only while
 * bytes are already buffered. A message therefore ends at the first pause, with no length prefix
 * or delimiter. File sends stream raw bytes with no end marker, so the receiver reads until the
 * sender closes the connection. Callers own the client and close it through CloseSocket.
 */
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace CommonUtil
{
    public class SocketCommunication
    {
        /// <summary>
        /// Accepts null so callers can close unconditionally.
        /// </summary>
        public void CloseSocket(TcpClient client)
        {
            if (client != null)
            {
                client.Close();
            }
        }
        /// <summary>
        /// read form stream by Encoding.Default
        /// </summary>
        /// <param name="client"></param>
        /// <param name="nstream"></param>
        /// <returns></returns>
        public string ReadNetStreamDefault(TcpClient client, NetworkStream nstream)
        {
            string data = string.Empty;
            // Sizes the chunk buffer to the client's receive buffer, so one Read returns at most
            // that many bytes.
            byte[] bytes = new byte[client.ReceiveBufferSize];
            int recSize = 0;
            if (nstream.CanRead)
            {

                // Always reads at least once. Read blocks until data arrives and returns 0 when
                // the peer has closed, which appends nothing.
                do
                {
                    recSize = nstream.Read(bytes, 0, bytes.Length);
                    data += Encoding.Default.GetString(bytes, 0, recSize);
                } while (nstream.DataAvailable);
            }
            return data;
        }
        /// <summary>
        /// write to stream by Encoding.Default
        /// </summary>
        /// <param name="client"></param>
        /// <param name="nstream"></param>
        /// <param name="sendMsg"></param>
        public void WriteNetStreamDefault(TcpClient client, NetworkStream nstream, string sendMsg)
        {
            if (nstream.CanWrite)
            {
                // Sends the whole string in one write with no terminator, so the reader's
                // DataAvailable loop decides where it ends.
                byte[] buffer = Encoding.Default.GetBytes(sendMsg);
                nstream.Write(buffer, 0, buffer.Length);
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="client"></param>
        public void SendMsg(string msg, TcpClient client)
        {
            // Takes the stream from the client and does not dispose it, so the connection stays
            // open for later calls.
            NetworkStream nstream = client.GetStream();
            if (nstream.CanWrite)
            {
                byte[] buffer = Encoding.Default.GetBytes(msg);
                nstream.Write(buffer, 0, buffer.Length);
            }

        }
        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public string ReceiveMsg(TcpClient client)
        {
            string data = string.Empty;
            byte[] bytes = new byte[client.ReceiveBufferSize];
            int recSize = 0;
            // Same read loop as ReadNetStreamDefault, but the stream is taken from the client.
            NetworkStream nstream = client.GetStream();
            if (nstream.CanRead)
            {

                do
                {
                    recSize = nstream.Read(bytes, 0, bytes.Length);
                    data += Encoding.Default.GetString(bytes, 0, recSize);
                } while (nstream.DataAvailable);
            }
            return data;
        }
        /// <summary>
        /// 发送文件流
        /// </summary>
        /// <param name="client"></param>
        /// <param name="nstream"></param>
        /// <param name="filePath"></param>
        /// <param name="byteSize"></param>
        /// <returns></returns>
        public string SendFileStream(TcpClient client, NetworkStream nstream, string filePath, int byteSize)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Enforces a 4096-byte minimum chunk, so any smaller or negative byteSize is
                // raised to 4096.
                if (byteSize < 4096)
                    byteSize = 4096;

                byte[] buffer = new byte[byteSize];
                int readSize = 0;
                int resultSize = 0;
                // For a 10000-byte file with 4096-byte chunks, it reads 4096, 4096, 1808 and then
                // 0. The final zero-length write ends the loop, and the method returns "10000"
                // after four 10 ms pauses.
                do
                {
                    Thread.Sleep(10);
                    readSize = fs.Read(buffer, 0, buffer.Length);
                    nstream.Write(buffer, 0, readSize);
                    resultSize += readSize;
                } while (readSize > 0);

                return resultSize.ToString();
            }
        }
        /// <summary>
        /// 接受文件流
        /// </summary>
        /// <param name="client"></param>
        /// <param name="nstream"></param>
        /// <returns></returns>
        public string ReceiveFileStream(TcpClient client, NetworkStream nstream)
        {
            byte[] bytes = new byte[client.ReceiveBufferSize];
            int recSize = 0;
            // Collects all received bytes before decoding, so the result is the entire transfer as
            // one string.
            using (MemoryStream ms = new MemoryStream())
            {
                if (nstream.CanRead)
                {
                    // SendFileStream marks no end, so read until the peer closes the connection.
                    while ((recSize = nstream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        ms.Write(bytes, 0, recSize);
                    }
                }
                // Decodes everything at once with Encoding.Default, so binary file content comes
                // back as that encoding's text rendering.
                return Encoding.Default.GetString(ms.ToArray());
            }
        }

    }
}
