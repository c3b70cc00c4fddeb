namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Common types used on multiple levels of the API.
    /// </summary>
    public class CommonTypesUtil
    {
        /// <summary>
        /// Status Success utility method to determine success of operations.
        /// </summary>
        public static bool StatusIsSuccess(ResponseStatus status)
        {
            // Only statuses whose value is above zero count as success. Zero and negative values
            // count as failure.
            return status > 0;
        }
    }
}
