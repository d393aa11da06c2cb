// Stand-in for the shell's plugin SDK, NationalInstruments.InstrumentFramework.Plugins: only what the library names.
using System;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    [Flags]
    public enum PanelPresentation
    {
        None = 0,
        AllowSmallerPanel = 1
    }

    /// <summary>Marks a panel plugin's description; nothing in the library calls through it.</summary>
    public interface IPanelPluginInformation
    {
    }

    /// <summary>Marks what initializes a panel plugin's new panels; nothing in the library calls through it.</summary>
    public interface IPanelPluginInitializer
    {
    }
}
