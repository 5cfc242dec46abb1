/*
 * Contract for a command that builds request bytes and parses replies.
 */
namespace IrCom.Commands
{
    public interface ICommand
    {
        byte[] Generate();
        void Parse(byte[] responseBytes);
    }
}
