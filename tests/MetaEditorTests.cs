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
        const int Meta = 0x8000, Chunks = 0x19800, MM = MapMaker.MapMagic;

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

        /// <summary>
        /// The masterchief biped's meta, with two weapon chunks, read through its plugin into a
        /// MetaEditorPanel as a caller of the library does it.
        /// </summary>
        static Map Show(out MetaEditorPanel editor)
        {
            string plugins = Helpers.TempDir();
            File.WriteAllText(Path.Combine(plugins, "bipd.dta"), Plugin);
            PluginManager.PluginDirectory = plugins + Path.DirectorySeparatorChar;

            var map = new Map(MapMaker.Make(bw =>
            {
                MapMaker.At(bw, Meta).Write(1000);
                bw.Write(2);
                bw.Write(Chunks + MM);
                MapMaker.At(bw, Meta + 20).Write("vehi");
                MapMaker.At(bw, Meta + 32).Write(unchecked((int)0xE0010001));
                bw.Write((short)3);
                MapMaker.At(bw, Meta + 40).Write((byte)0x05);
                MapMaker.At(bw, Meta + 42).Write((short)1);
                bw.Write("chief");
                MapMaker.At(bw, Meta + 60).Write(Encoding.Unicode.GetBytes("Spartan"));
                MapMaker.At(bw, Meta + 92).Write(BitConverter.GetBytes(0.5f));
                MapMaker.At(bw, Meta + 104).Write((byte)9);
                MapMaker.At(bw, Meta + 106).Write((short)-5);
                bw.Write((ushort)60000);
                MapMaker.At(bw, Meta + 112).Write(4000000000u);
                bw.Write(1.5f);
                bw.Write(-7L);
                bw.Write(9000000000000000000UL);
                bw.Write(2.25);
                Chunk(bw, Chunks, 7, "weap", unchecked((int)0xE0030003), 1);
                Chunk(bw, Chunks + 24, 8, "vehi", unchecked((int)0xE0010001), 2);
            }));

            Preferences.Read();
            map.Tags.SelectedIndex = 0;
            Assert.True(map.PluginManager.ReadPlugin("bipd"));
            editor = new MetaEditorPanel();
            editor.OnResizeHandler += map.PluginManager.OnPanelResize;
            editor.AddControlRange(map.PluginManager.ParseForViewing(editor.EditorWidth));
            return map;
        }

        static void Chunk(BitWriter bw, int at, short count, string type, int identity, short stringId)
        {
            MapMaker.At(bw, at).Write(count);
            MapMaker.At(bw, at + 4).Write(type);
            MapMaker.At(bw, at + 16).Write(identity);
            bw.Write(stringId);
        }

        static T Node<T>(Map map, string name) where T : BaseNode
        {
            return map.PluginManager.CurrentPlugin.Nodes.OfType<T>().First(n => n.Name == name);
        }

        static void Focus(Control control)
        {
            typeof(Control).GetMethod("OnGotFocus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ShowsTheValuesInTheFile()
        {
            MetaEditorPanel editor;
            Map map = Show(out editor);

            var values = map.PluginManager.CurrentPlugin.Nodes.OfType<ValueNode>().Select(n => n.Name + "=" + n.TextBox1.Text);
            Assert.Equal(new[] { "health=1000", "count=7", "never=", "b=9", "s=-5", "us=60000", "ul=4000000000", "f=1.5", "q=-7",
                "uq=9000000000000000000", "d=2.25" }, values);
            Assert.Equal("chief", Node<StringNode>(map, "label").TextBox1.Text);
            Assert.Equal("Spartan", Node<StringNode>(map, "title").TextBox1.Text);
            Assert.Equal("0.5", map.PluginManager.CurrentPlugin.Nodes.OfType<UnknownNode>().Single().TextBox1.Text);
            Assert.Equal("pad(8B)", Node<VoidNode>(map, "pad").Label2.Text);

            TagRefNode vehicle = Node<TagRefNode>(map, "vehicle"), weapon = Node<TagRefNode>(map, "weapon");
            Assert.Equal(@"vehi objects\vehicles\warthog\warthog", vehicle.ComboBox1.SelectedItem + " " + vehicle.ComboBox2.SelectedItem);
            Assert.Equal(@"weap objects\weapons\rifle\rifle", weapon.ComboBox1.SelectedItem + " " + weapon.ComboBox2.SelectedItem);
            Assert.Equal("gamma", Node<StringIDNode>(map, "sid").ComboBox1.SelectedItem);
            Assert.Equal("alpha", Node<StringIDNode>(map, "kind").ComboBox1.SelectedItem);

            CheckedListBox flags = Node<BitmaskNode>(map, "flags").CheckedListBox1;
            Assert.Equal(new object[] { "alive", "armed" }, flags.CheckedItems.Cast<object>());
            Assert.Equal("01: on", Node<EnumNode>(map, "mode").ComboBox1.SelectedItem);

            // A struct with chunks is enabled and its children read the first chunk; one with
            // none stays disabled.
            Assert.True(Node<StructNode>(map, "Weapons").Panel1.Enabled);
            Assert.False(Node<StructNode>(map, "Empty").Panel1.Enabled);

            editor.Width = 600;
            Assert.Equal(editor.EditorWidth - 12, Node<StructNode>(map, "Weapons").Panel1.Width);

            Assert.False(map.PluginManager.ReadPlugin("effe"));
        }

        [Fact]
        public void WriteChangesExactlyTheEditedBytes()
        {
            MetaEditorPanel editor;
            Map map = Show(out editor);
            byte[] before = File.ReadAllBytes(map.FileName);

            Node<ValueNode>(map, "health").TextBox1.Text = "1234";
            Node<BitmaskNode>(map, "flags").CheckedListBox1.SetItemChecked(1, true);
            Node<EnumNode>(map, "mode").ComboBox1.SelectedIndex = 2;
            Node<StringNode>(map, "label").TextBox1.Text = "arbiter";

            TagRefNode vehicle = Node<TagRefNode>(map, "vehicle");
            vehicle.ComboBox1.SelectedItem = "bipd";
            Focus(vehicle.ComboBox2);
            vehicle.ComboBox2.SelectedItem = @"objects\characters\elite\elite";

            StructNode weapons = Node<StructNode>(map, "Weapons");
            Focus(weapons.ComboBox1);
            weapons.ComboBox1.SelectedIndex = 1;
            Assert.Equal("8", Node<ValueNode>(map, "count").TextBox1.Text);
            Node<ValueNode>(map, "count").TextBox1.Text = "9";

            map.PluginManager.Write();

            byte[] after = File.ReadAllBytes(map.FileName);
            var changed = Enumerable.Range(0, before.Length).Where(i => before[i] != after[i]).ToArray();
            Assert.Equal(new[] { 0x8002, 0x8003, 0x8014, 0x8015, 0x8016, 0x8017, 0x8021, 0x8023, 0x8028, 0x802B,
                0x802C, 0x802D, 0x802E, 0x802F, 0x8030, 0x8031, 0x8032, Chunks + 25 }, changed);
            using (var br = new BitReader(new MemoryStream(after), Endian.Big))
            {
                br.BaseStream.Position = Meta;
                Assert.Equal(1234, br.ReadInt32());
                br.BaseStream.Position = Meta + 20;
                Assert.Equal("bipd", br.ReadString(4));
                br.BaseStream.Position = Meta + 32;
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
            map.PluginManager.RefreshControls();
            Assert.Equal("42", Node<ValueNode>(map, "health").TextBox1.Text);
        }
    }
}
