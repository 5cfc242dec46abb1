/*
 * Contract for computing a 16-bit checksum and appending, validating or stripping it on byte
 * arrays.
 */
namespace IrCom.Utilities
{
    public interface IChecksum
    {
        ushort CalculateChecksum(byte[] source);
        byte[] CalculateChecksumBytes(byte[] source);
        byte[] AppendChecksum(byte[] source);
        bool ValidateChecksum(byte[] data);
        byte[] StripChecksum(byte[] data);
    }
}
