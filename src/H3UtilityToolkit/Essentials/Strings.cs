/*
 * Reads a map's string table from two regions found through the header: an index of Int32 offsets,
 * and a block of strings, each followed by one separator byte. Read fills OffsetsList first and
 * then uses those offsets to slice StringsList, so the two arrays line up by position.
 * ParseForListView turns the pair into rows. Write and WriteAll put each string back at the offset
 * it was read from. Map must be set before any read or write.
 */
using System;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Essentials
{
    public class Strings
    {
        // Fields
        protected Map __map__;
        private string[] __stringsList__;
        private int[] __offsetsList__;

        // Properties
        protected Map Map { get { return __map__; } set { __map__ = value; } }
        public string[] StringsList { get { return __stringsList__; } set { __stringsList__ = value; } }
        public int[] OffsetsList { get { return __offsetsList__; } set { __offsetsList__ = value; } }

        // Constructors
        public Strings(Map map)
        {
            this.Map = map;
        }
        public Strings(Map map, BitReader br)
        {
            // Map is assigned first because Read takes every offset and count from Map.Header.
            this.Map = map;
            Read(br);
        }

        #region IO

        // Methods
        public void Read()
        {
            BitReader br = new BitReader(Map.FileName, Endian.Big);
            try { Read(br); }
            finally { br.Close(); }
        }
        public void Read(BitReader br)
        {
            #region String Index Table
            // An index offset inside the header, or at or past the end of the stream, is rejected
            // and leaves both lists empty.
            if (Map.Header.StringTableIndexOffset >= Header.Length && Map.Header.StringTableIndexOffset < br.BaseStream.Length)
            {
                // Get string indexes
                OffsetsList = new int[Map.Header.StringTableCount];
                br.BaseStream.Position = Map.Header.StringTableIndexOffset;

                for (int i = 0; i < Map.Header.StringTableCount; i++)
                {
                    OffsetsList[i] = br.ReadInt32();
                }
            }
            else
                // weird
                OffsetsList = new int[0];
            #endregion

            #region String Constant Table
            // This block depends on OffsetsList, so the index table must be read first; with no
            // offsets, as when the index was rejected or the count is 0, the list stays empty.
            if (OffsetsList.Length > 0 && Map.Header.StringTableOffset >= Header.Length && Map.Header.StringTableOffset < br.BaseStream.Length)
            {
                // Get string constants
                StringsList = new string[Map.Header.StringTableCount];

                int i = 0;
                for (; i < Map.Header.StringTableCount - 1; i++)
                {
                    br.BaseStream.Position = Map.Header.StringTableOffset + OffsetsList[i];
                    // The length is the gap to the next offset less one byte for the separator, so
                    // offsets 0, 6 and 10 give lengths 5 and 3.
                    StringsList[i] = br.ReadString(OffsetsList[i + 1] - OffsetsList[i] - 1);
                }

                // After the loop, i is the last index, and its length runs to StringTableSize
                // instead. With a count of 1 the loop is skipped and string 0 is read this way.
                br.BaseStream.Position = Map.Header.StringTableOffset + OffsetsList[i];
                StringsList[i] = br.ReadString(Map.Header.StringTableSize - OffsetsList[i] - 1);
            }
            else
                // weird
                StringsList = new string[0];
            #endregion
        }

        /// <summary>
        /// Each row shows the string, then its offset, then its length in characters.
        /// </summary>
        public ListViewItem[] ParseForListView()
        {
            // Convert into list view items
            ListViewItem[] items = new ListViewItem[StringsList.Length];
            for (int i = 0; i < StringsList.Length; i++)
            {
                items[i] = new ListViewItem(StringsList[i]);
                items[i].SubItems.Add(OffsetsList[i].ToString());
                items[i].SubItems.Add(StringsList[i].Length.ToString());
            }

            return items;
        }

        public void Write(int index)
        {
            // Opens its own writer on the map file and closes it even when the write throws.
            BitWriter bw = new BitWriter(Map.FileName, Endian.Big);
            try { Write(bw, index); }
            finally { bw.Close(); }
        }
        public void Write(BitWriter bw, int index)
        {
            // Strings keep the offsets they were read at, so each string goes back where Read
            // found it, relative to StringTableOffset.
            bw.BaseStream.Position = Map.Header.StringTableOffset + OffsetsList[index];
            bw.Write(StringsList[index]);
        }
        public void WriteAll()
        {
            BitWriter bw = new BitWriter(Map.FileName, Endian.Big);
            try { WriteAll(bw); }
            finally { bw.Close(); }
        }
        public void WriteAll(BitWriter bw)
        {
            // Loops over the strings read, which are none when Read rejected the table.
            for (int i = 0; i < StringsList.Length; i++)
            {
                Write(bw, i);
            }
        }

        #endregion
    }
}
