// Strongly typed access to Strings.resx.
using System.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Plugins.Resources
{
    internal static class Strings
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);

        internal static string AbortPluginButtonText => ResourceManager.GetString(nameof(AbortPluginButtonText));
        internal static string CloseButtonText => ResourceManager.GetString(nameof(CloseButtonText));
        internal static string ClosePluginPanelDocumentTitle => ResourceManager.GetString(nameof(ClosePluginPanelDocumentTitle));
        internal static string GPluginShutdownTimeoutCaption => ResourceManager.GetString(nameof(GPluginShutdownTimeoutCaption));
        internal static string GPluginShutdownTimeoutMessage => ResourceManager.GetString(nameof(GPluginShutdownTimeoutMessage));
        internal static string GPluginTooNewForHostError => ResourceManager.GetString(nameof(GPluginTooNewForHostError));
        internal static string KeepWaitingButtonText => ResourceManager.GetString(nameof(KeepWaitingButtonText));
    }
}
