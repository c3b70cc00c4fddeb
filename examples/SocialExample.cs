/*
 * Runs five launches through the social layer and prints what each one yields: well-formed launch
 * pages for VK, OK and Mail.ru, a VK page lacking access_token, auth_key and api_result, and a
 * local file address. Launch first has JSApi.InitApiInfo fill a SocialApiApiInfo from the page
 * address and referrer, and stops if that left an exception. Otherwise it builds the API that
 * matches info.apiType and runs its InitApi coroutine with the app id and any extra arguments. It
 * then prints the user and links, and calls the load, purchase and invite methods.
 */
using System;
using System.Linq;
using Alnolix.Social;

namespace Examples
{
    /// <summary>
    /// For each network: a launch page and its referrer are classified, the network's API is initialised from
    /// the launch query, and its calls to the host page go through the ExternalCall handed in (here: printed).
    /// </summary>
    internal static class SocialExample
    {
        public static void Run()
        {
            // api_result carries a JSON user record, escaped with Uri.EscapeDataString so its
            // braces, quotes and commas survive inside the query string.
            Launch("https://game.example/vk/?api_id=51&viewer_id=42&access_token=vk-token&auth_key=vk-auth&api_result=" +
                Uri.EscapeDataString("{\"response\":[{\"id\":42,\"first_name\":\"Ivan\",\"last_name\":\"Petrov\",\"sex\":2}]}"),
                "https://vk.com/app51", "51");
            // OK takes two extra arguments: the application key, equal to application_key in the
            // query, and a JSON user record. Both addresses here are plain http, unlike the other
            // launches.
            Launch("http://game.example/ok/?application_key=OKKEY&logged_user_id=7&session_secret_key=ok-secret&session_key=ok-session&auth_sig=ok-sig",
                "http://ok.ru/game/52", "52", "OKKEY", "{\"uid\":\"7\",\"first_name\":\"Olga\",\"last_name\":\"K\",\"gender\":\"female\"}");
            // Mail.ru's extra argument is a JSON array that holds one user record.
            Launch("https://game.example/ml/?app_id=53&vid=99&session_key=ml-session&sig=ml-sig",
                "https://my.mail.ru/apps/53", "53", "[{\"uid\":\"99\",\"first_name\":\"Maria\",\"last_name\":\"S\",\"sex\":\"1\",\"link\":\"my.mail.ru/mail/maria/\"}]");
            // The same VK launch without access_token, auth_key and api_result, to show how a
            // launch missing them is handled.
            Launch("https://game.example/vk/?api_id=51&viewer_id=42", "https://vk.com/app51", "51");
            // A local file address paired with a VK referrer, which is not a hosted launch page.
            Launch("file:///game/index.html", "https://vk.com/app51", "51");
        }

        /// <summary>
        /// args goes to InitApi unchanged: VK gets none here, OK gets a key and a user record, and
        /// Mail.ru gets a user list.
        /// </summary>
        private static void Launch(string href, string pageRef, string appId, params string[] args)
        {
            Console.WriteLine(href + "\n  referrer " + pageRef);
            var info = new SocialApi.SocialApiApiInfo();
            Coroutine.Run(JSApi.InitApiInfo(href, pageRef, info));
            if (info.exception != null)
            {
                // Only the last line of the exception message is printed, since Split('\n').Last()
                // drops every earlier line.
                Console.WriteLine("  launch page refused at state " + info.state + ": " + info.exception.Message.Split('\n').Last());
                return;
            }
            SocialApi.ExternalCallAction externalCall = (type, callArgs) => Console.WriteLine("  ExternalCall " + type + "(" + string.Join(", ", callArgs) + ")");
            // The cast on OKApi gives the inner conditional a common type. Any apiType other than
            // VK or OK falls through to MailRuApi.
            SocialApi api = info.apiType == SocialApi.SocialApiTypes.VK ? new VKApi(externalCall)
                : info.apiType == SocialApi.SocialApiTypes.OK ? (SocialApi)new OKApi(externalCall) : new MailRuApi(externalCall);
            Coroutine.Run(api.InitApi(appId, info, args));
            Console.WriteLine("  " + api.ApiType + (info.sslModeEnabled ? " over https" : " over http") + ", state " + info.state);
            if (info.exception != null)
            {
                // The cast expects InitApi to store a SocialApiException. An exception of another
                // type would throw InvalidCastException here.
                Console.WriteLine("  " + ((SocialApi.SocialApiException)info.exception).ErrorType);
                return;
            }
            var user = api.CurrentUser;
            Console.WriteLine("  user " + api.GetPrefixedId(user.ID) + " " + user.Name + " (" + user.Gender + "), token " + api.AccessToken + ", hash " + api.AuthHash);
            Console.WriteLine("  app " + api.GetAppLink() + ", user page " + api.GetUserLink(user));
            // Nothing is read back from these four calls, so their effect shows only in the
            // ExternalCall lines they print.
            api.LoadUserInfo("profile", user.ID, "100");
            api.LoadFriendsInfo(user.ID, 0, 50);
            api.ShowPurchaseBox("coins_100", 1);
            api.InviteUsersInApp("Play with me", new[] { "100", "101" });
        }
    }
}
