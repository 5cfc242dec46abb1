/*
 * Maps sensor control actions to opcode 0x40 OR-ed with the action value, so ClearPeaks (4)
 * becomes 0x44, each with a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public enum SensorCommandType
    {
        Zero = 0,
        Span = 1,
        Calibrate = 2,
        Abort = 3,
        ClearPeaks = 4,
        BumpFailure = 5,
        BumpPass = 6,
    }

    public class SensorControlCommand : DALRERIXCommand
    {
        public SensorControlCommand(SensorCommandType cmd) : base((byte)(0x40 | (int)cmd), new IrCom.Commands.Response.SingleByteResponse()) { }
    }
}
