/*
 * Drives the meta editor as a user of the library would: a plugin is saved to a temporary plugin
 * folder, a map is built whose masterchief biped meta and reflexive chunks hold known values, the
 * plugin is read for that tag, and its controls fill a MetaEditorPanel. The tests then read the
 * controls each node made, change some, write, and compare the file's bytes. Other cases cover
 * option order in bitmasks and enums, hidden unnamed bits, tag references without a type, and a
 * block nested in a block whose chunk is switched.
 */
using System;
using System.Extended;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using H3UtilityToolkit;
using H3UtilityToolkit.Misc;
using H3UtilityToolkit.PluginStuffs;
using Xunit;

namespace Dranotra.Tests
{
    public class MetaEditorTests
    {
        /// <summary>
        /// Meta is the first tag's meta offset in MapMaker; Chunks is where the Weapons chunks are
        /// written, inside the file; MM is the map magic that stored pointers carry.
        /// </summary>
        const int Meta = 0x8000, Chunks = 0x19800, MM = MapMaker.MapMagic;

        /// <summary>
        /// Every field sits at an offset Show writes: Weapons at 4 is a reflexive with its count at
        /// 4 and pointer at 8 and 24-byte chunks, Empty at 12 is left with a zero count, and the
        /// tag reference at 20 has its type there and its identity 12 bytes on, at 32.
        /// </summary>
        const string Plugin = @"<plugin class=""bipd"" headerlen=""1248"">
  <long name=""health"" offset=""0"" />
  <struct name=""Weapons"" offset=""4"" size=""24"">
    <short name=""count"" offset=""0"" />
    <tagref name=""weapon"" offset=""4"" hastagtype=""true"" />
    <stringid name=""kind"" offset=""20"" />
  </struct>
  <struct name=""Empty"" offset=""12"" size=""8"">
    <byte name=""never"" offset=""0"" />
  </struct>
  <tagref name=""vehicle"" offset=""20"" hastagtype=""true"" />
  <stringid name=""sid"" offset=""36"" />
  <bitmask8 name=""flags"" offset=""40""><option name=""alive"" value=""0"" /><option name=""armed"" value=""2"" /></bitmask8>
  <enum16 name=""mode"" offset=""42""><option name=""off"" value=""0"" /><option name=""on"" value=""1"" /><option name=""auto"" value=""2"" /></enum16>
  <ascii name=""label"" offset=""44"" size=""16"" />
  <unicode name=""title"" offset=""60"" size=""32"" />
  <unknown offset=""92"" size=""4"" />
  <void name=""pad"" offset=""96"" size=""8"" />
  <byte name=""b"" offset=""104"" />
  <short name=""s"" offset=""106"" />
  <ushort name=""us"" offset=""108"" />
  <ulong name=""ul"" offset=""112"" />
  <float name=""f"" offset=""116"" />
  <quad name=""q"" offset=""120"" />
  <uquad name=""uq"" offset=""128"" />
  <double name=""d"" offset=""136"" />
</plugin>";

        // Options out of bit and value order and past the bitmask's bits, a tag reference
        // without a tag type, and a block nested in a block.
        const string Hidden = @"<plugin class=""bipd"" headerlen=""1248"">
  <bitmask8 name=""flags"" offset=""200""><option name=""armed"" value=""2"" /><option name=""alive"" value=""0"" /><option name=""huge"" value=""9"" /></bitmask8>
  <enum8 name=""mode"" offset=""201""><option name=""auto"" value=""10"" /><option name=""off"" value=""0"" /><option name=""on"" value=""3"" /></enum8>
  <tagref name=""owner"" offset=""204"" hastagtype=""false"" />
  <struct name=""Seats"" offset=""208"" size=""8"">
    <struct name=""Doors"" offset=""0"" size=""4"">
      <long name=""hinge"" offset=""0"" />
    </struct>
  </struct>
</plugin>";

        /// <summary>
        /// The masterchief biped's meta, with two weapon chunks and what fill adds, read through
        /// the plugin into a MetaEditorPanel as a caller of the library does it.
        /// </summary>
        static Map Show(out MetaEditorPanel editor, string plugin = Plugin, Action<BitWriter> fill = null, bool hideUnnamed = false)
        {
            // A new folder per call, so no plugin written by another test is found.
            string plugins = Helpers.TempDir();
            File.WriteAllText(Path.Combine(plugins, "bipd.dta"), plugin);
            PluginManager.PluginDirectory = plugins + Path.DirectorySeparatorChar;

            var map = new Map(MapMaker.Make(bw =>
            {
                // Health 1000 at 0, then the Weapons count 2 and its pointer to Chunks, the
                // warthog's type and identity at 20 and 32, and the short 3 at 36 that selects
                // gamma, the fourth string id.
                MapMaker.At(bw, Meta).Write(1000);
                bw.Write(2);
                bw.Write(Chunks + MM);
                MapMaker.At(bw, Meta + 20).Write("vehi");
                MapMaker.At(bw, Meta + 32).Write(unchecked((int)0xE0010001));
                bw.Write((short)3);
                MapMaker.At(bw, Meta + 40).Write((byte)0x05);
                MapMaker.At(bw, Meta + 42).Write((short)1);
                bw.Write("chief");
                // Encoding.Unicode is UTF-16 little-endian, 14 bytes of the 32-byte field, the
                // rest left zero.
                MapMaker.At(bw, Meta + 60).Write(Encoding.Unicode.GetBytes("Spartan"));
                // One step above 1f, shown rounded as "1".
                MapMaker.At(bw, Meta + 92).Write(new byte[] { 1, 0, 0x80, 0x3F });
                MapMaker.At(bw, Meta + 104).Write((byte)9);
                MapMaker.At(bw, Meta + 106).Write((short)-5);
                bw.Write((ushort)60000);
                // 4000000000 does not fit an int, so it checks that ulong shows unsigned.
                MapMaker.At(bw, Meta + 112).Write(4000000000u);
                bw.Write(1.5f);
                bw.Write(-7L);
                bw.Write(9000000000000000000UL);
                bw.Write(2.25);
                // Two chunks: count 7 with the rifle and alpha, count 8 with the warthog and beta.
                Chunk(bw, Chunks, 7, "weap", unchecked((int)0xE0030003), 1);
                Chunk(bw, Chunks + 24, 8, "vehi", unchecked((int)0xE0010001), 2);
                if (fill != null) fill(bw);
            }));

            // Preferences are read first; hideUnnamed then clears VisibleFalse from the static
            // VisibleMask.
            Preferences.Read();
            if (hideUnnamed) PluginManager.VisibleMask &= ~NodeType.VisibleFalse;
            // Tag 0 is the masterchief biped, whose meta is at Meta; ReadPlugin finds the plugin
            // by its class "bipd".
            map.Tags.SelectedIndex = 0;
            Assert.True(map.PluginManager.ReadPlugin("bipd"));
            editor = new MetaEditorPanel();
            // Resizes of the panel go to the plugin manager, which sizes the struct panels to the
            // editor's width.
            editor.OnResizeHandler += map.PluginManager.OnPanelResize;
            editor.AddControlRange(map.PluginManager.ParseForViewing(editor.EditorWidth));
            return map;
        }

        /// <summary>
        /// Writes one 24-byte chunk as Weapons reads it: a short count at 0, the type at 4, the
        /// identity at 16 and a short string id at 20.
        /// </summary>
        static void Chunk(BitWriter bw, int at, short count, string type, int identity, short stringId)
        {
            MapMaker.At(bw, at).Write(count);
            MapMaker.At(bw, at + 4).Write(type);
            MapMaker.At(bw, at + 16).Write(identity);
            bw.Write(stringId);
        }

        /// <summary>
        /// Nodes inside structs are in the same list, so nested fields such as count are found by
        /// name too.
        /// </summary>
        static T Node<T>(Map map, string name) where T : BaseNode
        {
            return map.PluginManager.CurrentPlugin.Nodes.OfType<T>().First(n => n.Name == name);
        }

        static void Focus(Control control)
        {
            // OnGotFocus is protected, so it is called by reflection to stand in for a user
            // entering the combo box; the tests do this before changing a selection.
            typeof(Control).GetMethod("OnGotFocus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ShowsTheValuesInTheFile()
        {
            MetaEditorPanel editor;
            Map map = Show(out editor);

            // Values come in plugin order with struct children in place; "never" stays empty
            // because Empty has no chunks.
            var values = map.PluginManager.CurrentPlugin.Nodes.OfType<ValueNode>().Select(n => n.Name + "=" + n.TextBox1.Text);
            Assert.Equal(new[] { "health=1000", "count=7", "never=", "b=9", "s=-5", "us=60000", "ul=4000000000", "f=1.5", "q=-7",
                "uq=9000000000000000000", "d=2.25" }, values);
            Assert.Equal("chief", Node<StringNode>(map, "label").TextBox1.Text);
            Assert.Equal("Spartan", Node<StringNode>(map, "title").TextBox1.Text);
            Assert.Equal("1", map.PluginManager.CurrentPlugin.Nodes.OfType<UnknownNode>().Single().TextBox1.Text);
            // A void node's label shows its name and byte size.
            Assert.Equal("pad(8B)", Node<VoidNode>(map, "pad").Label2.Text);

            TagRefNode vehicle = Node<TagRefNode>(map, "vehicle"), weapon = Node<TagRefNode>(map, "weapon");
            // The first combo box shows the class and the second the path of the tag that the
            // stored identity names.
            Assert.Equal(@"vehi objects\vehicles\warthog\warthog", vehicle.ComboBox1.SelectedItem + " " + vehicle.ComboBox2.SelectedItem);
            Assert.Equal(@"weap objects\weapons\rifle\rifle", weapon.ComboBox1.SelectedItem + " " + weapon.ComboBox2.SelectedItem);
            Assert.Equal("gamma", Node<StringIDNode>(map, "sid").ComboBox1.SelectedItem);
            Assert.Equal("alpha", Node<StringIDNode>(map, "kind").ComboBox1.SelectedItem);

            CheckedListBox flags = Node<BitmaskNode>(map, "flags").CheckedListBox1;
            // The byte 0x05 sets bits 0 and 2, the alive and armed options.
            Assert.Equal(new object[] { "alive", "armed" }, flags.CheckedItems.Cast<object>());
            // Enum items show the value in two digits before the name, so 1 reads "01: on".
            Assert.Equal("01: on", Node<EnumNode>(map, "mode").ComboBox1.SelectedItem);

            // A struct with chunks is enabled and its children read the first chunk; one with
            // none stays disabled.
            Assert.True(Node<StructNode>(map, "Weapons").Panel1.Enabled);
            Assert.False(Node<StructNode>(map, "Empty").Panel1.Enabled);

            editor.Width = 600;
            // After a resize a struct panel is 12 narrower than the editor's width.
            Assert.Equal(editor.EditorWidth - 12, Node<StructNode>(map, "Weapons").Panel1.Width);

            // Scrolled to the bottom, the editor stays there when more controls make it taller.
            VScrollBar bar = Helpers.Field<VScrollBar>(editor, "vScrollBar1");
            // Maximum - LargeChange is the bar's bottom position.
            bar.Value = bar.Maximum - bar.LargeChange;
            editor.AddControlRange(new Control[] { new Label { Top = bar.Maximum + 500 } });
            Assert.Equal(bar.Maximum - bar.LargeChange, bar.Value);

            // A plugin that another program holds open, sharing only reading, is read all the same.
            using (new FileStream(map.PluginManager.CurrentPlugin.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(map.PluginManager.ReadPlugin("bipd"));
            // No plugin file exists for effe, so reading one fails.
            Assert.False(map.PluginManager.ReadPlugin("effe"));
        }

        [Fact]
        public void WriteChangesExactlyTheEditedBytes()
        {
            MetaEditorPanel editor;
            Map map = Show(out editor);
            byte[] before = File.ReadAllBytes(map.FileName);

            Node<ValueNode>(map, "health").TextBox1.Text = "1234";
            // With unnamed bits visible there is a row per bit, so row 1 is bit 1 and 0x05 becomes
            // 0x07.
            Node<BitmaskNode>(map, "flags").CheckedListBox1.SetItemChecked(1, true);
            // Index 2 is "auto", value 2.
            Node<EnumNode>(map, "mode").ComboBox1.SelectedIndex = 2;
            Node<StringNode>(map, "label").TextBox1.Text = "arbiter";

            TagRefNode vehicle = Node<TagRefNode>(map, "vehicle");
            vehicle.ComboBox1.SelectedItem = "bipd";
            Focus(vehicle.ComboBox2);
            // Only bytes that differ count: "bipd" replaces all four bytes of "vehi", and the
            // elite's identity 0xE0020002 differs from the warthog's only at 0x8021 and 0x8023.
            vehicle.ComboBox2.SelectedItem = @"objects\characters\elite\elite";

            StructNode weapons = Node<StructNode>(map, "Weapons");
            Focus(weapons.ComboBox1);
            // Choosing chunk 1 reloads the struct's children from the second chunk, so count shows
            // 8; 9 then changes only the count's low byte at Chunks + 25.
            weapons.ComboBox1.SelectedIndex = 1;
            Assert.Equal("8", Node<ValueNode>(map, "count").TextBox1.Text);
            Node<ValueNode>(map, "count").TextBox1.Text = "9";

            map.PluginManager.Write();

            byte[] after = File.ReadAllBytes(map.FileName);
            var changed = Enumerable.Range(0, before.Length).Where(i => before[i] != after[i]).ToArray();
            // Health 1000 to 1234 changes only its two low bytes, and "arbiter" over "chief"
            // changes seven bytes from 0x802C.
            Assert.Equal(new[] { 0x8002, 0x8003, 0x8014, 0x8015, 0x8016, 0x8017, 0x8021, 0x8023, 0x8028, 0x802B,
                0x802C, 0x802D, 0x802E, 0x802F, 0x8030, 0x8031, 0x8032, Chunks + 25 }, changed);
            using (var br = new BitReader(new MemoryStream(after), Endian.Big))
            {
                br.BaseStream.Position = Meta;
                Assert.Equal(1234, br.ReadInt32());
                br.BaseStream.Position = Meta + 20;
                Assert.Equal("bipd", br.ReadString(4));
                br.BaseStream.Position = Meta + 32;
                // The written identity is the elite's, tag 2.
                Assert.Equal(map.Tags.TagsList[2].Identity, br.ReadInt32());
                br.BaseStream.Position = Meta + 40;
                Assert.Equal(0x07, br.ReadByte());
                br.BaseStream.Position = Meta + 42;
                Assert.Equal(2, br.ReadInt16());
                Assert.Equal("arbiter", br.ReadCString(16));
                br.BaseStream.Position = Chunks + 24;
                Assert.Equal(9, br.ReadInt16());
            }

            // A refresh reads the file again into the same controls.
            using (var bw = new BitWriter(map.FileName, Endian.Big))
                MapMaker.At(bw, Meta).Write(42);
            // RefreshControls reads the file again into the controls already shown.
            map.PluginManager.RefreshControls();
            Assert.Equal("42", Node<ValueNode>(map, "health").TextBox1.Text);
        }

        [Fact]
        public void HiddenUnnamedValuesUntypedTagRefsAndNestedBlocks()
        {
            MetaEditorPanel editor;
            Map map = Show(out editor, Hidden, bw =>
            {
                // Flags 0x04 (bit 2, armed) at 200 and mode 3 at 201; the untyped owner identity
                // at 204; Seats with 2 chunks at 0x19900, its first chunk left zero, its second at
                // 0x19908 holding one Doors chunk at 0x19A00 with hinge 77.
                MapMaker.At(bw, Meta + 200).Write((byte)0x04);
                bw.Write((byte)3);
                MapMaker.At(bw, Meta + 204).Write(unchecked((int)0xE0020002));
                bw.Write(2);
                bw.Write(0x19900 + MM);
                MapMaker.At(bw, 0x19908).Write(1);
                bw.Write(0x19A00 + MM);
                MapMaker.At(bw, 0x19A00).Write(77);
            }, true);

            // Only named bits and values are listed, each checked or selected by its own value.
            CheckedListBox flags = Node<BitmaskNode>(map, "flags").CheckedListBox1;
            // The option at value 9 is dropped since an 8-bit mask has bits 0 to 7, and the rest
            // are listed by bit, not plugin order.
            Assert.Equal(new object[] { "alive", "armed" }, flags.Items.Cast<object>());
            Assert.Equal(new object[] { "armed" }, flags.CheckedItems.Cast<object>());
            ComboBox mode = Node<EnumNode>(map, "mode").ComboBox1;
            // Enum options are listed by value.
            Assert.Equal(new object[] { "00: off", "03: on", "10: auto" }, mode.Items.Cast<object>());
            Assert.Equal("03: on", mode.SelectedItem);

            // With no type field the tag is found from the identity alone.
            Assert.Equal(@"objects\characters\elite\elite", Node<TagRefNode>(map, "owner").ComboBox2.SelectedItem);

            // A block empty in its parent's first chunk is usable in a chunk where it has entries.
            StructNode seats = Node<StructNode>(map, "Seats");
            Assert.False(Node<StructNode>(map, "Doors").Panel1.Enabled);
            Focus(seats.ComboBox1);
            seats.ComboBox1.SelectedIndex = 1;
            Assert.True(Node<StructNode>(map, "Doors").Panel1.Enabled);
            Assert.Equal("77", Node<ValueNode>(map, "hinge").TextBox1.Text);

            // Checking alive gives 0x05 and index 2 selects auto, value 10; the two bytes after it
            // and the owner's identity stay as they were.
            flags.SetItemChecked(0, true);
            mode.SelectedIndex = 2;
            map.PluginManager.Write();
            byte[] after = File.ReadAllBytes(map.FileName);
            Assert.Equal(new byte[] { 0x05, 10, 0, 0, 0xE0, 0x02, 0x00, 0x02 }, after.Skip(Meta + 200).Take(8));
        }
    }
}
