// Local stand-in for the Firebase SDK (not Google's code): replaces Firebase.Auth (email/password
// sign-in). Accounts live in <data folder>/firebase/users.json, a JSON array of
// {"uid","email","displayName","photoUrl","salt","passwordHash"}; the hash is hex SHA-256 of
// (salt bytes + UTF-8 password), the salt base64. As the SDK keeps its session on the device, the
// signed-in user's uid is kept in <data folder>/firebase/session.txt, and a later start finds that
// user signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.Auth
{
	public enum AuthError
	{
		MissingEmail = 1, MissingPassword, InvalidEmail, WeakPassword,
		EmailAlreadyInUse, UserNotFound, WrongPassword, Failure
	}

	public interface IUserInfo
	{
		string DisplayName { get; }
		string Email { get; }
		Uri PhotoUrl { get; }
		string ProviderId { get; }
		string UserId { get; }
	}

	public class UserProfile
	{
		public string DisplayName { get; set; }
		public Uri PhotoUrl { get; set; }
	}

	public class FirebaseUser : IUserInfo
	{
		readonly FirebaseAuth auth;
		internal FirebaseUser (FirebaseAuth a, string uid, string email, string name, string photo) {
			auth = a; UserId = uid; Email = email; DisplayName = name;
			PhotoUrl = string.IsNullOrEmpty (photo) ? null : new Uri (photo);
		}

		public string UserId { get; private set; }
		public string Email { get; private set; }
		public string DisplayName { get; private set; }
		public Uri PhotoUrl { get; private set; }
		public string ProviderId { get { return "password"; } }

		/// <summary>Writes the new name and photo to users.json, then updates this object.</summary>
		public Task UpdateUserProfileAsync (UserProfile profile) {
			try {
				var users = auth.load ();
				var u = users.Find (x => x.uid == UserId);
				if (u == null)
					return FirebaseApp.fail<int> ((int)AuthError.UserNotFound, "user record no longer exists");
				u.displayName = profile.DisplayName;
				u.photoUrl = profile.PhotoUrl == null ? null : profile.PhotoUrl.ToString ();
				auth.save (users);
				DisplayName = u.displayName;
				PhotoUrl = profile.PhotoUrl;
				return Task.CompletedTask;
			} catch (Exception e) {
				return FirebaseApp.fail<int> ((int)AuthError.Failure, e.Message);
			}
		}
	}

	public sealed class FirebaseAuth
	{
		internal class Record { public string uid, email, displayName, photoUrl, salt, passwordHash; }

		static FirebaseAuth _default;
		static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
		readonly string file, session;

		FirebaseAuth (string f) {
			file = f;
			session = Path.Combine (Path.GetDirectoryName (f), "session.txt");
			string uid = File.Exists (session) ? File.ReadAllText (session) : null;
			var u = uid == null ? null : load ().Find (x => x.uid == uid);
			if (u != null)
				CurrentUser = new FirebaseUser (this, u.uid, u.email, u.displayName, u.photoUrl);
		}

		public static FirebaseAuth DefaultInstance {
			get {
				if (_default == null)
					_default = new FirebaseAuth (Path.Combine (FirebaseApp.DefaultInstance.DataDir, "users.json"));
				return _default;
			}
		}

		public FirebaseUser CurrentUser { get; private set; }

		public Task<FirebaseUser> SignInWithEmailAndPasswordAsync (string email, string password) {
			return run (email, password, false);
		}

		public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync (string email, string password) {
			return run (email, password, true);
		}

		Task<FirebaseUser> run (string email, string password, bool create) {
			AuthError err;
			string msg;
			try {
				email = (email ?? "").Trim ();
				var users = load ();
				var u = users.Find (x => string.Equals (x.email, email, StringComparison.OrdinalIgnoreCase));
				int at = email.IndexOf ('@');
				// Only an '@' that is neither first nor last is required of the email here, a
				// looser check than Firebase's own validation, and each failure is reported with
				// the first rule it breaks, in the order below.
				if (email.Length == 0) { err = AuthError.MissingEmail; msg = "email is empty"; }
				else if (string.IsNullOrEmpty (password)) { err = AuthError.MissingPassword; msg = "password is empty"; }
				else if (at < 1 || at == email.Length - 1) { err = AuthError.InvalidEmail; msg = "badly formatted email: " + email; }
				else if (create && u != null) { err = AuthError.EmailAlreadyInUse; msg = "email already in use: " + email; }
				else if (create && password.Length < 6) { err = AuthError.WeakPassword; msg = "password shorter than 6 characters"; }
				else if (!create && u == null) { err = AuthError.UserNotFound; msg = "no user with email " + email; }
				else if (!create && hash (u.salt, password) != u.passwordHash) { err = AuthError.WrongPassword; msg = "wrong password"; }
				else {
					if (create) {
						string salt = Convert.ToBase64String (RandomNumberGenerator.GetBytes (16));
						// A new account's uid is a random GUID of 32 hex digits, unlike the
						// 28-character uids that Firebase issues.
						u = new Record { uid = Guid.NewGuid ().ToString ("N"), email = email, salt = salt, passwordHash = hash (salt, password) };
						users.Add (u);
						save (users);
					}
					CurrentUser = new FirebaseUser (this, u.uid, u.email, u.displayName, u.photoUrl);
					File.WriteAllText (session, u.uid);
					return Task.FromResult (CurrentUser);
				}
			} catch (Exception e) {
				err = AuthError.Failure; msg = e.Message;
			}
			return FirebaseApp.fail<FirebaseUser> ((int)err, msg);
		}

		static string hash (string salt, string password) {
			byte[] s = Convert.FromBase64String (salt), p = Encoding.UTF8.GetBytes (password);
			byte[] all = new byte[s.Length + p.Length];
			s.CopyTo (all, 0);
			p.CopyTo (all, s.Length);
			return Convert.ToHexString (SHA256.HashData (all)).ToLowerInvariant ();
		}

		internal List<Record> load () {
			if (!File.Exists (file))
				return new List<Record> ();
			return JsonSerializer.Deserialize<List<Record>> (File.ReadAllText (file), opts) ?? new List<Record> ();
		}

		internal void save (List<Record> users) {
			Directory.CreateDirectory (Path.GetDirectoryName (file));
			File.WriteAllText (file, JsonSerializer.Serialize (users, opts));
		}
	}
}
