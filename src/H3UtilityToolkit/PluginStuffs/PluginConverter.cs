/*
 * Writes the plugin description held in the shared static ConvertInfo to a file in one of three
 * layouts: two XML dialects, or a C# source file declaring an H3Tag subclass. Callers fill or
 * replace ConvertInfo first and then call one of the Save methods, which only read it. Each method
 * walks ConvertInfo.Nodes as a flat, ordered list and rebuilds nesting from each node's Parent. It
 * keeps the innermost open struct in a local and closes scopes until that struct matches the next
 * node's parent. Node types a layout has no case for are left out of that layout's output.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows.Forms;

using H3UtilityToolkit.Misc;

namespace H3UtilityToolkit.PluginStuffs
{
    /// <summary>
    /// Holds no instance state; everything runs through static members, so one ConvertInfo is
    /// shared by every caller of the three Save methods.
    /// </summary>
    public sealed class PluginConverter
    {
        /// <summary>
        /// Backing store for ConvertInfo; the static constructor gives it a new PluginInfo, so it
        /// is not null unless a caller assigns null.
        /// </summary>
        private static PluginManager.PluginInfo __convertInfo__;
        /// <summary>
        /// Source of everything the Save methods write: Class, Author, Version, HeaderLength,
        /// Revisions and Nodes are read from here at the moment a Save method runs.
        /// </summary>
        public static PluginManager.PluginInfo ConvertInfo
        {
            get { return __convertInfo__; }
            set { __convertInfo__ = value; }
        }

        /// <summary>
        /// Runs once before the class is first used, so ConvertInfo holds a PluginInfo even before
        /// any caller sets it.
        /// </summary>
        static PluginConverter()
        {
            ConvertInfo = new PluginManager.PluginInfo();
        }

        /// <summary>
        /// Writes ConvertInfo as XML. The plugin root carries class and headerlen, each revision
        /// gets its own element with the comment as an attribute, and each node gets its own
        /// element after that. Struct nodes open an element that is left open for their children;
        /// every other node is written as a complete element. The file is created or overwritten,
        /// the writer uses the system default code page, and because WriteStartDocument is never
        /// called, no XML declaration is written.
        /// </summary>
        public static void SaveAsDefinedThroughAttributesPlugin(string fileName)
        {
            XmlTextWriter output = new XmlTextWriter(fileName, Encoding.Default);
            // Indented formatting puts each element on its own line, nested by struct depth.
            output.Formatting = Formatting.Indented;

            output.WriteStartElement("plugin");
            output.WriteAttributeString("class", ConvertInfo.Class);
            // HeaderLength is written as a decimal string; the entity layout writes the same value
            // under the name headersize.
            output.WriteAttributeString("headerlen", ConvertInfo.HeaderLength.ToString());
            // Revisions are written in list order before any node, so they are the first children
            // of plugin.
            for (int i = 0; i < ConvertInfo.Revisions.Count; i++)
            {
                output.WriteStartElement("revision");
                output.WriteAttributeString("author", ConvertInfo.Revisions[i].Author);
                output.WriteAttributeString("version", ConvertInfo.Revisions[i].Version);
                output.WriteAttributeString("comment", ConvertInfo.Revisions[i].Comment);
                output.WriteEndElement();
            }

            // Innermost struct whose element is still open; null means nodes are going directly
            // under plugin. Nodes must come in depth-first order, with each node's Parent being
            // this struct or one of its ancestors, so that the closing walk below stops on a
            // match.
            StructNode currentReflexive = null;
            for (int i = 0; i < ConvertInfo.Nodes.Count; i++)
            {
                // Closes one open struct element per step up the Parent chain until the open
                // struct is this node's parent. Example: after struct A, struct B inside A and a
                // field in B, a top-level field finds B open and its own Parent null. Two end tags
                // are written, closing B and then A, and currentReflexive ends as null.
                if (ConvertInfo.Nodes[i].NodeType != NodeType.Reflexive || ConvertInfo.Nodes[i].Parent != currentReflexive)
                    while (currentReflexive != ConvertInfo.Nodes[i].Parent)
                    {
                        output.WriteEndElement();
                        currentReflexive = currentReflexive.Parent;
                    }

                // Maps each NodeType to an element name and attributes; a type with no case here
                // writes nothing.
                switch (ConvertInfo.Nodes[i].NodeType)
                {
                    // Unlike the fixed-width fields below, unknown and void regions also record
                    // Size. Visible is written with bool.ToString, so it reads True or False.
                    case NodeType.Unknown:
                        output.WriteStartElement("unknown");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Void:
                        output.WriteStartElement("void");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    // No WriteEndElement here: the struct element stays open so the following
                    // child nodes land inside it. It becomes currentReflexive until the closing
                    // walk ends it.
                    case NodeType.Reflexive:
                        output.WriteStartElement("struct");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        currentReflexive = ConvertInfo.Nodes[i] as StructNode;
                        break;

                    // The tag reference stays one element with a hastagtype flag; the entity
                    // layout instead splits it into separate tag and id elements.
                    case NodeType.TagRef:
                        output.WriteStartElement("tagref");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("hastagtype", (ConvertInfo.Nodes[i] as TagRefNode).HasTagType.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.StringID:
                        output.WriteStartElement("stringid");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    // Fixed-width numeric fields carry only name, offset and visibility, because
                    // the element name implies the width.
                    case NodeType.Byte:
                        output.WriteStartElement("byte");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Short:
                        output.WriteStartElement("short");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.UShort:
                        output.WriteStartElement("ushort");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Long:
                        output.WriteStartElement("long");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.ULong:
                        output.WriteStartElement("ulong");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Quad:
                        output.WriteStartElement("quad");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.UQuad:
                        output.WriteStartElement("uquad");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Float:
                        output.WriteStartElement("float");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Double:
                        output.WriteStartElement("double");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    // Only a StringNode whose Encoding is Encoding.ASCII is written as ascii; any
                    // other encoding becomes unicode. Size is written as an attribute here,
                    // whereas the entity layout folds it into the element name.
                    case NodeType.String:
                        if ((ConvertInfo.Nodes[i] as StringNode).Encoding == Encoding.ASCII)
                            output.WriteStartElement("ascii");
                        else
                            output.WriteStartElement("unicode");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Bitmask:
                        // Size is folded into the element name, so a bitmask of Size 32 becomes
                        // bitmask32. Each option becomes a child element holding its name and
                        // value, in OptionNodes order, before the bitmask element is closed.
                        output.WriteStartElement(String.Format("bitmask{0}", ConvertInfo.Nodes[i].Size));
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        foreach (OptionNode option in (ConvertInfo.Nodes[i] as BitmaskNode).OptionNodes)
                        {
                            output.WriteStartElement("option");
                            output.WriteAttributeString("name", option.Name);
                            output.WriteAttributeString("value", option.Value.ToString());
                            output.WriteEndElement();
                        }
                        output.WriteEndElement();
                        break;

                    case NodeType.Enum:
                        // Same shape as the bitmask case: enum plus Size forms the element name,
                        // for example enum16, with one option child per OptionNode.
                        output.WriteStartElement(String.Format("enum{0}", ConvertInfo.Nodes[i].Size));
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        foreach (OptionNode option in (ConvertInfo.Nodes[i] as EnumNode).OptionNodes)
                        {
                            output.WriteStartElement("option");
                            output.WriteAttributeString("name", option.Name);
                            output.WriteAttributeString("value", option.Value.ToString());
                            output.WriteEndElement();
                        }
                        output.WriteEndElement();
                        break;
                }
            }

            // Ends the innermost open element, which is the plugin root when the final node sits
            // at top level; Close then flushes the writer and releases the file.
            output.WriteEndElement();
            output.Close();
        }

        /// <summary>
        /// Writes ConvertInfo in a second XML dialect. Here plugin also carries author and version,
        /// the header length is named headersize, revision comments become element text, and
        /// several node kinds use other element names or shapes. Struct nesting is rebuilt the same
        /// way as in SaveAsDefinedThroughAttributesPlugin. Quad, UQuad and Double nodes have no
        /// case here and do not appear in this file.
        /// </summary>
        public static void SaveAsEntityPlugin(string fileName)
        {
            XmlTextWriter output = new XmlTextWriter(fileName, Encoding.Default);
            output.Formatting = Formatting.Indented;

            output.WriteStartElement("plugin");
            output.WriteAttributeString("class", ConvertInfo.Class);
            output.WriteAttributeString("author", ConvertInfo.Author);
            output.WriteAttributeString("version", ConvertInfo.Version);
            output.WriteAttributeString("headersize", ConvertInfo.HeaderLength.ToString());
            for (int i = 0; i < ConvertInfo.Revisions.Count; i++)
            {
                output.WriteStartElement("revision");
                output.WriteAttributeString("author", ConvertInfo.Revisions[i].Author);
                output.WriteAttributeString("version", ConvertInfo.Revisions[i].Version);
                // WriteString stores the comment, escaped, as the text content of revision, where
                // the other layout puts it in an attribute.
                output.WriteString(ConvertInfo.Revisions[i].Comment);
                output.WriteEndElement();
            }

            // Same open-struct tracking and depth-first ordering rule as in the attribute layout.
            StructNode currentReflexive = null;
            for (int i = 0; i < ConvertInfo.Nodes.Count; i++)
            {
                // Closes struct elements one level at a time until the open struct is this node's
                // parent, as traced in the attribute layout.
                if (ConvertInfo.Nodes[i].NodeType != NodeType.Reflexive || ConvertInfo.Nodes[i].Parent != currentReflexive)
                    while (currentReflexive != ConvertInfo.Nodes[i].Parent)
                    {
                        output.WriteEndElement();
                        currentReflexive = currentReflexive.Parent;
                    }

                switch (ConvertInfo.Nodes[i].NodeType)
                {
                    case NodeType.Unknown:
                        // Unknown regions become undefined with no size attribute, whereas the
                        // attribute layout records Size.
                        output.WriteStartElement("undefined");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.String:
                        // The length goes into the element name instead of an attribute. A Size 32
                        // ASCII string becomes string32, and a string in any other encoding
                        // becomes unicode32.
                        if ((ConvertInfo.Nodes[i] as StringNode).Encoding == Encoding.ASCII)
                            output.WriteStartElement(String.Format("string{0}", ConvertInfo.Nodes[i].Size));
                        else
                            output.WriteStartElement(String.Format("unicode{0}", ConvertInfo.Nodes[i].Size));
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Reflexive:
                        // Size comes last among the attributes here. The element is likewise left
                        // open for the struct's children.
                        output.WriteStartElement("struct");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        currentReflexive = ConvertInfo.Nodes[i] as StructNode;

                        break;

                    case NodeType.Void:
                        // Void regions become unused and carry only offset and size; Name and
                        // Visible are not written.
                        output.WriteStartElement("unused");
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("size", ConvertInfo.Nodes[i].Size.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.StringID:
                        output.WriteStartElement("stringid");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.TagRef:
                        // A tag reference with a tag type is split into a tag element at the
                        // node's offset and an id element 8 further on; without a tag type, only
                        // the id element is written, at the offset itself. Example: offset 20 with
                        // HasTagType true gives tag at 20 and id at 28; with false, id at 20. Both
                        // elements reuse the node's name.
                        bool hastagtype = (ConvertInfo.Nodes[i] as TagRefNode).HasTagType;
                        if (hastagtype)
                        {
                            output.WriteStartElement("tag");
                            output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                            output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                            output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                            output.WriteEndElement();
                        }
                        output.WriteStartElement("id");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", (ConvertInfo.Nodes[i].Offset + (hastagtype ? 8 : 0)).ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Byte:
                        output.WriteStartElement("byte");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Short:
                        output.WriteStartElement("short");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.UShort:
                        output.WriteStartElement("ushort");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Float:
                        output.WriteStartElement("float");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Long:
                        // Long and ULong are written as int and uint here, matching the int and
                        // uint fields SaveAsCSharpPlugin emits for the same node types.
                        output.WriteStartElement("int");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.ULong:
                        output.WriteStartElement("uint");
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        output.WriteEndElement();
                        break;

                    case NodeType.Bitmask:
                        // Bitmask and enum nodes use the same Size-suffixed names and option
                        // children as the attribute layout.
                        output.WriteStartElement(String.Format("bitmask{0}", ConvertInfo.Nodes[i].Size));
                        output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                        output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                        output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                        foreach (OptionNode option in (ConvertInfo.Nodes[i] as BitmaskNode).OptionNodes)
                        {
                            output.WriteStartElement("option");
                            output.WriteAttributeString("name", option.Name);
                            output.WriteAttributeString("value", option.Value.ToString());
                            output.WriteEndElement();
                        }
                        output.WriteEndElement();
                        break;

                    case NodeType.Enum:
                        {
                            output.WriteStartElement(String.Format("enum{0}", ConvertInfo.Nodes[i].Size));
                            output.WriteAttributeString("name", ConvertInfo.Nodes[i].Name);
                            output.WriteAttributeString("offset", ConvertInfo.Nodes[i].Offset.ToString());
                            output.WriteAttributeString("visible", ConvertInfo.Nodes[i].Visible.ToString());
                            foreach (OptionNode option in (ConvertInfo.Nodes[i] as EnumNode).OptionNodes)
                            {
                                output.WriteStartElement("option");
                                output.WriteAttributeString("name", option.Name);
                                output.WriteAttributeString("value", option.Value.ToString());
                                output.WriteEndElement();
                            }
                            output.WriteEndElement();
                            break;
                        }
                }
            }

            // As in the attribute layout, this ends the innermost open element and then closes the
            // file.
            output.WriteEndElement();
            output.Close();
        }

        /// <summary>
        /// Writes ConvertInfo as C# source: a Tag attribute and a class deriving from H3Tag, named
        /// from Class, with one public member per node. Each struct node adds an H3Reflexive field
        /// and a nested Chunk class. Indentation is counted in spaces, because the indent string is
        /// a single space, so each nesting level adds 4. Bitmask nodes have no case and produce no
        /// code; enums produce only a type declaration, and strings produce a field only for ASCII
        /// or Unicode.
        /// </summary>
        public static void SaveAsCSharpPlugin(string fileName)
        {
            // StreamWriter creates or overwrites the file; closing the IndentedTextWriter at the
            // end closes the StreamWriter as well.
            IndentedTextWriter output = new IndentedTextWriter(new StreamWriter(fileName), " ");
            output.Indent = 0;
            output.WriteLine("using System;");
            output.WriteLine("using System.Collections.Generic;");
            output.WriteLine("using System.Text;");
            output.WriteLine("using Halo3Map.IO;");
            output.WriteLine("using Halo3Map.Data;");
            output.WriteLine();

            output.WriteLine("namespace Halo3Map.Tags.Layouts");
            output.WriteLine("{");
            output.Indent = 4;
            // Version must parse as a double under the current culture, otherwise double.Parse
            // throws a FormatException. Class goes through RemoveIllegalFileNameChars for both the
            // attribute argument and the class name, so the two match.
            output.WriteLine("[Tag(\"{0}\", \"{1}\", {2})]", ConvertInfo.Author, MiscUtilities.RemoveIllegalFileNameChars(ConvertInfo.Class), double.Parse(ConvertInfo.Version));
            output.WriteLine("public class {0} : H3Tag", MiscUtilities.RemoveIllegalFileNameChars(ConvertInfo.Class));
            output.WriteLine("{");

            // Members sit at 8 spaces: 4 for the namespace body and 4 more for the class body.
            output.Indent = 8;
            // Revisions become comment lines at the top of the class body, followed by one blank
            // line.
            for (int i = 0; i < ConvertInfo.Revisions.Count; i++)
                output.WriteLine("// Revision: {0} - {1}", ConvertInfo.Revisions[i].Author, ConvertInfo.Revisions[i].Comment);
            output.WriteLine();

            // currentReflexive tracks the innermost open nested class, as in the XML layouts.
            // previousNewLine records that the closing step just wrote a blank line, so a struct
            // that follows does not add a second one.
            StructNode currentReflexive = null;
            bool previousNewLine = false;
            for (int i = 0; i < ConvertInfo.Nodes.Count; i++)
            {
                if (ConvertInfo.Nodes[i].NodeType != NodeType.Reflexive || ConvertInfo.Nodes[i].Parent != currentReflexive)
                {
                    // Indent is compared after the walk to tell whether any brace was written;
                    // only then is a blank line added after the closed block. Example: leaving two
                    // levels drops Indent from 16 to 8, writes two closing braces, then one blank
                    // line.
                    int previousIndent = output.Indent;
                    while (currentReflexive != ConvertInfo.Nodes[i].Parent)
                    {
                        // Indent is lowered before writing, so each closing brace lines up with
                        // the class line that opened it.
                        output.Indent -= 4;
                        output.WriteLine("}");
                        currentReflexive = currentReflexive.Parent;
                    }

                    if (previousIndent != output.Indent)
                    {
                        output.WriteLine();
                        previousNewLine = true;
                    }
                }

                switch (ConvertInfo.Nodes[i].NodeType)
                {
                    // Unknown regions become a byte array named from the offset instead of Name,
                    // for example Unknown48 for offset 48, with a Size attribute carrying the
                    // node's Size.
                    case NodeType.Unknown:
                        output.WriteLine("[Size({0})]", ConvertInfo.Nodes[i].Size);
                        output.WriteLine("public byte[] Unknown{0};", ConvertInfo.Nodes[i].Offset);
                        break;

                    case NodeType.Void:
                        output.WriteLine("[Size({0})]", ConvertInfo.Nodes[i].Size);
                        output.WriteLine("public byte[] {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    // A struct emits an H3Reflexive field over a nested class, then opens that
                    // class, which derives from Chunk and carries the struct Size. The
                    // LowerCaseLetter form of Name names the class and the type argument, and the
                    // CapitaliseLetter form names the field. A blank line comes first unless the
                    // closing step already wrote one.
                    case NodeType.Reflexive:
                        string variable = MiscUtilities.LowerCaseLetter(0, ConvertInfo.Nodes[i].Name);
                        string reflexive = MiscUtilities.CapitaliseLetter(0, ConvertInfo.Nodes[i].Name);
                        if (!previousNewLine) output.WriteLine();
                        output.WriteLine("public H3Reflexive<{0}> {1};", variable, reflexive);
                        output.WriteLine("[Size({0})]", ConvertInfo.Nodes[i].Size);
                        output.WriteLine("public class {0} : Chunk", variable);
                        output.WriteLine("{");
                        // The class body stays open at one deeper level; its brace is closed
                        // later, either by the closing walk above or by the final loop.
                        output.Indent += 4;

                        currentReflexive = ConvertInfo.Nodes[i] as StructNode;
                        break;

                    case NodeType.TagRef:
                        output.WriteLine("public TagReference {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.StringID:
                        output.WriteLine("public StringID {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Byte:
                        output.WriteLine("public byte {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Short:
                        output.WriteLine("public short {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.UShort:
                        output.WriteLine("public ushort {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Long:
                        output.WriteLine("public int {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.ULong:
                        output.WriteLine("public uint {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Quad:
                        output.WriteLine("public long {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.UQuad:
                        output.WriteLine("public ulong {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Float:
                        output.WriteLine("public float {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    case NodeType.Double:
                        output.WriteLine("public double {0};", ConvertInfo.Nodes[i].Name);
                        break;

                    // Size selects the underlying type: 8, 16, 32 or 64 give byte, short, int or
                    // long. Any other size writes nothing for this node. Only the enum type is
                    // declared; no field of that type is emitted.
                    case NodeType.Enum:
                        EnumNode enumNode = ConvertInfo.Nodes[i] as EnumNode;
                        bool knownSize = true;
                        switch (enumNode.Size)
                        {
                            case 8:
                                output.WriteLine("public enum {0} : byte", enumNode.Name);
                                break;
                            case 16:
                                output.WriteLine("public enum {0} : short", enumNode.Name);
                                break;
                            case 32:
                                output.WriteLine("public enum {0} : int", enumNode.Name);
                                break;
                            case 64:
                                output.WriteLine("public enum {0} : long", enumNode.Name);
                                break;
                            default:
                                knownSize = false;
                                break;
                        }

                        if (knownSize)
                        {
                            output.WriteLine("{");
                            // Every option except the last gets a trailing comma. With three
                            // options, j runs 0 and 1 with commas, and the loop leaves j at 2 for
                            // the final line. An empty OptionNodes list skips this block, so the
                            // body is just the two braces and index -1 is never read.
                            if (enumNode.OptionNodes.Count > 0)
                            {
                                output.Indent += 4;
                                int j;
                                for (j = 0; j < enumNode.OptionNodes.Count - 1; j++)
                                    output.WriteLine("{0} = {1},", enumNode.OptionNodes[j].Name, enumNode.OptionNodes[j].Value);
                                output.WriteLine("{0} = {1}", enumNode.OptionNodes[j].Name, enumNode.OptionNodes[j].Value);
                                output.Indent -= 4;
                            }
                            output.WriteLine("}");
                        }
                        break;

                    case NodeType.String:
                        StringNode stringNode = ConvertInfo.Nodes[i] as StringNode;
                        // Only Encoding.ASCII and Encoding.Unicode map to a StringType; a string
                        // node with any other encoding writes no field. The String attribute
                        // carries the node's Size.
                        if (stringNode.Encoding == Encoding.ASCII || stringNode.Encoding == Encoding.Unicode)
                        {
                            if (stringNode.Encoding == Encoding.ASCII)
                                output.WriteLine("[String(StringType.Ascii, {0})]", stringNode.Size);
                            else
                                output.WriteLine("[String(StringType.Unicode, {0})]", stringNode.Size);
                            output.WriteLine("public string {0};", stringNode.Name);
                        }
                        break;
                }
                // Cleared after every node, so the flag only affects the struct case in the same
                // iteration that set it.
                previousNewLine = false;
            }

            // Closes every scope still open, writing one brace per 4 spaces of indent. Ending at
            // top level, Indent is 8 and two braces close the tag class and the namespace. Ending
            // inside one struct, Indent is 12 and three braces close the struct class, the tag
            // class and the namespace.
            while (output.Indent != 0)
            {
                output.Indent -= 4;
                output.WriteLine("}");
            }

            // Closing flushes the text and closes the underlying StreamWriter and file.
            output.Close();
        }
    }
}
