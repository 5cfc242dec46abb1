/*
 * Power-up request: opcode 0x15, answered by a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class PowerUpCommand : DALRERIXCommand
    {
        public PowerUpCommand() : base(0x15, new IrCom.Commands.Response.SingleByteResponse()) { }
    }
}
