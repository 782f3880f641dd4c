/*
 * Drives a text terminal with a fixed buffer of rows, filled at a static cursor that every
 * terminal shares. Awake must run first, since it creates the rows and one quad selector for every
 * two rows, stacked downward. define arms the selector at half the cursor with a LogicItem.
 * Staring at an armed selector grows a progress bar while it holds control. A right tilt processes
 * that selector's items, and a left tilt processes the items set by defineback. clear empties the
 * rows, disarms every selector and resets the cursor.
 */
using System;
using System.Text;
using UnityEngine;

public class TerminalManager : MonoBehaviour {
	public TextMeshManager.OVERLAY overlay;

	private String[] rows;
	private GameObject[] colliders;
	private MonitorSelector[] selectors;
	private TextMesh _text;
	/// <summary>
	/// Static, so each terminal's Awake overwrites the collider size and offset shared by all
	/// terminals.
	/// </summary>
	private static Vector3 _scale;
	private static Vector3 _offset;

	[Header("Sub components")]
	public CardboardAudioSource audiosrc;
	public AudioClip hoversound;
	public AudioClip activatesound;
	public Material selector;
	public Material activeselector;
	public Material progress;

	protected LogicItem[] back;
	public InteractiveObject interactionsource;

	[Header("Parameters")]
	public bool SHOW_CUBE = true;
	public short MAX_ROWS = 16;
	public short MAX_COLS = 42;
	public float IO_DISTANCE = 0.8f;
	public InteractiveObject.STARE_TIME staretime = InteractiveObject.STARE_TIME.FAST;

	public VRUI_LAYER vruilayer = VRUI_LAYER.DEFAULT;

	private static readonly string[] SPLIT_LINE = { "\n" };
	public static bool trace =false;

	/// <summary>
	/// Each selector quad sits 0.0325 units below the previous one.
	/// </summary>
	private static Vector3 _step = new Vector3(0f, -0.0325f, 0f);

	/// <summary>
	/// Static, so all terminals share one write cursor. Lines written at or past MAX_ROWS are not
	/// shown.
	/// </summary>
	static byte cline = 0;

	[Obsolete] public static void activate(TerminalManager tm) {
	}

	public void pushemptyline() {
		// The post-increment writes at the current cursor and then advances it, so the byte cursor
		// wraps to 0 after 255.
		pushline(cline++, String.Empty);
	}

	public void pushline(string m) {
		// StringSplitOptions.None keeps empty pieces, so "a\n\nb" fills three rows and advances
		// the cursor by 3.
		foreach (String line in m.Split(SPLIT_LINE, StringSplitOptions.None)) {
			pushline(cline++, line);
		}
	}

	public void jumpto(string m) {
		// The parsed value is cast to byte, so only its low 8 bits survive; for example, 300
		// becomes 44.
		cline = (byte) UTILS.atoi(m);
	}

	public void display(string m) {
		setText(m);
	}

	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void clear() {
		for(int l=0; l<rows.Length; l++) {
			rows[l] = null;
		}
		for (int i = 0; i < selectors.Length; i++) {
			selectors[i].s = null;
			selectors[i].deactivateselector();
		}
		cline = 0;
		setText("_");
	}

	public void defineback(string m) {
		back = LogicItem.at(m);
	}

	public void bip() {
		audiosrc.PlayOneShot(activatesound);
	}
	public void blip() {
		audiosrc.PlayOneShot(hoversound);
	}

	public void sound(string ac) {
		audiosrc.PlayOneShot(APIGateway.UnityLoadAudioClip(ac));
	}

	public void define(string m) {
		// Two rows map to one selector, so with cline at 5 the item goes to selector 2.
		int id = cline / 2;
		// After a full page there is no row left to select.
		if (id >= selectors.Length) return;
		// Replaces any item previously defined on this selector.
		selectors[id].s = new LogicItem[] {new LogicItem(transform, m)};
		selectors[id].activateselector();
	}

	[Obsolete] public void activate()   { activate(this);}
	[Obsolete] public void deactivate() {     setText("_");}

	private void Awake() {
		_text = GetComponentInChildren<TextMesh>();

		TextMeshManager.adjustLayer(_text, overlay);

		setText("_");

		// Integer division: the default 16 rows give 8 selectors and colliders.
		rows = new String[MAX_ROWS];
		colliders = new GameObject[MAX_ROWS/2];
		selectors = new MonitorSelector[MAX_ROWS/2];

		// Width grows with MAX_COLS; the default 42 gives 0.33 units.
		_scale = new Vector3(0.0078571429f * MAX_COLS, 0.03125f, 0.01f);
		// Shifting by half the width puts each quad's left edge at the terminal's origin.
		_offset = new Vector3(_scale.x/2, -0.016f, 0f);

		// The terminal reports UNDEFINED through getLayer while it is inactive in the hierarchy.
		Controller.addLayerControl(getLayer);

		for (int i = 0; i < MAX_ROWS/2; i++) {
			colliders[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
			colliders[i].name = "selector-"+i;
			colliders[i].transform.SetParent(transform);
			// Swaps the primitive's MeshCollider for a BoxCollider.
			Destroy(colliders[i].GetComponent<MeshCollider>());
			colliders[i].AddComponent<BoxCollider>();
			colliders[i].transform.localRotation = Quaternion.identity;
			colliders[i].transform.localScale = _scale;
			colliders[i].transform.localPosition = _offset + (_step * i);
			APIGateway.UnityNoShadowNoProbe(colliders[i].GetComponent<Renderer>());

			selectors[i] = colliders[i].AddComponent<MonitorSelector>();
			selectors[i].termmanager = this;
			selectors[i].distance = IO_DISTANCE;
			selectors[i].showcube = SHOW_CUBE;
			selectors[i].getManager().set2Phase3DMode();
		}

		if (trace && interactionsource == null)
			Debug.LogWarning(String.Concat(this, " source not set."));
	}

	private VRUI_LAYER getLayer() {
		return gameObject.activeInHierarchy ? vruilayer : VRUI_LAYER.UNDEFINED ;
	}

	public class MonitorSelector : InteractionManager {

		public LogicItem[] p;
		public LogicItem[] s;
		public TerminalManager termmanager;

		private MeshRenderer r;
		public float distance;

		private GameObject progressbar;
		/// <summary>
		/// Local coordinates of the quad: the bar sits above its centre and toward the viewer. Its
		/// x position and width are set in progressloop.
		/// </summary>
		private Vector3 pbarpos = new Vector3( 0.0f, 0.55f, -0.25f );
		private Vector3 pbarsize = new Vector3( 0.0f, 0.066f,  1.0f );
	
		protected override void onAwake() {
			// A selector accepts no interaction until define calls activateselector.
			manager.setReady(false);

			manager.setDistance(distance);
			manager.setDisplayCube(showcube);
			manager.activeEvent = InteractiveObject.EVENT_ACCEPT.DIRECT_OFF;
			manager.alwaysUI = true;
			manager.setStareTime(termmanager.staretime);

			manager.msgreceiver = termmanager.gameObject.transform;

			manager.vruiLayer = termmanager.vruilayer;

			r = GetComponent<MeshRenderer>();
			r.material = termmanager.selector;
			setlabel (string.Empty);


			progressbar = GameObject.CreatePrimitive(PrimitiveType.Quad);
			progressbar.name = transform.name + "_progressbar";
			progressbar.transform.SetParent(transform);

			Destroy( progressbar.GetComponent<MeshCollider>());

			progressbar.transform.localRotation = Quaternion.identity;
			progressbar.transform.localPosition = pbarpos;
			progressbar.transform.localScale = pbarsize;
			APIGateway.UnityNoShadowNoProbe(progressbar.GetComponent<Renderer>());
			progressbar.GetComponent<MeshRenderer>().material = termmanager.progress;

			progressbar.SetActive(false);			
		}

		protected void progressloop()
			{ progressloop(InteractiveObject.getStareProgress()); }
		protected void progressloop(float f) {
			pbarsize.x = f;
			// Keeps the bar's left edge at the quad's left edge (-0.5); for example, f = 0.4 gives
			// a centre of -0.3, spanning -0.5 to -0.1.
			pbarpos.x = -0.5f + pbarsize.x/2;
			progressbar.transform.localPosition = pbarpos;
			progressbar.transform.localScale = pbarsize;

			// Polls every 0.05 s only while this selector keeps control, so losing control ends
			// the loop.
			if (!manager.hasControl()) return;

			SceneUtils.instance.runIn(0.05f, progressloop);
		}

		public void activateselector() {
			manager.setReady(true);
			r.enabled = true;
		}

		public void deactivateselector () {
			manager.setReady(false);
			r.enabled = false;
		}

		public override void onControl() {
			termmanager.audiosrc.PlayOneShot(termmanager.hoversound);
			r.material = termmanager.activeselector;
		
			progressbar.SetActive(true);
			progressloop();
		}

		public override void onRelease() {
			reset();
		}

		public override void onRightTilt() {
			termmanager.audiosrc.PlayOneShot(termmanager.activatesound);

			// Without an interactionsource, the selector's own manager is passed to
			// LogicItem.process.
			LogicItem.process(s, (termmanager.interactionsource == null) ? manager : termmanager.interactionsource );
		}

		public override void onLeftTilt() {
			termmanager.audiosrc.PlayOneShot(termmanager.activatesound);

			// The back items are shared by every selector of this terminal.
			LogicItem.process(termmanager.back, (termmanager.interactionsource == null) ? manager : termmanager.interactionsource );
		}

		protected void reset () {
			r.material = termmanager.selector;
			progressbar.SetActive(false);
		}
	}

	private void pushline(int l, string text) {
		if (l < rows.Length) rows[l] = text;
	}

	/// <summary>
	/// Sets the text.
	/// </summary>
	/// <param name="t">The Text.</param>
	private void setText(String t) {
		_text.text = t;
	}

	private void displaybuffer() {
		StringBuilder sb = new StringBuilder();

		// Null rows become empty lines, so the text always has rows.Length lines, each ending in a
		// newline.
		for(int l=0; l<rows.Length; l++) {
			if(rows[l] == null) {
				sb.Append("\n");
			} else {
				sb.Append(rows[l]).Append("\n");
			}
		}

		setText(sb.ToString());
	}

}
