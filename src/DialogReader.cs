/*
 * Loads dialog scripts into a static map from sentence lists keyed by their @ header line, and
 * stores $ macros into game state. INIT clears the map, then for the current level and for the
 * common file picks a custom, built-in or English text and parses it. PARSE walks the lines,
 * tracking the open dialog or macro until an empty line closes it. PREFETCH_CUSTOM fetches .txt
 * files from a device folder into customlangs, which TRY consults only when the alpha build flag
 * is set.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;


public class DialogReader
{
  public static bool initialized = false;

  private static readonly string[] SPLIT_FIELDS = new string[] { "||" };
  private static readonly string[] SPLIT_LF = new string[] { "\n" };


  /// <summary>
  /// Keys are whole, untrimmed header lines with the @ included, so trailing spaces become part of
  /// the key.
  /// </summary>
  private static System.Collections.Generic.Dictionary<String, System.Collections.Generic.List<SentenceGeneric>> DIALOGS = new System.Collections.Generic.Dictionary<String, System.Collections.Generic.List<SentenceGeneric>>();
  private static System.Collections.Generic.Dictionary<string, string> customlangs = new System.Collections.Generic.Dictionary<string, string>();

  private static bool customloaded = false;

  private static FileInfo[] langs;

  /// <summary>
  /// Unknown ids give null after a warning; known ids give a new array filled from the stored list.
  /// </summary>
  public static SentenceGeneric[] get(String id)
  {
    if (!DIALOGS.ContainsKey(id))
    {
        UnityEngine.Debug.LogWarning("Requested dialog not loaded:" + id);
        return null;
    }
    return DIALOGS[id].ToArray();
  }

  public static String[] getKeys()
  {
    String[] s = new String[DIALOGS.Keys.Count];
    DIALOGS.Keys.CopyTo(s,0 );
    return s;
  }


  private static String TRY( SystemLanguage sl, string label)
  {
    if (GameState.retrb("__alphabuild"))
    {
      String filename = "data://" + sl.ToString() + "_" + label + ".txt";
      if (DialogReader.customlangs.ContainsKey(filename))
      {
        Debug.Log("Resources: Custom locale " + sl.ToString() + " found for " + label);
        return filename;
      }
    }

    if(APIGateway.UnityTextAssetExists(sl.ToString() + "_" + label))
    {
      Debug.Log("Resources: Locale " + sl.ToString() +" found for "+ label);
      return sl.ToString() +"_" + label;
    }

    if (!SystemLanguage.English.Equals(sl))
    {
      Debug.Log("[ENGINE] Resources: " + sl.ToString() + " not found for " + label + ". Will Falback to English.");
    }

    return SystemLanguage.English.ToString() + "_" + label;
  }  
 

  /// <summary>
  /// Custom names take their text from customlangs, while a built-in asset that fails to load is
  /// skipped without a message.
  /// </summary>
  private static void LOAD(String filename)
  {
    if (filename.StartsWith("data://"))
    {
      PARSE(filename, DialogReader.customlangs[filename]);
      return;
    }

    TextAsset ta = APIGateway.UnityLoadTextAsset(filename);
    if (ta == null)
    {
      return;
    }
    
    PARSE(ta.name, ta.text);
  }

  /// <summary>
  /// The level file is parsed before common, so a dialog id found in both gets the common sentences
  /// appended after the level ones.
  /// </summary>
  public static void INIT(SystemLanguage sl, bool commononly = false)
  {
    DialogReader.initialized = true;
    DIALOGS.Clear();
    String f;
    if (!commononly)
    {
      f = TRY(sl, APIGateway.UnityLevelName());
      LOAD(f);
    }
    f = TRY(sl, "common");
    LOAD(f);


    // Warns about each displayed line over 36 characters without rejecting the sentence; lines are
    // split on real newlines, which the \n escapes were already turned into.
    foreach(System.Collections.Generic.List<SentenceGeneric> dialog in DIALOGS.Values)
    {
      foreach (SentenceGeneric sentence in dialog)
      {
        if (typeof(SentenceText).IsAssignableFrom(sentence.GetType()))
        {
          foreach (string l in ((SentenceText)sentence).str.Split(SPLIT_LF, System.StringSplitOptions.None))
          {
            if (l.Length > 36)
            {
              Debug.LogWarningFormat("{2}:sentence '{0}' too long ({1})", l, l.Length, sentence.getSource());
            }
          }
          
        }

      }
    }

    Debug.Log("[ENGINE] Resources: " + DIALOGS.Count + " dialogs read.");
  }

  /// <summary>
  /// Lines starting with # or // are comments. An @ line opens a dialog, "$name value" stores a
  /// one-line macro, a lone $name starts a multi-line macro, and an empty line closes whichever is
  /// open. Sentence lines are speaker||mood||text or speaker||mood||seconds||text.
  /// </summary>
  private static void PARSE( string res, string data)
  {
    if (data == null) return;

    StringReader reader = new StringReader(data);

    System.Collections.Generic.List<SentenceGeneric> currentDialog = null;
    System.Text.StringBuilder macroText = null;

    String[] p = null;

    String line = null;
    String hook = null;
    String macroKey = null;
    int i = 0;

    while ((line = reader.ReadLine()) != null)
    {
      i++;

      if (line.StartsWith("#"))
      {
        // comment
      }
      else
      {
        if (line.Trim().StartsWith("//"))
        {
          // comment bis
          continue;
        }
        try
        {
          if (line.StartsWith("@"))
          {
            // declaring a dialog
            hook = line;
            continue;
          }
          if (line.StartsWith("$"))
          {
            if (hook != null)
            {
              UnityEngine.Debug.LogWarningFormat("{1}:{0}:ambiguous line declaration for {2}. Line ignored: {3}\n", i , res, hook, line);
              continue;
            }
          
            // declaring a macro
            // single line or two line declarations
            int j = line.Trim().IndexOf(" ");

            // For "$name Hello\nWorld" the key is $name and the stored value is Hello, a real
            // newline, and World.
            if (j > 0)
            {
              // single line
              GameState.store(line.Substring(0, j), line.Substring(j).Trim().Replace(@"\n", "\n"));
            }
            else
            {
              macroKey = line.Trim();
              macroText = new System.Text.StringBuilder();
            }
            continue;
          }

          if (line.Trim().Length <= 0)
          {
            // empty line
            hook = null;
            if (macroKey != null)
            {
              macroText = macroText.Replace(@"\n", "\n");
              if (macroText.Length > 0)
              {
                // The removed character is the newline appended after the final line, so a macro
                // of lines a and b is stored as a, newline, b.
                macroText.Remove(macroText.Length - 1, 1); // removes the last \n
              }

              GameState.store(macroKey, macroText.ToString());
              macroText = null;
              macroKey = null;
            }
          }
          else
          {

            if (hook != null)
            {
              SentenceGeneric sg = null;
              if (!DIALOGS.ContainsKey(hook))
              {
                DIALOGS.Add(hook, currentDialog = new System.Collections.Generic.List<SentenceGeneric>());
              }
              else
              {
                currentDialog = DIALOGS[hook];
              }

              if (line.StartsWith("$"))
              {
                Debug.LogWarningFormat("{2}:{1}:files contains logic: {0}", line, i, res);
              }
              else
              {
                p = line.Trim().Split(SPLIT_FIELDS, System.StringSplitOptions.None);

                // Three fields make a sentence whose duration comes from its word count. A fourth
                // field moves the text after an explicit duration, and any fields beyond the
                // fourth are ignored.
                if (p.Length < 3)
                {
                  Debug.LogWarningFormat("{2}:{1}:incomplete sentence: {0} ", line, i, res);
                }
                else
                {
                  if (p.Length == 3)
                  {
                    currentDialog.Add(sg = new SentenceText(CHAR.Key(p[0]), MOOD.Key(p[1]), p[2].Replace(@"\n", "\n")));
                  }
                  else
                  {
                    // The duration is read with a dot, whatever the device locale.
                    currentDialog.Add(sg = new SentenceText(CHAR.Key(p[0]), MOOD.Key(p[1]), float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture), p[3].Replace(@"\n", "\n")));
                  }

                  if (sg != null)
                  {
                    // The source is the file name and line number, which the long-line warning in
                    // INIT reports.
                    sg.setSource(String.Format("{0}:{1}", res, i));
                  }
                }
              }
            }
            else if (macroKey != null)
            {
              macroText.Append(line).Append("\n");
            }
            else
            {
              UnityEngine.Debug.LogWarningFormat("{2}:{1}:orphan sentence: {0} ", line, i, res);
            }
          }
        }
        catch
        {
          // Logs file, line number, open header and the line itself, then rethrows so the whole
          // load stops.
          Debug.LogErrorFormat("{1}:{0}:parse error {2}:{3}.\n", i, res, hook, line);
          throw;
        }
      }
    }

    // A macro still open at the end of the data is not stored, while sentences of an open dialog
    // have already been kept.
    if (hook != null || macroKey != null)
    {
      Debug.LogWarningFormat("{0}:missing final empty line", res);
    }

    reader.Close();

  }

  public static void PREFETCH_CUSTOM()
  {
    if (DialogReader.customloaded)
    {
      return;
    }

    String langloadfolder = @"/storage/emulated/0/.tits/lang/";
    DirectoryInfo d = new DirectoryInfo(langloadfolder);
    if (!d.Exists)
    {
      return;
    }

    Debug.Log("Resources: custom lang folder found.");

    // Keeps files from all subfolders whose extension is exactly .txt.
    DialogReader.langs = d.GetFiles("*.*", SearchOption.AllDirectories).Where(f => Path.GetExtension(f.Name).Equals(".txt")).ToArray();

    foreach (FileInfo lang in langs)
    {
      SceneUtils.instance.fetchTextFromUrl("file://" + lang.FullName, (u, s) =>
      {
        String name2 = new FileInfo(u).Name;
        Debug.Log("Resources: Adding custom language file: " + name2);
        // A file name found in two subfolders keeps the file fetched last.
        DialogReader.customlangs["data://" + name2] = s;
      },
      () =>
      {
        Debug.LogError("Resources: Error loading custom lang file:" + lang.FullName);
      }
      );

    }

    // Set once the fetches are requested, whatever their outcome, so later calls return at once.
    DialogReader.customloaded = true;
  }

}
