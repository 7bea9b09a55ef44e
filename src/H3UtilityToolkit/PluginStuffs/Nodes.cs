/*
 * Plugin nodes that each describe one field of a map tag at a fixed Offset inside a block, read it
 * from and write it to the map stream, and show it as WinForms controls. A StructNode points at an
 * array of chunks, and picking a chunk in its combo box re-reads every visible node whose Parent
 * is that struct at the chunk's position. Each node first gets its controls from ParseForViewing,
 * which sets OnDisplay so that later Read calls refresh them. It attaches its change handlers in
 * AddFinishingTouches only once its parent is enabled. Edits made in the controls update the
 * node's values, which the Write overrides put back at the same positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Extended;
using System.Windows.Forms;
using Halo3Map;
namespace H3UtilityToolkit.PluginStuffs {
	#region Revision
	/// <summary>
	/// Plain holder for a plugin revision's author, version and comment text.
	/// </summary>
	public struct Revision {
		public string Author;
		public string Version;
		public string Comment;
		public Revision(string author, string version, string comment) {
			Author = author; Version = version; Comment = comment;
		}
	}
	#endregion
	#region BaseNode
	/// <summary>
	/// Common state and virtual hooks for every node; the hooks do nothing here, so a node type
	/// that does not override Write, such as StructNode, writes nothing.
	/// </summary>
	public class BaseNode {
		#region Variables

		protected PluginManager __manager__;
		protected StructNode __parent__;
		protected NodeType __nodeType__;
		protected string __name__;
		protected int __offset__;
		protected int __size__;
		protected bool __visible__;
		/// <summary>
		/// Becomes true once ParseForViewing has built the controls; from then on Read also
		/// refreshes them.
		/// </summary>
		protected bool __onDisplay__;
		/// <summary>
		/// Set by AddFinishingTouches, and every RefreshDisplay checks it first, so handlers are
		/// attached at most once per node.
		/// </summary>
		protected bool __finishingTouchesApplied__;
		private int __controlCount__;

		#endregion

		#region Properties

		public PluginManager Manager { get { return __manager__; } set { __manager__ = value; } }
		public StructNode Parent { get { return __parent__; } set { __parent__ = value; } }
		public NodeType NodeType { get { return __nodeType__; } set { __nodeType__ = value; } }
		public string Name { get { return __name__; } set { __name__ = value; } }
		public int Offset { get { return __offset__; } set { __offset__ = value; } }
		public int Size { get { return __size__; } set { __size__ = value; } }
		public bool Visible { get { return __visible__; } set { __visible__ = value; } }
		protected bool OnDisplay { get { return __onDisplay__; } set { __onDisplay__ = value; } }
		protected bool FinishingTouchesApplied { get { return __finishingTouchesApplied__; } set { __finishingTouchesApplied__ = value; } }
		/// <summary>
		/// Number of controls a node places in the ParseForViewing collection: 1 for StructNode, 4
		/// for TagRefNode, 3 for StringIDNode and ValueNode.
		/// </summary>
		public int ControlCount { get { return __controlCount__; } set { __controlCount__ = value; } }

		#endregion

		#region Formatting

		/// <summary>
		/// Determines if a node should be visible or not. In other words, even if a node is visible, it won't be visible if value<br />
		/// false is being evaluated and VisibleFalse is not used<br />
		/// Returns: true if visible, false if not visible
		/// </summary>
		public bool IsVisible() {
			// The plugin-wide setting for this node's type decides first. A node flagged Visible
			// shows whenever its type is shown; a node flagged not visible also needs the
			// VisibleFalse type to be shown. Example: Visible false, type shown, VisibleFalse
			// hidden gives false.
			bool plugin = PluginManager.IsVisible(NodeType);
			if (Visible) return plugin;
			else {
				if (PluginManager.IsVisible(NodeType.VisibleFalse)) return plugin;
				else return false;
			}
		}
		#endregion

		#region Reading

		/// <summary>
		/// Different for each node. Reading and displaying a node to the Viewer control is usually done here.<br />
		/// Will NOT show nodes where Visible == false, that is how the structure is normally setup
		/// </summary>
		/// <param name="br">BitReader used to read from a stream, usually FileStream</param>
		/// <param name="seekOffset">Where to start reading from</param>
		public virtual void Read(BitReader br, int seekOffset) { }

		/// <summary>
		/// Different for each node. Writing and getting changes from a node should be done here
		/// </summary>
		/// <param name="bw">BitWriter used to write to a stream, usually FileStream</param>
		/// <param name="seekOffset">Where to start writing from</param>
		public virtual void Write(BitWriter bw, int seekOffset) { }

		#endregion

		#region Displaying

		/// <summary>
		/// Used for displaying the node to the WinForm as a UI element, yay pretty!<br />
		/// Uses a Control collection and adds listeners for changing in values
		/// </summary>
		/// <param name="collection">Object collection to add our UI elements to</param>
		/// <param name="cIndex">Index to start at for adding objects</param>
		/// <param name="xpos">X start point</param>
		/// <param name="ypos">Y start point</param>
		public virtual void ParseForViewing(Control[] collection, ref int cIndex, int xpos, ref int ypos) { }

		#endregion
	}
	#endregion
	#region StructNode
	/// <summary>
	/// Node for a block that points to ChunkCount consecutive chunks of Size bytes; it reads only
	/// the count and pointer itself and drives the reading of its child nodes.
	/// </summary>
	public class StructNode : BaseNode {

		#region Variables

		private const string labelText = "{0}";
		private Color __clr__;
		private bool __enabled__;
		private int __chunkCount__;
		/// <summary>
		/// Stream position of the first chunk, from the stored pointer minus the header's MapMagic.
		/// </summary>
		private int __translation__;
		/// <summary>
		/// Position of the selected chunk; child nodes read at this plus their own Offset.
		/// </summary>
		private int __currentChunk__;

		private Panel __panel1__;
		private Label __label1__;
		private ComboBox __comboBox1__;

		#endregion

		#region Properties

		public Color Clr { get { return __clr__; } set { __clr__ = value; } }
		public bool Enabled { get { return __enabled__; } set { __enabled__ = value; } }
		public int ChunkCount { get { return __chunkCount__; } set { __chunkCount__ = value; } }
		public int Translation { get { return __translation__; } set { __translation__ = value; } }
		public int CurrentChunk { get { return __currentChunk__; } set { __currentChunk__ = value; } }
		
		public Panel Panel1 { get { return __panel1__; } set { __panel1__ = value; } }
		public Label Label1 { get { return __label1__; } set { __label1__ = value; } }
		public ComboBox ComboBox1 { get { return __comboBox1__; } set { __comboBox1__ = value; } }

		#endregion

		#region Constructor

		public StructNode(PluginManager Manager, StructNode Parent, string Name, int Offset, int Size, bool Visible) {
			this.Manager = Manager;
			this.Parent = Parent;
			this.NodeType = NodeType.Reflexive;
			this.Name = Name == null ? string.Empty : Name;
			this.Offset = Offset;
			this.Size = Size;
			this.Visible = Visible;

			OnDisplay = false;
			FinishingTouchesApplied = false;
			// Only the panel goes into the caller's collection; the label and combo box live
			// inside it.
			ControlCount = 1;
		}

		#endregion

		#region Reading

		public override void Read(BitReader br, int seekOffset) {
			// The count comes first, then the pointer, each 4 bytes from Offset; the pointer
			// becomes a stream position by subtracting the header's MapMagic.
			br.BaseStream.Position = seekOffset + Offset;
			ChunkCount = br.ReadInt32();
			Translation = br.ReadInt32() - Manager.Map.Header.MapMagic;
			CurrentChunk = Translation;
			// Example: count 3 at position 4096 in a 1 MB map is enabled; a count of 0, or a
			// pointer that translates to 0 or below or past the file size, disables it.
			Enabled = ChunkCount > 0 && Translation > 0 && !(Translation > Manager.Map.Header.Filesize);

			// Once on screen, a fresh read also refreshes the chunk list and re-reads the
			// children.
			if (OnDisplay) RefreshDisplay();
		}

		#endregion

		#region Displaying

		public override void ParseForViewing(Control[] collection, ref int cIndex, int xpos, ref int ypos) {
			// Each nested struct is tinted a step further from its parent's colour by the
			// manager's shifts; a channel that would pass 255 falls back to the base colour's
			// channel and does not wrap. Example: parent red 250 with a red shift of 10 gives 260,
			// so the base red is used.
			Color ancestorBaseColour = Parent == null ? PluginManager.ReflexiveBaseColour : Parent.Clr;
			int r = ancestorBaseColour.R + PluginManager.ReflexiveRedShift; if (r > 255) r = PluginManager.ReflexiveBaseColour.R;
			int g = ancestorBaseColour.G + PluginManager.ReflexiveGreenShift; if (g > 255) g = PluginManager.ReflexiveBaseColour.G;
			int b = ancestorBaseColour.B + PluginManager.ReflexiveBlueShift; if (b > 255) b = PluginManager.ReflexiveBaseColour.B;
			Clr = Color.FromArgb(r, g, b);
			
			if (Panel1 == null) Panel1 = new Panel();
			Panel1.Enabled = Enabled;
			Panel1.Left = xpos;
			Panel1.Top = ypos;
			Panel1.BackColor = Clr;
			Panel1.BorderStyle = BorderStyle.FixedSingle;
			// The panel is the only control handed to the caller, so cIndex advances by one,
			// matching ControlCount.
			collection[cIndex++] = Panel1;
			// The label and combo box are positioned inside the panel, starting 6 pixels from its
			// top.
			int localypos = 6;

			if (Label1 == null) Label1 = new Label();
			Label1.Text = Name;
			Label1.Left = xpos;
			Label1.Top = localypos;
			Label1.Size = Label1.PreferredSize;
			Panel1.Controls.Add(Label1);
			localypos += Label1.Height + 3;

			if (ComboBox1 == null) ComboBox1 = new ComboBox();
			// Tag 0 marks the list as complete; RefreshDisplay sets it to null while only the
			// first chunk is listed.
			ComboBox1.Tag = 0;
			ComboBox1.Left = xpos;
			ComboBox1.Top = localypos;
			// The width is the panel's current width less xpos on each side, and the anchor keeps
			// it stretched as the panel resizes.
			ComboBox1.Width = Panel1.Width - xpos * 2;
			ComboBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Panel1.Controls.Add(ComboBox1);
			localypos += ComboBox1.Height + 12;

			Panel1.Height = localypos;
			// ypos moves past the panel plus a 6-pixel gap, ready for the next node.
			ypos += Panel1.Height + 6;

			OnDisplay = true;
			// Handlers and the first read of children wait until the parent struct is enabled; a
			// top-level struct refreshes at once.
			if (Parent == null || Parent.Enabled) RefreshDisplay();
		}

		/// <summary>
		/// Makes the chunk list selection-only and attaches the handlers; it is called from
		/// RefreshDisplay while FinishingTouchesApplied is still false.
		/// </summary>
		public void AddFinishingTouches() {
			ComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			ComboBox1.GotFocus += new EventHandler(ComboBox1_GotFocus);
			ComboBox1.SelectedIndexChanged += new EventHandler(ComboBox1_SelectedIndexChanged);
			FinishingTouchesApplied = true;
		}

		public void RefreshDisplay() {
			// A struct inside a disabled parent stays without handlers until a later refresh finds
			// the parent enabled.
			if (!FinishingTouchesApplied && (Parent == null || Parent.Enabled)) AddFinishingTouches();

			if (Enabled) {
				// A block that was empty in an earlier chunk of its parent is usable again.
				Panel1.Enabled = true;
				// When the list does not match ChunkCount, it is cut back to chunk 0 alone and Tag
				// set to null so GotFocus fills in the rest on demand. Selecting index 0 fires the
				// change handler, if attached, which re-reads the children at the first chunk.
				// Otherwise the handler is called directly to re-read the children at the current
				// selection.
				if (ComboBox1.Tag != null && ComboBox1.Items.Count != ChunkCount) {
					ComboBox1.Items.Clear();
					ComboBox1.Items.Add("0");
					ComboBox1.SelectedIndex = 0;
					ComboBox1.Tag = null;
				} else {
					ComboBox1_SelectedIndexChanged(null, null);
				}
			} else {
				// With no valid chunks the panel, and every control inside it, is disabled.
				Panel1.Enabled = false;
				Label1.Text = Name;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The first time the list gets focus after a reset, chunk numbers 1 through ChunkCount - 1
		/// are added after the leading 0; for example, ChunkCount 4 adds 1, 2 and 3. Setting Tag
		/// back to 0 stops a second fill.
		/// </summary>
		private void ComboBox1_GotFocus(object sender, EventArgs e) {
			if (ComboBox1.Tag == null) {
				object[] items = new object[ChunkCount - 1];
				for (int i = 0; i < items.Length; i++) { items[i] = i + 1; }
				ComboBox1.Items.AddRange(items);
				ComboBox1.Tag = 0;
			}
		}

		private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e) {
			// Opens its own big-endian reader on the map file for this pass and closes it at the
			// end.
			BitReader br = new BitReader(Manager.Map.FileName, Endian.Big);
			// The chunk position is the first chunk plus the index times the chunk size; for
			// example, Translation 4096, Size 12 and index 2 give 4120.
			CurrentChunk = Translation + (ComboBox1.SelectedIndex * Size);
			Label1.Text = Name;

			// Only direct children that pass IsVisible are re-read. Their own Read calls refresh
			// their controls, and a child struct that is on display and enabled then re-reads its
			// own children in turn.
			for (int i = 0; i < Manager.CurrentPlugin.Nodes.Count; i++) {
				if (Manager.CurrentPlugin.Nodes[i].Parent == this && Manager.CurrentPlugin.Nodes[i].IsVisible())
				Manager.CurrentPlugin.Nodes[i].Read(br, CurrentChunk);
			}

			br.Close();
		}

		#endregion
	}
	#endregion
	#region TagRefNode
	/// <summary>
	/// Node for a reference to another tag, stored as an optional 4-character type, 8 skipped bytes
	/// and a 4-byte identity; it maps the identity to a type and path through the map's tag list
	/// for display.
	/// </summary>
	public class TagRefNode : BaseNode {

		#region Variables

		/// <summary>
		/// Fixed at construction; it decides both Size and whether a type is read and written.
		/// </summary>
		public readonly bool HasTagType;

		private string __tagType__;
		private int __identity__;
		private string __tagPath__;

		private Label __label1__;
		private ComboBox __comboBox1__;
		private ComboBox __comboBox2__;
		private Label __label2__;

		#endregion
		
		#region Properties

		public string TagType { get { return __tagType__; } set { __tagType__ = value; } }
		public int Identity { get { return __identity__; } set { __identity__ = value; } }
		public string TagPath { get { return __tagPath__; } set { __tagPath__ = value; } }

		public Label Label1 { get { return __label1__; } set { __label1__ = value; } }
		public ComboBox ComboBox1 { get { return __comboBox1__; } set { __comboBox1__ = value; } }
		public ComboBox ComboBox2 { get { return __comboBox2__; } set { __comboBox2__ = value; } }
		public Label Label2 { get { return __label2__; } set { __label2__ = value; } }

		#endregion

		#region Constructor

		public TagRefNode(PluginManager Manager, StructNode Parent, bool HasTagType, string Name, int Offset, bool Visible) {
			this.Manager = Manager;
			this.Parent = Parent;
			this.NodeType = NodeType.TagRef;
			this.HasTagType = HasTagType;
			this.Name = Name == null ? string.Empty : Name;
			this.Offset = Offset;
			// 16 is 4 type bytes, 8 skipped bytes and a 4-byte identity; without a type only the
			// identity's 4 bytes remain.
			this.Size = HasTagType ? 16 : 4;
			this.Visible = Visible;

			OnDisplay = false;
			FinishingTouchesApplied = false;
			// Two labels and two combo boxes go into the collection.
			ControlCount = 4;
		}

		#endregion

		#region Reading

		public override void Read(BitReader br, int seekOffset) {
			br.BaseStream.Position = seekOffset + Offset;
			if (HasTagType) TagType = br.ReadString(4);
			// The 8 bytes between the tag type and the identity are skipped on both read and
			// write; when HasTagType is false the identity sits at Offset, as Size 4 says.
			if (HasTagType) br.BaseStream.Position += 8;
			Identity = br.ReadInt32();

			// Identity -1 means no tag and gets the null path; an identity missing from the tag
			// list gets the null type and path. When the type is stored in the data it is kept as
			// read, otherwise it comes from the tag list.
			if (Identity == -1) TagPath = Essentials.Tags.NullTagPath;
			else {
				int tagIndex = Manager.Map.Tags.IndexOf(Identity);
				if (!HasTagType) TagType = tagIndex == -1 ? Essentials.Tags.NullTagType : Manager.Map.Tags.TagsList[tagIndex].Type;
				TagPath = tagIndex == -1 ? Essentials.Tags.NullTagPath : Manager.Map.Tags.TagsList[tagIndex].Path;
			}

			if (OnDisplay) RefreshDisplay();
		}

		public override void Write(BitWriter bw, int seekOffset) {
			bw.BaseStream.Position = seekOffset + Offset;
			// Mirrors Read: the type, 8 bytes left untouched, then the identity.
			if (HasTagType) bw.Write(TagType);
			if (HasTagType) bw.BaseStream.Position += 8;
			bw.Write(Identity);
		}

		#endregion

		#region Displaying

		public override void ParseForViewing(Control[] collection, ref int cIndex, int xpos, ref int ypos) {
			if (Label1 == null) Label1 = new Label();
			Label1.Text = "Tag Ref";
			Label1.Left = xpos;
			Label1.Top = ypos;
			Label1.Size = Label1.PreferredSize;
			collection[cIndex++] = Label1;
			// Controls after the type label start BoxUsersStart pixels in, the same offset the
			// other node kinds use.
			xpos += PluginManager.BoxUsersStart;

			// Combo boxes sit 3 pixels higher than the labels, and ypos is restored afterwards.
			ypos -= 3;
			if (ComboBox1 == null) ComboBox1 = new ComboBox();
			ComboBox1.Left = xpos;
			ComboBox1.Top = ypos;
			ComboBox1.Width = 90;
			collection[cIndex++] = ComboBox1;
			xpos += ComboBox1.Width + 2;

			if (ComboBox2 == null) ComboBox2 = new ComboBox();
			ComboBox2.Left = xpos;
			ComboBox2.Top = ypos;
			collection[cIndex++] = ComboBox2;
			xpos += ComboBox2.Width + 2;

			ypos += 3;
			if (Label2 == null) Label2 = new Label();
			Label2.Text = Name;
			Label2.Left = xpos;
			Label2.Top = ypos;
			Label2.Size = Label2.PreferredSize;
			collection[cIndex++] = Label2;
			// Row height is the combo box height plus a 6-pixel gap.
			ypos += ComboBox1.Height + 6;

			OnDisplay = true;
			if (Parent == null || Parent.Enabled) RefreshDisplay();
		}

		public void AddFinishingTouches() {
			ComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			ComboBox1.Items.Add(Essentials.Tags.NullTagType);
			// The type list is the null type followed by a copy of the map's tag classes, so index
			// 0 is the null type.
			ComboBox1.Items.AddRange((object[])Manager.Map.Tags.TagClasses.Clone());

			// The current type is selected before the change handler is attached, so this first
			// selection leaves the path list alone; an unmatched type falls back to index 0.
			if ((ComboBox1.SelectedIndex = ComboBox1.FindString(TagType)) == -1) {
				ComboBox1.SelectedIndex = 0;
			}

			ComboBox1.SelectedIndexChanged += new EventHandler(ComboBox1_SelectedIndexChanged);

			ComboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
			ComboBox2.DropDownWidth = 500;
			ComboBox2.Items.Clear();
			// The path list starts with just the current path; a count of 1 is what tells GotFocus
			// to load the full list.
			ComboBox2.SelectedIndex = ComboBox2.Items.Add(TagPath);
			ComboBox2.GotFocus += new EventHandler(ComboBox2_GotFocus);
			ComboBox2.SelectedIndexChanged += new EventHandler(ComboBox2_SelectedIndexChanged);

			FinishingTouchesApplied = true;
		}

		public void RefreshDisplay() {
			if (!FinishingTouchesApplied && (Parent == null || Parent.Enabled)) AddFinishingTouches();

			// Selecting the current items below fires the change handlers, which would null the
			// reference, so the value as read is put back at the end.
			string tagType = TagType;
			int identity = Identity;

			// If the shown type differs from the value read, reselecting it fires ComboBox1's
			// handler, which resets the path list, so the path is saved first and put back as the
			// only item.
			if (ComboBox1.SelectedItem.ToString() != TagType) {
				string thePath = TagPath;
				if ((ComboBox1.SelectedIndex = ComboBox1.FindString(TagType)) == -1) {
					ComboBox1.SelectedIndex = 0;
				}

				ComboBox2.Items.Clear();
				ComboBox2.SelectedIndex = ComboBox2.Items.Add(thePath);
			} else {
				// Same type: a one-item list is replaced by the new path, while a fully loaded
				// list has the path looked up in place.
				if (ComboBox2.Items.Count == 1) {
					ComboBox2.Items.Clear();
					ComboBox2.SelectedIndex = ComboBox2.Items.Add(TagPath);
				} else ComboBox2.SelectedIndex = ComboBox2.FindString(TagPath);
			}
			TagType = tagType;
			Identity = identity;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// A new type invalidates the path. The list drops to one item, so the next focus reloads
		/// paths for the new type, and selecting that item fires ComboBox2's handler with index 0,
		/// setting Identity to -1.
		/// </summary>
		private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e) {
			if (ComboBox1.SelectedItem != null) {
				TagType = ComboBox1.SelectedItem.ToString();
			}

			ComboBox2.Items.Clear();
			ComboBox2.Items.Add("ÿÿÿÿ");
			ComboBox2.SelectedIndex = 0;
		}

		private void ComboBox2_GotFocus(object sender, EventArgs e) {
			if (ComboBox2.Items.Count == 1) {
				ComboBox2.Items.Clear();
				ComboBox2.Sorted = true;
				// Sorting is on only while the map's paths for the current type are added, then
				// off so the null path inserted at index 0 stays first.
				ComboBox2.Items.AddRange(Manager.Map.Tags.ParseForList(TagType));
				ComboBox2.Sorted = false;
				ComboBox2.Items.Insert(0, Essentials.Tags.NullTagPath);
				ComboBox2.SelectedIndex = ComboBox2.FindString(TagPath);
			}
		}

		private void ComboBox2_SelectedIndexChanged(object sender, EventArgs e) {
			TagPath = ComboBox2.SelectedItem.ToString();
			// Index 0 is the null entry and gives -1; any other path is looked up by type and path
			// to find its identity.
			Identity = ComboBox2.SelectedIndex == 0 ? -1 :
				Manager.Map.Tags.TagsList[Manager.Map.Tags.IndexOf(TagType, TagPath)].Identity;
		}

		/// <summary>
		/// Stretches the path box to fill the row: the given width less the box's left edge, the
		/// name label and a 12-pixel margin. The label then moves to sit 2 pixels right of the box.
		/// Example: width 600, left 200 and label 80 give 308.
		/// </summary>
		public void Parent_Resized(int width) {
			ComboBox2.Width = width - ComboBox2.Left - Label2.Width - 12;
			Label2.Left = ComboBox2.Right + 2;
		}

		#endregion
	}
	#endregion
	#region StringIDNode
	/// <summary>
	/// Node for a 2-byte index into the map's string table, shown as a combo box of strings.
	/// </summary>
	public class StringIDNode : BaseNode {

		#region Variables

		private short __strIndex__;

		private Label __label1__;
		private ComboBox __comboBox1__;
		private Label __label2__;

		#endregion
		
		#region Properties

		public short StrIndex { get { return __strIndex__; } set { __strIndex__ = value; } }

		public Label Label1 { get { return __label1__; } set { __label1__ = value; } }
		public ComboBox ComboBox1 { get { return __comboBox1__; } set { __comboBox1__ = value; } }
		public Label Label2 { get { return __label2__; } set { __label2__ = value; } }

		#endregion

		#region Constructor

		public StringIDNode(PluginManager Manager, StructNode Parent, string Name, int Offset, bool Visible) {
			this.Manager = Manager;
			this.Parent = Parent;
			this.NodeType = NodeType.StringID;
			this.Name = Name == null ? string.Empty : Name;
			this.Offset = Offset;
			this.Size = 2;
			this.Visible = Visible;

			OnDisplay = false;
			FinishingTouchesApplied = false;
			// Two labels and one combo box go into the collection.
			ControlCount = 3;
		}

		#endregion

		#region Reading

		public override void Read(BitReader br, int seekOffset) {
			br.BaseStream.Position = seekOffset + Offset;
			StrIndex = br.ReadInt16();

			// Out-of-range indexes become 0; for example, with 500 strings both -1 and 500 read as
			// 0.
			if (StrIndex < 0 || StrIndex >= Manager.Map.Header.StringTableCount) StrIndex = 0;

			if (OnDisplay) RefreshDisplay();
		}

		public override void Write(BitWriter bw, int seekOffset) {
			bw.BaseStream.Position = seekOffset + Offset;
			bw.Write(StrIndex);
		}

		#endregion

		#region Displaying

		public override void ParseForViewing(Control[] collection, ref int cIndex, int xpos, ref int ypos) {
			if (Label1 == null) Label1 = new Label();
			Label1.Text = "S-ID";
			Label1.Left = xpos;
			Label1.Top = ypos;
			Label1.Size = Label1.PreferredSize;
			collection[cIndex++] = Label1;
			xpos += PluginManager.BoxUsersStart;

			ypos -= 3;
			if (ComboBox1 == null) ComboBox1 = new ComboBox();
			ComboBox1.Left = xpos;
			ComboBox1.Top = ypos;
			ComboBox1.Width = 255;
			collection[cIndex++] = ComboBox1;
			xpos += ComboBox1.Width + 2;

			ypos += 3;
			if (Label2 == null) Label2 = new Label();
			Label2.Text = Name;
			Label2.Left = xpos;
			Label2.Top = ypos;
			Label2.Size = Label2.PreferredSize;
			collection[cIndex++] = Label2;
			ypos += ComboBox1.Height + 6;

			OnDisplay = true;
			if (Parent == null || Parent.Enabled) RefreshDisplay();
		}

		public void AddFinishingTouches() {
			ComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			ComboBox1.GotFocus += new EventHandler(ComboBox1_GotFocus);
			ComboBox1.SelectedIndexChanged += new EventHandler(ComboBox1_SelectedIndexChanged);
			FinishingTouchesApplied = true;
		}

		public void RefreshDisplay() {
			if (!FinishingTouchesApplied && (Parent == null || Parent.Enabled)) AddFinishingTouches();

			// While the list holds at most one item it holds only the current string; once it
			// holds the whole table, the index is selected directly. Selecting the lone item
			// fires the change handler with index 0, so the index as read is put back.
			short strIndex = StrIndex;
			if (ComboBox1.Items.Count != Manager.Map.Strings.StringsList.Length && ComboBox1.Items.Count <= 1) {
				ComboBox1.Items.Clear();
				ComboBox1.Items.Add(Manager.Map.Strings.StringsList[StrIndex]);
				ComboBox1.SelectedIndex = 0;
			} else ComboBox1.SelectedIndex = StrIndex;
			StrIndex = strIndex;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// On first focus the one-item list is replaced by the whole string table, so list index
		/// equals string index.
		/// </summary>
		private void ComboBox1_GotFocus(object sender, EventArgs e) {
			if (ComboBox1.Items.Count != Manager.Map.Strings.StringsList.Length && ComboBox1.Items.Count <= 1) {
				ComboBox1.Items.Clear();
				ComboBox1.Items.AddRange(Manager.Map.Strings.StringsList);
				ComboBox1.SelectedIndex = StrIndex;
			}
		}

		private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e) {
			// The list index is stored directly as the string index. That matches once the full
			// table is loaded; while only the current string is listed it gives 0, which
			// RefreshDisplay undoes.
			StrIndex = (short)ComboBox1.SelectedIndex;
		}

		#endregion
	}
	#endregion
	#region ValueNode
	/// <summary>
	/// Node for one numeric field; NodeType picks its size, how it is read and written, and how
	/// typed text is parsed.
	/// </summary>
	public class ValueNode : BaseNode {

		#region Variables

		/// <summary>
		/// Boxed as the exact type that Read or the text handler produces for this NodeType, so the
		/// unboxing casts in Write match.
		/// </summary>
		private object __value__;

		private Label __label1__;
		private ExTextBox __textBox1__;
		private Label __label2__;

		#endregion
		
		#region Properties

		public object Value { get { return __value__; } set { __value__ = value; } }

		public Label Label1 { get { return __label1__; } set { __label1__ = value; } }
		public ExTextBox TextBox1 { get { return __textBox1__; } set { __textBox1__ = value; } }
		public Label Label2 { get { return __label2__; } set { __label2__ = value; } }

		#endregion

		#region Constructor

		public ValueNode(PluginManager Manager, StructNode Parent, NodeType NodeType, string Name, int Offset, bool Visible) {
			this.Manager = Manager;
			this.Parent = Parent;
			this.NodeType = NodeType;
			this.Name = Name == null ? string.Empty : Name;
			this.Offset = Offset;

			// Types not listed keep Size 0.
			switch (NodeType) {
				case NodeType.Byte: Size = 1; break;
				case NodeType.Short: Size = 2; break;
				case NodeType.UShort: Size = 2; break;
				case NodeType.Long: Size = 4; break;
				case NodeType.ULong: Size = 4; break;
				case NodeType.Quad: Size = 8; break;
				case NodeType.UQuad: Size = 8; break;
				case NodeType.Float: Size = 4; break;
				case NodeType.Double: Size = 8; break;
			}

			this.Visible = Visible;

			OnDisplay = false;
			FinishingTouchesApplied = false;
			ControlCount = 3;
		}

		#endregion

		#region Reading

		public override void Read(BitReader br, int seekOffset) {
			br.BaseStream.Position = seekOffset + Offset;

			switch (NodeType) {
				case NodeType.Byte: Value = br.ReadByte(); break;
				case NodeType.Short: Value = br.ReadInt16(); break;
				case NodeType.UShort: Value = br.ReadUInt16(); break;
				case NodeType.Long: Value = br.ReadInt32(); break;
				case NodeType.ULong: Value = br.ReadUInt32(); break;
				case NodeType.Quad: Value = br.ReadInt64(); break;
				case NodeType.UQuad: Value = br.ReadUInt64(); break;
				case NodeType.Float: Value = br.ReadSingle(); break;
				case NodeType.Double: Value = br.ReadDouble(); break;
			}

			if (OnDisplay) RefreshDisplay();
		}

		public override void Write(BitWriter bw, int seekOffset) {
			bw.BaseStream.Position = seekOffset + Offset;

			switch (NodeType) {
				// Each cast unboxes to the same type that Read stored, so Value must already be
				// set by Read or the text box.
				case NodeType.Byte: bw.Write((byte)Value); break;
				case NodeType.Short: bw.Write((short)Value); break;
				case NodeType.UShort: bw.Write((ushort)Value); break;
				case NodeType.Long: bw.Write((int)Value); break;
				case NodeType.ULong: bw.Write((uint)Value); break;
				case NodeType.Quad: bw.Write((long)Value); break;
				case NodeType.UQuad: bw.Write((ulong)Value); break;
				case NodeType.Float: bw.Write((float)Value); break;
				case NodeType.Double: bw.Write((double)Value); break;
			}
		}

		#endregion

		#region Displaying

		public override void ParseForViewing(Control[] collection, ref int cIndex, int xpos, ref int ypos) {
			if (Label1 == null) Label1 = new Label();
			Label1.Text = NodeType.ToString();
			Label1.Left = xpos;
			Label1.Top = ypos;
			Label1.Size = Label1.PreferredSize;
			collection[cIndex++] = Label1;
			xpos += PluginManager.BoxUsersStart;

			ypos -= 3;
			if (TextBox1 == null) TextBox1 = new ExTextBox();
			TextBox1.Left = xpos;
			TextBox1.Top = ypos;
			collection[cIndex++] = TextBox1;
			xpos += TextBox1.Width + 2;

			ypos += 3;
			if (Label2 == null) Label2 = new Label();
			Label2.Text = Name;
			Label2.Left = xpos;
			Label2.Top = ypos;
			Label2.Size = Label2.PreferredSize;
			collection[cIndex++] = Label2;
			ypos += TextBox1.Height + 6;

			OnDisplay = true;
			if (Parent == null || Parent.Enabled) RefreshDisplay();
		}

		public void AddFinishingTouches() {
			TextBox1.TextChanged += new EventHandler(TextBox1_TextChanged);
			FinishingTouchesApplied = true;
		}

		public void RefreshDisplay() {
			if (!FinishingTouchesApplied && (Parent == null || Parent.Enabled)) AddFinishingTouches();

			// Tag keeps the last text that parsed and is set before Text, so the text handler can
			// fall back to it. Value must already hold a read value here, since ToString is called
			// on it.
			TextBox1.Tag = Value.ToString();
			TextBox1.Text = Value.ToString();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Text is accepted only if it parses as the node's type. Otherwise the text is put back
		/// from Tag, the last good value, which fires this handler again with text that parses.
		/// Example for Byte: from 25, typing 256 fails and the box shows 25 again; an empty box
		/// also reverts.
		/// </summary>
		private void TextBox1_TextChanged(object sender, EventArgs e) {
			switch (NodeType) {
				case NodeType.Byte: {
					byte item;
					if (byte.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.Short: {
					short item;
					if (short.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.UShort: {
					ushort item;
					if (ushort.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.Long: {
					int item;
					if (int.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.ULong: {
					uint item;
					if (uint.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.Quad: {
					long item;
					if (long.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.UQuad: {
					ulong item;
					if (ulong.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				// Float and Double parse with the current culture's number format.
				case NodeType.Float: {
					float item;
					if (float.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
				case NodeType.Double: {
					double item;
					if (double.TryParse(TextBox1.Text, out item)) {
						Value = item;
						TextBox1.Tag = TextBox1.Text;
					} else TextBox1.Text = TextBox1.Tag.ToString();
				} break;
			}
		}

		#endregion
	}
	#endregion
}
