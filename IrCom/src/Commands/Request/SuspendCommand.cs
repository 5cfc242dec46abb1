/*
 * Suspend request: opcode 0x17, answered by a single-byte reply.
 */
using IrCom.Commands.Response;

namespace IrCom.Commands.Request
{
    public class SuspendCommand : DALRERIXCommand
    {
        public SuspendCommand() : base(0x17, new SingleByteResponse()) { }

    }
}
