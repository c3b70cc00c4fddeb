/*
 * Checks the hosting page's address and referrer before a platform API starts, and records the
 * result in a shared SocialApiApiInfo. InitApiInfo runs as an enumerator. It reports progress
 * through apiInfo.state, and on a failed check it sets apiInfo.exception and stops. Otherwise it
 * leaves the scheme flag, the detected api type and the query-string parameters for a subclass's
 * InitApi to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alnolix.Social
{
	public abstract class JSApi : SocialApi
	{
		public JSApi (ExternalCallAction externalCall) : base(externalCall) { }

		public static IEnumerator InitApiInfo(string hrefString, string pageRef, SocialApiApiInfo apiInfo)
		{
			apiInfo.state = 1;
			// An address equal to its referrer is rejected before any field except state is set.
			if (pageRef == hrefString)
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.IFrameError,
						"[hrefString]: " + hrefString + 
						"\n[pageRef]: " + pageRef + 
						"\n[Error]: Page Referrer 1"
					);
				yield break;
			}

			if (hrefString.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
			}
			else if (hrefString.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				apiInfo.sslModeEnabled = true;
			}
			else
			{
				apiInfo.exception = new SocialApiException (
					SocialApiErrorType.IFrameError, 
					"[hrefString]: " + hrefString + 
					"\n[pageRef]: " + pageRef + 
					"\n[Error]: Page Referrer 2"
				);
				yield break;
			}

			apiInfo.state = 2;
			yield return null;

			pageRef = new Regex("^(http){1}s*://").Replace(pageRef, "");

			int paramIndex = hrefString.IndexOf ('?');
			if (paramIndex < 0)
			{
				apiInfo.exception = new SocialApiException(
					SocialApiErrorType.IFrameError,
					"[hrefString]: " + hrefString + 
					"\n[pageRef]: " + pageRef + 
					"\n[Error]: Page Referrer 3"
				);
				yield break;
			}

			// For an address of the form host/page?a=1&b=2, paramStr becomes a=1&b=2; only the
			// first '?' splits it.
			Dictionary<string, string> initApiParams = new Dictionary<string, string> {
				{ "pageRef", pageRef }, 
				{ "paramStr", hrefString.Substring(paramIndex + 1) }
			};

			yield return null;

			Match match = Regex.Match (pageRef, @"^((((.*\.{1}vk.com)|(vk.com))/{1})|(((.*\.{1}ok.ru)|(ok.ru))/{1})|(((.*\.{1}mail.ru)|(mail.ru))/{1}))");
			// When none of the three host patterns matches, apiInfo.apiType keeps whatever value
			// it already had.
			if (match.Success)
			{
				if (match.Value.EndsWith("vk.com/"))
					apiInfo.apiType = SocialApiTypes.VK;
				else if (match.Value.EndsWith("ok.ru/"))
					apiInfo.apiType = SocialApiTypes.OK;
				else if (match.Value.EndsWith("mail.ru/"))
					apiInfo.apiType = SocialApiTypes.ML;
			}
			
			apiInfo.state = 3;
			if (initApiParams == null)
			{
				apiInfo.exception = new SocialApiException (
						SocialApiErrorType.IFrameError,
						"[hrefString]: " + hrefString + 
						"\n[pageRef]: " + pageRef + 
						"\n[Error]: Unknown Api"
					);
			}
			apiInfo.initApiParams = initApiParams;
			apiInfo.state = 4;
			yield break;
		}
	}
}
