using System;
using System.Drawing;
using System.Windows.Forms;
using Matrox.CustomControls;

namespace Example
{
    /// <summary>
    /// A form with a click-through tool strip, an editable list under it and a flicker-free tree.
    /// Each committed edit and each button click is written to standard output.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form iForm = new Form { Text = "Custom controls", Width = 420, Height = 360 };

            ToolStripEx iStrip = new ToolStripEx { ClickThrough = true };
            iStrip.Items.Add("Refresh", null, (s, e) => Console.WriteLine("Tool strip: Refresh"));

            ListViewEdit iList = new ListViewEdit { Left = 10, Top = 40, Width = 380, Height = 120, View = View.Details, FullRowSelect = true };
            iList.Columns.Add("Setting", 150);
            iList.Columns.Add("Value", 200);
            // Rows as tall as the button that sits in one.
            iList.SmallImageList = new ImageList { ImageSize = new Size(1, 26) };

            // The button that is shown all the time goes first (see the README's notes on Mono).
            ListViewButtonItem iButton = new ListViewButtonItem(new[] { "Defaults", "" }, "Reset");
            iButton.Display = ListViewEditControlDisplayMode.Visible;
            iButton.Click += (s, e) => Console.WriteLine("Click: " + ((ListViewItem)s).Text);
            iList.AddItem(iButton);

            iList.AddItem(new ListViewTextBoxItem(new[] { "Gain", "1.5" }));

            ListViewComboBoxItem iMode = new ListViewComboBoxItem(new[] { "Mode", "Auto" });
            iMode.AddItem("Auto");
            iMode.AddItem("Manual");
            iList.AddItem(iMode);

            iList.LeaveEditMode += (s, e) =>
            {
                Console.WriteLine("LeaveEditMode: " + e.Item.Text + " = " + e.Text);
                e.CancelEdit = e.Text.Length == 0;
            };

            TreeViewFlickerFree iTree = new TreeViewFlickerFree { Left = 10, Top = 170, Width = 380, Height = 130 };
            TreeNode iRoot = iTree.Nodes.Add("Devices");
            iRoot.Nodes.Add("Camera 1");
            iRoot.Nodes.Add("Camera 2");
            iRoot.Expand();

            iForm.Controls.Add(iList);
            iForm.Controls.Add(iTree);
            iForm.Controls.Add(iStrip);
            Application.Run(iForm);
        }
    }
}
