/*
 * Sensor status request: opcode 0x20 plus sensor number, parsed as a status reply.
 */
namespace IrCom.Commands.Request
{
    public class SensorStatusCommand : SensorCommand
    {
        public SensorStatusCommand(byte sensor) : base(0x20, sensor, new IrCom.Commands.Response.SensorStatusResponse()) { }
    }
}
