// Replacement for the outside Halo3Map assembly, which is not to be had. It holds only the
// declarations that PluginManager.ReadCSharpPlugin reads and that the C# plugins written by
// PluginConverter.SaveAsCSharpPlugin compile against.
using System;

namespace Halo3Map.IO
{
    /// <summary>
    /// Base class of the element type of a reflexive in a C# plugin.
    /// </summary>
    public class Chunk { }
}

namespace Halo3Map.Data
{
    /// <summary>
    /// Base class of the tag class a C# plugin declares.
    /// </summary>
    public class H3Tag { }

    /// <summary>
    /// A reflexive: a count and pointer to chunks of T.
    /// </summary>
    public class H3Reflexive<T> { }

    public class TagReference { }

    public class StringID { }

    public enum StringType
    {
        Ascii,
        Unicode,
    }

    /// <summary>
    /// Byte size of a field, or of a reflexive's chunk class.
    /// </summary>
    public class SizeAttribute : Attribute
    {
        public readonly int Size;

        public SizeAttribute(int size)
        {
            Size = size;
        }
    }

    /// <summary>
    /// Encoding and byte size of a string field.
    /// </summary>
    public class StringAttribute : Attribute
    {
        public readonly StringType StringType;
        public readonly int Size;

        public StringAttribute(StringType stringType, int size)
        {
            StringType = stringType;
            Size = size;
        }
    }

    /// <summary>
    /// Author, tag class and version of a C# plugin.
    /// </summary>
    public class TagAttribute : Attribute
    {
        public readonly string Author;
        public readonly string TagType;
        public readonly double Version;

        public TagAttribute(string author, string tagType, double version)
        {
            Author = author;
            TagType = tagType;
            Version = version;
        }
    }
}
