/*
 * Silent-mode-off request: opcode 0x18, answered by a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class SilentModeOffCommand : DALRERIXCommand
    {
        public SilentModeOffCommand() : base(0x18, new IrCom.Commands.Response.SingleByteResponse()) { }

    }
}
