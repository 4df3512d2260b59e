using System.Reflection;
using Microsoft.Win32;

namespace PluginProtocol
{
    public class PluginConfig
    {
        /// <summary>
        /// Registers the program's own URL protocol "minteccams" so that a page can start it.
        /// </summary>
        public class AppConfig
        {
            /// <summary>
            /// Writes under HKEY_LOCAL_MACHINE when allUsers is true, else under HKEY_CURRENT_USER.
            /// </summary>
            public static void Config(bool allUsers)
            {
                var root = allUsers ? Registry.LocalMachine : Registry.CurrentUser;
                using (var protocol = root.CreateSubKey(@"Software\Classes\minteccams"))
                using (var command = protocol.CreateSubKey(@"shell\open\command"))
                {
                    protocol.SetValue("URL Protocol", "");
                    command.SetValue("", "\"" + Assembly.GetExecutingAssembly().Location + "\" \"%1\"");
                }
            }
        }
    }
}
