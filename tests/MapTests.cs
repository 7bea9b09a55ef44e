/*
 * Builds maps with MapMaker and checks what Map reads from them: the header, index and string
 * views, the tags with their trees, lists and look-ups under each sort order, maps whose offsets
 * point into the header or past the end, writing unchanged and changed values back, and the
 * checksum Resign stores. Row and Tree flatten list view items and tree nodes into strings so a
 * whole view is compared as one value.
 */
using System;
using System.Extended;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using H3UtilityToolkit;
using H3UtilityToolkit.Essentials;
using Xunit;

namespace Dranotra.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Joins an item's columns with "|", so a header row reads as name, value, offset and size.
        /// </summary>
        static string Row(ListViewItem item)
        {
            return string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        static string Tree(TreeNode[] nodes)
        {
            // Each node becomes its text, followed by its children in parentheses when it has any,
            // for example "bipd(a,b),vehi(c)".
            return string.Join(",", nodes.Select(n => n.Text + (n.Nodes.Count == 0 ? "" : "(" + Tree(n.Nodes.Cast<TreeNode>().ToArray()) + ")")));
        }

        [Fact]
        public void LoadsHeaderIndexTagsAndStrings()
        {
            var map = new Map(MapMaker.Make());

            var header = map.Header.ParseForListView().Select(Row).ToArray();
            Assert.Contains("Version|11|4|4", header);
            // Offsets are stored with a magic added and listed without it: the index offset holds
            // 0x7000 plus MapMagic and shows 28672.
            Assert.Contains("Index Offset|28672|16|4", header);
            Assert.Contains("String Table Index Offset|12288|352|4", header);
            Assert.Contains("File Table Offset|24576|696|4", header);
            // The 10-character name fills a 32-byte field, so the 22 zeros of padding stay in the
            // value.
            Assert.Contains("Internal Name|riverworld" + new string('\0', 22) + "|396|32", header);
            Assert.Contains("Foot|foot|12284|4", header);
            // Both magics are derived rather than read from one field, so they list with offset
            // -1.
            Assert.Contains("Header Magic|4096|-1|4", header);
            Assert.Contains("Map Magic|268435456|-1|4", header);

            // Index offsets lose the map magic: the class table 0x7100 shows 28928, the tag table
            // 0x7200 shows 29184, and tag info header offsets left zero in the file come out as
            // -268435456.
            Assert.Equal(new[] { "TagClassCount|7|28672|4", "TagClassIndexOffset|28928|28676|4", "TagCount|7|28680|4",
                "TagInfoOffset|29184|28684|4", "TagInfoHeaderCount|0|28688|4", "TagInfoHeaderOffset|-268435456|28692|4",
                "TagInfoHeaderCount2|0|28696|4", "TagInfoHeaderOffset2|-268435456|28700|4", "Unk1|5|28704|4", "WordTags|tags|28708|4" },
                map.Index.ParseForListView().Select(Row));

            // A string row is text, offset in the table and length; offsets step by length plus
            // terminator: 0, 5, 11, 16.
            Assert.Equal(new[] { "none|0|4", "alpha|5|5", "beta|11|4", "gamma|16|5" }, map.Strings.ParseForListView().Select(Row));

            Tag tag = map.Tags.TagsList[3];
            Assert.Equal("weap", tag.Type);
            Assert.Equal(@"objects\weapons\rifle\rifle", tag.Path);
            // The identity pairs the 0xE003 stored in the tag table with the tag's index 3.
            Assert.Equal(unchecked((int)0xE0030003), tag.Identity);
            Assert.Equal(0x8E0C, tag.MetaOffset);
            // Meta size is the distance to the next tag's meta: 0x930C - 0x8E0C = 0x500 = 1280.
            Assert.Equal(1280, tag.MetaSize);

            // A map with no string ids loads with an empty string table.
            string empty = MapMaker.Make(bw => MapMaker.At(bw, 0x158).Write(0));
            Assert.Empty(new Map(empty).Strings.ParseForListView());
        }

        [Fact]
        public void TagTreesListsAndLookUps()
        {
            var map = new Map(MapMaker.Make());
            Tags tags = map.Tags;

            // Groups follow the class table order, so matg comes before scnr although scnr's tag
            // is listed first; with true the empty effe class is dropped.
            Assert.Equal(@"bipd(objects\characters\masterchief\masterchief,objects\characters\elite\elite),vehi(objects\vehicles\warthog\warthog),"
                + @"weap(objects\weapons\rifle\rifle),matg(globals\globals),scnr(levels\riverworld\riverworld),zone(there they are all standing in a row)",
                Tree(tags.ParseForTreeview(string.Empty, true)));
            // With false every one of the seven classes gets a node, effe included.
            Assert.Equal(7, tags.ParseForTreeview(string.Empty, false).Length);

            tags.SortTagsBy = SortTagsBy.PathHierarchy;
            // Paths split at backslashes, top folders in order of first appearance, each leaf
            // shown as name.class; a path with no backslash stays at the top.
            Assert.Equal("objects(characters(masterchief(masterchief.bipd),elite(elite.bipd)),vehicles(warthog(warthog.vehi)),weapons(rifle(rifle.weap))),"
                + "levels(riverworld(riverworld.scnr)),there they are all standing in a row.zone,globals(globals.matg)",
                Tree(tags.ParseForTreeview(string.Empty, true)));

            tags.SortTagsBy = SortTagsBy.ObjectHierarchy;
            // Each class is nested under its grandparent and then its parent from the class table,
            // so bipd and vehi share obje/unit while the parentless classes share none/none.
            Assert.Equal(@"obje(unit(bipd(objects\characters\masterchief\masterchief,objects\characters\elite\elite),vehi(objects\vehicles\warthog\warthog)),"
                + @"item(weap(objects\weapons\rifle\rifle))),none(none(matg(globals\globals),scnr(levels\riverworld\riverworld),zone(there they are all standing in a row)))",
                Tree(tags.ParseForTreeview(string.Empty, true)));
            Assert.Contains("effe", Tree(tags.ParseForTreeview(string.Empty, false)));

            // A class filter keeps only that class; the list gives its paths in tag order, and an
            // empty filter gives all seven.
            Assert.Equal(@"bipd(objects\characters\masterchief\masterchief,objects\characters\elite\elite)", Tree(tags.ParseForTreeview("bipd", true)));
            Assert.Equal(new object[] { @"objects\characters\masterchief\masterchief", @"objects\characters\elite\elite" }, tags.ParseForList("bipd"));
            Assert.Equal(7, tags.ParseForList(string.Empty).Length);

            Assert.Equal(2, tags.IndexOf(tags.TagsList[2].Identity));
            // Each look-up gives the tag's index or -1; a path under the wrong class and a class
            // with no tags both give -1.
            Assert.Equal(-1, tags.IndexOf(0x1234));
            Assert.Equal(2, tags.IndexOf("bipd", @"objects\characters\elite\elite"));
            Assert.Equal(-1, tags.IndexOf("vehi", @"objects\characters\elite\elite"));
            Assert.Equal(1, tags.FirstIndexOf("vehi"));
            Assert.Equal(-1, tags.FirstIndexOf("effe"));
        }

        [Fact]
        public void BadMapsAreRefusedOrReadEmpty()
        {
            // A version of 0xC instead of 11 makes the constructor throw.
            string fileName = MapMaker.Make(bw => MapMaker.At(bw, 4).Write(0xC));
            Assert.Throws<Exception>(() => new Map(fileName));

            // Tables before the header's end or past the file's end are left empty, and tags
            // whose path table cannot be read get the placeholder path.
            var map = new Map(MapMaker.Make(bw =>
            {
                // The class table now lies inside the header, the string table at 0x160 points
                // past the file's end, and the path table at 0x2B8 points inside the header.
                MapMaker.At(bw, MapMaker.IndexHeader + 4).Write(0x100 + MapMaker.MapMagic);
                MapMaker.At(bw, 0x160).Write(MapMaker.FileSize + MapMaker.HeaderMagic);
                MapMaker.At(bw, 0x2B8).Write(0x100 + MapMaker.HeaderMagic);
            }));
            Assert.Empty(map.Tags.TagClasses);
            // With no class table every tag falls back to the placeholder type.
            Assert.All(map.Tags.TagsList, t => Assert.Equal(Tags.NullTagType, t.Type));
            Assert.All(map.Tags.TagsList, t => Assert.Equal(Tags.NullTagPath, t.Path));
            Assert.Empty(map.Strings.StringsList);

            // An index before the header's end is not read at all.
            map = new Map(MapMaker.Make(bw => MapMaker.At(bw, 0x10).Write(0x100 + MapMaker.MapMagic)));
            // The index offset at 0x10 now points inside the header, so no index fields and no
            // tags are read.
            Assert.Null(map.Index.WordTags);
            Assert.Empty(map.Tags.TagsList);
        }

        [Fact]
        public void WritesBackWhatItReads()
        {
            string fileName = MapMaker.Make();
            byte[] before = File.ReadAllBytes(fileName);
            var map = new Map(fileName);

            // Writing back what was read must leave the file byte for byte as it was, so each
            // Write stores its fields at the offsets they came from.
            map.Header.Write();
            map.Index.Write();
            map.Tags.WriteAll();
            map.Strings.WriteAll();
            Assert.Equal(before, File.ReadAllBytes(fileName));

            map.Header.InternalName = "altered";
            map.Header.Checksum = 77;
            // The file table offset is 0x6000, so adding 0x10 is read back as 0x6010.
            map.Header.FileTableOffset += 0x10;
            map.Index.Unk1 = 9;
            map.Index.TagInfoHeaderOffset = 0x7300;
            map.Tags.TagsList[1].Type = "bipd";
            map.Tags.TagsList[1].Identity = unchecked((int)0xABCD0001);
            map.Tags.TagsList[1].MetaOffset = 0x9000;
            // "BETA" is as long as "beta", so gamma's offset 16 still finds gamma after the write.
            map.Strings.StringsList[2] = "BETA";
            map.Header.Write();
            map.Index.Write();
            // Only tag 1 and string 2 are written, each at its own entry.
            map.Tags.Write(1);
            map.Strings.Write(2);

            map = new Map(fileName);
            // The name comes back padded with zeros to its 32-byte field.
            Assert.Equal("altered", map.Header.InternalName.TrimEnd('\0'));
            Assert.Equal(77, map.Header.Checksum);
            Assert.Equal(0x6010, map.Header.FileTableOffset);
            Assert.Equal(9, map.Index.Unk1);
            Assert.Equal(0x7300, map.Index.TagInfoHeaderOffset);
            Assert.Equal("bipd", map.Tags.TagsList[1].Type);
            Assert.Equal(unchecked((int)0xABCD0001), map.Tags.TagsList[1].Identity);
            Assert.Equal(0x9000, map.Tags.TagsList[1].MetaOffset);
            Assert.Equal(new[] { "none", "alpha", "BETA", "gamma" }, map.Strings.StringsList);
        }

        [Fact]
        public void ResignStoresTheXorOfTheWordsFromTheTables()
        {
            string fileName = MapMaker.Make(bw =>
            {
                // The two planted words, at 0x3000 and in the file's last four bytes, make both
                // ends of the summed range count.
                MapMaker.At(bw, 0x3000).Write(0x0F0F0F0F);
                MapMaker.At(bw, MapMaker.FileSize - 4).Write(0x00FF00FF);
            });
            var map = new Map(fileName);
            // The expected value is the XOR of every little-endian 32-bit word from 0x3000 to the
            // end of the file.
            int expected = 0;
            using (var br = new BitReader(fileName, Endian.Little))
            {
                br.BaseStream.Position = 0x3000;
                while (br.BaseStream.Position < br.BaseStream.Length) expected ^= br.ReadInt32();
            }

            map.Resign();

            using (var br = new BitReader(fileName, Endian.Little))
            {
                // Resign stores that XOR at 0x2C4.
                br.BaseStream.Position = 0x2C4;
                Assert.Equal(expected, br.ReadInt32());
            }
            // The checksum Resign keeps in memory is the same one a new load reads.
            Assert.Equal(new Map(fileName).Header.Checksum, map.Header.Checksum);
        }
    }
}
