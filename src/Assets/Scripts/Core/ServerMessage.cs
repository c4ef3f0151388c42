/*
 * Carries one message string; the payment and market callbacks here receive it as an error, with
 * null meaning success.
 */
namespace PixelStarships
{
    public class ServerMessage
    {
        public string Message;

        public ServerMessage(string message)
        {
            Message = message;
        }
    }
}
