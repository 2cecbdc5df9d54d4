// The host's part: loads the mod as MelonLoader does, builds the game's few objects in code and
// runs one frame for each line of standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;

namespace ShowBoltSize.Example
{
    public static class Game
    {
        public static MelonMod Mod { get; private set; }

        /// <summary>
        /// Builds the scene before loading the mod. After each input line has run as a frame, it
        /// prints the line, every GUI line that frame drew, and the tightness and material of Bolt8
        /// and Bolt10, so the output shows what the mod changed.
        /// </summary>
        public static void Main()
        {
            BuildScene();
            LoadMod();
            string line;
            // Frames count from 1, and the loop ends when standard input ends and ReadLine returns
            // null.
            for (int frame = 1; (line = Console.ReadLine()) != null; frame++)
            {
                Frame(line);
                Console.WriteLine($"frame {frame}: {line}");
                foreach (var drawn in Host.Drawn)
                    Console.WriteLine("  gui " + drawn);
                foreach (var name in new[] { "Bolt8", "Bolt10" })
                {
                    var bolt = GameObject.Find(name);
                    var mat = Material(bolt);
                    // Ints(bolt)[0] is BoltTightness because AddBolt always puts it first among
                    // the bolt's ints.
                    Console.WriteLine($"  {name}: BoltTightness {Ints(bolt)[0].Value}, shader {mat.shader.name}, queue {mat.renderQueue}, _Color {mat.GetColor("_Color")}");
                }
            }
        }

        public static void LoadMod()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ShowBoltSize.dll"));
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            Console.WriteLine($"Loading {info.Name} v{info.Version}");
            // info.Type names the mod class. CreateInstance needs a parameterless constructor, and
            // the cast throws if the type does not derive from MelonMod.
            Mod = (MelonMod)Activator.CreateInstance(info.Type);
            Mod.OnInitializeMelon();
        }

        /// <summary>
        /// Creates the highlight shader so that Shader.Find can return it, a camera at the origin
        /// facing +z that becomes Camera.main, and a SelectItem object that holds the wrench size.
        /// It also adds two bolts 0.6 ahead of and 0.2 below the camera, with sizes 0.8 and 1.0.
        /// </summary>
        public static void BuildScene()
        {
            // No reference is kept; the constructor adds the shader to Host.Shaders, which is
            // where Shader.Find looks.
            new Shader("GUI/Text Shader");
            new GameObject("Main Camera").AddComponent<Camera>();
            // OldWrench starts at 0, and Frame's wrench= word writes FloatVariables[0], so it has
            // to stay the first float.
            AddFsm(new GameObject("SelectItem"), "Selection").Variables.FloatVariables = new[] { new FsmFloat { Name = "OldWrench" } };
            AddBolt("Bolt8", new Vector3(0f, -0.2f, 0.6f), 0.8f, 0.02f);
            AddBolt("Bolt10", new Vector3(0.3f, -0.2f, 0.6f), 1.0f, 0.02f, new FsmInt { Name = "MaxTightness", Value = 12 });
        }

        /// <summary>
        /// A bolt root with its Screw FSM (BoltTightness first among its ints), and a child that
        /// holds its collider and renderer.
        /// </summary>
        public static GameObject AddBolt(string name, Vector3 position, float boltsize, float colliderRadius, params FsmInt[] moreInts)
        {
            var root = new GameObject(name);
            root.transform.position = position;
            var screw = AddFsm(root, "Screw");
            screw.Variables.FloatVariables = new[] { new FsmFloat { Name = "Boltsize", Value = boltsize } };
            // BoltTightness starts at 0 at index 0, and any extra ints follow it in the order
            // given, for example MaxTightness 12 on Bolt10.
            screw.Variables.IntVariables = new[] { new FsmInt { Name = "BoltTightness" } }.Concat(moreInts).ToArray();

            var mesh = new GameObject(name + "Mesh");
            mesh.transform.parent = root.transform;
            mesh.transform.position = position;
            mesh.AddComponent<SphereCollider>().radius = colliderRadius;
            // Each bolt gets its own Standard material at queue 2000 with a grey _Color, the look
            // that BoltTests calls Plain.
            var mat = new Material(new Shader("Standard")) { renderQueue = 2000 };
            mat.SetColor("_Color", new Color(0.5f, 0.5f, 0.5f, 1f));
            mesh.AddComponent<Renderer>().materials = new[] { mat };
            return root;
        }

        /// <summary>
        /// Takes the first renderer found on the bolt or its children, depth first, and that
        /// renderer's first material; for AddBolt's bolts this is the mesh child's only material.
        /// An object with no renderer throws IndexOutOfRangeException.
        /// </summary>
        public static Material Material(GameObject bolt) => bolt.GetComponentsInChildren<Renderer>()[0].materials[0];

        /// <summary>
        /// Reads the first PlayMakerFSM on the object itself, which for AddBolt's bolts is the
        /// Screw FSM.
        /// </summary>
        public static FsmInt[] Ints(GameObject bolt) => bolt.GetComponents<PlayMakerFSM>()[0].Fsm.Variables.IntVariables;

        public static void Frame(string line)
        {
            // Clearing the previous frame's input and drawn lines first means Host.Drawn ends up
            // holding only this frame's GUI output.
            Host.ClearFrame();
            var camera = Camera.main.transform;
            // Words apply left to right, and a later aim= replaces an earlier one. For example,
            // "Alpha2 wrench=1.2 aim=Bolt8" presses Alpha2, sets OldWrench to 1.2 and points the
            // camera from the origin towards (0, -0.2, 0.6).
            foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // For a word with no '=', IndexOf gives -1 and value is the whole word; only the
                // prefix branches read it.
                string value = word.Substring(word.IndexOf('=') + 1);
                if (word.StartsWith("wrench="))
                    GameObject.Find("SelectItem").GetComponents<PlayMakerFSM>()[0].Fsm.Variables.FloatVariables[0].Value = Number(value);
                else if (word == "aim=none")
                    camera.forward = new Vector3(0f, 1f, 0f);
                else if (word.StartsWith("aim="))
                    camera.forward = (GameObject.Find(value).transform.position - camera.position).normalized;
                else if (word.StartsWith("scroll="))
                    Host.Scroll = Number(value);
                else if (word == "toggle")
                    Host.ToggleClicked = true;
                else if (word.StartsWith("font="))
                    Host.SliderDraggedTo = Number(value);
                else if (Enum.TryParse(word, out KeyCode key))
                    Host.KeysDown.Add(key);
                else
                    Console.WriteLine("unknown input: " + word);
            }
            // OnUpdate runs before OnGUI, so the GUI sees the state this frame's update left
            // behind.
            Mod.OnUpdate();
            Mod.OnGUI();
        }

        /// <summary>
        /// Uses the invariant culture, so "0.8" parses the same way whatever the machine's locale
        /// is.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Fsm AddFsm(GameObject go, string name)
        {
            var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
            fsm.Name = name;
            return fsm;
        }
    }
}
