/*
 * Builds a static table that maps event ids to ordered lists of LogicItem. INIT clears the table,
 * then loads the level's asset followed by the common asset. readTextAsset drops comment lines and
 * turns each blank line into a marker followed by a line number. LOAD splits the text at those
 * markers, folds braces, and files each content line under the most recent id line that starts
 * with "%". get, exists, getKeys and addEntry read or extend the same table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class LogicFileReader {
    public static readonly bool trace = false;

    public static bool initialized = false;

    private static Dictionary<string, List<LogicItem>> EVENTS = new Dictionary<string, List<LogicItem>>();

    private static readonly string NESTED_MARKER = "<!>";

    private static readonly string[] SPLIT_MARKER = new string[] {
        "<!>"
    };

    private static readonly string[] SPLIT_CRLF = new string[] {
        "\r\n"
    };

    private static int genid = 0;

    public static LogicItem[] get(string id) {
        // Ids starting with "@" skip the table and yield a single item built from the id itself.
        if (id.StartsWith("@")) {
            return new LogicItem[] {
                new LogicItem(id, "<>", 0, id)
            };
        }
        if (!EVENTS.ContainsKey(id)) {
            UnityEngine.Debug.LogWarning("Event sequence does not exist:" + id);
            // A missing id returns null, not an empty array, so callers must check.
            return null;
        }
        return EVENTS[id].ToArray();
    }

    public static string addEntry(LogicItem[] lia) {
        // The counter survives INIT, so keys keep rising, as in "%<runtime-0>" then
        // "%<runtime-1>". Add throws if a loaded file already used that key.
        string key = "%<runtime-" + genid++ + ">";
        EVENTS.Add(key, new List<LogicItem>(lia));
        return key;
    }

    public static bool exists(string id) {
        return EVENTS.ContainsKey(id);
    }

    public static string[] getKeys() {
        string[] keys = new string[EVENTS.Keys.Count];
        EVENTS.Keys.CopyTo(keys, 0);
        return keys;
    }

    public static void INIT() {
        initialized = true;
        // Clearing first keeps a repeated INIT from duplicating items, but it also drops entries
        // added through addEntry.
        EVENTS.Clear();
        LogicItem.init();
        string assetName = "logic_" + APIGateway.UnityLevelName();
        TextAsset ta = APIGateway.UnityLoadTextAsset(assetName);
        LOAD(ta);
        // Blocks in the common file that reuse a level event id are appended after the level's
        // items.
        assetName = "logic_common";
        ta = APIGateway.UnityLoadTextAsset(assetName);
        LOAD(ta);
        UnityEngine.Debug.Log("[ENGINE] Resources: logic_" + APIGateway.UnityLevelName() + ".txt logic file loaded. " + EVENTS.Count + " events read.");
    }

    private static void LOAD(TextAsset ta) {
        // A missing asset is skipped silently.
        if (ta == null) {
            return;
        }
        List<LogicItem> list = null;
        // readTextAsset starts with line 1's number and writes a marker plus the next line number
        // for each blank line, so each chunk starts with that number and holds one block.
        string[] chunks = readTextAsset(ta).Split(SPLIT_MARKER, StringSplitOptions.None);
        string eventId = null;
        foreach (string chunk in chunks) {
            // For example, "a\r\n{\r\nb;\r\n}" folds to "a{b;}", so a braced block becomes one
            // item.
            string cleaned = chunk.Replace("\t", string.Empty).Replace("\r\n{", "{").Replace("\r\n}", "}")
                .Replace("}{", "} {")
                .Replace("{\r\n", "{")
                .Replace(";\r\n", ";");
            int lineNumber = -1;
            string[] lines = cleaned.Split(SPLIT_CRLF, StringSplitOptions.None);
            foreach (string line in lines) {
                // The first line of a chunk is its line number, not content. A chunk follows a
                // blank line, so it ends the event even when folding took the last line break.
                if (lineNumber < 0) {
                    lineNumber = UTILS.atoi(line);
                    eventId = null;
                } else if (line.StartsWith("%") && eventId == null) {
                    eventId = line;
                } else if (line.Trim().Length <= 0) {
                    // An empty line, such as the one left after a chunk's final line break, closes
                    // the event.
                    eventId = null;
                } else if (eventId != null) {
                    if (trace) {
                        UnityEngine.Debug.LogFormat("{0}:{1}:{2}\n{3}", ta.name, lineNumber, eventId, line);
                    }
                    if (!EVENTS.ContainsKey(eventId)) {
                        EVENTS.Add(eventId, list = new List<LogicItem>());
                    } else {
                        list = EVENTS[eventId];
                    }
                    list.Add(new LogicItem(line, ta.name, lineNumber, eventId));
                } else {
                    // Content that appears before any "%" id line is reported and dropped.
                    UnityEngine.Debug.LogWarningFormat("{2}:{1}:orphan event: {0} ", line, lineNumber, ta.name);
                }
            }
        }
    }

    protected static string readTextAsset(TextAsset ta) {
        StringReader stringReader = new StringReader(ta.text);
        // The seeded "1" gives the first chunk its line number.
        StringBuilder stringBuilder = new StringBuilder("1\r\n");
        string line = null;
        int lineNumber = 0;
        while ((line = stringReader.ReadLine()) != null) {
            // Skipped lines are counted too, so recorded numbers match the source file.
            lineNumber++;
            if (!line.Trim().StartsWith("#")) {
                if (line.Trim().StartsWith("//")) {
                    continue;
                }
                if (string.IsNullOrEmpty(line.Trim())) {
                    stringBuilder.AppendFormat(NESTED_MARKER + "{0}", lineNumber + 1).Append("\r\n");
                } else {
                    stringBuilder.Append(line.Trim()).Append("\r\n");
                }
            }
        }
        stringReader.Close();
        return stringBuilder.ToString();
    }
}
