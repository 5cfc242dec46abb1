/*
 * Data-transfer request with opcode 0x90, built bare with a single-byte reply or with pointer
 * flags and a payload.
 */
namespace IrCom.Commands.Request
{
    public class PutDataCommand : DataTransferCommand
    {
        public PutDataCommand() : base(0x90, new IrCom.Commands.Response.SingleByteResponse()) { }
        public PutDataCommand(PointerOptionFlags flags, byte[] payload) : base(0x90, flags, payload) { }
    }
}
