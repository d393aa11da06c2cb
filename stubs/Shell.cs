// Stand-in for the shell program's NationalInstruments.Shell: only the members the library calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    /// <summary>The shell's main window; the library only names it.</summary>
    public class Shell
    {
    }

    public class Document
    {
        public Envoy Envoy { get; set; }
    }

    /// <summary>Decides what closing the envoys it handles prompts for.</summary>
    public interface ICloseHandler
    {
        ClosePromptContent PromptContent { get; }
        IEnumerable<Envoy> EnvoysToHandle { get; }
        double Weight { get; }
        Func<Envoy, Task<bool>> DefaultCloseHandler { get; }
    }

    public class ClosePromptContent
    {
        public ClosePromptContent(string title, string message, params PromptResolutionOption[] options)
        {
            Title = title;
            Message = message;
            Options = options;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<PromptResolutionOption> Options { get; }
    }

    /// <summary>A choice in a close prompt: its text, and what it does to an envoy (true: the envoy may close).</summary>
    public class PromptResolutionOption
    {
        public PromptResolutionOption(string text, Func<Envoy, Task<bool>> handler)
        {
            Text = text;
            Handler = handler;
        }

        public string Text { get; }
        public Func<Envoy, Task<bool>> Handler { get; }
    }
}
