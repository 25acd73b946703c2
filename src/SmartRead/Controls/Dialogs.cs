/*
 * Static helpers that bring a control's form to the foreground and move a caption from a parent
 * form to a dialog and back.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalbeRio.SmartRead.Controls
{
	public class Dialogs
	{
		// P/Invoke decls
		[DllImport("coredll.dll")]
		public static extern IntPtr GetCapture();
		[DllImport("coredll.dll")]
		public static extern bool SetForegroundWindow(IntPtr hwnd);

			private Dialogs() {}


        public static void Activate(Control parent)
        {
            // Capturing the mouse briefly makes GetCapture return the form's native handle for
            // SetForegroundWindow.
            Form owner = (Form)parent.TopLevelControl;
            owner.Capture = true;
            IntPtr capturedWindow = GetCapture();
            owner.Capture = false;
            SetForegroundWindow(capturedWindow);
        }

        public static void SetCaption(Form dialog, Form parent)
        {
            dialog.Text = parent.Text;
            parent.Text = "";
        }

        /// <summary>
        /// ResetCaption reverses SetCaption for the same two forms, so the calls must be paired.
        /// </summary>
        public static void ResetCaption(Form dialog, Form parent)
        {
            parent.Text = dialog.Text;
            dialog.Text = "";
        }
	}
}
