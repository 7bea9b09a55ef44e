namespace System.Extended
{
    /// <summary>
    /// Byte order of the multi-byte numbers a BitReader reads and a BitWriter writes.
    /// </summary>
    public enum Endian
    {
        Little,
        Big,
    }
}
