// Stand-in for the integration server's framework (Brarovo.IntegrationPlugin), which is not to be
// had: client notifications, the server client and IPC registration.
using System;
using System.Collections.Generic;
using Brarovo.Transfer;
using log4net;

namespace Brarovo.IntegrationPlugin
{
    /// <summary>
    /// Severity of a notification.
    /// </summary>
    public enum ProblemSeverity
    {
        /// <summary>
        /// An error.
        /// </summary>
        ERROR,
    }

    /// <summary>
    /// Stand-in for notifying the back office's users: logs each notification at error level and
    /// keeps its text in Notifications.
    /// </summary>
    public static class IntegrationNotificationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationNotificationHelper));

        /// <summary>
        /// Texts of the notifications sent, oldest first.
        /// </summary>
        public static readonly List<string> Notifications = new List<string>();

        /// <summary>
        /// Sends a notification about an exception.
        /// </summary>
        public static void SendClientNotification(IntegrationSettings settings, ProblemSeverity severity, bool showToUsers, string title, string source, Exception exception)
        {
            Send(severity, title, source, exception.Message, exception);
        }

        /// <summary>
        /// Sends a notification with a message.
        /// </summary>
        public static void SendClientNotificationMessage(IntegrationSettings settings, ProblemSeverity severity, bool showToUsers, string title, string source, string message)
        {
            Send(severity, title, source, message, null);
        }

        private static void Send(ProblemSeverity severity, string title, string source, string message, Exception exception)
        {
            string text = string.Format("{0}: {1} ({2}): {3}", severity, title, source, message);
            Log.Error(text, exception);
            lock (Notifications)
            {
                Notifications.Add(text);
            }
        }
    }

    /// <summary>
    /// Stand-in for connecting the server client.
    /// </summary>
    public static class ServerHelper
    {
        /// <summary>
        /// Marks the client connected, so that the import service can be used.
        /// </summary>
        public static void InitBlindClient(bool showErrors)
        {
            TransferServiceClientFactory.Connected = true;
        }
    }

    /// <summary>
    /// Stand-in for remoting over IPC, which this runtime lacks: hands a registered object to a
    /// client in the same process.
    /// </summary>
    public static class RemotingHelper
    {
        private static readonly Dictionary<int, Lazy<object>> registrations = new Dictionary<int, Lazy<object>>();

        /// <summary>
        /// Registers under the id one TImpl, created on first request.
        /// </summary>
        public static void RegisterSingletonObjectForUsingThroughIpc<TImpl, TInterface>(int pluginId) where TImpl : TInterface, new()
        {
            lock (registrations)
            {
                registrations[pluginId] = new Lazy<object>(() => new TImpl());
            }
        }

        /// <summary>
        /// The object registered under the id.
        /// </summary>
        public static TInterface GetObject<TInterface>(int pluginId)
        {
            lock (registrations)
            {
                return (TInterface)registrations[pluginId].Value;
            }
        }
    }
}
