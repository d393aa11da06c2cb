/*
 * Shows a G plugin control in a WPF window, with a definition that refers to a new, unsaved
 * project. It keeps the session the control creates and closes that session through the session
 * manager once the window closes.
 */
using System;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.Plugins.VIHosting;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        var definition = new Definition
        {
            ReferencingEnvoy = new Envoy { Project = new Project { IsNewAndUnsaved = true } },
            Host = new CompositionHost()
        };
        var control = new GPluginControl { Definition = definition, HostVIOptions = new HostVIOptions(), DisplayName = "Example plugin" };
        GPluginSession session = null;
        // The window's Closed handler reads the captured session; it stays null if no session was
        // ever created, so nothing gets closed.
        control.SessionCreated += (sender, e) => session = e.Session;

        var window = new Window { Title = "G plugin example", Width = 640, Height = 480, Content = control };
        window.Closed += (sender, e) =>
        {
            if (session != null)
            {
                GPluginSessionManager.CloseSession(session);
            }
        };
        // Run blocks until the application shuts down, which by default happens when this window
        // closes.
        new Application().Run(window);
    }
}
