// Plays the game's part: loads the plugin as BepInEx does, runs frames, and takes commands from
// standard input that make worlds of ships and carts, printing the minimap's pins after each.
using DudeWheresMyBoat;
using System.Globalization;
using UnityEngine;

public static class Program
{
    private const float FrameTime = 0.02f;
    /// <summary>
    /// Maps the names used in spawn commands to their objects so that move and destroy can find
    /// them; nothing here clears it on logout.
    /// </summary>
    private static readonly Dictionary<string, ZDO> _objects = new();
    public static GameObject Plugin = null!;

    public static void Main()
    {
        Start();
        // Blank lines and lines starting with # are skipped; each other command is echoed, run,
        // and followed by the current pins.
        for (string? line; (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            Console.WriteLine(line);
            Run(line);
            PrintPins();
        }
        // Destroying the plugin object at the end of input calls its OnDestroy, and the pins
        // printed afterwards show what it left on the minimap.
        Plugin.Destroy();
        Console.WriteLine("quit");
        PrintPins();
    }

    // The game starts at its main menu, with no world.
    public static void Start()
    {
        Plugin = new GameObject("BepInEx_Manager");
        Plugin.AddComponent<DudeWheresMyBoatPlugin>();
        // One frame runs the plugin's Update before any world exists, as at the game's main menu.
        Engine.Step(FrameTime);
    }

    public static void Run(string line)
    {
        var args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (args[0])
        {
            case "login":
                ZDOMan.instance = new ZDOMan();
                // Each word after login becomes a prefab with a Piece whose icon sprite bears that
                // word, so "login VikingShip Cart" gives two prefabs.
                ZNetScene.instance = new ZNetScene(args.Skip(1).Select(MakePrefab).ToArray());
                Minimap.instance = new Minimap();
                break;
            case "logout":
                ZDOMan.instance = null;
                ZNetScene.instance = null;
                Minimap.instance = null;
                break;
            case "spawn":
                _objects[args[1]] = ZDOMan.instance.CreateNewZDO(Position(args, 3), args[2]);
                break;
            case "move":
                _objects[args[1]].SetPosition(Position(args, 2));
                break;
            case "destroy":
                ZDOMan.instance.DestroyZDO(_objects[args[1]]);
                break;
            case "set":
                // As the game's settings screen does, the plugin's ConfigEntry gets the new value.
                var entry = typeof(DudeWheresMyBoatPlugin).GetField("_" + args[1])!.GetValue(null)!;
                var value = entry.GetType().GetProperty("Value")!;
                value.SetValue(entry, Convert.ChangeType(args[2], value.PropertyType, CultureInfo.InvariantCulture));
                break;
            case "wait":
                // Steps fixed 0.02-second frames until the summed time reaches the argument, so
                // "wait 1" runs roughly 50 frames, give or take one from float rounding.
                for (float t = 0; t < Number(args[1]); t += FrameTime) Engine.Step(FrameTime);
                break;
        }
    }

    /// <summary>
    /// Each pin prints as name, position and the name of the sprite whose m_name matches its type,
    /// or the type's enum name if none does; with no minimap there are no pins.
    /// </summary>
    public static IEnumerable<string> Pins() => Minimap.instance?.m_pins.Select(pin =>
        $"{pin.m_name} {pin.m_pos} {Minimap.instance.m_icons.Find(icon => icon.m_name == pin.m_type)?.m_icon.name ?? pin.m_type.ToString()}")
        ?? Enumerable.Empty<string>();

    private static void PrintPins()
    {
        foreach (var pin in Pins()) Console.WriteLine("  " + pin);
    }

    private static GameObject MakePrefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<Piece>().m_icon = new Sprite { name = name };
        return prefab;
    }

    /// <summary>
    /// The two numbers become x and z with y at 0, so "spawn c Cart 5 5" gives (5, 0, 5).
    /// </summary>
    private static Vector3 Position(string[] args, int at) =>
        new Vector3(Number(args[at]), 0, Number(args[at + 1]));

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
