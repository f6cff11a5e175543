/*
 * Settings handed to each controller through Setup: a send rate limit and a switch for logging
 * messages.
 */
namespace Meldator.NeoRetroBox
{
    public class NetworkData
    {
        // messages a second
        public float SendRateLimit;
        public bool LogMessages;
    }
}
