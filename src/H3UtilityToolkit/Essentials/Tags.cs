/*
 * Loads a map's tag class table, tag table and tag path table into memory, and writes tag table
 * entries back. Read fills TagClasses and its parent arrays first, then builds TagsList using
 * those class names, then attaches a path to each tag from the file table. Each section is
 * bounds-checked against the stream length, and a failing check yields an empty array or
 * placeholder values rather than an exception. The parse methods turn TagsList into tree nodes or
 * list items for display, and Write rebuilds the 8-byte tag entries from TagClasses, Identity and
 * MetaOffset. A Tags created without a reader has null arrays until Read is called.
 */
using System;
using System.Collections.Generic;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Essentials
{
    public class Tags
    {
        /// <summary>
        /// Map that supplies the file name, the index offsets and counts, and the header values
        /// (map magic and the file table fields) that Read and Write use.
        /// </summary>
        protected Map __map__;

        /// <summary>
        /// Tag class names read from the class table, in file order; a tag entry's class index
        /// points into this array, and Write maps a Type back to its position here.
        /// </summary>
        private string[] __tagClasses__;
        /// <summary>
        /// Parent class of each entry in TagClasses at the same index; the three class arrays are
        /// always created together with the same length.
        /// </summary>
        private string[] __parentClasses__;
        private string[] __grandParentClasses__;

        /// <summary>
        /// All tags in table order, so a tag's position in this array equals the low 16 bits of its
        /// Identity.
        /// </summary>
        private Tag[] __tagsList__;

        /// <summary>
        /// Chooses which grouping ParseForTreeview builds when it is called with an empty type.
        /// </summary>
        private SortTagsBy __sortTagsBy__;
        /// <summary>
        /// Index into TagsList for SelectedTag; the constructors set it to -1, meaning nothing is
        /// selected.
        /// </summary>
        private int __selectedIndex__;

        /// <summary>
        /// Type given to a tag whose class index falls outside TagClasses.
        /// </summary>
        public const string NullTagType = "ÿÿÿÿ";
        /// <summary>
        /// Path given to a tag when the file table or its own path entry fails the bounds checks.
        /// </summary>
        public const string NullTagPath = "Nulled Out";

        #region Parameters

        protected Map Map
        {
            get { return __map__; }
            set { __map__ = value; }
        }

        public string[] TagClasses
        {
            get { return __tagClasses__; }
            protected set { __tagClasses__ = value; }
        }

        public string[] ParentClasses
        {
            get { return __parentClasses__; }
            protected set { __parentClasses__ = value; }
        }

        public string[] GrandParentClasses
        {
            get { return __grandParentClasses__; }
            protected set { __grandParentClasses__ = value; }
        }

        public Tag[] TagsList
        {
            get { return __tagsList__; }
            protected set { __tagsList__ = value; }
        }

        public SortTagsBy SortTagsBy
        {
            get { return __sortTagsBy__; }
            set { __sortTagsBy__ = value; }
        }

        public int SelectedIndex
        {
            get { return __selectedIndex__; }
            set { __selectedIndex__ = value; }
        }

        /// <summary>
        /// Reads TagsList at SelectedIndex with no range check, so it needs a SelectedIndex between
        /// 0 and TagsList.Length - 1.
        /// </summary>
        public Tag SelectedTag
        {
            get { return TagsList[SelectedIndex]; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves all arrays null, so Read must run before any parse, lookup or write method is
        /// used.
        /// </summary>
        public Tags(Map map)
        {
            Map = map;
            SelectedIndex = -1;
            SortTagsBy = SortTagsBy.TagClass;
        }

        /// <summary>
        /// Reads the tables straight away from the given reader; the caller keeps the reader and
        /// must close it.
        /// </summary>
        public Tags(Map map, BitReader br)
        {
            Map = map;
            SelectedIndex = -1;
            SortTagsBy = SortTagsBy.TagClass;

            Read(br);
        }

        #endregion

        #region Reading

        /// <summary>
        /// Opens a big-endian reader on the map file, reads all three tables, then closes the
        /// reader.
        /// </summary>
        public void Read()
        {
            BitReader br = new BitReader(Map.FileName, Endian.Big);

            Read(br);

            br.Close();
        }

        /// <summary>
        /// Reads the three tables in a fixed order, since tag types are resolved through TagClasses
        /// and paths are matched to tags by index. Each section first checks that its offset lies
        /// between Header.Length and the stream end and that its count fits the remaining bytes, so
        /// bad index values give empty arrays instead of reads past the end.
        /// </summary>
        public void Read(BitReader br)
        {
            int i;

            // Each class entry takes 16 bytes, so the count may be at most the bytes after the
            // offset divided by 16.
            if (Map.Index.TagClassIndexOffset >= Header.Length && Map.Index.TagClassIndexOffset < br.BaseStream.Length
                && Map.Index.TagClassCount >= 0
                && Map.Index.TagClassCount <= (br.BaseStream.Length - Map.Index.TagClassIndexOffset) / 16)
            {
                TagClasses = new string[Map.Index.TagClassCount];
                ParentClasses = new string[Map.Index.TagClassCount];
                GrandParentClasses = new string[Map.Index.TagClassCount];

                br.BaseStream.Position = Map.Index.TagClassIndexOffset;
                for (i = 0; i < Map.Index.TagClassCount; i++)
                {
                    TagClasses[i] = br.ReadString(4);
                    ParentClasses[i] = br.ReadString(4);
                    GrandParentClasses[i] = br.ReadString(4);
                    // Skips the last 4 bytes of the 16-byte entry, which are not kept.
                    br.BaseStream.Position += 4;
                }
            }
            else
            {
                TagClasses = new string[0];
                ParentClasses = new string[0];
                GrandParentClasses = new string[0];
            }

            if (Map.Index.TagInfoOffset >= Header.Length && Map.Index.TagInfoOffset < br.BaseStream.Length
                && Map.Index.TagCount >= 0
                && Map.Index.TagCount <= (br.BaseStream.Length - Map.Index.TagInfoOffset) / 8)
            {
                // Each tag entry is 8 bytes: a 16-bit class index, a 16-bit identity half and a
                // 32-bit meta offset, matching what Write puts back.
                TagsList = new Tag[Map.Index.TagCount];
                br.BaseStream.Position = Map.Index.TagInfoOffset;
                for (i = 0; i < TagsList.Length; i++)
                {
                    // Tag is a struct, so the following assignments through TagsList[i] change the
                    // array element in place; a copy held in a local would not be stored back.
                    TagsList[i] = new Tag();
                    short temp = br.ReadInt16();
                    // A negative or too-large class index gives the tag NullTagType instead of
                    // throwing.
                    if (temp < 0 || temp >= TagClasses.Length)
                        TagsList[i].Type = NullTagType;
                    else
                        TagsList[i].Type = TagClasses[temp];

                    // The 16-bit value is sign-extended to int, shifted into the high half and
                    // combined with the entry index. For example, with a read value of -7776
                    // (0xE1A0) at index 5, the result is 0xE1A00005.
                    TagsList[i].Identity = br.ReadInt16();
                    TagsList[i].Identity <<= 16;
                    TagsList[i].Identity |= i;

                    TagsList[i].RawMetaOffset = br.ReadInt32();
                    // MetaOffset removes the map magic from the stored offset, for example a raw
                    // 0x1000 with magic 0x400 gives 0xC00; Write adds the magic back.
                    TagsList[i].MetaOffset = TagsList[i].RawMetaOffset - Map.Header.MapMagic;

                    // Types that GetMetaSize does not list, NullTagType among them, get a MetaSize
                    // of 0.
                    TagsList[i].MetaSize = GetMetaSize(TagsList[i].Type);
                }
            }
            else
                TagsList = new Tag[0];

            // When the file table or its index lies outside the stream, or the index has no room
            // for one 4-byte offset per tag, every tag gets the placeholder path.
            if (Map.Header.FileTableOffset < Header.Length || Map.Header.FileTableOffset > br.BaseStream.Length
                || Map.Header.FileTableIndexOffset < 0 || Map.Header.FileTableIndexOffset > br.BaseStream.Length
                || TagsList.Length > (br.BaseStream.Length - Map.Header.FileTableIndexOffset) / 4)
            {
                for (i = 0; i < TagsList.Length; i++)
                {
                    TagsList[i].PathOffset = 0x00;
                    TagsList[i].PathLength = NullTagPath.Length;
                    TagsList[i].Path = NullTagPath;
                }
            }
            else 
            {
                br.BaseStream.Position = Map.Header.FileTableIndexOffset;
                // Holds one extra slot so that the last tag's path length can be found from the
                // end of the table in the same way as the others.
                int[] offs = new int[TagsList.Length + 1];
                int ii = 0;
                for (; ii < TagsList.Length; ii++)
                {
                    offs[ii] = br.ReadInt32();
                }
                // The table size serves as the end offset of the last entry.
                offs[ii] = Map.Header.FileTableSize;

                br.BaseStream.Position = Map.Header.FileTableOffset;
                for (i = 0; i < TagsList.Length; i++)
                {
                    // The length is the gap to the next entry's offset less one byte, so that byte
                    // is excluded. For offsets 0, 12 and 30 and a table size of 45, the lengths
                    // are 11, 17 and 14. The arithmetic is done in long so that large offsets
                    // cannot overflow int.
                    long pathLength = (long)offs[i + 1] - offs[i] - 1;
                    // A negative offset, an offset lower than the one before it, or a path that
                    // would run past the stream end gives this tag only the placeholder path; the
                    // other tags still load.
                    if (offs[i] < 0 || pathLength < 0
                        || (long)Map.Header.FileTableOffset + offs[i] + pathLength > br.BaseStream.Length)
                    {
                        TagsList[i].PathOffset = 0x00;
                        TagsList[i].PathLength = NullTagPath.Length;
                        TagsList[i].Path = NullTagPath;
                        continue;
                    }
                    TagsList[i].PathOffset = offs[i];
                    TagsList[i].PathLength = (int)pathLength;
                    // The position is set again for each tag, so paths are found through their
                    // offsets and not by reading one after another.
                    br.BaseStream.Position = Map.Header.FileTableOffset + offs[i];
                    TagsList[i].Path = br.ReadString(TagsList[i].PathLength);
                }
            }
        }

        /// <summary>
        /// Looks up a fixed meta size by four-character type; the comparison is case-sensitive and
        /// any type not listed returns 0.
        /// </summary>
        public static int GetMetaSize(string type)
        {
            switch (type)
            {
                case "_fx_": return 28;
                case "adlg": return 76;
                case "ant!": return 76;
                case "beam": return 12;
                case "bipd": return 1248;
                case "bitm": return 164;
                case "bkey": return 84;
                case "bloc": return 268;
                case "bmp3": return 92;
                case "bsdt": return 160;
                case "cddf": return 40;
                case "cfxs": return 228;
                case "chad": return 92;
                case "chdt": return 24;
                case "chgd": return 240;
                case "chmt": return 16668;
                case "clwd": return 148;
                case "cntl": return 12;
                case "coll": return 68;
                case "colo": return 12;
                case "crea": return 504;
                case "ctrl": return 460;
                case "dctr": return 128;
                case "decs": return 36;
                case "draw": return 4;
                case "drdf": return 12;
                case "dsrc": return 28;
                case "effe": return 104;
                case "effg": return 12;
                case "eqip": return 640;
                case "flck": return 92;
                case "foot": return 12;
                case "glps": return 28;
                case "glvs": return 28;
                case "grup": return 92;
                case "hlmt": return 392;
                case "jmad": return 272;
                case "jmrq": return 12;
                case "jpt!": return 328;
                case "lens": return 152;
                case "ligh": return 148;
                case "lsnd": return 64;
                case "lst3": return 112;
                case "ltvl": return 12;
                case "mach": return 424;
                case "matg": return 58232;
                case "mffn": return 56;
                case "mode": return 460;
                case "mulg": return 24;
                case "perf": return 12;
                case "phmo": return 408;
                case "pixl": return 32;
                case "play": return 28584;
                case "pmdf": return 144;
                case "pmov": return 32;
                case "pphy": return 148;
                case "proj": return 672;
                case "prt3": return 404;
                case "rasg": return 164;
                case "rmd ": return 64;
                case "rmdf": return 92;
                case "rmfl": return 68;
                case "rmhg": return 68;
                case "rmop": return 12;
                case "rmsh": return 68;
                case "rmt2": return 132;
                case "rmtr": return 92;
                case "rmw ": return 64;
                case "rwrd": return 168;
                case "sbsp": return 904;
                case "scen": return 256;
                case "scn3": return 168;
                case "scnr": return 2276;
                case "sddt": return 64;
                case "sefc": return 12;
                case "sfx+": return 12;
                case "sgp!": return 72;
                case "shit": return 164;
                case "skn3": return 28;
                case "skya": return 76;
                case "sLdT": return 88;
                case "sncl": return 12;
                case "snd!": return 32;
                case "snde": return 72;
                case "snmx": return 220;
                case "spk!": return 40;
                case "ssce": return 264;
                case "styl": return 92;
                case "trak": return 16;
                case "txt3": return 60;
                case "udlg": return 36;
                case "ugh!": return 184;
                case "uise": return 320;
                case "unic": return 80;
                case "vehi": return 1100;
                case "vtsh": return 32;
                case "wacd": return 576;
                case "wclr": return 36;
                case "weap": return 1280;
                case "wezr": return 136;
                case "wgan": return 120;
                case "wgtz": return 60;
                case "wigl": return 352;
                case "wind": return 120;
                case "wpos": return 36;
                case "wrot": return 36;
                case "wscl": return 36;
                case "wspr": return 36;
                case "zone": return 532;
                default: return 0;
            }
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Linear search that returns the first tag with this exact Identity, or -1 if none has it.
        /// </summary>
        public int IndexOf(int ID)
        {
            for (int i = 0; i < TagsList.Length; i++)
                if (TagsList[i].Identity == ID)
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns the first tag where both type and path match exactly (case-sensitive), or -1.
        /// </summary>
        public int IndexOf(string type, string path)
        {
            for (int i = 0; i < TagsList.Length; i++)
                if (TagsList[i].Type == type && TagsList[i].Path == path)
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns the first tag of the given type in table order, or -1.
        /// </summary>
        public int FirstIndexOf(string type)
        {
            for (int i = 0; i < TagsList.Length; i++)
                if (TagsList[i].Type == type)
                    return i;
            return -1;
        }

        /// <summary>
        /// With an empty type, builds root nodes grouped by SortTagsBy; with any other type,
        /// returns a single root for that type holding its tag paths. Folder nodes use image index
        /// 1 and tag leaves use 2. removeEmptyClasses affects only the TagClass and ObjectHierarchy
        /// groupings, and an unknown SortTagsBy value returns null.
        /// </summary>
        public TreeNode[] ParseForTreeview(string type, bool removeEmptyClasses)
        {
            List<TreeNode> nodes;
            int i;

            if (type == string.Empty)
            {
                switch (SortTagsBy)
                {
                    case SortTagsBy.TagClass:
                        // Each class scans the whole tag list, so this costs classes times tags
                        // comparisons; classes with no tags are left out.
                        if (removeEmptyClasses)
                        {
                            nodes = new List<TreeNode>(TagClasses.Length);
                            for (i = 0; i < TagClasses.Length; i++)
                            {
                                TreeNode node = new TreeNode(TagClasses[i], 1, 1);
                                for (int ii = 0; ii < TagsList.Length; ii++)
                                {
                                    if (TagsList[ii].Type == TagClasses[i])
                                        node.Nodes.Add(string.Empty, TagsList[ii].Path, 2, 2);
                                }
                                if (node.Nodes.Count != 0)
                                    nodes.Add(node);
                            }
                            return nodes.ToArray();
                        }
                        else
                        {
                            // Keeps one root per class at the same index as TagClasses, empty ones
                            // included.
                            TreeNode[] nodes2 = new TreeNode[TagClasses.Length];
                            for (i = 0; i < TagClasses.Length; i++)
                            {
                                TreeNode node = new TreeNode(TagClasses[i], 1, 1);
                                for (int ii = 0; ii < TagsList.Length; ii++)
                                {
                                    if (TagsList[ii].Type == TagClasses[i])
                                        node.Nodes.Add(string.Empty, TagsList[ii].Path, 2, 2);
                                }
                                nodes2[i] = node;
                            }
                            return nodes2;
                        }

                    case SortTagsBy.PathHierarchy:
                        nodes = new List<TreeNode>(TagsList.Length);
                        for (i = 0; i < TagsList.Length; i++)
                        {
                            // Paths that are empty or contain no backslash become root leaves
                            // named path.type, with no folder.
                            if (string.IsNullOrEmpty(TagsList[i].Path) || !TagsList[i].Path.Contains(@"\"))
                            {
                                nodes.Add(new TreeNode(string.Format("{0}.{1}", TagsList[i].Path, TagsList[i].Type), 2, 2));
                            }
                            else
                            {
                                // Splits on backslashes: every part but the last becomes a folder,
                                // reused when a node at that level already has the same text, and
                                // the last part becomes the leaf. For example a\b\c of type weap
                                // gives a > b > c.weap.
                                string[] heirarchy = TagsList[i].Path.Split('\\');
                                TreeNode last = null;
                                // Root folders are found by comparing text with every existing
                                // root, root leaves included.
                                for (int ii = 0; ii < nodes.Count; ii++)
                                {
                                    if (nodes[ii].Text == heirarchy[0])
                                    {
                                        last = nodes[ii];
                                        break;
                                    }
                                }
                                if (last == null)
                                {
                                    last = new TreeNode(heirarchy[0], 1, 1);
                                    nodes.Add(last);
                                }

                                for (int ii = 1; ii < heirarchy.Length - 1; ii++)
                                {
                                    bool flag = false;
                                    foreach (TreeNode node in last.Nodes)
                                    {
                                        if (node.Text == heirarchy[ii])
                                        {
                                            last = node;
                                            flag = true;
                                            break;
                                        }
                                    }
                                    if (!flag)
                                        last = last.Nodes.Add(string.Empty, heirarchy[ii], 1, 1);
                                }
                                // The leaf text is only the last path part with the type added,
                                // not the full path.
                                last.Nodes.Add(string.Empty, heirarchy[heirarchy.Length - 1] + '.' + TagsList[i].Type, 2, 2);
                            }
                        }
                        return nodes.ToArray();

                    case SortTagsBy.ObjectHierarchy:
                        // Builds grandparent > parent > class > tag path, with one root for each
                        // distinct grandparent name, kept in the order each name first appears.
                        nodes = new List<TreeNode>(GrandParentClasses.Length);
                        for (i = 0; i < GrandParentClasses.Length; i++)
                        {
                            bool flag = true;
                            for (int ii = 0; ii < nodes.Count; ii++)
                            {
                                if (nodes[ii].Text == GrandParentClasses[i])
                                {
                                    flag = false;
                                    break;
                                }
                            }
                            if (!flag)
                                continue;

                            TreeNode node = new TreeNode(GrandParentClasses[i], 1, 1);
                            nodes.Add(node);

                            // Iterates over class indices whose grandparent matches, and finds or
                            // creates the parent node for each one under this root.
                            for (int ii = 0; ii < ParentClasses.Length; ii++)
                            {
                                if (GrandParentClasses[ii] == GrandParentClasses[i])
                                {
                                    TreeNode node2 = null;
                                    flag = true;
                                    for (int iii = 0; iii < node.Nodes.Count; iii++)
                                    {
                                        if (node.Nodes[iii].Text == ParentClasses[ii])
                                        {
                                            node2 = node.Nodes[iii];
                                            flag = false;
                                            break;
                                        }
                                    }
                                    if (flag)
                                    {
                                        node2 = new TreeNode(ParentClasses[ii], 1, 1);
                                        node.Nodes.Add(node2);
                                    }

                                    // Adds every class that has this parent name, skipping any
                                    // class already under the parent node, and then adds that
                                    // class's tag paths as leaves.
                                    for (int iii = 0; iii < TagClasses.Length; iii++)
                                    {
                                        if (ParentClasses[iii] == ParentClasses[ii])
                                        {
                                            flag = true;
                                            for (int iiii = 0; iiii < node2.Nodes.Count; iiii++)
                                            {
                                                if (node2.Nodes[iiii].Text == TagClasses[iii])
                                                {
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                            if (!flag)
                                                continue;

                                            TreeNode node3 = new TreeNode(TagClasses[iii], 1, 1);
                                            node2.Nodes.Add(node3);

                                            for (int iiii = 0; iiii < TagsList.Length; iiii++)
                                            {
                                                if (TagsList[iiii].Type == TagClasses[iii])
                                                    node3.Nodes.Add(string.Empty, TagsList[iiii].Path, 2, 2);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Prunes from the bottom up: class nodes without tags, then parents left
                        // with no classes, then roots left with no parents. Each RemoveAt is
                        // followed by a decrement, so the node that moves into the freed index is
                        // still checked.
                        if (removeEmptyClasses)
                        {
                            for (i = 0; i < nodes.Count; i++)
                            {
                                for (int ii = 0; ii < nodes[i].Nodes.Count; ii++)
                                {
                                    for (int iii = 0; iii < nodes[i].Nodes[ii].Nodes.Count; iii++)
                                    {
                                        if (nodes[i].Nodes[ii].Nodes[iii].Nodes.Count == 0)
                                        {
                                            nodes[i].Nodes[ii].Nodes.RemoveAt(iii);
                                            iii--;
                                        }
                                    }
                                    if (nodes[i].Nodes[ii].Nodes.Count == 0)
                                    {
                                        nodes[i].Nodes.RemoveAt(ii);
                                        ii--;
                                    }
                                }
                                if (nodes[i].Nodes.Count == 0)
                                {
                                    nodes.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                        return nodes.ToArray();

                    default: return null;
                }
            }
            else
            {
                // The root and its children are made without image indices, so unlike the other
                // branches they use the TreeView defaults.
                TreeNode[] nodes2 = new TreeNode[1];
                nodes2[0] = new TreeNode(type);
                for (i = 0; i < TagsList.Length; i++)
                {
                    if (TagsList[i].Type == type)
                        nodes2[0].Nodes.Add(TagsList[i].Path);
                }
                return nodes2;
            }
        }

        /// <summary>
        /// Returns tag paths in table order, either all of them (empty type) or only those whose
        /// Type matches exactly.
        /// </summary>
        public object[] ParseForList(string type)
        {
            object[] ret;

            if (type == string.Empty)
            {
                ret = new object[TagsList.Length];
                for (int i = 0; i < TagsList.Length; i++)
                {
                    ret[i] = TagsList[i].Path;
                }
                return ret;
            }
            else
            {
                List<object> list = new List<object>();
                for (int i = 0; i < TagsList.Length; i++)
                {
                    if (TagsList[i].Type == type)
                        list.Add(TagsList[i].Path);
                }
                return list.ToArray();
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Opens a big-endian writer on the map file, writes one tag entry and closes the writer.
        /// </summary>
        public void Write(int index)
        {
            BitWriter bw = new BitWriter(Map.FileName, Endian.Big);

            Write(bw, index);

            bw.Close();
        }

        /// <summary>
        /// Writes the tag's 8-byte entry in the tag table: the class index of its Type, the high
        /// half of its Identity and its meta offset with the map magic added back.
        /// </summary>
        public void Write(BitWriter bw, int index)
        {
            // Uses the same 8-byte stride that Read uses, so index must be a valid position in
            // TagsList.
            bw.BaseStream.Position = Map.Index.TagInfoOffset + index * 8;

            // Array.IndexOf returns -1 when the Type is not in TagClasses, NullTagType for
            // instance, so -1 is written as the class index.
            bw.Write((short)Array.IndexOf(TagClasses, TagsList[index].Type));
            // The arithmetic shift followed by the cast to short returns exactly the 16-bit value
            // Read put into the high half; the low half, the index, is not written.
            bw.Write((short)(TagsList[index].Identity >> 16));
            bw.Write(TagsList[index].MetaOffset + Map.Header.MapMagic);
        }

        /// <summary>
        /// Opens one writer, writes the entries and closes it, so the file is opened once rather
        /// than once per tag.
        /// </summary>
        public void WriteAll()
        {
            BitWriter bw = new BitWriter(Map.FileName, Endian.Big);

            WriteAll(bw);

            bw.Close();
        }

        /// <summary>
        /// Runs over Map.Index.TagCount entries, so it needs TagsList to hold at least that many
        /// tags.
        /// </summary>
        public void WriteAll(BitWriter bw)
        {
            for (int i = 0; i < Map.Index.TagCount; i++)
            {
                Write(bw, i);
            }
        }

        #endregion
    }

    /// <summary>
    /// One tag entry as built by Tags.Read. Being a struct, it is copied on assignment, so changes
    /// must be made through the array element or stored back.
    /// </summary>
    public struct Tag
    {
        /// <summary>
        /// High 16 bits come from the tag entry and low 16 bits are the tag's index in TagsList.
        /// </summary>
        private int __identity__;
        private string __type__;
        private string __path__;

        /// <summary>
        /// Offset of the path within the file table, or 0 when the placeholder path is used.
        /// </summary>
        private int __pathOffset__;
        private int __pathLength__;

        /// <summary>
        /// Meta offset as stored in the file; MetaOffset is the same value with the map magic taken
        /// away.
        /// </summary>
        private int __rawMetaOffset__;
        private int __metaOffset__;
        private int __metaSize__;

        #region Parameters

        public int Identity
        {
            get { return __identity__; }
            set { __identity__ = value; }
        }

        public string Type
        {
            get { return __type__; }
            // Strings longer than four characters are ignored and the earlier Type is kept.
            set { if (value.Length <= 4) __type__ = value; }
        }

        public string Path
        {
            get { return __path__; }
            set { __path__ = value; }
        }

        public int PathOffset
        {
            get { return __pathOffset__; }
            set { __pathOffset__ = value; }
        }

        public int PathLength
        {
            get { return __pathLength__; }
            set { __pathLength__ = value; }
        }

        public int RawMetaOffset
        {
            get { return __rawMetaOffset__; }
            set { __rawMetaOffset__ = value; }
        }

        public int MetaOffset
        {
            get { return __metaOffset__; }
            set { __metaOffset__ = value; }
        }

        public int MetaSize
        {
            get { return __metaSize__; }
            set { __metaSize__ = value; }
        }

        #endregion

        /// <summary>
        /// Copies every field into a new Tag; strings are immutable, so sharing them between the
        /// two copies is harmless.
        /// </summary>
        public Tag Clone()
        {
            return new Tag()
            {
                Identity = Identity,
                Type = Type,
                Path = Path,
                PathOffset = PathOffset,
                PathLength = PathLength,
                RawMetaOffset = RawMetaOffset,
                MetaOffset = MetaOffset,
                MetaSize = MetaSize
            };
        }
    }
}
