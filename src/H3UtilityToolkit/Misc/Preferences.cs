using System;
using System.Collections.Generic;
using System.Extended;
using System.IO;
using System.Windows.Forms;

namespace H3UtilityToolkit.Misc
{
    /// <summary>
    /// Static members are app-wide settings saved to User.config. Instance members track, per map,
    /// which shared maps the user has already declined to locate.
    /// </summary>
    public class Preferences
    {
        #region Recent Files

        public class RecentFile
        {
            // Fields
            private string __fileName__;
            private ToolStripMenuItem __tool__;
            private byte __index__;

            // Properties
            public string FileName { get { return __fileName__; } set { __fileName__ = value; } }
            public ToolStripMenuItem Tool { get { return __tool__; } set { __tool__ = value; } }
            /// <summary>
            /// Setting Index relabels the menu item as "index filename". FileName and Tool must be
            /// set first, as the constructor does.
            /// </summary>
            public byte Index 
            { 
                get { return __index__; } 
                set 
                { 
                    __index__ = value;
                    // Maintain menu hotkey numbering
                    Tool.Text = string.Format("{0} {1}", Index, FileName);
                } 
            }

            // Constructors
            public RecentFile(byte index, string fileName)
            {
                FileName = fileName;
                Tool = new ToolStripMenuItem();
                // Lets a menu click get back to this record.
                Tool.Tag = this;
                Index = index;
            }
            
        }

        /// <summary>
        /// Enforced only when reading the file. Write stores whatever the lists hold.
        /// </summary>
        public const int MaxRecentFiles = 5;
        public static List<RecentFile> RecentMaps;
        public static List<RecentFile> RecentImages;
        public static List<RecentFile> RecentMapInfos;

        #endregion

        #region External Map References

        private static string __mainMenuFileName__;
        private static string __mPSharedFilename__;
        private static string __sPSharedFileName__;

        public static string MainMenuFileName { get { return __mainMenuFileName__; } set { __mainMenuFileName__ = value; } }
        public static string MPSharedFilename { get { return __mPSharedFilename__; } set { __mPSharedFilename__ = value; } }
        public static string SPSharedFileName { get { return __sPSharedFileName__; } set { __sPSharedFileName__ = value; } }

        #endregion

        public static readonly string FileName;

        #region Querying

        protected Map __map__;
        private bool __mainMenuQueried__;
        private bool __mPSharedQueried__;
        private bool __sPSharedQueried__;

        protected Map Map { get { return __map__; } set { __map__ = value; } }
        public bool MainMenuQueried { get { return __mainMenuQueried__; } set { __mainMenuQueried__ = value; } }
        public bool MPSharedQueried { get { return __mPSharedQueried__; } set { __mPSharedQueried__ = value; } }
        public bool SPSharedQueried { get { return __sPSharedQueried__; } set { __sPSharedQueried__ = value; } }

        #endregion

        // Constructors
        public Preferences(Map map)
        {
            this.Map = map;
        }
        static Preferences()
        {
#if DEBUG
            // Goes up one level from the startup folder, so ...\bin\Debug resolves to
            // ...\bin\Release\User.config.
            FileName = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.StartupPath), "Release", "User.config");
#else
            FileName = Path.Combine(System.Windows.Forms.Application.StartupPath, "User.config");
#endif

            RecentMaps = new List<RecentFile>(MaxRecentFiles);
            RecentImages = new List<RecentFile>(MaxRecentFiles);
            RecentMapInfos = new List<RecentFile>(MaxRecentFiles);
        }

        #region IO

        // Methods
        public static void Read()
        {
            // Read stream setup
            bool readFailed = false;
            if (File.Exists(FileName))
            {
                // The file is little-endian and laid out in this order. First come three
                // null-terminated map paths. Next come three lists, each a count byte followed by
                // that many null-terminated paths. Then comes one bool per NodeType name except
                // None, All and BoxUsers, in Enum.GetNames order. Last come the ARGB colour and
                // three Int32 shifts. Write must produce the same order.
                BitReader br = new BitReader(FileName, Endian.Little);
                
                // Any read failure is swallowed, and the defaults below are then applied, as for a
                // missing file. Recent files read before the failure are kept.
                try
                {
                    MainMenuFileName = br.ReadCString();
                    MPSharedFilename = br.ReadCString();
                    SPSharedFileName = br.ReadCString();

                    byte count = br.ReadByte();
                    // Raising count by one makes the loop run the stored number of times and
                    // numbers entries downward from it, so a stored 3 gives indexes 3, 2, 1. A
                    // stored 255 wraps to 0 and reads no entries.
                    count++;
                    for (byte i = 1; i < count; i++)
                    {
                        string rf = br.ReadCString();
                        // Paths that no longer exist are dropped, leaving gaps in the numbering.
                        // If the second of three is gone, the indexes are 3 and 1.
                        if (File.Exists(rf))
                            RecentMaps.Add(new RecentFile((byte)(count - i), rf));
                    }
                    // Keeps the first five entries read.
                    if (RecentMaps.Count > MaxRecentFiles)
                        RecentMaps.RemoveRange(MaxRecentFiles, RecentMaps.Count - MaxRecentFiles);

                    count = br.ReadByte();
                    count++;
                    for (byte i = 1; i < count; i++)
                    {
                        string rf = br.ReadCString();
                        // Image and map info entries are folders, so they are checked with
                        // Directory.Exists.
                        if (Directory.Exists(rf))
                            RecentImages.Add(new RecentFile((byte)(count - i), rf));
                    }
                    if (RecentImages.Count > MaxRecentFiles)
                        RecentImages.RemoveRange(MaxRecentFiles, RecentImages.Count - MaxRecentFiles);

                    count = br.ReadByte();
                    count++;
                    for (byte i = 1; i < count; i++)
                    {
                        string rf = br.ReadCString();
                        if (Directory.Exists(rf))
                            RecentMapInfos.Add(new RecentFile((byte)(count - i), rf));
                    }
                    if (RecentMapInfos.Count > MaxRecentFiles)
                        RecentMapInfos.RemoveRange(MaxRecentFiles, RecentMapInfos.Count - MaxRecentFiles);


                    // The mask is rebuilt starting from None. Adding, removing or renaming
                    // NodeType values changes which bool belongs to which flag in existing files.
                    PluginStuffs.PluginManager.VisibleMask = PluginStuffs.NodeType.None;
                    string[] names = Enum.GetNames(typeof(PluginStuffs.NodeType));
                    for (int i = 0; i < names.Length; i++)
                    {
                        PluginStuffs.NodeType nodeType = ((PluginStuffs.NodeType)Enum.Parse(typeof(PluginStuffs.NodeType), names[i]));
                        if(nodeType != PluginStuffs.NodeType.None && nodeType != PluginStuffs.NodeType.All && nodeType != PluginStuffs.NodeType.BoxUsers)
                        {
                            bool visible = br.ReadBoolean();
                            if (visible)
                            {
                                PluginStuffs.PluginManager.VisibleMask |= nodeType;
                            }
                        }
                    }

                    PluginStuffs.PluginManager.ReflexiveBaseColour = System.Drawing.Color.FromArgb(br.ReadInt32());
                    PluginStuffs.PluginManager.ReflexiveRedShift = br.ReadInt32();
                    PluginStuffs.PluginManager.ReflexiveGreenShift = br.ReadInt32();
                    PluginStuffs.PluginManager.ReflexiveBlueShift = br.ReadInt32();
                }
                catch { readFailed = true; }

                br.Close();
            }
            if (readFailed || !File.Exists(FileName))
            {
                // Reset MapRef stuff
                MainMenuFileName = string.Empty;
                MPSharedFilename = string.Empty;
                SPSharedFileName = string.Empty;

                // Reset ExploPlug stuff
                PluginStuffs.PluginManager.VisibleMask = PluginStuffs.NodeType.All;
                PluginStuffs.PluginManager.ReflexiveBaseColour = System.Drawing.Color.FromArgb(unchecked((int)0xFF67ACC7));
                PluginStuffs.PluginManager.ReflexiveRedShift = 61;
                PluginStuffs.PluginManager.ReflexiveGreenShift = 39;
                PluginStuffs.PluginManager.ReflexiveBlueShift = 15;
            }
        }
        public static void Write()
        {
            try
            {
                // FileMode.Create replaces any existing file. Errors below are swallowed and the
                // caller is not told.
                BitWriter bw = new BitWriter(new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite), Endian.Little);
                byte terminator = 0;

                // The terminator is written even for an empty path, so Read gets an empty string
                // in the same slot.
                if (!string.IsNullOrEmpty(MainMenuFileName))
                    bw.Write(MainMenuFileName);
                bw.Write(terminator);
                if (!string.IsNullOrEmpty(MPSharedFilename))
                    bw.Write(MPSharedFilename);
                bw.Write(terminator);
                if (!string.IsNullOrEmpty(SPSharedFileName))
                    bw.Write(SPSharedFileName);
                bw.Write(terminator);

                // Indexes are not stored, because Read renumbers entries from their positions. The
                // count is cast to a byte.
                bw.Write((byte)RecentMaps.Count);
                for (int i = 0; i < RecentMaps.Count; i++)
                {
                    bw.Write(RecentMaps[i].FileName);
                    bw.Write(terminator);
                }
                
                bw.Write((byte)RecentImages.Count);
                for (int i = 0; i < RecentImages.Count; i++)
                {
                    bw.Write(RecentImages[i].FileName);
                    bw.Write(terminator);
                }

                bw.Write((byte)RecentMapInfos.Count);
                for (int i = 0; i < RecentMapInfos.Count; i++)
                {
                    bw.Write(RecentMapInfos[i].FileName);
                    bw.Write(terminator);
                }


                string[] names = Enum.GetNames(typeof(PluginStuffs.NodeType));
                for (int i = 0; i < names.Length; i++)
                {
                    PluginStuffs.NodeType nodeType = ((PluginStuffs.NodeType)Enum.Parse(typeof(PluginStuffs.NodeType), names[i]));
                    // Must skip the same NodeTypes, in the same order, as Read.
                    if (nodeType != PluginStuffs.NodeType.None && nodeType != PluginStuffs.NodeType.All && nodeType != PluginStuffs.NodeType.BoxUsers)
                        bw.Write(PluginStuffs.PluginManager.IsVisible(nodeType));
                }

                bw.Write(PluginStuffs.PluginManager.ReflexiveBaseColour.ToArgb());
                bw.Write(PluginStuffs.PluginManager.ReflexiveRedShift);
                bw.Write(PluginStuffs.PluginManager.ReflexiveGreenShift);
                bw.Write(PluginStuffs.PluginManager.ReflexiveBlueShift);

                bw.Close();
            }
            catch { }
        }
        /// <summary>
        /// Lets the next lookup prompt again for shared maps that were declined earlier.
        /// </summary>
        public void ResetQueryStates()
        {
            MainMenuQueried = false;
            MPSharedQueried = false;
            SPSharedQueried = false;
        }

        /// <summary>
        /// Internal returns the open map without asking. Each shared map is asked for at most once
        /// until ResetQueryStates, and after that this returns empty. Unknown locations fall
        /// through to the dialog.
        /// </summary>
        public string QueryForExternalMap(AssetLocation assetLoc)
        {
            switch (assetLoc)
            {
                case AssetLocation.Internal:
                    return Map.FileName;
                case AssetLocation.MainMenu:
                    if (MainMenuQueried)
                        return string.Empty;
                    break;
                case AssetLocation.MPShared:
                    if (MPSharedQueried)
                        return string.Empty;
                    break;
                case AssetLocation.SPShared:
                    if (SPSharedQueried)
                        return string.Empty;
                    break;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            try
            {
                ofd.Title = string.Format("\"{0}.map\" needed", Map.Misc.GetMapNameFromAssetLocation(assetLoc));
                ofd.Filter = "Map (*.map)|*.map|All Files (*.*)|*.*";
                // Only Cancel counts as declining. Any other result takes the chosen file.
                if (ofd.ShowDialog() == DialogResult.Cancel)
                {
                    switch (assetLoc)
                    {
                        case AssetLocation.MainMenu:
                            MainMenuQueried = true;
                            break;
                        case AssetLocation.MPShared:
                            MPSharedQueried = true;
                            break;
                        case AssetLocation.SPShared:
                            SPSharedQueried = true;
                            break;
                    }
                    return string.Empty;
                }
                else
                {
                    switch (assetLoc)
                    {
                        case AssetLocation.MainMenu:
                            // The choice goes into the static path, so it is shared across maps
                            // and saved by Write.
                            MainMenuFileName = ofd.FileName;
                            break;
                        case AssetLocation.MPShared:
                            MPSharedFilename = ofd.FileName;
                            break;
                        case AssetLocation.SPShared:
                            SPSharedFileName = ofd.FileName;
                            break;
                    }
                    return ofd.FileName;
                }
            }
            finally
            {
                if (ofd != null) ofd.Dispose();
            }
        }
        /// <summary>
        /// Always shows the dialog for shared maps and neither reads nor sets the declined flags.
        /// </summary>
        public string QueryForExternalMapRegardless(AssetLocation assetLoc)
        {
            if (assetLoc == AssetLocation.Internal)
                return Map.FileName;

            OpenFileDialog ofd = new OpenFileDialog();
            try
            {
                ofd.Title = string.Format("\"{0}.map\" needed", Map.Misc.GetMapNameFromAssetLocation(assetLoc));
                ofd.Filter = "Map (*.map)|*.map|All Files (*.*)|*.*";
                if (ofd.ShowDialog() != DialogResult.Cancel)
                {
                    switch (assetLoc)
                    {
                        case AssetLocation.MainMenu:
                            MainMenuFileName = ofd.FileName;
                            break;
                        case AssetLocation.MPShared:
                            MPSharedFilename = ofd.FileName;
                            break;
                        case AssetLocation.SPShared:
                            SPSharedFileName = ofd.FileName;
                            break;
                    }
                    return ofd.FileName;
                }
                return string.Empty;
            }
            finally
            {
                if (ofd != null) ofd.Dispose();
            }
        }

        /// <summary>
        /// Prompts only when no path is stored. Returns null when the resulting path names no
        /// existing file, such as after Cancel. The caller owns the returned stream and must
        /// dispose it.
        /// </summary>
        public FileStream GetAssetStream(AssetLocation assetLoc)
        {
            string fileName = string.Empty;
            switch (assetLoc)
            {
                case AssetLocation.Internal:
                    fileName = Map.FileName;
                    break;
                case AssetLocation.MainMenu:
                    // The query's result is stored even when it is empty, so a Cancel leaves the
                    // path empty.
                    if (string.IsNullOrEmpty(MainMenuFileName))
                        MainMenuFileName = QueryForExternalMap(assetLoc);
                    fileName = MainMenuFileName;
                    break;
                case AssetLocation.MPShared:
                    if (string.IsNullOrEmpty(MPSharedFilename))
                        MPSharedFilename = QueryForExternalMap(assetLoc);
                    fileName = MPSharedFilename;
                    break;
                case AssetLocation.SPShared:
                    if (string.IsNullOrEmpty(SPSharedFileName))
                        SPSharedFileName = QueryForExternalMap(assetLoc);
                    fileName = SPSharedFileName;
                    break;
            }

            return ((File.Exists(fileName)) ?
                new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite) :
                null);
        }
        /// <summary>
        /// Works like GetAssetStream but prompts even for a map declined earlier.
        /// </summary>
        public FileStream GetAssetStreamRegardless(AssetLocation assetLoc)
        {
            string fileName = string.Empty;
            switch (assetLoc)
            {
                case AssetLocation.Internal:
                    fileName = Map.FileName;
                    break;
                case AssetLocation.MainMenu:
                    if (string.IsNullOrEmpty(MainMenuFileName))
                        MainMenuFileName = QueryForExternalMapRegardless(assetLoc);
                    fileName = MainMenuFileName;
                    break;
                case AssetLocation.MPShared:
                    if (string.IsNullOrEmpty(MPSharedFilename))
                        MPSharedFilename = QueryForExternalMapRegardless(assetLoc);
                    fileName = MPSharedFilename;
                    break;
                case AssetLocation.SPShared:
                    if (string.IsNullOrEmpty(SPSharedFileName))
                        SPSharedFileName = QueryForExternalMapRegardless(assetLoc);
                    fileName = SPSharedFileName;
                    break;
            }

            return ((File.Exists(fileName)) ?
                new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite) :
                null);
        }

        #endregion
    }
}
