/*
 * Tests a plugin panel document's close handler: it builds a one-option close prompt for the
 * document's envoy and counts usage under its title in the shared CoreEventSource.Log. Because
 * those counts are process-wide, each test uses its own title or compares totals before and after.
 */
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

public class PanelPluginDocumentCloseHandlerTests
{
    /// <summary>
    /// An unseen title reads as 0 rather than throwing.
    /// </summary>
    private static int UsageCount(string title) => CoreEventSource.Log.UsageCounts.TryGetValue(title, out var count) ? count : 0;

    [Fact]
    public async Task PromptsToCloseTheDocumentAndCountsEachClose()
    {
        var envoy = new Envoy();
        var handler = new PanelPluginDocumentCloseHandler(new Document { Envoy = envoy }, "The plugin is still busy.", "PromptTest");

        Assert.Equal("Close Plugin Panel Document", handler.PromptContent.Title);
        Assert.Equal("The plugin is still busy.", handler.PromptContent.Message);
        var option = Assert.Single(handler.PromptContent.Options);
        Assert.Equal("Close", option.Text);
        Assert.Same(envoy, Assert.Single(handler.EnvoysToHandle));
        // Building the handler counts once under the bare title.
        Assert.Equal(1, UsageCount("PromptTest"));

        Assert.False(await option.Handler(envoy));
        Assert.False(await handler.DefaultCloseHandler(envoy));
        // The option and the default handler each add one under the title plus "_CLOSED", giving
        // 2, and both return false.
        Assert.Equal(2, UsageCount("PromptTest_CLOSED"));
        Assert.Equal(1, UsageCount("PromptTest"));
    }

    [Fact]
    public async Task BlankCeipTitleRecordsNothing()
    {
        var before = CoreEventSource.Log.UsageCounts.Values.Sum();
        // A whitespace-only title should record nothing, neither on construction nor on close.
        var handler = new PanelPluginDocumentCloseHandler(new Document { Envoy = new Envoy() }, "Busy.", " ");

        Assert.False(await handler.DefaultCloseHandler(new Envoy()));
        Assert.Equal(before, CoreEventSource.Log.UsageCounts.Values.Sum());
    }
}
