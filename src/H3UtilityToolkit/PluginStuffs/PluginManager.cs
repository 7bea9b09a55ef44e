using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Extended;

using H3UtilityToolkit.Essentials;
using H3UtilityToolkit.Misc;

namespace H3UtilityToolkit.PluginStuffs
{
    public class PluginManager
    {
        public const string DtaExtension = ".dta";
        public const string EntExtension = ".ent";
        public const string CSExtension = ".cs";

        private Map __map__;
        private PluginInfo __currentPlugin__;
        private static string __pluginDirectory__;
        private static NodeType __visibleMask__;
        private static int __boxUsersStart__;
        private static Color __reflexiveBaseColour__;
        private static int __reflexiveRedShift__;
        private static int __reflexiveGreenShift__;
        private static int __reflexiveBlueShift__;

        public Map Map { get { return __map__; } set { __map__ = value; } }
        public PluginInfo CurrentPlugin { get { return __currentPlugin__; } set { __currentPlugin__ = value; } }
        public static string PluginDirectory { get { return __pluginDirectory__; } set { __pluginDirectory__ = value; } }
        public static NodeType VisibleMask { get { return __visibleMask__; } set { __visibleMask__ = value; } }
        public static int BoxUsersStart { get { return __boxUsersStart__; } set { __boxUsersStart__ = value; } }
        public static Color ReflexiveBaseColour { get { return __reflexiveBaseColour__; } set { __reflexiveBaseColour__ = value; } }
        public static int ReflexiveRedShift { get { return __reflexiveRedShift__; } set { __reflexiveRedShift__ = value; } }
        public static int ReflexiveGreenShift { get { return __reflexiveGreenShift__; } set { __reflexiveGreenShift__ = value; } }
        public static int ReflexiveBlueShift { get { return __reflexiveBlueShift__; } set { __reflexiveBlueShift__ = value; } }

        private static PluginConverter __pluginConverter__;
        private static PluginConverter PluginConverter { get { return __pluginConverter__; } set { __pluginConverter__ = value; } }

        static PluginManager()
        {
            PluginDirectory = Path.Combine(Application.StartupPath, "Plugins") + Path.DirectorySeparatorChar;
#if DEBUG
            //for debugging
            PluginDirectory = Path.Combine(Path.GetDirectoryName(Application.StartupPath), "Release", "Plugins") + Path.DirectorySeparatorChar;
#endif

            PluginConverter = new PluginConverter();

            GetBoxUsersStart();
        }
        public PluginManager(Map map)
        {
            this.Map = map;
            CurrentPlugin = new PluginInfo();
        }
        /// <summary>
        /// The type name is stripped of illegal file-name characters, then .dta, .ent and .cs are
        /// tried in that order. The first file that exists decides the format, even if its read
        /// fails.
        /// </summary>
        public bool ReadPlugin(string type)
        {
            string path = String.Format("{0}{1}", PluginDirectory, MiscUtilities.RemoveIllegalFileNameChars(type));

            // Clear does not reset FileName. FileName is set before each existence check, so after
            // success it names the file that was read.
            CurrentPlugin.Clear();
            try
            {
                CurrentPlugin.FileName = path + DtaExtension;
                if (File.Exists(CurrentPlugin.FileName))
                {
                    return ReadDefinedThroughAttributesPlugin(this, CurrentPlugin);
                }

                CurrentPlugin.FileName = path + EntExtension;
                if (File.Exists(CurrentPlugin.FileName))
                {
                    return ReadEntityPlugin(this, CurrentPlugin);
                }

                CurrentPlugin.FileName = path + CSExtension;
                if (File.Exists(CurrentPlugin.FileName))
                {
                    return ReadCSharpPlugin(this, CurrentPlugin);
                }
            }
            catch { }

            CurrentPlugin.FileName = String.Empty;
            return false;
        }

        /// <summary>
        /// Reads the DTA format, which gives every size and offset as an attribute. Elements are
        /// matched case-insensitively, and unknown element names are skipped.
        /// </summary>
        private static bool ReadDefinedThroughAttributesPlugin(PluginManager man, PluginInfo pInfo)
        {
            // The file is opened for reading only, with shared access, so the plugin can be read
            // while another program has it open.
            XmlTextReader reader = new XmlTextReader(new FileStream(pInfo.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // With no resolver, external entities and DTDs in the plugin are not fetched.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            StructNode parent = null;
            BitmaskNode bm = null;
            EnumNode em = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name.ToLower())
                        {
                            case "plugin":
                                pInfo.Class = reader.GetAttribute("class");
                                pInfo.Author = String.Empty;
                                pInfo.HeaderLength = ToInt32(reader.GetAttribute("headerlen"));
                                break;
                            case "revision":
                                pInfo.Revisions.Add(new Revision(
                                    reader.GetAttribute("author"),
                                    reader.GetAttribute("version"),
                                    reader.GetAttribute("comment")));
                                break;
                            case "struct":
                                // Each struct becomes the parent of the elements after it until
                                // its end tag; a self-closing struct is closed at once below.
                                pInfo.Nodes.Add(parent = new StructNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "tagref":
                                pInfo.Nodes.Add(new TagRefNode(man, parent,
                                    ToBool(reader.GetAttribute("hastagtype")),
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "stringid":
                                pInfo.Nodes.Add(new StringIDNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "void":
                                pInfo.Nodes.Add(new VoidNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "unknown":
                                pInfo.Nodes.Add(new UnknownNode(man, parent,
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "byte":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Byte,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "short":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Short,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "ushort":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.UShort,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "long":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Long,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "ulong":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.ULong,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "quad":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Quad,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "uquad":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.UQuad,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "float":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Float,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "double":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Double,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "option":
                                // An option goes to the open bitmask first, otherwise to the open
                                // enum. With neither open, it is dropped.
                                OptionNode option = new OptionNode(reader.GetAttribute("name"), ToInt32(reader.GetAttribute("value")));
                                if (bm != null) bm.OptionNodes.Add(option);
                                else if (em != null) em.OptionNodes.Add(option);
                                break;
                            case "bitmask8":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    8, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "bitmask16":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    16, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "bitmask32":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    32, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum8":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    8, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum16":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    16, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum32":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    32, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "ascii":
                                pInfo.Nodes.Add(new StringNode(man, parent, 0, 
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "unicode":
                                pInfo.Nodes.Add(new StringNode(man, parent, 1,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                        }
                        // A self-closing element raises no EndElement, so it is closed here as
                        // its end tag would close it.
                        if (reader.IsEmptyElement) goto case XmlNodeType.EndElement;
                        break;
                    case XmlNodeType.EndElement:
                        switch (reader.Name.ToLower())
                        {
                            case "bitmask8":
                            case "bitmask16":
                            case "bitmask32":
                                // The open bitmask or enum is closed by its end tag, or at once
                                // when it is self-closing.
                                bm = null;
                                break;
                            case "enum8":
                            case "enum16":
                            case "enum32":
                                em = null;
                                break;
                            case "struct":
                                parent = parent.Parent;
                                break;
                        }
                        break;
                }
            }
            // The plugin version is taken from the first revision listed, not the last. With no
            // revisions it stays empty.
            if (pInfo.Revisions.Count != 0)
            {
                pInfo.Version = pInfo.Revisions[0].Version;
            }

            reader.Close();

            return true;
        }
        /// <summary>
        /// Reads the entity XML format. Unlike the DTA format, fixed-size string elements carry
        /// their length in the element name, and "undefined" is always 4 bytes.
        /// </summary>
        private static bool ReadEntityPlugin(PluginManager man, PluginInfo pInfo)
        {
            XmlTextReader reader = new XmlTextReader(new FileStream(pInfo.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            StructNode parent = null;
            BitmaskNode bm = null;
            EnumNode em = null;

            // A tag reference in this format may be written as "tag", then an 8-byte "unused",
            // then "id". The flags below merge that sequence into the one TagRefNode made for
            // "tag".
            bool tag = false, unused = false;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string element = reader.Name.ToLower();
                        switch (element)
                        {
                            case "plugin":
                                pInfo.Class = reader.GetAttribute("class");
                                pInfo.Author = reader.GetAttribute("author");
                                pInfo.Version = reader.GetAttribute("version");
                                pInfo.HeaderLength = ToInt32(reader.GetAttribute("headersize"));
                                break;
                            case "revision":
                                pInfo.Revisions.Add(new Revision(
                                    reader.GetAttribute("author"),
                                    reader.GetAttribute("version"),
                                    reader.ReadString()));
                                break;
                            case "struct":
                                pInfo.Nodes.Add(parent = new StructNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToInt32(reader.GetAttribute("size")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "tag":
                                tag = true;
                                pInfo.Nodes.Add(new TagRefNode(man, parent, true,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "id":
                                // An "id" directly after "tag" is already covered by that tag's
                                // TagRefNode, so it is skipped.
                                if (tag) break;
                                // An "id" after "tag" and an 8-byte "unused" removes the VoidNode
                                // just added for the "unused", leaving only the TagRefNode. An
                                // "id" on its own becomes a TagRefNode without a tag type.
                                if (unused) pInfo.Nodes.RemoveAt(pInfo.Nodes.Count - 1);
                                else pInfo.Nodes.Add(new TagRefNode(man, parent, false,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "script":
                            case "stringid":
                                pInfo.Nodes.Add(new StringIDNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "unused":
                                int size = ToInt32(reader.GetAttribute("size"));
                                // This only marks the merge; the VoidNode is still added here and
                                // is removed if an "id" follows.
                                if (tag && size == 8) unused = true;
                                pInfo.Nodes.Add(new VoidNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    size, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "undefined":
                                pInfo.Nodes.Add(new UnknownNode(man, parent,
                                    ToInt32(reader.GetAttribute("offset")),
                                    0x4, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "byte":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Byte,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "short":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Short,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "ushort":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.UShort,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "int":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Long,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "uint":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.ULong,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "float":
                                pInfo.Nodes.Add(new ValueNode(man, parent, NodeType.Float,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "option":
                                OptionNode option = new OptionNode(reader.GetAttribute("name"), ToInt32(reader.GetAttribute("value")));
                                if (bm != null) bm.OptionNodes.Add(option);
                                else if (em != null) em.OptionNodes.Add(option);
                                break;
                            case "bitmask8":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    8, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "bitmask16":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    16, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "bitmask":
                            case "bitmask32":
                                pInfo.Nodes.Add(bm = new BitmaskNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    32, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum8":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    8, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum16":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    16, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "enum":
                            case "enum32":
                                pInfo.Nodes.Add(em = new EnumNode(man, parent,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    32, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "string32":
                                pInfo.Nodes.Add(new StringNode(man, parent, 0,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    32, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "string256":
                                pInfo.Nodes.Add(new StringNode(man, parent, 0,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    256, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "unicode64":
                                pInfo.Nodes.Add(new StringNode(man, parent, 1,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    64, ToBool(reader.GetAttribute("visible"))));
                                break;
                            case "unicode256":
                                pInfo.Nodes.Add(new StringNode(man, parent, 1,
                                    reader.GetAttribute("name"),
                                    ToInt32(reader.GetAttribute("offset")),
                                    256, ToBool(reader.GetAttribute("visible"))));
                                break;
                        }

                        // remove void node when parsing for class
                        if (tag && element != "tag") tag = false;
                        if (unused && element != "unused") unused = false;
                        // A self-closing element raises no EndElement, so it is closed here as
                        // its end tag would close it.
                        if (reader.IsEmptyElement) goto case XmlNodeType.EndElement;
                        break;
                    case XmlNodeType.EndElement:
                        switch (reader.Name.ToLower())
                        {
                            case "bitmask8":
                            case "bitmask16":
                            case "bitmask":
                            case "bitmask32":
                                bm = null;
                                break;
                            case "enum8":
                            case "enum16":
                            case "enum":
                            case "enum32":
                                em = null;
                                break;
                            case "struct":
                                parent = parent.Parent;
                                break;
                        }
                        break;
                }
            }

            reader.Close();
            return true;
        }
        private static bool ReadCSharpPlugin(PluginManager man, PluginInfo pInfo)
        {
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = false;
            cp.TreatWarningsAsErrors = false;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            cp.ReferencedAssemblies.Add(Path.Combine(Application.StartupPath, "Halo3Map.dll"));

            // Compiling from the file writes the assembly to disk because GenerateInMemory is
            // false; only System, Windows Forms and Halo3Map.dll beside the executable are
            // referenced, so a plugin using any other assembly fails to compile.
            CompilerResults cr = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromFile(cp, pInfo.FileName);
            if (cr.Errors.Count != 0)
            {
                // One dialog is shown per compiler error, and Cancel stops the rest. The method
                // returns false either way, so no nodes are built from a plugin that has errors.
                foreach (CompilerError ce in cr.Errors)
                {
                    if (MessageBox.Show(String.Format("\"{0}\"\r\n\r\nLine number: {1}, Error number: {2} \r\n\r\n\"{3}\"",
                        pInfo.FileName, ce.Line, ce.ErrorNumber, ce.ErrorText),
                        String.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) ==
                        System.Windows.Forms.DialogResult.Cancel)
                    {
                        break;
                    }
                }
                return false;
            }

            Halo3Map.Data.H3Tag obj = null;
            // Only a type whose direct base is H3Tag is picked up, and only the first one found. A
            // class deriving from H3Tag through another class is not matched, and with no match
            // the read fails.
            foreach (Type t in cr.CompiledAssembly.GetTypes())
            {
                if (t.BaseType == typeof(Halo3Map.Data.H3Tag))
                {
                    obj = (Halo3Map.Data.H3Tag)Activator.CreateInstance(t);
                    break;
                }
            }
            if (obj == null) return false;

            Type objType = obj.GetType();
            object[] tattr = objType.GetCustomAttributes(typeof(Halo3Map.Data.TagAttribute), false);
            // Without a TagAttribute, Class, Author, Version and HeaderLength keep the values
            // Clear gave them and no revision is added, but the fields are still read into nodes.
            if (tattr.Length != 0)
            {
                Halo3Map.Data.TagAttribute attr = (Halo3Map.Data.TagAttribute)tattr[0];

                pInfo.Class = attr.TagType;
                pInfo.Author = attr.Author;
                pInfo.Version = attr.Version.ToString();

                // The header length comes from the tag class rather than from the plugin file, so
                // an unknown class gives whatever GetMetaSize returns for it.
                pInfo.HeaderLength = H3UtilityToolkit.Essentials.Tags.GetMetaSize(pInfo.Class);

                pInfo.Revisions.Add(new Revision(pInfo.Author, pInfo.Version, String.Empty));
            }
            ReadCSharpPlugin_Loop(man, pInfo, objType, null);

            return true;
        }
        /// <summary>
        /// Turns the public instance fields of a type into nodes. Offsets are a running sum of
        /// field sizes in the order GetFields returns them, starting at 0 for each call, so nested
        /// fields are relative to their own struct. For example, byte, short and int fields land at
        /// 0, 1 and 3, and the next field at 7.
        /// </summary>
        private static void ReadCSharpPlugin_Loop(PluginManager man, PluginInfo pInfo, Type obj, StructNode curParent)
        {
            FieldInfo[] infos = obj.GetFields(BindingFlags.Instance | BindingFlags.Public);

            int offset = 0;
            foreach (FieldInfo info in infos)
            {
                #region ValueNodes
                if (info.FieldType == typeof(byte))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Byte,
                        info.Name, offset, true));
                    offset += 1;
                }
                else if (info.FieldType == typeof(char))
                {
                    pInfo.Nodes.Add(new StringNode(man, curParent, 0,
                        info.Name, offset, 1, true));
                    offset += 1;
                }
                else if (info.FieldType == typeof(short))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Short,
                        info.Name, offset, true));
                    offset += 2;
                }
                else if (info.FieldType == typeof(ushort))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.UShort,
                        info.Name, offset, true));
                    offset += 2;
                }
                else if (info.FieldType == typeof(int))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Long,
                        info.Name, offset, true));
                    offset += 4;
                }
                else if (info.FieldType == typeof(uint))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.ULong,
                        info.Name, offset, true));
                    offset += 4;
                }
                else if (info.FieldType == typeof(long))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Quad,
                        info.Name, offset, true));
                    offset += 8;
                }
                else if (info.FieldType == typeof(ulong))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.UQuad,
                        info.Name, offset, true));
                    offset += 8;
                }
                else if (info.FieldType == typeof(float))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Float,
                        info.Name, offset, true));
                    offset += 4;
                }
                else if (info.FieldType == typeof(double))
                {
                    pInfo.Nodes.Add(new ValueNode(man, curParent, NodeType.Double,
                        info.Name, offset, true));
                    offset += 8;
                }
                #endregion

                #region Enum Declares
                else if (info.FieldType.IsEnum)
                {
                    Type enumType = Enum.GetUnderlyingType(info.FieldType);
                    // The first entry of an enum's public fields is its instance value field, not
                    // a named constant, which is why the option loops below start at 1.
                    FieldInfo[] enumInfos = info.FieldType.GetFields();
                    EnumNode en = null;
                    if (enumType == typeof(byte))
                    {
                        en = new EnumNode(man, curParent, info.Name, offset, 8, true);
                        for (int i = 1; i < enumInfos.Length; i++)
                        {
                            en.OptionNodes.Add(new OptionNode(enumInfos[i].Name, (byte)enumInfos[i].GetRawConstantValue()));
                        }
                        offset++;
                    }
                    else if (enumType == typeof(short))
                    {
                        en = new EnumNode(man, curParent, info.Name, offset, 16, true);
                        for (int i = 1; i < enumInfos.Length; i++)
                        {
                            en.OptionNodes.Add(new OptionNode(enumInfos[i].Name, (short)enumInfos[i].GetRawConstantValue()));
                        }
                        offset += 2;
                    }
                    else if (enumType == typeof(int))
                    {
                        en = new EnumNode(man, curParent, info.Name, offset, 32, true);
                        for (int i = 1; i < enumInfos.Length; i++)
                        {
                            en.OptionNodes.Add(new OptionNode(enumInfos[i].Name, (int)enumInfos[i].GetRawConstantValue()));
                        }
                        offset += 4;
                    }
                    else if (enumType == typeof(long))
                    {
                        offset += 8;
                    }
                    if (en != null) pInfo.Nodes.Add(en);
                }
                #endregion

                #region Arrays
                else if (info.FieldType == typeof(char[]))
                {
                    // With no Size attribute the size is 0. The node is still added, but the
                    // offset does not advance.
                    int size = 0;
                    object[] attr = info.GetCustomAttributes(typeof(Halo3Map.Data.SizeAttribute), false);
                    if (attr.Length != 0)
                    {
                        size = ((Halo3Map.Data.SizeAttribute)attr[0]).Size;
                    }

                    pInfo.Nodes.Add(new StringNode(man, curParent, 0,
                        info.Name, offset, size, true));

                    offset += size;
                }
                else if (info.FieldType == typeof(byte[]))
                {
                    int size = 0;
                    object[] attr = info.GetCustomAttributes(typeof(Halo3Map.Data.SizeAttribute), false);
                    if (attr.Length != 0)
                    {
                        size = ((Halo3Map.Data.SizeAttribute)attr[0]).Size;
                    }
                    
                    // "unknown" in the field name, in any case (the converter writes "Unknown36"),
                    // makes a byte array an UnknownNode; any other byte array becomes a VoidNode.
                    if (info.Name.IndexOf("unknown", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        pInfo.Nodes.Add(new UnknownNode(man, curParent, offset, size, true));
                    }
                    else
                    {
                        pInfo.Nodes.Add(new VoidNode(man, curParent, info.Name, offset, size, true));
                    }

                    offset += size;
                }
                else if (info.FieldType == typeof(string))
                {
                    // Strings default to ASCII (type 0) with size 0. Only a StringAttribute with
                    // StringType.Unicode selects type 1.
                    int size = 0;
                    byte stringType = 0;
                    object[] attr = info.GetCustomAttributes(typeof(Halo3Map.Data.StringAttribute), false);
                    if (attr.Length != 0)
                    {
                        size = ((Halo3Map.Data.StringAttribute)attr[0]).Size;
                        switch (((Halo3Map.Data.StringAttribute)attr[0]).StringType)
                        {
                            default:
                                stringType = 0;
                                break;
                            case Halo3Map.Data.StringType.Unicode:
                                stringType = 1;
                                break;
                        }
                    }

                    pInfo.Nodes.Add(new StringNode(man, curParent, stringType,
                        info.Name, offset, size, true));

                    offset += size;
                }
                #endregion

                #region Reflexives
                else if (info.FieldType == typeof(Halo3Map.Data.StringID))
                {
                    pInfo.Nodes.Add(new StringIDNode(man, curParent,
                        info.Name, offset, true));
                    offset += 4;
                }
                else if (info.FieldType == typeof(Halo3Map.Data.TagReference))
                {
                    pInfo.Nodes.Add(new TagRefNode(man, curParent, true,
                        info.Name, offset, true));
                    offset += 16;
                }
                else if (info.FieldType.IsGenericType && info.FieldType.GetGenericTypeDefinition() == typeof(Halo3Map.Data.H3Reflexive<>))
                {
                    Type refType = info.FieldType.GetGenericArguments()[0];

                    // A reflexive whose element type has no Size attribute gets an error dialog
                    // and no node, but it still takes 12 bytes in the parent so that later offsets
                    // stay in step.
                    int size = -1;
                    object[] attr = refType.GetCustomAttributes(typeof(Halo3Map.Data.SizeAttribute), false);
                    if (attr.Length == 0)
                    {
                        MessageBox.Show(String.Format("Error: Unknown Size.\r\n\r\n\"{0}\"", refType.ToString()),
                            String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        size = ((Halo3Map.Data.SizeAttribute)attr[0]).Size;

                        StructNode node = new StructNode(man, curParent, info.Name, offset, size, true);
                        pInfo.Nodes.Add(node);
                        // Children are added to the flat Nodes list right after their StructNode,
                        // so every node appears after its parent. ParseForViewing, RefreshControls
                        // and Write rely on that order.
                        ReadCSharpPlugin_Loop(man, pInfo, refType, node);
                    }
                    // A reflexive takes 12 bytes in its parent whatever the element size, because
                    // the elements live in a separate chunk.
                    offset += 12;
                }
                #endregion
            }
        }

        /// <summary>
        /// Builds controls for the selected tag. The returned array holds only the controls of
        /// visible top-level nodes, while child controls are placed inside their parent's panel.
        /// </summary>
        public Control[] ParseForViewing(int parentWidth)
        {
            int count = 0;
            for (int i = 0; i < CurrentPlugin.Nodes.Count; i++)
            {
                if (CurrentPlugin.Nodes[i].IsVisible() && CurrentPlugin.Nodes[i].Parent == null)
                    count += CurrentPlugin.Nodes[i].ControlCount;
            }
            Control[] c = new Control[count];

            int curIndex = 0;
            // The map is read big-endian from its file on each call; top-level nodes are read
            // relative to the tag's meta offset.
            BitReader stream = new BitReader(Map.FileName, Endian.Big);
            int mOffset = Map.Tags.SelectedTag.MetaOffset;

            #region Load Starting Offset
            int xPos = 12;
            int yPos = 12;
            #endregion

            for (int i = 0; i < CurrentPlugin.Nodes.Count; i++)
            {
                if (CurrentPlugin.Nodes[i].IsVisible())
                {
                    if (CurrentPlugin.Nodes[i].Parent == null)
                    {
                        CurrentPlugin.Nodes[i].Read(stream, mOffset);

                        CurrentPlugin.Nodes[i].ParseForViewing(c, ref curIndex, xPos, ref yPos);
                        switch (CurrentPlugin.Nodes[i].NodeType)
                        {
                            case NodeType.Reflexive:
                                // The last control a node adds is its main control and is the one
                                // stretched. With parentWidth 400 and xPos 12, a reflexive gets
                                // 388 and a bitmask or enum gets 400 - 24 = 376.
                                c[curIndex - 1].Width = parentWidth - xPos;
                                break;

                            case NodeType.Bitmask:
                            case NodeType.Enum:
                                c[curIndex - 1].Width = parentWidth - xPos * 2;
                                break;

                            case NodeType.TagRef:
                                TagRefNode node = CurrentPlugin.Nodes[i] as TagRefNode;
                                node.Parent_Resized(node.Parent == null ? parentWidth : node.Parent.Panel1.Width);
                                break;
                        }
                    }
                    else if (CurrentPlugin.Nodes[i].Parent.IsVisible())
                    {
                        // Children are read from the parent's current chunk only when the parent
                        // is enabled. Otherwise their controls are still built but are not filled
                        // from the map.
                        if (CurrentPlugin.Nodes[i].Parent.Enabled)
                            CurrentPlugin.Nodes[i].Read(stream, CurrentPlugin.Nodes[i].Parent.CurrentChunk);

                        Control[] mc = new Control[CurrentPlugin.Nodes[i].ControlCount];

                        int curIndex2 = 0;
                        // The child lays out starting at the panel's current height. The growth is
                        // then added to every enclosing panel up the chain and to the top-level y
                        // position, so the blocks below move down by the same amount.
                        int oldHeight = CurrentPlugin.Nodes[i].Parent.Panel1.Height;
                        CurrentPlugin.Nodes[i].ParseForViewing(mc, ref curIndex2, xPos, ref oldHeight);
                        CurrentPlugin.Nodes[i].Parent.Panel1.Controls.AddRange(mc);

                        int offSet = oldHeight - CurrentPlugin.Nodes[i].Parent.Panel1.Height;
                        StructNode sn = CurrentPlugin.Nodes[i].Parent;
                        while (sn != null)
                        {
                            sn.Panel1.Height += offSet;
                            sn = sn.Parent;
                        }
                        yPos += offSet;

                        switch (CurrentPlugin.Nodes[i].NodeType)
                        {
                            case NodeType.Reflexive:
                                mc[curIndex2 - 1].Width = CurrentPlugin.Nodes[i].Parent.Panel1.Width - xPos;
                                // Child controls are anchored left and right so they follow the
                                // panel width; top-level controls are resized by OnPanelResize
                                // instead.
                                mc[curIndex2 - 1].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                                break;

                            case NodeType.Bitmask:
                            case NodeType.Enum:
                                mc[curIndex2 - 1].Width = CurrentPlugin.Nodes[i].Parent.Panel1.Width - xPos * 2;
                                mc[curIndex2 - 1].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                                break;

                            case NodeType.TagRef:
                                TagRefNode node = CurrentPlugin.Nodes[i] as TagRefNode;
                                node.Parent_Resized(node.Parent == null ? parentWidth : node.Parent.Panel1.Width);
                                break;
                        }
                    }
                }
            }
            stream.Close();
            return c;
        }
        /// <summary>
        /// Reads the map again into the existing controls without rebuilding them. Children are
        /// read only when their parent is enabled; the parent's own visibility is not checked here.
        /// </summary>
        public void RefreshControls()
        {
            BitReader stream = new BitReader(Map.FileName, Endian.Big);
            int mOffset = Map.Tags.SelectedTag.MetaOffset;
            for (int i = 0; i < CurrentPlugin.Nodes.Count; i++)
            {
                if (CurrentPlugin.Nodes[i].IsVisible())
                {
                    if (CurrentPlugin.Nodes[i].Parent == null)
                    {
                        CurrentPlugin.Nodes[i].Read(stream, mOffset);
                    }
                    else if (CurrentPlugin.Nodes[i].Parent.Enabled)
                    {
                        CurrentPlugin.Nodes[i].Read(stream, CurrentPlugin.Nodes[i].Parent.CurrentChunk);
                    }
                }
            }
            stream.Close();
        }
        /// <summary>
        /// Keeps a 12-pixel margin: with a 500-pixel panel, nested panels become 488 wide and group
        /// boxes 476. Exact type checks mean subclasses of Panel or GroupBox are not resized.
        /// </summary>
        public void OnPanelResize(object sender, EventArgs e)
        {
            Panel panel = sender as Panel;
            if (panel.Controls.Count == 0) return;

            int newWidth = panel.Width - 12;
            Type panelT = typeof(Panel);
            Type groupBoxT = typeof(GroupBox);

            for (int i = 0; i < panel.Controls.Count; i++)
            {
                Type t = panel.Controls[i].GetType();
                if (t == panelT)
                {
                    panel.Controls[i].Width = newWidth;
                }
                else if (t == groupBoxT)
                {
                    panel.Controls[i].Width = newWidth - 12;
                }
            }

            for (int i = 0; i < CurrentPlugin.Nodes.Count; i++)
            {
                if (CurrentPlugin.Nodes[i].NodeType == NodeType.TagRef)
                {
                    TagRefNode node = CurrentPlugin.Nodes[i] as TagRefNode;
                    node.Parent_Resized(node.Parent == null ? newWidth : node.Parent.Panel1.Width);
                }
            }
        }
        /// <summary>
        /// Writes back with the same offset rules as the read, and only children whose parent is
        /// both visible and enabled, so values of collapsed or disabled structs are not written.
        /// </summary>
        public void Write()
        {
            BitWriter writer = new BitWriter(Map.FileName, Endian.Big);
            int mOffset = Map.Tags.SelectedTag.MetaOffset;
            for (int i = 0; i < CurrentPlugin.Nodes.Count; i++)
            {
                if (CurrentPlugin.Nodes[i].IsVisible())
                {
                    if (CurrentPlugin.Nodes[i].Parent == null)
                    {
                        CurrentPlugin.Nodes[i].Write(writer, mOffset);
                    }
                    else if (CurrentPlugin.Nodes[i].Parent.IsVisible() && CurrentPlugin.Nodes[i].Parent.Enabled)
                    {
                        CurrentPlugin.Nodes[i].Write(writer, CurrentPlugin.Nodes[i].Parent.CurrentChunk);
                    }
                }
            }
            writer.Close();
        }

        /// <summary>
        /// A missing or non-numeric attribute gives 0. Int32.Parse takes no hex prefix, so a value
        /// like "0x10" also becomes 0.
        /// </summary>
        private static int ToInt32(string value)
            { try { return Int32.Parse(value); } catch { return 0; } }
        /// <summary>
        /// A missing or unparseable visible attribute makes the node visible.
        /// </summary>
        private static bool ToBool(string value)
            { try { return Boolean.Parse(value); } catch { return true; } }
        /// <summary>
        /// Every bit of the type must be in the mask, so a type made of two flags is visible only
        /// if both flags are set.
        /// </summary>
        public static bool IsVisible(NodeType type)
        {
            return (type & VisibleMask) == type;
        }

        private static void GetBoxUsersStart()
        {
            BoxUsersStart = 67;
        }

        /// <summary>
        /// Reads into a shared static PluginInfo with no manager, then writes it in the output
        /// format. The read result is ignored, so a failed read still writes whatever was parsed.
        /// Calls from two threads at once would share that state.
        /// </summary>
        public static void ConvertPlugin(string inputFileName, PluginType inputType, string outputFileName, PluginType outputType)
        {
            PluginConverter.ConvertInfo.Clear();
            
            PluginConverter.ConvertInfo.FileName = inputFileName;
            switch (inputType)
            {
                case PluginType.DTA:
                    ReadDefinedThroughAttributesPlugin(null, PluginConverter.ConvertInfo);
                    break;

                case PluginType.ENT:
                    ReadEntityPlugin(null, PluginConverter.ConvertInfo);
                    break;

                case PluginType.CS:
                    ReadCSharpPlugin(null, PluginConverter.ConvertInfo);
                    break;
            }

            switch (outputType)
            {
                case PluginType.DTA:
                    PluginConverter.SaveAsDefinedThroughAttributesPlugin(outputFileName);
                    break;

                case PluginType.ENT:
                    PluginConverter.SaveAsEntityPlugin(outputFileName);
                    break;

                case PluginType.CS:
                    PluginConverter.SaveAsCSharpPlugin(outputFileName);
                    break;
            }
        }

        public enum PluginType { DTA, ENT, CS }
        /// <summary>
        /// Holds one parsed plugin: header data, revisions, and a flat node list where each parent
        /// comes before its children.
        /// </summary>
        public class PluginInfo
        {
            private string __fileName__;
            private string __class__;
            private string __author__;
            private string __version__;
            private int __headerLength__;
            private List<Revision> __revisions__;
            private List<BaseNode> __nodes__;

            public string FileName { get { return __fileName__; } set { __fileName__ = value; } }
            public string Class { get { return __class__; } set { __class__ = value; } }
            public string Author { get { return __author__; } set { __author__ = value; } }
            public string Version { get { return __version__; } set { __version__ = value; } }
            public int HeaderLength { get { return __headerLength__; } set { __headerLength__ = value; } }
            public List<Revision> Revisions { get { return __revisions__; } set { __revisions__ = value; } }
            public List<BaseNode> Nodes { get { return __nodes__; } set { __nodes__ = value; } }

            public PluginInfo()
            {
                Revisions = new List<Revision>();
                Nodes = new List<BaseNode>();
            }
            /// <summary>
            /// FileName is left unchanged; callers set it themselves before reading.
            /// </summary>
            public void Clear()
            {
                Class = String.Empty;
                Author = String.Empty;
                Version = String.Empty;
                HeaderLength = 0;
                Revisions.Clear();
                Nodes.Clear();
            }
        }
    }
}
