/*
 * Reads and writes a 40-byte block of nine big-endian integers and a 4-character WordTags value at
 * the index offset given by the map header, and lists those values as UI rows. Read and Write
 * share the same bounds guard, and both skip the work silently when the offset is out of range.
 * Read subtracts the header's map magic from the four offset fields, and Write adds it back. Read
 * must therefore run before Write if the bytes are to round-trip. ParseForListView walks the same
 * layout, advancing a running file position by 4 per field.
 */
using System;
using System.Collections.Generic;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Essentials
{
    public class Index
    {
        /// <summary>
        /// Nine 4-byte integers plus the 4-character WordTags field make up these 40 bytes.
        /// </summary>
        public const int Length = 40;

        #region Members
        /// <summary>
        /// Every read and write takes the file name, the index offset and the map magic from this
        /// map's header.
        /// </summary>
        protected Map __map__;
        private int __tagClassCount__, __tagClassIndexOffset__, __tagCount__, __tagInfoOffset__, __tagInfoHeaderCount__, __tagInfoHeaderOffset__, __tagInfoHeaderCount2__, __tagInfoHeaderOffset2__, __unk1__;
        private string __wordTags__;
        #endregion

        #region Properties
        protected Map Map
        {
            get { return __map__; }
            set { __map__ = value; }
        }

        public int TagClassCount
        {
            get { return __tagClassCount__; }
            set { __tagClassCount__ = value; }
        }
        public int TagClassIndexOffset
        {
            get { return __tagClassIndexOffset__; }
            set { __tagClassIndexOffset__ = value; }
        }
        public int TagCount
        {
            get { return __tagCount__; }
            set { __tagCount__ = value; }
        }
        public int TagInfoOffset
        {
            get { return __tagInfoOffset__; }
            set { __tagInfoOffset__ = value; }
        }
        public int TagInfoHeaderCount
        {
            get { return __tagInfoHeaderCount__; }
            set { __tagInfoHeaderCount__ = value; }
        }
        public int TagInfoHeaderOffset
        {
            get { return __tagInfoHeaderOffset__; }
            set { __tagInfoHeaderOffset__ = value; }
        }
        public int TagInfoHeaderCount2
        {
            get { return __tagInfoHeaderCount2__; }
            set { __tagInfoHeaderCount2__ = value; }
        }
        public int TagInfoHeaderOffset2
        {
            get { return __tagInfoHeaderOffset2__; }
            set { __tagInfoHeaderOffset2__ = value; }
        }
        public int Unk1
        {
            get { return __unk1__; }
            set { __unk1__ = value; }
        }
        public string WordTags
        {
            get { return __wordTags__; }
            set { __wordTags__ = value; }
        }
        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// All fields stay zero and WordTags stays null until Read is called.
        /// </summary>
        public Index(Map map)
        {
            Map = map;
        }

        /// <summary>
        /// Reads at once from the caller's reader, moving its stream position to the index offset
        /// and leaving the reader open.
        /// </summary>
        public Index(Map map, BitReader br)
        {
            Map = map;
            Read(br);
        }
        #endregion

        #region Reading
        public void Read()
        {
            // Opens its own big-endian reader on the map file and closes it after the read.
            BitReader br = new BitReader(Map.FileName, Endian.Big);
            Read(br);
            br.Close();
        }
        /// <summary>
        /// Read's the Global Map's Index
        /// </summary>
        public void Read(BitReader br)
        {
            // An index offset that lies inside the header or past the end of the stream leaves
            // every field unchanged, with no error raised.
            if (Map.Header.IndexOffset < Header.Length || Map.Header.IndexOffset > br.BaseStream.Length) return;

            br.BaseStream.Position = Map.Header.IndexOffset;

            TagClassCount = br.ReadInt32();
            TagClassIndexOffset = br.ReadInt32();
            TagCount = br.ReadInt32();
            TagInfoOffset = br.ReadInt32();
            TagInfoHeaderCount = br.ReadInt32();
            TagInfoHeaderOffset = br.ReadInt32();
            TagInfoHeaderCount2 = br.ReadInt32();
            TagInfoHeaderOffset2 = br.ReadInt32();
            Unk1 = br.ReadInt32();
            WordTags = br.ReadString(4);

            // Only the four pointer fields have MapMagic removed, while the counts and Unk1 are
            // kept as read; for example, a stored 5000 with a magic of 1000 becomes 4000.
            TagClassIndexOffset -= Map.Header.MapMagic;
            TagInfoOffset -= Map.Header.MapMagic;
            TagInfoHeaderOffset -= Map.Header.MapMagic;
            TagInfoHeaderOffset2 -= Map.Header.MapMagic;
        }
        #endregion

        #region Other
        public ListViewItem[] ParseForListView()
        {
            List<ListViewItem> lvList = new List<ListViewItem>();
            // Row positions start at the index offset and grow by each field's length, so an
            // offset of 1000 gives rows at 1000, 1004, and so on up to 1036. The values shown for
            // the pointer fields are the magic-adjusted ones from Read.
            int tmpOffset = Map.Header.IndexOffset;

            tmpOffset += AddItemToMapIndexList("TagClassCount", TagClassCount, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagClassIndexOffset", TagClassIndexOffset, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagCount", TagCount, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagInfoOffset", TagInfoOffset, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagInfoHeaderCount", TagInfoHeaderCount, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagInfoHeaderOffset", TagInfoHeaderOffset, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagInfoHeaderCount2", TagInfoHeaderCount2, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("TagInfoHeaderOffset2", TagInfoHeaderOffset2, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("Unk1", Unk1, tmpOffset, 4, lvList);
            tmpOffset += AddItemToMapIndexList("WordTags", WordTags, tmpOffset, 4, lvList);

            return lvList.ToArray();
        }
        /// <summary>
        /// Will add a MapIndex to the List that in which the ListViewItem's for the UI are stored.
        /// </summary>
        /// <param name="arg">The first SubItem Name</param>
        /// <param name="val">The SubItem Name Value</param>
        /// <param name="pos">The position this value is stored in</param>
        /// <param name="len">The length of the SubItem</param>
        private int AddItemToMapIndexList(object arg, object val, int pos, int len, List<ListViewItem> lvList)
        {
            // Each row holds the name, value, position and length, and a null value such as an
            // unread WordTags shows as empty. Returning len lets the caller advance its running
            // position.
            ListViewItem lvItem = new ListViewItem(arg.ToString());
            lvItem.SubItems.Add(val == null ? String.Empty : val.ToString());
            lvItem.SubItems.Add(pos.ToString());
            lvItem.SubItems.Add(len.ToString());
            lvList.Add(lvItem);
            return len;
        }
        #endregion

        #region Writing
        public void Write()
        {
            // Opens a big-endian writer on the map file and closes it once the block has been
            // written.
            BitWriter bw = new BitWriter(Map.FileName, Endian.Big);
            Write(bw);
            bw.Close();
        }
        /// <summary>
        /// Writes the fields back where Read reads them, adding the map magic back to the
        /// offsets; an index that Read skipped is not written either.
        /// </summary>
        public void Write(BitWriter bw)
        {
            // Same guard as Read, but checked against the writer's stream length.
            if (Map.Header.IndexOffset < Header.Length || Map.Header.IndexOffset > bw.BaseStream.Length) return;

            bw.BaseStream.Position = Map.Header.IndexOffset;

            bw.Write(TagClassCount);
            // Adding the magic back restores the value that Read subtracted, so an index left
            // unchanged writes back the same integers it read.
            bw.Write(TagClassIndexOffset + Map.Header.MapMagic);
            bw.Write(TagCount);
            bw.Write(TagInfoOffset + Map.Header.MapMagic);
            bw.Write(TagInfoHeaderCount);
            bw.Write(TagInfoHeaderOffset + Map.Header.MapMagic);
            bw.Write(TagInfoHeaderCount2);
            bw.Write(TagInfoHeaderOffset2 + Map.Header.MapMagic);
            bw.Write(Unk1);
            // WordTags fills the final 4-character slot, which ends the 40-byte block.
            bw.Write(WordTags, 4);
        }
        #endregion
    }
}
