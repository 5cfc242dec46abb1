/*
 * Upgrade-preparation request: opcode 0x10, answered by a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class PrepareUpgradeCommand : DALRERIXCommand
    {
        public PrepareUpgradeCommand() : base(0x10, new IrCom.Commands.Response.SingleByteResponse()) { }

    }
}
