using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Always prompts to close an open editor, to the extent that if the user can manage to close a
    /// plugin editor, it should silently close, but this is that fallback prompt, in case that does
    /// fail in some weird unexpected way. This is supposed to generally backfire as a prompt though,
    /// and make them keep the editor open until the probably busy plugin has shut down. The user can
    /// then choose to close without prompting after the editor has shut down.
    /// Any Weight above the Document's weight will have the description text repeated twice.
    /// </summary>
    [StableApi]
    public class PanelPluginDocumentCloseHandler : ICloseHandler
    {
        private readonly string _ceipTitle;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document">The document that the prompt is tied to.</param>
        /// <param name="promptMessage">The message to show in the prompt.</param>
        /// <param name="ceipTitle">The ceip title applied to each prompt result, if needed.</param>
        public PanelPluginDocumentCloseHandler(NationalInstruments.Shell.Document document, string promptMessage, string ceipTitle)
        {
            // Only the document's own envoy is handled, so closing other envoys never reaches this
            // handler.
            EnvoysToHandle = new List<Envoy> { document.Envoy };
            // The only button runs the same no-op handler as DefaultCloseHandler. Pressing Close
            // and dismissing the prompt therefore behave alike.
            PromptContent = new ClosePromptContent(
                Resources.Strings.ClosePluginPanelDocumentTitle,
                promptMessage,
                new PromptResolutionOption(
                    Resources.Strings.CloseButtonText,
                    NoOpHandlerAsync));
            _ceipTitle = ceipTitle;

            // A usage count is recorded once per handler, when it is constructed, and only if a
            // title is given. A null or whitespace title skips all usage recording, here and on
            // close.
            if (!string.IsNullOrWhiteSpace(_ceipTitle))
            {
                CoreEventSource.Log.RecordUsageCount(_ceipTitle);
            }
        }

        /// <summary>
        /// The content to show for the prompt.
        /// </summary>
        public ClosePromptContent PromptContent { get; }

        /// <summary>
        /// The Envoys that this handler is responsible for closing.
        /// </summary>
        public IEnumerable<Envoy> EnvoysToHandle { get; }

        /// <summary>
        /// Higher weight close handlers take precedence for what happens.
        /// This closes close handler is always the last thing that matters, the default result
        /// that just closes the prompt.
        /// </summary>
        public double Weight => 1.0;

        /// <summary>
        /// The action to take when the prompt is closed without making a selection.
        /// </summary>
        public Func<Envoy, Task<bool>> DefaultCloseHandler => NoOpHandlerAsync;

        private Task<bool> NoOpHandlerAsync(Envoy envoy)
        {
            if (!string.IsNullOrWhiteSpace(_ceipTitle))
            {
                // The suffix separates a resolved prompt from one that was only shown. For
                // example, a title of "X" records "X" on construction and "X_CLOSED" here.
                CoreEventSource.Log.RecordUsageCount(_ceipTitle + "_CLOSED");
            }

            // This completes at once with false. Nothing in this handler closes or releases the
            // envoy.
            return AsyncHelpers.CompletedTaskFromBoolean(false);
        }
    }
}
