/*
 * Maps how a map file's bytes divide into named regions and builds one stacked WinForms control
 * per region. The offsets and sizes come from the already-parsed header, index and tag list, and
 * some are read straight from tag meta through a big-endian reader. The collected pieces are
 * deduplicated and sorted by offset. Adjacent pieces of the same type are then merged, overlaps
 * are flagged and the gaps between pieces are filled with "Undefined" pieces. Each piece also gets
 * a percentage of the file size. Only the overload taking a reader leaves the reader open for the
 * caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Extended;
using H3UtilityToolkit.Essentials;
namespace H3UtilityToolkit.Misc {
    public class Analyser {
        public Map Map;
        public Analyser(Map map) { Map = map; }
        /// <summary>
        /// Opens a big-endian reader on the map's file and closes it in the finally block, so it is
        /// released even when the analysis throws.
        /// </summary>
        public Control[] Analyse(int parentWidth) {
            BitReader br = new BitReader(Map.FileName, Endian.Big);
            try { return Analyse(br, parentWidth); }
            finally { br.Close(); }
        }
        /// <summary>
        /// Each section below is added only when its offset is at or past the header's end, so zero
        /// or unset offsets never produce a piece. Padding is the byte count up to the next 0x1000
        /// boundary. For a size of 0x1234, 0x1234 % 0x1000 is 0x234, and 0x1000 - 0x234 gives
        /// 0xDCC. The outer % 0x1000 turns the result for an exact multiple such as 0x2000 into 0
        /// instead of 0x1000.
        /// </summary>
        public Control[] Analyse(BitReader br, int parentWidth) {
            bool trueAccurate = false;

            #region Analyse
            List<AnalyzePiece> pieceList = new List<AnalyzePiece>();
            int offset = 0, size = Header.Length;
            // The header piece is always added, so the list is never empty and the final gap check
            // can index its last element.
            pieceList.Add(new AnalyzePiece("Header", offset, size, 0, AnalyzeType.Other, Color.DarkGoldenrod));

            if (!(Map.Header.IndexOffset < Header.Length)) {
                offset = Map.Header.IndexOffset;
                size = Index.Length;
                pieceList.Add(new AnalyzePiece("IndexHeader", offset, size, 0, AnalyzeType.Other, Color.Gray));
            }

            if (!(Map.Index.TagInfoHeaderOffset < Header.Length)) {
                offset = Map.Index.TagInfoHeaderOffset;
                size = Map.Index.TagInfoHeaderCount * 0x8;
                pieceList.Add(new AnalyzePiece("TagInfoHeader Index", offset, size, 0, AnalyzeType.Other, Color.DarkSlateGray));
            }

            if (!(Map.Index.TagClassIndexOffset < Header.Length)) {
                offset = Map.Index.TagClassIndexOffset;
                size = Map.Index.TagClassCount * 0x10;
                pieceList.Add(new AnalyzePiece("TagClass Index", offset, size, 0, AnalyzeType.Other, Color.DarkSlateGray));
            }

            if (!(Map.Index.TagInfoOffset < Header.Length)) {
                offset = Map.Index.TagInfoOffset;
                size = Map.Index.TagCount * 0x8;
                pieceList.Add(new AnalyzePiece("TagInfo", offset, size, 0, AnalyzeType.Other, Color.LightSlateGray));
            }

            int padding;
            if (!(Map.Header.StringTableIndexOffset < Header.Length)) {
                size = Map.Header.StringTableCount * 0x4;
                padding = (0x1000 - size % 0x1000) % 0x1000;
                pieceList.Add(new AnalyzePiece("StringID Index", Map.Header.StringTableIndexOffset, size, padding, AnalyzeType.Other, Color.LightSeaGreen));
            }

            if (!(Map.Header.StringTableOffset < Header.Length)) {
                padding = (0x1000 - Map.Header.StringTableSize % 0x1000) % 0x1000;
                pieceList.Add(new AnalyzePiece("StringID Table", Map.Header.StringTableOffset, Map.Header.StringTableSize, padding, AnalyzeType.Other, Color.LightGoldenrodYellow));
            }

            if (!(Map.Header.FileTableIndexOffset < Header.Length)) {
                size = Map.Header.FileTableCount * 0x4;
                padding = (0x1000 - size % 0x1000) % 0x1000;
                pieceList.Add(new AnalyzePiece("File Index", Map.Header.FileTableIndexOffset, size, padding, AnalyzeType.Other, Color.Thistle));
            }

            if (!(Map.Header.FileTableOffset < Header.Length)) {
                padding = (0x1000 - Map.Header.FileTableSize % 0x1000) % 0x1000;
                pieceList.Add(new AnalyzePiece("File Table", Map.Header.FileTableOffset, Map.Header.FileTableSize, padding, AnalyzeType.Other, Color.Goldenrod));
            }

            // Defaults to the file size and is overwritten by the first locale's index offset when
            // the globals tag exists.
            int firstLocaleOffset = Map.Header.Filesize;
            int matgIndex = Map.Tags.IndexOf("matg", @"globals\globals");
            if (matgIndex != -1) {
                #region Locale
                string[] localeNames = Enum.GetNames(typeof(H3UtilityToolkit.Structures.Matg.Locale));
                // Locale blocks start 0x1C4 into the globals meta. Each block is read as four ints
                // and then 0x34 bytes are skipped, a stride of 0x44 per locale. Blocks are taken
                // in the order of the names in the Locale enum.
                br.BaseStream.Position = Map.Tags.TagsList[matgIndex].MetaOffset + 0x1C4;

                for (int i = 0; i < localeNames.Length; i++) {
                    int tagCount = br.ReadInt32();
                    int bufferSize = br.ReadInt32();
                    // Locale addresses are turned into file offsets by adding the header's locale
                    // address modifier, not by subtracting the map magic.
                    int indexOffset = br.ReadInt32() + Map.Header.LocaleTableAddrMod;
                    int addrOffset = br.ReadInt32() + Map.Header.LocaleTableAddrMod;

                    int indexSize = tagCount * 8;
                    if (i == 0) firstLocaleOffset = indexOffset;
                    padding = (0x1000 - indexSize % 0x1000) % 0x1000;
                    pieceList.Add(new AnalyzePiece(localeNames[i] + " Index", indexOffset, indexSize, padding, AnalyzeType.Other, Color.Green));

                    padding = (0x1000 - bufferSize % 0x1000) % 0x1000;
                    pieceList.Add(new AnalyzePiece(localeNames[i] + " Table", addrOffset, bufferSize, padding, AnalyzeType.Other, Color.DarkGreen));

                    br.BaseStream.Position += 0x34;
                } 
                #endregion
            }

            // Adds one Meta piece per tag. The loop is bounded by the index's tag count, so
            // TagsList must hold at least that many entries.
            for (int i = 0; i < Map.Index.TagCount; i++) {
                string fileName;
                // A path that Path.GetFileName rejects falls back to a fixed label, so one bad tag
                // name does not abort the analysis. The name is joined to "Meta" with no
                // separator.
                try { fileName = Path.GetFileName(Map.Tags.TagsList[i].Path); }
                catch { fileName = "Error Processing Name"; }

                pieceList.Add(new AnalyzePiece(fileName + "Meta", Map.Tags.TagsList[i].MetaOffset, Map.Tags.TagsList[i].MetaSize, 0, AnalyzeType.Meta, Color.RoyalBlue));
            }

            int zoneIndex = Map.Tags.IndexOf("zone", @"there they are all standing in a row");
            if (zoneIndex != -1) {
                #region Zone
                // Reads a count and an address 0x58 into the zone tag's meta. Subtracting the map
                // magic gives the file offset, and the table's size is taken as 0x40 bytes per
                // entry.
                br.BaseStream.Position = Map.Tags.TagsList[zoneIndex].MetaOffset + 0x58;
                int rtCount = br.ReadInt32();
                int rtOffset = br.ReadInt32() - Map.Header.MapMagic;
                pieceList.Add(new AnalyzePiece("Zone Raw Table", rtOffset, rtCount * 0x40, 0, AnalyzeType.Other, Color.LightGray));
                #endregion
            }

            #region Reflexives
            if (trueAccurate) {
                for (int i = 0; i < Map.Index.TagCount; i++) {
                    br.BaseStream.Position = Map.Tags.TagsList[i].MetaOffset;
                    for (int ii = 0; ii < Map.Tags.TagsList[i].MetaSize; ii += 0x4) {
                        if (br.BaseStream.Position == firstLocaleOffset) break;
                        int count = br.ReadInt32();
                        int address = br.ReadInt32();
                        int reflexiveOffset = address - Map.Header.MapMagic;
                        if (count >= 0 &&
                            address < 0 &&
                            reflexiveOffset >= Map.Header.VirtSegmentStart &&
                            reflexiveOffset < firstLocaleOffset) {
                            pieceList.Add(new AnalyzePiece(string.Format("R{0}{1}", i, ii), reflexiveOffset, -1, 0, AnalyzeType.Reflexive, Color.Khaki));
                        }
                        else
                            br.BaseStream.Position -= 4;
                    }
                }
            }
            #endregion

            #region Remove Duplicates
            // Walks from the end so RemoveAt(i) never shifts an index still to be visited. A piece
            // is dropped when any other piece has the same type, offset and size. Of a duplicate
            // pair, the later one goes and the earlier one stays.
            for (int i = pieceList.Count - 1; i >= 0; i--) {
                for (int ii = 0; ii < pieceList.Count; ii++) {
                    if (i != ii &&
                        pieceList[i].Type == pieceList[ii].Type &&
                        pieceList[i].Offset == pieceList[ii].Offset &&
                        pieceList[i].Size == pieceList[ii].Size) {
                        pieceList.RemoveAt(i);
                        break;
                    }
                }
            }
            #endregion

            #region Sort by Offset
            // Sort by Offset
            List<AnalyzePiece> sortedList = new List<AnalyzePiece>();
            // Selection sort by offset. Strict < keeps the first of equal offsets, so pieces at
            // the same offset stay in their insertion order.
            while (pieceList.Count != 0) {
                int lowest = 0;
                for (int i = 1; i < pieceList.Count; i++)
                { if (pieceList[i].Offset < pieceList[lowest].Offset) lowest = i; }
                sortedList.Add(pieceList[lowest]);
                pieceList.RemoveAt(lowest);
            }
            pieceList = sortedList;
            #endregion

            #region Update Reflexives
            if (trueAccurate) {
                for (int i = pieceList.Count - 1; i > 0; i--) {
                    if (pieceList[i - 1].Type == AnalyzeType.Reflexive) {
                        pieceList[i - 1].Size = pieceList[i].Offset - pieceList[i - 1].Offset;
                    }
                }
            }
            #endregion

            #region Update Meta
            AnalyzeType itemType = AnalyzeType.Meta;
            bool beingMerged = false;

            // Walks backwards merging runs of adjacent Meta pieces into the first piece of the
            // run. The last piece of a run is first stretched to reach the next piece, and each
            // earlier piece then spans to the end of the merged one, so gaps inside meta are
            // absorbed.
            for (int i = pieceList.Count - 1; i >= 0; i--) {
                if (pieceList[i].Type == itemType) {
                    if (beingMerged) {
                        // The earlier piece now spans to the end of the already-merged one. A
                        // piece at 0x1000 followed by a merged piece at 0x1400 with size 0x300 and
                        // padding 0 becomes size 0x700.
                        pieceList[i].Size = pieceList[i + 1].Offset + pieceList[i + 1].Size + pieceList[i + 1].Padding - pieceList[i].Offset;
                        pieceList[i].ItemCount++;
                        pieceList.RemoveAt(i + 1);
                    }
                    else {
                        if (i != pieceList.Count - 1) {
                            // The run's last piece is stretched up to the start of the following
                            // piece. Its padding is cleared because that space now lies inside
                            // Size. A Meta piece that is last in the list keeps its own size.
                            pieceList[i].Size = pieceList[i + 1].Offset - pieceList[i].Offset;
                            pieceList[i].Padding = 0; // Becomes invisable when properly updated
                        }
                        beingMerged = true;
                    }
                }
                else {
                    if (beingMerged) {
                        // After the removals, i + 1 is the first piece of the finished run, and it
                        // is renamed after the type. A run that reaches index 0 ends with the loop
                        // still merging, so it keeps its original name.
                        pieceList[i + 1].Name = itemType.ToString();
                        beingMerged = false;
                    }
                }
            }
            #endregion

            #region Update Other
            int numOfTypes = Enum.GetNames(typeof(AnalyzeType)).Length;

            // Repeats the merge for every other type value from 1 up to the enum's length minus
            // one. Unlike Meta, sizes are summed rather than stretched to offsets, so any gap
            // between merged pieces is not counted.
            for (int t = 1; t < numOfTypes; t++) {
                itemType = (AnalyzeType)t;
                if (itemType == AnalyzeType.Meta) continue;

                beingMerged = false;

                for (int i = pieceList.Count - 1; i >= 0; i--) {
                    if (pieceList[i].Type == itemType) {
                        if (beingMerged) {
                            pieceList[i].Size += pieceList[i + 1].Size + pieceList[i + 1].Padding;
                            pieceList[i].ItemCount++;
                            pieceList.RemoveAt(i + 1);
                        }
                        else {
                            beingMerged = true;
                        }
                    }
                    else {
                        if (beingMerged) {
                            pieceList[i + 1].Name = itemType.ToString();
                            beingMerged = false;
                        }
                    }
                }
            }

            // For merged pieces only, the leftover padding is folded into Size, so it is no longer
            // reported separately. A single piece keeps its padding apart.
            for (int i = 0; i < pieceList.Count; i++) {
                if (pieceList[i].ItemCount == 1) continue;
                if (pieceList[i].Padding != 0) {
                    pieceList[i].Size += pieceList[i].Padding;
                    pieceList[i].Padding = 0;
                }
            }
            #endregion

            #region Overlap Check
            // A piece is flagged when its start lies inside another piece's span, padding
            // included. It is recoloured and given a suffix. NTS is the distance from its start to
            // the other piece's end: for a container at 0x1000 of size 0x200 and a piece at
            // 0x1100, that is 0x100 = 256. Zero-size pieces are never flagged, two pieces at the
            // same offset flag each other, and a piece inside several others gets several
            // suffixes.
            for (int i = 0; i < pieceList.Count; i++) {
                if (pieceList[i].Size == 0) continue;
                for (int ii = 0; ii < pieceList.Count; ii++) {
                    if (i == ii) continue;
                    if (pieceList[i].Offset >= pieceList[ii].Offset &&
                        pieceList[i].Offset < pieceList[ii].Offset + pieceList[ii].Size + pieceList[ii].Padding)  {
                        string otherItem = pieceList[ii].Name;
                        if (pieceList[ii].Colour == Color.Orchid) {
                            // If the containing piece was itself flagged, its " - In ..." suffix
                            // is cut off, so the names do not nest.
                            otherItem = otherItem.Remove(otherItem.IndexOf(" - In "));
                        }
                        pieceList[i].Colour = Color.Orchid;
                        pieceList[i].Name += " - In " + otherItem + ". NTS " + (pieceList[ii].Offset + pieceList[ii].Size + pieceList[ii].Padding - pieceList[i].Offset);
                    }
                }
            }
            #endregion

            #region Undefined Piece Check
            // Backwards, so inserting at i leaves the lower indices still to be checked unchanged.
            // If a piece ends at 0x800 and the next starts at 0x1000, an Undefined piece of 0x800
            // bytes is inserted at 0x800. Overlapping neighbours produce no gap.
            for (int i = pieceList.Count - 1; i > 0; i--) {
                if (pieceList[i - 1].Offset + pieceList[i - 1].Size + pieceList[i - 1].Padding < pieceList[i].Offset) {
                    pieceList.Insert(i, new AnalyzePiece("Undefined", pieceList[i - 1].Offset + pieceList[i - 1].Size + pieceList[i - 1].Padding,
                        pieceList[i].Offset - (pieceList[i - 1].Offset + pieceList[i - 1].Size + pieceList[i - 1].Padding), 0, AnalyzeType.Other, Color.Teal));
                }
            }

            int lastIndex = pieceList.Count - 1;
            // Covers any bytes between the last piece's end and the file size from the header.
            if (pieceList[lastIndex].Offset + pieceList[lastIndex].Size + pieceList[lastIndex].Padding < Map.Header.Filesize) {
                pieceList.Add(new AnalyzePiece("Undefined", pieceList[lastIndex].Offset + pieceList[lastIndex].Size + pieceList[lastIndex].Padding,
                    Map.Header.Filesize - (pieceList[lastIndex].Offset + pieceList[lastIndex].Size + pieceList[lastIndex].Padding), 0, AnalyzeType.Other, Color.Teal));
            }
            #endregion

            #region Calc Percentage
            for (int i = 0; i < pieceList.Count; i++) {
                // Must run after every merge and insert, since it reads the final Size and Padding
                // of each piece.
                pieceList[i].CalculatePercent(Map.Header.Filesize);
            }
            #endregion

            #region Init Controls
            Control[] ctrls = new Control[pieceList.Count];
            // Controls are stacked vertically from y = 6 with a 2-pixel gap, each 12 pixels
            // narrower than the parent.
            int top = 6;
            for (int i = 0; i < pieceList.Count; i++) {
                AnalyzedPiece p = new AnalyzedPiece(Map.FileName, pieceList[i]);
                p.Left = 0;
                p.Top = top;
                p.Width = parentWidth - 12;
                ctrls[i] = p;
                top += p.Height + 2;
            }
            #endregion
            #endregion

            return ctrls;
        }
    }
    /// <summary>
    /// One region of the file. Padding is kept apart from Size until a merge folds it in, and
    /// ItemCount counts how many original pieces were merged into this one, starting at 1.
    /// </summary>
    public class AnalyzePiece {
        public string Name;
        public int Offset;
        public int Size;
        public int Padding;
        public float Percent;
        public AnalyzeType Type;
        public Color Colour;
        public int ItemCount;

        /// <summary>
        /// Percent starts at 0 until CalculatePercent is called.
        /// </summary>
        public AnalyzePiece(string Name, int Offset, int Size, int Padding, AnalyzeType Type, Color Colour) {
            this.Name = Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Padding = Padding;
            this.Percent = 0.0f;
            this.Type = Type;
            this.Colour = Colour;
            this.ItemCount = 1;
        }

        public AnalyzePiece(string Name, int Offset, int Size, int Padding, float Percent, AnalyzeType Type, Color Colour) {
            this.Name = Name;
            this.Offset = Offset;
            this.Size = Size;
            this.Padding = Padding;
            this.Percent = Percent;
            this.Type = Type;
            this.Colour = Colour;
            this.ItemCount = 1;
        }

        /// <summary>
        /// Uses Size plus Padding over the file length. A 0x800 piece with 0x800 padding in a
        /// 0x10000-byte file gives 4096 / 65536 = 0.0625, so 6.25 before the Mathematics.Round call
        /// with 3.
        /// </summary>
        public void CalculatePercent(int mapLength) {
            float decimalPercent = ((float)(Size + Padding)) / ((float)mapLength);
            Percent = decimalPercent * 100f;
            Percent = Mathematics.Round(Percent, 3);
        }
    }
}
