/*
 * UnknownNode keeps a field of Size raw bytes at Offset within its parent struct. Read copies the
 * bytes from seekOffset+Offset, and Write puts them back at the same place. ParseForViewing
 * creates or reuses three controls (a type label, a text box and a name label), which must exist
 * before RefreshDisplay runs. RefreshDisplay shows the bytes as a float when Size is 4, as a
 * double when Size is 8, and as hyphenated hex otherwise. For the two numeric sizes, edits in the
 * text box are parsed back into Value.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Extended;

namespace H3UtilityToolkit.PluginStuffs
{
    public class UnknownNode : BaseNode
    {
        private byte[] __value__;
        private Label __label1__;
        private ExTextBox __textBox1__;
        private Label __label2__;

        public byte[] Value
        {
            get { return __value__; }
            set { __value__ = value; }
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
        /// Creates an UnknownNode prototype
        /// UnkownNode's that are currently visible and/or should be visible should always have FinishingTouches applied
        /// </summary>
        /// <param name="Parent">Refers to the parent struct that owns this Node</param>
        /// <param name="Offset">The number of bytes from the beginning of the parent Node to this Node</param>
        /// <param name="Size">The size in bytes of this Unknown Node</param>
        public UnknownNode(PluginManager Manager, StructNode Parent, Int32 Offset, int Size, bool Visible)
        {
            this.Manager = Manager;
            this.Parent = Parent;
            this.NodeType = NodeType.Unknown;
            this.Offset = Offset;
            this.Size = Size;
            this.Visible = Visible;
            this.OnDisplay = false;
            this.FinishingTouchesApplied = false;

            // This count matches the three controls that ParseForViewing stores into the
            // collection.
            this.ControlCount = 3;
        }

        /// <summary>
        /// Read refreshes the controls only once they have been shown, since the text box is null
        /// before ParseForViewing.
        /// </summary>
        public override void Read(BitReader br, int seekOffset)
        {
            br.BaseStream.Position = seekOffset + this.Offset;
            this.Value = br.ReadBytes(this.Size);

            //parse for viewing if have to
            if (this.OnDisplay)
                this.RefreshDisplay();
        }

        public override void Write(BitWriter bw, int seekOffset)
        {
            bw.BaseStream.Position = seekOffset + this.Offset;
            bw.Write(this.Value, this.Size);
        }

        /// <summary>
        /// Each call fills three slots starting at cIndex and moves ypos down by the text box
        /// height plus 6; the controls are created only when null, so repeated calls reuse them.
        /// </summary>
        public override void ParseForViewing(Control[] collection, ref Int32 cIndex, Int32 xpos, ref Int32 ypos)
        {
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
            // Only sizes 4 and 8 are editable, because those are the only sizes the change handler
            // parses; every other size is shown as read-only hex.
            switch (this.Size)
            {
                case 4:
                    TextBox1.ReadOnly = false;
                    break;
                case 8:
                    TextBox1.ReadOnly = false;
                    break;
                default: //all else is readonly
                    TextBox1.ReadOnly = true;
                    break;
            }
            this.TextBox1.Left = xpos;
            this.TextBox1.Top = ypos;
            collection[cIndex++] = this.TextBox1;
            xpos += this.TextBox1.Width + 2;
            ypos += 3;

            //create the second label
            if (this.Label2 == null) this.Label2 = new Label();
            // The prefix marks the value as shown as a float (F) or a double (D).
            switch (this.Size)
            {
                case 4:
                    Label2.Text = "(F) ";
                    break;
                case 8:
                    Label2.Text = "(D) ";
                    break;
                default:
                    Label2.Text = string.Empty;
                    break;
            }
            this.Label2.Text += Name;
            this.Label2.Left = xpos;
            this.Label2.Top = ypos;
            this.Label2.Size = this.Label2.PreferredSize;
            collection[cIndex++] = this.Label2;
            ypos += this.TextBox1.Height + 6;

            //done
            this.OnDisplay = true;
            // Under a disabled parent the text stays unset and no handler is attached until a
            // later refresh.
            if (this.Parent == null || this.Parent.Enabled)
                this.RefreshDisplay();
        }

        /// <summary>
        /// RefreshDisplay calls this only while FinishingTouchesApplied is false, so the handler is
        /// subscribed at most once.
        /// </summary>
        public void AddFinishingTouches()
        {
            //add the data modification controller
            this.TextBox1.TextChanged += new EventHandler(TextBox1_TextChanged);

            //finally add the closing touches
            this.FinishingTouchesApplied = true;
        }

        public void RefreshDisplay()
        {
            if (!this.FinishingTouchesApplied && (this.Parent == null || this.Parent.Enabled))
                this.AddFinishingTouches();

            // Setting the text fires the change handler, which would store the shown, rounded
            // value, so the bytes as read are put back at the end.
            byte[] value = this.Value;
            switch (this.Size)
            {
                case 4:
                    // Tag keeps the last text that parsed; the handler falls back to it on bad
                    // input. On a little-endian machine, bytes 00 00 80 3F show as "1".
                    this.TextBox1.Tag = BitConverter.ToSingle(this.Value, 0).ToString();
                    this.TextBox1.Text = this.TextBox1.Tag.ToString();
                    break;
                case 8:
                    this.TextBox1.Tag = BitConverter.ToDouble(this.Value, 0).ToString();
                    this.TextBox1.Text = this.TextBox1.Tag.ToString();
                    break;
                default:
                    // Bytes 0A FF 00, for example, show as "0A-FF-00".
                    this.TextBox1.Tag = BitConverter.ToString(this.Value);
                    this.TextBox1.Text = this.TextBox1.Tag.ToString();
                    break;
            }
            // This restores the exact bytes that were read, so merely displaying a value never
            // changes what Write outputs.
            this.Value = value;
        }

        /// <summary>
        /// For sizes other than 4 and 8 this does nothing, so Value keeps its bytes as read.
        /// </summary>
        private void TextBox1_TextChanged(object sender, EventArgs e)
        {
            switch (Size)
            {
                case 4:
                    float value1;
                    if (float.TryParse(TextBox1.Text, out value1))
                    {
                        this.Value = BitConverter.GetBytes(value1);
                        // Remembering the accepted text means the next invalid edit reverts to
                        // this text rather than to the value as first read.
                        this.TextBox1.Tag = TextBox1.Text;
                    }
                    else
                    {
                        // Restoring the text fires this handler again; that text parsed before, so
                        // it stores matching bytes. For example, typing "1.5x" after "1.5" reverts
                        // the box to "1.5".
                        this.TextBox1.Text = this.TextBox1.Tag.ToString();
                    }
                    break;

                case 8:
                    double value2;
                    if (double.TryParse(TextBox1.Text, out value2))
                    {
                        this.Value = BitConverter.GetBytes(value2);
                        this.TextBox1.Tag = TextBox1.Text;
                    }
                    else
                    {
                        this.TextBox1.Text = this.TextBox1.Tag.ToString();
                    }
                    break;
            }
        }
    }
}
