namespace MiscUtil.Conversion
{
    /// <summary>
    /// Specifies the endianness of a bit converter.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// The least significant byte is stored first
        /// </summary>
        LittleEndian=0,
        /// <summary>
        /// The most significant byte is stored first
        /// </summary>
        BigEndian=1
    }
}
