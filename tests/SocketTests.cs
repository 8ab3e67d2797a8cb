/*
 * Tests SocketCommunication over a real loopback TCP pair. Connected listens on an OS-chosen port,
 * connects a client, accepts the server end and stops the listener before handing both ends to the
 * test, disposing them afterwards. One test sends text each way, including non-ASCII characters;
 * the other streams a file larger than the receive buffer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommonUtil;
using Xunit;

public class SocketTests
{
    private static void Connected(Action<TcpClient, TcpClient> test)
    {
        // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
        using (TcpClient server = listener.AcceptTcpClient())
        {
            // Only one connection is needed; the accepted socket stays usable after the listener
            // stops.
            listener.Stop();
            test(client, server);
        }
    }

    [Fact]
    public void MessagesBothWays()
    {
        Connected((client, server) =>
        {
            SocketCommunication sc = new SocketCommunication();
            sc.SendMsg("hello 你好", client);
            Assert.Equal("hello 你好", sc.ReceiveMsg(server));
            sc.WriteNetStreamDefault(server, server.GetStream(), "back");
            Assert.Equal("back", sc.ReadNetStreamDefault(client, client.GetStream()));
        });
    }

    [Fact]
    public void FileStreamComesBackWholeWhenTheSenderCloses()
    {
        Connected((client, server) =>
        {
            SocketCommunication sc = new SocketCommunication();
            string path = Path.GetTempFileName();
            // Twice the receive buffer plus a marker forces the content to arrive over several
            // reads.
            string content = new string('x', server.ReceiveBufferSize * 2) + "end";
            File.WriteAllText(path, content);
            // Sending runs on another task because ReceiveFileStream reads until the sender
            // closes, and closing the client is what ends the stream.
            Task<string> sent = Task.Run(() =>
            {
                string size = sc.SendFileStream(client, client.GetStream(), path, 65536);
                sc.CloseSocket(client);
                return size;
            });
            Assert.Equal(content, sc.ReceiveFileStream(server, server.GetStream()));
            // The content is ASCII, so the reported size equals the character count.
            Assert.Equal(content.Length.ToString(), sent.Result);
            File.Delete(path);
        });
    }
}
