/*
 * Chooses a service for each incoming connection. A WebSocket on the "/minteccams" path gets
 * PluginWebSocketService, and any HTTP request gets HttpService serving files from the web root
 * given to the constructor. Any other case, including a WebSocket on another path, falls through
 * to BadRequestService.
 */
using System.IO;
using System.Reflection;
using WebSockets.Common;
using WebSockets.Server;
using WebSockets.Server.Http;

namespace WebSocketsCmd.Server
{
    class ServiceFactory : IServiceFactory
    {
        private readonly IWebSocketLogger _logger;
        private readonly string _webRoot;

        private string GetWebRoot()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", string.Empty);
        }

        /// <summary>
        /// The web root is stored exactly as given; Main passes the application's base directory.
        /// </summary>
        public ServiceFactory(string webRoot, IWebSocketLogger logger)
        {
            _webRoot = webRoot;
            _logger = logger;
        }

        public IService CreateInstance(ConnectionDetails connectionDetails)
        {
            switch (connectionDetails.ConnectionType)
            {
                case ConnectionType.WebSocket:
                    // The path comparison is exact and case-sensitive, so "/MintecCams" or a
                    // trailing slash does not match.
                    if (connectionDetails.Path == "/minteccams")
                    {
                        return new PluginWebSocketService(
                            connectionDetails.Stream,
                            connectionDetails.TcpClient,
                            connectionDetails.Header,
                            _logger);
                    }
                    // An unmatched WebSocket path breaks out of the switch and ends up at
                    // BadRequestService.
                    break;
                case ConnectionType.Http:
                    return new HttpService(
                        connectionDetails.Stream,
                        connectionDetails.Path,
                        _webRoot,
                        _logger);
            }
            // Reached for unmatched WebSocket paths and for any connection type not handled above.
            return new BadRequestService(connectionDetails.Stream, connectionDetails.Header, _logger);
        }
    }
}
