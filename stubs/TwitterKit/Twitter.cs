// Stand-in for Twitter Kit for Unity (TwitterKit.Unity). Nobody can log in: LogIn answers failure,
// Session stays null, and Compose posts nothing and answers failure. Answers are delivered at once.
using System;

namespace TwitterKit.Unity
{
    public class ApiError
    {
        public string message;
    }

    public class AuthToken
    {
    }

    public class TwitterSession
    {
        public AuthToken authToken;
    }

    public class Twitter
    {
        /// <summary>Null: no session is ever opened here.</summary>
        public static TwitterSession Session { get; private set; }

        public static void Init()
        {
        }

        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            if (failureCallback != null)
                failureCallback(new ApiError { message = "Log in is not available" });
        }

        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags, Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (failureCallback != null)
                failureCallback(new ApiError { message = "Not logged in" });
        }
    }
}
