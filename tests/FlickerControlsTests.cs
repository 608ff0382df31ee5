/*
 * Checks that the flicker-free control wrappers and ToolStripEx come up double buffered, and that
 * the tree view keeps nodes added before its window exists. It also checks that turning on
 * click-through leaves the strip's answer to a mouse message the same as a plain ToolStrip's. The
 * protected members are reached by reflection: DoubleBuffered directly here, and WndProc through
 * Host.Call from the list-view tests.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Matrox.CustomControls;
using Xunit;

namespace CustomControls.Tests
{
    public class FlickerControlsTests
    {
        /// <summary>
        /// Reads the protected Control.DoubleBuffered property, which a test can't reach otherwise.
        /// </summary>
        static bool DoubleBuffered(Control iControl)
        {
            PropertyInfo iProperty = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)iProperty.GetValue(iControl);
        }

        [Fact]
        public void ControlsComeUpDoubleBuffered()
        {
            Control[] iControls =
            {
                new ButtonFlickerFree(), new CheckBoxFlickerFree(), new ComboBoxFlickerFree(),
                new SplitContainerFlickerFree(), new StatusStripFlickerFree(), new PictureBoxFlickerFree(),
                new TableLayoutPanelFlickerFree(), new PanelFlickerFree(), new GroupBoxFlickerFree(),
                new LabelFlickerFree(), new ListViewFlickerFree(), new TabPageFlickerFree(), new ToolStripEx()
            };
            foreach (Control iControl in iControls)
            {
                // The type name is the failure message, so a failing run names the control that is
                // not double buffered.
                Assert.True(DoubleBuffered(iControl), iControl.GetType().Name);
            }
            // Mono's TextBoxBase ignores DoubleBuffered, so there the text box reads false.
            Assert.Equal(Type.GetType("Mono.Runtime") == null, DoubleBuffered(new TextBoxFlickerFree()));
        }

        [Fact]
        public void TreeViewGetsItsHandleWithItsNodes()
        {
            TreeViewFlickerFree iTree = new TreeViewFlickerFree();
            iTree.Nodes.Add("Root").Nodes.Add("Child");
            bool iCreated = false;
            // HandleCreated fires only once the form is shown and its messages are pumped.
            iTree.HandleCreated += (s, e) => iCreated = true;
            using (Form iForm = new Form())
            {
                iForm.Controls.Add(iTree);
                iForm.Show();
                Host.Pump();
                Assert.True(iCreated);
                // The child added before the handle existed must still be there afterwards.
                Assert.Equal("Child", iTree.Nodes[0].Nodes[0].Text);
            }
        }

        [Fact]
        public void ClickThroughLeavesAnAnswerOtherThanActivateAndEat()
        {
            using (ToolStrip iPlain = new ToolStrip())
            using (ToolStripEx iStrip = new ToolStripEx { ClickThrough = true })
            {
                // Reading Handle inside Answer creates each strip's window before the message is
                // sent to it.
                IntPtr iAnswer = Answer(iStrip);
                Assert.Equal(Answer(iPlain), iAnswer);
                // Matching the plain strip is not enough on its own: the answer must also differ
                // from 2, which the test name calls activate-and-eat.
                Assert.NotEqual((IntPtr)2, iAnswer);
            }
        }

        static IntPtr Answer(ToolStrip iStrip)
        {
            // The message carries the strip's own handle as wParam and zero as lParam.
            Message iMessage = Message.Create(iStrip.Handle, 0x0021, iStrip.Handle, IntPtr.Zero);
            // Host.Call hands back the argument array's element, so the Result that WndProc writes
            // into the by-reference Message comes back here.
            return ((Message)Host.Call(iStrip, "WndProc", iMessage)).Result;
        }
    }
}
