/*
 * Runs the social network layer without a host page. JSApi.InitApiInfo classifies a launch from
 * its URL and referrer, and then each network's SocialApi reads its launch query and arguments in
 * InitApi. Query, Args, Page and AppId together describe one consistent launch for each network
 * label. Init puts them together and can replace a substring in both the query and the arguments,
 * which breaks one check at a time. Progress is read from info.state and info.exception after
 * Coroutine.Run finishes each coroutine. Calls meant for the host page are recorded in calls
 * through the ExternalCallAction each API is built with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnolix.Social;
using Examples;
using Xunit;

namespace Tests.Social
{
    public class SocialApiTests
    {
        /// <summary>
        /// The VK profile has a numeric id and a numeric sex. It travels URL-escaped inside the
        /// query's api_result, not in Args.
        /// </summary>
        private const string VkProfile = "{\"response\":[{\"id\":42,\"first_name\":\"Ivan\",\"last_name\":\"Petrov\",\"sex\":2}]}";
        /// <summary>
        /// The OK profile uses uid with a gender word, and is passed in Args after the application
        /// key.
        /// </summary>
        private const string OkProfile = "{\"uid\":\"7\",\"first_name\":\"Olga\",\"last_name\":\"K\",\"gender\":\"female\"}";
        /// <summary>
        /// The ML profile is an array with sex as a string, and its link is what GetUserLink turns
        /// into a URL.
        /// </summary>
        private const string MlProfile = "[{\"uid\":\"99\",\"first_name\":\"Maria\",\"last_name\":\"S\",\"sex\":\"1\",\"link\":\"my.mail.ru/mail/maria/\"}]";

        /// <summary>
        /// xUnit builds a new instance for each test, so this list only holds calls made by the
        /// current test.
        /// </summary>
        private readonly List<(SocialApi.ExternalCallTypes type, object[] args)> calls = new List<(SocialApi.ExternalCallTypes, object[])>();

        private static string Query(string network)
        {
            switch (network)
            {
                // EscapeDataString keeps the JSON's quotes and braces from breaking the query's &
                // and = splitting.
                case "VK": return "api_id=51&viewer_id=42&access_token=vk-token&auth_key=vk-auth&api_result=" + Uri.EscapeDataString(VkProfile);
                case "OK": return "application_key=OKKEY&logged_user_id=7&session_secret_key=ok-secret&session_key=ok-session&auth_sig=ok-sig";
                default: return "app_id=53&vid=99&session_key=ml-session&sig=ml-sig";
            }
        }

        private static string[] Args(string network)
        {
            // VK gets no arguments; its profile arrives in the query instead.
            return network == "OK" ? new[] { "OKKEY", OkProfile } : network == "ML" ? new[] { MlProfile } : new string[0];
        }

        private static string Page(string network)
        {
            // Page hosts have no scheme; Init adds the scheme it was given, so the referrer and
            // the launch URL always share it.
            return network == "VK" ? "vk.com/app51" : network == "OK" ? "ok.ru/game/52" : "my.mail.ru/apps/53";
        }

        private static string AppId(string network)
        {
            // OK's query has no numeric id, so its wrong-app row changes application_key instead.
            return network == "VK" ? "51" : network == "OK" ? "52" : "53";
        }

        private static SocialApi.SocialApiApiInfo Launch(string href, string pageRef)
        {
            var info = new SocialApi.SocialApiApiInfo();
            Coroutine.Run(JSApi.InitApiInfo(href, pageRef, info));
            return info;
        }

        private SocialApi Api(string network)
        {
            SocialApi.ExternalCallAction call = (type, args) => calls.Add((type, args));
            // The cast gives the conditional one common type, because VKApi, OKApi and MailRuApi
            // differ.
            return network == "VK" ? new VKApi(call) : network == "OK" ? (SocialApi)new OKApi(call) : new MailRuApi(call);
        }

        /// <summary>
        /// Launches the network's page with its query, each text's `spoil` replaced by `with`, and runs InitApi.
        /// </summary>
        private SocialApi Init(string network, out SocialApi.SocialApiApiInfo info, string scheme = "https", string spoil = null, string with = null)
        {
            // With no spoil the text passes through unchanged; otherwise Replace changes every
            // occurrence.
            Func<string, string> spoilt = text => spoil == null ? text : text.Replace(spoil, with);
            info = Launch(scheme + "://game.example/?" + spoilt(Query(network)), scheme + "://" + Page(network));
            var api = Api(network);
            // Classification must match the chosen network before InitApi runs, or the later
            // asserts would test a mismatched launch.
            Assert.Equal(api.ApiType, info.apiType);
            // The spoil is applied to the arguments too, so a profile text in the arguments can be
            // broken in the same way as a query value.
            Coroutine.Run(api.InitApi(AppId(network), info, Args(network).Select(spoilt).ToArray()));
            return api;
        }

        [Theory]
        [InlineData("https://g.example/?a=1", "https://vk.com/app51", SocialApi.SocialApiTypes.VK, true)]
        [InlineData("http://g.example/?a=1", "http://m.vk.com/app51", SocialApi.SocialApiTypes.VK, false)]
        [InlineData("https://g.example/?a=1", "https://ok.ru/game/52", SocialApi.SocialApiTypes.OK, true)]
        [InlineData("HTTP://g.example/?a=1", "https://www.ok.ru/game/52", SocialApi.SocialApiTypes.OK, false)]
        [InlineData("https://g.example/?a=1", "https://mail.ru/apps/53", SocialApi.SocialApiTypes.ML, true)]
        [InlineData("http://g.example/?a=1", "http://my.mail.ru/apps/53", SocialApi.SocialApiTypes.ML, false)]
        public void InitApiInfo_ClassifiesTheLaunchPage(string href, string pageRef, SocialApi.SocialApiTypes type, bool ssl)
        {
            var info = Launch(href, pageRef);
            Assert.Null(info.exception);
            Assert.Equal(4, info.state);
            Assert.Equal(type, info.apiType);
            // SSL follows the launch URL: the row with an upper-case HTTP launch and an https
            // referrer expects false.
            Assert.Equal(ssl, info.sslModeEnabled);
        }

        [Theory]
        [InlineData("https://g.example/?a=1", "https://g.example/?a=1", 1, "Page Referrer 1")]
        [InlineData("file:///g/index.html?a=1", "https://vk.com/app51", 1, "Page Referrer 2")]
        [InlineData("https://g.example/index.html", "https://vk.com/app51", 2, "Page Referrer 3")]
        public void InitApiInfo_RefusesABadLaunch(string href, string pageRef, int state, string error)
        {
            var info = Launch(href, pageRef);
            Assert.Equal(state, info.state);
            Assert.Equal(SocialApi.SocialApiErrorType.IFrameError, Assert.IsType<SocialApi.SocialApiException>(info.exception).ErrorType);
            Assert.EndsWith(error, info.exception.Message);
        }

        [Theory]
        [InlineData("VK", "42", "Ivan Petrov", SocialApi.UserGender.Male, "vk-token", "vk-auth")]
        [InlineData("OK", "7", "Olga K", SocialApi.UserGender.Female, "ok-secret", "ok-sig")]
        [InlineData("ML", "99", "Maria S", SocialApi.UserGender.Female, "ml-session", "ml-sig")]
        public void InitApi_ReachesState9WithTheLaunchUser(string network, string id, string name, SocialApi.UserGender gender, string token, string hash)
        {
            var api = Init(network, out var info);
            Assert.Null(info.exception);
            // State 9 is a complete init. The user comes from the profile, the token from vk
            // access_token, OK session_secret_key or ML session_key, and the hash from auth_key,
            // auth_sig or sig.
            Assert.Equal(9, info.state);
            Assert.Equal(id, api.CurrentUser.ID);
            Assert.Equal(name, api.CurrentUser.Name);
            Assert.Equal(gender, api.CurrentUser.Gender);
            Assert.Equal(AppId(network), api.AppId);
            Assert.Equal(token, api.AccessToken);
            Assert.Equal(hash, api.AuthHash);
            if (network == "OK")
            {
                Assert.Equal("ok-session", api.SessionKey);
                Assert.Equal("OKKEY", api.AppKey);
            }
        }

        [Theory]
        [InlineData("VK", "api_id=51", "api_id=50", SocialApi.SocialApiErrorType.WrongAppID, 3)]
        [InlineData("VK", "viewer_id=42", "viewer_id=", SocialApi.SocialApiErrorType.EmptyUserID, 4)]
        [InlineData("VK", "access_token=vk-token", "access_token=", SocialApi.SocialApiErrorType.EmptyAccessToken, 4)]
        [InlineData("VK", "auth_key=", "auth_kex=", SocialApi.SocialApiErrorType.CantParseData, 5)]
        [InlineData("VK", "viewer_id=42", "viewer_id=43", SocialApi.SocialApiErrorType.WrongUserID, 8)]
        [InlineData("VK", "%7B%22id%22%3A42%2C%22first_name%22%3A%22Ivan%22%2C%22last_name%22%3A%22Petrov%22%2C%22sex%22%3A2%7D", "", SocialApi.SocialApiErrorType.CantParseData, 7)]
        [InlineData("OK", "application_key=OKKEY", "application_key=OTHER", SocialApi.SocialApiErrorType.WrongAppID, 3)]
        [InlineData("OK", "logged_user_id=7", "logged_user_id=", SocialApi.SocialApiErrorType.EmptyUserID, 4)]
        [InlineData("OK", "session_secret_key=ok-secret", "session_secret_key=", SocialApi.SocialApiErrorType.EmptyAccessToken, 4)]
        [InlineData("OK", "session_key=ok-session", "session_key=", SocialApi.SocialApiErrorType.EmptyAccessToken, 4)]
        [InlineData("OK", "{\"uid\"", "{uid", SocialApi.SocialApiErrorType.CantParseData, 7)]
        [InlineData("OK", "logged_user_id=7", "logged_user_id=8", SocialApi.SocialApiErrorType.WrongUserID, 8)]
        [InlineData("ML", "app_id=53", "app_id=", SocialApi.SocialApiErrorType.WrongAppID, 3)]
        [InlineData("ML", "vid=99", "vid=", SocialApi.SocialApiErrorType.EmptyUserID, 4)]
        [InlineData("ML", "session_key=ml-session", "session_key=", SocialApi.SocialApiErrorType.EmptyAccessToken, 4)]
        [InlineData("ML", "vid=99", "vid=99&vid=99", SocialApi.SocialApiErrorType.CantParseData, 2)]
        [InlineData("ML", "vid=99", "vid=98", SocialApi.SocialApiErrorType.WrongUserID, 8)]
        [InlineData("ML", MlProfile, "[]", SocialApi.SocialApiErrorType.CantParseData, 7)]
        public void InitApi_ReportsEachFailure(string network, string spoil, string with, SocialApi.SocialApiErrorType error, int state)
        {
            // The failing state shows how far init got: 3 is the app id, 4 is an empty user or
            // token, 5 is a missing auth_key, 2 is a key given twice, 7 is an unreadable or empty
            // profile, and 8 is a launch user that differs from the profile's id.
            var api = Init(network, out var info, spoil: spoil, with: with);
            Assert.Equal(error, Assert.IsType<SocialApi.SocialApiException>(info.exception).ErrorType);
            Assert.Equal(state, info.state);
            Assert.Null(api.CurrentUser);
            // After any failure there is no user and AppId stays empty.
            Assert.Equal("", api.AppId);
        }

        [Theory]
        [InlineData("VK")]
        [InlineData("OK")]
        [InlineData("ML")]
        public void ParseUserInfo_ReadsUsersPagingAndInApp(string network)
        {
            // one answer that carries every network's field names
            var data = "{\"response\":[" +
                "{\"id\":1,\"uid\":\"1\",\"first_name\":\"A\",\"last_name\":\"B\",\"sex\":\"1\",\"gender\":\"female\"}," +
                "{\"uid\":\"2\",\"first_name\":\"C\",\"last_name\":\"D\",\"sex\":\"0\",\"gender\":\"male\"}," +
                "{\"uid\":\"3\",\"first_name\":\"Evangelina-Maximiliana\",\"last_name\":\"Konstantinopolskaya\"}]," +
                "\"offset\":\"10\",\"count\":\"50\",\"inAppLen\":\"12\"}";
            var result = new SocialApi.UsersCollection();
            // The same answer is given to every network, and each must read its own field names
            // from it.
            Coroutine.Run(Api(network).ParseUserInfo(data, result));

            Assert.Null(result.exception);
            Assert.Equal(10, result.offset);
            Assert.Equal(50, result.count);
            Assert.Equal(new[] { "1", "2", "3" }, result.users.Select(user => user.ID));
            // The third user has neither sex nor gender, and is expected to be Male.
            Assert.Equal(new[] { SocialApi.UserGender.Female, SocialApi.UserGender.Male, SocialApi.UserGender.Male }, result.users.Select(user => user.Gender));
            Assert.Equal(new[] { true, true, false }, result.users.Select(user => user.InApp));
            Assert.Equal("A B", result.users[0].Name);
            // Names are cut to 30 characters: the 22-letter first name plus the space plus the
            // first 7 letters of the surname.
            Assert.Equal("Evangelina-Maximiliana Konstan", result.users[2].Name);

            // Text that is not JSON and an object without "response" must both set an exception.
            foreach (var bad in new[] { "not json", "{\"users\":[]}" })
            {
                var failed = new SocialApi.UsersCollection();
                Coroutine.Run(Api(network).ParseUserInfo(bad, failed));
                Assert.NotNull(failed.exception);
            }
        }

        [Fact]
        public void ParamList_GetPrintAndClear()
        {
            var api = Init("OK", out var info);
            // The parameter list is filled from the launch query during InitApi; keys the query
            // lacks give null.
            Assert.Equal("7", api.GetParam("logged_user_id"));
            Assert.Null(api.GetParam("viewer_id"));
            // Each pair is printed as key=value followed by a comma and a newline; an empty list
            // prints "null".
            Assert.Contains("logged_user_id=7,\n", api.PrintParamList());

            api.ClearParamList();
            Assert.Null(api.GetParam("logged_user_id"));
            Assert.Equal("null", api.PrintParamList());
        }

        [Theory]
        [InlineData("VK")]
        [InlineData("OK")]
        [InlineData("ML")]
        public void PrefixedId_IsCheckedByItsOwnNetworkOnly(string network)
        {
            // The prefix is the network label put before the id, and only that network's API
            // accepts it.
            var id = Api(network).GetPrefixedId("5");
            Assert.Equal(network + "5", id);
            foreach (var other in new[] { "VK", "OK", "ML" })
                Assert.Equal(other == network, Api(other).CheckIdPrefix(id));
        }

        [Theory]
        [InlineData("VK", "https", "https://vk.com/app51", "https://vk.com/id42")]
        [InlineData("VK", "http", "http://vk.com/app51", "http://vk.com/id42")]
        [InlineData("OK", "https", "https://ok.ru/game/52", "https://ok.ru/profile/7")]
        [InlineData("OK", "http", "http://ok.ru/game/52", "http://ok.ru/profile/7")]
        [InlineData("ML", "https", "https://my.mail.ru/apps/53", "https://my.mail.ru/mail/maria/")]
        [InlineData("ML", "http", "http://my.mail.ru/apps/53", "http://my.mail.ru/mail/maria/")]
        public void Links_FollowTheLaunchScheme(string network, string scheme, string appLink, string userLink)
        {
            // The scheme is passed in Init's third position and is applied to both the launch and
            // the referrer. VK builds the user link as id plus ID, OK builds profile/ID, and ML
            // puts the scheme before the profile's link field.
            var api = Init(network, out var info, scheme);
            Assert.Equal(appLink, api.GetAppLink());
            Assert.Equal(userLink, api.GetUserLink(api.CurrentUser));
        }

        [Theory]
        [InlineData("VK", "100,101")]
        [InlineData("OK", "Play|100,101")]
        [InlineData("ML", "Play|100,101")]
        public void HostPageCalls_ReachTheExternalCall(string network, string invite)
        {
            // No InitApi is needed here: each request goes straight to the ExternalCallAction.
            var api = Api(network);
            api.LoadUserInfo("extra", "1", "2");
            api.LoadFriendsInfo("1", 25, 50);
            api.ShowPurchaseBox("coins", 3);
            api.InviteUsersInApp("Play", new[] { "100", "101" });

            Assert.Equal(new[] { SocialApi.ExternalCallTypes.UserInfo, SocialApi.ExternalCallTypes.FriendsInfo,
                SocialApi.ExternalCallTypes.PurchaseBox, SocialApi.ExternalCallTypes.InviteInApp }, calls.Select(call => call.type));
            // LoadUserInfo joins the ids with commas and moves its first argument to the end.
            Assert.Equal(new object[] { "1,2", "extra" }, calls[0].args);
            Assert.Equal(new object[] { "1", 25, 50 }, calls[1].args);
            Assert.Equal(new object[] { "coins", 3 }, calls[2].args);
            // Arguments are joined with "|" only for this comparison: VK sends just the
            // comma-joined ids, while OK and ML also send the invite text.
            Assert.Equal(invite, string.Join("|", calls[3].args));
        }
    }
}
