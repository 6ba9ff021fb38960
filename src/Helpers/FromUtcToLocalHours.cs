namespace beldato.Helpers
{
    public class FromUtcToLocalHours
    {
        /// <summary>
        /// Fixed one-hour offset; no date or time zone is consulted.
        /// </summary>
        public static int ReturnCentralEuropeLocalHours()
        {
            return 1;
        }
    }
}
