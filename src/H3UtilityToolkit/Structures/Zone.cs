/*
 * Builds a list-view table of the assets that a zone tag refers to. GetAssetTable finds the tag by
 * Identity and reads the entry count and start pointer from its meta. It decodes each fixed-size
 * entry into an AssetBlock and orders the blocks by Pointer1 before turning them into rows. Each
 * pointer read is reduced by Map.Header.MapMagic to get a file offset.
 */
using System;
using System.Collections.Generic;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Structures
{
    public class Zone
    {
        // Fields
        private Map __map__;
        private int __identity__;

        // Properties
        public Map Map { get { return __map__; } set { __map__ = value; } }
        public int Identity { get { return __identity__; } set { __identity__ = value; } }

        // Constructors
        public Zone(Map map, int identity)
        {
            Map = map;
            Identity = identity;
        }

        #region IO

        // Methods
        public ListViewItem[] GetAssetTable()
        {
            // Opens and closes its own reader, even on error. The overload below uses the caller's
            // reader, leaves it open and moves its position.
            BitReader br = new BitReader(Map.FileName, Endian.Big);
            try { return GetAssetTable(br); }
            finally { br.Close(); }
        }
        public ListViewItem[] GetAssetTable(BitReader br)
        {
            int tagIndex = Map.Tags.IndexOf(Identity);
            // An identity that is not in the tag list yields null rather than an empty table.
            if (tagIndex == -1)
                return null;

            // Because we want to see the assets after they get sorted, 
            // we gotta retrieve them all, sort them, store them in a listview
            br.BaseStream.Position = Map.Tags.TagsList[tagIndex].MetaOffset + 88L;
            int assetCount = br.ReadInt32();
            int startAddress = br.ReadInt32() - Map.Header.MapMagic;
            List<AssetBlock> unsortedBlocks = new List<AssetBlock>(assetCount);

            br.BaseStream.Position = startAddress;
            for (int i = 0; i < assetCount; i++)
            {
                AssetBlock block = new AssetBlock();

                string type = br.ReadString(4);
                // Both branches consume 64 bytes per entry, 16 up to here and 48 below, so the
                // next entry starts aligned. Changing a skip in one branch without the other
                // shifts every later entry.
                br.BaseStream.Position += 8;
                int assetID = br.ReadInt32();
                if (assetID == -1)
                {
                    // An ID of -1 marks an empty slot, which gets the null tag type and path and
                    // both pointers set to -1.
                    block.Index = i;
                    block.Type = Essentials.Tags.NullTagType;
                    block.Path = Essentials.Tags.NullTagPath;
                    block.Pointer1 = -1;
                    block.Pointer2 = -1;
                    br.BaseStream.Position += 48;
                }
                else
                {
                    block.Index = i;
                    block.Type = type;
                    // Any ID other than -1 must be in the tag list, since its index is used
                    // directly.
                    block.Path = Map.Tags.TagsList[Map.Tags.IndexOf(assetID)].Path;

                    br.BaseStream.Position += 16;
                    short item2 = br.ReadInt16();
                    br.BaseStream.Position += 10;
                    block.Pointer1 = br.ReadInt32() - Map.Header.MapMagic;
                    br.BaseStream.Position += 8;
                    block.Pointer2 = br.ReadInt32() - Map.Header.MapMagic;
                    // When the Int16 read above equals 1, Pointer2 is shown as -1 whatever value
                    // was read.
                    if (item2 == 1)
                        block.Pointer2 = -1;
                    br.BaseStream.Position += 4;
                }

                unsortedBlocks.Add(block);
            }

            // Sort for indexer ascend lowest to highest
            List<AssetBlock> sortedBlocks = new List<AssetBlock>(assetCount);
            while (unsortedBlocks.Count != 0)
            {
                // Find lowest
                int key = 0;
                // This is a selection sort. Each pass takes the smallest remaining Pointer1, and
                // the strict less-than keeps the earlier entry on ties, so Pointer1 values 300, -1
                // and 120 come out as -1, 120, 300.
                for (int i = 1; i < unsortedBlocks.Count; i++)
                {
                    if (unsortedBlocks[i].Pointer1 < unsortedBlocks[key].Pointer1)
                        key = i;
                }

                // Add lowest, remove the lowest
                sortedBlocks.Add(unsortedBlocks[key]);
                unsortedBlocks.RemoveAt(key);
            }

            unsortedBlocks = sortedBlocks;

            // Store asset indexes and paths in a listview control
            ListViewItem[] table = new ListViewItem[assetCount];
            for (int i = 0; i < assetCount; i++)
            {
                // The first column keeps each entry's position as read, so the sorted rows still
                // show the file order.
                table[i] = new ListViewItem(unsortedBlocks[i].Index.ToString());
                table[i].SubItems.Add(unsortedBlocks[i].Type);
                table[i].SubItems.Add(unsortedBlocks[i].Path);
                table[i].SubItems.Add(unsortedBlocks[i].Pointer1.ToString());
                table[i].SubItems.Add(unsortedBlocks[i].Pointer2.ToString());
            }

            return table;
        }

        #endregion

        #region AssetBlock Structs

        // Structures
        public struct AssetBlock
        {
            public int Index;
            public string Type;
            public string Path;
            public int Pointer1;
            public int Pointer2;
        }

        #endregion
    }
}
