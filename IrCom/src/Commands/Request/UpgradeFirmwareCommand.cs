/*
 * Firmware upgrade request: opcode 0x11, answered by an UpgradeFirmwareResponse.
 */
namespace IrCom.Commands.Request
{
    public class UpgradeFirmwareCommand : DALRERIXCommand
    {
        public UpgradeFirmwareCommand() : base(0x11, new IrCom.Commands.Response.UpgradeFirmwareResponse()) { }
    }
}
