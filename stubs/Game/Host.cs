/*
 * Stand-in for the game that loads the plugin: it does the host's part and no more. As BepInEx does,
 * it creates every [BepInPlugin] class of the plugin assemblies, registers each in
 * Chainloader.PluginInfos, logs it and calls its Awake. Then it runs frames as Unity does: each frame
 * steps the Start coroutines and calls OnGUI for the frame's input event, then Layout, then Repaint.
 * Each typed command is one frame, after which the window that the Repaint drew is printed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using PikuConfigurator;
using UnityEngine;

namespace Game
{
    public class Host
    {
        private const string Commands =
            "commands: key <KeyCode>, click <n>, text <n> <text>, slide <n> <value>, drag <dx> <dy>, quit";

        private readonly List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
        private readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public Host(string gameDir)
        {
            Paths.GameRootPath = Path.GetFullPath(gameDir);
            Directory.CreateDirectory(Path.Combine(Paths.GameRootPath, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(Paths.GameRootPath, "BepInEx", "LogOutput.log"), "");
            Chainloader.PluginInfos.Clear();
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            ManualLogSource log = new ManualLogSource("BepInEx");
            Assembly[] assemblies = { typeof(ConfiguratorPlugin).Assembly, typeof(Host).Assembly };
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type t in assembly.GetTypes())
                {
                    BepInPlugin meta = (BepInPlugin)Attribute.GetCustomAttribute(t, typeof(BepInPlugin));
                    if (meta == null) continue;
                    // Creates each plugin with Activator.CreateInstance, unlike BepInEx, which
                    // adds every plugin as a component to a GameObject so that Unity runs its
                    // Awake at once; here no Awake runs until the loop below, after all plugins
                    // exist.
                    BaseUnityPlugin plugin = (BaseUnityPlugin)Activator.CreateInstance(t);
                    PluginInfo info = new PluginInfo();
                    info.Metadata = meta;
                    info.Instance = plugin;
                    Chainloader.PluginInfos[meta.GUID] = info;
                    log.LogInfo("Loading [" + meta.Name + " " + meta.Version + "] " + meta.GUID);
                    plugins.Add(plugin);
                }
            }
            foreach (BaseUnityPlugin plugin in plugins) Call(plugin, "Awake");
            foreach (BaseUnityPlugin plugin in plugins)
            {
                IEnumerator start = Call(plugin, "Start") as IEnumerator;
                if (start != null) coroutines.Add(start);
            }
            // The start frames, until every Start coroutine has run to its end.
            while (coroutines.Count > 0) Frame(null);
        }

        private static object Call(BaseUnityPlugin plugin, string name)
        {
            MethodInfo m = plugin.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return m != null ? m.Invoke(plugin, null) : null;
        }

        private void Frame(Event input)
        {
            for (int i = coroutines.Count - 1; i >= 0; i--)
                if (!coroutines[i].MoveNext()) coroutines.RemoveAt(i);
            // Hands the input event to OnGUI before any Layout pass, unlike Unity, which sends a
            // Layout event ahead of each other event.
            if (input != null) Pass(input);
            Pass(new Event { type = EventType.Layout });
            GUILayout.Drawn.Clear();
            Pass(new Event { type = EventType.Repaint });
        }

        private void Pass(Event e)
        {
            Event.current = e;
            foreach (BaseUnityPlugin plugin in plugins) Call(plugin, "OnGUI");
        }

        // Runs one command as one frame and returns what it printed.
        public string Run(string command)
        {
            string[] w = command.Split(new char[] { ' ' }, 3);
            Event e = new Event();
            switch (w[0])
            {
                case "key":
                    e.type = EventType.KeyDown;
                    e.keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                    break;
                case "click":
                case "text":
                case "slide":
                    e.type = EventType.MouseUp;
                    e.control = int.Parse(w[1]);
                    if (w[0] != "click") e.input = w.Length > 2 ? w[2] : "";
                    break;
                case "drag":
                    e.type = EventType.MouseDrag;
                    e.delta = new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture),
                        float.Parse(w[2], CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new ArgumentException("unknown command: " + command + "\n" + Commands);
            }
            Frame(e);
            return Print();
        }

        private string Print()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in GUILayout.Drawn) sb.AppendLine(line);
            sb.AppendLine("cursor: " + (Cursor.visible ? "visible" : "hidden") + ", " + Cursor.lockState);
            return sb.ToString();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project stubs/Game -- <game folder>");
                return 1;
            }
            Host game = new Host(args[0]);
            Console.WriteLine(Commands);
            Console.Write(game.Print());
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try { Console.Write(game.Run(line)); }
                catch (Exception ex) { Console.WriteLine(ex.InnerException != null ? ex.InnerException.Message : ex.Message); }
            }
            return 0;
        }
    }
}
