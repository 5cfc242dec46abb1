/*
 * Base for sensor requests that place a sensor number in the opcode's low four bits.
 */
namespace IrCom.Commands.Request
{
    public abstract class SensorCommand : DALRERIXCommand
    {
        protected const byte INSTRUMENT = 15;

        public SensorCommand(byte command, IResponse response) : base(command, response) { }
        /// <summary>
        /// For example, 0x50 with sensor 3 gives 0x53, and bits above 0x0F are dropped.
        /// </summary>
        public SensorCommand(byte command, byte sensorNum, IResponse response) : base((byte)(command | (byte)(sensorNum & 0x0F)), response)
        {
            this.SensorNum = sensorNum;
        }

        //Property to access sensorNum value
        public byte SensorNum { get; set; }
    }
}
