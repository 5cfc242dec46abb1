/*
 * Silent-mode-on request: opcode 0x19, answered by a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class SilentModeOnCommand : DALRERIXCommand
    {
        public SilentModeOnCommand() : base(0x19, new IrCom.Commands.Response.SingleByteResponse()) { }

    }
}
