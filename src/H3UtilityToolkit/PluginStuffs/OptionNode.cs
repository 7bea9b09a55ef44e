namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// A node struct that contains a Name (string), and a Value (int32)
    /// </summary>
    public struct OptionNode
    {
        /// <summary>
        /// Pairs a display name with the bit number or choice value it labels.
        /// </summary>
        public string Name;
        public int Value;
        /// <summary>
        /// ListIndex holds the item position filled in while the list is built, and -1 until then
        /// or when the option is not listed.
        /// </summary>
        public int ListIndex;

        /// <summary>
        /// Because this is a struct, calling this on a copy taken from a list changes only the
        /// copy.
        /// </summary>
        public void SetListIndex(int newListIndex)
        {
            this.ListIndex = newListIndex;
        }

        /// <summary>
        /// Creates a new option node
        /// </summary>
        /// <param name="name">Inside Plugin: friendly name representation of the Value its attached to that the user will see. Outside plugin use a generic to pass in name values into BitmaskNode/EnumNode like bit0, bit1, bit2 which can be done in a loop and saved into the text file</param>
        /// <param name="value">The value used when checking if a specific bit is present when a bitmasknode gets read, or the value that an enum should set an int32 when that option is selected from the dropdown list.</param>
        public OptionNode(string name, int value)
        {
            this.Name = name;
            this.Value = value;
            this.ListIndex = -1; //none specified, will be set internally
        }
    }
}
