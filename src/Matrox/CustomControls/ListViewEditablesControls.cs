using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Drawing;
using System.Windows.Forms;

namespace Matrox.CustomControls
{
    public enum ListViewEditControlDisplayMode
    {
        None, PopUp, Visible
    }

    public enum ListViewEditControlDockStyle
    {
        None, Fill, Fixed
    }

    /// <summary>
    /// An item with exactly two columns whose second column can be edited in place by a child
    /// control placed over that cell. The item always reads and writes the value in SubItems[1].
    /// </summary>
    public class ListViewEditableItem : ListViewItem
    {
        public Control Control { get; private set; }

        public event EventHandler<ListViewEditEvent> LeaveEditMode;

        public ListViewEditControlDockStyle Dock { get; set; }
        public ListViewEditControlDisplayMode Display { get; set; }

        private bool _CancelEdit;

        private string _OldValue;

        private Size _DefaultSize = new Size(0, 0);

        public ListViewEditableItem(String[] Items) : base(Items)
        {
            _CancelEdit = false;
            Dock = ListViewEditControlDockStyle.Fill;
            Display = ListViewEditControlDisplayMode.PopUp;
            // This check runs after the base constructor has already stored the strings. Any count
            // other than two is refused, because the subclasses and Redraw index SubItems[1].
            if (Items.Length != 2)
            {
                throw new ArgumentOutOfRangeException("Items", "Only two column ListView Items are supported");
            }
        }

        /// <summary>
        /// Tag points back to this item so the key handler can find the owner from the control
        /// alone. The control starts hidden until Show is called.
        /// </summary>
        protected void AddControl(Control iEditControl)
        {
            Control = iEditControl;
            Control.Visible = false;
            Control.Tag = this;
            Control.KeyPress += new KeyPressEventHandler(EditControl_KeyPress);
            Control.Enter += new EventHandler(EditControl_Enter);
            Control.Leave += new EventHandler(EditControl_Leave);
        }

        /// <summary>
        /// The value that the control holds, which the leave commits to the cell and rolls back.
        /// </summary>
        protected virtual string ControlValue
        {
            get { return Control.Text; }
            set { Control.Text = value; }
        }

        /// <summary>
        /// Entering the control keeps the cell's text, which Escape and CancelEdit go back to, as a
        /// combo box pick writes the cell before the leave.
        /// </summary>
        private void EditControl_Enter(object sender, EventArgs e)
        {
            _OldValue = SubItems[1].Text;
        }

        /// <summary>
        /// Leaving the control commits the edit. The cell is updated before the event is raised, so
        /// handlers see the new text and can set CancelEdit to roll both the cell and the control
        /// back to the value the cell had when the control was entered.
        /// </summary>
        private void EditControl_Leave(object sender, EventArgs e)
        {
            if (!_CancelEdit)
            {
                SubItems[1].Text = ControlValue;

                ListViewEditEvent iEvent = new ListViewEditEvent() { Text = ControlValue, Item = this, SubItem = SubItems[1] };
                if (LeaveEditMode != null)
                {
                    LeaveEditMode.Invoke(this, iEvent);
                }

                if (iEvent.CancelEdit)
                {
                    SubItems[1].Text = _OldValue;
                    ControlValue = _OldValue;
                }
            }
            else
            {
                // Escape was pressed, so the cell and the control go back to the cell's text from
                // when the control was entered, and the edit is dropped.
                SubItems[1].Text = _OldValue;
                ControlValue = _OldValue;
            }

            Hide();
            // The cancel flag is cleared after every leave, so one Escape affects only a single
            // edit.
            _CancelEdit = false;
        }

        /// <summary>
        /// Enter and Escape only hide the control and set the flag. The commit or rollback itself
        /// happens in EditControl_Leave. Handled is set so the key is not passed on to the control.
        /// </summary>
        private void EditControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            Control iEditControl = sender as Control;

            ListViewEditableItem iItem = iEditControl.Tag as ListViewEditableItem;

            switch ((Keys)e.KeyChar)
            {
                case Keys.Return:
                    _CancelEdit = false;
                    if (iItem == null) { iEditControl.Hide(); }
                    else { iItem.Hide(); }
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    _CancelEdit = true;
                    if (iItem == null) { iEditControl.Hide(); }
                    else { iItem.Hide(); }
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the control over the value cell. Cell bounds are relative to the list, and so are
        /// the control's, since the control is a child of the list. Any
        /// exception, such as an item not yet in a list, is swallowed, so nothing is repositioned.
        /// </summary>
        public void Redraw()
        {
            try
            {
                ListView parentListView = ListView;
                ListViewSubItem subItem = SubItems[1];

                // The control's first size is captured only once; a 0x0 size means it has not been
                // captured yet.
                if (_DefaultSize.Width == 0 && _DefaultSize.Height == 0) { _DefaultSize = Control.Size; }

                if (Dock == ListViewEditControlDockStyle.Fill)
                {
                    int iLeft = subItem.Bounds.Left + 2;

                    int newWidth = subItem.Bounds.Width;
                    // The width is trimmed so the control never goes past the list's right edge.
                    // For example, with the list's Width 200, a cell at Left 150 and Width 100
                    // gives iLeft 152; 152+100=252 is over by 52, so the width becomes
                    // 100-52-2=46.
                    if (iLeft + newWidth > parentListView.Width)
                    {
                        // resize column width
                        newWidth -= (iLeft + newWidth) - parentListView.Width;
                        newWidth -= 2;
                    }

                    Control.SetBounds(iLeft, subItem.Bounds.Top, newWidth, subItem.Bounds.Height);
                }
                else if (Dock == ListViewEditControlDockStyle.Fixed)
                {
                    int iLeft = subItem.Bounds.Left + 2;

                    // Fixed keeps the control's own size and only moves it to the cell's top-left
                    // corner.
                    Control.SetBounds(iLeft, subItem.Bounds.Top, Control.Width, Control.Height);
                }
            }
            catch (Exception)
            { }
        }

        public virtual void Show()
        {
            Redraw();
            Control.Show();
            Control.Focus();
        }

        /// <summary>
        /// In Visible mode the control stays on screen all the time, so Hide does nothing.
        /// </summary>
        public virtual void Hide()
        {
            if (Display == ListViewEditControlDisplayMode.PopUp)
            {
                Control.Hide();
            }
        }
    }

    // Class:    ListViewEditEvent
    // Function: The class specifies the event parameters
    //           for the ListViewEditableItemEvent
    public class ListViewEditEvent : EventArgs
    {
        public ListViewEditEvent()
        {
            CancelEdit = false;
            Text = string.Empty;
            Item = null;
            SubItem = null;
        }

        // Property: CancelEdit
        // Purpose:  Keeps track if the user wants to cancel editing
        //           in the handler for ListViewEditableItemEvent
        // Type:     Boolean
        public bool CancelEdit { get; set; }

        // Property: Text
        // Purpose:  Holds the text entered in the edit control
        // Type:     String
        public string Text { get; set; }

        // Property: Item
        // Purpose:  Keeps track of which Item is sending the event
        public ListViewItem Item { get; set; }

        // Property: SubItem
        // Purpose:  Keeps track of which SubItem is sending the event
        public ListViewItem.ListViewSubItem SubItem { get; set; }
    }

    // Class:    ListViewTextBoxEvent
    // Function: The class specifies the event parameters
    //           for the ListViewEditableItemEvent
    public class ListViewTextBoxEvent : EventArgs
    {
        public ListViewTextBoxEvent()
        {
            CancelEdit = false;
            Text = string.Empty;
            Item = null;
            SubItem = null;
        }

        // Property: CancelEdit
        // Purpose:  Keeps track if the user wants to cancel editing
        //           in the handler for ListViewEditableItemEvent
        // Type:     Boolean
        public bool CancelEdit { get; set; }
        
        // Property: Text
        // Purpose:  Holds the text entered in the edit control
        // Type:     String
        public string Text { get; set; }

        // Property: Item
        // Purpose:  Keeps track of which Item is sending the event
        public ListViewItem Item { get; set; }

        // Property: SubItem
        // Purpose:  Keeps track of which SubItem is sending the event
        public ListViewItem.ListViewSubItem SubItem { get; set; }
    }

    /// <summary>
    /// A text box editor whose text starts out as the second column's value.
    /// </summary>
    public class ListViewTextBoxItem : ListViewEditableItem
    {
        private TextBox _TextBox;

        public ListViewTextBoxItem(String[] Items) : base(Items)
        {
            _TextBox = new TextBox();
            _TextBox.BorderStyle = BorderStyle.FixedSingle;
            _TextBox.Text = Items[1];
            AddControl(_TextBox);
        }

        /// <summary>
        /// Updates the cell, and the text box too when the cell is the value cell, so they stay the
        /// same.
        /// </summary>
        public void SubItem(int iSubItem, string iText)
        {
            SubItems[iSubItem].Text = iText;
            if (iSubItem == 1) { _TextBox.Text = iText; }
        }
    }

    public class ListViewButtonItemEvent : EventArgs
    {
        public ListViewItem Sender;
    }

    /// <summary>
    /// A button editor. It is made visible right after AddControl, so by default it is shown
    /// without entering edit mode.
    /// </summary>
    public class ListViewButtonItem : ListViewEditableItem
    {
        private Button _Button;

        public ListViewButtonItem(String[] Items, String ButtonFaceText)
            : base(Items)
        {
            _Button = new Button();
            _Button.Text = ButtonFaceText;
            _Button.AutoSize = true;

            AddControl(_Button);
            _Button.Visible = true;

            _Button.Click += new EventHandler(_Button_Click);
            _Button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        /// <summary>
        /// The button's text is its face and not a value, so the leave keeps the cell's own text.
        /// </summary>
        protected override string ControlValue
        {
            get { return SubItems[1].Text; }
            set { }
        }

        void _Button_Click(object sender, EventArgs e)
        {
            if (Click != null)
            {
                Click.Invoke(this, e);
            }
        }

        public event EventHandler Click;
    }

    public class ListViewComboBoxItemEvent : EventArgs
    {
        public ListViewItem Sender { get; set; }
        public int SelectedIndex { get; set; }
        public string SelectedValue { get; set; }
    }

    public class ListViewComboBoxItem : ListViewEditableItem
    {
        private ComboBox _ComboBox;

        public string SelectedItem { get; set; }

        public int SelectedIndex { get; set; }

        public ListViewComboBoxItem(String[] Items) : base(Items)
        {
            _ComboBox = new ComboBox();
            _ComboBox.Text = Items[1];

            AddControl(_ComboBox);

            _ComboBox.SelectedIndexChanged += new EventHandler(_ComboBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Picking an entry writes it to the cell right away, without waiting for the leave commit.
        /// </summary>
        void _ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string iSelectedItemString = (sender as ComboBox).SelectedItem as string;
            SubItems[1].Text = iSelectedItemString;
            SelectedItem = iSelectedItemString;
            SelectedIndex = (sender as ComboBox).SelectedIndex;
        }

        public void AddItem(string Item)
        {
            _ComboBox.Items.Add(Item);
        }
    }

    /// <summary>
    /// A list view that places and shows the edit control of each editable item. Items must be
    /// added through AddItem for their controls to be hosted.
    /// </summary>
    public class ListViewEdit : ListViewFlickerFree
    {
        private bool _Editing;

        private Stopwatch _StopWatch = Stopwatch.StartNew();

        private ListViewItem _EditedItem;

        private ListViewItem.ListViewSubItem _EditedSubitem;

        public ListViewEdit()
        {
            MouseDoubleClick += new MouseEventHandler(ListViewEdit_MouseDoubleClick);
            MouseClick += new MouseEventHandler(ListViewEdit_MouseClick);
            KeyDown += new KeyEventHandler(ListViewEdit_KeyDown);
            ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ListViewEdit_ItemSelectionChanged);
            ColumnWidthChanged += new ColumnWidthChangedEventHandler(ListViewEdit_ColumnWidthChanged);
            ClientSizeChanged += new EventHandler(ListViewEdit_ClientSizeChanged);

            Editing = false;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Controls already marked visible, such as buttons, are positioned now, because cell
            // bounds only make sense once the control exists.
            foreach (ListViewItem iItem in Items)
            {
                if (iItem is ListViewEditableItem)
                {
                    ListViewEditableItem iEditable = iItem as ListViewEditableItem;
                    if (iEditable.Control.Visible)
                    {
                        iEditable.Show();
                    }
                }
            }
        }

        // Function: AddItem
        // Pupose:   Insert an item into the listview and add it's edit control as needed
        public void AddItem(ListViewItem Item)
        {
            ListViewEditableItem iEditItem = null;
            if (Item is ListViewEditableItem)
            {
                iEditItem = Item as ListViewEditableItem;
                // The edit control becomes a child of the list view, which is why Redraw places
                // it in the list's own coordinates, as the cell bounds are.
                Controls.Add(iEditItem.Control);
                iEditItem.LeaveEditMode +=new EventHandler<ListViewEditEvent>(ListViewEditableItem_LeaveEditMode);
            }

            Items.Add(Item);
        }

        void ListViewEditableItem_LeaveEditMode(object sender, ListViewEditEvent e)
        {
            if (LeaveEditMode != null) 
            { 
                LeaveEditMode(this, e); 
            }
            Editing = false;
        }

        // Event:    LeaveEditMode
        // Purpose:  Raised when the user leaved the edit control
        public event EventHandler<ListViewEditEvent> LeaveEditMode;

        // Property: Editing
        // Purpose:  Tells if the ListView is currently in Edit Mode
        // Type:     Boolean
        public bool Editing
        {
            get { return _Editing; }
            private set { _Editing = value; }
        }

        /// <summary>
        /// F2 reuses the double-click path by faking a click at the top-left of the cell.
        /// </summary>
        private void BeginEditListViewItem(ListViewItem Item, int SubItemIndex)
        {
            Point iPoint = Item.SubItems[SubItemIndex].Bounds.Location;

            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 2, iPoint.X, iPoint.Y, 0);
            ListViewEdit_MouseDoubleClick(this, e);
        }

        private void RedrawEditControls()
        {
            foreach (ListViewItem iItem in Items)
            {
                if (iItem is ListViewEditableItem)
                {
                    (iItem as ListViewEditableItem).Redraw();
                }
            }
        }

        protected override void WndProc(ref Message Message)
        {
            base.WndProc(ref Message);

            // Scrolling moves the cells but not the child controls, so every control is moved
            // again after the scroll message has been handled.
            if (Message.Msg == NativeConstants.WM_HSCROLL || Message.Msg == NativeConstants.WM_VSCROLL)
            {
                RedrawEditControls();
            }
        }

        void ListViewEdit_ClientSizeChanged(object sender, EventArgs e) { RedrawEditControls(); }
        
        void ListViewEdit_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) { RedrawEditControls(); }

        void ListViewEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (SelectedItems.Count == 0) { return; }

            switch (e.KeyCode)
            {
                case Keys.F2:
                    BeginEditListViewItem(SelectedItems[0], 1);
                    break;
                default:
                    break;
            }
        }

        void ListViewEdit_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // If a single click on an item selects it then record the item
            // and reset a timer (used to check if the second click of a double click event
            // comes later than 250ms later, which may be deemed legitimate by the system) for
            // a possible mouse-click event (see the ListViewEdit_MouseClick function).
            if (e.IsSelected && e.Item != null)
            {
                _EditedItem = e.Item;
                _StopWatch.Restart();
            }
        }

        /// <summary>
        /// A second single click on an item that is already selected, more than 250 ms after it was
        /// selected, starts an edit, so a slow double click still works as "click to edit".
        /// </summary>
        void ListViewEdit_MouseClick(object sender, MouseEventArgs e)
        {
            ListViewItem iItem = GetItemAt(e.X, e.Y);
            if (iItem == null) { return; }

            if (iItem.Selected && _EditedItem == iItem && _StopWatch.ElapsedMilliseconds > 250)
            {
                ListViewEdit_MouseDoubleClick(sender, e);
            }
        }

        void ListViewEdit_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListViewItem iItem = GetItemAt(e.X, e.Y);

            // The edit state is reset; Editing is set only once an editor is shown below.
            _EditedItem = null;
            _EditedSubitem = null;

            if (iItem == null) { return; }
            ListViewItem.ListViewSubItem iSubitem = iItem.GetSubItemAt(e.X, e.Y);

            int iSubItemIndex = iItem.SubItems.IndexOf(iSubitem);

            // A click outside the value column hides every pop-up editor and ends without starting
            // an edit.
            if (iSubItemIndex != 1)
            {
                // First Column Hide any controls
                foreach (ListViewItem iLVItem in Items)
                {
                    if (iLVItem is ListViewEditableItem)
                    {
                        (iLVItem as ListViewEditableItem).Hide();
                    }
                }

                return;
            }

            _EditedItem = iItem;
            _EditedSubitem = iSubitem;

            if (iItem is ListViewEditableItem)
            {
                (iItem as ListViewEditableItem).Show();
                Editing = true;
            }
        }
    }

    // Class:       NativeConstants
    // Function:    The class specifies the native window messages
    // References:  You can get window messages from:
    //              http://msdn.microsoft.com/library/en-us/winui/winui/windowsuserinterface/windowing/windowreference/windowmessages/windowmessagesreference.asp
    internal sealed class NativeConstants
    {
        internal const uint WM_MOUSEACTIVATE = 0x0021;
        internal const uint WM_HSCROLL = 0x0114;
        internal const uint WM_VSCROLL = 0x115;

        internal const uint MA_ACTIVATE = 1;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_NOACTIVATE = 3;
        internal const uint MA_NOACTIVATEANDEAT = 4;

        internal const uint LVM_FIRST = 0x1000; 
        internal const uint LVM_INSERTITEMA = (LVM_FIRST + 7); 
        internal const uint LVM_INSERTITEMW = (LVM_FIRST + 77);
        internal const uint LVM_DELETEITEM = (LVM_FIRST + 8);

        // private constructor to hide the implicit public one
        private NativeConstants() { }
    }
}
