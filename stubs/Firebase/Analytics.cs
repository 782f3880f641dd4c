// Local stand-in for the Firebase SDK (not Google's code): replaces Firebase.Analytics. Nothing
// is sent anywhere: each call is printed ("[Analytics] ...") and kept in memory in
// FirebaseAnalytics.Recorded (not Firebase's) for tests to read. No files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Firebase.Analytics
{
	public class Parameter
	{
		/// <summary>Not Firebase's accessors: what the game passed.</summary>
		public string Name { get; private set; }
		public object Value { get; private set; }

		public Parameter (string name, string value) { Name = name; Value = value; }
		public Parameter (string name, long value) { Name = name; Value = value; }
		public Parameter (string name, double value) { Name = name; Value = value; }

		public override string ToString () {
			return Name + "=" + Convert.ToString (Value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>Not Firebase's: one recorded call. Kind is "event", "user_property", "user_id",
	/// "screen" or "collection"; Name is the event / property / screen name, the user id, or
	/// "enabled"/"disabled"; Parameters holds event parameters, a property's {"value"} or a
	/// screen's {"class"}.</summary>
	public sealed class AnalyticsRecord
	{
		public string Kind, Name;
		public Dictionary<string, object> Parameters = new Dictionary<string, object> ();

		public override string ToString () {
			return Kind + " " + Name + (Parameters.Count == 0 ? "" : " "
				+ string.Join (", ", Parameters.Select (p => p.Key + "=" + Convert.ToString (p.Value, CultureInfo.InvariantCulture))));
		}
	}

	public static class FirebaseAnalytics
	{
		public const string EventPostScore = "post_score";
		public const string ParameterLevel = "level";
		public const string ParameterCharacter = "character";
		public const string ParameterScore = "score";

		/// <summary>Not Firebase's (test hook): every call recorded while collection is enabled.</summary>
		public static readonly List<AnalyticsRecord> Recorded = new List<AnalyticsRecord> ();

		static bool enabled = true;

		static void record (string kind, string name, params Parameter[] ps) {
			var r = new AnalyticsRecord { Kind = kind, Name = name };
			foreach (var p in ps ?? new Parameter[0])
				r.Parameters[p.Name] = p.Value;
			if (!enabled && kind != "collection") {
				Console.WriteLine ("[Analytics] (collection disabled, dropped) " + r);
				return;
			}
			Recorded.Add (r);
			Console.WriteLine ("[Analytics] " + r);
		}

		public static void SetAnalyticsCollectionEnabled (bool on) {
			enabled = on;
			record ("collection", on ? "enabled" : "disabled");
		}

		public static void SetUserProperty (string name, string value) { record ("user_property", name, new Parameter ("value", value)); }

		public static void SetUserId (string id) { record ("user_id", id); }

		public static void SetCurrentScreen (string screenName, string screenClass) {
			record ("screen", screenName, new Parameter ("class", screenClass));
		}

		public static void LogEvent (string name) { record ("event", name); }

		public static void LogEvent (string name, string parameter, string value) { record ("event", name, new Parameter (parameter, value)); }

		public static void LogEvent (string name, string parameter, long value) { record ("event", name, new Parameter (parameter, value)); }

		public static void LogEvent (string name, string parameter, double value) { record ("event", name, new Parameter (parameter, value)); }

		public static void LogEvent (string name, params Parameter[] parameters) { record ("event", name, parameters); }
	}
}
