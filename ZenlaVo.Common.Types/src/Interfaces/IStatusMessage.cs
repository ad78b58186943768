/*
 * Forwards a status text message to its implementer.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IStatusMessage
    {
        void SendMessage(string msg);
    }
}
