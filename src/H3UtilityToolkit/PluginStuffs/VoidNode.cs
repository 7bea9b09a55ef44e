using System;
using System.Windows.Forms;
using System.Extended;

namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// Display-only node for Size bytes of padding. It neither reads nor writes anything.
    /// </summary>
    public class VoidNode : BaseNode
    {
        private Label __label1__;
        private ExTextBox __textBox1__;
        private Label __label2__;

        public Label Label1
        {
            get { return __label1__; }
            set { __label1__ = value; }
        }
        public ExTextBox TextBox1
        {
            get { return __textBox1__; }
            set { __textBox1__ = value; }
        }
        public Label Label2
        {
            get { return __label2__; }
            set { __label2__ = value; }
        }

        /// <summary>
        /// Creates a VoidNode prototype
        /// This is a read only node, so it doesn't really need any finishing touches, due to it's read only essence
        /// </summary>
        /// <param name="Parent">Refers to the parent struct that owns this Node</param>
        /// <param name="Name">Refers to the name of this Node</param>
        /// <param name="Offset">The number of bytes from the beginning of the parent Node to this Node</param>
        /// <param name="Size">The size of this VoidNode in bytes</param>
        public VoidNode(PluginManager Manager, StructNode Parent, string Name, Int32 Offset, int Size, bool Visible)
        {
            this.Manager = Manager;
            this.Parent = Parent;
            this.NodeType = NodeType.Void;
            this.Name = Name == null ? string.Empty : Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Visible = Visible;
            this.OnDisplay = false;
            this.FinishingTouchesApplied = false;

            this.ControlCount = 3;
        }

        public override void ParseForViewing(Control[] collection, ref Int32 cIndex, Int32 xpos, ref Int32 ypos)
        {
            //This is a read only node, so it doesn't really need any finishing touches, due to it's read only essence

            //Create a label to say what type of object this is 
            if (this.Label1 == null) this.Label1 = new Label();
            this.Label1.Text = this.NodeType.ToString();
            this.Label1.Left = xpos;
            this.Label1.Top = ypos;
            this.Label1.Size = this.Label1.PreferredSize;
            collection[cIndex++] = this.Label1;
            xpos += PluginManager.BoxUsersStart;
            ypos -= 3;

            //Create the textbox
            if (this.TextBox1 == null) this.TextBox1 = new ExTextBox();
            // Disabled and never filled, so it only shows the field's place and byte size.
            this.TextBox1.Enabled = false;
            this.TextBox1.Left = xpos;
            this.TextBox1.Top = ypos;
            collection[cIndex++] = this.TextBox1;
            xpos += this.TextBox1.Width + 2;
            ypos += 3;

            //create the second label
            if (this.Label2 == null) this.Label2 = new Label();
            // Example: a name of "pad" with Size 16 shows "pad(16B)".
            this.Label2.Text = string.Format("{0}({1}B)", Name, Size);
            this.Label2.Left = xpos;
            this.Label2.Top = ypos;
            this.Label2.Size = this.Label2.PreferredSize;
            collection[cIndex++] = this.Label2;
            ypos += this.TextBox1.Height + 6;

            //done
            this.OnDisplay = true;
        }
    }
}
