// Local stand-in for the Firebase SDK (not Google's code): the server-side rules of the realtime
// database, checked on each write. Rules come from database.rules.json ({"rules": {...}}) in the
// data folder, else next to the program; without a file every write is allowed. Subset: path keys
// and one $wildcard per level; ".write" is granted when any rule from the root to the written node
// is true; ".validate" must hold at every node on the path and in the written subtree, except where
// the new value is null. Expressions: 'string', number, true/false/null, data, newData, root,
// auth (null or .uid), $variables, .child(path), .val(), .exists(), + == != < <= > >= && || ! ( ).
// An expression that fails to evaluate (type mismatch, null auth...) counts as false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Firebase.Database
{
	internal static class Rules
	{
		sealed class Env { public Dictionary<string, string> vars; public JsonNode before, after; public Auth.FirebaseUser auth; public string[] keys; }
		sealed class Snap { public readonly JsonNode n; public Snap (JsonNode x) { n = x; } }

		static JsonObject load () {
			foreach (string dir in new[] { FirebaseApp.DefaultInstance.DataDir, AppContext.BaseDirectory }) {
				string f = Path.Combine (dir, "database.rules.json");
				if (File.Exists (f))
					return JsonNode.Parse (File.ReadAllText (f), null, new JsonDocumentOptions {
						CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })["rules"] as JsonObject ?? new JsonObject ();
			}
			return null;
		}

		/// <summary>Null when the write at path turning before into after is allowed, else the reason.</summary>
		internal static string check (string[] path, JsonNode before, JsonNode after) {
			JsonObject r = load ();
			if (r == null) return null;
			var env = new Env { vars = new Dictionary<string, string> (), before = before, after = after,
				auth = Auth.FirebaseAuth.DefaultInstance.CurrentUser };
			bool write = false;
			for (int i = 0; r != null; i++) {
				env.keys = path[..i];
				write = write || rule (r, ".write", env);
				if (i == path.Length) {
					if (!validate (r, env)) return "validation failed at or below /" + string.Join ("/", path);
					break;
				}
				if (at (after, env.keys) != null && !rule (r, ".validate", env))
					return "validation failed at /" + string.Join ("/", env.keys);
				r = step (r, path[i], env.vars);
			}
			return write ? null : "permission denied: write to /" + string.Join ("/", path);
		}

		static bool validate (JsonObject r, Env env) {
			JsonNode now = at (env.after, env.keys);
			if (now == null) return true;
			if (!rule (r, ".validate", env)) return false;
			if (now is JsonObject o)
				foreach (var kv in o) {
					var sub = new Env { vars = new Dictionary<string, string> (env.vars), before = env.before, after = env.after,
						auth = env.auth, keys = [.. env.keys, kv.Key] };
					JsonObject cr = step (r, kv.Key, sub.vars);
					if (cr != null && !validate (cr, sub)) return false;
				}
			return true;
		}

		/// <summary>The rules under key: the exact key first, else the $wildcard (its variable is bound).</summary>
		static JsonObject step (JsonObject r, string key, Dictionary<string, string> vars) {
			if (r[key] is JsonObject exact) return exact;
			foreach (var kv in r)
				if (kv.Key.StartsWith ('$')) {
					vars[kv.Key] = key;
					return kv.Value as JsonObject;
				}
			return null;
		}

		static JsonNode at (JsonNode n, IEnumerable<string> keys) {
			foreach (string k in keys) {
				if (n is JsonObject o) n = o[k];
				else if (n is JsonArray a && int.TryParse (k, out int i) && i >= 0 && i < a.Count) n = a[i];
				else return null;
			}
			return n;
		}

		/// <summary>A missing .write denies, a missing .validate passes.</summary>
		static bool rule (JsonObject r, string name, Env env) {
			JsonNode v = r[name];
			if (v == null) return name == ".validate";
			if (v.GetValueKind () != JsonValueKind.String) return v.GetValueKind () == JsonValueKind.True;
			Func<Env, object> f;
			try {
				f = new Parser (v.GetValue<string> ()).parse ();
			} catch (Exception e) {
				Console.WriteLine ("[Firebase] bad rule " + name + " \"" + v + "\": " + e.Message);
				return false;
			}
			try { return f (env) is true; } catch { return false; }
		}

		static object val (JsonNode n) {
			if (n is not JsonValue v) return n;
			switch (v.GetValueKind ()) {
				case JsonValueKind.String: return v.GetValue<string> ();
				case JsonValueKind.Number: return v.GetValue<double> ();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
			}
			return null;
		}

		static string str (object x) {
			return x is double d ? d.ToString (CultureInfo.InvariantCulture) : x is string || x is bool ? x.ToString () : throw new InvalidOperationException ("no string form");
		}

		static object binary (string op, object a, object b) {
			switch (op) {
				case "==": case "===": return Equals (a, b);
				case "!=": case "!==": return !Equals (a, b);
				case "+": return a is string || b is string ? str (a) + str (b) : (object)((double)a + (double)b);
			}
			int c = a is string s ? string.CompareOrdinal (s, (string)b) : ((double)a).CompareTo ((double)b);
			return op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0;
		}

		static object member (object o, string name, List<object> args) {
			if (o is Auth.FirebaseUser u && name == "uid" && args == null) return u.UserId;
			var s = (Snap)o;
			switch (args == null ? null : name) {
				case "child": return new Snap (at (s.n, ((string)args[0]).Split ('/', StringSplitOptions.RemoveEmptyEntries)));
				case "val": return val (s.n);
				case "exists": return s.n != null;
			}
			throw new InvalidOperationException ("unknown member " + name);
		}

		/// <summary>Turns an expression into a function of the evaluation context (precedence climbing).</summary>
		sealed class Parser
		{
			static readonly Regex token = new Regex (@"\s*('[^']*'|""[^""]*""|\d+(?:\.\d+)?|[$\w]+|===|!==|==|!=|<=|>=|&&|\|\||[+<>!().,])");
			static readonly string[][] levels = { new[] { "||" }, new[] { "&&" }, new[] { "==", "!=", "===", "!==" },
				new[] { "<", "<=", ">", ">=" }, new[] { "+" } };
			readonly List<string> t = new List<string> ();
			int p;

			public Parser (string s) {
				int i = 0;
				for (Match m = token.Match (s); m.Success && m.Index == i; m = m.NextMatch ()) {
					t.Add (m.Groups[1].Value);
					i += m.Length;
				}
				if (s[i..].Trim () != "") throw new FormatException ("unexpected text at " + i);
			}

			string peek => p < t.Count ? t[p] : "";
			bool eat (string s) { if (peek != s) return false; p++; return true; }
			void need (string s) { if (!eat (s)) throw new FormatException ("expected " + s + " at token " + p); }

			public Func<Env, object> parse () {
				var f = binary (0);
				if (p < t.Count) throw new FormatException ("unexpected " + peek);
				return f;
			}

			Func<Env, object> binary (int level) {
				if (level == levels.Length) return unary ();
				var l = binary (level + 1);
				while (Array.IndexOf (levels[level], peek) >= 0) {
					string op = t[p++];
					var a = l;
					var b = binary (level + 1);
					if (op == "||") l = e => a (e) is true || b (e) is true;
					else if (op == "&&") l = e => a (e) is true && b (e) is true;
					else l = e => Rules.binary (op, a (e), b (e));
				}
				return l;
			}

			Func<Env, object> unary () {
				if (eat ("!")) {
					var a = unary ();
					return e => a (e) is false;
				}
				var f = primary ();
				while (eat (".")) {
					string name = t[p++];
					List<Func<Env, object>> args = null;
					if (eat ("(")) {
						args = new List<Func<Env, object>> ();
						while (!eat (")")) {
							if (args.Count > 0) need (",");
							args.Add (binary (0));
						}
					}
					var o = f;
					f = e => member (o (e), name, args?.ConvertAll (x => x (e)));
				}
				return f;
			}

			Func<Env, object> primary () {
				string s = p < t.Count ? t[p++] : throw new FormatException ("unexpected end");
				if (s == "(") {
					var f = binary (0);
					need (")");
					return f;
				}
				if (s[0] == '\'' || s[0] == '"') { string v = s[1..^1]; return e => v; }
				if (char.IsDigit (s[0])) { object v = double.Parse (s, CultureInfo.InvariantCulture); return e => v; }
				switch (s) {
					case "true": return e => true;
					case "false": return e => false;
					case "null": return e => null;
					case "data": return e => new Snap (at (e.before, e.keys));
					case "newData": return e => new Snap (at (e.after, e.keys));
					case "root": return e => new Snap (e.before);
					case "auth": return e => e.auth;
				}
				if (s[0] == '$') return e => e.vars[s];
				throw new FormatException ("unknown name " + s);
			}
		}
	}
}
