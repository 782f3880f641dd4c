using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

/// <summary>
/// Static helpers shared by the game (some as extension methods).
/// </summary>
public static class UTILS {
    private static readonly Regex INT_PREFIX = new Regex(@"^\s*[+-]?\d+");
    private static readonly Regex FLOAT_PREFIX = new Regex(@"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");

    /// <summary>
    /// Milliseconds since start, not slowed or sped by Time.timeScale.
    /// </summary>
    public static long getMS() {
        return (long)(Time.realtimeSinceStartup * 1000f);
    }

    /// <summary>
    /// Wall clock in milliseconds since 1970, comparable across runs.
    /// </summary>
    public static long getRealWorldTimeMS() {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static string getNowTime() {
        return DateTime.Now.ToString("HH:mm");
    }

    /// <summary>
    /// Like C's atoi: the leading integer of s ("12abc" is 12, "3.7" is 3), 0 when there is none.
    /// </summary>
    public static int atoi(this string s) {
        Match m = s == null ? null : INT_PREFIX.Match(s);
        int i;
        if (m == null || !m.Success || !int.TryParse(m.Value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
            return 0;
        return i;
    }

    /// <summary>
    /// Like C's atof: the leading number of s ("1.5s" is 1.5), 0 when there is none.
    /// </summary>
    public static float atof(string s) {
        Match m = s == null ? null : FLOAT_PREFIX.Match(s);
        float f;
        if (m == null || !m.Success || !float.TryParse(m.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            return 0f;
        return f;
    }

    /// <summary>
    /// "true" (any case) or a non-zero number is true; anything else is false.
    /// </summary>
    public static bool atob(string s) {
        if (s == null)
            return false;
        return "true".Equals(s.Trim(), StringComparison.OrdinalIgnoreCase) || atof(s) != 0f;
    }

    public static void nothing() {
    }

    /// <summary>
    /// A random float in [0, max].
    /// </summary>
    public static float randomrange(float max) {
        return UnityEngine.Random.Range(0f, max);
    }

    /// <summary>
    /// Turns a name into an id: lower case, blanks become '-', only letters, digits and "-_:>." are
    /// kept, and a leading '$', '%' or '#' stays. "KILL'EM ALL" gives "killem-all". Idempotent.
    /// </summary>
    public static string toIdString(string s) {
        if (string.IsNullOrEmpty(s))
            return string.Empty;
        StringBuilder sb = new StringBuilder();
        s = s.Trim().ToLowerInvariant();
        for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (char.IsLetterOrDigit(c) || "-_:>.".IndexOf(c) >= 0 || (i == 0 && "$%#".IndexOf(c) >= 0))
                sb.Append(c);
            else if (char.IsWhiteSpace(c))
                sb.Append('-');
        }
        return sb.ToString();
    }

    /// <summary>
    /// The first object of the scene with that name, inactive ones included; null if none.
    /// </summary>
    public static Transform GlobalFind(string name) {
        foreach (Transform t in Resources.FindObjectsOfTypeAll<Transform>()) {
            if (t.name == name && t.gameObject.scene.IsValid())
                return t;
        }
        return null;
    }

    public static string ArrayToString<T>(T[] a) {
        return a == null ? "null" : "[" + string.Join(", ", a) + "]";
    }

    /// <summary>
    /// Calls f on every non-null cell of a 3D array.
    /// </summary>
    public static void Array3Parse<T>(T[,,] a, Action<T> f) {
        foreach (T e in a) {
            if (e != null)
                f(e);
        }
    }

    public static T ParseEnum<T>(string s) where T : struct {
        return (T)Enum.Parse(typeof(T), s, true);
    }

    public static bool isinrange(Vector3 a, Vector3 b, float max) {
        return (a - b).sqrMagnitude <= max * max;
    }

    /// <summary>
    /// Degrees between where 'from' looks and the direction from it to 'to'.
    /// </summary>
    public static float getTransformsAngle(Transform from, Transform to) {
        return Vector3.Angle(from.forward, to.position - from.position);
    }

    /// <summary>
    /// Puts m in the renderer's (own) material slot.
    /// </summary>
    public static void switchMaterial(Renderer r, int slot, Material m) {
        Material[] ms = r.materials;
        ms[slot] = m;
        r.materials = ms;
    }

    public static float luminance(Color c) {
        return 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
    }

    /// <summary>
    /// Scales the brightness (r, g, b) by f; alpha is kept.
    /// </summary>
    public static Color multiplyValue(Color c, float f) {
        return new Color(c.r * f, c.g * f, c.b * f, c.a);
    }

    public static bool approx_hundredth(float a, float b) {
        return Mathf.Abs(a - b) < 0.01f;
    }

    /// <summary>
    /// SHA-1 of the UTF-8 text, as 40 lower-case hex digits.
    /// </summary>
    public static string SH1Hash(string s) {
        using (SHA1 sha = SHA1.Create()) {
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        }
    }

    public static Color cloneWithAlpha(this Color c, float a) {
        return new Color(c.r, c.g, c.b, a);
    }
}
