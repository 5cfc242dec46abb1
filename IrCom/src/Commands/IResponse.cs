/*
 * Contract for a reply that stores parsed bytes and reports size, corruption and error checks.
 */
namespace IrCom.Commands
{
    public interface IResponse
    {
        void Parse(byte[] response);
        byte[] ResponseBytes();
        int ExpectedResponseSize();

        bool ResponseIsCorrupted();
        bool ResponseIsError();
        bool ResponseSizeMatch();
    }
}
