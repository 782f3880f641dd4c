/* 
 * https://firebase.google.com/docs/unity/setup
 * https://firebase.google.com/docs/auth/unity/manage-users
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using System.Collections.Generic;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.RemoteConfig;
using Firebase.Analytics;

namespace FGateway
{
	/// <summary>
	/// Static gateway to the Firebase SDK: connect starts the dependency check, which on success
	/// creates the four singleton sub-managers for auth, remote config, analytics and database. The
	/// public static methods forward to those managers; most of them catch exceptions so callers
	/// get a logged warning and a fallback value instead.
	/// </summary>
	public class FirebaseManager
	{
		protected static Firebase.Auth.FirebaseAuth auth = null;

		/// <summary>
		/// Each is null until its StartUp runs inside the dependency-check continuation. The
		/// logEvent, getRemote and setScreen wrappers catch the NullReferenceException from an
		/// early call; isAuthentified, getUserId and signin do not.
		/// </summary>
		protected static FirebaseConfigManager fcm = null;
		protected static FirebaseAuthManager fam = null;
		protected static FirebaseDBManager fdm = null;
		protected static FirebaseAnalyticsManager fnm = null;

		/// <summary>
		/// NOT_INIT until connect, IN_PROGRESS while dependencies are checked, then READY or ERROR;
		/// only NOT_INIT lets connect start, so a failed connect is not started again.
		/// </summary>
		protected enum FB_STATUS
		{
			NOT_INIT = -99,
			ERROR = -1,
			IN_PROGRESS = -9,
			READY = 1
		}
		
		protected static FB_STATUS status = FB_STATUS.NOT_INIT;
		/// <summary>
		/// Set only by forceOffline in this class; while true, isOnline is false, isReady is true
		/// and connectFirebase returns at once.
		/// </summary>
		protected static  bool _forceOffline = false;
		/// <summary>
		/// Starts as UnavailableOther, so it reads as unavailable until the dependency check has
		/// returned.
		/// </summary>
		protected static Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

		/// <summary>
		/// Last error recorded by setError, shared by auth and database calls; empty means none.
		/// Sign-in and user creation clear it before they start.
		/// </summary>
		protected static string authErrorCode = string.Empty;

		/// <summary>
		/// isOnline is checked first, so an offline or unsettled gateway answers false without
		/// asking the auth manager.
		/// </summary>
		public static bool isOnlineAndAuthentified () {
			if (!isOnline ())
				return false;
			
			if (isAuthentified ())
				return true;

			return false;
		}
		
		/// <summary>
		/// The event is logged while still online; setting the flag afterwards is what makes
		/// isOnline false for every later call.
		/// </summary>
		public static void forceOffline () {
			/* This may cause some non-synchrones log events */
			if (isOnline ())
				logEvent ("admin_force_offline");

			DebugLog ("Forced offline");
			_forceOffline = true;
		}

		/// <summary>
		/// Each overload forwards to the analytics manager without a readiness check; before setup
		/// fnm is null, and the catch logs the exception, so such events are dropped.
		/// </summary>
		public static void logEvent (string name) {
			try {
				fnm.logEvent (name);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		public static void logEvent (string name, string param, string value) {
			try {
				fnm.logEvent (name, param, value);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		public static void logEvent (string name, string param, int value) {
			try {
				fnm.logEvent (name, param, value);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		public static void logEvent (string name, string param, float value) {
			try {
				fnm.logEvent (name, param, value);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		public static void logEvent (string name, params Parameter[] value) {
			try {
				fnm.logEvent (name, value);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		/// <summary>
		/// Returns null when remote config has not been created or the lookup throws; otherwise the
		/// value comes from FirebaseRemoteConfig, which falls back to the defaults set in
		/// FirebaseConfigManager.StartUp until fetched values are activated.
		/// </summary>
		public static string getRemoteString (string id) {
			try {
				if (fcm == null) {
					Debug.LogWarning ("[FIREBASE] remote settings not initialized");
					return null;
				}

				return fcm.getString (id);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
				return null;
			}
		}

		/// <summary>
		/// Before setup, dereferencing fcm throws; the catch turns that and any lookup error into
		/// long.MinValue, which callers can treat as a failed read.
		/// </summary>
		public static long getRemoteLong (string id) {
			try {
				return fcm.getLong (id);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);

				return long.MinValue;
			}
		}

		public static void setScreen (string name, string _class) {
			/* Screens can only be logged when online, as they 
			 * rely on remote creation of the documents... */
			try {
				if (!isOnline())
					return;

				fnm.setScreen (name, _class);
			} catch (Exception e) {
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		/// <summary>
		/// oncomplete runs in a continuation, possibly off the main thread, whatever the outcome;
		/// callers learn the result afterwards from isAuthentified or getLastErrorCode.
		/// </summary>
		public static void signin (string email, string password, Action oncomplete) {
			fam.SigninAsync (email, password).ContinueWith(task => {
				oncomplete ();
			});
		}
		
		/// <summary>
		/// The event is logged before the attempt, so it counts attempts. oncomplete waits for both
		/// account creation and the display-name update, because CreateUserAsync unwraps the
		/// profile task.
		/// </summary>
		public static void createUser (string email, string password, string nick, Action oncomplete) {
			logEvent ("admin_create_user");
			fam.CreateUserAsync (email, password, nick).ContinueWith(task => {
				oncomplete ();
			});
		}

		/// <summary>
		/// Offline is reported ahead of any stored error, so an error recorded while online is
		/// hidden once isOnline turns false.
		/// </summary>
		public static string getLastErrorCode () {
			if (!isOnline ())
				return "err.offline";

			return authErrorCode;
		}
		
		/// <summary>
		/// Throws a NullReferenceException if called before connect has created fam.
		/// </summary>
		public static bool isAuthentified () {
			return fam.isAuthentified ();
		}

		/// <summary>
		/// CurrentUser is null when nobody is signed in, and this then throws; check isAuthentified
		/// first.
		/// </summary>
		public static string getUserId () {
			return fam.getUserId ();
		}

		public static string getUserDisplayName () { 
			return fam.getUserDisplayName ();
		}

		/// <summary>
		/// Null whenever isOnline is false; every FirebaseTITSDBAccess method turns that into an
		/// immediate failed callback.
		/// </summary>
		public static DatabaseReference getDBReference (string root) {
			if (!isOnline ())
				return null;

			return FirebaseDatabase.DefaultInstance.GetReference (root);
		}

		/// <summary>
		/// Only the first call starts setup; later calls, including after ERROR, just log. Status
		/// becomes IN_PROGRESS before connectFirebase, so a second call made during setup does not
		/// start another check.
		/// </summary>
		public static void connect () {
			try {
				if (status == FB_STATUS.NOT_INIT) {
					status = FB_STATUS.IN_PROGRESS;
					connectFirebase ();
				} else {
					DebugLog ("already connected");	
				}
			} catch (Exception e) {
				status = FB_STATUS.ERROR;
				Debug.LogWarning ("[FIREBASE] " + e.Message);
				Debug.LogException (e);
			}
		}

		/// <summary>
		/// Means "setup has settled" rather than "usable": forced offline and ERROR both return
		/// true so waiting code can go on, and READY still waits until every sub-manager reports
		/// READY or ERROR. For example, a failed remote-config fetch marks fcm ERROR, and isReady
		/// then returns true.
		/// </summary>
		public static bool isReady () {
			if (_forceOffline)
				return true;

			if (status == FB_STATUS.ERROR)
				return true;

			if (status == FB_STATUS.READY) {
				if (! fdm.isReady ())
					return false;

				if (! fnm.isReady ())
					return false;
				
				if (! fcm.isReady ())
					return false;
				
				if (! fam.isReady ())
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Needs a settled gateway and the remote flag read through fcm.isOnline. The fcm null
		/// check covers the ERROR path, where isReady is true but the managers may never have been
		/// created.
		/// </summary>
		public static bool isOnline () {
			if (_forceOffline)
				return false;

			return isReady () && fcm != null && fcm.isOnline ();
		}

		/// <summary>
		/// T is the SDK error enum for the call, AuthError or DatabaseError; the integer ErrorCode
		/// is cast through object to T so ToString yields the enum member's name, not its number. A
		/// later Firebase exception overwrites the code, while a non-Firebase exception only fills
		/// it while it is still empty, using its message. A canceled task is not faulted, so the
		/// code stays empty.
		/// </summary>
		public static void setError<T> (Task t) {
			authErrorCode = string.Empty;
			
			if (t.IsFaulted) {
				foreach (Exception exception in t.Exception.Flatten().InnerExceptions) {
					var firebaseEx = exception as FirebaseException;

					if (firebaseEx != null)
						authErrorCode = ((T)(object)firebaseEx.ErrorCode).ToString ();
						
					if (string.IsNullOrEmpty (authErrorCode))
						authErrorCode = exception.Message;

					DebugLog (string.Format ("Error. {0}: {1}", authErrorCode, exception.ToString ()));
				}
			}
		}

		/// <summary>
		/// Sub-managers start in the order auth, config, analytics, database inside the
		/// continuation. Status becomes READY at once, but isReady still waits for the config
		/// fetch, which settles later. An exception from any StartUp leaves the managers after it
		/// null and marks ERROR.
		/// </summary>
		protected static void connectFirebase () {
			if (_forceOffline)
				return;

			DebugLog ("starting...");

			Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
				dependencyStatus = task.Result;

				try {
					if (dependencyStatus == Firebase.DependencyStatus.Available)
					{
						FirebaseAuthManager.StartUp ();
						FirebaseConfigManager.StartUp ();
						FirebaseAnalyticsManager.StartUp ("nouser (alpha)");
						FirebaseDBManager.StartUp ();

						status = FB_STATUS.READY;
						
						DebugLog ("configured");
					} else {
						status = FB_STATUS.ERROR;

						Debug.LogError(
							"[FIREBASE] Could not resolve all Firebase dependencies: " + dependencyStatus);
					}
				}
				catch (Exception e){
					Debug.LogException (e);
					status = FB_STATUS.ERROR;
				}
			});
		}

		protected static void DebugLog (string s) {
			Debug.Log ("[FIREBASE] " + s);
		}

		/// <summary>
		/// Each sub-manager's readiness is reported as false while that manager is still null.
		/// </summary>
		public static string toString () {
			if (_forceOffline)
				return "firebase if offline";

			return string.Format ("ready={0}, auth.ready={1}, config.ready={2}, db.ready={3}, an.ready={5}, online={4}",
				status,  
				fam==null?false:fam.isReady(),  
				fcm==null?false:fcm.isReady(),
				fdm==null?false:fdm.isReady(),
				isOnline(),
				fnm==null?false:fnm.isReady()
			);
		}

		//////////////////////////////////////////////////////////////
		public class FirebaseAnalyticsManager
		{
			protected enum FB_STATUS
			{
				NOT_INIT = -99,
				ERROR = -1,
				IN_PROGRESS = -9,
				READY = 1
			}

			protected FB_STATUS status = FB_STATUS.NOT_INIT;

			public FirebaseAnalyticsManager () {}

			/// <summary>
			/// A second call returns at once because fnm is already set. Everything runs
			/// synchronously, so status goes from IN_PROGRESS to READY within this call; the three
			/// graphics flags are stored as bool.ToString strings.
			/// </summary>
			public static void StartUp (string userid) {
				if (fnm != null)
					return;

				fnm = new FirebaseAnalyticsManager ();

				DebugLog ("[Analytics] Starting...");
				fnm.status = FB_STATUS.IN_PROGRESS;

				Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);

				Firebase.Analytics.FirebaseAnalytics.SetUserProperty ("beta_player", "true");
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty ("GFX_AA",  GameParameter.GFX_AA.isEnabled ().ToString ());
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty ("GFX_HD",  GameParameter.GFX_HD.isEnabled ().ToString ());
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty ("GFX_VR",  GameParameter.GFX_VR.isEnabled ().ToString ());

				Firebase.Analytics.FirebaseAnalytics.SetUserId (userid);
				
				fnm.status = FB_STATUS.READY;
			}

			/// <summary>
			/// As in every sub-manager, ERROR counts as ready: it means setup has finished, not
			/// that it succeeded.
			/// </summary>
			public bool isReady () {
				return (status == FB_STATUS.READY || status == FB_STATUS.ERROR);
			}

			public void logEvent (string name) {
				Firebase.Analytics.FirebaseAnalytics.LogEvent (name);
			}

			public void logEvent (string name, string param, string value) {
				Firebase.Analytics.FirebaseAnalytics.LogEvent (name, param, value);
			}

			public void logEvent (string name, string param, int value) {
				Firebase.Analytics.FirebaseAnalytics.LogEvent (name, param, value);
			}

			public void logEvent (string name, string param, float value) {
				Firebase.Analytics.FirebaseAnalytics.LogEvent (name, param, value);
			}

			public void logEvent (string name, params Parameter[] value) {
				Firebase.Analytics.FirebaseAnalytics.LogEvent (name, value);
			}

			public void setScreen (string name, string _class) {
				Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen (name, _class);
			}
		}

		//////////////////////////////////////////////////////////////
		public class FirebaseDBManager
		{
			protected enum FB_STATUS
			{
				NOT_INIT = -99,
				ERROR = -1,
				IN_PROGRESS = -9,
				READY = 1
			}

			protected FB_STATUS status = FB_STATUS.NOT_INIT;

			public FirebaseDBManager () {}

			/// <summary>
			/// Reading FirebaseApp.DefaultInstance obtains the default app before any database
			/// reference is requested; status is READY as soon as that returns.
			/// </summary>
			public static void StartUp () {
				if (fdm != null)
					return;

				fdm = new FirebaseDBManager ();
				
				fdm.status = FB_STATUS.IN_PROGRESS;
				DebugLog ("[DB] Starting...");

				FirebaseApp app = Firebase.FirebaseApp.DefaultInstance;
				
				fdm.status = FB_STATUS.READY;
			}


			public bool isReady () {
				return (status == FB_STATUS.READY || status == FB_STATUS.ERROR);
			}
		}


		//////////////////////////////////////////////////////////////
		public class FirebaseAuthManager
		{
			protected enum FB_STATUS
			{
				NOT_INIT = -99,
				ERROR = -1,
				IN_PROGRESS = -9,
				READY = 1
			}

			/// <summary>
			/// Set from the outcome of the last sign-in or creation, and at StartUp from whether a
			/// session survives. isAuthentified also requires CurrentUser, so a user the SDK no
			/// longer holds is not reported as signed in.
			/// </summary>
			protected Firebase.Auth.FirebaseAuth auth = null;
			protected bool isAuth = false;
			protected FB_STATUS status = FB_STATUS.NOT_INIT;
			protected string authErrorCode = string.Empty;

			/// <summary>
			/// Private, so the only instance is the one StartUp stores in fam; code that writes
			/// fam.status and code that writes status change the same object.
			/// </summary>
			private FirebaseAuthManager () {}

			public bool isReady () {
				return (status == FB_STATUS.READY || status == FB_STATUS.ERROR);
			}

			public static void StartUp () {
				if (fam != null)
					return;

				fam = new FirebaseAuthManager ();

				DebugLog ("[AUTH] Starting...");

				fam.status = FB_STATUS.IN_PROGRESS;
				fam.auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
				// The SDK keeps the session of an earlier start: that user is still signed in.
				fam.isAuth = fam.auth.CurrentUser != null;
				fam.status = FB_STATUS.READY;
			}
			
			/// <summary>
			/// isAuth is cleared first, so isAuthentified is false during the attempt. The
			/// continuation sets isAuth from LogTaskCompletion, which also sets status and records
			/// any error code.
			/// </summary>
			public Task SigninAsync (string email, string password)	{
				fam.status = FB_STATUS.IN_PROGRESS;
				isAuth = false;
				FirebaseManager.authErrorCode = string.Empty;
				
				DebugLog (String.Format("[AUTH] Attempting to sign in as {0}...", email));

				return auth.SignInWithEmailAndPasswordAsync(email, password)
					.ContinueWith(authTask =>
					              {
						isAuth = LogTaskCompletion(authTask, "Sign-in");
					});
			}

			/// <summary>
			/// Unwrap flattens the task returned by the continuation, so the Task given back
			/// completes only after the profile update as well as account creation.
			/// </summary>
			public Task CreateUserAsync (string email, string password, string nickname) {
				fam.status = FB_STATUS.IN_PROGRESS;
				isAuth = false;
				FirebaseManager.authErrorCode = string.Empty;

				DebugLog(String.Format ("Attempting to create user {1} ({0})...", email, nickname));

				// This passes the current displayName through to HandleCreateUserAsync
				// so that it can be passed to UpdateUserProfile().
				string newDisplayName = nickname;
				return auth.CreateUserWithEmailAndPasswordAsync(email, password)
					.ContinueWith(task => {
									return HandleCreateUserAsync(task, newDisplayName: newDisplayName); 
								  })
					.Unwrap();
			}

			/// <summary>
			/// On success the display name is applied through a profile update that keeps the
			/// current photo URL. On failure an already completed task is returned, so the Unwrap
			/// in CreateUserAsync still finishes. The profile step's outcome changes status but not
			/// isAuth.
			/// </summary>
			protected Task HandleCreateUserAsync (Task<FirebaseUser> authTask, string newDisplayName = null)
			{
				isAuth = LogTaskCompletion(authTask, "User Creation");
				if (isAuth && auth.CurrentUser != null) {
					fam.status = FB_STATUS.IN_PROGRESS;
					
					DebugLog(String.Format("User Info: {0}  {1}", auth.CurrentUser.Email,   auth.CurrentUser.ProviderId));

					return auth.CurrentUser.UpdateUserProfileAsync(new UserProfile {
						DisplayName = newDisplayName,
						PhotoUrl = auth.CurrentUser.PhotoUrl,
					}).ContinueWith(task => {
						if (LogTaskCompletion(task, "User profile")) {
							DisplayDetailedUserInfo(auth.CurrentUser);
						}
					});
				}

				return Task.FromResult (0);
			}

			public bool isAuthentified () {
				return isAuth && auth.CurrentUser != null;
			}

			public string getUserId () {
				return auth.CurrentUser.UserId;
			}

			public string getUserDisplayName () {
				return auth.CurrentUser.DisplayName;
			}

			/// <summary>
			/// Success means the task finished without cancel or fault; a faulted task also records
			/// its AuthError code. IsCompleted is true for canceled and faulted tasks too, so the
			/// order of checks is what separates them. The last assignment sets status to READY or
			/// ERROR, replacing whatever a branch set.
			/// </summary>
			protected bool LogTaskCompletion(Task task, string operation)
			{
				bool complete = false;
				if (task.IsCanceled)
				{
					DebugLog("[AUTH]" + operation + " canceled.");
					status = FB_STATUS.ERROR;
				}
				else if (task.IsFaulted)
				{
					DebugLog("[AUTH]" + operation + " encounted an error.");
					status = FB_STATUS.ERROR;

					setError <AuthError> (task);
				}
				else if (task.IsCompleted)
				{
					DebugLog("[AUTH] " + operation + " completed");
					complete = true;
					DisplayDetailedUserInfo(auth.CurrentUser);
				}

				status = complete ? FB_STATUS.READY : FB_STATUS.ERROR;

				return complete;
			}

			protected void DisplayDetailedUserInfo (FirebaseUser user)
			{
				DisplayUserInfo (user, 0);
			}

			/// <summary>
			/// Logs each non-empty property, indented by two spaces per level, so level 0 has no
			/// indent; a missing photo URL maps to null and is skipped.
			/// </summary>
			protected void DisplayUserInfo (IUserInfo userInfo, int indentLevel)
			{
				string indent = new string (' ', indentLevel * 2);
				var userProperties = new Dictionary<string, string> {
					{"Display Name", userInfo.DisplayName},
					{"Email", userInfo.Email},
					{"Photo URL", userInfo.PhotoUrl != null ? userInfo.PhotoUrl.ToString() : null},
					{"Provider ID", userInfo.ProviderId},
					{"User ID", userInfo.UserId}
				};
				
				foreach (var property in userProperties)
				{
					if (!String.IsNullOrEmpty(property.Value))
					{
						DebugLog(String.Format("[AUTH]{0}{1}: {2}", indent, property.Key, property.Value));
					}
				}
			}
		}

		//////////////////////////////////////////////////////////////
		public class FirebaseConfigManager
		{
			protected enum FB_STATUS
			{
				NOT_INIT = -99,
				ERROR = -1,
				IN_PROGRESS = -9,
				READY = 1
			}
			
			protected FB_STATUS status = FB_STATUS.NOT_INIT;

			public FirebaseConfigManager () {}

			/// <summary>
			/// Reads the _is_remote key. Its default is false, so this becomes true only after a
			/// fetched value of true has been activated.
			/// </summary>
			public bool isOnline () {
				return getBool ("_is_remote");
			}

			public string getString (string name) {
				return FirebaseRemoteConfig.GetValue (name, null).StringValue;
			}

			public long getLong (string name) {
				return FirebaseRemoteConfig.GetValue (name, null).LongValue;
			}

			public bool getBool (string name) {
				return FirebaseRemoteConfig.GetValue (name, null).BooleanValue;
			}

			public bool isReady () {
				return (status == FB_STATUS.READY || status == FB_STATUS.ERROR);
			}

			/// <summary>
			/// Defaults are registered before the fetch so reads have values while it runs; the
			/// TimeSpan is the cache expiration, so cached data up to 10 seconds old is accepted.
			/// </summary>
			public static void StartUp () {
				if (fcm != null)
					return;

				fcm = new FirebaseConfigManager ();
				DebugLog ("[RemoteConfig] Fetching data...");

				var defaults = new Dictionary<string, object>();
				fcm.status = FB_STATUS.IN_PROGRESS;

				defaults.Add("_is_remote", false);
				// With no fetched value, this key falls back to the value RandomManager supplies.
				defaults.Add("_max_seed", RandomManager.getMaxSeed ());

				FirebaseRemoteConfig.SetDefaults(defaults);
				Task fetchTask = FirebaseRemoteConfig.FetchAsync (TimeSpan.FromSeconds (10));
				// The cancel and fault branches log and mark ERROR, but the final status comes
				// from LastFetchStatus below, which sets status again for Success and Failure.
				fetchTask.ContinueWith(task => {
					if (fetchTask.IsCanceled) {
						DebugLog ("[RemoteConfig] Fetch canceled.");
						fcm.status = FB_STATUS.ERROR;
					} else if (fetchTask.IsFaulted) {
						DebugLog ("[RemoteConfig] Fetch encountered an error.");
						fcm.status = FB_STATUS.ERROR;
					} else if (fetchTask.IsCompleted) {
						DebugLog ("[RemoteConfig] Fetch completed successfully!");
					}
					
					var info = FirebaseRemoteConfig.Info;
					switch (info.LastFetchStatus) {
						case LastFetchStatus.Success:
							// Fetched values take effect for reads only once they are activated
							// here.
							FirebaseRemoteConfig.ActivateFetched ();
							DebugLog (string.Format ("[RemoteConfig] Remote data loaded and ready (last fetch time {0}).", info.FetchTime));
							fcm.status = FB_STATUS.READY;
							break;
						case LastFetchStatus.Failure:
							// Only two failure reasons are logged; every Failure marks ERROR
							// regardless.
							switch (info.LastFetchFailureReason) {
								case FetchFailureReason.Error:
									DebugLog ("[RemoteConfig] Fetch failed for unknown reason");
									break;
								case FetchFailureReason.Throttled:
									DebugLog ("[RemoteConfig] Fetch throttled until " + info.ThrottledEndTime);
									break;
							}
							fcm.status = FB_STATUS.ERROR;
							break;
						// Status stays IN_PROGRESS, so this manager, and with it
						// FirebaseManager.isReady, does not report ready.
						case LastFetchStatus.Pending:
							DebugLog ("[RemoteConfig] Latest Fetch call still pending.");
							break;
					}
				});
			}
		}
	}
}
