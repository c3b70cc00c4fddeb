/*
 * Provides the shared base for platform APIs. It declares the enums and data classes passed
 * between them, the session fields that InitApi fills with read-only properties over them, the
 * exception type for init failures, and the delegate through which requests leave the program. A
 * subclass's InitApi fills paramList and the session fields; GetParam, PrintParamList and
 * ClearParamList then read or drop that parameter map.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alnolix.Social
{
	public abstract class SocialApi
	{
		public enum SocialApiTypes
		{
			VK        = 1,
			OK        = 2,
			ML        = 3,
			FB        = 4,
			DR        = 5,
			IOS       = 6,
			MAC       = 7,
			WINM      = 8,
			WIN       = 9,
			EditorReq = 245,
			Editor    = 246,
			Admin     = 247
		}
		public enum SocialApiErrorType
		{
			IFrameError = 0,
			WrongAppID,
			EmptyUserID,
			WrongUserID,
			EmptyAccessToken,
			CantParseData
		}
		public enum ExternalCallTypes
		{
			Debug = 0,
			UserInfo,
			FriendsInfo,
			PurchaseBox,
			InviteInApp
		}

		public enum UserGender
		{
			Male = 0,
			Female
		}

		public class UserInfo
		{
			public string ID;
			public string Name;
			public UserGender Gender;
			public string Ava;
			public string Link;
			public bool InApp;
		}

		/// <summary>
		/// ParseUserInfo fills this object. When exception is set, users may be unset or only
		/// partly filled, depending on where parsing stopped.
		/// </summary>
		public class UsersCollection
		{
			public UserInfo[] users;
			public int offset;
			public int count;
			public Exception exception;
		}

		public bool SslModeEnabled { get { return sslModeEnabled; } }
		public string AppId { get { return appId; } }
		public string AppKey { get { return appKey; } }
		public string AccessToken { get { return accessToken; } }
		public string AuthHash { get { return authHash; } }
		public string SessionKey { get { return sessionKey; } }
		public UserInfo CurrentUser { get { return currentUser; } }

		public SocialApiTypes ApiType { get { return apiType; } }

		protected bool isLogin = false;
		protected bool sslModeEnabled = false;
		protected string appId = "";
		protected string appKey = "";
		protected string accessToken = "";
		protected string authHash = "";
		protected string sessionKey = "";

		protected Dictionary<string, string> paramList;
		protected UserInfo currentUser;
		protected SocialApiTypes apiType;

		/// <summary>
		/// Carries state from InitApiInfo to InitApi. The first sets sslModeEnabled, apiType and
		/// initApiParams; the second reads them and reports progress through state and failure
		/// through exception.
		/// </summary>
		public class SocialApiApiInfo
		{
			public SocialApiTypes apiType;
			public bool sslModeEnabled;

			internal Dictionary<string, string> initApiParams;
			/// <summary>
			/// Call this only while initApiParams is set, since Clear runs on it before it is
			/// nulled.
			/// </summary>
			internal void ClearParams() 
			{
				initApiParams.Clear();
				initApiParams = null;
			}

			public Exception exception;
			public int state;
		}

		/// <summary>
		/// Each request is a call type plus arguments; LoadFriendsInfo, for example, passes the
		/// user id, offset and count.
		/// </summary>
		public delegate void ExternalCallAction(ExternalCallTypes callType, params object[] args);
		protected ExternalCallAction ExternalCall;

		public SocialApi (ExternalCallAction externalCall)
		{
			ExternalCall = externalCall;
		}

		public class SocialApiException : Exception
		{
			private SocialApiErrorType errorType;
			public SocialApiErrorType ErrorType { get { return errorType; } }

			public SocialApiException (SocialApiErrorType errorType, string message) : base(message)
			{
				this.errorType = errorType;
			}

			public override string ToString()
			{
				// Produces text such as [SocialApiException : WrongAppID], then a newline, then
				// the message.
				return "[SocialApiException : " + ErrorType + "]" + "\n" + this.Message;
			}
		}

		public abstract IEnumerator InitApi(string AppID, SocialApiApiInfo apiInfo, params string[] args);

		public abstract void LoadUserInfo(string extraData, params string[] users);

		public abstract IEnumerator ParseUserInfo (string data, UsersCollection result);

		public abstract void LoadFriendsInfo(string userId, int offset, int count);

		public abstract void ShowPurchaseBox(params object[] args);

		public abstract void InviteUsersInApp(string textMsg, string[] users);
			
		/// <summary>
		/// Returns null both for a missing key and when no parameter map exists, that is, before
		/// InitApi or after ClearParamList.
		/// </summary>
		public string GetParam(string paramName)
		{
			string result = null;
			if (paramList != null)
			{
				paramList.TryGetValue(paramName, out result);
			}
			return result;
		}

		public string PrintParamList()
		{
            if (paramList != null)
            {
                var res = "{ ";
                foreach (var v in paramList)
                {
                    // Each pair is written as key=value followed by a comma and a newline, so a
                    // single pair a=1 prints as "{ a=1," then a newline, then " }".
                    res += v.Key + "=" + v.Value + ",\n";
                }
                return res + " }";
            }
            return "null";
		}

		public void ClearParamList()
		{
			paramList = null;
		}

		public abstract string GetPrefixedId(string id);

		public abstract bool CheckIdPrefix(string prefixedID);

		public abstract string GetAppLink();

		public abstract string GetUserLink(UserInfo user);
	}
}
