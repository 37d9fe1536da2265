// Stand-in for Microsoft.Office.Interop.Word: only what inserting a hyperlink into a mail body calls.
// The document writes its text through the delegate the Outlook stand-in hands it.
using System;

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public Document(Action<string> write) { Application = new Application(write); }
        public Application Application { get; }
    }

    public class Application
    {
        public Application(Action<string> write) { Selection = new Selection(write); }
        public string Version => "16.0";
        public Selection Selection { get; }
    }

    public class Selection
    {
        public Selection(Action<string> write) { Range = new Range(write); Hyperlinks = new Hyperlinks(write); }
        public Range Range { get; }
        public Hyperlinks Hyperlinks { get; }
    }

    public class Range
    {
        private readonly Action<string> write;
        public Range(Action<string> write) { this.write = write; }
        public void InsertAfter(string Text) { write(Text); }
    }

    public class Hyperlinks
    {
        private readonly Action<string> write;
        public Hyperlinks(Action<string> write) { this.write = write; }
        /// <summary>Writes the link as its text followed by the address in angle brackets.</summary>
        public object Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            string link = TextToDisplay + " <" + Address + ">";
            write(link);
            return link;
        }
    }
}
