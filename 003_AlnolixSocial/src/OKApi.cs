/*
 * Starts a platform session from query parameters gathered by InitApiInfo. It checks the
 * application key, user id, session secret, session key and signature, then confirms the user
 * against JSON passed by the caller. InitApi must run on a SocialApiApiInfo already filled by
 * InitApiInfo. It moves apiInfo.state from 1 to 9, and on any failed check it stores a
 * SocialApiException, clears initApiParams and stops. appId, currentUser and appKey are set only
 * on success. The other members build links, parse user lists and forward requests through the
 * external-call delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alnolix.Social
{
	public class OKApi : JSApi
	{
		public OKApi(ExternalCallAction externalCall) : base(externalCall) { apiType = SocialApiTypes.OK; }

		public override IEnumerator InitApi(string appID, SocialApiApiInfo apiInfo, params string[] args)
		{
			apiInfo.state = 1;

			apiInfo.exception = null;
			sslModeEnabled = apiInfo.sslModeEnabled;
			paramList = new Dictionary<string, string> ();
			// Pairs are split on '&'; a piece without '=' yields a single part and is skipped by
			// the loop below.
			string[] paramArray = apiInfo.initApiParams["paramStr"].Split (new char[]{'&'});

			apiInfo.state = 2;
			yield return null;

			try
			{
				for (int i = 0; i < paramArray.Length; i++) 
				{
					// Text after the first '=' is concatenated without separators, so x=a=b stores
					// ab. A duplicate key makes Add throw, and the catch reports CantParseData.
					string[] parsdata = paramArray[i].Split (new char[]{'='});
					if (parsdata.Length > 1) 
					{
						string parsValue = "";
						for (int j = 1; j < parsdata.Length; j++) 
						{
							parsValue += parsdata [j];
						}
						paramList.Add (parsdata [0], parsValue);
					}    
				} 
				paramArray = null;
			} 
			catch(Exception ex) 
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"paramArray: " + paramArray + "\n" + ex.Message
				);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 3;
			yield return null;

			string paramAppKey;
			paramList.TryGetValue("application_key", out paramAppKey);
			// args[0] is the application key the caller expects. It is compared with the
			// application_key query value; a missing value leaves paramAppKey null.
			if (paramAppKey != args[0])
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.WrongAppID, 
						"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
						"\n[appPublicKey]: " + args[0] + 
						"\n[paramAppKey]: " + paramAppKey
						);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 4;
			string userID;
			paramList.TryGetValue("logged_user_id", out userID);
			// session_secret_key is kept as accessToken and session_key as sessionKey; both must
			// be non-empty, along with the user id.
			paramList.TryGetValue("session_secret_key", out accessToken);
			paramList.TryGetValue("session_key", out sessionKey);

			if(string.IsNullOrEmpty(userID))
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.EmptyUserID, 
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
					"\n[userID]: " + userID
				);
				apiInfo.ClearParams ();
				yield break;
			}

			if(string.IsNullOrEmpty(accessToken))
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.EmptyAccessToken, 
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
					"\n[accessToken]: " + accessToken
				);
				apiInfo.ClearParams ();
				yield break;
			}

			// A missing session key is reported with the same EmptyAccessToken type as a missing
			// secret, and the two are told apart only by the message.
			if(string.IsNullOrEmpty(sessionKey))
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.EmptyAccessToken, 
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
					"\n[sessionKey]: " + sessionKey
				);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 5;
			try 
			{
				// The indexer throws when auth_sig is absent, and the catch turns that into
				// CantParseData.
				authHash = paramList["auth_sig"];
			} 
			catch(Exception ex) 
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"[apiParams]: " + apiInfo.initApiParams["paramStr"] + 
					"\n[auth_sig]: null " +
					"\n" + ex.Message
				);
				apiInfo.ClearParams ();
				yield break;
			}

			apiInfo.state = 6;
			yield return null;

			if(args.Length < 2)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"[apiParams]: args.Length < 1"
				);
				apiInfo.ClearParams ();
				yield break;
			}
			var uc = new UsersCollection ();
			// args[1] is a single user object. Wrapping it in brackets makes a one-element
			// response list, so users[0] below is that user.
			yield return ParseUserInfo ("{\"response\": [" + args[1] + "] }", uc);
			apiInfo.state = 7;

			if(uc.exception != null)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.CantParseData, 
					"ParseUserInfo: {\"response\": [" + args[1] + "] }\n" + uc.exception.Message
				);
				apiInfo.ClearParams ();
				yield break;
			}

			var user = uc.users[0];
			apiInfo.state = 8;

			// The parsed profile must carry the same uid as logged_user_id from the query string.
			if(userID != user.ID)
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.WrongUserID, 
					"[userID]: " + userID + 
					"\n[uid]: " + user.ID + " - " + user.Name
				);
				apiInfo.ClearParams ();
				yield return null;
				yield break;
			}

			appId = appID;
			currentUser = user;
			appKey = args[0];
			apiInfo.state = 9;
		}

		public override string GetPrefixedId (string id)
		{
			return "OK" + id;
		}

		public override bool CheckIdPrefix (string prefixedID)
		{
			return prefixedID.StartsWith ("OK");
		}

		public override string GetAppLink ()
		{
			return (sslModeEnabled ? "https" : "http") + "://ok.ru/game/" + appId;
		}

		public override string GetUserLink (UserInfo user)
		{
			// The profile address is built from user.ID because this file's parser never fills
			// Link.
			return (sslModeEnabled ? "https" : "http") + "://ok.ru/profile/" + user.ID;
		}

		// Load

		public override void LoadUserInfo(string extraData, params string[] users)
		{
			// User ids are sent as one comma-separated string, so a, b and c become a,b,c.
			ExternalCall.Invoke(ExternalCallTypes.UserInfo, string.Join(",", users), extraData);
		}

		public override void LoadFriendsInfo(string userId, int offset, int count)
		{
			ExternalCall.Invoke(ExternalCallTypes.FriendsInfo, userId, offset, count);
		}

		// Helper

		public string GetJsonField(JSONObject jObj, string name, string defValue)
		{
			return jObj.HasField (name) ? jObj[name].str : defValue;
		}

		public override IEnumerator ParseUserInfo (string data, UsersCollection result)
		{
			JSONObject jObj;
			try
			{
				jObj = new JSONObject (data);
			}
			catch(Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			yield return null;
			yield return null;

			int len = 0;
			int inAppLen = 0;

			List<JSONObject> users;
			try
			{
				users = jObj["response"].list;
				len = users.Count;
				// Top-level inAppLen, offset and count default to 0 when absent. int.Parse throws
				// on non-numeric text, which ends parsing with result.exception set.
				inAppLen = int.Parse(GetJsonField(jObj, "inAppLen", "0"));
				result.offset = int.Parse(GetJsonField(jObj, "offset", "0"));
				result.count = int.Parse(GetJsonField(jObj, "count", "0"));
				result.users = new UserInfo[len];
			}
			catch(Exception ex)
			{
				result.exception = ex;
				yield break;
			}

			for (int i = 0; i < len; ++i) 
			{
				try
				{
					JSONObject jUser = users[i];
					
					string uid = GetJsonField(jUser, "uid", "");
					string name = GetJsonField(jUser, "first_name", "") + " " + GetJsonField(jUser, "last_name", "");
					// A missing gender defaults to "male". Only the exact value "male" maps to
					// Male; anything else maps to Female.
					string gender = GetJsonField(jUser, "gender", "male");

					// InApp marks the first inAppLen users across pages: with offset 20 and
					// inAppLen 21, entry 0 is true and entry 1 is false. Names longer than 30
					// characters are cut.
					result.users[i] = new UserInfo() {
						ID = uid,
						Name = name.Substring(0, Math.Min(name.Length, 30)),
						Gender = gender == "male" ? UserGender.Male : UserGender.Female,
						Ava = GetJsonField(jUser, "pic_3", ""),
						InApp = i + result.offset < inAppLen
					};
				}
				catch(Exception ex)
				{
					result.exception = ex;
					yield break;
				}
				// Yields after entries 0, 25, 50 and so on, spreading long lists across steps.
				if (i % 25 == 0) yield return null;
			}
		}

		public override void ShowPurchaseBox(params object[] args)
		{
			ExternalCall.Invoke (ExternalCallTypes.PurchaseBox, args);
		}

		public override void InviteUsersInApp(string textMsg, string[] users)
		{
			ExternalCall.Invoke(ExternalCallTypes.InviteInApp, textMsg, string.Join(",", users));
		}
	}
}
