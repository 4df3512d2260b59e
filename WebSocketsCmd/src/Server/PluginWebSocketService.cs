/*
 * Handles one WebSocket connection for the plugin. A "ping" frame is answered directly with
 * "pong". Every other text frame is passed to CamsHandle.Handle after its static domain has been
 * set from ConnectionDetails.domainConnect, and a non-null result is sent back. Exceptions are
 * logged rather than rethrown, so one bad message does not stop the handler.
 */
using System;
using System.IO;
using System.Net.Sockets;
using BraleTro;
using WebSockets.Common;
using WebSockets.Server;
using WebSockets.Server.WebSocket;

namespace WebSocketsCmd.Server
{
    class PluginWebSocketService : WebSocketService
    {
        private readonly IWebSocketLogger _logger;

        /// <summary>
        /// The logger is kept here as well as being passed to the base class, so the overrides in
        /// this class can log.
        /// </summary>
        public PluginWebSocketService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger)
            : base(stream, tcpClient, header, true, logger)
        {
            _logger = logger;
        }

        private readonly string FUNC_ID = "ID";
        private readonly string FUNC_CALLBACK = "Callback";
        private readonly string FUNC_ARGS = "Args";

        protected override void OnTextFrame(string text)
        {
            try
            {
                var output = "";

                // The match is exact and includes the quotes, so only the JSON string "ping" gets
                // the shortcut.
                if (text.Equals("\"ping\""))
                {
                    base.Send("\"pong\"");
                    return;
                }

                // The domain is set on CamsHandle just before Handle runs, so that call works with
                // the domain read here.
                var domain = ConnectionDetails.domainConnect;
                CamsHandle.domain = domain;
                output = CamsHandle.Handle(text);

                // A null result means nothing is sent back for this frame.
                if (output != null)
                {
                    try
                    {
                        base.Send(output);
                        _logger.Information(GetType(), "{0}", "Reply WebSocket");

                        // A full garbage collection is forced after each reply sent.
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(GetType(), ex);
                    }
                    output = null;
                }
            }
            catch (Exception ex)
            {
                // Errors from Handle or from reading the domain are logged here, and the handler
                // stays open for the next frame.
                _logger.Error(GetType(), ex);
            }
        }
    }
}
