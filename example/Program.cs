// The start: does Unity's part and no more. It sets the game data and save folders, registers the scenes, loads
// Startup and runs the frames; it reads one command a line from standard input and prints the screen after each:
//   wait SECONDS            runs frames for that long
//   OBJECT.METHOD [ARG]     calls that public method (or sets that property) on the named active object
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Player
{
    /// <summary>Sets the folders, registers the scenes and loads Startup, as launching the app does.</summary>
    public static void Launch(string dataFolder, string saveFolder, bool release = false)
    {
        // Clears every object, behaviour, coroutine and scene builder, and sets the clock to zero,
        // so a second Launch starts from nothing; the builders have to be registered after this,
        // because LoadScene looks Startup up among them.
        Host.Reset();
        Application.streamingAssetsPath = dataFolder;
        Application.persistentDataPath = saveFolder;
        Debug.isDebugBuild = !release;
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Startup");
    }

    /// <summary>Carries out one command line; returns false when it can't.</summary>
    public static bool Do(string line)
    {
        // Splits at the first space only: "Title.Say two words" gives "Title.Say" and the argument
        // "two words", so an argument may contain spaces.
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        if (parts[0] == "wait")
        {
            // The invariant culture makes "0.5" parse as half a second whatever the machine's
            // locale is.
            if (parts.Length < 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                Console.WriteLine("No seconds to wait: " + line);
                return false;
            }
            Host.Run(seconds);
            return true;
        }
        int dot = parts[0].IndexOf('.');
        // A first part without a dot, such as "Title", gives no target and is reported as no
        // active object.
        var target = dot < 0 ? null : Find(parts[0].Substring(0, dot));
        if (target == null)
        {
            Console.WriteLine("No active object: " + line);
            return false;
        }
        // While the current EventSystem is turned off, commands are refused, as a click or drag
        // would be.
        if (EventSystem.current != null && !EventSystem.current.enabled)
        {
            Console.WriteLine("(input is off while the scene changes)");
            return false;
        }
        string member = parts[0].Substring(dot + 1), arg = parts.Length > 1 ? parts[1] : null;
        foreach (var c in target.GetComponents<Component>())
        {
            // A method whose parameter count fits the command comes first (none without an
            // argument, one with it); otherwise any one-parameter method is taken, so
            // "Pager.OnDrag" with no argument still reaches OnDrag(PointerEventData) and Parse
            // gives it a zero delta.
            var method = c.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == (arg == null ? 0 : 1))
                ?? c.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == 1);
            var property = c.GetType().GetProperty(member);
            var field = c.GetType().GetField(member);
            try
            {
                // Method first, then writable property, then field; a component with none of them
                // is skipped, and the first one that has one ends the loop.
                if (method != null)
                {
                    var ps = method.GetParameters();
                    method.Invoke(c, ps.Length == 0 ? null : new[] { Parse(arg, ps[0].ParameterType) });
                }
                else if (property != null && property.CanWrite) property.SetValue(c, Parse(arg, property.PropertyType));
                else if (field != null) field.SetValue(c, Parse(arg, field.FieldType));
                else continue;
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown by the called member is logged as a script error, and the
                // command still returns true.
                Debug.LogException(e.InnerException);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Console.WriteLine("Bad argument for " + member + ": " + line);
                return false;
            }
            return true;
        }
        Console.WriteLine("No such method: " + line);
        return false;
    }

    static GameObject Find(string name)
    {
        // Goes through the Transforms to reach the objects; with duplicate names, the first one
        // found is used.
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    static object Parse(string arg, Type type)
    {
        // For a pointer event the argument is the horizontal delta: "-40" gives (-40, 0); this
        // comes before the null check, so a missing argument gives (0, 0).
        if (type == typeof(PointerEventData)) return new PointerEventData { delta = new Vector2(arg == null ? 0 : float.Parse(arg, CultureInfo.InvariantCulture), 0) };
        // With no argument, value types get their default (zero or false) and other types get
        // null.
        if (arg == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        // For a component type the argument names an object and that object's component of the
        // type is passed; an unknown name passes null.
        if (typeof(Component).IsAssignableFrom(type)) return Find(arg)?.GetComponent(type);
        if (type == typeof(GameObject)) return Find(arg);
        // Anything else goes through Convert.ChangeType, so "3" becomes the int 3; text that can't
        // convert throws, and Do reports it as a bad argument.
        return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    public static void Main(string[] args)
    {
        // --release may stand anywhere; the other arguments are the data folder and then the save
        // folder, each with a default.
        bool release = args.Contains("--release");
        var paths = args.Where(a => a != "--release").ToArray();
        Launch(paths.Length > 0 ? paths[0] : Path.Combine(AppContext.BaseDirectory, "StreamingAssets"),
            paths.Length > 1 ? paths[1] : Path.Combine(Environment.CurrentDirectory, "save"), release);
        // Thirty frames run so the loaded scene's scripts can start before the first screen is
        // printed.
        Host.Run(1);
        Console.Write(Host.Render());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines and lines starting with # are skipped without running a frame.
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            Do(line);
            // One frame follows every command, failed or not, before the screen is printed.
            Host.Step();
            Console.Write(Host.Render());
        }
    }
}
