using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Scada.Common.Logging
{
    /// <summary>
    /// NLog target that writes each event as a line to the host's standard output.
    /// </summary>
    public class LogServiceTarget : TargetWithLayout
    {
        private static bool _started;

        /// <summary>
        /// Loads NLog.config anew once, so that the targets registered after the first logger take effect.
        /// </summary>
        public static void StartLogging()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config");
            if (_started || !File.Exists(path))
                return;
            _started = true;
            LogManager.Configuration = new XmlLoggingConfiguration(path);
        }

        /// <summary>
        /// Writes the rendered event.
        /// </summary>
        protected override void Write(LogEventInfo logEvent)
        {
            Console.Out.WriteLine(Layout.Render(logEvent));
            Console.Out.Flush();
        }
    }
}
