/*
 * Map represents one loaded map file and acts as the hub that its parts are handed. Each
 * constructor first builds the Analyser, Preferences, MiscUtilities and PluginManager helpers,
 * passing each one the map itself, and then may call Load. Load reads the header, index, tags and
 * strings in that fixed order from one reader, and each section constructor receives the map and
 * that reader. Resign, which needs a completed Load for FileName and Header, recomputes an XOR
 * checksum over the file body and stores it at offset 0x2C4.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Extended;
using H3UtilityToolkit.Essentials;
using H3UtilityToolkit.PluginStuffs;

namespace H3UtilityToolkit
{
    public class Map
    {
        /// <summary>
        /// Load sets this from the reader's FileStream, and Resign reopens the file by this name.
        /// </summary>
        private string __fileName__;
        /// <summary>
        /// Load sets this false first and true only after all four sections are built, so a section
        /// constructor that throws leaves it false.
        /// </summary>
        private bool __loaded__;
        private H3UtilityToolkit.Essentials.Header __header__;
        private Index __index__;
        private Tags __tags__;
        private Strings __strings__;
        private H3UtilityToolkit.Misc.Analyser __analyser__;
        private H3UtilityToolkit.Misc.MiscUtilities __misc__;
        private H3UtilityToolkit.Misc.Preferences __prefs__;

        /*
         * Plugin Management
         * */
        
        private PluginManager __pluginManager__;

        public string FileName
        {
            get
            {
                return this.__fileName__;
            }
            set
            {
                this.__fileName__ = value;
            }
        }
        public bool Loaded
        {
            get
            {
                return this.__loaded__;
            }
            set
            {
                this.__loaded__ = value;
            }
        }
        public H3UtilityToolkit.Essentials.Header Header
        {
            get
            {
                return this.__header__;
            }
            set
            {
                this.__header__ = value;
            }
        }
        public Index Index
        {
            get
            {
                return this.__index__;
            }
            set
            {
                this.__index__ = value;
            }
        }
        public Tags Tags
        {
            get
            {
                return this.__tags__;
            }
            set
            {
                this.__tags__ = value;
            }
        }
        public Strings Strings
        {
            get
            {
                return this.__strings__;
            }
            set
            {
                this.__strings__ = value;
            }
        }
        public H3UtilityToolkit.Misc.Analyser Analyser
        {
            get
            {
                return __analyser__;
            }
            set
            {
                __analyser__ = value;
            }
        }
        public H3UtilityToolkit.Misc.MiscUtilities Misc
        {
            get
            {
                return __misc__;
            }
            set
            {
                __misc__ = value;
            }
        }
        public H3UtilityToolkit.Misc.Preferences Prefs
        {
            get
            {
                return __prefs__;
            }
            set
            {
                __prefs__ = value;
            }
        }
        public PluginManager PluginManager
        {
            get
            {
                return __pluginManager__;
            }
            set
            {
                __pluginManager__ = value;
            }
        }
        
        /// <summary>
        /// Loads nothing, so Header, Index, Tags and Strings stay null until Load is called.
        /// </summary>
        public Map()
        {
            this.Analyser = new H3UtilityToolkit.Misc.Analyser(this);
            this.Prefs = new H3UtilityToolkit.Misc.Preferences(this);
            this.Misc = new H3UtilityToolkit.Misc.MiscUtilities(this);
            this.PluginManager = new PluginManager(this);
        }

        /// <summary>
        /// The helpers are created before Load, so they already exist while the sections are read.
        /// </summary>
        public Map(string fileName)
        {
            this.Analyser = new H3UtilityToolkit.Misc.Analyser(this);
            this.Prefs = new H3UtilityToolkit.Misc.Preferences(this);
            this.Misc = new H3UtilityToolkit.Misc.MiscUtilities(this);
            this.PluginManager = new PluginManager(this);
            this.Load(fileName);
        }
        
        /// <summary>
        /// Loads a map from a filestream, used best with another application that provides this functionality (like the launcher)
        /// </summary>
        public Map(BitReader br)
        {
            this.Analyser = new H3UtilityToolkit.Misc.Analyser(this);
            this.Prefs = new H3UtilityToolkit.Misc.Preferences(this);
            this.Misc = new H3UtilityToolkit.Misc.MiscUtilities(this);
            this.PluginManager = new PluginManager(this);
            this.Load(br);
        }

        public void Load(string fileName)
        {
            // Files opened by name are read big-endian.
            BitReader br = new BitReader(fileName, Endian.Big);
            // The reader is closed whether or not Load throws.
            try { this.Load(br); }
            finally { br.Close(); }
        }

        /// <summary>
        /// The reader must wrap a FileStream, or the 'as' cast yields null and reading Name throws;
        /// this overload leaves the reader open, so the caller still owns it.
        /// </summary>
        public void Load(BitReader br)
        {
            // encountered a load make sure not loaded
            this.Loaded = false;

            // get filename out of bitreader
            this.FileName = (br.BaseStream as FileStream).Name;

            // load header first
            this.Header = new H3UtilityToolkit.Essentials.Header(this, br);

            // load index
            this.Index = new Index(this, br);

            //load tags
            this.Tags = new Tags(this, br);

            //load strings
            this.Strings = new Strings(this, br);

            //trigger loaded flag
            this.Loaded = true;
        }

        /// <summary>
        /// The file is reopened with FileShare.ReadWrite, so it does not conflict with another open
        /// handle that allows sharing.
        /// </summary>
        public void Resign()
        {
            // Create map objects; the stream is opened for writing too, since the writer shares it
            BitReader br = new BitReader(new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite), Endian.Little);
            BitWriter bw = new BitWriter(br.BaseStream, Endian.Little);

            try
            {
                // Update the tag checksum value
                int checksum = 0;
                // The length is taken once, before the loop, so the writes below do not change how
                // far the loop reads.
                long length = br.BaseStream.Length;
                br.BaseStream.Position = Header.Length;
                // The loop XORs every little-endian 32-bit word from the end of the header to the
                // end of the file; for example, words 1, 2 and 3 give 1^2=3, then 3^3=0.
                for (long i = Header.Length; i < length; i += 4)
                    checksum = checksum ^ br.ReadInt32();
                // The sum is written little-endian in the same byte order it was computed in.
                bw.BaseStream.Position = 0x2C4;
                bw.Write(checksum);

                // The value is read back big-endian, the order Load uses, so Header.Checksum
                // matches what a later Load would read; for example, a sum of 0x12345678 is stored
                // as bytes 78 56 34 12 and reads back as 0x78563412.
                br.Endian = Endian.Big;
                br.BaseStream.Position = 0x2C4;
                this.Header.Checksum = br.ReadInt32();
            }
            // The writer shares the reader's stream, so both are closed even when a read throws.
            finally { bw.Close(); br.Close(); }
        }
    }
}
