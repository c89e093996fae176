/*
 * A platform hook for sending a text message to a phone number.
 */
namespace KhaneyeMan.Interfaces
{
    public interface ISendSms
    {
        void Send(string number, string text);
    }
}
