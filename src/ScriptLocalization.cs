/*
 * Each property returns one fixed string on every read, with no lookup by language or table.
 */
namespace I2.Loc
{
    /// <summary>
    /// The game's English texts; {Time} and {Platform} are replaced by the callers.
    /// </summary>
    public static class ScriptLocalization
    {
        public static string Click { get { return "Click to start"; } }
        public static string Tap { get { return "<sprite=0> Tap to start"; } }
        public static string Mars { get { return "MARS"; } }
        public static string NOW { get { return "NOW"; } }
        /// <summary>
        /// Minutes and hours share the same {Time} token; which of the two texts is used is left to
        /// the caller.
        /// </summary>
        public static string MinutesArrivalTime { get { return "{Time} minutes"; } }
        public static string HoursArrivalTime { get { return "{Time} hours"; } }
        public static string Me { get { return "Me"; } }
        /// <summary>
        /// Message and title share the {Platform} token, so one replacement value fills both.
        /// </summary>
        public static string FacebookRequestMessage { get { return "I reached platform {Platform}! Can you go further?"; } }
        public static string FacebookRequestTitle { get { return "Platform {Platform}"; } }
    }
}
