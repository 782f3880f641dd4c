// The start: plays Unity's part for the game library. It registers the scenes the game loads by
// build index (Scenes.cs), loads index 0 as Unity does, and reads the player's typed commands,
// one a line, running the frame loop between them. The game's log goes to the console.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    const string USAGE = "usage: look YAW PITCH [ROLL] | lookat NAME | trigger | tilt left|right | flick left|right | key NAME | axis NAME VALUE | click NAME | drag DX DY | type NAME TEXT | frames N | wait SECONDS | show | quit";

    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Boot();
        EngineHost.Frame();
        string line;
        while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (!Command(line)) break;
        }
    }

    /// <summary>Loads build index 0 as Unity does, on a phone whose accelerometer reads gravity.</summary>
    public static void Boot()
    {
        Input.acceleration = new Vector3(0, -1, 0);
        Scenes.Register();
        EngineHost.LoadFirstScene();
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    public static bool Command(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float f(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        try
        {
            switch (w[0])
            {
                case "quit": return false;
                case "look": Head(f(1), f(2), w.Length > 3 ? f(3) : 0); break;
                case "lookat": LookAt(Named(w[1])); break;
                case "trigger": Cardboard.SDK.Triggered = true; break;
                case "tilt": Input.SetAxis("Tilting", Side(w[1])); EngineHost.Frame(); Input.SetAxis("Tilting", 0); break;
                case "flick":
                    Vector3 e = Cardboard.SDK.HeadRotation.eulerAngles;
                    Cardboard.SDK.HeadRotation = Quaternion.Euler(e.x, e.y, -30 * Side(w[1]));
                    EngineHost.RunSeconds(0.3f);
                    Cardboard.SDK.HeadRotation = Quaternion.Euler(e.x, e.y, 0);
                    break;
                case "key":
                    KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                    Input.SetKey(k, true); EngineHost.Frame(); Input.SetKey(k, false); break;
                case "axis": Input.SetAxis(string.Join(" ", w[1..^1]), f(w.Length - 1)); break;
                case "drag": EngineHost.Run(() => UIControls.instance.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(f(1), f(2)) })); break;
                case "click": Click(Named(w[1])); break;
                case "type": EngineHost.Run(() => Named(w[1]).GetComponent<InputField>().text = string.Join(" ", w.Skip(2))); break;
                case "frames": EngineHost.Frames(int.Parse(w[1])); return true;
                case "wait": EngineHost.RunSeconds(f(1)); return true;
                case "show": Show(); return true;
                default: Console.WriteLine(USAGE); return true;
            }
            EngineHost.Frame();
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is ArgumentException || ex is NullReferenceException)
        {
            Console.WriteLine(USAGE);
        }
        return true;
    }

    static float Side(string s) => s == "left" ? -1 : s == "right" ? 1 : throw new ArgumentException(s);

    static GameObject Named(string name) =>
        Resources.FindObjectsOfTypeAll<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy)?.gameObject
        ?? throw new ArgumentException("no object named " + name);

    /// <summary>The head pose the headset reports: yaw to the right, pitch up, roll to the left.</summary>
    static void Head(float yaw, float pitch, float roll) => Cardboard.SDK.HeadRotation = Quaternion.Euler(-pitch, yaw, roll);

    /// <summary>Turns the head so the gaze meets the object: the view is the headset's pose added to
    /// the desktop view (UnityControl's turn).</summary>
    static void LookAt(GameObject target)
    {
        Vector3 d = target.transform.position - Camera.main.transform.position;
        Vector3 extra = UnityEngine.Object.FindObjectOfType<UnityControl>()?.transform.eulerAngles ?? Vector3.zero;
        float yaw = MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        float pitch = MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg;
        Head(Mathf.DeltaAngle(extra.y, yaw), pitch + Mathf.DeltaAngle(0, extra.x), 0);
    }

    /// <summary>A UI button is pressed; anything else gets a desktop mouse click where it shows on screen.</summary>
    static void Click(GameObject target)
    {
        Button b = target.GetComponent<Button>();
        if (b != null)
        {
            if (b.interactable) EngineHost.Run(() => b.onClick.Invoke());
            else Console.WriteLine(target.name + " is not interactable");
            return;
        }
        Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
        Input.SetKey(KeyCode.Mouse0, true); EngineHost.Frame(); Input.SetKey(KeyCode.Mouse0, false);
    }

    /// <summary>Prints the texts on screen and what the gaze is on.</summary>
    static void Show()
    {
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            if (!string.IsNullOrEmpty(t.text)) Console.WriteLine("  [{0}] {1}", t.name, t.text.Replace("\n", " / "));
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (!string.IsNullOrEmpty(t.text)) Console.WriteLine("  [{0}] {1}", t.name, t.text.Replace("\n", " / "));
        foreach (InputField t in UnityEngine.Object.FindObjectsOfType<InputField>())
            Console.WriteLine("  [{0}] input: {1}", t.name, t.text);
        InteractiveObject io = Controller.isInstanciated() ? InteractiveObject.getCio() : null;
        if (io != null)
            Console.WriteLine("  gaze: {0} [{1} | {2} | {3}]", io.name, io.getSightHint(), io.getLeftHint(), io.getRightHint());
        if (Controller.isInstanciated())
            Console.WriteLine("  player: {0} heading {1:F0} {2}", Controller.getPlayerTransform().position, Controller.getPlayerAzimuth(),
                Controller.isWalkingFast() ? "running" : Controller.isWalking() ? "walking" : "still");
        Console.WriteLine("  scene: {0}", APIGateway.UnityLevelName());
    }
}
