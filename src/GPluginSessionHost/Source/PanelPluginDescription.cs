using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using ShellWindow = NationalInstruments.Shell.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Abstract class for configuring and installing a panel plugin within a document.
    /// </summary>
    [StableApi]
    public abstract class PanelPluginDescription : IPanelPluginInformation, IPanelPluginInitializer
    {
        /// <summary>
        /// Gets the name to be used in re-usable UI, such as Open File In Editor Panel
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Gets the unique name for configuring panels for the plugin.
        /// </summary>
        public abstract string UniqueName { get; }

        /// <summary>
        /// Gets a name that can arrange similar panels into a hierarchy, such as all
        /// supported plugin types for a document. When specified at a document level,
        /// this will map to the document type.
        /// If the name is not specific enough to be unique for all such similar panels,
        /// for example if two document editors could reuse the same plugin functionality, then
        /// both document types will show up in the prompt if an existing plugin session needs
        /// an eventing response.
        /// </summary>
        public abstract string GroupName { get; }

        /// <summary>
        /// Gets a string from GPluginSession.PlatformPluginPanelType that represents the underlying G plugin
        /// platform.
        /// </summary>
        public abstract string PanelType { get; }

        /// <summary>
        /// Gets the presentations supported by this plugin.
        /// </summary>
        public abstract PanelPresentation SupportedPresentations { get; }

        /// <summary>
        /// Called when a panel of this plugin type is created and initialized in a project environment.
        /// </summary>
        /// <param name="initializationInfo">Info for the panel.</param>
        public abstract void InitializeNewPanel(PanelInitializationInfo initializationInfo);
    }
}
