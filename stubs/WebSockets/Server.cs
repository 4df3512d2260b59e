// Part of the stand-in for the WebSocket server library that the program is written against (no registry
// serves it): what a ServiceFactory is handed and returns for each connection.
using System;
using System.IO;
using System.Net.Sockets;

namespace WebSockets.Server
{
    public enum ConnectionType
    {
        Http,
        WebSocket,
        Unknown
    }

    public interface IService : IDisposable
    {
        void Respond();
    }

    public interface IServiceFactory
    {
        IService CreateInstance(ConnectionDetails connectionDetails);
    }

    public class ConnectionDetails
    {
        /// <summary>
        /// The Origin header of the latest request, the domain that the licence gate checks.
        /// </summary>
        public static string domainConnect;

        public ConnectionDetails(Stream stream, TcpClient tcpClient, string path, ConnectionType connectionType, string header)
        {
            Stream = stream;
            TcpClient = tcpClient;
            Path = path;
            ConnectionType = connectionType;
            Header = header;
        }

        public Stream Stream { get; private set; }
        public TcpClient TcpClient { get; private set; }
        public string Path { get; private set; }
        public ConnectionType ConnectionType { get; private set; }
        public string Header { get; private set; }
    }
}
