/*
 * Sends a packet size and a 24-bit address, high byte first, under opcode 0x70; address bits above
 * 24 are dropped.
 */
namespace IrCom.Commands.Request
{
    public class SetTransferParamsCommand : DataTransferCommand
    {
        public SetTransferParamsCommand(byte packetSizeBytes, uint address) : base(0x70, PointerOptionFlags.ENDIAN_BIG, new byte[] { packetSizeBytes, (byte)(address >> 16), (byte)(address >> 8), (byte)address }) { }
    }
}
