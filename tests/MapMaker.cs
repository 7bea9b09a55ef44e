using System;
using System.Extended;
using System.IO;
using System.Linq;

namespace Dranotra.Tests
{
    /// <summary>
    /// Lays out a small big-endian map file: the header, the string id index and table, the path
    /// index and table, the index header, the class and tag tables, and the tags' meta.
    /// </summary>
    internal static class MapMaker
    {
        public const int HeaderMagic = 0x1000, MapMagic = 0x10000000, LocaleAddrMod = 0x1000;
        public const int StringIndex = 0x3000, StringTable = 0x4000, PathIndex = 0x5000, PathTable = 0x6000;
        public const int IndexHeader = 0x7000, ClassTable = 0x7100, TagTable = 0x7200, FileSize = 0x1C000;

        public static readonly string[] Strings = { "none", "alpha", "beta", "gamma" };
        // Class, parent and grandparent, four characters each.
        public static readonly string[] Classes = { "bipdunitobje", "vehiunitobje", "weapitemobje",
            "matgnonenone", "scnrnonenone", "zonenonenone", "effenonenone" };
        // Class, then path.
        public static readonly string[] Tags = { @"bipd objects\characters\masterchief\masterchief",
            @"vehi objects\vehicles\warthog\warthog", @"bipd objects\characters\elite\elite",
            @"weap objects\weapons\rifle\rifle", @"scnr levels\riverworld\riverworld",
            "zone there they are all standing in a row", @"matg globals\globals" };
        // Each tag's meta follows the one before it.
        public static readonly int[] Metas = { 0x8000, 0x84E0, 0x892C, 0x8E0C, 0x930C, 0x9BF0, 0x9E04 };

        /// <summary>
        /// Writes the map to a new temporary file, lets fill write meta and the data it points
        /// to, and returns the file's name.
        /// </summary>
        public static string Make(Action<BitWriter> fill = null)
        {
            string fileName = Path.GetTempFileName();
            using (var bw = new BitWriter(new FileStream(fileName, FileMode.Create), Endian.Big))
            {
                bw.Write(new byte[FileSize]);
                int stringSize = Table(bw, StringIndex, StringTable, Strings);
                int pathSize = Table(bw, PathIndex, PathTable, Tags.Select(t => t.Substring(5)).ToArray());

                At(bw, 0).Write("head");
                bw.Write(0xB);
                bw.Write(FileSize);
                bw.Write(0x7777);
                bw.Write(IndexHeader + MapMagic);
                bw.Write(0x8000 + HeaderMagic);
                bw.Write(FileSize - 0x8000);
                At(bw, 0x11C).Write("11855.07.08.20.2317.halo3_ship", 32);
                bw.Write((short)1);
                At(bw, 0x158).Write(Strings.Length);
                bw.Write(stringSize);
                bw.Write(StringIndex + HeaderMagic);
                bw.Write(StringTable + HeaderMagic);
                At(bw, 0x18C).Write("riverworld", 32);
                At(bw, 0x1B0).Write(@"levels\riverworld\riverworld", 256);
                At(bw, 0x2B4).Write(Tags.Length);
                bw.Write(PathTable + HeaderMagic);
                bw.Write(pathSize);
                bw.Write(PathIndex + HeaderMagic);
                bw.Write(0x1234);
                At(bw, 0x2E8).Write(MapMagic + 0x300);
                At(bw, 0x36C).Write(Enumerable.Range(1, 256).Select(i => (byte)i).ToArray());
                At(bw, 0x470).Write(0x100);
                At(bw, 0x478).Write(LocaleAddrMod);
                At(bw, 0x488).Write(0x200);
                At(bw, 0x2FFC).Write("foot");

                At(bw, IndexHeader).Write(Classes.Length);
                bw.Write(ClassTable + MapMagic);
                bw.Write(Tags.Length);
                bw.Write(TagTable + MapMagic);
                At(bw, IndexHeader + 32).Write(5);
                bw.Write("tags");
                At(bw, ClassTable);
                foreach (string c in Classes)
                {
                    bw.Write(c);
                    bw.Write(-1);
                }
                At(bw, TagTable);
                for (int i = 0; i < Tags.Length; i++)
                {
                    bw.Write((short)Array.FindIndex(Classes, c => c.StartsWith(Tags[i].Substring(0, 4))));
                    bw.Write((short)(0xE000 + i));
                    bw.Write(Metas[i] + MapMagic);
                }
                if (fill != null) fill(bw);
            }
            return fileName;
        }

        /// <summary>
        /// Writes each text with its terminator at tableAt and its offset at indexAt; returns the
        /// table's size.
        /// </summary>
        static int Table(BitWriter bw, int indexAt, int tableAt, string[] texts)
        {
            int offset = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                At(bw, indexAt + i * 4).Write(offset);
                At(bw, tableAt + offset).Write(texts[i] + "\0");
                offset += texts[i].Length + 1;
            }
            return offset;
        }

        public static BitWriter At(BitWriter bw, int offset)
        {
            bw.BaseStream.Position = offset;
            return bw;
        }
    }
}
