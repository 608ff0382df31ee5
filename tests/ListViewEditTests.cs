/*
 * Drives ListViewEdit and its text box, combo box and button items through the protected handlers
 * that a user's input would reach, then checks cell text, editor text, editor position and the
 * LeaveEditMode events. Host puts the list on a shown form beside a second control. Each test
 * double-clicks, presses keys or clicks by calling OnMouseDoubleClick, OnKeyPress, OnKeyDown,
 * OnMouseClick or WndProc by reflection, then moves the focus away. Enter or Escape closes the
 * editor, and the commit or rollback is checked only after that focus change. Tests run one at a
 * time because each shows a window and moves the keyboard focus.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Matrox.CustomControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomControls.Tests
{
    /// <summary>
    /// A shown form hosting a ListViewEdit away from the form's top-left corner, with a second
    /// control that takes the focus so that the editor's Leave comes as it does for a user.
    /// </summary>
    sealed class Host : IDisposable
    {
        public readonly Form Form = new Form { Width = 500, Height = 300 };
        public readonly ListViewEdit List = new ListViewEdit { Left = 20, Top = 40, Width = 300, Height = 150, View = View.Details };
        /// <summary>
        /// Other takes the focus in Leave; at x 400 it lies right of the list, which ends at 320.
        /// </summary>
        public readonly Button Other = new Button { Left = 400, Top = 10 };

        public Host(params ListViewItem[] iItems)
        {
            // The column widths of 150 and 200 are the numbers that the dock and column tests
            // compute with.
            List.Columns.Add("Name", 150);
            List.Columns.Add("Value", 200);
            foreach (ListViewItem iItem in iItems) { List.AddItem(iItem); }
            Form.Controls.Add(List);
            Form.Controls.Add(Other);
            Form.Show();
            // Pumping after Show lets the first layout and paint messages run before a test reads
            // cell bounds.
            Pump();
        }

        /// <summary>
        /// Five rounds of DoEvents, so that messages posted while handling earlier ones, such as
        /// focus changes, are handled too.
        /// </summary>
        public static void Pump() { for (int i = 0; i < 5; i++) { Application.DoEvents(); } }

        /// <summary>
        /// Looks the protected method up on Control by name; Invoke dispatches virtually, so an
        /// override in the list or strip runs. Only one-argument methods fit.
        /// </summary>
        public static object Call(Control iControl, string iName, object iArg)
        {
            MethodInfo iMethod = typeof(Control).GetMethod(iName, BindingFlags.Instance | BindingFlags.NonPublic);
            object[] iArgs = { iArg };
            // For a by-reference parameter such as WndProc's Message, reflection writes the
            // updated value back into iArgs, which is why iArgs[0] is returned and not iArg.
            iMethod.Invoke(iControl, iArgs);
            Pump();
            return iArgs[0];
        }

        public static MouseEventArgs At(Rectangle iCell, int iClicks)
        {
            // The point sits 5 pixels across and 3 down inside the cell, so it is not on an edge:
            // a cell at (150, 20) gets (155, 23).
            return new MouseEventArgs(MouseButtons.Left, iClicks, iCell.Left + 5, iCell.Top + 3, 0);
        }

        public void DoubleClick(Rectangle iCell) { Call(List, "OnMouseDoubleClick", At(iCell, 2)); }

        /// <summary>
        /// Casting the key gives the character a key press carries: carriage return for Enter and
        /// the escape character for Escape.
        /// </summary>
        public static void Key(Control iEditor, Keys iKey) { Call(iEditor, "OnKeyPress", new KeyPressEventArgs((char)iKey)); }

        /// <summary>Moves the focus away, which raises the editor's Leave.</summary>
        public void Leave() { Other.Focus(); Pump(); }

        /// <summary>
        /// Disposing the form disposes its child controls too.
        /// </summary>
        public void Dispose() { Form.Dispose(); }
    }

    public class ListViewEditTests
    {
        /// <summary>
        /// Each call makes a new item whose value cell starts at "1.5".
        /// </summary>
        static ListViewTextBoxItem TextItem() { return new ListViewTextBoxItem(new[] { "Gain", "1.5" }); }

        [Fact]
        public void DoubleClickEditsTheValueCellAndLeavingCommitsIt()
        {
            ListViewTextBoxItem iItem = TextItem();
            using (Host iHost = new Host(iItem))
            {
                string iItemText = null, iListText = null;
                iItem.LeaveEditMode += (s, e) => iItemText = e.Text;
                iHost.List.LeaveEditMode += (s, e) => iListText = e.Text;
                // Read before the double-click; it serves both as the click point and as the
                // expected editor position.
                Rectangle iCell = iItem.SubItems[1].Bounds;

                iHost.DoubleClick(iCell);
                Control iEditor = iItem.Control;
                Assert.True(iEditor.Visible);
                Assert.True(iHost.List.Editing);
                Assert.Equal("1.5", iEditor.Text);
                // The editor sits 2 pixels right of the cell's left edge, level with its top.
                Assert.Equal(new Point(iCell.Left + 2, iCell.Top), iEditor.Location);

                iEditor.Text = "2.5";
                // Enter hides the editor, but the commit is checked only after the focus has
                // moved.
                Host.Key(iEditor, Keys.Enter);
                Assert.False(iEditor.Visible);
                iHost.Leave();

                // The committed text reaches the cell and both the item's and the list's
                // LeaveEditMode handlers.
                Assert.Equal("2.5", iItem.SubItems[1].Text);
                Assert.Equal("2.5", iItemText);
                Assert.Equal("2.5", iListText);
                Assert.False(iHost.List.Editing);
            }
        }

        [Fact]
        public void F2AndASlowSecondClickStartTheEdit()
        {
            ListViewTextBoxItem iItem = TextItem();
            using (Host iHost = new Host(iItem))
            {
                iItem.Selected = true;
                Host.Pump();
                // F2 goes through OnKeyDown rather than Key, since it has no character for
                // OnKeyPress.
                Host.Call(iHost.List, "OnKeyDown", new KeyEventArgs(Keys.F2));
                Assert.True(iItem.Control.Visible);
                Assert.Equal("1.5", iItem.Control.Text);

                Host.Key(iItem.Control, Keys.Enter);
                iHost.Leave();
                Assert.False(iItem.Control.Visible);

                // A quick second click is left to the double-click; one after 250 ms starts the edit.
                iItem.Selected = false;
                // Reselecting restarts the click timing, so the first click after it opens
                // nothing.
                iItem.Selected = true;
                Host.Pump();
                MouseEventArgs iClick = Host.At(iItem.SubItems[1].Bounds, 1);
                Host.Call(iHost.List, "OnMouseClick", iClick);
                Assert.False(iItem.Control.Visible);
                // 300 ms lies past the 250 ms limit, so the next click counts as a slow second
                // click.
                Thread.Sleep(300);
                Host.Call(iHost.List, "OnMouseClick", iClick);
                Assert.True(iItem.Control.Visible);
            }
        }

        [Fact]
        public void CancelEditAndEscapeRollBackTheCell()
        {
            ListViewTextBoxItem iItem = TextItem();
            using (Host iHost = new Host(iItem))
            {
                // The list-level handler vetoes empty text, which is one of the two rollback paths
                // below.
                iHost.List.LeaveEditMode += (s, e) => e.CancelEdit = e.Text.Length == 0;
                Action<string, Keys> iEdit = (iText, iKey) =>
                {
                    iHost.DoubleClick(iItem.SubItems[1].Bounds);
                    iItem.Control.Text = iText;
                    Host.Key(iItem.Control, iKey);
                    iHost.Leave();
                };

                // Empty text with Enter is vetoed by the handler, and "9" with Escape is dropped;
                // both must leave the cell and the editor at "1.5".
                foreach (Action iRolledBack in new Action[] { () => iEdit("", Keys.Enter), () => iEdit("9", Keys.Escape) })
                {
                    iRolledBack();
                    Assert.Equal("1.5", iItem.SubItems[1].Text);
                    Assert.Equal("1.5", iItem.Control.Text);
                }

                // One Escape drops one edit only.
                iEdit("9", Keys.Enter);
                Assert.Equal("9", iItem.SubItems[1].Text);
            }
        }

        [Fact]
        public void DoubleClickOutsideTheValueCellHidesEditorsAndStartsNoEdit()
        {
            ListViewTextBoxItem iItem = TextItem();
            ListViewComboBoxItem iCombo = new ListViewComboBoxItem(new[] { "Mode", "Auto" });
            using (Host iHost = new Host(iItem, iCombo))
            {
                // Column 0 of the combo row is its name cell, not its value cell.
                iHost.DoubleClick(iCombo.SubItems[0].Bounds);
                Assert.False(iHost.List.Editing);
                // x 10 lies in the first column (0 to 150), so this spot is not a value cell,
                // whatever row it hits.
                iHost.DoubleClick(new Rectangle(10, 120, 1, 1));
                Assert.False(iHost.List.Editing);

                // Shows the editor without starting an edit, to check that a stray double-click
                // hides it again.
                iItem.Show();
                Host.Pump();
                Assert.True(iItem.Control.Visible);
                iHost.DoubleClick(iItem.SubItems[0].Bounds);
                Assert.False(iItem.Control.Visible);
            }
        }

        [Fact]
        public void SubItemSetsTheCellAndTheTextBox()
        {
            ListViewTextBoxItem iItem = TextItem();
            // There is no Host here: SubItem works on an item that is not in any list.
            iItem.SubItem(1, "3");
            Assert.Equal("3", iItem.SubItems[1].Text);
            Assert.Equal("3", iItem.Control.Text);
            // Writing column 0 leaves the editor's text alone; only the value cell is mirrored
            // into it.
            iItem.SubItem(0, "Offset");
            Assert.Equal("3", iItem.Control.Text);
        }

        [Fact]
        public void PickingAComboBoxEntryWritesItAtOnceAndEscapeDropsIt()
        {
            ListViewComboBoxItem iItem = new ListViewComboBoxItem(new[] { "Mode", "Auto" });
            iItem.AddItem("Auto");
            iItem.AddItem("Manual");
            using (Host iHost = new Host(iItem))
            {
                ((ComboBox)iItem.Control).SelectedIndex = 1;
                // Picking an entry writes the cell at once, even with no edit running.
                Assert.Equal("Manual", iItem.SubItems[1].Text);
                Assert.Equal("Manual", iItem.SelectedItem);
                Assert.Equal(1, iItem.SelectedIndex);

                iHost.DoubleClick(iItem.SubItems[1].Bounds);
                ((ComboBox)iItem.Control).SelectedIndex = 0;
                // During an edit the pick also reaches the cell at once.
                Assert.Equal("Auto", iItem.SubItems[1].Text);
                Host.Key(iItem.Control, Keys.Escape);
                iHost.Leave();
                // Escape undoes the pick made during the edit and goes back to the value before
                // it, not to the item's initial "Auto".
                Assert.Equal("Manual", iItem.SubItems[1].Text);
                Assert.Equal("Manual", iItem.Control.Text);
            }
        }

        [Fact]
        public void ButtonItemIsShownAtItsCellAndRaisesClick()
        {
            ListViewButtonItem iItem = new ListViewButtonItem(new[] { "Reset", "" }, "Go");
            using (Host iHost = new Host(iItem))
            {
                Rectangle iCell = iItem.SubItems[1].Bounds;
                // A button item is visible before any edit has started.
                Assert.True(iItem.Control.Visible);
                Assert.Equal(new Point(iCell.Left + 2, iCell.Top), iItem.Control.Location);

                object iSender = null;
                iItem.Click += (s, e) => iSender = s;
                ((Button)iItem.Control).PerformClick();
                // The sender is the item itself, not the Button control.
                Assert.Same(iItem, iSender);

                // Leaving the button keeps the cell's value and the button's face.
                iItem.Control.Focus();
                Host.Pump();
                iHost.Leave();
                // The empty value cell and the "Go" face from the constructor both survive the
                // focus change.
                Assert.Equal("", iItem.SubItems[1].Text);
                Assert.Equal("Go", iItem.Control.Text);
            }
        }

        [Fact]
        public void DockStylesPlaceTheEditor()
        {
            ListViewTextBoxItem iFill = TextItem();
            ListViewTextBoxItem iFixed = TextItem();
            ListViewTextBoxItem iNone = TextItem();
            iFixed.Dock = ListViewEditControlDockStyle.Fixed;
            iNone.Dock = ListViewEditControlDockStyle.None;
            using (Host iHost = new Host(iFill, iFixed, iNone))
            {
                // The value cell runs from 150 to 350 in a list 300 wide: 200 - (152 + 200 - 300) - 2.
                Rectangle iCell = iFill.SubItems[1].Bounds;
                iFill.Show();
                Assert.Equal(new Point(iCell.Left + 2, iCell.Top), iFill.Control.Location);
                // A single-line text box keeps its own height.
                Assert.Equal(146, iFill.Control.Width);

                // Size is taken before Show; Fixed moves the editor to the cell but keeps this
                // size.
                Size iSize = iFixed.Control.Size;
                iFixed.Show();
                Assert.Equal(new Rectangle(new Point(iCell.Left + 2, iFixed.SubItems[1].Bounds.Top), iSize), iFixed.Control.Bounds);

                Rectangle iBounds = iNone.Control.Bounds;
                iNone.Show();
                // With None, Show changes neither the position nor the size.
                Assert.Equal(iBounds, iNone.Control.Bounds);
            }
        }

        [Fact]
        public void VisibleDisplayKeepsTheEditorShown()
        {
            ListViewTextBoxItem iItem = TextItem();
            iItem.Display = ListViewEditControlDisplayMode.Visible;
            using (Host iHost = new Host(iItem))
            {
                iItem.Show();
                iItem.Hide();
                // With the Visible display mode, Hide leaves the editor shown.
                Assert.True(iItem.Control.Visible);
            }
        }

        [Fact]
        public void EditorsFollowColumnWidthSizeAndScroll()
        {
            ListViewButtonItem iItem = new ListViewButtonItem(new[] { "Reset", "" }, "Go");
            using (Host iHost = new Host(iItem))
            {
                // Widening the first column to 210 moves the value cell to 210 and the editor to
                // 212.
                iHost.List.Columns[0].Width = 210;
                Host.Pump();
                Assert.Equal(212, iItem.Control.Left);

                // The editor is pushed away by hand each time, so the next assert shows that the
                // list event put it back.
                iItem.Control.Left = 0;
                iHost.List.Width = 320;
                Host.Pump();
                Assert.Equal(212, iItem.Control.Left);

                iItem.Control.Left = 0;
                // A scroll message sent straight to WndProc must reposition the editor as well.
                Host.Call(iHost.List, "WndProc", Message.Create(iHost.List.Handle, 0x115, IntPtr.Zero, IntPtr.Zero));
                Assert.Equal(212, iItem.Control.Left);
            }
        }

        [Fact]
        public void OnlyTwoColumnItemsAreAccepted()
        {
            // One string and three strings both throw; items take exactly two, a name and a value.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ListViewTextBoxItem(new[] { "Gain" }));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ListViewTextBoxItem(new[] { "Gain", "1", "2" }));
        }
    }
}
