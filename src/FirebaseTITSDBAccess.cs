/*
 * Reads and writes database paths through FirebaseManager, reporting through callbacks whose first
 * bool says whether the call worked. Each method gets a reference from getDBReference and fails at
 * once when it is null; otherwise the SDK call's continuation records errors with setError and
 * invokes the callback, possibly off the main thread. JSON methods map records through
 * JsonUtility, Raw methods pass values to the SDK as they are, and the nested structs are the
 * record shapes.
 */
using System;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.RemoteConfig;
using FGateway;

public class FirebaseTITSDBAccess {
	public FirebaseTITSDBAccess () {}

	/// <summary>
	/// The "s" pattern writes yyyy-MM-ddTHH:mm:ss with no offset, so stored strings sort in time
	/// order.
	/// </summary>
	public static string asString (DateTime dt) {
		return dt.ToString("s");
	}

	/// <summary>
	/// A missing or empty node gives success with default(T), so the value alone cannot tell absent
	/// data from a default record; use exists for that.
	/// </summary>
	public static void read <T> (string root, System.Action<bool, T> oncomplete) {
		DatabaseReference r = FirebaseManager.getDBReference (root);
		if (r == null) {
			oncomplete (false, default (T));
			return;
		}
		
		try {
			r.GetValueAsync().ContinueWith(task => {
				if (task.IsCanceled || task.IsFaulted) {
					FirebaseManager.setError <DatabaseError> (task);
					oncomplete (false, default (T));
				} else if (task.IsCompleted) {
					DataSnapshot snapshot = task.Result;
					string json = snapshot.GetRawJsonValue ();
					if (string.IsNullOrEmpty (json))
						oncomplete (true, default (T));
					else
						oncomplete (true, UnityEngine.JsonUtility.FromJson<T>(json));
				}
			});
		} catch { oncomplete (false, default (T)); }
	}

	/// <summary>
	/// The callback reports success only when the SDK's plain object is already a T; no conversion
	/// is attempted.
	/// </summary>
	public static void readRaw <T> (string root, System.Action<bool, T> oncomplete) {
		DatabaseReference r = FirebaseManager.getDBReference (root);
		if (r == null) {
			oncomplete (false, default (T));
			return;
		}
		
		try {
			r.GetValueAsync().ContinueWith(task => {
				if (task.IsCanceled || task.IsFaulted) {
					FirebaseManager.setError <DatabaseError> (task);
					oncomplete (false, default (T));
				} else if (task.IsCompleted) {
					DataSnapshot snapshot = task.Result;
					// A stored value of another type than T is a failed read.
					object value = snapshot.GetValue (false);
					if (value == null || value is T)
						oncomplete (true, (T) value);
					else
						oncomplete (false, default (T));
				}
			});
		} catch { oncomplete (false, default (T)); }
	}

	/// <summary>
	/// A failed read reports (false, false), so check the first flag before trusting the second.
	/// </summary>
	public static void exists (string root, System.Action<bool, bool> oncomplete) {
		DatabaseReference r = FirebaseManager.getDBReference (root);
		if (r == null) {
			oncomplete (false, false);
			return;
		}
		
		try {
			r.GetValueAsync().ContinueWith(task => {
				if (task.IsCanceled || task.IsFaulted) {
					FirebaseManager.setError <DatabaseError> (task);
					oncomplete (false, false);
				} else if (task.IsCompleted) {
					DataSnapshot snapshot = task.Result;
					oncomplete (true, snapshot.Exists);
				}
			});
		} catch { oncomplete (false, false); }
	}

	/// <summary>
	/// The whole node is replaced by JsonUtility's serialization of data.
	/// </summary>
	public static void store (string root, System.Object data, System.Action<bool> oncomplete) {
		DatabaseReference r = FirebaseManager.getDBReference (root);
		if (r == null) {
			oncomplete (false);
			return;
		}
		
		try {
			Task t = r.SetRawJsonValueAsync (UnityEngine.JsonUtility.ToJson (data)).ContinueWith (task => {
				manageTask (task, oncomplete);
			});
		} catch { oncomplete (false); }
	} 

	public static void storeRaw <T> (string root, T data, System.Action<bool> oncomplete) {
		DatabaseReference r = FirebaseManager.getDBReference (root);
		if (r == null) {
			oncomplete (false);
			return;
		}
		
		try {
			Task t = r.SetValueAsync (data).ContinueWith (task => {
				manageTask (task, oncomplete);
			});
		} catch { oncomplete (false); }
	}

	/// <summary>
	/// Cancel and fault both report false; IsCompleted is also true for them, so the order of
	/// checks is what singles out success.
	/// </summary>
	protected static void manageTask (Task task, System.Action<bool> oncomplete) {
		if (task.IsCanceled || task.IsFaulted) {
			FirebaseManager.setError <DatabaseError> (task);
			oncomplete (false);
		} else if (task.IsCompleted) {
			oncomplete (true);
		} else {
			oncomplete (false);
		}
	}

	public struct UidData {
		public string uid;
	}

	public struct ChecksumData {
		public string userid;
		public string checksum;
	}

	/// <summary>
	/// The field names are the JSON keys JsonUtility reads and writes, so renaming one changes the
	/// stored record shape.
	/// </summary>
	public struct GameLogData {
		public int last_levelid;
		public string nickname;
		public string profile;
		
		public string last_game;
		public string score;
		public string status;
		public string turn;
	}
		
	public struct ScoreData {
		public int score;
		public string scoredate;
		public string nickname;
		public string score_checksum;
	}

	public struct ScoreChecksumData {
		public string score_checksum;
		public string level_checksum;
	}

	public struct LevelData {
		public string app_version;
		public string firstgen_date;
		public string data;
	}
}
