using System;
using System.IO;
using System.Reflection;
using Brarovo.Integration.Document;
using log4net;
using log4net.Config;

namespace Brarovo.Integration.Document.Example
{
    /// <summary>
    /// Does the integration server's part: loads, starts and stops the plug-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the plug-in with the settings file named by the first argument until Enter.
        /// </summary>
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            var plugin = new DocumentImportPlugin();
            plugin.LoadSettings(File.ReadAllText(args[0]));
            plugin.Start(1);

            Console.WriteLine("Watching {0}; press Enter to stop.", Path.GetFullPath(Path.GetDirectoryName(plugin.ProcessedPath)));
            Console.ReadLine();
            plugin.Stop();
        }
    }
}
