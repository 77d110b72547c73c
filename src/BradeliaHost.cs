using System;
using System.Windows.Forms;

using Bradelia.Views;

namespace Bradelia
{
    public static class BradeliaHost
    {
        private static BradeliaForm _form;

        /// <summary>
        /// Creates the Bradelia panel as a chromeless window on first use.
        /// Returns the HWND of the panel.
        /// </summary>
        public static IntPtr CreatePanel(Action<string> onViewpoint)
        {
            // A disposed panel is rebuilt with the new callback. A live panel is reused, and
            // onViewpoint is ignored.
            if (_form == null || _form.IsDisposed)
            {
                _form = new BradeliaForm(onViewpoint);
                // The handle must exist before Start so message handling can marshal through
                // BeginInvoke.
                var hwnd = _form.Handle;    // force HWND creation
                _form.Start();
                return hwnd;
            }
            return _form.Handle;
        }
    }
}
