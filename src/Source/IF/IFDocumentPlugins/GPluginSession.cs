using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Plugins.Resources;
using NationalInstruments.InstrumentFramework.Document.Plugins.VIHosting;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    [StableApi]
    public class GPluginSession
    {
        #region constructor(s)

        /// <summary>
        /// ActiveControl is set first because its setter fills the configuration caches.
        /// HasErrorChanged is subscribed before HostVI so that an error raised while hosting
        /// already releases generic-message waiters. Definition.ReferencingEnvoy must be non-null.
        /// </summary>
        internal GPluginSession(GPluginControl control)
        {
            ActiveControl = control;
            Definition = ActiveControl.Definition;
            Project = Definition.ReferencingEnvoy.Project;
            DisplayName = ActiveControl.DisplayName;
            VIHostControl = new VIHostControl();
            VIHostControl.HasErrorChanged += OnHasErrorChanged;
            HostId = VIHostControl.HostVI(ActiveControl.HostVIOptions);
        }

        #endregion

        #region privates

        /// <summary>
        /// This is the highest plugin SDK version accepted by Initialize. "1.2" passes, but "1.2.0"
        /// fails because an unset build number compares as -1, and "1.3" fails too.
        /// </summary>
        private static readonly Version _hostVersion = new Version(1, 2);
        /// <summary>
        /// Starts at 0, so the first id is 1 and real ids are always positive. That leaves -1 free
        /// as the marker for no callback.
        /// </summary>
        private long _lastEventCompletionId;
        /// <summary>
        /// Each entry records the completion method expected for its id, and a mismatch in
        /// EventCompleteCore throws.
        /// </summary>
        private readonly Dictionary<long, (NITaskCompletionSource<string> CallbackTask, string CompletionMethodName)> _pendingEventCompletions =
            new Dictionary<long, (NITaskCompletionSource<string>, string)>();
        private GPluginControl _activeControl;

        /// <summary>
        /// This source is never reset. Once it has settled, later sends no longer wait on it.
        /// </summary>
        private readonly NITaskCompletionSource<bool> _sendGenericMessageEventRegistered = new NITaskCompletionSource<bool>("GenericMessage Event Callback Registered");

        // RunTime, EditTime configuration cache and lock.
        private PanelPresentation _cachedPanelPresentation;
        private string _cachedRunTimeConfiguration;
        private string _cachedEditTimeConfiguration;
        /// <summary>
        /// This lock guards the configuration caches, because native callbacks may arrive on a
        /// thread other than the UI thread.
        /// </summary>
        private readonly Object _cacheLock = new Object();

        #endregion

        #region internal properties
        internal string DisplayName { get; set; }
        internal VIHostControl VIHostControl { get; }
        internal ulong HostId { get; }
        internal Definition Definition { get; }
        internal Project Project { get; }
        internal Task PendingCloseTask { get; set; }
        internal CancellationTokenSource PendingCloseTaskDialogDelayCancellationTokenSource { get; set; }
        #endregion

        #region private properties

        private uint ShutdownEventRef { get; set; }
        private uint StopAllOutputsEventRef { get; set; }
        private uint ProjectSavedEventRef { get; set; }
        private uint GenericMessageEventRef { get; set; }

        internal GPluginControl ActiveControl
        {
            get => _activeControl;

            set
            {
                // Reassigning the same control skips recaching, so values the session has already
                // updated are kept.
                if (value == _activeControl)
                    return;

                _activeControl = value;

                // The value must be non-null because it is dereferenced here.
                _cachedPanelPresentation = _activeControl.PanelPresentation;
                _cachedRunTimeConfiguration = _activeControl.RunTimeConfiguration;
                _cachedEditTimeConfiguration = _activeControl.EditTimeConfiguration;
            }
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Returns at once if no handler has been registered. Otherwise it waits for EventComplete
        /// with this id, and CompleteShutdown cancels the wait.
        /// </summary>
        internal async Task OnProjectSavedAsync(string projectPath)
        {
            if (ProjectSavedEventRef == 0)
            {
                return;
            }

            // Post a new "saved" event and wait for the callback to complete.
            long completionId = GetNextEventCompletionId();
            NITaskCompletionSource<string> pendingEvent = AddPendingEventCompletion(completionId, nameof(EventComplete));

            NativeMethods.LVPostProjectSavedEvent(ProjectSavedEventRef, projectPath, completionId);

            await pendingEvent.Task;
        }

        internal void BeginShutdown()
        {
            // A new source is created on each call and is disposed in CompleteShutdown.
            PendingCloseTaskDialogDelayCancellationTokenSource = new CancellationTokenSource();

            if (ShutdownEventRef != 0)
            {
                // The shutdown event carries no completion id, so there is nothing to wait for.
                NativeMethods.LVPostShutdownEvent(ShutdownEventRef);
            }
        }

        internal void CompleteShutdown()
        {
            // Cancel all pending event completions.
            foreach (var pendingCompletion in _pendingEventCompletions.Values)
            {
                pendingCompletion.CallbackTask.SetCanceled();
            }

            _pendingEventCompletions.Clear();

            PendingCloseTaskDialogDelayCancellationTokenSource?.Dispose();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Stops the Web Panel VI (if it's currently running) and displays an error message in the web panel for the user to see.
        /// </summary>
        /// <param name="errorMessage">The error to display (should be a localized string or a static string).</param>
        /// <param name="errorTitle">Title of the error to display. Should be a localized string or a static string.
        /// Defaults to "Error"</param>
        public void ShowError(string errorMessage, string errorTitle = null /* "Error" by default */)
        {
            // Must be done on the main thread, and try not to block on this call since the main thread is kind of busy.
            // For some reason if this boolean check never triggers then the tests that call this method will time out 100% of the time.
            // It's not understood why this is the case, you'd expect the Dispatch call to work just fine. But for whatever reason not checking
            // access here and always dispatching has this side effect.
            if (VIHostControl.CheckAccess())
            {
                VIHostControl.ShowError(errorMessage, errorTitle);
            }
            else
            {
                // Dispatch the call to the main thread
                VIHostControl.Dispatcher.BeginInvoke(
                (Action)(() => VIHostControl.ShowError(errorMessage, errorTitle)));
            }
        }

        /// <summary>
        /// Clear the error message that was previously set using a call to ShowError()
        /// </summary>
        public void ClearError()
        {
            // Must be done on the main thread, and try not to block on this call since the main thread is kind of busy.
            // For some reason if this boolean check never triggers then the tests that call this method will time out 100% of the time.
            // It's not understood why this is the case, you'd expect the Dispatch call to work just fine. But for whatever reason not checking
            // access here and always dispatching has this side effect.
            if (VIHostControl.CheckAccess())
            {
                VIHostControl.ClearError();
            }
            else
            {
                // Dispatch the call to the main thread
                VIHostControl.Dispatcher.BeginInvoke(
                    (Action)(() => VIHostControl.ClearError()));
            }
        }

        /// <summary>
        /// Post a Stop-All-Outputs event. This will stop all outputs for a given IF service running after the first call to
        /// StopAllOutputs or SendGenericMessageAsync.
        /// </summary>
        public void StopAllOutputs()
        {
            if (StopAllOutputsEventRef == 0)
            {
                return;
            }

            // Post a new StopAllOutputs event.
            long completionId = GetNextEventCompletionId();
            // The completion is tracked but never awaited. It is removed by EventComplete or
            // cleared at shutdown.
            AddPendingEventCompletion(completionId, nameof(EventComplete));

            NativeMethods.LVPostStopAllOutputsEvent(StopAllOutputsEventRef, completionId);
        }

        /// <summary>
        /// Sends a message to the IF Service running in LabVIEW. Messages are sent through a pipe so if the message
        /// can not be sent the returned string will be empty.
        /// </summary>
        /// <param name="name">The name of the message to send.</param>
        /// <param name="data">The data of the message to send.</param>
        /// <returns>The response from the IF Service.</returns>
        public async Task<string> SendGenericMessageAsync(string name, string data)
        {
            var setup = await SetupGenericMessageAsync();

            // We didn't get a valid callback, there is nothing to wait on so bail.
            if (setup.CompletionId < 0)
            {
                return string.Empty;
            }
            else
            {
                // With CharSet.Ansi, name and data are marshalled in the current ANSI code page.
                NativeMethods.LVPostGenericMessageEvent(GenericMessageEventRef, name, data, setup.CompletionId);
                return await setup.CallbackTask;
            }
        }

        /// <summary>
        /// Sends a message to the IF Service running in LabVIEW. Messages are sent through a pipe so if the message
        /// can not be sent the returned string will be empty. The response from LabVIEW is interpreted as a Unicode (UTF-16) string.
        /// </summary>
        /// <param name="name">The name of the message to send.</param>
        /// <param name="data">The byte data of the message to send.</param>
        /// <returns>The response from the IF Service, interpreted as a Unicode (UTF-16) string.</returns>
        public async Task<string> SendGenericMessageAsync(string name, byte[] data)
        {
            var setup = await SetupGenericMessageAsync();

            // We didn't get a valid callback, there is nothing to wait on so bail.
            if (setup.CompletionId < 0)
            {
                return string.Empty;
            }
            else
            {
                // data must be non-null because its Length is passed as the size.
                NativeMethods.LVPostGenericBinaryMessageEvent(GenericMessageEventRef, name, data, data.Length, setup.CompletionId);
                return await setup.CallbackTask;
            }
        }

        /// <summary>Notify that a message from LabVIEW was received.</summary>
        public event EventHandler<GPluginGenericMessageEventArgs> GenericMessageReceived;

        /// <summary>
        /// Handlers run on the active control's dispatcher thread, not on the callback thread.
        /// </summary>
        internal void NotifyGenericMessage(string messageName, string messageData)
            => ActiveControl.Dispatcher.BeginInvoke((Action)(() => GenericMessageReceived?.Invoke(this, new GPluginGenericMessageEventArgs { Name = messageName, Data = messageData })));

        #endregion

        #region private methods

        private async Task<(long CompletionId, Task<string> CallbackTask)> SetupGenericMessageAsync()
        {
            // If the message was able to be registered there might be a race between the error coming back
            // and the registration. Wait until either the event is registered or an error comes back.
            if (!VIHostControl.HasError)
            {
                // If an error is already showing, registration may never arrive, so the wait is
                // skipped. Otherwise the task settles on RegisterGenericMessage (true) or on the
                // first error (false).
                await _sendGenericMessageEventRegistered.Task;
            }

            if (GenericMessageEventRef == 0)
            {
                // There is no GenericMessageEventRef, return a completed task and CompletionId -1.
                // The user will handle this and exit out without sending anything.
                return (-1, Task.FromResult(string.Empty));
            }

            long completionId = GetNextEventCompletionId();
            // This id must be completed through GenericMessageEventComplete, and completing it
            // through EventComplete throws.
            NITaskCompletionSource<string> pendingEvent = AddPendingEventCompletion(completionId, nameof(GenericMessageEventComplete));
            return (completionId, pendingEvent.Task);
        }

        internal void Initialize(string pluginSdkVersion, out int panelSize)
        {
            // An unparsable or too-new version aborts the VI and shows an error, but panelSize is
            // still returned.
            if (!Version.TryParse(pluginSdkVersion, out var version) || version > _hostVersion)
            {
                // The api versions on this plugin is returning an error because it is newer than the host is designed to support.
                // Abort the VI so that we don't wait around for any psp events or try to attach to ui events.
                if (VIHostControl.TryGetHostIdAndVIReference(out ulong _, out int viReference))
                {
                    // Do not await this here, zooming gets into syncrhonization issues
                    AsyncHelpers.IgnoreAwait(Exports.AbortViAsync(viReference), nameof(Initialize));
                }

                ShowError(string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                    Strings.GPluginTooNewForHostError,
                    DisplayName));
            }

            // From LabVIEW header hostipcdefs.h
            //#define kPanelSizeNotSpecified                  -1
            //#define kPanelSizeCanBeSmall                     0
            //#define kPanelSizeMustBeLarge                    1
            panelSize = _cachedPanelPresentation.HasFlag(PanelPresentation.AllowSmallerPanel) ? 0 : 1;
        }

        internal void EventComplete(long completionId)
        {
            EventCompleteCore(completionId, string.Empty);
        }

        internal void GenericMessageEventComplete(long completionId, string response)
        {
            EventCompleteCore(completionId, response);
        }

        /// <summary>
        /// CallerMemberName records EventComplete or GenericMessageEventComplete, so this must be
        /// called directly from them to match the name stored at registration. An unknown or
        /// already completed id throws KeyNotFoundException, and a mismatched name throws and
        /// leaves the entry pending. The result is set outside the lock so continuations never run
        /// while holding it.
        /// </summary>
        private void EventCompleteCore(long completionId, string response, [CallerMemberName] string completionMethodName = null)
        {
            NITaskCompletionSource<string> taskCompletionSource;
            lock (_pendingEventCompletions)
            {
                var pendingCompletion = _pendingEventCompletions[completionId];
                taskCompletionSource = pendingCompletion.CallbackTask;

                if (completionMethodName != pendingCompletion.CompletionMethodName)
                {
                    throw new InvalidOperationException($"Event completion was called using {completionMethodName} but expected {pendingCompletion.CompletionMethodName}");
                }

                _pendingEventCompletions.Remove(completionId);
            }

            taskCompletionSource.SetResult(response);
        }

        internal string GetRunTimeConfiguration()
        {
            lock (_cacheLock)
            {
                return _cachedRunTimeConfiguration ?? string.Empty;
            }
        }

        internal void SetRunTimeConfiguration(string configuration)
        {
            lock (_cacheLock)
            {
                // The equal-value check stops the loop in which the control's property callback
                // calls back here with the same string.
                if (configuration == _cachedRunTimeConfiguration)
                    return;

                _cachedRunTimeConfiguration = configuration;

                // Need to run the following in dispatcher as owning thread may not be the same as the callback thread.
                ActiveControl.Dispatcher.BeginInvoke((Action)(() => ActiveControl.RunTimeConfiguration = configuration));
            }
        }

        internal void RegisterShutdown(uint eventRef)
        {
            ShutdownEventRef = eventRef;
        }

        internal void RegisterStopAllOutputs(uint eventRef)
        {
            StopAllOutputsEventRef = eventRef;
        }

        internal void RegisterProjectSaved(uint eventRef)
        {
            ProjectSavedEventRef = eventRef;
        }

        internal void RegisterGenericMessage(uint eventRef)
        {
            GenericMessageEventRef = eventRef;

            // After registration, errors no longer affect the wait. TrySetResult keeps an earlier
            // false result if an error settled the task first.
            VIHostControl.HasErrorChanged -= OnHasErrorChanged;
            _sendGenericMessageEventRegistered.TrySetResult(true);
        }

        internal string GetEditTimeConfiguration()
        {
            lock (_cacheLock)
            {
                return _cachedEditTimeConfiguration ?? string.Empty;
            }
        }

        internal void SetEditTimeConfiguration(string configuration)
        {
            lock (_cacheLock)
            {
                if (configuration == _cachedEditTimeConfiguration)
                    return;

                _cachedEditTimeConfiguration = configuration;

                // Need to run the following in dispatcher as owning thread may not be the same as the callback thread.
                ActiveControl.Dispatcher.BeginInvoke((Action)(() => ActiveControl.EditTimeConfiguration = configuration));
            }
        }

        internal void UpdateRunningStatus(bool running)
        {
            ActiveControl.Dispatcher.BeginInvoke((Action)(() => ActiveControl.IsRunning = running));
        }

        /// <summary>
        /// An unsaved new project yields an empty string. The project is read from the current
        /// envoy rather than from the cached Project.
        /// </summary>
        internal string GetProjectStoragePath() => Definition.ReferencingEnvoy.Project switch
        {
            Project project when project.IsNewAndUnsaved => string.Empty,
            Project project => project.StoragePath,
        };

        internal void MarkDocumentDirty()
        {
            // If the scripting engine is not in the middle of drag-and-drop or ProjectItemsChanged, this will set the dirty flag synchronously.
            Definition.Host.BeginInvokeIfNecessary(action: () => Definition.TransactionManager.DefaultDirtyState = true,
                                                   actionDebugName: nameof(MarkDocumentDirty));
        }

        /// <summary>
        /// Interlocked makes ids unique within the session even across threads.
        /// </summary>
        private long GetNextEventCompletionId() => Interlocked.Increment(ref _lastEventCompletionId);

        private NITaskCompletionSource<string> AddPendingEventCompletion(long completionId, string completionMethodName)
        {
            NITaskCompletionSource<string> taskCompletionSource = new NITaskCompletionSource<string>(nameof(AddPendingEventCompletion) + " for " + completionMethodName);

            lock (_pendingEventCompletions)
            {
                _pendingEventCompletions.Add(completionId, (taskCompletionSource, completionMethodName));
            }
            return taskCompletionSource;
        }

        /// <summary>
        /// Only a change to true matters. The handler removes itself after the first error.
        /// </summary>
        private void OnHasErrorChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The message was not able to be sent, cancel the send.
            if ((bool)args.NewValue)
            {
                _sendGenericMessageEventRegistered.TrySetResult(false);
                VIHostControl.HasErrorChanged -= OnHasErrorChanged;
            }
        }

        #endregion

        #region imported functions

        private static class NativeMethods
        {
            private const string InteropDll = "NationalInstruments.VIHost.Interop.dll";

            [DllImport(InteropDll, EntryPoint = "LVPostProjectSavedEvent", CharSet = CharSet.Ansi)]
            public static extern int LVPostProjectSavedEvent(uint eventRef, string projectPath, long completionId);

            [DllImport(InteropDll, EntryPoint = "LVPostStopAllOutputsEvent", CharSet = CharSet.Ansi)]
            public static extern int LVPostStopAllOutputsEvent(uint eventRef, long completionId);

            [DllImport(InteropDll, EntryPoint = "LVPostShutdownEvent", CharSet = CharSet.Ansi)]
            public static extern int LVPostShutdownEvent(uint eventRef);

            [DllImport(InteropDll, EntryPoint = "LVPostGenericMessageEvent", CharSet = CharSet.Ansi)]
            public static extern int LVPostGenericMessageEvent(uint eventRef, string name, string data, Int64 completionId);

            [DllImport(InteropDll, EntryPoint = "LVPostGenericBinaryMessageEvent", CharSet = CharSet.Ansi)]
            public static extern int LVPostGenericBinaryMessageEvent(uint eventRef, string name, byte[] data, int dataSize, Int64 completionId);
        }
        #endregion
    }
}
