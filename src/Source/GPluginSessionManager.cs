/*
 * Keeps one process-wide registry of G plugin sessions and routes calls from native code to them.
 * CreateSession adds each new session to two maps, one keyed by host id and one by Definition, and
 * installs the native callbacks on the first call. Each static callback takes the host id that
 * native code passes in, finds the session under the lock and forwards the call to it.
 * CloseSession removes the Definition entry first but keeps the host-id entry until the VI close
 * completes or is aborted, so callbacks from a VI that is still closing can still reach its
 * session. WaitForCloseSessionsCompleteAsync and OnProjectSavedAsync pick a project's sessions by
 * whether a close is pending. One lock guards both maps and the one-time callback setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Provides access to active G plugin sessions and controls the communication between the
    /// plugin VIs and the underlying plugin infrastructure.
    /// </summary>
    [StableApi]
    public static class GPluginSessionManager
    {
        /// <summary>
        /// Guards both session maps. Every read and write of them in this class takes it, and
        /// CreateSession also calls RegisterPluginCallbacks while holding it, so the one-time setup
        /// cannot run twice at once.
        /// </summary>
        static readonly object _sessionsLock = new object();
        /// <summary>
        /// Sessions keyed by the host id that every native callback passes in. While a close is
        /// pending, an entry stays here after its Definition entry is gone, and only
        /// CleanupSessionForHostId removes it.
        /// </summary>
        static readonly Dictionary<ulong, GPluginSession> _sessionsByHostId = new Dictionary<ulong, GPluginSession>();
        /// <summary>
        /// Sessions keyed by Definition, used by TryLookupSession. CloseSession removes this entry
        /// first, so a closing session can no longer be found by Definition, and Add can then take
        /// a new session for the same Definition without throwing.
        /// </summary>
        static readonly Dictionary<Definition, GPluginSession> _sessionsByDefinition = new Dictionary<Definition, GPluginSession>();
        /// <summary>
        /// Set by the first RegisterPluginCallbacks call and never cleared, so native code receives
        /// the callbacks only once per process.
        /// </summary>
        static bool _callbacksRegistered = false;

        #region PluginCallbacks

        /// <summary>
        /// Each delegate field keeps a callback delegate reachable after it has been marshaled to a
        /// function pointer for native code. Each one is paired with a GCHandle field that
        /// RegisterPluginCallbacks allocates as Normal, and nothing in this class frees those
        /// handles.
        /// </summary>
        static NativeMethods.InitializeFunction _initializeFunction;
        static GCHandle _initializeFunctionHandle;

        static NativeMethods.GetEditTimeConfigurationFunction _getEditTimeConfigurationFunction;
        static GCHandle _getEditTimeConfigurationFunctionHandle;

        static NativeMethods.GetRunTimeConfigurationFunction _getRunTimeConfigurationFunction;
        static GCHandle _getRunTimeConfigurationFunctionHandle;

        static NativeMethods.SetEditTimeConfigurationFunction _setEditTimeConfigurationFunction;
        static GCHandle _setEditTimeConfigurationFunctionHandle;

        static NativeMethods.SetRunTimeConfigurationFunction _setRunTimeConfigurationFunction;
        static GCHandle _setRunTimeConfigurationFunctionHandle;

        static NativeMethods.FreeMarshaledStringFunction _freeMarshaledStringFunction;
        static GCHandle _freeMarshaledStringFunctionHandle;

        /// <summary>
        /// The four register-event fields share the RegisterEventFunction delegate type, and each
        /// is bound to a different method.
        /// </summary>
        static NativeMethods.RegisterEventFunction _registerShutdownFunction;
        static GCHandle _registerShutdownFunctionHandle;

        static NativeMethods.RegisterEventFunction _registerStopAllOutputsFunction;
        static GCHandle _registerStopAllOutputsFunctionHandle;

        static NativeMethods.RegisterEventFunction _registerProjectSavedFunction;
        static GCHandle _registerProjectSavedFunctionHandle;

        static NativeMethods.RegisterEventFunction _registerGenericMessageFunction;
        static GCHandle _registerGenericMessageFunctionHandle;

        static NativeMethods.EventCompleteFunction _eventCompleteFunction;
        static GCHandle _eventCompleteFunctionHandle;

        static NativeMethods.GenericMessageEventCompleteFunction _genericMessageEventCompleteFunction;
        static GCHandle _genericMessageEventCompleteFunctionHandle;

        static NativeMethods.GetProjectStoragePathFunction _getProjectStoragePathFunction;
        static GCHandle _getProjectStoragePathFunctionHandle;

        static NativeMethods.UpdateRunningStateFunction _updateRunningStateFunction;
        static GCHandle _updateRunningStateFunctionHandle;

        static NativeMethods.MarkDocumentDirtyFunction _markDocumentDirtyFunction;
        static GCHandle _markDocumentDirtyFunctionHandle;

        static NativeMethods.SendGenericMessageFunction _sendGenericMessageFunction;
        static GCHandle _sendGenericMessageFunctionHandle;
        #endregion

        /// <summary>
        /// Works entirely under the lock: it installs the callbacks if needed, builds the session
        /// and adds it to both maps. Dictionary.Add throws on a duplicate host id or Definition, so
        /// a Definition can have only one registered session until CloseSession removes its entry.
        /// </summary>
        internal static GPluginSession CreateSession(GPluginControl control)
        {
            lock(_sessionsLock)
            {
                // This does work only on the first call. Later calls see _callbacksRegistered set
                // and return at once.
                RegisterPluginCallbacks();
                var session = new GPluginSession(control);
                _sessionsByHostId.Add(session.HostId, session);
                _sessionsByDefinition.Add(session.Definition, session);
                return session;
            }
        }

        /// <summary>
        /// Close a G plugin session.
        /// </summary>
        /// <param name="session">The session to close.</param>
        public static void CloseSession(GPluginSession session)
        {
            // Without a host id and VI reference there is nothing to close, so the session stays
            // in both maps unchanged.
            if (!session.VIHostControl.TryGetHostIdAndVIReference(out var hostId, out var viReference))
            {
                return;
            }
            // This starts the VI close. If the task has already completed, CleanupSessions removes
            // both entries at once and no prompt or background activity is created.
            var closeTask = session.VIHostControl.CloseVIAsync();
            if (closeTask.IsCompleted)
            {
                CleanupSessions(session);
            }
            else
            {
                // Slow path: the Definition entry goes now, while the host-id entry stays until
                // the activity below ends, so callbacks from the VI that is still closing can
                // still find the session.
                lock (_sessionsLock)
                {
                    CleanupSessionForDefinition(session.Definition);
                    // The display name is captured here so the timeout prompt can name the plugin.
                    var gpluginDisplayName = session.DisplayName;

                    // The wait loop runs as a UI activity from the Definition host's scheduled
                    // activity manager, and the message box it may show is raised from inside that
                    // activity.
                    var scheduledActivityManager = session.Definition.Host.GetSharedExportedValue<IScheduledActivityManager>();
                    session.BeginShutdown();
                    // WaitForCloseSessionsCompleteAsync cancels this token two seconds after it
                    // runs. Cancellation ends the current ten-second delay early, so the prompt
                    // appears sooner during project shutdown.
                    var abortDelayForDialogCancellationToken = session.PendingCloseTaskDialogDelayCancellationTokenSource.Token;
                    // The returned task covers the whole wait plus the final cleanup, and it
                    // becomes the session's PendingCloseTask.
                    var delayTask = scheduledActivityManager.RunUIActivityAsync(AsyncTaskPriorityToken.WorkerNormal,
                        "Waiting for G plugin VI to close.",
                        async () =>
                        {
                            try
                            {
                                // With a zero VI reference there is nothing to abort, so the
                                // prompt loop is skipped and the close is simply awaited.
                                if (viReference != 0)
                                {
                                    var done = false;
                                    while (!done)
                                    {
                                        // Each pass waits up to ten seconds (10 * 1000 ms) for the
                                        // close. If the close finishes first, it is awaited so any
                                        // exception it holds surfaces and the loop ends. Otherwise
                                        // the user is prompted and another ten-second wait begins.
                                        var timeoutTask = Task.Delay(10 * 1000, abortDelayForDialogCancellationToken);
                                        if (await Task.WhenAny(closeTask, timeoutTask) == closeTask)
                                        {
                                            await closeTask;
                                            done = true;
                                        }
                                        else
                                        {
                                            // Task.Delay with an already cancelled token finishes
                                            // at once, which would bring the prompt straight back
                                            // after each answer. Switching to
                                            // CancellationToken.None makes later passes wait the
                                            // full ten seconds between prompts.
                                            if (abortDelayForDialogCancellationToken.IsCancellationRequested)
                                            {
                                                // Cancel evented for project shutdown, which means either the plugin shuts down soon or the user is no longer
                                                // present, so stop handling the eventing at this point.
                                                abortDelayForDialogCancellationToken = CancellationToken.None;
                                            }
                                            // The OK button means keep waiting and just starts
                                            // another pass. The Cancel button aborts the VI.
                                            var shutdownVerificationParameters = new MessageBoxShowOptions()
                                            {
                                                CeipTitle = "GPluginShutdownAbortOrWaitDialog",
                                                OkayButtonText = Resources.Strings.KeepWaitingButtonText,
                                                CancelButtonText = Resources.Strings.AbortPluginButtonText,
                                                Caption = Resources.Strings.GPluginShutdownTimeoutCaption,
                                                MessageBoxText = string.Format(Resources.Strings.GPluginShutdownTimeoutMessage, gpluginDisplayName),
                                                Button = NIMessageBoxButton.OkCancel,
                                                Icon = NIMessageBoxImage.Warning
                                            };

                                            // After an abort the loop still runs, and it leaves
                                            // only once closeTask completes, so the abort ends the
                                            // wait only when the close task finishes.
                                            if (NIMessageBox.Show(null, shutdownVerificationParameters) == NIMessageBoxResult.Cancel)
                                            {
                                                // Cancel the VI call to shut the plugin down
                                                await VIHosting.Exports.AbortViAsync(viReference);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Awaiting here lets an exception from the close propagate,
                                    // while the finally block below still runs the cleanup.
                                    await closeTask;
                                }
                            }
                            finally
                            {
                                // Whether close completes or is aborted, we need to do final cleanup so
                                // the envoy can be released and critically so the host can be shut down.
                                // Otherwise, if close is aborted, it's a deadlock as the abort code waits
                                // for the GPluginSession to be cleaned up, which would never happen since
                                // it's the thing cleaning itself up.
                                CleanupSessionForHostId(session);
                            }
                        });
                    // Set while the lock is still held. WaitForCloseSessionsCompleteAsync awaits
                    // this task, and OnProjectSavedAsync uses it to skip the session.
                    session.PendingCloseTask = delayTask;
                }
            }
        }

        /// <summary>
        /// Gives every closing session of the project two more seconds before its prompt delay is
        /// cancelled, then awaits each close. The tasks are gathered under the lock but awaited
        /// after releasing it, because each close activity's final cleanup takes the same lock.
        /// </summary>
        public static async Task WaitForCloseSessionsCompleteAsync(Project project)
        {
            List<Task> closeTasks;
            lock (_sessionsLock)
            {
                // Closing sessions are found through the host-id map, because their Definition
                // entry has already been removed.
                var sessions = _sessionsByHostId
                    .Values
                    .Where(x => x.PendingCloseTask != null && x.Project == project)
                    .ToList();
                foreach (var session in sessions)
                {
                    // CancelAfter(2 * 1000) cancels the token after two seconds. If a close is
                    // still running by then, its current delay ends early and the abort-or-wait
                    // prompt appears.
                    session.PendingCloseTaskDialogDelayCancellationTokenSource.CancelAfter(2 * 1000);
                }
                closeTasks = sessions.Select(x => x.PendingCloseTask).ToList();
            }

            // The tasks are awaited one at a time. An exception from one close ends the loop
            // before the rest are awaited.
            foreach (var closeTask in closeTasks)
            {
                await closeTask;
            }
        }

        /// <summary>
        /// Signals a project save to each session of the project that has no pending close, passing
        /// the project's storage path, and waits for all of them.
        /// </summary>
        public static async Task OnProjectSavedAsync(Project project)
        {
            var signalTasks = new List<Task>();
            lock (_sessionsLock)
            {
                var sessions = _sessionsByHostId
                    .Values
                    .Where(x => x.PendingCloseTask == null && x.Project == project)
                    .ToList();
                foreach (var session in sessions)
                {
                    // The signals are started while the lock is held and awaited together after it
                    // is released.
                    signalTasks.Add(session.OnProjectSavedAsync(project.StoragePath));
                }
            }

            // WhenAll completes once every signal has finished. With no matching sessions it
            // completes at once.
            await Task.WhenAll(signalTasks);
        }

        /// <summary>
        /// Only sessions that are not closing can be found here, since CloseSession removes the
        /// Definition entry before anything else. On a miss the method returns false with session
        /// set to null.
        /// </summary>
        public static bool TryLookupSession(Definition definition, out GPluginSession session)
        {
            lock (_sessionsLock)
            {
                if (_sessionsByDefinition.TryGetValue(definition, out session))
                {
                    return true;
                }
                session = null;
                return false;
            }
        }

        /// <summary>
        /// Cleanup for a close that completed synchronously. It removes the Definition entry, then
        /// the host-id entry, and completes the shutdown.
        /// </summary>
        static void CleanupSessions(GPluginSession session)
        {
            CleanupSessionForDefinition(session.Definition);
            CleanupSessionForHostId(session);
        }

        /// <summary>
        /// Removes the host-id entry and calls CompleteShutdown while holding the lock. It runs
        /// last in both close paths: from CleanupSessions, or from the finally block of the close
        /// activity.
        /// </summary>
        static void CleanupSessionForHostId(GPluginSession session)
        {
            lock (_sessionsLock)
            {
                var removed = _sessionsByHostId.Remove(session.HostId);
                // The assert flags a missing entry, such as one already removed by an earlier
                // cleanup of the same session.
                Log.Assert(0, removed, "Failed to clean up GPluginSession for HostId properly");
                session.CompleteShutdown();
            }
        }

        /// <summary>
        /// Removes only the Definition entry, so TryLookupSession stops returning the session.
        /// CloseSession's slow path calls it while already holding _sessionsLock, which works
        /// because Monitor locks can be re-entered on the same thread.
        /// </summary>
        static void CleanupSessionForDefinition(Definition definition)
        {
            lock (_sessionsLock)
            {
                bool removed = _sessionsByDefinition.Remove(definition);
                Log.Assert(0, removed, "Failed to clean up GPluginSession for Definition properly");
            }
        }

        #region PluginCallbacks
        /// <summary>
        /// Hands all sixteen callbacks to native code in one SetCallbacks call. Each method group
        /// is first stored in a static field so the delegate stays reachable after native code
        /// receives its function pointer.
        /// </summary>
        static void RegisterPluginCallbacks()
        {
            if (_callbacksRegistered == false)
            {
                // This flag is read and written only under _sessionsLock, because this method is
                // only called from CreateSession.
                _callbacksRegistered = true;
                _initializeFunction = Initialize;
                _initializeFunctionHandle = GCHandle.Alloc(_initializeFunction, GCHandleType.Normal);
                _getEditTimeConfigurationFunction = GetEditTimeConfiguration;
                _getEditTimeConfigurationFunctionHandle = GCHandle.Alloc(_getEditTimeConfigurationFunction, GCHandleType.Normal);
                _getRunTimeConfigurationFunction = GetRunTimeConfiguration;
                _getRunTimeConfigurationFunctionHandle = GCHandle.Alloc(_getRunTimeConfigurationFunction, GCHandleType.Normal);
                _setEditTimeConfigurationFunction = SetEditTimeConfiguration;
                _setEditTimeConfigurationFunctionHandle = GCHandle.Alloc(_setEditTimeConfigurationFunction, GCHandleType.Normal);
                _setRunTimeConfigurationFunction = SetRunTimeConfiguration;
                _setRunTimeConfigurationFunctionHandle = GCHandle.Alloc(_getRunTimeConfigurationFunction, GCHandleType.Normal);
                _freeMarshaledStringFunction = FreeMarshaledString;
                _freeMarshaledStringFunctionHandle = GCHandle.Alloc(_freeMarshaledStringFunction, GCHandleType.Normal);
                _registerShutdownFunction = RegisterShutdown;
                _registerShutdownFunctionHandle = GCHandle.Alloc(_registerShutdownFunction, GCHandleType.Normal);
                _registerStopAllOutputsFunction = RegisterStopAllOutputs;
                _registerStopAllOutputsFunctionHandle = GCHandle.Alloc(_registerStopAllOutputsFunction, GCHandleType.Normal);
                _registerProjectSavedFunction = RegisterProjectSaved;
                _registerProjectSavedFunctionHandle = GCHandle.Alloc(_registerProjectSavedFunction, GCHandleType.Normal);
                _registerGenericMessageFunction = RegisterGenericMessage;
                _registerGenericMessageFunctionHandle = GCHandle.Alloc(_registerGenericMessageFunction, GCHandleType.Normal);
                _eventCompleteFunction = EventComplete;
                _eventCompleteFunctionHandle = GCHandle.Alloc(_eventCompleteFunction, GCHandleType.Normal);
                _genericMessageEventCompleteFunction = GenericMessageEventComplete;
                _genericMessageEventCompleteFunctionHandle = GCHandle.Alloc(_genericMessageEventCompleteFunction, GCHandleType.Normal);
                _getProjectStoragePathFunction = GetProjectStoragePath;
                _getProjectStoragePathFunctionHandle = GCHandle.Alloc(_getProjectStoragePathFunction, GCHandleType.Normal);
                _updateRunningStateFunction = UpdateRunningState;
                _updateRunningStateFunctionHandle = GCHandle.Alloc(_updateRunningStateFunction, GCHandleType.Normal);
                _markDocumentDirtyFunction = MarkDocumentDirty;
                _markDocumentDirtyFunctionHandle = GCHandle.Alloc(_markDocumentDirtyFunction, GCHandleType.Normal);
                _sendGenericMessageFunction = SendGenericMessage;
                _sendGenericMessageFunctionHandle = GCHandle.Alloc(_sendGenericMessageFunction, GCHandleType.Normal);

                // The argument order must match the parameter order of the SetCallbacks import.
                // That order differs from the field order above: the free-string callback comes
                // before the two setters.
                NativeMethods.SetCallbacks(_initializeFunction, _getEditTimeConfigurationFunction, _getRunTimeConfigurationFunction,
                    _freeMarshaledStringFunction, _setEditTimeConfigurationFunction, _setRunTimeConfigurationFunction,
                    _registerShutdownFunction, _registerStopAllOutputsFunction, _registerProjectSavedFunction, _registerGenericMessageFunction,
                    _eventCompleteFunction, _genericMessageEventCompleteFunction, _getProjectStoragePathFunction,
                    _updateRunningStateFunction, _markDocumentDirtyFunction, _sendGenericMessageFunction);
            }
        }

        /// <summary>
        /// Turns a host id from native code into its session under the lock. An unknown id is
        /// reported by the assert and gives null.
        /// </summary>
        private static GPluginSession LookupSession(ulong hostId)
        {
            lock (_sessionsLock)
            {
                _sessionsByHostId.TryGetValue(hostId, out var session);
                Log.Assert(0, session != null, $"Cannot find session for hostId: {hostId}");
                return session;
            }
        }

        // Called by the G session when it needs plugin configuration information.
        private static void Initialize(ulong hostId, string sdkVersion, out int panelSize)
        {
            // The session fills in panelSize, and its value goes back to native code through the
            // out parameter.
            LookupSession(hostId).Initialize(sdkVersion, out panelSize);
        }

        // Called by the G session when it is done processing a registered event.
        private static void EventComplete(ulong hostId, long completionId)
        {
            LookupSession(hostId).EventComplete(completionId);
        }

        // Called by the G session when it is done processing a generic message event.
        private static void GenericMessageEventComplete(ulong hostId, long completionId, string response)
        {
            LookupSession(hostId).GenericMessageEventComplete(completionId, response);
        }

        // Called by the G session when it needs to know the edit time configuration.
        private static IntPtr GetEditTimeConfiguration(ulong hostId)
        {
            // The configuration string is copied into unmanaged ANSI memory with
            // StringToHGlobalAnsi. That memory stays allocated until FreeMarshaledString is called
            // with the returned pointer.
            return Marshal.StringToHGlobalAnsi(LookupSession(hostId).GetEditTimeConfiguration());
        }

        // Called by the G session when it needs to know the run time configuration.
        private static IntPtr GetRunTimeConfiguration(ulong hostId)
        {
            return Marshal.StringToHGlobalAnsi(LookupSession(hostId).GetRunTimeConfiguration());
        }

        // Called by the G session when it needs to change the editTimeConfig XML.
        private static void SetEditTimeConfiguration(ulong hostId, string editTimeConfig)
        {
            LookupSession(hostId).SetEditTimeConfiguration(editTimeConfig);
        }

        // Called by the G session when it needs to change the runTimeConfig XML.
        private static void SetRunTimeConfiguration(ulong hostId, string runTimeConfig)
        {
            LookupSession(hostId).SetRunTimeConfiguration(runTimeConfig);
        }

        // called by GViHost to free configuration strings
        private static void FreeMarshaledString(IntPtr marshaledString)
        {
            // Counterpart of the two configuration getters: FreeHGlobal releases memory that
            // StringToHGlobalAnsi allocated.
            Marshal.FreeHGlobal(marshaledString);
        }

        // Called by the G session to register for the shutdown event
        private static void RegisterShutdown(ulong hostId, uint eventRef)
        {
            // The event reference is handed to the session unchanged. The other three register
            // callbacks below follow the same pattern.
            LookupSession(hostId).RegisterShutdown(eventRef);
        }

        // Called by the G session to register for the stop all outputs event
        private static void RegisterStopAllOutputs(ulong hostId, uint eventRef)
        {
            LookupSession(hostId).RegisterStopAllOutputs(eventRef);
        }

        // Called by the G session to register for the project saved event
        private static void RegisterProjectSaved(ulong hostId, uint eventRef)
        {
            LookupSession(hostId).RegisterProjectSaved(eventRef);
        }

        // Called by the G session to register for the generic message event
        private static void RegisterGenericMessage(ulong hostId, uint eventRef)
        {
            LookupSession(hostId).RegisterGenericMessage(eventRef);
        }

        // Called when the G session needs the storage path of it's project
        private static string GetProjectStoragePath(ulong hostId)
        {
            // The string is returned directly and marshaled by the runtime according to the
            // delegate's ANSI string return type, not allocated here with StringToHGlobalAnsi.
            return LookupSession(hostId).GetProjectStoragePath();
        }

        // Called by the G session when the user stops or starts the vi
        private static void UpdateRunningState(ulong hostId, bool isRunning)
        {
            LookupSession(hostId).UpdateRunningStatus(isRunning);
        }

        // Called by the G session when the user makes an edit in the vi
        private static void MarkDocumentDirty(ulong hostId)
        {
            LookupSession(hostId).MarkDocumentDirty();
        }

        // Called by the G plugin session when the user sends a generic message
        private static void SendGenericMessage(ulong hostId, string messageName, string messageData)
        {
            LookupSession(hostId).NotifyGenericMessage(messageName, messageData);
        }

        /// <summary>
        /// Holds the callback delegate types and the single import that passes them to native code.
        /// Every delegate uses StdCall with ANSI character marshaling, so string parameters arrive
        /// as managed strings converted from ANSI.
        /// </summary>
        private static class NativeMethods
        {
            // Delegate callbacks: used to get exports from the GViHost dll to create a G plugin.
            // Data types follow the built-in marshaling rules from:
            // http://msdn.microsoft.com/library/s9ts558h
            // http://msdn.microsoft.com/library/0h4xh389

            // Callbacks:
            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void InitializeFunction(ulong hostId, string sdkVersion, out int panelSize);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void EventCompleteFunction(ulong hostId, long completionId);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void GenericMessageEventCompleteFunction(ulong hostId, long completionId, string response);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate IntPtr GetEditTimeConfigurationFunction(ulong hostId);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate IntPtr GetRunTimeConfigurationFunction(ulong hostId);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void SetEditTimeConfigurationFunction(ulong hostId, string editTimeConfig);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void SetRunTimeConfigurationFunction(ulong hostId, string runTimeConfig);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void FreeMarshaledStringFunction(IntPtr marshaledString);

            /// <summary>
            /// One delegate type serves all four event registrations: shutdown, stop all outputs,
            /// project saved and generic message.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void RegisterEventFunction(ulong hostId, uint eventRef);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate string GetProjectStoragePathFunction(ulong hostId);

            /// <summary>
            /// UnmanagedType.I1 marshals the bool as a single byte instead of the default four-byte
            /// Win32 BOOL.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void UpdateRunningStateFunction(ulong hostId, [MarshalAs(UnmanagedType.I1)] bool isRunning);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void MarkDocumentDirtyFunction(ulong hostId);

            [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public delegate void SendGenericMessageFunction(ulong hostId, string messageName, string messageData);

            /// <summary>
            /// The platform's P/Invoke loader resolves the SetCallbacks entry point from this DLL
            /// when it is first called, which happens during the first CreateSession.
            /// </summary>
            private const string InteropDll = "NationalInstruments.VIHost.Interop.dll";
            [DllImport(InteropDll, CharSet = CharSet.Ansi, EntryPoint = "SetCallbacks")]
            public static extern void SetCallbacks(
            [MarshalAs(UnmanagedType.FunctionPtr)]InitializeFunction initializeCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]GetEditTimeConfigurationFunction getEditTimeConfigurationCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]GetRunTimeConfigurationFunction getRunTimeConfigurationCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]FreeMarshaledStringFunction freeMarshaledStringCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]SetEditTimeConfigurationFunction setEditTimeConfigurationCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]SetRunTimeConfigurationFunction setRunTimeConfigurationCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]RegisterEventFunction registerShutdownCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]RegisterEventFunction registerStopAllOutputsCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]RegisterEventFunction registerProjectSavedCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]RegisterEventFunction registerGenericMessageCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]EventCompleteFunction eventCompleteCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]GenericMessageEventCompleteFunction genericMessageEventCompleteCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]GetProjectStoragePathFunction getProjectStoragePathCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]UpdateRunningStateFunction updateRunningStateCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]MarkDocumentDirtyFunction markDocumentDirtyCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]SendGenericMessageFunction sendGenericMessageCallback);
        }
        #endregion
    }
}
