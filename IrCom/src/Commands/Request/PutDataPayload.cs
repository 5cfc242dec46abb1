/*
 * Sends a raw byte payload as a command expecting a single-byte reply.
 */
namespace IrCom.Commands.Request
{
    public class PutDataPayload : DALRERIXCommand
    {
        public PutDataPayload(byte[] payload) : base(payload, new IrCom.Commands.Response.SingleByteResponse()) { }
    }
}
