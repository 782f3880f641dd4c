// Local stand-in for the Firebase SDK (not Google's code): replaces Firebase.RemoteConfig. The
// "server" values are <data folder>/firebase/remote-config.json, a flat JSON object such as
// {"_is_remote": true, "_max_seed": 100}. FetchAsync reads that file (absent = no values);
// ActivateFetched makes the fetched values override the defaults the game set. Nothing is cached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
	public enum LastFetchStatus { Success, Failure, Pending }

	public enum FetchFailureReason { Error, Throttled }

	public sealed class ConfigInfo
	{
		public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
		public FetchFailureReason LastFetchFailureReason { get; internal set; }
		public DateTime FetchTime { get; internal set; }
		public DateTime ThrottledEndTime { get; internal set; }
	}

	/// <summary>A value kept as text, converted on read.</summary>
	public struct ConfigValue
	{
		readonly string text;
		internal ConfigValue (string s) { text = s; }

		public string StringValue { get { return text ?? ""; } }

		public long LongValue {
			get {
				if (string.IsNullOrEmpty (text)) return 0;
				if (long.TryParse (text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
				return (long)double.Parse (text, CultureInfo.InvariantCulture);
			}
		}

		public bool BooleanValue {
			get { return text != null && (text.Equals ("true", StringComparison.OrdinalIgnoreCase) || text == "1"); }
		}
	}

	public static class FirebaseRemoteConfig
	{
		static Dictionary<string, string> defaults = new Dictionary<string, string> ();
		static Dictionary<string, string> active = new Dictionary<string, string> ();
		static Dictionary<string, string> fetched;

		public static ConfigInfo Info { get; private set; } = new ConfigInfo ();

		public static void SetDefaults (IDictionary<string, object> values) {
			defaults = new Dictionary<string, string> ();
			foreach (var kv in values)
				defaults[kv.Key] = kv.Value is bool b ? (b ? "true" : "false")
					: kv.Value is IFormattable f ? f.ToString (null, CultureInfo.InvariantCulture)
					: kv.Value?.ToString ();
		}

		/// <summary>Reads remote-config.json; a malformed file fails the fetch (Failure/Error).</summary>
		public static Task FetchAsync (TimeSpan cacheExpiration) {
			try {
				string file = Path.Combine (FirebaseApp.DefaultInstance.DataDir, "remote-config.json");
				var values = new Dictionary<string, string> ();
				if (File.Exists (file)) {
					foreach (var kv in JsonNode.Parse (File.ReadAllText (file)).AsObject ()) {
						var v = kv.Value as JsonValue;
						values[kv.Key] = v == null ? kv.Value?.ToJsonString ()
							: v.GetValueKind () == JsonValueKind.String ? v.GetValue<string> () : v.ToJsonString ();
					}
				}
				fetched = values;
				Info.LastFetchStatus = LastFetchStatus.Success;
				Info.FetchTime = DateTime.Now;
				return Task.CompletedTask;
			} catch (Exception e) {
				Info.LastFetchStatus = LastFetchStatus.Failure;
				Info.LastFetchFailureReason = FetchFailureReason.Error;
				return FirebaseApp.fail<int> (0, "remote config fetch failed: " + e.Message);
			}
		}

		/// <summary>True when a fetched set was made active (each fetch activates once).</summary>
		public static bool ActivateFetched () {
			if (fetched == null)
				return false;
			active = fetched;
			fetched = null;
			return true;
		}

		/// <summary>The active (fetched) value if any, else the default, else an empty value.</summary>
		public static ConfigValue GetValue (string key, string ns) {
			if (active.TryGetValue (key, out string s) || defaults.TryGetValue (key, out s))
				return new ConfigValue (s);
			return new ConfigValue (null);
		}
	}
}
