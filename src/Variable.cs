using UnityEngine;

/// <summary>
/// A value of the logic language, kept as the source token and read when asked:
/// word = itself, "text" = the text (LogicItem.parse turned its spaces into no-break spaces),
/// (name) = GameState.retr(name), $label = GameState.retrl(label), {block} = raw.
/// A void variable (no token) reads null.
/// </summary>
public class Variable {
    private static LogicItem source;
    private readonly string token;

    private Variable(string token) {
        this.token = token;
    }

    /// <summary>
    /// The item being parsed or run, named in warnings.
    /// </summary>
    public static void setSource(LogicItem li) {
        source = li;
    }

    public static Variable prefetch(string token) {
        if (token != null && token.StartsWith("\"") && (token.Length < 2 || !token.EndsWith("\"")) && source != null)
            source.warning("unterminated string: " + token);
        return new Variable(token);
    }

    public static Variable prefetch(string[] v, int i) {
        return prefetch(v, i, null);
    }

    public static Variable prefetch(string[] v, int i, string def) {
        return prefetch(i < v.Length ? v[i] : def);
    }

    public static bool isBlockOrReference(string token) {
        return token != null && (token.StartsWith("{") || isDynamic(token) || token.StartsWith("%") || token.StartsWith("@"));
    }

    private static bool isDynamic(string token) {
        return token.Length > 1 && token.StartsWith("(") && token.EndsWith(")");
    }

    public string asString() {
        if (token == null)
            return null;
        if (isDynamic(token))
            return GameState.retr(token.Substring(1, token.Length - 2));
        if (token.StartsWith("$"))
            return GameState.retrl(token);
        if (token.Length > 1 && token.StartsWith("\"") && token.EndsWith("\""))
            return token.Substring(1, token.Length - 2).Replace('\u00A0', ' ');
        return token;
    }

    public float asFloat() {
        return UTILS.atof(asString());
    }

    public int asInt() {
        return UTILS.atoi(asString());
    }

    public bool asBool() {
        return UTILS.atob(asString());
    }

    /// <summary>
    /// The object named by the value, inactive ones included; null when there is none.
    /// </summary>
    public Transform asTransform() {
        string s = asString();
        return string.IsNullOrEmpty(s) ? null : UTILS.GlobalFind(s);
    }

    public Transform asTransformOrSelf(Transform self) {
        return ".".Equals(asString()) ? self : asTransform();
    }

    /// <summary>
    /// Maps the value through key/value pairs: decode(false, "up", true) is true for "up".
    /// </summary>
    public T decode<T>(T def, params object[] keyValuePairs) {
        string s = asString();
        for (int i = 0; i + 1 < keyValuePairs.Length; i += 2) {
            if (keyValuePairs[i].ToString().Equals(s))
                return (T)keyValuePairs[i + 1];
        }
        return def;
    }

    /// <summary>
    /// Absent: the argument was not given.
    /// </summary>
    public bool isVoid() {
        return token == null;
    }

    /// <summary>
    /// Reads null: absent, or a (name) that is not set.
    /// </summary>
    public bool isNull() {
        return asString() == null;
    }

    public bool isBlock() {
        return token != null && token.StartsWith("{");
    }

    public bool isDynamic() {
        return token != null && isDynamic(token);
    }

    public bool isBlockOrReference() {
        return isBlockOrReference(token);
    }
}
