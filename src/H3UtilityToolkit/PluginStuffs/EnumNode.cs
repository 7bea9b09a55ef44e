using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Extended;

namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// Plugin node for an 8, 16 or 32-bit choice field, shown as a drop-down list.
    /// </summary>
    public class EnumNode : BaseNode
    {
        // Field name definitions
        private object __value__;
        private List<OptionNode> __optionNodes__;
        private Label __label1__;
        private ComboBox __comboBox1__;
        private Label __label2__;

        // Field controllers (get set)
        public object Value
        {
            get { return __value__; }
            set { __value__ = value; }
        }
        public List<OptionNode> OptionNodes
        {
            get { return __optionNodes__; }
            set { __optionNodes__ = value; }
        }
        public Label Label1
        {
            get { return __label1__; }
            set { __label1__ = value; }
        }
        public ComboBox ComboBox1
        {
            get { return __comboBox1__; }
            set { __comboBox1__ = value; }
        }
        public Label Label2
        {
            get { return __label2__; }
            set { __label2__ = value; }
        }

        /// <summary>
        /// Creates an EnumNode prototype
        /// EnumNode's that are currently visible and/or should be visible should always have FinishingTouches applied
        /// </summary>
        /// <param name="Parent">Refers to the parent struct that owns this Node</param>
        /// <param name="Size">Integer that determines the size of node (8, 16 or 32bit)</param>
        /// <param name="Name">Refers to the name of this Node</param>
        /// <param name="Offset">The number of bytes from the beginning of the parent Node to this Node</param>
        public EnumNode(PluginManager Manager, StructNode Parent, string Name, int Offset, int Size, bool Visible)
        {
            this.Manager = Manager;
            this.Parent = Parent;
            this.NodeType = NodeType.Enum;
            this.Name = Name == null ? string.Empty : Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Visible = Visible;
            this.OnDisplay = false;
            this.FinishingTouchesApplied = false;

            this.ControlCount = 3;

            this.OptionNodes = new List<OptionNode>();
        }

        public override void Read(BitReader br, int seekOffset)
        {
            br.BaseStream.Position = seekOffset + this.Offset;
            switch (this.Size)
            {
                case 8:
                    this.Value = br.ReadByte();
                    break;

                case 16:
                    // The 16 and 32-bit values are read signed and the 8-bit value unsigned, and
                    // Value keeps that boxed type.
                    this.Value = br.ReadInt16();
                    break;

                case 32:
                    this.Value = br.ReadInt32();
                    break;
            }

            //parse for viewing if have to
            if (this.OnDisplay)
                this.RefreshDisplay();
        }

        public override void Write(BitWriter bw, int seekOffset)
        {
            bw.BaseStream.Position = seekOffset + this.Offset;
            switch (this.Size)
            {
                case 8:
                    // The casts keep only the low bytes, so a value that is too wide for Size is
                    // written truncated.
                    bw.Write((byte)Convert.ToInt32(this.Value));
                    break;

                case 16:
                    bw.Write((short)Convert.ToInt32(this.Value));
                    break;

                case 32:
                    bw.Write(Convert.ToInt32(this.Value));
                    break;
            }
        }

        public override void ParseForViewing(Control[] collection, ref Int32 cIndex, Int32 xpos, ref Int32 ypos)
        {
            //Create a label to say what type of object this is 
            if (this.Label1 == null) this.Label1 = new Label();
            this.Label1.Text = string.Format("{0}{1}", this.NodeType, this.Size);
            this.Label1.Left = xpos;
            this.Label1.Top = ypos;
            this.Label1.Size = this.Label1.PreferredSize;
            collection[cIndex++] = this.Label1;
            xpos += PluginManager.BoxUsersStart;
            ypos -= 3;

            //Create the combobox
            if (this.ComboBox1 == null) this.ComboBox1 = new ComboBox();
            this.ComboBox1.Left = xpos;
            this.ComboBox1.Top = ypos;
            collection[cIndex++] = this.ComboBox1;
            xpos += this.ComboBox1.Width + 2;
            ypos += 3;

            //create the second label
            if (this.Label2 == null) this.Label2 = new Label();
            this.Label2.Text = this.Name;
            this.Label2.Left = xpos;
            this.Label2.Top = ypos;
            this.Label2.Size = this.Label2.PreferredSize;
            collection[cIndex++] = this.Label2;
            ypos += this.ComboBox1.Height + 6;

            //done
            this.OnDisplay = true;
            if (this.Parent == null || this.Parent.Enabled)
                this.RefreshDisplay();
        }

        public void AddFinishingTouches()
        {
            //give it the no type-change dropdown
            this.ComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;

            //add the data modification controller
            this.ComboBox1.SelectedIndexChanged += new EventHandler(ComboBox1_SelectedIndexChanged);

            //finally add the closing touches
            this.FinishingTouchesApplied = true;
        }

        public void RefreshDisplay()
        {
            // Only one handler is ever attached, because FinishingTouchesApplied blocks a second
            // subscription.
            if (!this.FinishingTouchesApplied && (this.Parent == null || this.Parent.Enabled))
                this.AddFinishingTouches();

            //fill in the combobox
            this.ComboBox1.Items.Clear();

            //add the node's items first, since they might not be sequential, 
            //fill in the rest after
            // Candidate values run from 0 up to the highest option's Value, and at least to Size-1.
            int valueCount = this.Size;
            foreach (OptionNode option in OptionNodes) valueCount = Math.Max(valueCount, option.Value + 1);
            for (int i = 0; i < valueCount; i++)
            {
                //we only want one or the other added, not both (need 'break' there)
                bool itemAdded = false;

                for (int n = 0; n < OptionNodes.Count; n++)
                {
                    //if theres an option with this value, 
                    //add the option instead and set up node's list index
                    if (OptionNodes[n].Value == i)
                    {
                        //add item, set up node while adding item, that's what this does; OptionNode
                        //is a struct, so the changed copy is written back into the list
                        OptionNode option = OptionNodes[n];
                        option.SetListIndex(
                            this.ComboBox1.Items.Add(string.Format("{0:D2}: {1}", i, OptionNodes[n].Name))
                            );
                        OptionNodes[n] = option;
                        itemAdded = true;
                        break;
                    }
                }

                //if an item wasn't added by the node, then add x as an item
                //(only when the manager shows unnamed values)
                if (!itemAdded && PluginManager.IsVisible(NodeType.VisibleFalse))
                {
                    // The two-digit form matches the "D2" prefix used on named items.
                    ComboBox1.Items.Add(i.ToString("D2"));
                }
            }

            //Set the current value of this node as the selected index in the combobox
            int cboIndex = Convert.ToInt32(this.Value);
            // While unnamed values are listed, every value below the count has an item, so the
            // value is its own index; otherwise it is the index of the first option with it.
            if (!PluginManager.IsVisible(NodeType.VisibleFalse))
            {
                int n = OptionNodes.FindIndex(option => option.Value == Convert.ToInt32(this.Value));
                cboIndex = n == -1 ? -1 : OptionNodes[n].ListIndex;
            }
            if (cboIndex >= 0 && cboIndex < this.ComboBox1.Items.Count)
            {
                this.ComboBox1.SelectedIndex = cboIndex;
                this.ComboBox1.Enabled = true;
            }
            else
            {
                // A value outside the list leaves the combo box disabled, so it can't be
                // overwritten with a wrong index.
                this.ComboBox1.Enabled = false; //makes the user unable to modify this node
            }
        }

        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This stores the list position as the value, or, while unnamed values are hidden, the
            // value of the option at that position; Write later converts it back to the field's
            // width.
            this.Value = this.ComboBox1.SelectedIndex;
            if (!PluginManager.IsVisible(NodeType.VisibleFalse) && this.ComboBox1.SelectedIndex != -1)
                this.Value = OptionNodes.Find(option => option.ListIndex == this.ComboBox1.SelectedIndex).Value;
        }
    }
}
