// A plain stand-in for Microsoft Word ("Word.Application"), not a rebuild of it: it lets
// WordHelper run where neither Word nor COM exists. Under Mono, Interaction.CreateObject finds
// Application by its ProgId once this DLL lies beside the program. It holds only the members
// that WordHelper reaches by a plain name, in the form in which WordHelper calls them; a
// document is only the bytes it was opened from.
using System.IO;
using System.Runtime.InteropServices;

namespace WordStandIn
{
    [ProgId("Word.Application")]
    public class Application
    {
        public Documents Documents { get; } = new Documents();

        public bool Visible { get; set; }

        public object Selection { get; } = new object();

        // WordHelper binds it with BindingFlags.Static and sets it to the int 0.
        public static object ScreenUpdating { get; set; }

        public void Activate() { }

        public void Quit() { }
    }

    public class Documents
    {
        /// <summary>A new blank document.</summary>
        public Document Add()
        {
            return new Document(new byte[0]);
        }

        /// <summary>The document at path; throws FileNotFoundException when there is none.</summary>
        public Document Open(string path)
        {
            return new Document(File.ReadAllBytes(path));
        }
    }

    public class Document
    {
        private static Document active;
        private readonly byte[] content;

        public Document(byte[] content)
        {
            this.content = content;
        }

        public void Activate()
        {
            active = this;
        }

        /// <summary>
        /// Saves the active document; WordHelper binds it with BindingFlags.Static.
        /// </summary>
        public static void SaveAs(string path)
        {
            File.WriteAllBytes(path, active.content);
        }
    }
}
