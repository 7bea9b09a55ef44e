/*
 * Builds a small map through MapMaker, patching in locale strings, two scripts and a zone asset
 * table. Checks the structure analyser, Matg locale rewriting, the Scnr script list and the Zone
 * asset table against it. Every test calls Make for a fresh map, so writes in one test do not
 * reach another.
 */
using System.Extended;
using System.Linq;
using System.Windows.Forms;
using H3UtilityToolkit;
using H3UtilityToolkit.Misc;
using H3UtilityToolkit.Structures;
using Xunit;

namespace Dranotra.Tests
{
    public class StructureTests
    {
        /// <summary>
        /// File offsets at which Make patches fields. MM, MapMaker.MapMagic, is added to a file
        /// offset when a pointer is stored; the asset table reads 0x11000 back as 69632, so readers
        /// take it off again.
        /// </summary>
        const int MatgMeta = 0x9E04, ScnrMeta = 0x930C, ZoneMeta = 0x9BF0, MM = MapMaker.MapMagic;

        /// <summary>
        /// Locale strings (every locale shares one table, which starts inside its index's
        /// padding), two scripts, and three zone assets, one of them an empty slot.
        /// </summary>
        static Map Make()
        {
            return new Map(MapMaker.Make(bw =>
            {
                // Twelve locale entries, 0x44 apart, each given 3 strings, a table length of 17
                // ("Hello\0World!\0Bye\0" is 6+7+4 bytes) and the same index and table addresses.
                for (int i = 0; i < 12; i++)
                {
                    MapMaker.At(bw, MatgMeta + 0x1C4 + i * 0x44).Write(3);
                    bw.Write(17);
                    bw.Write(0x1A000 - MapMaker.LocaleAddrMod);
                    bw.Write(0x1A020 - MapMaker.LocaleAddrMod);
                }
                // String offsets go in the index at 8-byte steps: Hello at 0, World! at 6, Bye at
                // 13.
                MapMaker.At(bw, 0x1A004).Write(0);
                MapMaker.At(bw, 0x1A00C).Write(6);
                MapMaker.At(bw, 0x1A014).Write(13);
                MapMaker.At(bw, 0x1A020).Write("Hello\0World!\0Bye\0");

                MapMaker.At(bw, ScnrMeta + 0x3E0).Write(0x40);
                MapMaker.At(bw, ScnrMeta + 0x3EC).Write(0x19600 + MM);
                // Two script records, the second 0x34 bytes after the first, each a 32-byte name
                // and two shorts that the list shows as script type and return type.
                MapMaker.At(bw, ScnrMeta + 0x3F4).Write(2);
                bw.Write(0x19200 + MM);
                MapMaker.At(bw, 0x19200).Write("intro", 32);
                bw.Write((short)0);
                bw.Write((short)4);
                MapMaker.At(bw, 0x19234).Write("cinematic", 32);
                bw.Write((short)1);
                bw.Write((short)5);
                MapMaker.At(bw, ScnrMeta + 0x4A4).Write(1);
                bw.Write(0x19400 + MM);

                // Three assets 0x40 apart from 0x19000, the 192-byte Zone Raw Table the analyser
                // reports.
                MapMaker.At(bw, ZoneMeta + 0x58).Write(3);
                bw.Write(0x19000 + MM);
                Asset(bw, 0x19000, "bitm", unchecked((int)0xE0010001), 0, 0x12000, 0x13000);
                // An id of -1 with no pointers is the empty slot.
                Asset(bw, 0x19040, "snd!", -1, 0, 0, 0);
                Asset(bw, 0x19080, "snd!", unchecked((int)0xE0000000), 1, 0x11000, 0x11800);
            }));
        }

        /// <summary>
        /// Writes the type at +0, the id at +12, a short at +32, then two pointers at +44 and +56
        /// with MM added.
        /// </summary>
        static void Asset(BitWriter bw, int at, string type, int id, short item2, int pointer1, int pointer2)
        {
            MapMaker.At(bw, at).Write(type);
            MapMaker.At(bw, at + 12).Write(id);
            MapMaker.At(bw, at + 32).Write(item2);
            MapMaker.At(bw, at + 44).Write(pointer1 + MM);
            MapMaker.At(bw, at + 56).Write(pointer2 + MM);
        }

        static string Row(ListViewItem item)
        {
            // The first subitem is the item's own text, so rows start with the first column.
            return string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void AnalyserListsTheRegionsInOrder()
        {
            // Each percentage is size plus padding over the 114688-byte file; the StringID Index's
            // 16 + 4080 = 4096 bytes give 3.571%.
            Control[] pieces = Make().Analyser.Analyse(600);

            Assert.Equal(new[] {
                "Header  Offset: 0  Size: 12288  Padding: 0  10.714%",
                "StringID Index  Offset: 12288  Size: 16  Padding: 4080  3.571%",
                "StringID Table  Offset: 16384  Size: 22  Padding: 4074  3.571%",
                "File Index  Offset: 20480  Size: 28  Padding: 4068  3.571%",
                "File Table  Offset: 24576  Size: 217  Padding: 3879  3.571%",
                "IndexHeader  Offset: 28672  Size: 40  Padding: 0  0.035%",
                "Undefined  Offset: 28712  Size: 216  Padding: 0  0.188%",
                "TagClass Index  Offset: 28928  Size: 112  Padding: 0  0.098%",
                "Undefined  Offset: 29040  Size: 144  Padding: 0  0.126%",
                "TagInfo  Offset: 29184  Size: 56  Padding: 0  0.049%",
                "Undefined  Offset: 29240  Size: 3528  Padding: 0  3.076%",
                "Meta  Offset: 32768  Size: 69632  Padding: 0  60.714%",
                "Zone Raw Table  Offset: 102400  Size: 192  Padding: 0  0.167%",
                "Undefined  Offset: 102592  Size: 3904  Padding: 0  3.404%",
                "English Index  Offset: 106496  Size: 24  Padding: 4072  3.571%",
                "English Table - In English Index. NTS 4064  Offset: 106528  Size: 17  Padding: 4079  3.571%",
                "Undefined  Offset: 110624  Size: 4064  Padding: 0  3.544%" },
                pieces.Select(p => p.Controls[1].Text));
            // Pieces are 12 pixels narrower than the width asked for and are stacked 2 pixels
            // apart.
            Assert.All(pieces, p => Assert.Equal(588, p.Width));
            Assert.Equal(pieces[0].Bottom + 2, pieces[1].Top);

            // A gap after the first tag's meta stays inside the merged Meta region.
            Map map = Make();
            // Moving the first meta 0x100 earlier starts Meta at 32768 - 256 = 32512 and grows it
            // by 256 to 69888, so it still ends where the Zone Raw Table starts.
            map.Tags.TagsList[0].MetaOffset -= 0x100;
            var texts = map.Analyser.Analyse(600).Select(p => p.Controls[1].Text).ToList();
            int meta = texts.FindIndex(t => t.StartsWith("Meta "));
            Assert.StartsWith("Meta  Offset: 32512  Size: 69888 ", texts[meta]);
            Assert.StartsWith("Zone Raw Table", texts[meta + 1]);
        }

        [Fact]
        public void LocaleStringsAreRewrittenInTheirSlots()
        {
            Map map = Make();
            var matg = new Matg(map, map.Tags.TagsList[6].Identity);
            matg.LoadLocaleTable(Matg.Locale.German);
            // Rows are string, offset and length, read from the shared table.
            Assert.Equal(new[] { "Hello|0|5", "World!|6|6", "Bye|13|3" }, matg.ParseForListview().Select(Row));

            matg.Write(0, "Hi");
            matg.Write(1, "Earth!");
            matg.Write(2, "Cya!!");

            // English shares German's table, so the writes show here: "Hi" is padded with spaces
            // to its 5-byte slot and "Cya!!" is cut to 3.
            matg.LoadLocaleTable(Matg.Locale.English);
            Assert.Equal(new[] { "Hi   ", "Earth!", "Cya" }, matg.LocaleStrings);

            // A string cut to its slot is kept cut, so writing the same index again stays inside.
            matg.Write(0, "Greetings");
            // Cut to the 5 bytes of slot 0, "Greetings" becomes "Greet" both times.
            matg.Write(0, "Greetings");
            matg.LoadLocaleTable(Matg.Locale.English);
            Assert.Equal(new[] { "Greet", "Earth!", "Cya" }, matg.LocaleStrings);
        }

        [Fact]
        public void ScriptsAndZoneAssetsAreListed()
        {
            Map map = Make();
            var scnr = new Scnr(map, map.Tags.TagsList[4].Identity);
            scnr.LoadScriptTable();
            // The second script's shorts 1 and 5 give Dormant and Boolean. In the zone rows below,
            // each asset's index comes first, and the empty slot's -1 pointers sort before 69632
            // and 73728.
            Assert.Equal(new[] { "intro|Startup|Void", "cinematic|Dormant|Boolean" }, scnr.ParseForListview().Select(Row));

            // Sorted by the first pointer; an empty slot has none.
            Assert.Equal(new[] { "1|ÿÿÿÿ|Nulled Out|-1|-1",
                @"2|snd!|objects\characters\masterchief\masterchief|69632|-1",
                @"0|bitm|objects\vehicles\warthog\warthog|73728|77824" },
                new Zone(map, map.Tags.TagsList[5].Identity).GetAssetTable().Select(Row));
        }
    }
}
