/*
 * Compiles one line of a small script language into a closure when it is constructed, then runs
 * that closure on demand. parse masks spaces and semicolons inside braces, and spaces inside
 * quotes, then splits the line into words and matches the first word against built-in commands or
 * hands it to addons; the result is stored in __command. Nested blocks become child LogicItem
 * arrays through genblock, which keep a parent link used for source inheritance and for breaknow.
 * The static process overloads run an array in order and stop when an item returns false or has
 * its break flag set. Shared static state is the addon list built by reflection, __current_block
 * for the static Warning/Error helpers, and _specials_dirty, which limits the __azimuth refresh to
 * at most once per frame.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

using LogicException = System.Exception;

/* A new "page" of logic
 * reads a source into commands and parameters
 */
public class LogicItem {
	/// <summary>
	/// When true, process() and the manage helpers log each executed item.
	/// </summary>
	private static bool trace = false;
	/// <summary>
	/// Word separator for parse; spaces inside braces and quotes are masked first, so a whole block
	/// or quoted text stays one word.
	/// </summary>
	private static string[] SPLIT_SPACE = {" "};
	/// <summary>
	/// Statement separator for genblock; semicolons of deeper nesting levels are masked as '¤'
	/// before the split.
	/// </summary>
	private static string[] SPLIT_SC = {";"};

	private string __id;
	/// <summary>
	/// Text this item was parsed from; subscope rewrites copies of it to build substituted blocks.
	/// </summary>
	private string __src_line;
	private string __src_file;
	/// <summary>
	/// Source line number; children copy their parent's, so every statement of a nested block
	/// reports the outer line.
	/// </summary>
	private int    __src_iline;
	/// <summary>
	/// Filled once by the static constructor; every addon is offered unknown commands in addonparse
	/// and receives init() calls.
	/// </summary>
	private static List<ILogicAddon> addons;
	/// <summary>
	/// Set only by the protected constructor (gen, genblock); breaknow walks it upward and static
	/// process copies the parent's source from it.
	/// </summary>
	private LogicItem parent;
	/// <summary>
	/// Reset by static process before the item runs and set by breaknow; checked right after the
	/// item's command returns.
	/// </summary>
	private bool isbreak;

	/* static debugging */
	private static LogicItem __current_block = null;

	/* Shall be set by command codes
	 */
	private InteractiveObject source;
	/// <summary>
	/// True means the next static process call must store __azimuth again; init() also sets it.
	/// </summary>
	private static bool _specials_dirty = true;

	/// <summary>
	/// Child constructor. parse runs before source is assigned, so parse-time warnings have no
	/// context object; genblock sets source afterwards and static process copies it from the parent
	/// at run time.
	/// </summary>
	protected LogicItem(LogicItem s, string id, string src) {
		this.__src_file = s.__src_file;
		this.__src_iline = s.__src_iline;
		this.__id = string.Format(
				"{0}:{1}",
				s.__id,
				id);
		this.__src_line = src;
		this.parent = s;
		parse();
	}

	/// <summary>
	/// Uses the object's transform, so file name, id and source come from that transform.
	/// </summary>
	public LogicItem(GameObject o, string src): this(o.transform, src) {
	}

	/// <summary>
	/// The cast selects the Transform overload; the item gets file "&lt;undefined&gt;", that same
	/// id and no source.
	/// </summary>
	public LogicItem(string src): this((Transform)null, src) {
	}

	/// <summary>
	/// Unity's bool conversion also treats a destroyed transform as missing. The id is the name
	/// plus the instance id as 8 hex digits, so a negative id prints its two's-complement form.
	/// GetComponent may leave source null.
	/// </summary>
	public LogicItem(Transform source, string src) {
		if (source) {
			this.__src_file = source.name;
			this.__id = this.__src_file + ":" + source.GetInstanceID().ToString("x8");
			this.source = source.GetComponent<InteractiveObject>();
		} else {
			this.__src_file = "<undefined>";
			this.__id = this.__src_file;
			this.source = null;
		}
		this.__src_iline = 0;
		this.__src_line = src;
		parse();
	}

	/*
	 * This is the constructor used by LogicFileReader.get
	 */
	public LogicItem(string src, string __src_file, int __src_iline, string id) {
		// No parent is set, so breaknow stops at this item and source stays null until a process
		// call supplies one.
		this.__src_file = __src_file;
		this.__src_iline = __src_iline;
		this.__id = id;
		this.__src_line = src;
		parse();
	}

	/*
	 * Class constructor (static)
	 */
	static LogicItem() {
		/* finds all addons and instanciate them in the 'addons' list */
		addons = new List<ILogicAddon>();
		// Only the assembly declaring ILogicAddon is scanned. Each class assignable to it is
		// created with its parameterless constructor, so every addon is registered before any
		// LogicItem parses.
		Type[] types = typeof(ILogicAddon).Assembly.GetTypes();
		foreach(Type type in types) {
			// Skips interfaces and value types, including ILogicAddon itself, which is assignable
			// to itself.
			if (!type.IsClass)
				continue;
			if (typeof(ILogicAddon).IsAssignableFrom(type))
				register((ILogicAddon) Activator.CreateInstance(type));
		}
	}

	/* Add a logic addon */
	protected static void register(ILogicAddon addon) {
		// List order is the order in which addons receive parse calls.
		addons.Add(addon);
	}

	/// <summary>
	/// Lookup through LogicFileReader; a null result is reported by static process as a null
	/// command.
	/// </summary>
	public static LogicItem[] at(string id) {
		return LogicFileReader.get(id);
	}

	public static bool exists(string id) {
		return LogicFileReader.exists(id);
	}

	/// <summary>
	/// Runs the entry with no explicit source, so each item keeps its own source or takes its
	/// parent's.
	/// </summary>
	public static void process(string id) {
		process(at(id));
	}

	/// <summary>
	/// Resets every addon and forces the next process call to refresh __azimuth.
	/// </summary>
	public static void init() {
		foreach (ILogicAddon addon in addons) {
			addon.init();
		}
		_specials_dirty = true;
	}

	/* define all types of process command */
	public static void process(LogicItem[] lis) {
		process(lis, null);
	}
	public static void process(LogicItem li) {
		process(new LogicItem[] {li}, null);
	}
	/// <summary>
	/// Core runner. It stops after an item whose command returns false (null or unknown command,
	/// break) or whose isbreak was set while it ran. LogicException is an alias of
	/// System.Exception, so any exception ends the array and is logged with source as context.
	/// </summary>
	public static void process(LogicItem[] lis, InteractiveObject source) {
		try {
			if (lis == null) {
				Debug.LogWarningFormat("LogicItem:null command " + source);
				return;
			}

			/* update known environement variables */
			if (_specials_dirty) {
				// The flag is cleared now and re-armed on the next frame, so several process calls
				// in one frame store the azimuth once; outside play mode only init() re-arms it.
				if (Controller.playerExists())
					GameState.store("__azimuth",Controller.getPlayerAzimuth());
				_specials_dirty = false;
				if (Application.isPlaying)
					SceneUtils.instance.nextFrame(() => _specials_dirty = true);
			}

			/* process all packets */
			for (int i = 0; i < lis.Length; i++) {
				// Cleared first so a break from an earlier run of the same item does not stop this
				// run.
				lis[i].isbreak = false;
				// An explicit source overrides the stored one for good. Otherwise the parent's
				// current source is copied at run time, which covers parents whose source changed
				// after genblock copied it.
				if (source != null)
					lis[i].source = source;
				else if (lis[i].parent != null)
					lis[i].source = lis[i].parent.source;

				if (!lis[i].process())
					break;
				// breaknow called from a nested block sets isbreak on this ancestor, so the
				// sequence stops here even though the command returned true.
				if (lis[i].isbreak)
					break;
			}
		} catch (LogicException e) {
			Debug.LogException(e, source);
		}
	}

	/* generate one new logicitem */
	public LogicItem gen(object id, string sourcecode) {
		// The suffix is the object's type name and hash code, e.g. gen(this, ...) gives
		// "LogicItem:" plus this item's hash. The child is parsed at once; its source is only
		// inherited at process time.
		return new LogicItem(this, id.GetType() + ":" + id.GetHashCode(), sourcecode);
	}

	/* execute this logic */
	public bool process() {
		// Marks this item as executing, which makes info/warning/error log a hint and lets static
		// Warning/Error report this item's location.
		__current_block = this;

		if (this.__command != null) {

			if (trace)
				Debug.LogFormat("{0}:{1}:{2}:executing event\n{3}", this.__src_file, this.__src_iline, this.__src_line, this.__id);
			// Points Variable at this item before the command reads any variables, as parse also
			// does.
			Variable.setSource(this);

			// A false result makes the enclosing static process stop its array.
			bool result = this.__command();
			__current_block = null;

			return result;
		} else {
			// A missing command is logged with its location and returns false, which ends the
			// enclosing sequence.
			Debug.LogWarningFormat("{0}:{1}:{2}:null event\n{3}", this.__src_file, this.__src_iline, this.__src_line, this.__id);
			__current_block = null;
			return false;
		}
	}

	/* true line number in the source file */
	public string getSrc() {
		// Format is "file:line:text".
		return this.__src_file + ":" + this.__src_iline + ":" + this.__src_line;
	}

	/* short source line (with basic preprocessing) */
	public string getSrcShort() {
		return this.__src_line;
	}

	/* debug utility method */
	public string getId() {
		return this.__id;
	}

	public InteractiveObject getSource() {
		return this.source;
	}


	/* Command code AccesNull (final) */
	private Func<bool> __command;

	/// <summary>
	/// Public so addons can define commands from their parse. The wrapper always returns true so
	/// the sequence continues; a second definition logs an error but still replaces the first.
	/// </summary>
	public void def(Action a) {
		if (__command != null)
			Debug.LogError("instruction already defined");
		__command = () => { a(); return true; };
	}

	/// <summary>
	/// Lets the command decide whether the sequence continues, as break does.
	/// </summary>
	private void def(Func<bool>a) {
		__command = a;
	}

	/// <summary>
	/// A command that stops its own sequence without setting isbreak, so enclosing sequences
	/// continue.
	/// </summary>
	private void defbreak() {
		__command = () => false;
	}

	/// <summary>
	/// Turns __src_line into __command; sets nothing on failure, which leaves the item as a null
	/// event.
	/// </summary>
	private void parse() {
		try {
			StringBuilder sb = new StringBuilder(this.__src_line.Trim());
			byte depth = 0;
			bool ins= false;
			// Example: "if ok {debug a; debug b}" becomes "if ok {debug^a¤^debug^b}", three words.
			// Quotes toggle ins even inside braces, but spaces there are already '^' when the
			// quote test runs.
			for (int i=0;i<sb.Length; i++) {
				if (sb[i]=='{') depth ++;
				if (sb[i]=='}') depth --;
				if (sb[i]=='"') ins=!ins;
				if (sb[i]==' '&& depth>0) sb[i] = '^';
				if (sb[i]==';'&& depth>0) sb[i] = '¤';
				if (sb[i]==' '&& ins) sb[i] = '\u00A0';
			}
		
			// A lone ";" is kept because the length must exceed one.
			if (sb.Length > 1 && sb[sb.Length - 1] == ';') {
				sb.Remove(sb.Length - 1, 1);
				warning("removed final semi-column");
			}

			// A line that is only a block runs it, as "do {...}".
			if (sb.ToString ().StartsWith ("{"))
				sb = new StringBuilder ("do ").Append (sb);

			// StringSplitOptions.None keeps empty words, so a double space inserts an empty word
			// and shifts every later argument.
			string[] vars = sb.ToString().Split(SPLIT_SPACE, StringSplitOptions.None);
			// Prefetched variables are resolved against this item during parsing.
			Variable.setSource (this);

			// Child blocks are built once at parse time and captured by the closures below.
			LogicItem[] p1, p2;

			// The value is prefetched now and read with asString on each run; without a value the
			// name is stored as 1. Words after the third are ignored.
			if ("store".Equals(vars[0])) {
				if (vars.Length > 2) {
					Variable v1 = Variable.prefetch(vars[2]);
					if (v1.isBlock())
						warning ("a block not declared as litteral will not be parsed");
					def(() => {
							GameState.store(vars[1], v1.asString());
						});
				} else {
					def(() => {
							GameState.store(vars[1], 1);
						});
				}
			}
			else if ("if".Equals(vars[0]) && vars.Length==3) {
				// Exactly three words; the four-word if/else form is matched further down, and
				// other lengths fall through to the addons.
				p1 = genblock(vars[2]);
				def(() => {
						if (GameState.retrb(vars[1])) {
							process(p1);
						}
					});
			}
			else if ("switch".Equals(vars[0])) {
				// One child per word after the variable name, each built with gen; a braced word
				// starts with '{', so the child's parse turns it into "do {...}".
				LogicItem[] blocks = new LogicItem[vars.Length-2];
				for (int i=0; i<blocks.Length;i++)
					blocks[i] = this.gen(this, vars[i+2]);
				def(() => {
						// The stored index is wrapped back into the variable, so each run picks
						// blocks[n % count]. Example: 3 blocks and a stored 4 run blocks[1] and
						// store 1. A negative value wraps from the end: -1 runs blocks[2].
						int i=(GameState.retrn(vars[1])%blocks.Length+blocks.Length)%blocks.Length;
						GameState.store(vars[1],i);
						process(blocks[i]);
					});
			}
			else if ("for".Equals(vars[0])) {
				// The count is re-read through asInt on every iteration. The loop variable is
				// stored before each pass, e.g. "for 3 k {...}" stores 0, 1, 2. A break inside the
				// body does not end the loop early.
				Variable v1 = Variable.prefetch(vars[1]);
				p1 = genblock(vars[3]);
				def(() => {
						for (int i=0; i<v1.asInt(); i++) {
							GameState.store(vars[2], i);
							process(p1);
					}});
			}
			else if ("subscope".Equals(vars[0])) {
				// The block is parsed once; each run substitutes the variable's current value into
				// fresh copies.
				Variable v1 = Variable.prefetch(vars[1]);
				p1 = genblock(vars[2]);
				def(() => { process(subscope(p1, v1.asString())); });
			}
			else if ("if".Equals(vars[0]) && vars.Length==4) {
				p1 = genblock(vars[2]);
				p2 = genblock(vars[3]);
				def(() => {
						if (GameState.retrb(vars[1])) {
							process(p1);
						} else {
							process(p2);
						}});
			}
			else if ("ifeq".Equals(vars[0]) && vars.Length==4) {
				// Compares the stored value of vars[1] with the value of the third word, read as a
				// string on each run.
				Variable v1 = Variable.prefetch(vars[2]);
				p1 = genblock(vars[3]);
				def(() => {
						if (GameState.equals(vars[1], v1.asString())) {
							process(p1);
						}});
			}
			else if ("ifeq".Equals(vars[0]) && vars.Length==5) {
				Variable v1 = Variable.prefetch(vars[2]);
				p1 = genblock(vars[3]);
				p2 = genblock(vars[4]);
				def(() => {
						if (GameState.equals(vars[1], v1.asString())) {
							process(p1);
						} else {
							process(p2);
						}});
			}
			else if ("ifgt".Equals(vars[0]) && vars.Length==4) {
				// True when the variable named by vars[1] is greater than the third word's value
				// read as a float.
				Variable v1 = Variable.prefetch(vars[2]);
				p1 = genblock(vars[3]);
				def(() => {
						if (GameState.greater(vars[1], v1.asFloat())) {
							process(p1);
						}});
			}
			else if ("ifgt".Equals(vars[0]) && vars.Length==5) {
				Variable v1 = Variable.prefetch(vars[2]);
				p1 = genblock(vars[3]);
				p2 = genblock(vars[4]);
				def(() => {
						if (GameState.greater(vars[1], v1.asFloat())) {
							process(p1);
						} else {
							process(p2);
						}});
			}
			else if ("ifnot".Equals(vars[0])) {
				// No else form; any word count of three or more matches here.
				p1 = genblock(vars[2]);
				def(() => {
						if (!GameState.retrb(vars[1])) {
							process(p1);
						}});
			}
			else if ("ifitem:found".Equals(vars[0]) && vars.Length==3) {
				// Tests the game variable that belongs to the named item.
				p1 = genblock(vars[2]);
				def(() => {
						if (GameState.retrb(GameItems.getItem(vars[1]).getVarName())) {
							process(p1);
						}});
			}
			else if ("ifitem:found".Equals(vars[0]) && vars.Length==4) {
				p1 = genblock(vars[2]);
				p2 = genblock(vars[3]);
				def(() => {
						if (GameState.retrb(GameItems.getItem(vars[1]).getVarName())) {
							process(p1);
						} else {
							process(p2);
						}});
			}
			else if ("ifitem:selected".Equals(vars[0]) && vars.Length==3) {
				// Tests the item's selection state at run time rather than its game variable.
				p1 = genblock(vars[2]);
				def(() => {
						if (GameItems.getItem(vars[1]).isSelected()) {
							process(p1);
						}});
			}
			else if ("ifitem:selected".Equals(vars[0]) && vars.Length==4) {
				p1 = genblock(vars[2]);
				p2 = genblock(vars[3]);
				def(() => {
						if (GameItems.getItem(vars[1]).isSelected()) {
							process(p1);
						} else {
							process(p2);
						}});
			}
			else if ("abortfade".Equals(vars[0])) {
				def(() => {
						if (FaderControl.exists()) {
							FaderControl.abort();
						} else
							Debug.LogWarning("FaderControl not initialized!");
					}
				);
			}
			else if ("fadein".Equals(vars[0])) {
				// Calls FaderControl.fadeOutFromBlack with the block as completion callback. If
				// the fader returns false, breaknow stops this sequence and every enclosing one;
				// without a fader the block runs at once.
				p1 = genblock(vars[2]);
				Variable v1 = Variable.prefetch(vars[1]);
				def(() => {
						if (FaderControl.exists()) {
							FaderControl.setSpeed(v1.asFloat());
							if (!FaderControl.fadeOutFromBlack(() => {process(p1);}
									)) {
								Debug.LogWarning("Event aborted: fader busy");
								breaknow();
							}
						} else {
							Debug.LogWarning("FaderControl not initialized!");
							process(p1);
						}
					}
				);
			}
			else if ("fadeout".Equals(vars[0])) {
				// Same pattern as fadein, but through FaderControl.fadeIn.
				p1 = genblock(vars[2]);
				Variable v1 = Variable.prefetch(vars[1]);
				def(() => {
						if (FaderControl.exists()) {
							FaderControl.setSpeed(v1.asFloat());
							if (!FaderControl.fadeIn(() => {process(p1);}
									)) {
								Debug.LogWarning("Event aborted: fader busy");
								breaknow();
							}
						} else {
							Debug.LogWarning("FaderControl not initialized!");
							process(p1);
						}
					}
				);
			}
			else if ("crossfade".Equals(vars[0])) {
				// Four or more words give two speeds; otherwise one speed and the block is the
				// third word.
				if (vars.Length>3) {
					p1 = genblock(vars[3]);
					Variable v1 = Variable.prefetch(vars[1]);
					Variable v2 = Variable.prefetch(vars[2]);
					def(() => {
							if (FaderControl.exists()) {
								FaderControl.setSpeed(v1.asFloat(),v2.asFloat());
								if (!FaderControl.crossFade(() => {process(p1);}
										)) {
									Debug.LogWarning("Event aborted: fader busy");
									breaknow();
								}
							} else {
								Debug.LogWarning("FaderControl not initialized!");
								process(p1);
							}
						}
					);
				} else {
					p1 = genblock(vars[2]);
					Variable v1 = Variable.prefetch(vars[1]);
					def(() => {
							if (FaderControl.exists()) {
								FaderControl.setSpeed(v1.asFloat());
								if (!FaderControl.crossFade(() => {process(p1);}
										)) {
									Debug.LogWarning("Event aborted: fader busy");
									breaknow();
								}
							} else {
								Debug.LogWarning("FaderControl not initialized!");
								process(p1);
							}
						}
					);
				}
			}
			else if ("delay".Equals(vars[0])) {
				// The command returns at once, so statements after it run before the delayed
				// block; without a delay value the block waits one frame.
				if (vars.Length>2) {
					p1 = genblock(vars[2]);
					Variable v1 = Variable.prefetch(vars[1]);
					def(() => {
							SceneUtils.instance.runIn(v1.asFloat(), () => {
								process(p1);
							});
					});
				} else {
					p1 = genblock(vars[1]);
					def(() => {
							SceneUtils.instance.nextFrame(() => {
								process(p1);
							});
					});
				}
			}
			else if ("seek".Equals(vars[0])) {
				// Both values are parsed when the line is parsed; the second defaults to 10.
				float v1 = UTILS.atof(vars[1]);
				float v2 = (vars.Length>2)?UTILS.atof(vars[2]):10f;
				def(() => {
						SceneUtils.instance.seekTime(v1, v2);
				});
			}
			else if ("spanto".Equals(vars[0])) {
				// The target is found at parse time, so it must exist then; the optional third
				// word selects the teleport overload.
				GameObject go2 = GameObject.Find(vars[1]);
				Variable v1 = Variable.prefetch(vars, 2);
				if (!v1.isNull()) {
					def(() => {
							Controller.teleport(go2.transform.position, v1.asFloat());
						});
				} else {
					def(() => {
							Controller.teleport(go2.transform.position);
						});
				}
			}
			else if ("mark-set".Equals(vars[0])) {
				int v1 = UTILS.atoi(vars[1]);
				def(() => {
						Controller.mark(v1);
				});
			}
			else if ("mark-restore".Equals(vars[0])) {
				// The optional third word selects the restore overload.
				int v1 = UTILS.atoi(vars[1]);
				Variable v2 = Variable.prefetch(vars,2);
				if (v2.isVoid()) {
					def(() => {
							Controller.restore(v1);
						});
				} else {
					def(() => {
							Controller.restore(v1, v2.asFloat());
						});
				}
			}
			/* not sure this command is safe... */
			else if ("spanat".Equals(vars[0])) {
				// Target found at parse time; the speed defaults to "0".
				Transform go2 = GameObject.Find(vars[1]).transform;
				Variable v1 = Variable.prefetch(vars, 2, "0");
				def(() => {
						Controller.teleport(go2, v1.asFloat());
					});
			}
			else if ("load".Equals(vars[0])) {
				// Only the first word is used unless a second is present; then the second and
				// third are also passed.
				Variable v1 = Variable.prefetch(vars[1]);
				Variable v2 = Variable.prefetch(vars,2);
				Variable v3 = Variable.prefetch(vars,3);
				if (v2.isVoid()) {
					def(() => {
							SceneloadControler.loadScene(v1.asInt());
						});
				} else {
					def(() => {
							SceneloadControler.loadScene(v1.asInt(), v2.asString(), v3.asFloat());
						});
				}
					
			}
			else if ("fab".Equals(vars[0])) {
				bool v1 = UTILS.atob(vars[1]);
				def(() => {
						FastAccessBarControl.setReady(v1);
				});
			}
			else if ("lock".Equals(vars[0])) {
				bool v1 = UTILS.atob(vars[1]);
				def(() => {
						Controller.lockAvatar(v1);
				});
			}
			else if ("halt".Equals(vars[0])) {
				def(() => {
						Controller.halt();
				});
			}
			else if ("manage".Equals(vars[0])) {
				this.manage(vars);
			}
			/* migrate old managers commmands */
			else if ("ready".Equals(vars[0])
					|| "xchoice-clear".Equals(vars[0])
					|| "xchoice-show".Equals(vars[0])
					|| "xchoice-add".Equals(vars[0])
					|| "xchoice-addtransient".Equals(vars[0])
					|| "mesg".Equals(vars[0])
					|| "process".Equals(vars[0])
					) {
				// Legacy forms are rewritten, e.g. "mesg a b" becomes "manage . mesg a b", where
				// "." means this item's source in manageget.
				string[] nvars =  new string[vars.Length+2];
				nvars[0] = "manage";
				nvars[1] = ".";
				for (int i=0; i<vars.Length; i++)
					nvars[i+2]=vars[i];
				this.manage(nvars);
			}
			else if ("music".Equals(vars[0])) {
				this.music(vars);
			}
			else if ("audiosfx".Equals(vars[0]) && vars.Length < 3) {
				// Two-word form plays the clip at 1; with three words the second is the value and
				// the third the clip.
				Variable v1 = Variable.prefetch(vars[1]);
				def(() => {
						APIGateway.sfxplay(APIGateway.UnityLoadAudioClip(v1.asString()),1);
				});
			}
			else if ("audiosfx".Equals(vars[0]) && vars.Length == 3) {
				Variable v1 = Variable.prefetch(vars[1]);
				Variable v2 = Variable.prefetch(vars[2]);
				def(() => {
						APIGateway.sfxplay(APIGateway.UnityLoadAudioClip(v2.asString()), v1.asFloat());
				});

			}
			else if ("inventory".Equals(vars[0])) {
				this.inventory(vars);
			}
			else if ("message".Equals(vars[0])) {
				// Checked in order: a block as third word is a callback; a block as fourth word
				// means the third is a float; any other third word is that float alone; otherwise
				// the message is shown alone.
				Variable v1 = Variable.prefetch(vars[1]);
				Variable v2 = Variable.prefetch(vars,2);
				Variable v3 = Variable.prefetch(vars,3);
				if (v2.isBlockOrReference()) {
					p1 = genblock(v2.asString());
					def(() => {
						AugmentedPlayerManager.showMessage(v1.asString(),
								() => { process(p1); });
					});
				} else if (v3.isBlockOrReference()) {
					p1 = genblock(v3.asString());
					def(() => {
						AugmentedPlayerManager.showMessage(v1.asString(),
								() => { process(p1); },
								true,
								v2.asFloat());
					});
				} else if (!v2.isVoid()) {
				def(() => {
						AugmentedPlayerManager.showMessage(v1.asString(),
								null,
								true,
								v2.asFloat());
					});
				}else {
				def(() => {
						AugmentedPlayerManager.showMessage(v1.asString(),
								null);
					});
				}

			}
			else if ("object".Equals(vars[0])) {
				this._object(vars);
			}
			else if ("gamesave".Equals(vars[0])) {
				this.gamesave(vars);
			}
			else if ("do".Equals(vars[0])) {
				// A dynamic value is turned into a block on every run; a non-block becomes one
				// child statement; a literal block is parsed once.
				Variable v1 = Variable.prefetch(vars[1]);
				if (v1.isDynamic()) {
					def(() => { process(genblock(v1.asString()));});
				}
				else if (!v1.isBlockOrReference()) {
					LogicItem li = gen(this, v1.asString());
					def(() => { process(li); });
				} else {
					p1 = genblock(v1.asString());
					def(() => { process(p1); });
				}
			}
			else if ("dec".Equals(vars[0])) {
				def(() => { GameState.decr(vars[1]); });
			}
			else if ("inc".Equals(vars[0])) {
				def(() => { GameState.incr(vars[1]); });
			}
			else if ("reset".Equals(vars[0])) {
				def(() => { GameState.reset(vars[1]); });
			}
			else if ("vibrate".Equals(vars[0])) {
				def(() => { APIGateway.UnityVibrate(); });
			}
			else if ("irandom".Equals(vars[0])) {
				// Defines no command, so the unknown-command warning also fires and running the
				// item returns false.
				warning ("irandom (val, min) is deprecated. Use random.floatrange (min, max) instead.");
			}
			else if ("cat".Equals(vars[0])) {
				// Each word's value is fetched on every run and appended to the variable's current
				// value.
				def(() => {
						StringBuilder concat = new StringBuilder(GameState.retr(vars[1]));
						for (int i=2; i<vars.Length; i++) {
							concat.Append(Variable.prefetch(vars[i]).asString());
						}
						GameState.store(vars[1], concat.ToString());
				});
			}
			else if ("expand".Equals(vars[0])) {
				// The parenthesised form is the one subscope uses to read a variable's value; that
				// value is then used as a variable name, and what it names is stored back into
				// vars[1].
				Variable v1 = Variable.prefetch ("(" + vars [1] + ")");
				def (() => {
					GameState.store(vars[1], GameState.retr (v1.asString()));
				});
			}
			else if ("round".Equals(vars[0])) {
				Variable v2 = Variable.prefetch(vars[2]);
				def(() => {
						// Mathf.Round sends halves to the even neighbour, e.g. 2.5 gives 2.
						GameState.store(vars[1], Mathf.Round(v2.asFloat ()));
				});
			}
			else if ("add".Equals(vars[0])) {
				// A missing amount prefetches an empty string.
				Variable v2 = Variable.prefetch(vars,2, string.Empty);
				def(() => { GameState.add(vars[1], v2.asFloat()); });
			}
			else if ("fetchurl".Equals(vars[0])) {
				// The text goes into vars[1] with a ":loaded" flag; on failure only the ":error"
				// flag is set.
				def(() => {
						SceneUtils.instance.fetchTextFromUrl (vars[2],
								(url, text) => {
									GameState.store(vars[1], text);
									GameState.store(vars[1] + ":loaded", 1);
								},
								() => {
									GameState.store(vars[1] + ":error", 1);
								});
				});
			}
			else if ("break".Equals(vars[0])) {
				// breaknow returns false to stop this sequence and flags every ancestor so
				// enclosing sequences stop too.
				def(new Func<bool>(breaknow));
			}
			else if ("debug".Equals(vars[0])) {
				Variable v1 = Variable.prefetch(vars[1]);
				def(() => { Debug.Log(v1.asString()); });
			}
			else if ("debugvar".Equals(vars[0])) {
				Debug.LogWarning("debugvar is obsolete");
				def(() => { Debug.Log(GameState.retr(vars[1])); });
			}
			else if (string.Empty.Equals(vars[0]) || vars[0].StartsWith("//")) {
				// Blank statements, e.g. the empty piece after a block's trailing ';', and "//"
				// lines succeed so they do not stop the sequence.
				def(() => { return true; });
			}
			else if (vars[0].StartsWith("%")) {
				// "%" ids run a logic entry with this item's source.
				def(() => { route(vars[0]); });
			}
			else if (vars[0].StartsWith("@") && vars.Length == 1) {
				def(() => route(vars[0]));
			}
			else if (vars[0].StartsWith("@") && vars.Length > 1) {
				// Dialog whose completion runs the block with this item's source.
				p1 = genblock(vars[1]);
				def(() => routewithcallback (vars[0], p1));
			}
			else {
				// Each addon sees the words and may call def; if several do, the last one wins and
				// def logs an error.
				this.addonparse(vars);
			}

			// {4} is the command word and {5} the word count.
			if (this.__command == null)
				Debug.LogWarningFormat("{0}:{1}:{2}:unknown command: '{4}[{5}]'\n{3}",
						this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[0], vars.Length);

		} catch (LogicException e) {
			// A missing word raises an index error here; it is logged and the item keeps whatever
			// command was set, usually none.
			error ("parse failed");
			Debug.LogException(e);
		}
	}

	/* give parse duty to addons */
	protected void addonparse(string[] vars) {
		foreach(ILogicAddon addon in addons) {
			addon.parse(this, vars);
		}
	}

	/* Allows recursive breakage (from inner to outer) */
	protected bool breaknow() {
		// Recursion flags every ancestor up to the root; the false return stops the caller's own
		// sequence when used as a command.
		if (parent != null) {
			parent.breaknow();
		}
		this.isbreak = true;
		return false;
	}

	/* A subscope is a new set of commands based on a base block
	 * where some variables will be substituted.
	 * ie. process({{ debug (s) }}, (s, "hello")) === process({debug hello});
	 */
	private LogicItem[] subscope(LogicItem[] lis, string v) {
		// Example: with v "s" and s holding hello, "debug (s)" becomes debug "hello". The copies
		// are children of this item via gen.
		LogicItem[] nblock = new LogicItem[lis.Length];
		for (int i=0; i<lis.Length; i++) {
			nblock[i] = gen(this, lis[i].__src_line.Replace("("+v+")", "\"" + 
						Variable.prefetch("("+v+")").asString() + "\""));
		}
		return nblock;
	}

	private void gamesave(string []vars) {
		// Maps each subcommand to a GameState scene call; unknown ones only warn, so the item gets
		// no command.
		if ("initialize".Equals(vars[1])) {
			def(() => GameState.newscene(false));
		} else if ("reset-scene".Equals(vars[1])) {
			def(() => GameState.newscene(true));
		}else if ("keep".Equals(vars[1])) {
			def(() => GameState.keepscene());
		} else
			warning ("unknown gamesave command:" + vars [1]);
	}

	/* logic to find a target transform */
	private void _object(string []vars) {
		// Lookup happens at parse time. If it fails during play, a global search runs next frame
		// and fills the captured go2, which the commands read at run time.
		GameObject go = GameObject.Find(vars[1]);
		Transform go2 = null;
		/* directly possible during start */
		if (go != null) {
			go2 = go.transform;
		} else if (APIGateway.UnityIsPlaying()) {
		/* search all existing objects else */
			/* /!\ We lose the basic 'find' capabilities here.
			 */
			SceneUtils.instance.nextFrame(() => {
				go2 = UTILS.GlobalFind(vars[1]);
				if (null == go2)
			Debug.LogWarningFormat("{0}:{1}:{2}:{3}\tcannot find object: \t{4}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[1]);
			});
		}

		string verb = vars[2];
		/* specific command generation */

		if ("setroot".Equals(verb)) {
			// The new parent is found at parse time; the object is moved to its origin with
			// identity rotation.
			Transform rt = GameObject.Find(vars[3]).transform;
			def(() => {
					go2.SetParent(rt);
					go2.localPosition = Vector3.zero;
					go2.localRotation = Quaternion.identity;
			});
		}
		else if ("mesg".Equals(verb)) {
			this.warning("object " + verb + " is deprecated.");
			// Calls the method named by vars[3] on the object, with the optional fourth word as
			// argument.
			Variable v1 = Variable.prefetch(vars, 4);
			def(() => {
					go2.SendMessage(
							vars[3],
							v1.asString()
					);
			});
		}
		else if ("active".Equals(verb)) {
			this.warning("object " + verb + " is deprecated.");
			// When go2 is still unresolved at parse, activation waits a frame so the deferred
			// search can fill it first.
			bool flag = UTILS.atob(vars[3]);
			if(go2 == null){ 
				def(() => {
					SceneUtils.instance.nextFrame(() => { go2.gameObject.SetActive(flag); });
				});
			} else {
				def(() => {
					go2.gameObject.SetActive(flag);
				});
			}
		} else {
			Debug.LogWarningFormat("{0}:{1}:{2}:unknown object command: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[2]);
		}
	}

	private void inventory(string []vars) {
		// Stays null when no callback block is given.
		Action action = null;
		if("hidelist".Equals(vars[1])) {
			def(() => {
					AugmentedPlayerManager.hideInventory();
			});
		}
		else if("showlist".Equals(vars[1])) {
			if (vars.Length > 2) {
				LogicItem[] lis = this.genblock(vars[2]);
				action = () => { process(lis);};
			}
			def(() => {
					AugmentedPlayerManager.showInventory(action);
			});
		}
		else if("show".Equals(vars[1])) {
			// The title comes from the $found variable; vars[2] names the item and vars[3] is an
			// optional callback.
			Variable v1 = Variable.prefetch("$found");
			string itstring = vars[2];
			if (vars.Length > 3) {
				LogicItem[]lis = this.genblock(vars[3]);
				action = () => {process(lis);};
			}
			def(() => {
					AugmentedPlayerManager.showItem(v1.asString(),
								GameItems.getItem(itstring),
								false,
								action);
			});
		}
		else if("store".Equals(vars[1])) {
			string itstring = vars[2];
			def(() => {
					GameItems.storeItem(itstring);
			});
		}
		else if("remove".Equals(vars[1])) {
			string itstring = vars[2];
			def(() => {
					GameItems.removeItem(itstring);
			});
		}
		else if("close".Equals(vars[1])) {
			def(() => {
					AugmentedPlayerManager.hideItem();
			});
		}
		else if("initialize".Equals(vars[1])) {
			def(() => {
					GameItems.initialize();
					});
		}
		else if("defitem".Equals(vars[1])) {
			// The item is built when the command runs, not at parse time, and its blocks are
			// generated on each run. The scope word is matched case-insensitively against
			// GameState.SCOPE; six or more words add a primary action and label, exactly eight add
			// a secondary one.
			def(()=>{
					GameItems.Item newItem = new GameItems.Item(
							vars[2],
							GameState.mapname(vars[2], (GameState.SCOPE) Enum.Parse(typeof(GameState.SCOPE), vars[3], true)));
					if (vars.Length >= 6) {
						newItem.setPrimary(genblock(vars[4]), vars[5]);
					}
					if (vars.Length == 8) {
						newItem.setSecondary(genblock(vars[6]), vars[7]);
					}
					GameItems.define(newItem);
					});
		} else {
			Debug.LogWarningFormat("{0}:{1}:{2}:unknown inventory command: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[1]);
		}
	}

	private void music(string []vars) {
		// Overloads are chosen by word count: source plus loop flag, source only, or no arguments.
		if("play".Equals(vars[1]) && vars.Length==4) {
			Variable loop = Variable.prefetch(vars[3]);
			Variable src = Variable.prefetch(vars[2]);
			def(() => MusicControl.play(src.asString(), false, loop.asBool()));
		}
		else if("play".Equals(vars[1]) && vars.Length==3) {
			Variable src = Variable.prefetch(vars[2]);
			def(() => MusicControl.play(src.asString(), false));
		}
		else if("play".Equals(vars[1]) && vars.Length==2) {
			def(() => MusicControl.play(false));
		}
		else if("pause".Equals(vars[1]) && vars.Length==2) {
			def(() => MusicControl.pause());
		}
		else if("volume".Equals(vars[1])) {
			Variable volume = Variable.prefetch(vars[2]);
			def(() => MusicControl.volume(volume.asFloat()));
		}
		else if("volume:slide".Equals(vars[1])) {
			// A fifth word is a block run when the slide finishes.
			Variable volume = Variable.prefetch(vars[2]);
			Variable speed = Variable.prefetch(vars[3]);
			if (vars.Length > 4) {
				LogicItem[] lis = this.genblock(vars[4]);
				def(() => MusicControl.slidevolume(volume.asFloat(), speed.asFloat(),
							() => process(lis)));
			} else {
				def(() => MusicControl.slidevolume(volume.asFloat(), speed.asFloat()));
			}
		} else {
			Debug.LogWarningFormat("{0}:{1}:{2}:unknown music command: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[1]);
		}

	}

	/// <summary>
	/// vars[1] is the target id ("." for this item's source) and vars[2] the subcommand.
	/// </summary>
	private void manage(string []vars) {
		if ("ready".Equals(vars[2])) {
			bool flag = UTILS.atob(vars[3]);
			def(() => manageready(vars[1], flag));
		}
		else if ("cube".Equals(vars[2])) {
			Variable v1 = Variable.prefetch(vars[3]);
			def(() => managecube(vars[1], v1.asBool()));
		}
		else if ("xchoice-clear".Equals(vars[2])) {
			def(() => managexchoiceclear(vars[1]));
		}
		else if ("xchoice-show".Equals(vars[2])) {
			// No extra words use defaults; one gives a root transform; two or three mean no root.
			// In those forms the first word decodes as rotate for "true", "." or "up" and as
			// camera-up only for "up". Four words add the root first.
			Variable p1 = Variable.prefetch(vars, 3);
			Variable p2 = Variable.prefetch(vars, 4);
			Variable p3 = Variable.prefetch(vars, 5);
			Variable p4 = Variable.prefetch(vars, 6);
			if (p1.isVoid()) {
				def(() => managexchoiceshow(vars[1]));
			} else if (p2.isVoid()) {
				def(() => managexchoiceshow(
							vars[1],
							p1.asTransformOrSelf(this.source.transform)));
			} else if (p4.isVoid()) {
				def(() => managexchoiceshow(
							vars[1],
							null,
							p1.decode<bool>(false, "true",true,".",true,"up",true),
							p2.asBool(),
							p3.asBool(),
							p1.decode<bool>(false, "up",true)));
			} else {
				def(() => managexchoiceshow(
							vars[1],
							p1.asTransformOrSelf(this.source.transform),
							p2.decode<bool>(false, "true",true,".",true,"up",true),
							p3.asBool(),
							p4.asBool(),
							p2.decode<bool>(false, "up", true)));
			}
		}
		else if ("xchoice-add".Equals(vars[2])) {
			Variable v1 = Variable.prefetch(vars[3]);
			// Label, block, then an optional transient flag defaulting to "false".
			Variable p1 = Variable.prefetch(vars,5, "false");
			LogicItem [] blk = this.genblock(vars[4]);
			def(() => managexchoiceadd(vars[1], v1.asString(), blk, p1.asBool()));
		}
		else if ("xchoice-addtransient".Equals(vars[2])) {
			// Same as xchoice-add with transient forced to true.
			warning ("this syntax is deprecated");
			Variable v1 = Variable.prefetch(vars[3]);
			LogicItem [] blk = this.genblock(vars[4]);
			def(() => managexchoiceadd(vars[1], v1.asString(), blk, true));
		}
		else if ("mesg".Equals(vars[2])) {
			// If the parameter is a block, it is registered with LogicFileReader.addEntry, and the
			// value that call returns becomes the parameter.
			string p1 = vars [3];
			Variable p2 = Variable.prefetch(vars,4);
			if (p2.isBlockOrReference()) {
				p2 = Variable.prefetch(LogicFileReader.addEntry(this.genblock(p2.asString())));
			}
			def(() => managemessage(vars [1], p1, p2.asString()));
		}
		else if ("process".Equals(vars[2])) {
			// The block runs with the target object as source.
			LogicItem [] blk = this.genblock(vars[3]);
			def(() => manageprocess(vars[1], blk));
		}
		else {
			Debug.LogWarningFormat("{0}:{1}:{2}:unknown manage command: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, vars[2]);
		}
	}

	/// <summary>
	/// Like the other manage helpers, it does nothing when the target is missing; manageget has
	/// already logged it.
	/// </summary>
	private void managexchoiceclear(string id) {
		InteractiveObject io = manageget (id);
		if (io != null) {
			io.clearOptions ();
		}
	}
		
	/// <summary>
	/// These defaults apply when xchoice-show has no extra words.
	/// </summary>
	private void managexchoiceshow(string id, 
			Transform root = null,
			bool rotate = true,
			bool translate = true,
			bool scale = true,
			bool cameraisup = false) {
		InteractiveObject io = manageget (id);
		if (io != null) {
			AugmentedPlayerManager.instanciateMC (io, root, rotate, translate, scale, cameraisup);
		}
	}

	private void managexchoiceadd(string id,
			string label,
			LogicItem [] lis,
			bool transient) {
		InteractiveObject io = manageget (id);
		if (io != null) {
			io.addOption (label, lis, transient);
		}
	}
		
	private void manageready(string id, bool b) {
		InteractiveObject io = manageget (id);
		if (io != null) {
			io.setReady (b);
		}
	}
		
	private void managecube(string id, bool b) {
		InteractiveObject io = manageget (id);
		if (io != null) {
			io.setDisplayCube (b);
		}
	}

	private void managemessage(string id, string m, string p) {
		InteractiveObject io = manageget (id);
		/* send */
		if (io != null) {
			if (trace)
				Debug.LogFormat ("LogicItem:managemessage: {0}.{1}({2})", io, m, p);
			io.processMessage (m, p);
		}
	}

	private void manageprocess(string id, LogicItem[] lis) {
		InteractiveObject io = manageget (id);
		/* process */
		if (io != null) {
			if (trace)
				Debug.LogFormat("LogicItem:manageprocess: {0} @ {1}", io, this.__src_line);
			// Passing io as source overwrites the items' stored source, and that change persists
			// after this run.
			process (lis, io);
		}
	}

	/// <summary>
	/// "." resolves to this item's source; any other id goes through InteractiveObject.getIo.
	/// </summary>
	private InteractiveObject manageget(string id) {
		InteractiveObject io = null;
		if (".".Equals (id)) {
			io = this.source;
		} else {
			io = InteractiveObject.getIo (id);
		}
		/* we might not find any interactive object */
		if (io == null) {
			if (".".Equals (id)) {
				Debug.LogWarningFormat ("{0}:{1}:{2}:no source caller: {4}\n{3}",
						this.__src_file, this.__src_iline, this.__src_line, this.__id, this.source);
			} else {
				Debug.LogWarningFormat ("{0}:{1}:{2}:unknown object: {4}\n{3}",
						this.__src_file, this.__src_iline, this.__src_line, this.__id, id);
			}
		}
		return io;
	}

	/// <summary>
	/// Example: the word "{debug^a¤^if^y^{debug^b¤^debug^c}}" loses its braces, is unmasked to
	/// "debug a; if y {debug b; debug c}", re-masked to "debug a; if y {debug^b¤^debug^c}", and
	/// split into two children.
	/// </summary>
	private LogicItem[] genblock(string inblock) {
		string str = inblock;
		if (tracenested)
			Debug.Log (this.__src_iline + "Receive:" + inblock);
		/* return fast if no content */
		if (inblock.Replace (" ", string.Empty).Equals ("{}")) {
			return new LogicItem[0];
		}
		/* remove mustaches */
		if (str.StartsWith ("{")) {
			// An unclosed block is logged but still processed; the Substring below drops its last
			// character anyway.
			if (!str.EndsWith ("}")) {
				this.error ("block not closed or missing ; near " + str.Substring (Math.Max (0, str.LastIndexOf ("^"))));
			}
			str = str.Substring (1, str.Length - 2).Replace ('^', ' ').Replace('¤', ';');
		}
		if (tracenested)
			Debug.Log (this.__src_iline + "     pre-proc1:" + str);
		StringBuilder sb = new StringBuilder(str.Trim());
		// Recounts nesting so only the deeper levels are masked again.
		byte depth = 0;
		for (int i=0;i<sb.Length; i++) {
			if (sb[i]=='{') depth ++;
			if (sb[i]=='}') depth --;
			if (sb[i]==' '&& depth>0) sb[i] = '^';
			if (sb[i]==';'&& depth>0) sb[i] = '¤';
		}

		str = sb.ToString ();

		if (tracenested)
			Debug.Log (this.__src_iline + "     pre-proc2:" + str);
		// None keeps empty pieces; a trailing ';' yields an empty statement, which parses as a
		// no-op.
		string[] lines = str.Split(SPLIT_SC, StringSplitOptions.None);
		LogicItem[] nli = new LogicItem[lines.Length];
		for (int j = 0; j < lines.Length; j++) {
			if (tracenested)
				Debug.Log (this.__src_iline + "     sending:" + lines [j]);
			// Child ids are "line:index"; the source is copied now because the child constructor
			// ran parse without it.
			nli[j] = new LogicItem(this, this.__src_iline + ":" + j, lines[j].Trim());
			nli[j].source = this.source;
		}
		return nli;
	}

	/// <summary>
	/// "%" runs a logic entry with this source; "@" sends a dialog built from SentenceGeneric.
	/// </summary>
	private void route(string id) {
		id = id.Trim();
		if (id.StartsWith("%")) {
			LogicItem.process(LogicItem.at(id), source);
		} else if (id.StartsWith("@")) {
			Dialog dialog = new Dialog (SentenceGeneric.at(id));
			dialog.setSource (id);
			DialogControl.sendDialog(dialog);
		} else {
			Debug.LogWarningFormat("{0}:{1}:{2}:unknown command: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, id);
		}
	}

	/// <summary>
	/// Only dialogs take a callback; it runs the block with this item's source when the dialog
	/// completes.
	/// </summary>
	private void routewithcallback(string id, LogicItem []lia) {
		id = id.Trim();
		if (id.StartsWith("@")) {
			Dialog dialog = new Dialog (SentenceGeneric.at(id), () => LogicItem.process(lia, source));
			dialog.setSource (id);
			DialogControl.sendDialog(dialog);
		} else {
			Debug.LogWarningFormat("{0}:{1}:{2}:routewithcallback only supported for dialogs: {4}\n{3}",
					this.__src_file, this.__src_iline, this.__src_line, this.__id, id);
		}
	}

	/// <summary>
	/// Meant for parse time; if called while an item executes, it also logs a hint to use the
	/// static helpers.
	/// </summary>
	public void info(string mesg) {
		if (LogicItem.__current_block != null)
			Debug.LogWarning("please use runtime function");
		Debug.LogFormat(source, "{0}:{1}:{2}:{3}\n{4}",
				this.__src_file, this.__src_iline, this.__id, mesg, this.__src_line);
	}

	public void warning(string mesg) {
		if (LogicItem.__current_block != null)
			Debug.LogWarning("please use runtime function");
		Debug.LogWarningFormat(source, "{0}:{1}:{2}:{3}\n{4}",
				this.__src_file, this.__src_iline, this.__id, mesg, this.__src_line);
	}

	public void error(string mesg) {
		if (LogicItem.__current_block != null)
			Debug.LogWarning("please use runtime function");
		Debug.LogErrorFormat(source, "{0}:{1}:{2}:{3}\n{4}",
				this.__src_file, this.__src_iline, this.__id, mesg, this.__src_line);
	}

	/// <summary>
	/// Reports the location of the item now executing; outside execution it logs the bare message
	/// after a hint.
	/// </summary>
	public static void Warning(string mesg) {
		if (LogicItem.__current_block == null) {
			Debug.LogWarning("please use local function");
			Debug.LogWarning(mesg);
			return;
		}
		LogicItem bl = __current_block;
		Debug.LogWarningFormat(bl.source, "{0}:{1}:{2}:{3}\n{4}",
				bl.__src_file, bl.__src_iline, bl.__id, mesg, bl.__src_line);
	}

	public static void Error(string mesg) {
		if (LogicItem.__current_block == null) {
			Debug.LogWarning("please use local function");
			Debug.LogError(mesg);
			return;
		}
		LogicItem bl = __current_block;
		Debug.LogErrorFormat(bl.source, "{0}:{1}:{2}:{3}\n{4}",
				bl.__src_file, bl.__src_iline, bl.__id, mesg, bl.__src_line);
	}

	/// <summary>
	/// Being lowercase, this is a separate method from object.ToString.
	/// </summary>
	public string toString() {
		return String.Format("{0}:{1}:{2}", __src_file, __src_iline, __id);
	}

	/// <summary>
	/// Enables genblock's step-by-step logging.
	/// </summary>
	private static bool tracenested = false;
} 
