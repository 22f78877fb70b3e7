using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.WebApplication
{
    /// <summary>
    /// The web application's side of the service: this process is a web node ("W") of the node
    /// message table, and every service node ("S") that <c>ServiceHost</c> registers reads its
    /// messages from there and answers them.
    /// </summary>
    internal static class ServiceUtil
    {
        private static readonly Lazy<DatabaseMessageQueue> queue = new(CreateQueue, LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly object statusLock = new();
        private static (ExtendedServiceStatus Status, DateTime Read) status = (ExtendedServiceStatus.Unknown, DateTime.MinValue);
        private static readonly ConcurrentDictionary<Guid, LogSession> logSessions = new();

        /// <summary>Sends messages to the service nodes.</summary>
        public static ServiceMessenger Messenger { get; } = new ServiceMessenger();

        /// <summary>The last database error a service reported (null once it reports the database is back).</summary>
        public static string DatabaseConnectionErrorMessage { get; private set; }

        /// <summary>The name the service is installed under.</summary>
        public static string ServiceName => BuildMasterConfig.Service.Name;

        /// <summary>Whether this machine's service manager knows the service (a Windows service), so it can be started and stopped here.</summary>
        public static bool CanStart => TryGetController() != null;
        public static bool CanStop => TryGetController() != null;

        public static void Start() => GetController().Start();
        public static void Stop() => GetController().Stop();

        /// <summary>Asks the service to restart its process.</summary>
        public static void RestartService() => Messenger.SendMessage(new RestartServiceMessage());
        public static void Restart() => RestartService();

        /// <summary>Each runner of the service with its last and next run; none when no service answers.</summary>
        public static TaskRunnerStatus[] GetExecuterStatus()
        {
            try
            {
                return Messenger.SendMessageWithResponse(new GetExecuterStatusMessage()) as TaskRunnerStatus[] ?? [];
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex.InnerException is OperationCanceledException) // the queue's wait for replies ends canceled (wrapped by Task.Result)
            {
                return [];
            }
        }

        /// <summary>
        /// Asks the service to send its log for the next minutes; the messages that arrive are kept for
        /// the returned session until <see cref="GetServiceLogMessages"/> takes them. Sessions not read for
        /// five minutes are dropped.
        /// </summary>
        public static Guid SubscribeToServiceLogs()
        {
            foreach (var old in logSessions.Where(s => DateTime.UtcNow - s.Value.LastRead > TimeSpan.FromMinutes(5)).ToList())
                logSessions.TryRemove(old.Key, out _);

            var id = Guid.NewGuid();
            logSessions[id] = new LogSession();
            Messenger.SendMessage(new EnableServiceLoggingMessage());
            return id;
        }

        /// <summary>The service log messages received for the session since the last call; null for an unknown session.</summary>
        public static ServiceLogMessage[] GetServiceLogMessages(Guid sessionId)
        {
            if (!logSessions.TryGetValue(sessionId, out var session))
                return null;

            session.LastRead = DateTime.UtcNow;
            var messages = new List<ServiceLogMessage>();
            while (session.Messages.TryDequeue(out var message))
                messages.Add(message);
            return messages.ToArray();
        }

        /// <summary>
        /// Running when a service node answers within the queue's timeout, Stopped when one is
        /// registered but none answers, NotFound when no service has registered; read again after
        /// 15 seconds.
        /// </summary>
        public static ExtendedServiceStatus GetStatus()
        {
            lock (statusLock)
            {
                if (DateTime.UtcNow - status.Read < TimeSpan.FromSeconds(15))
                    return status.Status;

                ExtendedServiceStatus current;
                try
                {
                    if (!Data.DB.ClusterNodes_GetNodes("S").Any())
                        current = ExtendedServiceStatus.NotFound;
                    else
                        current = Messenger.SendMessageWithResponse(new GetExecuterStatusMessage()) != null ? ExtendedServiceStatus.Running : ExtendedServiceStatus.Stopped;
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex.InnerException is OperationCanceledException)
                {
                    current = ExtendedServiceStatus.Stopped;
                }
                catch (Exception ex)
                {
                    Logger.Log(MessageLevel.Debug, "The service status could not be read: " + ex.Message, "Service");
                    current = ExtendedServiceStatus.Unknown;
                }

                status = (current, DateTime.UtcNow);
                return current;
            }
        }

        /// <summary>Runs the named runner on every service node now (the execution dispatcher when none is named).</summary>
        public static void RunExecuter(string name = TaskRunnerNames.ExecutionDispatcher) => Messenger.SendMessage(new RunExecuterMessage(name));

        /// <summary>Has a service node check the automatic approvals of the build's stages now (of every build when none is named).</summary>
        public static void RunPromotionRequirementVerifierExecuter(int? buildId = null) => Messenger.SendMessage(new RunPromotionRequirementVerifierExecuterMessage(buildId));

        /// <summary>Has a service node refresh issues from the issue sources (all, or the one, application or release named).</summary>
        public static void RunIssuePullExecuter(int? issueSourceId = null, int? applicationId = null, int? releaseId = null)
            => Messenger.SendMessage(new RunIssueSourceExecutionMessage(issueSourceId, applicationId, releaseId));

        /// <summary>Has the service nodes' SCM trigger dispatcher run the repository monitor now.</summary>
        public static void RunRepositoryMonitorExecuter(int repositoryMonitorId) => Messenger.SendMessage(new RunExecuterMessage(TaskRunnerNames.ScmTriggerDispatcher, repositoryMonitorId));

        /// <summary>The progress of a running execution, from the service node that runs it; null when no node runs it.</summary>
        public static ActiveExecutionStatus GetExecutionStatus(int executionId)
        {
            return Task.Run(async () =>
            {
                await foreach (var response in queue.Value.BroadcastMessageWithResponsesAsync(new GetExecutionStatusMessage(executionId), "S").ConfigureAwait(false))
                {
                    if (response is ActiveExecutionStatus status)
                        return status;
                }
                return null;
            }).GetAwaiter().GetResult();
        }

        private static DatabaseMessageQueue CreateQueue()
        {
            var nodeId = ClusterNodeConfiguration.GetOrUpdateWebId().AsTask().GetAwaiter().GetResult();
            var q = new DatabaseMessageQueue(nodeId.Value, HandleMessageAsync);
            q.StartListening();
            return q;
        }

        private static Task<object> HandleMessageAsync(object message)
        {
            if (message is DatabaseConnectionErrorMessage error)
                DatabaseConnectionErrorMessage = error.Message;
            else if (message is DatabaseOkMessage)
                DatabaseConnectionErrorMessage = null;
            else if (message is ServiceLogMessage log)
            {
                foreach (var session in logSessions.Values)
                    session.Messages.Enqueue(log);
            }

            return Task.FromResult<object>(null);
        }

        private static ServiceController TryGetController()
        {
            try
            {
                var controller = new ServiceController(ServiceName);
                _ = controller.Status;
                return controller;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }

        private static ServiceController GetController() => TryGetController() ?? throw new InvalidOperationException("The " + ServiceName + " service is not installed with this machine's service manager; it is started with \"bmservice.exe run\".");

        private sealed class LogSession
        {
            public ConcurrentQueue<ServiceLogMessage> Messages { get; } = new();
            public DateTime LastRead { get; set; } = DateTime.UtcNow;
        }

        public sealed class ServiceMessenger
        {
            internal ServiceMessenger()
            {
            }

            public void SendMessage(object message) => queue.Value.BroadcastMessage(message, "S");

            /// <summary>The first service node's answer; null when no service node is registered.</summary>
            public object SendMessageWithResponse(object message)
            {
                return Task.Run(async () =>
                {
                    await foreach (var response in queue.Value.BroadcastMessageWithResponsesAsync(message, "S").ConfigureAwait(false))
                        return response;
                    return null;
                }).GetAwaiter().GetResult();
            }
        }
    }
}
