using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Provides information to configure a panel for a specific PanelPluginDescription.
    /// </summary>
    [StableApi]
    public class PanelInitializationInfo
    {
        /// <summary>
        /// Constructor for the info used to describe a plugin panel.
        /// </summary>
        /// <param name="definition">The definition hosting the plugin.</param>
        /// <param name="selectedPresentation">The kind of presentation for the panel.</param>
        /// <param name="pluginConfiguration">Raw configuration for the plugin to install.</param>
        public PanelInitializationInfo(Definition definition, PanelPresentation selectedPresentation, string pluginConfiguration)
        {
            // All three values are stored exactly as given, with no checks. A null definition or
            // configuration reaches InitializeNewPanel unchanged.
            Definition = definition;
            SelectedPresentation = selectedPresentation;
            // The configuration stays as raw text. Parsing it is left to the plugin that receives
            // this info.
            PluginConfiguration = pluginConfiguration;
        }

        /// <summary>
        /// The definition hosting the plugin.
        /// </summary>
        public Definition Definition { get; }

        /// <summary>
        /// The kind of presentation for the panel.
        /// </summary>
        public PanelPresentation SelectedPresentation { get; }

        /// <summary>
        /// Raw configuration for the plugin to install.
        /// </summary>
        public string PluginConfiguration { get; }
    }
}
