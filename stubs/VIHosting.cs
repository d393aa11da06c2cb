// Stand-in for LabVIEW's VI host, NationalInstruments.InstrumentFramework.Document.Plugins.VIHosting:
// only the members the library calls. No LabVIEW runs here, so no VI is loaded (its reference is 0).
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Plugins.VIHosting
{
    public class HostVIOptions
    {
    }

    /// <summary>Hosts a VI under a host id, and shows an error in its place.</summary>
    public class VIHostControl : ContentControl
    {
        private static long _lastHostId;
        private ulong _hostId;

        private static readonly DependencyPropertyKey HasErrorPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(HasError), typeof(bool), typeof(VIHostControl),
            new PropertyMetadata(false, (d, e) => ((VIHostControl)d).HasErrorChanged?.Invoke(d, e)));

        public event DependencyPropertyChangedEventHandler HasErrorChanged;

        public bool HasError => (bool)GetValue(HasErrorPropertyKey.DependencyProperty);

        public ulong HostVI(HostVIOptions options)
        {
            _hostId = (ulong)Interlocked.Increment(ref _lastHostId);
            return _hostId;
        }

        public bool TryGetHostIdAndVIReference(out ulong hostId, out int viReference)
        {
            hostId = _hostId;
            viReference = 0;
            return hostId != 0;
        }

        public Task CloseVIAsync()
        {
            _hostId = 0;
            return Task.CompletedTask;
        }

        public void ShowError(string message, string title)
        {
            Content = title == null ? message : title + ": " + message;
            SetValue(HasErrorPropertyKey, true);
        }

        public void ClearError()
        {
            Content = null;
            SetValue(HasErrorPropertyKey, false);
        }
    }

    public static class Exports
    {
        /// <summary>Aborts the VI of that reference; with no LabVIEW, no VI runs to abort.</summary>
        public static Task AbortViAsync(int viReference) => Task.CompletedTask;
    }
}
