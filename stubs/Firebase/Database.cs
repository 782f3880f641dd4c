// Local stand-in for the Firebase SDK (not Google's code): replaces Firebase.Database (realtime
// database). The whole tree is one JSON document in <data folder>/firebase/database.json, read
// for each call and rewritten at once on each write. Paths split on '/'. Like the service, null
// values and empty objects/arrays are not stored. Writes pass the server rules (Rules.cs) first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public enum DatabaseError { UnknownError = 1, PermissionDenied }

	public sealed class FirebaseDatabase
	{
		static FirebaseDatabase _default;
		internal readonly string file;

		FirebaseDatabase (string f) { file = f; }

		public static FirebaseDatabase DefaultInstance {
			get {
				if (_default == null)
					_default = new FirebaseDatabase (Path.Combine (FirebaseApp.DefaultInstance.DataDir, "database.json"));
				return _default;
			}
		}

		/// <summary>
		/// The path is only split on '/' here, and its keys are not checked; the Firebase SDK
		/// rejects paths that contain '.', '#', '$', '[' or ']'.
		/// </summary>
		public DatabaseReference GetReference (string path) { return new DatabaseReference (this, path); }

		internal JsonNode load () {
			return File.Exists (file) ? clean (JsonNode.Parse (File.ReadAllText (file))) : null;
		}

		internal void save (JsonNode root) {
			Directory.CreateDirectory (Path.GetDirectoryName (file));
			File.WriteAllText (file, root == null ? "{}" : root.ToJsonString (new JsonSerializerOptions { WriteIndented = true }));
		}

		/// <summary>Drops nulls and empty containers, as the service never stores them.</summary>
		internal static JsonNode clean (JsonNode n) {
			if (n is JsonObject o) {
				foreach (var k in new List<string> (((IDictionary<string, JsonNode>)o).Keys))
					if (clean (o[k]) == null) o.Remove (k);
				return o.Count == 0 ? null : o;
			}
			if (n is JsonArray a) {
				for (int i = 0; i < a.Count; i++) if (clean (a[i]) == null) a[i] = null;
				return a.Count == 0 ? null : a;
			}
			return n;
		}
	}

	public sealed class DatabaseReference
	{
		readonly FirebaseDatabase db;
		readonly string[] path;

		internal DatabaseReference (FirebaseDatabase d, string p) {
			db = d;
			path = (p ?? "").Split ('/', StringSplitOptions.RemoveEmptyEntries);
		}

		public Task<DataSnapshot> GetValueAsync () {
			try {
				JsonNode n = db.load ();
				foreach (string k in path) {
					if (n is JsonObject o) n = o[k];
					else if (n is JsonArray a && int.TryParse (k, out int i) && i >= 0 && i < a.Count) n = a[i];
					else n = null;
				}
				return Task.FromResult (new DataSnapshot (n));
			} catch (Exception e) {
				return FirebaseApp.fail<DataSnapshot> ((int)DatabaseError.UnknownError, e.Message);
			}
		}

		/// <summary>Strings, bools, numbers, dictionaries and lists of these; null removes the node.</summary>
		public Task SetValueAsync (object value) {
			return write (() => toNode (value));
		}

		public Task SetRawJsonValueAsync (string json) {
			return write (() => JsonNode.Parse (json));
		}

		Task write (Func<JsonNode> make) {
			try {
				JsonNode value = FirebaseDatabase.clean (make ()), before = db.load (), root = before?.DeepClone ();
				if (path.Length == 0)
					root = value;
				else if (value != null) {
					if (!(root is JsonObject)) root = new JsonObject ();
					JsonObject cur = (JsonObject)root;
					for (int i = 0; i < path.Length - 1; i++) {
						if (!(cur[path[i]] is JsonObject next))
							cur[path[i]] = next = new JsonObject ();
						cur = next;
					}
					cur[path[path.Length - 1]] = value;
				} else {
					JsonNode cur = root;
					for (int i = 0; i < path.Length - 1; i++) cur = (cur as JsonObject)?[path[i]];
					if (cur is JsonObject last) {
						last.Remove (path[path.Length - 1]);
						root = FirebaseDatabase.clean (root);
					}
				}
				string refused = Rules.check (path, before, root);
				if (refused != null)
					return FirebaseApp.fail<int> ((int)DatabaseError.PermissionDenied, refused);
				db.save (root);
				return Task.CompletedTask;
			} catch (Exception e) {
				return FirebaseApp.fail<int> ((int)DatabaseError.UnknownError, e.Message);
			}
		}

		static JsonNode toNode (object v) {
			switch (v) {
				case null: return null;
				case string s: return JsonValue.Create (s);
				case bool b: return JsonValue.Create (b);
				case char c: return JsonValue.Create (c.ToString ());
				case float or double or decimal: return JsonValue.Create (Convert.ToDouble (v));
				case sbyte or byte or short or ushort or int or uint or long or ulong: return JsonValue.Create (Convert.ToInt64 (v));
				case IDictionary d:
					var o = new JsonObject ();
					foreach (DictionaryEntry e in d) o[e.Key.ToString ()] = toNode (e.Value);
					return o;
				case IEnumerable l:
					var a = new JsonArray ();
					foreach (object x in l) a.Add (toNode (x));
					return a;
			}
			throw new ArgumentException ("unsupported value type " + v.GetType ());
		}
	}

	public sealed class DataSnapshot
	{
		readonly JsonNode node;

		internal DataSnapshot (JsonNode n) { node = n; }

		public bool Exists { get { return node != null; } }

		/// <summary>Null when the node does not exist.</summary>
		public string GetRawJsonValue () { return node == null ? null : node.ToJsonString (); }

		/// <summary>string, bool, long, double, Dictionary&lt;string, object&gt;, List&lt;object&gt; or null.</summary>
		public object GetValue (bool useExportFormat) { return fromNode (node); }

		/// <summary>
		/// The `useExportFormat` flag of `GetValue` never reaches this conversion, so it has no
		/// effect in this stub. In the Firebase SDK, passing true adds priority data to the result.
		/// </summary>
		static object fromNode (JsonNode n) {
			if (n is JsonObject o) {
				var d = new Dictionary<string, object> ();
				foreach (var kv in o) d[kv.Key] = fromNode (kv.Value);
				return d;
			}
			if (n is JsonArray a) {
				var l = new List<object> ();
				foreach (var x in a) l.Add (fromNode (x));
				return l;
			}
			if (n == null) return null;
			var v = n.AsValue ();
			switch (v.GetValueKind ()) {
				case JsonValueKind.String: return v.GetValue<string> ();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number: return v.TryGetValue (out long i) ? i : (object)v.GetValue<double> ();
			}
			return null;
		}
	}
}
