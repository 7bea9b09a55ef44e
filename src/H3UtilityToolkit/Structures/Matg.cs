using System;
using System.Windows.Forms;
using System.Extended;
using Halo3Map;

namespace H3UtilityToolkit.Structures
{
    /// <summary>
    /// Reads and rewrites one locale's string table through the map file, located via the tag whose
    /// identity is Identity.
    /// </summary>
    public class Matg
    {
        /// <summary>
        /// The different locales for the string localizer.
        /// </summary>
        public enum Locale : int
        {
            English = 0,
            Japanese = 1,
            German = 2,
            French = 3,
            Spanish = 4,
            LatinAmericanSpanish = 5,
            Italian = 6,
            Korean = 7,
            Chinese = 8,
            Unk1 = 9,
            Portuguese = 10,
            Unk2 = 11
        }

        private Map __map__;
        private int __identity__;

        private Locale __selectedLocale__;
        private int __sTableCount__;
        private int __sTableSize__;
        private int __sTableIndexOffset__;
        private int __sTableOffset__;
        private int[] __sLocaleOffsets__;
        private string[] __sLocaleStrings__;

        // Constructor
        public Matg(Map map, int identity)
        {
            this.Map = map;
            this.Identity = identity;
        }

        public Map Map
        {
            get { return this.__map__; }
            set { this.__map__ = value; }
        }

        public int Identity
        {
            get { return this.__identity__; }
            set { this.__identity__ = value; }
        }

        public Locale SelectedLocale
        {
            get { return this.__selectedLocale__; }
            set { this.__selectedLocale__ = value; }
        }
        public int TableCount
        {
            get { return this.__sTableCount__; }
            set { this.__sTableCount__ = value; }
        }
        public int TableSize
        {
            get { return this.__sTableSize__; }
            set { this.__sTableSize__ = value; }
        }
        public int TableIndexOffset
        {
            get { return this.__sTableIndexOffset__; }
            set { this.__sTableIndexOffset__ = value; }
        }
        public int TableOffset
        {
            get { return this.__sTableOffset__; }
            set { this.__sTableOffset__ = value; }
        }
        public int[] LocaleOffsets
        {
            get { return this.__sLocaleOffsets__; }
            set { this.__sLocaleOffsets__ = value; }
        }
        public string[] LocaleStrings
        {
            get { return this.__sLocaleStrings__; }
            set { this.__sLocaleStrings__ = value; }
        }

        /// <summary> Opens a file for reading, and reads the desired locale data
        /// into this.LocaleStrings. </summary>
        public void LoadLocaleTable(Locale loc)
        {
            // Opens a big-endian reader for a single load and closes it afterwards, even on error.
            BitReader br = new BitReader(this.Map.FileName, Endian.Big);
            try { this.LoadLocaleTable(br, loc); }
            finally { br.Close(); }
        }

        /// <summary> Reads the locale data given a binary reader, into
        /// this.LocaleStrings, useful for viewing multiple languages in a
        /// short period of time. </summary>
        public void LoadLocaleTable(BitReader br, Locale loc)
        {
            // If the tag is missing, the method returns early and every previously loaded field,
            // including SelectedLocale, stays as it was.
            int idx = this.Map.Tags.IndexOf(this.Identity);
            if (idx == -1)
                return;

            // 452 is the offset to the locales table
            // 68 is the size of locale table
            br.BaseStream.Position = this.Map.Tags.TagsList[idx].MetaOffset + 452 + ((int)loc * 68);

            // The four header ints are read in this order: count, size, index offset, string
            // offset. Worked example: French (3) starts at MetaOffset + 452 + 3 * 68 = MetaOffset
            // + 656.
            this.TableCount = br.ReadInt32();
            this.TableSize = br.ReadInt32();
            this.TableIndexOffset = br.ReadInt32();
            this.TableOffset = br.ReadInt32();

            // The stored addresses are shifted by the header's LocaleTableAddrMod before they are
            // used as stream positions.
            this.TableIndexOffset += this.Map.Header.LocaleTableAddrMod;
            this.TableOffset += this.Map.Header.LocaleTableAddrMod;

            this.LocaleOffsets = new int[this.TableCount];

            if (this.TableCount > 0)
            {
                br.BaseStream.Position = this.TableIndexOffset;
                for (int i = 0; i < this.TableCount; i++)
                {
                    // Each index entry is 8 bytes. The first 4 bytes are skipped, and the second
                    // int is the string's offset relative to TableOffset.
                    br.BaseStream.Position += 4;
                    this.LocaleOffsets[i] = br.ReadInt32();
                }
            }

            this.LocaleStrings = new string[this.TableCount];

            if (this.TableCount > 0)
            {
                int i = 0;
                for (; i < this.TableCount - 1; i++)
                {
                    br.BaseStream.Position = this.TableOffset + this.LocaleOffsets[i];
                    // A string's length is the gap to the next offset minus one terminator byte.
                    // For example, offsets 0 and 6 give a 5-character string.
                    this.LocaleStrings[i] = br.ReadString(this.LocaleOffsets[i + 1] - this.LocaleOffsets[i] - 1);
                }
                // The last string has no following offset, so its length runs up to TableSize,
                // again minus one.
                br.BaseStream.Position = this.TableOffset + this.LocaleOffsets[i];
                this.LocaleStrings[i] = br.ReadString(this.TableSize - this.LocaleOffsets[i] - 1);
            }

            // SelectedLocale is set only after a full read.
            this.SelectedLocale = loc;
        }

        /// <summary>Converts this.LocaleStrings into ListView objects for
        /// display on a GUI.</summary>
        public ListViewItem[] ParseForListview()
        {
            // Relies on a prior LoadLocaleTable. The item columns are text, offset and length.
            ListViewItem[] items = new ListViewItem[this.TableCount];

            for (int i = 0; i < this.TableCount; i++)
            {
                items[i] = new ListViewItem(this.LocaleStrings[i]);
                items[i].SubItems.Add(this.LocaleOffsets[i].ToString());
                items[i].SubItems.Add(this.LocaleStrings[i].Length.ToString());
            }

            return items;
        }


        /// <summary> Opens a file for writing, and writes a string at a relative
        /// locale offset. </summary>
        public void Write(int index, string newString)
        {
            // Opens a big-endian writer for a single write and closes it afterwards, even on error.
            BitWriter bw = new BitWriter(this.Map.FileName, Endian.Big);
            try { this.Write(bw, index, newString); }
            finally { bw.Close(); }
        }

        /// <summary> Writes a string to a stream at a relative locale offset,
        /// given a binary writer, useful for writing multiple strings in a
        /// short period of time. </summary>
        public void Write(BitWriter bw, int index, string newString)
        {
            // Strings are overwritten in place, so a slot's length never changes and the other
            // strings' offsets stay valid.
            bw.BaseStream.Position = this.TableOffset + this.LocaleOffsets[index];
            if (newString.Length == this.LocaleStrings[index].Length)
            {
                bw.Write(newString);
            }
            else if (newString.Length < this.LocaleStrings[index].Length)
            {
                // A shorter string is padded with spaces to the old length so the old bytes are
                // fully covered.
                while (newString.Length != this.LocaleStrings[index].Length)
                    newString += ' ';
                bw.Write(newString);
            }
            else if (newString.Length > this.LocaleStrings[index].Length)
            {
                // The old length is passed along so a longer string is limited to the existing
                // slot and does not run into the next string; the cut text is what is kept.
                bw.Write(newString, this.LocaleStrings[index].Length);
                newString = newString.Substring(0, this.LocaleStrings[index].Length);
            }
            this.LocaleStrings[index] = newString;
        }
    }
}
