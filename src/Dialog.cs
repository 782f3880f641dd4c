/*
 * Holds an ordered array of sentences and steps through it with an index, timing each sentence in
 * milliseconds from the moment it was taken. The completion callback runs only when the owner
 * calls doCallback.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

public class Dialog
{

  private SentenceGeneric[] s;
  private long ms = 0;
  private int i = 0;

  public Dialog(SentenceGeneric[] s, Action callback) : this(s)
  {
    this.callback = callback;
  }

  private Action callback = new Action( UTILS.nothing );
  private String source = "<>";
  private bool first = true;

  public Dialog(SentenceGeneric[] s)
  {
    this.s = s;

  }

  public void reset()
  {
    this.ms = 0;
    this.i = 0;
  }

  public Dialog append(SentenceGeneric[] a)
  {
    SentenceGeneric[] n = new SentenceGeneric[ s.Length + a.Length];

    s.CopyTo( n, 0 );
    a.CopyTo( n, s.Length );

    // The returned dialog gets neither this dialog's callback nor its source, and its position
    // starts at zero.
    return new Dialog( n );
  }

  public bool hasNext()
  {
    return (i<s.Length);
  }

  public bool isOver()
  {
    // Duration is in seconds and the clock in milliseconds, so a 2.0 second sentence taken at 5000
    // ms is over once the clock passes 7000.
    return !hasNext() && UTILS.getMS()-ms > s[i-1].duration*1000;
  }

  public bool isFirst()
  {
    return this.first;
  }

  public bool isNextSentenceReady()
  {
    return i==0 || (UTILS.getMS()-ms > s[i-1].duration*1000);
  }

  public bool isSentenceStarted()
  {
    return UTILS.getMS()-ms > 300;
  }

  public SentenceGeneric getNextSentence()
  {
    this.first = false;
    ms = UTILS.getMS();
    return s[i++];
  }

  public String getSource()
  {
    return this.source;
  }

  public void setSource(String s)
  {
    this.source = s;
  }

  public void doCallback(  )
  {
    this.callback();
  }
}
