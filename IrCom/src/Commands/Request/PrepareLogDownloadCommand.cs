/*
 * Builds a log-download preparation request whose opcode is 0x60 OR-ed with the log type, so
 * CalLog (5) gives 0x65; the reply is single-byte.
 */
namespace IrCom.Commands.Request
{
    public class PrepareLogDownloadCommand : DALRERIXCommand
    {
        public enum LogType
        {
            EventLog = 0,
            FullLog = 1,
            LastLog = 2,
            FixedSizeLog = 3,
            BumpLog = 4,
            CalLog = 5
        }

        public PrepareLogDownloadCommand(LogType type) : base((byte)(0x60 | (int)type), new IrCom.Commands.Response.SingleByteResponse()) { }
    }
}
