using System;
using System.Collections.Generic;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.SvgImporter
{
	/// <summary>
	/// Is this user allowed to import an SVG right now.
	/// Asks the social layer instead of holding its own count.
	/// </summary>
	public static class SvgImportPolicy
	{
		/// <summary>
		/// EditorPrefs key for the Unity-Editor-only "bypass the limit" switch.
		/// </summary>
		public const string SVG_IMPORT_IGNORE_LIMIT_EDITOR_PREF = "CyneRa.IgnoreSvgImportLimit";

		//	Holds the caller's callback while a server answer is being waited for.
		private static Action<SvgAllowanceAnswer, string> _pendingCheck;

		/// <summary>
		/// Whether the "ignore the import limit" switch is on.
		/// Always false in this build.
		/// </summary>
		internal static bool IsLimitIgnored
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Asks the server whether this user can import right now.
		/// The answer reaches the callback once <see cref="ApplyServerReply"/> is called.
		/// </summary>
		/// <remarks>
		/// When the limit is ignored, or there is no social layer to ask, the
		/// callback is answered straight away with no call.
		/// </remarks>
		public static void CheckWithServer(Action<SvgAllowanceAnswer, string> onAnswer)
		{
			// A null callback returns before anything is stored or sent, so no server request goes
			// out.
			if (onAnswer == null)
			{
				return;
			}

			// Checked before the social layer, so an ignored limit answers Allowed even with no
			// social layer.
			if (IsLimitIgnored)
			{
				onAnswer(SvgAllowanceAnswer.Allowed, null);
				return;
			}

			if (SocialManager.Instance == null || HandleSocialEvents.Instance == null)
			{
				Debug.Log("SVG import: there is no social layer to ask about the allowance");
				onAnswer(SvgAllowanceAnswer.Unavailable, null);
				return;
			}

			// Only one check is held at a time; a second call before the reply replaces the first
			// callback, and only the newer caller ever hears back.
			_pendingCheck = onAnswer;
			SocialManager.Instance.CheckSvgImportAllowed(HandleSocialEvents.Instance.gameObject);
		}

		/// <summary>
		/// Drops a waiting check without an answer, so no stale answer goes out later.
		/// </summary>
		internal static void AbandonPendingCheck()
		{
			_pendingCheck = null;
		}

		/// <summary>
		/// Puts the server's reply through to the callback that asked.
		/// Pass null when nothing came back at all.
		/// </summary>
		/// <remarks>
		/// Reads "result" and "allowed", and optionally "reason", "used" and "limit".
		/// A missing or false "result", or a missing "allowed", is passed on as
		/// not answered.
		/// </remarks>
		public static void ApplyServerReply(Dictionary<string, object> data)
		{
			// A null reply, a missing "result" or a "result" that does not parse as true all count
			// as Unavailable, not Blocked.
			if (data == null || !data.ContainsKey("result") || !ParseServerFlag(data["result"]))
			{
				Debug.Log("SVG import: the allowance check did not reach the server");
				Answer(SvgAllowanceAnswer.Unavailable, null);
				return;
			}

			if (!data.ContainsKey("allowed"))
			{
				Debug.Log("SVG import: the allowance reply had no 'allowed' field");
				Answer(SvgAllowanceAnswer.Unavailable, null);
				return;
			}

			bool allowed = ParseServerFlag(data["allowed"]);
			// A "reason" that is not text becomes null rather than failing.
			string reason = data.ContainsKey("reason") ? data["reason"] as string : null;
			string usage = "";
			// Usage is only logged when both counts parse; a negative limit is shown as unlimited,
			// e.g. used 3, limit -1 gives ", used 3 of unlimited".
			if (data.ContainsKey("used") && data.ContainsKey("limit") && TryParseServerCount(data["used"], out int used) && TryParseServerCount(data["limit"], out int limit))
			{
				usage = ", used " + used + " of " + (limit >= 0 ? limit.ToString() : "unlimited");
			}

			Debug.Log("SVG import: server says allowed " + allowed + usage + (string.IsNullOrEmpty(reason) ? "" : " - " + reason));
			Answer(allowed ? SvgAllowanceAnswer.Allowed : SvgAllowanceAnswer.Blocked, reason);
		}

		//	Hands an answer to whoever asked, once.
		private static void Answer(SvgAllowanceAnswer answer, string blockedReason)
		{
			// The callback is cleared before it is invoked, so a reply arriving twice, or a
			// callback that starts a new check, cannot answer the same caller again.
			Action<SvgAllowanceAnswer, string> pendingCheck = _pendingCheck;
			_pendingCheck = null;
			pendingCheck?.Invoke(answer, blockedReason);
		}

		//	The server can answer a count as a number or as text.
		private static bool TryParseServerCount(object value, out int count)
		{
			if (value is int)
			{
				count = (int)value;
				return true;
			}
			if (value is long)
			{
				// A long outside the int range wraps on the cast rather than failing.
				count = (int)(long)value;
				return true;
			}
			if (value is string numberText && !string.IsNullOrEmpty(numberText) && int.TryParse(numberText, out count))
			{
				return true;
			}
			count = 0;
			return false;
		}

		//	The server can answer 1 or 0 as a number or as true or false as text.
		private static bool ParseServerFlag(object value)
		{
			if (value is bool boolValue)
			{
				return boolValue;
			}
			if (value is long)
			{
				return (long)value != 0;
			}
			if (value is int)
			{
				return (int)value != 0;
			}
			// Text is tried as "true"/"false" first, then as a whole number, e.g. "1" gives true
			// and "0" false; anything else is false.
			if (value is string text && !string.IsNullOrEmpty(text))
			{
				if (bool.TryParse(text, out bool asBool))
				{
					return asBool;
				}
				if (int.TryParse(text, out int asInt))
				{
					return asInt != 0;
				}
			}
			// Any other type, null or unparsable text reads as false.
			return false;
		}
	}
}
