// Replacement for MiscUtil's LittleEndianBitConverter (the library is not served here):
// only the member the registers call.
namespace MiscUtil.Conversion
{
    public class LittleEndianBitConverter
    {
        public Endianness Endianness => Endianness.LittleEndian;

        public byte[] GetBytes(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }
    }
}
