using System;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
	/// <summary>
	/// Provides information about the panel that was just constructed.
	/// </summary>
	public class SessionCreatedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes an instance of <see cref="SessionCreatedEventArgs" />.
		/// </summary>
		/// <param name="session">The plugin session of the panel that was constructed.</param>
		public SessionCreatedEventArgs(GPluginSession session)
		{
			// The session is stored as given. Null is not rejected.
			Session = session;
		}

		/// <summary>
		/// The plugin session of the panel that was constructed.
		/// </summary>
		public GPluginSession Session { get; }
	}
}
