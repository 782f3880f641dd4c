// Local stand-in for the Firebase SDK (not Google's code): replaces Firebase.FirebaseApp,
// DependencyStatus and FirebaseException. The "app" is a data folder: $GAME_DATA_DIR/firebase/
// (./gamedata/firebase/ when GAME_DATA_DIR is unset), where the Auth, Database and RemoteConfig
// stand-ins keep their files (users.json, database.json, remote-config.json).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus { Available, UnavailableOther }

	public class FirebaseException : Exception
	{
		public int ErrorCode { get; private set; }

		public FirebaseException (int errorCode, string message) : base (message) { ErrorCode = errorCode; }
	}

	public sealed class FirebaseApp
	{
		static FirebaseApp _default;

		/// <summary>Not Firebase's: the folder this app keeps its files in.</summary>
		internal string DataDir { get; private set; }

		FirebaseApp (string dir) { DataDir = dir; }

		/// <summary>Created on first use; reads GAME_DATA_DIR at that moment.</summary>
		public static FirebaseApp DefaultInstance {
			get {
				if (_default == null) {
					string root = Environment.GetEnvironmentVariable ("GAME_DATA_DIR");
					if (string.IsNullOrEmpty (root))
						root = "gamedata";
					_default = new FirebaseApp (Path.GetFullPath (Path.Combine (root, "firebase")));
				}
				return _default;
			}
		}

		/// <summary>Available when the data folder exists or can be made.</summary>
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync () {
			try {
				Directory.CreateDirectory (DefaultInstance.DataDir);
				return Task.FromResult (DependencyStatus.Available);
			} catch (Exception e) {
				Console.WriteLine ("[Firebase] data folder unusable: " + e.Message);
				return Task.FromResult (DependencyStatus.UnavailableOther);
			}
		}

		internal static Task<T> fail<T> (int code, string message) {
			var tcs = new TaskCompletionSource<T> ();
			tcs.SetException (new FirebaseException (code, message));
			return tcs.Task;
		}
	}
}
