using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body in a load context of its own, with fresh copies of the game, the stand-ins and
/// the host, so the statics one test leaves (singletons, caches, Firebase state, the engine's
/// scene) never reach the next; each run also gets an empty data folder (GAME_DATA_DIR). The body
/// is a lambda that captures nothing: it is found by name and called in the new context.
/// </summary>
public static class Isolated
{
    static readonly string[] OWN = { "Game", "UnityEngine", "Firebase", "Cardboard", "Host", "Game.Tests" };

    public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>Runs the body with a fresh data folder, deleted afterwards.</summary>
    public static void Run(Action body)
    {
        string data = NewDataDir();
        try { Run(body, data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } }
    }

    /// <summary>Runs the body on the given data folder, kept afterwards: a later run on it is the
    /// game started again on the same device.</summary>
    public static void Run(Action body, string data)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
        var context = new Context();
        try
        {
            MethodInfo m = body.Method;
            Type t = context.LoadFromAssemblyName(typeof(Isolated).Assembly.GetName()).GetType(m.DeclaringType.FullName, true);
            object target = m.IsStatic ? null : t.GetField("<>9", BindingFlags.Static | BindingFlags.Public)?.GetValue(null) ?? Activator.CreateInstance(t);
            t.GetMethod(m.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }

    class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(OWN, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
}

/// <summary>Starts the game as the host does and opens one of its scenes directly.</summary>
public static class Kit
{
    public static void Open(int buildIndex)
    {
        Program.Boot();
        EngineHost.Run(() => UnityEngine.SceneManagement.SceneManager.LoadScene(buildIndex));
        EngineHost.Frames(2);
    }

    /// <summary>One line of logic, run on the loop as the game runs its events.</summary>
    public static void Logic(string line) => EngineHost.Run(() => LogicItem.process(new LogicItem(line)));

    /// <summary>What the game prints while the action runs.</summary>
    public static string Printed(Action a)
    {
        var o = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(o); }
        return w.ToString();
    }

    /// <summary>Typed commands, as a player gives them to the host.</summary>
    public static void Type(params string[] commands)
    {
        foreach (string c in commands) Program.Command(c);
    }
}
