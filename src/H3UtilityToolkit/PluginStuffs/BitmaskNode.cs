using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Extended;

namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// Plugin node for a bit-flag field of 8, 16 or 32 bits, shown as one checkbox per bit, where
    /// bit i is Bits[i] and bit 0 is the least significant.
    /// </summary>
    public class BitmaskNode : BaseNode
    {
        private object __mask__;
        private bool[] __bits__;
        private List<OptionNode> __optionNodes__;
        private Label __label1__;
        private CheckedListBox __checkedListBox1__;
        private Label __label2__;

        public object Mask
        {
            get { return __mask__; }
            set { __mask__ = value; }
        }
        public bool[] Bits
        {
            get { return __bits__; }
            set { __bits__ = value; }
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
        public CheckedListBox CheckedListBox1
        {
            get { return __checkedListBox1__; }
            set { __checkedListBox1__ = value; }
        }
        public Label Label2
        {
            get { return __label2__; }
            set { __label2__ = value; }
        }

        /// <summary>
        /// Creates a BitmaskNode prototype
        /// </summary>
        /// <param name="Parent">Refers to the parent struct that owns this Node</param>
        /// <param name="Name">Refers to the name of this Node</param>
        /// <param name="Offset">The number of bytes from the beginning of the parent Node to this Node</param>
        /// <param name="Size">The size of this BitmaskNode in bits (eg. 8, 16, or 32)</param> 
        /// <param name="Visible">Determines if the x amount of bits set here are visible to the user as toggle-able booleans</param>
        public BitmaskNode(PluginManager Manager, StructNode Parent, string Name, int Offset, int Size, bool Visible)
        {
            this.Manager = Manager;
            this.Parent = Parent;
            this.NodeType = NodeType.Bitmask;
            this.Name = Name == null ? string.Empty : Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Visible = Visible;
            this.OnDisplay = false;
            this.FinishingTouchesApplied = false;

            this.ControlCount = 3;

            // Bits is sized once, from the constructor's Size, so Size should not change after
            // this.
            this.Bits = new bool[this.Size];
            this.OptionNodes = new List<OptionNode>();
        }

        public override void Read(BitReader br, int seekOffset)
        {
            br.BaseStream.Position = seekOffset + this.Offset;
            // Any Size other than 8, 16 or 32 leaves Mask unread, and Convert.ToUInt32 below then
            // turns a null Mask into 0.
            switch (this.Size)
            {
                case 8:
                    this.Mask = br.ReadByte();
                    break;

                case 16:
                    this.Mask = br.ReadUInt16();
                    break;

                case 32:
                    this.Mask = br.ReadUInt32();
                    break;
            }

            //read and set boolean bits
            uint bitChecker = 1;
            // The boxed byte, ushort or uint is widened to uint so that one loop can test every
            // width.
            uint mask = Convert.ToUInt32(this.Mask);
            for (Int32 i = 0; i < this.Size; i++)
            {
                // Example: mask 0x05 with Size 8 gives Bits[0] and Bits[2] true and the rest
                // false.
                this.Bits[i] = ((bitChecker & mask) == bitChecker);
                bitChecker <<= 1;
            }

            //parse for viewing if have to
            if (this.OnDisplay)
                this.RefreshDisplay();
        }

        /// <summary>
        /// This reads the checkbox states, so ParseForViewing must have created CheckedListBox1
        /// before Write is called.
        /// </summary>
        public override void Write(BitWriter bw, int seekOffset)
        {
            bw.BaseStream.Position = seekOffset + this.Offset;

            //update the bits array first; with unnamed bits hidden, an item's bit is its option's
            //value, and an option that is not listed leaves its bit as read
            if (PluginManager.IsVisible(NodeType.VisibleFalse))
                for (int i = 0; i < this.CheckedListBox1.Items.Count; i++)
                    this.Bits[i] = this.CheckedListBox1.GetItemChecked(i);
            else
                foreach (OptionNode option in this.OptionNodes)
                    if (option.ListIndex != -1)
                        this.Bits[option.Value] = this.CheckedListBox1.GetItemChecked(option.ListIndex);

            //convert bits array into the this.Mask object
            uint bitValue = 1;
            // Example: Bits {true, false, true} gives 1 + 4 = 5. Bits above Size stay zero.
            uint newMask = 0;
            for (Int32 i = 0; i < this.Size; i++)
            {
                if (this.Bits[i])
                    newMask += bitValue;
                bitValue <<= 1;
            }
            // Mask is stored as a boxed uint here, which is why the writes below unbox it as
            // (uint) before narrowing.
            this.Mask = newMask;

            //finally write
            switch (this.Size)
            {
                case 8:
                    // Narrowing keeps only the low 8 or 16 bits, and that is all the loop can set
                    // for these sizes.
                    bw.Write((byte)(uint)this.Mask);
                    break;

                case 16:
                    bw.Write((ushort)(uint)this.Mask);
                    break;

                case 32:
                    bw.Write((uint)this.Mask);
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
            // Each node fills exactly ControlCount (3) slots of the collection, advancing cIndex
            // by that much.
            collection[cIndex++] = this.Label1;
            xpos += PluginManager.BoxUsersStart;
            // The box sits 3 pixels higher than the labels, and the next line undoes the shift for
            // the second label.
            ypos -= 3;

            //Create the checked list box
            if (this.CheckedListBox1 == null) this.CheckedListBox1 = new CheckedListBox();
            this.CheckedListBox1.Left = xpos;
            this.CheckedListBox1.Top = ypos;
            this.CheckedListBox1.Width = 200;
            collection[cIndex++] = this.CheckedListBox1;
            xpos += this.CheckedListBox1.Width + 2;
            ypos += 3;

            //create the second label
            if (this.Label2 == null) this.Label2 = new Label();
            this.Label2.Text = this.Name;
            this.Label2.Left = xpos;
            this.Label2.Top = ypos;
            this.Label2.Size = this.Label2.PreferredSize;
            collection[cIndex++] = this.Label2;
            ypos += this.CheckedListBox1.Height + 6;

            //done
            this.OnDisplay = true;
            // Controls are laid out whether or not the parent is enabled, but only an enabled or
            // parentless node is filled with values.
            if (this.Parent == null || this.Parent.Enabled)
                this.RefreshDisplay();
        }

        //Bitmask Only RefreshDisplay
        public void RefreshDisplay()
        {
            //fill in the checked list box
            this.CheckedListBox1.Items.Clear();

            //add the node's items first, since they might not be sequential, 
            //fill in the rest after
            for (int i = 0; i < this.Size; i++)
            {
                //we only want one or the other added, not both (need 'break' there)
                bool itemAdded = false;

                // Only the first option whose Value matches bit i is used, because of the break
                // below.
                for (int n = 0; n < this.OptionNodes.Count; n++)
                {
                    //if theres an option with this value, 
                    //add the option instead and set up node's list index
                    if (this.OptionNodes[n].Value == i)
                    {
                        //set up node
                        OptionNode option = this.OptionNodes[n];
                        // OptionNode is a struct, so the changed copy has to be written back into
                        // the list or the ListIndex is lost.
                        option.SetListIndex(this.CheckedListBox1.Items.Count);
                        this.OptionNodes[n] = option;

                        //add item
                        this.CheckedListBox1.Items.Add(OptionNodes[n].Name);
                        itemAdded = true;
                        break;
                    }
                }

                //if an item wasn't added by the node, then add x as an item
                //(only when the manager shows unnamed bits)
                if (!itemAdded && PluginManager.IsVisible(NodeType.VisibleFalse))
                {
                    // An unnamed bit is listed as its bit number.
                    this.CheckedListBox1.Items.Add(i);
                }
            }

            //fill in the checkbox details
            if (PluginManager.IsVisible(NodeType.VisibleFalse))
            {
                // When every bit is listed, list position i equals bit i, so Bits indexes line up
                // with the items.
                for (int i = 0; i < this.CheckedListBox1.Items.Count; i++)
                {
                    this.CheckedListBox1.SetItemChecked(i, this.Bits[i]);
                }
            }
            else
            {
                // Items are added in bit order, while OptionNodes keeps its own order, so each
                // option's box is found by the list position it was given above; an option that
                // was not listed keeps a ListIndex of -1.
                for (int i = 0; i < OptionNodes.Count; i++)
                {
                    if (OptionNodes[i].ListIndex != -1)
                        this.CheckedListBox1.SetItemChecked(OptionNodes[i].ListIndex, this.Bits[OptionNodes[i].Value]);
                }
            }
        }

        /// <summary>
        /// Returns a generic CheckBox with the appropriate name/text
        /// (If the bit has no option and PluginManager.IsVisible(NodeType.VisibleFalse) is not set, it will be hidden)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public CheckBox GetCheckBox(int value)
        {
            CheckBox newBox = new CheckBox();

            //enable auto sizing
            newBox.AutoSize = true;

            //indicates if this bit was found as an option
            bool bitFound = false;

            //fill the checkbox with its appropriate data
            for (Int32 i = 0; i < this.OptionNodes.Count; i++)
            {
                //if theres an option with this value
                if (this.OptionNodes[i].Value == value)
                {
                    newBox.Text = this.OptionNodes[i].Name;
                    bitFound = true;
                    break;
                }
            }

            // if it wasn't found as an option, check show mode, 
            //      and if it is not set, set visible to false
            if (!bitFound && !PluginManager.IsVisible(NodeType.VisibleFalse))
            {
                // The checkbox is still created and returned even when it is hidden.
                newBox.Visible = false;
            }

            return newBox;
        }
    }
}
