/*
 * Hosts a borderless window filled with a WebView2 browser that loads a fixed page and passes text
 * messages from that page to a callback given to the constructor. The constructor only lays out
 * the form, and Start begins asynchronous setup: create an environment with a per-user data
 * folder, subscribe to messages, then navigate. Incoming messages are filtered by source, dropped
 * if empty, and queued onto the UI thread before the callback runs. Errors during setup or inside
 * the callback are caught and ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Bradelia.Views
{
    public class BradeliaForm : Form
    {
        private readonly WebView2  _webView;
        private readonly Action<string> _onViewpoint;

        /// <summary>
        /// AllowedOrigin is the host of the page loaded here. Messages are accepted only from
        /// AllowedOrigin.
        /// </summary>
        private const string BradeliaUrl  = "https://app.plancloud.example/clients/cad/index.html?ClientMode=Cadwork&ClientVersion=1.0.0";
        private const string AllowedOrigin = "https://app.plancloud.example";

        public BradeliaForm(Action<string> onViewpoint)
        {
            _onViewpoint = onViewpoint;

            Text              = "bradelia";
            FormBorderStyle   = FormBorderStyle.None;  // chromeless — no title bar, no border
            StartPosition     = FormStartPosition.Manual;
            ShowInTaskbar     = false;
            Width             = 420;
            Height            = 800;

            _webView = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(_webView);
        }

        // Kicks off async WebView2 init without blocking startup.
        public void Start()
        {
            // The task is discarded, so Start returns at once.
            _ = InitializeWebViewAsync();
        }

        // =====================================================================
        // WebView2 init.
        // UserDataFolder points to %LOCALAPPDATA%\Bradelia\Cadwork.
        // =====================================================================
        private async Task InitializeWebViewAsync()
        {
            try
            {
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Bradelia",
                    "Cadwork");

                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                // CoreWebView2 is null until this await completes, so the subscription and
                // navigation below must stay after it.
                await _webView.EnsureCoreWebView2Async(env);

                // Subscribing before Navigate means messages the page posts during load are not
                // missed.
                _webView.CoreWebView2.WebMessageReceived += HandleMessageReceived;

                _webView.CoreWebView2.Navigate(BradeliaUrl);
            }
            catch (Exception)
            {
            }
        }

        // =====================================================================
        // Message handler
        // =====================================================================
        private void HandleMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            string source = args.Source ?? string.Empty;
            // Accepts the origin itself or any URL beneath it; requiring "/" after the origin
            // rejects a host that merely begins with the same text, such as the origin followed by
            // ".other".
            if (!string.Equals(source, AllowedOrigin, StringComparison.OrdinalIgnoreCase)
                && !source.StartsWith(AllowedOrigin + "/", StringComparison.OrdinalIgnoreCase)) return;

            // A message that is not a string gives no text, so the check below drops it.
            string webMessage = args.TryGetWebMessageAsString();
            if (string.IsNullOrEmpty(webMessage)) return;

            // Dispatch to UI thread if called from background (COM) thread
            if (IsHandleCreated)
                BeginInvoke(new Action(() => HandleFromUIThread(webMessage)));
            else
                HandleFromUIThread(webMessage);
        }

        private void HandleFromUIThread(string webMessage)
        {
            try
            {
                // Pass the raw message string straight to the host callback.
                _onViewpoint.Invoke(webMessage);
            }
            catch (Exception)
            {
            }
        }
    }
}
