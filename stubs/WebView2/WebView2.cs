// Stand-in for the Windows-only WebView2 control and runtime, used off Windows. The loaded page is
// played by standard input: each line is one message the page posts, "<source URI> <message>".
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
        {
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2
    {
        private readonly Control _view;

        internal CoreWebView2(Control view)
        {
            _view = view;
        }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public void Navigate(string uri)
        {
            _view.Text = uri;
            TextReader page = Console.In;
            // Raises WebMessageReceived on this background thread, unlike WebView2, which raises
            // it on the UI thread; each Navigate call starts another reader of standard input.
            new Thread(() => ReadMessages(page)) { IsBackground = true }.Start();
        }

        private void ReadMessages(TextReader page)
        {
            string line;
            while ((line = page.ReadLine()) != null)
            {
                int space = line.IndexOf(' ');
                string source = space < 0 ? line : line.Substring(0, space);
                string message = space < 0 ? string.Empty : line.Substring(space + 1);
                WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(source, message));
            }
        }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _message;

        internal CoreWebView2WebMessageReceivedEventArgs(string source, string message)
        {
            Source = source;
            _message = message;
        }

        public string Source { get; }

        /// <summary>
        /// Returns any text, unlike WebView2, which throws when the posted message is not a string.
        /// </summary>
        public string TryGetWebMessageAsString() => _message;
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    // A Label, so the panel shows the address it was navigated to.
    public class WebView2 : Label
    {
        public WebView2()
        {
            UseMnemonic = false;    // show the '&' of the address
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2(this);
            return Task.CompletedTask;
        }
    }
}
