using System;
using System.Text;
using System.Windows.Forms;
using System.Extended;

namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// Plugin node for a fixed-size text field, ASCII or UTF-16 LE, of Size bytes.
    /// </summary>
    public class StringNode : BaseNode
    {
        private string __text__;
        private Encoding __encoding__;
        private Label __label1__;
        private ExTextBox __textBox1__;
        private Label __label2__;

        public string Text
        {
            get { return __text__; }
            set { __text__ = value; }
        }
        public Encoding Encoding
        {
            get { return __encoding__; }
            set { __encoding__ = value; }
        }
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
        /// Creates a StringNode prototype
        /// StringNode's that are currently visible and/or should be visible should always have FinishingTouches applied
        /// </summary>
        /// <param name="Parent">Refers to the parent struct that owns this Node</param>
        /// <param name="Encoder">Determines the encoding: 0 for ASCII, 1 for Unicode</param>
        /// <param name="Name">Refers to the name of this Node</param>
        /// <param name="Offset">The number of bytes from the beginning of the parent Node to this Node</param>
        /// <param name="Size">Cstring size in bytes | If Encoding == Unicode, then this will need to be divided by 2 (hence sizeof(wchar) == 2 bytes)</param>
        public StringNode(PluginManager Manager, StructNode Parent, byte Encoder, string Name, int Offset, int Size, bool Visible)
        {
            this.Manager = Manager;
            this.Parent = Parent;
            this.NodeType = NodeType.String;
            // Any other Encoder value leaves Encoding null, so Read and Write would then fail.
            switch (Encoder)
            {
                case 0:
                    this.Encoding = Encoding.ASCII;
                    break;
                case 1:
                    this.Encoding = Encoding.Unicode;
                    break;
            }
            this.Name = Name == null ? string.Empty : Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Visible = Visible;
            this.OnDisplay = false;
            this.FinishingTouchesApplied = false;

            this.ControlCount = 3;
        }

        public override void Read(BitReader br, int seekOffset)
        {
            br.BaseStream.Position = seekOffset + this.Offset;
            // Size is a byte count for both encodings.
            this.Text = br.ReadCString(this.Size, this.Encoding);

            //parse for viewing if have to
            if (this.OnDisplay)
                this.RefreshDisplay();
        }

        public override void Write(BitWriter bw, int seekOffset)
        {
            bw.BaseStream.Position = seekOffset + this.Offset;
            // The encoded bytes are written through a Size-byte limit, so the field's length in
            // the file stays fixed.
            bw.Write(this.Encoding.GetBytes(this.Text), this.Size);
        }

        public override void ParseForViewing(Control[] collection, ref Int32 cIndex, Int32 xpos, ref Int32 ypos)
        {
            //Create a label to say what type of object this is 
            if (this.Label1 == null) this.Label1 = new Label();
            // Any other encoding leaves Label1 with its old text or none.
            if (this.Encoding == Encoding.ASCII)
                this.Label1.Text = string.Format("ASCII{0}", this.Size);
            else if (this.Encoding == Encoding.Unicode)
                this.Label1.Text = string.Format("Unicode{0}", this.Size);
            this.Label1.Left = xpos;
            this.Label1.Top = ypos;
            this.Label1.Size = this.Label1.PreferredSize;
            collection[cIndex++] = this.Label1;
            xpos += PluginManager.BoxUsersStart;
            ypos -= 3;

            //Create the textbox
            if (this.TextBox1 == null) this.TextBox1 = new ExTextBox();
            this.TextBox1.Left = xpos;
            this.TextBox1.Top = ypos;
            collection[cIndex++] = this.TextBox1;
            xpos += this.TextBox1.Width + 2;
            ypos += 3;

            //create the second label
            if (this.Label2 == null) this.Label2 = new Label();
            this.Label2.Text = this.Name;
            this.Label2.Left = xpos;
            this.Label2.Top = ypos;
            this.Label2.Size = this.Label2.PreferredSize;
            collection[cIndex++] = this.Label2;
            ypos += this.TextBox1.Height + 6;

            //done
            this.OnDisplay = true;
            if (this.Parent == null || this.Parent.Enabled)
                this.RefreshDisplay();
        }

        /// <summary>
        /// Unicode uses 2 bytes per character, so a 32-byte field allows 16 characters.
        /// </summary>
        public void AddFinishingTouches()
        {
            //apply max length here
            if (this.Encoding == Encoding.ASCII)
                this.TextBox1.MaxLength = this.Size;
            else if (this.Encoding == Encoding.Unicode)
                this.TextBox1.MaxLength = this.Size / 2;

            //add the data modification controller
            this.TextBox1.TextChanged += new EventHandler(this.TextBox1_TextChanged);

            //finally add the closing touches
            this.FinishingTouchesApplied = true;
        }

        public void RefreshDisplay()
        {
            if (!this.FinishingTouchesApplied && (this.Parent == null || this.Parent.Enabled))
                this.AddFinishingTouches();

            //set this to the textbox
            this.TextBox1.Text = this.Text;
        }

        private void TextBox1_TextChanged(object sender, EventArgs e)
        {
            this.Text = this.TextBox1.Text;
        }
    }
}
