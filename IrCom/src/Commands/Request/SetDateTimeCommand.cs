/*
 * Sets device time under opcode 0x71 as a four-byte seconds count, lowest byte first, with the
 * ENDIAN_BIG pointer flag.
 */
using System;

namespace IrCom.Commands.Request
{
    public class SetDateTimeCommand : DataTransferCommand
    {
        public SetDateTimeCommand(uint seconds) : base(0x71, PointerOptionFlags.ENDIAN_BIG, (new byte[] { (byte)seconds, (byte)(seconds >> 8), (byte)(seconds >> 16), (byte)(seconds >> 24) })) { }
        /// <summary>
        /// Seconds since the Unix epoch, rounded by Convert.ToInt64.
        /// </summary>
        public SetDateTimeCommand(DateTime dt) : this((uint)Convert.ToInt64((dt - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)) { }
    }
}
