/*
 * A spoken line with speaker, mood and text, defaulting to the player's own character and a
 * neutral mood. Constructors without a duration derive one from the text.
 */
using System;
using UnityEngine;

	public class SentenceText : SentenceGeneric
	{

    
    private static float AUTOLENP = 1.2f;

		public static MOOD DEFAULT_MOOD = MOOD.NEUTRAL;
		public static CHAR DEFAULT_CHAR = CHAR.SELF;

	public String str;
	public MOOD mood = DEFAULT_MOOD;
	public CHAR who = DEFAULT_CHAR;

	public SentenceText (CHAR c, MOOD m, float d, String s) {
		this.mood = m;
		this.duration = d;
        this.str = s;
		this.who = c;
	}

	public SentenceText (CHAR c, float d, String s) {
		
		this.duration = d;
        this.str = s;
		this.who = c;
	}

	public SentenceText (CHAR c, MOOD m, String s) {
    str = s;
    this.mood = m;
		this.who = c;
    this.duration = auto(s);
	}

	public SentenceText (MOOD m, float d, String s) {
		this.mood = m;
        this.duration = d;
        this.str = s;
	}

	public SentenceText ( MOOD m, String s) {
    str = s;
		this.mood = m;
    this.duration = auto(s);
	}

	public SentenceText ( float d, String s) {
    this.duration = d;
    this.str = s;
		this.duration = d;
	}

	public SentenceText ( CHAR c, String s) {
    this.str = s;
		this.who = c;
    this.duration = auto(s);
	}

	public SentenceText ( String s) {
    this.str = s;
    this.duration = auto(s);
	}

  /// <summary>
  /// Counts space-separated words at 0.25 seconds each plus 1.2, so "Hi there you" gives 3 × 0.25 +
  /// 1.2 = 1.95 seconds. An empty string still counts as one word.
  /// </summary>
  private float auto( String s)
  {
    return s.Split(' ').Length * 250 / 1000f + AUTOLENP;
  }

  
}
