// Stand-in for Unity's UnityEngine.Input and KeyCode (not Unity's code). There is no device: the
// host sets axes, keys, mouse and acceleration through the setters marked "not Unity's".
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1, Mouse2 }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>True during the frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        /// <summary>Setter not Unity's (the host moves the mouse).</summary>
        public static Vector3 mousePosition { get; set; }
        /// <summary>Setter not Unity's (the host tilts the device).</summary>
        public static Vector3 acceleration { get; set; }

        /// <summary>Not Unity's: the host sets an axis; it keeps its value until set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>Not Unity's: the host presses (down = true) or releases a key or mouse button
        /// (KeyCode.Mouse0 + n); GetKeyDown sees the change during the next frame.</summary>
        public static void SetKey(KeyCode key, bool isDown)
        {
            if (isDown && held.Add(key)) down.Add(key);
            else if (!isDown && held.Remove(key)) up.Add(key);
        }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
    }
}
