/*
 * Checks plugin conversion between the DTA, ENT and C# formats by writing a sample plugin to a
 * temporary folder, converting it and comparing the tree the converter read, flattened by
 * LastRead, with expected lines. In-process conversions go through PluginManager.ConvertPlugin. C#
 * conversions go through Program.Run in a child process, which leaves this process's
 * PluginConverter.ConvertInfo untouched. The form tests drive the PluginConverter window through
 * private controls fetched with Helpers.Field. The mass conversion test swaps
 * PluginManager.PluginDirectory and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using H3UtilityToolkit.PluginStuffs;
using Xunit;

namespace Dranotra.Tests
{
    public class PluginConverterTests
    {
        // One node of each kind, nested structs, an empty (self-closing) struct, bitmask and enum
        // followed by siblings and options.
        const string Plugin = @"<plugin class=""bipd"" headerlen=""1248"">
  <revision author=""me"" version=""1.5"" comment=""first"" />
  <revision author=""you"" version=""2"" comment=""second"" />
  <long name=""health"" offset=""0"" visible=""true"" />
  <struct name=""Weapons"" offset=""4"" size=""24"" visible=""true"">
    <short name=""count"" offset=""0"" visible=""true"" />
    <tagref name=""weapon"" offset=""4"" hastagtype=""true"" visible=""true"" />
    <struct name=""Inner"" offset=""20"" size=""8"" visible=""true"" />
  </struct>
  <struct name=""Empty"" offset=""16"" size=""4"" visible=""true"" />
  <bitmask8 name=""flags"" offset=""28"" visible=""true"" />
  <enum16 name=""mode"" offset=""30"" visible=""true"">
    <option name=""off"" value=""0"" />
    <option name=""on"" value=""1"" />
  </enum16>
  <stringid name=""sid"" offset=""36"" visible=""true"" />
  <ascii name=""label"" offset=""40"" size=""32"" visible=""true"" />
  <unicode name=""title"" offset=""72"" size=""64"" visible=""true"" />
  <unknown offset=""136"" size=""4"" visible=""false"" />
  <void name=""pad"" offset=""140"" size=""8"" visible=""true"" />
  <byte name=""b"" offset=""148"" visible=""true"" />
  <float name=""f"" offset=""152"" visible=""true"" />
  <ushort name=""us"" offset=""164"" visible=""true"" />
</plugin>";

        /// <summary>
        /// Expected LastRead lines for Plugin: type, name, offset, size, parent name or "-", then
        /// any options. Where the source gives no size, the number follows the element kind, as
        /// tagref gives 16 and bitmask8 gives 8. The unnamed unknown leaves an empty field, hence
        /// its double space.
        /// </summary>
        static readonly string[] PluginNodes = {
            "Long health 0 4 -", "Reflexive Weapons 4 24 -", "Short count 0 2 Weapons",
            "TagRef weapon 4 16 Weapons", "Reflexive Inner 20 8 Weapons", "Reflexive Empty 16 4 -",
            "Bitmask flags 28 8 -", "Enum mode 30 16 - off=0 on=1", "StringID sid 36 2 -",
            "String label 40 32 -", "String title 72 64 -", "Unknown  136 4 -", "Void pad 140 8 -",
            "Byte b 148 1 -", "Float f 152 4 -", "UShort us 164 2 -" };

        /// <summary>
        /// What the last conversion read: one line per node, then the revisions.
        /// </summary>
        static List<string> LastRead()
        {
            // ConvertInfo is static and holds what the latest ConvertPlugin call in this process
            // read, so this must be called right after an in-process conversion.
            var lines = new List<string>();
            foreach (BaseNode node in H3UtilityToolkit.PluginStuffs.PluginConverter.ConvertInfo.Nodes)
            {
                // Only enum and bitmask nodes carry options; every other node gets an empty list,
                // so the Concat below adds nothing.
                var options = node is EnumNode ? ((EnumNode)node).OptionNodes : node is BitmaskNode ? ((BitmaskNode)node).OptionNodes : new List<OptionNode>();
                // Top-level nodes print "-" for their parent, nested ones their parent's name, as
                // in "Short count 0 2 Weapons".
                lines.Add(string.Join(" ", new[] { node.NodeType.ToString(), node.Name, node.Offset.ToString(), node.Size.ToString(),
                    node.Parent == null ? "-" : node.Parent.Name }.Concat(options.Select(o => o.Name + "=" + o.Value))));
            }
            // Revisions follow all nodes, so expected lists end with them.
            foreach (Revision revision in H3UtilityToolkit.PluginStuffs.PluginConverter.ConvertInfo.Revisions)
                lines.Add(string.Format("revision {0} {1} {2}", revision.Author, revision.Version, revision.Comment));
            return lines;
        }

        [Fact]
        public void DtaToEntAndBackKeepsTheTree()
        {
            string dir = Helpers.TempDir();
            File.WriteAllText(Path.Combine(dir, "bipd.dta"), Plugin);

            PluginManager.ConvertPlugin(Path.Combine(dir, "bipd.dta"), PluginManager.PluginType.DTA, Path.Combine(dir, "bipd.ent"), PluginManager.PluginType.ENT);
            // Kept as a List so the entry at index 12, the void, can be changed for the round trip
            // below.
            var expected = PluginNodes.Concat(new[] { "revision me 1.5 first", "revision you 2 second" }).ToList();
            Assert.Equal(expected, LastRead());

            // The converter writes the empty struct, bitmask and enum as self-closing elements.
            string ent = File.ReadAllText(Path.Combine(dir, "bipd.ent"));
            // The Boolean is written in .NET's "True" form rather than the source's lower-case
            // "true".
            Assert.Contains("<bitmask8 name=\"flags\" offset=\"28\" visible=\"True\" />", ent);

            PluginManager.ConvertPlugin(Path.Combine(dir, "bipd.ent"), PluginManager.PluginType.ENT, Path.Combine(dir, "back.dta"), PluginManager.PluginType.DTA);
            // The entity format names neither unknowns nor voids, and gives unknowns 4 bytes.
            expected[12] = "Void  140 8 -";
            Assert.Equal(expected, LastRead());

            // Converting the round-tripped DTA again yields the same list, so a second round trip
            // loses nothing more.
            PluginManager.ConvertPlugin(Path.Combine(dir, "back.dta"), PluginManager.PluginType.DTA, Path.Combine(dir, "again.ent"), PluginManager.PluginType.ENT);
            Assert.Equal(expected, LastRead());
        }

        [Fact]
        public void DtaToCSharpAndBackKeepsTheFields()
        {
            string dir = Helpers.TempDir();
            string dta = Path.Combine(dir, "bipd.dta"), cs = Path.Combine(dir, "bipd.cs"), back = Path.Combine(dir, "back.dta");
            File.WriteAllText(dta, Plugin);

            // A C# plugin is compiled against the Halo3Map.dll beside the program.
            Program.Run("convert", dta, "DTA", cs, "CS");
            // The attribute takes the class and the first revision's version. Converting back
            // leaves a single revision with an empty author and comment, the last expected line
            // below.
            Assert.Contains("[Tag(\"\", \"bipd\", 1.5)]", File.ReadAllText(cs));
            Program.Run("convert", cs, "CS", back, "DTA");

            // Both Program.Run conversions ran in another process, so this DTA to DTA conversion
            // is what loads back.dta into ConvertInfo. Traced: health at 0 takes 4, and Weapons at
            // 4 and Empty at 16 each take 12 in their parent, so sid lands at 28, label at 32,
            // title at 32+32=64 and the unknown at 128. Inside Weapons, count at 0 takes 2,
            // putting weapon at 2 and Inner at 2+16=18.
            PluginManager.ConvertPlugin(back, PluginManager.PluginType.DTA, Path.Combine(dir, "again.dta"), PluginManager.PluginType.DTA);
            // Offsets follow the field sizes (a string id takes 4 bytes), and bitmasks and enums
            // become no fields.
            Assert.Equal(new[] {
                "Long health 0 4 -", "Reflexive Weapons 4 24 -", "Short count 0 2 Weapons",
                "TagRef weapon 2 16 Weapons", "Reflexive Inner 18 8 Weapons", "Reflexive Empty 16 4 -",
                "StringID sid 28 2 -", "String label 32 32 -", "String title 64 64 -", "Unknown  128 4 -",
                "Void pad 132 8 -", "Byte b 140 1 -", "Float f 141 4 -", "UShort us 145 2 -",
                "revision  1.5 " }, LastRead());
        }

        [Fact]
        public void TypeComesFromTheExtension()
        {
            string dir = Helpers.TempDir();
            // The form is never shown; setting a box's Text still raises its change handlers.
            using (var form = new PluginConverter())
            {
                var file = Helpers.Field<System.Extended.ExTextBox>(form, "exTextBox25");
                foreach (var pair in new[] { new[] { "a.dta", "DTA" }, new[] { "a.ent", "ENT" }, new[] { "a.cs", "CS" }, new[] { "a.xml", "UNK" } })
                {
                    File.WriteAllText(Path.Combine(dir, pair[0]), string.Empty);
                    file.Text = Path.Combine(dir, pair[0]);
                    Assert.Equal(pair[1], Helpers.Field<System.Extended.ExTextBox>(form, "exTextBox27").Text);
                    // An unknown extension, here .xml, gives "UNK" and disables button8; the three
                    // known ones enable it.
                    Assert.Equal(pair[1] != "UNK", Helpers.Field<Button>(form, "button8").Enabled);
                }

                var folder = Helpers.Field<System.Extended.ExTextBox>(form, "exTextBox26");
                folder.Text = dir;
                // The folder holds a.cs, a.dta, a.ent and a.xml, and only the three known types
                // are listed, comma separated. They are sorted here so the test does not rely on
                // the form's order.
                Assert.Equal(new[] { "CS", "DTA", "ENT" }, Helpers.Field<System.Extended.ExTextBox>(form, "exTextBox28").Text.Split(new[] { ", " }, 0).OrderBy(t => t));
            }
        }

        [Fact]
        public void MassConversionNumbersNamesThatAreTaken()
        {
            string input = Helpers.TempDir(), output = Helpers.TempDir();
            File.WriteAllText(Path.Combine(input, "bipd.dta"), Plugin);
            File.WriteAllText(Path.Combine(input, "notes.txt"), "not a plugin");
            // The input folder now holds two plugins, bipd.dta and bipd.ent, beside a text file
            // that is not a plugin.
            PluginManager.ConvertPlugin(Path.Combine(input, "bipd.dta"), PluginManager.PluginType.DTA, Path.Combine(input, "bipd.ent"), PluginManager.PluginType.ENT);

            string directory = PluginManager.PluginDirectory;
            // The output folder dialog starts at the plugin folder; OK takes it.
            PluginManager.PluginDirectory = output;
            try
            {
                using (var form = new PluginConverter())
                {
                    form.Show();
                    Helpers.Field<System.Extended.ExTextBox>(form, "exTextBox26").Text = input;
                    Helpers.Field<ComboBox>(form, "comboBox5").SelectedItem = "ENT";
                    Button process = Helpers.Field<Button>(form, "button10");
                    // Each Process click opens the output folder dialog, which is answered with
                    // OK, so clicking twice converts both plugins twice into the same folder.
                    Helpers.Answering(process.PerformClick, dialog => Helpers.ButtonOf(dialog, "OK").PerformClick());
                    Helpers.Answering(process.PerformClick, dialog => Helpers.ButtonOf(dialog, "OK").PerformClick());
                }
            }
            finally { PluginManager.PluginDirectory = directory; }

            // Four files come from four conversions: one takes bipd.ent and each later one the
            // next free number. Ordinal order puts "(" before ".", so the numbered names sort
            // first.
            Assert.Equal(new[] { "bipd(2).ent", "bipd(3).ent", "bipd(4).ent", "bipd.ent" },
                new DirectoryInfo(output).GetFiles().Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
            PluginManager.ConvertPlugin(Path.Combine(output, "bipd(3).ent"), PluginManager.PluginType.ENT, Path.Combine(input, "x.dta"), PluginManager.PluginType.DTA);
            // A numbered copy still holds all 16 nodes of PluginNodes.
            Assert.Equal(16, LastRead().Count(l => !l.StartsWith("revision")));
        }
    }
}
