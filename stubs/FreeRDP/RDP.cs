// Stand-in for FreeRDP's .NET binding, which is not served here: no RDP protocol. Connect opens a
// TCP connection to the remote desktop's port and keeps it; Connected is true while it is open.
using System.Net.Sockets;
using FreeRDP.Core;

namespace FreeRDP
{
    public class RDP
    {
        TcpClient? connection;

        public event EventHandler? Terminated;
        public event EventHandler<ErrorInfoEventArgs>? ErrorInfo;

        public bool Connected => connection?.Connected ?? false;

        public void Connect(string ip, string domain, string user, string password, int port, ConnectionSettings settings)
        {
            try
            {
                connection = new TcpClient(ip, port);
            }
            catch (SocketException ex)
            {
                ErrorInfo?.Invoke(this, new ErrorInfoEventArgs(ex.Message));
                throw;
            }
            // Reads until the remote end closes the session.
            Task.Run(async () =>
            {
                try { while (await connection.GetStream().ReadAsync(new byte[256]) > 0) { } } catch (IOException) { }
                connection.Close();
                Terminated?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class ErrorInfoEventArgs : EventArgs
    {
        public ErrorInfoEventArgs(string ErrorInfoMessage)
        {
            this.ErrorInfoMessage = ErrorInfoMessage;
        }

        public string ErrorInfoMessage { get; }
    }
}

namespace FreeRDP.Core
{
    public class ConnectionSettings
    {
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
    }
}
