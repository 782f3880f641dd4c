/*
 * Base unit of a dialog: a duration in seconds, a source label for warnings, and the dialog it
 * belongs to, set through onfocus when the dialog control takes it.
 */
using System;

public class SentenceGeneric
{
  /// <summary>
  /// Read by the field initializer, so a change affects only sentences created afterwards.
  /// </summary>
  public static float DEFAULT_DURATION = 2.0f;

  public float duration = DEFAULT_DURATION;

  protected String source=null;
  public void setSource(String s)
  { this.source = s; }
  public String getSource()
  {
    return this.source;
  }
  protected Dialog d;

  [System.Obsolete]
  public Action Call
  {
    get; private set;
  }

  public SentenceGeneric() { }

  public SentenceGeneric( float d){
    this.duration = d;
  }

  [System.Obsolete]
  public SentenceGeneric(float d, Action a){
    this.Call = a;
    this.duration = d;
  }

  public static SentenceGeneric[] at(String id)
  {
    return DialogReader.get(id);
  }

  [System.Obsolete]
  public static SentenceGeneric[] exec(Action a)
  {
    return new SentenceGeneric[]{ new SentenceGeneric( DEFAULT_DURATION, a) };
  }

  public void onfocus(Dialog d)
  {
    this.d = d;
  }
}
