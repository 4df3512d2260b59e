// Part of the stand-in for the WebSocket server library that the program is written against (no registry
// serves it): the logger that Program's WebSocketLogger implements.
using System;

namespace WebSockets.Common
{
    public interface IWebSocketLogger
    {
        void Information(Type type, string format, params object[] args);
        void Information(string func, string format, params object[] args);
        void Warning(Type type, string format, params object[] args);
        void Error(Type type, string format, params object[] args);
        void Error(Type type, Exception exception);
    }
}
