// Stand-in for the shell framework's NationalInstruments.SourceModel, .SourceModel.Envoys and .Composition:
// only the members the library calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel
{
    /// <summary>A document's model, referenced by an envoy and run by a host.</summary>
    public class Definition
    {
        public Envoy ReferencingEnvoy { get; set; }
        public CompositionHost Host { get; set; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public class TransactionManager
    {
        public bool DefaultDirtyState { get; set; }
    }

    public class Project
    {
        public bool IsNewAndUnsaved { get; set; }
        public string StoragePath { get; set; }
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>Stands for a project item.</summary>
    public class Envoy
    {
        public Project Project { get; set; }
    }
}

namespace NationalInstruments.Composition
{
    /// <summary>The host of the UI thread it is made on, handing out its shared services.</summary>
    public class CompositionHost
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Dictionary<Type, object> _exports = new Dictionary<Type, object>();

        public CompositionHost()
        {
            _exports[typeof(IScheduledActivityManager)] = new ScheduledActivityManager(_dispatcher);
        }

        public T GetSharedExportedValue<T>() => (T)_exports[typeof(T)];

        public void BeginInvokeIfNecessary(Action action, string actionDebugName)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>Runs each activity on the UI dispatcher.</summary>
        private class ScheduledActivityManager : IScheduledActivityManager
        {
            private readonly Dispatcher _dispatcher;

            public ScheduledActivityManager(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public Task RunUIActivityAsync(AsyncTaskPriorityToken priority, string name, Func<Task> activity)
                => _dispatcher.InvokeAsync(activity).Task.Unwrap();
        }
    }
}
