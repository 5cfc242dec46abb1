/*
 * Sensor-select request: opcode 0x50 plus sensor number, single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class SensorSelectCommand : SensorCommand
    {
        public SensorSelectCommand(byte sensor) : base(0x50, sensor, new IrCom.Commands.Response.SingleByteResponse()) { }
    }
}
