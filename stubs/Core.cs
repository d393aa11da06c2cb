// Stand-in for the shell framework's NationalInstruments.Core: only the members the library calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace NationalInstruments.Core
{
    /// <summary>Marks a type whose public API is kept stable.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StableApiAttribute : Attribute
    {
    }

    /// <summary>A task completion source whose task carries the given name as its state.</summary>
    public class NITaskCompletionSource<T> : TaskCompletionSource<T>
    {
        public NITaskCompletionSource(string name) : base(name)
        {
        }
    }

    public static class AsyncHelpers
    {
        public static Task<bool> CompletedTaskFromBoolean(bool value) => Task.FromResult(value);

        /// <summary>Lets a task run on without awaiting it, tracing its failure under the caller's name.</summary>
        public static void IgnoreAwait(Task task, string name)
        {
            task.ContinueWith(t => Trace.TraceError($"{name}: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>An error whose message is meant for the user.</summary>
    public class UserVisibleException : Exception
    {
        public UserVisibleException(string message) : base(message)
        {
        }
    }

    public static class Log
    {
        public static void Assert(int id, bool condition, string message) => Debug.Assert(condition, $"{id}: {message}");
    }

    /// <summary>Usage counts, kept by title.</summary>
    public class CoreEventSource
    {
        private readonly Dictionary<string, int> _usageCounts = new Dictionary<string, int>();

        public static CoreEventSource Log { get; } = new CoreEventSource();

        public IReadOnlyDictionary<string, int> UsageCounts => _usageCounts;

        public void RecordUsageCount(string title)
        {
            lock (_usageCounts)
            {
                _usageCounts.TryGetValue(title, out var count);
                _usageCounts[title] = count + 1;
            }
        }
    }

    public enum AsyncTaskPriorityToken
    {
        WorkerNormal
    }

    public interface IScheduledActivityManager
    {
        Task RunUIActivityAsync(AsyncTaskPriorityToken priority, string name, Func<Task> activity);
    }

    public enum NIMessageBoxButton
    {
        OkCancel = MessageBoxButton.OKCancel
    }

    public enum NIMessageBoxImage
    {
        Warning = MessageBoxImage.Warning
    }

    public enum NIMessageBoxResult
    {
        Cancel = MessageBoxResult.Cancel
    }

    public class MessageBoxShowOptions
    {
        public string CeipTitle { get; set; }
        public string OkayButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public string Caption { get; set; }
        public string MessageBoxText { get; set; }
        public NIMessageBoxButton Button { get; set; }
        public NIMessageBoxImage Icon { get; set; }
    }

    /// <summary>Shows WPF's own message box; its buttons can't be relabeled, so their texts go under the message.</summary>
    public static class NIMessageBox
    {
        public static NIMessageBoxResult Show(Window owner, MessageBoxShowOptions options)
        {
            var text = $"{options.MessageBoxText}\n\nOK: {options.OkayButtonText}\nCancel: {options.CancelButtonText}";
            var button = (MessageBoxButton)options.Button;
            var icon = (MessageBoxImage)options.Icon;
            var result = owner == null
                ? MessageBox.Show(text, options.Caption, button, icon)
                : MessageBox.Show(owner, text, options.Caption, button, icon);
            return (NIMessageBoxResult)result;
        }
    }
}
