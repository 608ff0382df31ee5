/*
 * Gives WinForms controls double buffering from the start, so they repaint without flicker. Most
 * set DoubleBuffered in their constructor. The tree view instead turns on the native control's own
 * double-buffer style once its handle exists. The tool strip can also let the click that activates
 * an inactive window reach its items.
 */
#region Using directives
using System;
using System.Windows.Forms;
#endregion

namespace Matrox.CustomControls
{
    public class ButtonFlickerFree : Button { public ButtonFlickerFree() { DoubleBuffered = true; } }
    public class CheckBoxFlickerFree : CheckBox { public CheckBoxFlickerFree() { DoubleBuffered = true; } }
    public class ComboBoxFlickerFree : ComboBox { public ComboBoxFlickerFree() { DoubleBuffered = true; } }
    public class SplitContainerFlickerFree : SplitContainer { public SplitContainerFlickerFree() { DoubleBuffered = true; } }
    public class StatusStripFlickerFree : StatusStrip { public StatusStripFlickerFree() { DoubleBuffered = true; } }
    public class PictureBoxFlickerFree : PictureBox { public PictureBoxFlickerFree() { DoubleBuffered = true; } }
    
    public class TableLayoutPanelFlickerFree : TableLayoutPanel { public TableLayoutPanelFlickerFree() { DoubleBuffered = true; } }
    public class PanelFlickerFree : Panel { public PanelFlickerFree() { DoubleBuffered = true; } }
    public class GroupBoxFlickerFree : GroupBox { public GroupBoxFlickerFree() { DoubleBuffered = true; } }

    public class TextBoxFlickerFree : TextBox { public TextBoxFlickerFree() { DoubleBuffered = true; } }
    public class LabelFlickerFree : Label { public LabelFlickerFree() { DoubleBuffered = true; } }
    public class ListViewFlickerFree : ListView { public ListViewFlickerFree() { DoubleBuffered = true; } }
    public class TreeViewFlickerFree : TreeView
    {
        const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
        const int TVM_GETEXTENDEDSTYLE = 0x1100 + 45;
        const int TVS_EX_DOUBLEBUFFER = 0x0004;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        public TreeViewFlickerFree() { }
        /// <summary>
        /// The style belongs to the native window, so it is set here; if the handle is recreated,
        /// this runs again.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The wParam is a mask and the lParam the new bits, so passing the flag as both sets
            // only that style and leaves other extended styles as they were.
            SendMessage(this.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
            base.OnHandleCreated(e);
        }
    }

    public class TabPageFlickerFree : TabPage { public TabPageFlickerFree() { DoubleBuffered = true; } }
    public class ToolStripEx : ToolStrip
    {
        /// <summary>
        /// False by default, so the stock activation behavior is kept unless a caller opts in.
        /// </summary>
        bool clickThrough;

        public ToolStripEx() { DoubleBuffered = true; }
        public bool ClickThrough
        {
            get { return clickThrough; }
            set { clickThrough = value; }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base call runs first so m.Result holds the default answer; when that answer
            // would activate and discard the click, it becomes activate only, so the click is
            // kept.
            if (clickThrough && m.Msg == NativeConstants.WM_MOUSEACTIVATE && m.Result == (IntPtr)NativeConstants.MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)NativeConstants.MA_ACTIVATE;
        }
    }
}
