/*
 * Loads, shows and saves the fixed 0x3000-byte big-endian header at the start of a map file. Read
 * walks the fields in order, skips unnamed regions by moving the stream position, and rejects any
 * version but 0xB. It then shifts the table offsets by HeaderMagic and the index offset by
 * MapMagic. ParseForListView lists the same layout as rows with offsets and lengths. Write puts
 * the fields back at the same offsets after adding both values back, so all three methods must
 * keep identical field order and skip sizes, or every later field lands at the wrong offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Essentials
{
	/// <summary>
	/// Declared order gives the underlying values Single_Player_Map 0 through Shared 3.
	/// </summary>
	public enum MapType
	{
		Single_Player_Map,
		Multi_Player_Map,
		MainMenu,
		Shared,
	}

	public class Header
	{
		/// <summary>
		/// The map whose FileName the parameterless Read and Write open.
		/// </summary>
		protected Map __map__;
		protected Map Map { get { return this.__map__; } set { this.__map__ = value; } }
		private string __wordHead__;
		public string WordHead { get { return this.__wordHead__; } set { this.__wordHead__ = value; } }
		private int __version__;
		public int Version { get { return this.__version__; } set { this.__version__ = value; } }
		private int __filesize__;
		public int Filesize { get { return this.__filesize__; } set { this.__filesize__ = value; } }
		private int __indexOffset__;
		public int IndexOffset { get { return this.__indexOffset__; } set { this.__indexOffset__ = value; } }
		private int __virtSegmentStart__;
		public int VirtSegmentStart { get { return this.__virtSegmentStart__; } set { this.__virtSegmentStart__ = value; } }
		private int __virtSegmentSize__;
		public int VirtSegmentSize { get { return this.__virtSegmentSize__; } set { this.__virtSegmentSize__ = value; } }
		private string __buildInfo__;
		public string BuildInfo { get { return this.__buildInfo__; } set { this.__buildInfo__ = value; } }
		/// <summary>
		/// Read as a 16-bit value at offset 0x13C, straight after the 32-byte build string.
		/// </summary>
		private Int16 __mapTypeIndex__;
		public Int16 MapTypeIndex { get { return this.__mapTypeIndex__; } set { this.__mapTypeIndex__ = value; } }
		private int __stringTableCount__;
		public int StringTableCount { get { return this.__stringTableCount__; } set { this.__stringTableCount__ = value; } }
		private int __stringTableSize__;
		public int StringTableSize { get { return this.__stringTableSize__; } set { this.__stringTableSize__ = value; } }
		private int __stringTableIndexOffset__;
		public int StringTableIndexOffset { get { return this.__stringTableIndexOffset__; } set { this.__stringTableIndexOffset__ = value; } }
		private int __stringTableOffset__;
		public int StringTableOffset { get { return this.__stringTableOffset__; } set { this.__stringTableOffset__ = value; } }
		private string __internalName__;
		public string InternalName { get { return this.__internalName__; } set { this.__internalName__ = value; } }
		private string __scenarioName__;
		public string ScenarioName { get { return this.__scenarioName__; } set { this.__scenarioName__ = value; } }
		private int __fileTableCount__;
		public int FileTableCount { get { return this.__fileTableCount__; } set { this.__fileTableCount__ = value; } }
		private int __fileTableOffset__;
		public int FileTableOffset { get { return this.__fileTableOffset__; } set { this.__fileTableOffset__ = value; } }
		private int __fileTableSize__;
		public int FileTableSize { get { return this.__fileTableSize__; } set { this.__fileTableSize__ = value; } }
		private int __fileTableIndexOffset__;
		public int FileTableIndexOffset { get { return this.__fileTableIndexOffset__; } set { this.__fileTableIndexOffset__ = value; } }
		private int __checksum__;
		public int Checksum { get { return this.__checksum__; } set { this.__checksum__ = value; } }
		private int __mapMagicBaseAddr__;
		public int MapMagicBaseAddr { get { return this.__mapMagicBaseAddr__; } set { this.__mapMagicBaseAddr__ = value; } }
		/// <summary>
		/// Raw 256 bytes taken from offset 0x36C; never shifted or interpreted here.
		/// </summary>
		private byte[] __hash__;
		public byte[] Hash { get { return this.__hash__; } set { this.__hash__ = value; } }
		private int __mapMagicAddrMod1__;
		public int MapMagicAddrMod1 { get { return this.__mapMagicAddrMod1__; } set { this.__mapMagicAddrMod1__ = value; } }
		private int __localeTableAddrMod__;
		public int LocaleTableAddrMod { get { return this.__localeTableAddrMod__; } set { this.__localeTableAddrMod__ = value; } }
		private int __mapMagicAddrMod2__;
		public int MapMagicAddrMod2 { get { return this.__mapMagicAddrMod2__; } set { this.__mapMagicAddrMod2__ = value; } }
		private string __wordFoot__;
		public string WordFoot { get { return this.__wordFoot__; } set { this.__wordFoot__ = value; } }
		/// <summary>
		/// Set only by Read, and only when StringTableIndexOffset is nonzero: the raw string table
		/// index offset minus Length.
		/// </summary>
		private int __headerMagic__;
		public int HeaderMagic { get { return this.__headerMagic__; } set { this.__headerMagic__ = value; } }
		/// <summary>
		/// MapMagicBaseAddr minus the two address modifiers; Read subtracts it from a nonzero
		/// IndexOffset.
		/// </summary>
		private int __mapMagic__;
		public int MapMagic { get { return this.__mapMagic__; } set { this.__mapMagic__ = value; } }

		/// <summary>
		/// Total header size: the layout Read walks ends with the 4-byte foot finishing exactly
		/// here, and HeaderMagic shifts the string table index offset to this value.
		/// </summary>
		public const int Length = 0x3000;

		/// <summary>
		/// Stores the map only; every field keeps its default until Read is called.
		/// </summary>
		public Header(Map map)
		{
			this.Map = map;
		}

		/// <summary>
		/// Reads at once from the given reader and leaves closing it to the caller.
		/// </summary>
		public Header(Map map, BitReader br) : this(map)
		{
			this.Read(br);
		}

		/// <summary>
		/// Opens the map file big-endian and closes the reader once Read returns or throws.
		/// </summary>
		public void Read()
		{
			var br = new BitReader(Map.FileName, Endian.Big);

			try { Read(br); }
			finally { br.Close(); }
		}

		public void Read(BitReader br)
		{
			// Always starts at offset 0, whatever position the reader had.
			br.BaseStream.Position = 0;
			WordHead = br.ReadString(4); // head
			Version = br.ReadInt32(); // version
			// A wrong version throws after WordHead and Version are already set on this instance.
			if (Version != 0xB)
				throw new Exception("Halo 3 xbox 360 map file expected.");
			Filesize = br.ReadInt32(); // map size
			// The 4 bytes at offset 12, shown as NULL by ParseForListView.
			br.BaseStream.Position += 4;
			IndexOffset = br.ReadInt32(); // index offset
			VirtSegmentStart = br.ReadInt32(); // virtual segment start (excluding virtual segment, which is seperate to the pages of the map). prob not used anymore
			VirtSegmentSize = br.ReadInt32(); // virtual segment size (prob not used anymore).
			// This skip leaves the position at 0x11C, where the 32-byte build string starts.
			br.BaseStream.Position += 0x100; // nulls
			BuildInfo = br.ReadString(32);
			MapTypeIndex = br.ReadInt16();
			br.BaseStream.Position += 26;
			// The four string table fields start at 0x158, after the 26-byte unnamed block.
			StringTableCount = br.ReadInt32();
			StringTableSize = br.ReadInt32();
			StringTableIndexOffset = br.ReadInt32();
			StringTableOffset = br.ReadInt32();
			br.BaseStream.Position += 36;
			InternalName = br.ReadString(32);
			br.BaseStream.Position += 4;
			ScenarioName = br.ReadString(256);
			br.BaseStream.Position += 4;
			// The file table fields start at 0x2B4, followed by the checksum at 0x2C4.
			FileTableCount = br.ReadInt32();
			FileTableOffset = br.ReadInt32();
			FileTableSize = br.ReadInt32();
			FileTableIndexOffset = br.ReadInt32();
			Checksum = br.ReadInt32();
			br.BaseStream.Position += 32;
			MapMagicBaseAddr = br.ReadInt32();
			br.BaseStream.Position += 128;
			Hash = br.ReadBytes(256);
			br.BaseStream.Position += 4;
			MapMagicAddrMod1 = br.ReadInt32();
			br.BaseStream.Position += 4;
			LocaleTableAddrMod = br.ReadInt32();
			br.BaseStream.Position += 12;
			MapMagicAddrMod2 = br.ReadInt32();
			// This skip runs from 0x48C to 0x2FFC, so the 4-byte foot ends at 0x3000, equal to
			// Length.
			br.BaseStream.Position += 11120;
			WordFoot = br.ReadString(4);
			// When the string table index offset is 0, nothing is shifted and HeaderMagic keeps
			// whatever value it held before this call.
			if (StringTableIndexOffset != 0)
			{
				// Example: a raw string table index offset of 0x5000 gives HeaderMagic 0x2000, so
				// that offset becomes 0x3000 and a raw string table offset of 0x6000 becomes
				// 0x4000; counts and sizes are not shifted.
				HeaderMagic = StringTableIndexOffset - Length;
				VirtSegmentStart -= HeaderMagic;
				StringTableIndexOffset -= HeaderMagic;
				StringTableOffset -= HeaderMagic;
				FileTableOffset -= HeaderMagic;
				FileTableIndexOffset -= HeaderMagic;
			}
			// Example: base 0x1000 with modifiers 0x200 and 0x300 gives MapMagic 0xB00, so a raw
			// index offset of 0x1B00 becomes 0x1000.
			MapMagic = MapMagicBaseAddr - (MapMagicAddrMod1 + MapMagicAddrMod2);
			// A 0 index offset stays 0, and Write adds MapMagic back only to a nonzero value.
			if (IndexOffset != 0)
				IndexOffset -= MapMagic;
		}

		/// <summary>
		/// Builds one row per header region, in Read's order. The running total i gives each row
		/// its offset, so the lengths here must match Read's reads and skips. Values are the
		/// shifted ones left by Read, not the raw file values.
		/// </summary>
		public ListViewItem[] ParseForListView()
		{
			var list = new List<ListViewItem>();
			var i = 0;

			// Explanation: "AddItemToMapHeaderList" returns length
			// so you can skip over it only if you're too lazy to write the length.
			// It did this for my convenience.
			i += AddItemToMapHeaderList("Head", WordHead, i, 4, list);
			i += AddItemToMapHeaderList("Version", Version, i, 4, list);
			i += AddItemToMapHeaderList("Filesize", Filesize, i, 4, list);
			i += AddItemToMapHeaderList("NULL", string.Empty, i, 4, list);
			i += AddItemToMapHeaderList("Index Offset", IndexOffset, i, 4, list);
			i += AddItemToMapHeaderList("Virt Seg. Start (Guess)", VirtSegmentStart, i, 4, list);
			i += AddItemToMapHeaderList("Virt Seg. Size (Guess)", VirtSegmentSize, i, 4, list);
			i += AddItemToMapHeaderList("NULL", string.Empty, i, 0x100, list);
			i += AddItemToMapHeaderList("Build Info", BuildInfo, i, 32, list);
			i += AddItemToMapHeaderList("Map Type Index", MapTypeIndex, i, 2, list);
			i += AddItemToMapHeaderList("Unk1", string.Empty, i, 26, list);
			i += AddItemToMapHeaderList("String Table Count", StringTableCount, i, 4, list);
			i += AddItemToMapHeaderList("String Table Size", StringTableSize, i, 4, list);
			i += AddItemToMapHeaderList("String Table Index Offset", StringTableIndexOffset, i, 4, list);
			i += AddItemToMapHeaderList("String Table Offset", StringTableOffset, i, 4, list);
			i += AddItemToMapHeaderList("Unk2", string.Empty, i, 36, list);
			i += AddItemToMapHeaderList("Internal Name", InternalName, i, 32, list);
			i += AddItemToMapHeaderList("NULL", string.Empty, i, 4, list);
			i += AddItemToMapHeaderList("Scenario Name", ScenarioName, i, 256, list);
			i += AddItemToMapHeaderList("Unk3", string.Empty, i, 4, list);
			i += AddItemToMapHeaderList("File Table Count", FileTableCount, i, 4, list);
			i += AddItemToMapHeaderList("File Table Offset", FileTableOffset, i, 4, list);
			i += AddItemToMapHeaderList("File Table Size", FileTableSize, i, 4, list);
			i += AddItemToMapHeaderList("File Table Index Offset", FileTableIndexOffset, i, 4, list);
			i += AddItemToMapHeaderList("Checksum", Checksum, i, 4, list);
			i += AddItemToMapHeaderList("Unk4 - Constant", string.Empty, i, 32, list);
			i += AddItemToMapHeaderList("Map Magic Base Addr.", MapMagicBaseAddr, i, 4, list);
			i += AddItemToMapHeaderList("Unk5", string.Empty, i, 128, list);
			// The hash row shows no value; its 256 bytes only move the offset on.
			i += AddItemToMapHeaderList("Hash", string.Empty, i, 256, list);
			i += AddItemToMapHeaderList("Unk6", string.Empty, i, 4, list);
			i += AddItemToMapHeaderList("Map Magic Addr. Mod1", MapMagicAddrMod1, i, 4, list);
			i += AddItemToMapHeaderList("Unk7", string.Empty, i, 4, list);
			i += AddItemToMapHeaderList("Locale Table Addr. Mod", LocaleTableAddrMod, i, 4, list);
			i += AddItemToMapHeaderList("Unk8", string.Empty, i, 12, list);
			i += AddItemToMapHeaderList("Map Magic Addr. Mod2", MapMagicAddrMod2, i, 4, list);
			i += AddItemToMapHeaderList("Unk9", string.Empty, i, 11120, list);
			i += AddItemToMapHeaderList("Foot", WordFoot, i, 4, list);
			// Header Magic and Map Magic are computed rather than stored in the file, so their
			// rows get offset -1 and do not advance i.
			AddItemToMapHeaderList("Header Magic", HeaderMagic, -1, 4, list);
			AddItemToMapHeaderList("Map Magic", MapMagic, -1, 4, list);

			return list.ToArray();
		}

		/// <summary>
		/// Adds a row whose columns are the name, then the value (empty for null), the offset and
		/// the length. It returns len so the caller can add it to its running offset.
		/// </summary>
		private int AddItemToMapHeaderList(object arg, object val, int pos, int len, List<ListViewItem> lvList)
		{
			var lvi = new ListViewItem(arg.ToString());
			lvi.SubItems.Add(val == null ? string.Empty : val.ToString());
			lvi.SubItems.Add(pos.ToString());
			lvi.SubItems.Add(len.ToString());
			lvList.Add(lvi);

			return len;
		}

		/// <summary>
		/// Opens the map file big-endian and writes the header through Write(BitWriter), then
		/// closes the writer.
		/// </summary>
		public void Write()
		{
			var bw = new BitWriter(Map.FileName, Endian.Big);

			Write(bw);

			bw.Close();
		}

		/// <summary>
		/// Writes every field Read reads, at the same places, with Read's rebasing undone; the
		/// skipped regions are left as they are.
		/// </summary>
		public void Write(BitWriter bw)
		{
			// Read shifts the table offsets by HeaderMagic only when the string table index
			// offset was not 0, and that offset is then 0x3000.
			int headerMagic = StringTableIndexOffset != 0 ? HeaderMagic : 0;

			// Fields go back at the offsets Read took them from, starting at 0.
			bw.BaseStream.Position = 0;
			bw.Write(WordHead, 4);
			bw.Write(Version);
			bw.Write(Filesize);
			bw.BaseStream.Position += 4;
			// Reverses Read's subtraction of MapMagic; a 0 index offset is written as 0.
			bw.Write(IndexOffset != 0 ? IndexOffset + MapMagic : 0);
			// VirtSegmentStart and the four table offsets get headerMagic added back; the sizes
			// and counts were never shifted.
			bw.Write(VirtSegmentStart + headerMagic);
			bw.Write(VirtSegmentSize);
			bw.BaseStream.Position += 0x100;
			bw.Write(BuildInfo, 32);
			bw.Write(MapTypeIndex);
			bw.BaseStream.Position += 26;
			bw.Write(StringTableCount);
			bw.Write(StringTableSize);
			bw.Write(StringTableIndexOffset + headerMagic);
			bw.Write(StringTableOffset + headerMagic);
			bw.BaseStream.Position += 36;
			bw.Write(InternalName, 32);
			bw.BaseStream.Position += 4;
			bw.Write(ScenarioName, 256);
			bw.BaseStream.Position += 4;
			bw.Write(FileTableCount);
			bw.Write(FileTableOffset + headerMagic);
			bw.Write(FileTableSize);
			bw.Write(FileTableIndexOffset + headerMagic);
			bw.Write(Checksum);
			bw.BaseStream.Position += 32;
			bw.Write(MapMagicBaseAddr);
			bw.BaseStream.Position += 128;
			// Written with length 256 to fill the same region that Read's ReadBytes(256) took.
			bw.Write(Hash, 256);
			bw.BaseStream.Position += 4;
			bw.Write(MapMagicAddrMod1);
			bw.BaseStream.Position += 4;
			bw.Write(LocaleTableAddrMod);
			bw.BaseStream.Position += 12;
			bw.Write(MapMagicAddrMod2);
			bw.BaseStream.Position += 11120;
			// The foot ends at 0x3000, closing the header.
			bw.Write(WordFoot, 4);
		}
	}
}
