/*
 * Shows a tall panel of child controls inside a fixed-height control, scrolling by moving the
 * panel rather than by built-in autoscroll. Added controls go into the inner panel, which is then
 * sized to its preferred height. UpdateScrollBar sets the scroll range from that height against
 * the control's height. Scroll events and each range update shift the panel's Top to the negative
 * scrollbar value.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace H3UtilityToolkit.PluginStuffs
{
    public class MetaEditorPanel : UserControl
    {
        /// <summary>
        /// Width left for content: each resize sets the panel to the control width minus the
        /// scrollbar.
        /// </summary>
        public int EditorWidth
        {
            get
            {
                return panel1.Width;
            }
        }
        public Color EditorBackColor
        {
            get
            {
                return panel1.BackColor;
            }
            set
            {
                panel1.BackColor = value;
                BackColor = value;
            }
        }

        public event EventHandler OnResizeHandler;

        private IContainer components = null;
        private VScrollBar vScrollBar1;
        private Panel panel1;

        public MetaEditorPanel()
        {
            InitializeComponent();
            vScrollBar1.SmallChange = 5;
        }

        public void AddControlRange(Control[] controls)
        {
            panel1.Controls.AddRange(controls);
            // The panel grows to fit its children, and the scrollbar range is measured against
            // that height.
            panel1.Height = panel1.PreferredSize.Height;
            UpdateScrollBar();
        }
        public void ClearControls()
        {

            panel1.Controls.Clear();
            vScrollBar1.Value = 0;
            vScrollBar1.Enabled = false;
        }
        private void UpdateScrollBar()
        {
            // Scrolling is needed only when the panel is taller than the control. With Height 300
            // and panel height 280, the bar is disabled and returns to the top.
            if (panel1.Controls.Count == 0 || panel1.Height - Height <= 0)
            {
                vScrollBar1.Enabled = false;
                vScrollBar1.Value = 0;
                vScrollBar1.LargeChange = 0;
                vScrollBar1.Maximum = 100;
            }
            else
            {
                vScrollBar1.Enabled = true;
                // When the thumb was at the bottom, it stays pinned there after a size change. For
                // example, Height 300 and panel height 500 give a value of 200. The value is set
                // after Maximum, because it may be larger than the old Maximum.
                bool valueWasMax = ValueIsMax();
                vScrollBar1.Maximum = panel1.Height;
                vScrollBar1.LargeChange = Height;
                if (valueWasMax)
                    SetValueToNewMax(Height, panel1.Height);
            }
            // Applying the value here keeps the panel's position in step when the range or value
            // changes without a user scroll.
            ScrollEventArgs e = new ScrollEventArgs(ScrollEventType.ThumbPosition, vScrollBar1.Value);
            vScrollBar1_Scroll(null, e);
        }
        private bool ValueIsMax()
        {
            return vScrollBar1.Value + vScrollBar1.LargeChange >= vScrollBar1.Maximum;
        }
        private void SetValueToNewMax(int newLargeChange, int newMax)
        {
            vScrollBar1.Value = (newMax - newLargeChange);
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // A value of 50 puts the panel's top at -50, so content from 50 pixels down shows at
            // the top edge.
            panel1.Top = -e.NewValue;
        }

        private void MetaEditorPanel_Resize(object sender, EventArgs e)
        {
            panel1.Width = Width - vScrollBar1.Width;
            // Subscribers get the panel as sender after its width is updated but before the scroll
            // range is recomputed.
            if (this.OnResizeHandler != null)
                this.OnResizeHandler(panel1, EventArgs.Empty);
            UpdateScrollBar();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            vScrollBar1 = new VScrollBar();
            panel1 = new Panel();
            SuspendLayout();
            // 
            // vScrollBar1
            // 
            vScrollBar1.Dock = DockStyle.Right;
            vScrollBar1.Enabled = false;
            vScrollBar1.Location = new Point(418, 0);
            vScrollBar1.Name = "vScrollBar1";
            vScrollBar1.Size = new Size(17, 324);
            vScrollBar1.TabIndex = 0;
            vScrollBar1.Scroll += new ScrollEventHandler(vScrollBar1_Scroll);
            // 
            // panel1
            // 
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(418, 324);
            panel1.TabIndex = 1;
            // 
            // MetaEditorPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.SlateGray;
            Controls.Add(panel1);
            Controls.Add(vScrollBar1);
            Name = "MetaEditorPanel";
            Size = new Size(435, 324);
            Resize += new EventHandler(MetaEditorPanel_Resize);
            ResumeLayout(false);
        }
    }
}
