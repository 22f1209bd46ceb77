// Stand-in for the integration server's framework (Brarovo.IntegrationPlugin), which is not to be
// had: the plug-in contract and base class that the host loads.
using System;
using System.Threading;
using log4net;

namespace Brarovo.IntegrationPlugin
{
    /// <summary>
    /// The members a host calls on a plug-in.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Name shown to users.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The plug-in's settings.
        /// </summary>
        BasePluginSettings Settings { get; }

        /// <summary>
        /// Loads the settings from their XML text.
        /// </summary>
        void LoadSettings(string settingsXml);

        /// <summary>
        /// Starts the plug-in under its id.
        /// </summary>
        void Start(int pluginId);

        /// <summary>
        /// Stops the plug-in.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Base class of integration plug-ins: runs a periodic process once at start and then every
    /// minute.
    /// </summary>
    public abstract class BaseIntegrationPlugin : IPlugin
    {
        private static readonly TimeSpan Period = TimeSpan.FromMinutes(1);

        private Timer timer;

        /// <summary>
        /// Creates the plug-in with a logger of its type.
        /// </summary>
        protected BaseIntegrationPlugin()
        {
            Log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Logger of the plug-in's type.
        /// </summary>
        protected ILog Log { get; private set; }

        /// <summary>
        /// Name shown to users.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// The plug-in's settings.
        /// </summary>
        public abstract BasePluginSettings Settings { get; set; }

        /// <summary>
        /// Loads the settings from their XML text.
        /// </summary>
        public abstract void LoadSettings(string settingsXml);

        /// <summary>
        /// One periodic pass.
        /// </summary>
        protected abstract void RunPeriodicalProcess();

        /// <summary>
        /// Makes the plug-in reachable by the host's clients.
        /// </summary>
        protected abstract void RegisterSingletonObjectForUsingThroughIpc(int pluginId);

        /// <summary>
        /// Registers the plug-in for IPC, then runs OnBeforStart and OnStart.
        /// </summary>
        public void Start(int pluginId)
        {
            RegisterSingletonObjectForUsingThroughIpc(pluginId);
            OnBeforStart();
            OnStart();
        }

        /// <summary>
        /// Stops the plug-in.
        /// </summary>
        public void Stop()
        {
            OnStop();
        }

        /// <summary>
        /// Runs before OnStart; nothing in the base.
        /// </summary>
        protected virtual void OnBeforStart()
        {
        }

        /// <summary>
        /// Runs one periodic pass, then starts the timer for the next ones.
        /// </summary>
        protected virtual void OnStart()
        {
            RunPeriodicalProcess();
            timer = new Timer(state => RunPeriodicalProcess(), null, Period, Period);
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        protected virtual void OnStop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
