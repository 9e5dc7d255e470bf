// Stand-in for the Unity player: it builds in code the scene that Unity would load, calls Start and
// Update on its behaviours, and turns typed commands into button clicks, field edits, keys and mouse
// moves. It prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public static Game game;
    static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
    static HashSet<GameObject> scaffold = new HashSet<GameObject>();

    // Where each UI field of Game sits; the others sit at the top of the screen.
    static Dictionary<string, string> canvasOf = new Dictionary<string, string>
    {
        { "winLossText", "canvasWinLoss" },
        { "displayedText", "canvasText" },
        { "displayedTextBackdrop", "canvasText" },
        { "levelNameDropdown", "canvasMainMenu" },
        { "officialToggleToggle", "canvasMainMenu" },
        { "levelNameToSave", "canvasInput" },
        { "signText", "canvasInput" },
        { "turnCntText", "canvasInput" },
        { "levelCoreDropdown", "canvasInput" },
        { "levelSunDropdown", "canvasInput" },
        { "confirmQuit", "canvasInput" },
        { "confirmLoad", "canvasInput" },
        { "confirmSave", "canvasInput" },
    };

    public static void Main()
    {
        Build();
        Run(Console.In, Console.Out);
    }

    public static Game Build()
    {
        SceneManager.objects.Clear();
        started.Clear();

        StaticAssets assets = new GameObject("StaticAssets", typeof(StaticAssets)).GetComponent<StaticAssets>();
        assets.BlockPrefabPlayer = Prefab("Player");
        assets.BlockPrefabCampfire = Prefab("Campfire");
        assets.BlockPrefabMarshmallow = Prefab("Marshmallow", new GameObject("Mesh", typeof(MeshRenderer)));
        GameObject board = new GameObject("Board");
        Label(board, "Text");
        assets.BlockPrefabSign = Prefab("Sign", board);
        assets.BlockPrefabLevel = Prefab("Level");
        assets.FacePrefabSolid = Prefab("Solid");
        assets.FacePrefabWater = Prefab("Water");
        assets.FacePrefabGrate = Prefab("Grate");
        assets.FacePrefabGrav = Prefab("Grav");
        assets.splash = Prefab("Splash");
        assets.camOriginPrefab = Prefab("CamOrigin");
        assets.cursorPrefab = Prefab("Cursor", null, typeof(Cursor3d));
        assets.ambientStarsSinglePrefab = Prefab("Star");
        foreach (Level.SunType sun in Enum.GetValues(typeof(Level.SunType)))
        {
            assets.SunPrefabs.Add(Prefab("Sun" + sun));
        }
        assets.MallowMaterials = new[] { "Raw", "Toasted", "Burnt" }.Select(n => new Material { name = n }).ToList();
        assets.BlockPrefabMarshmallow.transform.GetChild(0).GetComponent<MeshRenderer>().materials = Enumerable.Repeat(assets.MallowMaterials[0], 8).ToArray();
        new GameObject("AmbientStars", typeof(AmbientStars));

        game = new GameObject("Game", typeof(Game)).GetComponent<Game>();
        FieldInfo[] fields = typeof(Game).GetFields();
        foreach (FieldInfo field in fields.Where(f => f.FieldType == typeof(Canvas)))
        {
            field.SetValue(game, new GameObject(field.Name, typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>());
        }
        foreach (FieldInfo field in fields.Where(f => f.FieldType.Namespace == "TMPro" || f.FieldType.Namespace == "UnityEngine.UI"))
        {
            GameObject ui = new GameObject(field.Name, typeof(RectTransform));
            if (canvasOf.ContainsKey(field.Name))
            {
                ui.transform.parent = ((Canvas)typeof(Game).GetField(canvasOf[field.Name]).GetValue(game)).transform;
            }
            Component component = ui.AddComponent(field.FieldType);
            field.SetValue(game, component);
            if (component is TMP_InputField input)
            {
                input.placeholder = Label(ui, "Placeholder");
            }
            if (component is TMP_Dropdown dropdown)
            {
                dropdown.captionText = Label(ui, "Caption");
            }
        }
        game.officialToggleToggle.isOn = true;
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Levels"), "*.json"))
        {
            game.textAssets.Add(new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });
        }
        scaffold = new HashSet<GameObject>(SceneManager.objects);

        GameObject camera = new GameObject("Camera", typeof(Camera), typeof(CameraController));
        camera.transform.localEulerAngles = new Vector3(30, 0, 0);
        game.cam = camera.GetComponent<CameraController>();
        game.cam.game = game;
        game.cam.zoom = 10;
        game.cam.zoomMin = 2;
        game.cam.zoomMax = 20;
        game.cam.zoomSpeed = 1;
        game.cam.mouseSensitivity = 1;
        game.cam.angleDeadzone = 5;

        Frame(new KeyCode[0]);
        return game;
    }

    static TextMeshProUGUI Label(GameObject parent, string name)
    {
        GameObject label = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
        label.transform.parent = parent.transform;
        return label.GetComponent<TextMeshProUGUI>();
    }

    // A blank placeholder prefab, kept out of the scene.
    static GameObject Prefab(string name, GameObject child = null, params Type[] components)
    {
        GameObject prefab = new GameObject(name, components);
        if (child != null)
        {
            child.transform.parent = prefab.transform;
        }
        SceneManager.KeepOut(prefab);
        return prefab;
    }

    static List<MonoBehaviour> Behaviours()
    {
        // Only whether the object is active is checked here, not whether each behaviour is
        // enabled, so a disabled behaviour still gets Start and Update; Unity skips disabled
        // behaviours.
        return SceneManager.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<MonoBehaviour>()).ToList();
    }

    static void Start(MonoBehaviour behaviour)
    {
        if (started.Add(behaviour))
        {
            Call(behaviour, "Start");
        }
    }

    static void Call(MonoBehaviour behaviour, string method)
    {
        behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }

    /// <summary>
    /// One frame with these keys held and pressed and this mouse movement: Start for new behaviours,
    /// then Update on each.
    /// </summary>
    public static void Frame(IEnumerable<KeyCode> keys, Vector2 mouse = default(Vector2), float scroll = 0)
    {
        Input.held = new HashSet<KeyCode>(keys);
        // Every key given for a frame counts as both held and just pressed, so GetKeyDown is true
        // in each frame that lists the key; Unity gives it only in the frame the key goes down.
        Input.pressed = new HashSet<KeyCode>(keys);
        Input.mouseDelta = mouse;
        Input.mouseScrollDelta = new Vector2(0, scroll);
        // Each frame lasts a fixed 0.1 seconds here, unlike Unity, where deltaTime is the measured
        // time since the last frame.
        Time.deltaTime = 0.1f;
        List<MonoBehaviour> behaviours = Behaviours();
        behaviours.ForEach(Start);
        behaviours.ForEach(behaviour => Call(behaviour, "Update"));
    }

    public static void Run(TextReader reader, TextWriter writer)
    {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#"))
            {
                continue;
            }
            try
            {
                Execute(line, writer);
            }
            catch (Exception e)
            {
                writer.WriteLine($"error: {(e.InnerException ?? e).Message}");
            }
        }
    }

    /// <summary>
    /// click NAME, set NAME VALUE, press KEY..., mouse DX DY SCROLL or show. A set is no frame of its
    /// own: in Unity the text changes before the handler that a click then runs.
    /// </summary>
    public static void Execute(string line, TextWriter writer)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "click":
                typeof(Game).GetMethod(words[1]).Invoke(game, null);
                Frame(new KeyCode[0]);
                break;
            case "set":
                Set(words[1], line.Split(' ', 3).ElementAtOrDefault(2) ?? "");
                break;
            case "press":
                Frame(words.Skip(1).Select(Key));
                break;
            case "mouse":
                Frame(new KeyCode[0], new Vector2(float.Parse(words[1]), float.Parse(words[2])), float.Parse(words[3]));
                break;
            case "show":
                writer.Write(Show());
                break;
            default:
                writer.WriteLine($"unknown command: {words[0]}");
                break;
        }
    }

    static KeyCode Key(string name)
    {
        if (!Enum.IsDefined(typeof(KeyCode), name))
        {
            throw new ArgumentException($"no key {name}");
        }
        return Enum.Parse<KeyCode>(name);
    }

    static void Set(string name, string value)
    {
        object ui = typeof(Game).GetField(name).GetValue(game);
        if (ui is TMP_InputField input)
        {
            input.text = value;
        }
        else if (ui is TMP_Dropdown dropdown)
        {
            if (!dropdown.options.Contains(value))
            {
                throw new ArgumentException($"{name} has no option {value}");
            }
            dropdown.value = dropdown.options.IndexOf(value);
        }
        else
        {
            ((Toggle)ui).isOn = bool.Parse(value);
        }
    }

    /// <summary>
    /// The screen as text: the mode, each visible canvas with its texts, the cursor, then each
    /// active object of the level, the camera and the stars.
    /// </summary>
    public static string Show()
    {
        StringBuilder screen = new StringBuilder($"mode: {game.gameMode}\n");
        FieldInfo[] fields = typeof(Game).GetFields();
        foreach (FieldInfo field in fields.Where(f => f.FieldType == typeof(Canvas) && ((Canvas)f.GetValue(game)).gameObject.activeInHierarchy))
        {
            screen.Append($"{field.Name}\n");
            foreach (FieldInfo ui in fields.Where(f => canvasOf.GetValueOrDefault(f.Name) == field.Name))
            {
                screen.Append(Describe(ui.Name, (Component)ui.GetValue(game)));
            }
        }
        foreach (FieldInfo ui in fields.Where(f => f.FieldType.Namespace == "UnityEngine.UI" && !canvasOf.ContainsKey(f.Name)))
        {
            screen.Append(Describe(ui.Name, (Component)ui.GetValue(game)));
        }
        if (game.gameMode == Game.GameMode.editor)
        {
            screen.Append($"cursor: {game.cursor.currentPos} up {game.cursor.currentOrientation.up} forward {game.cursor.currentOrientation.forward}\n");
        }
        foreach (GameObject go in SceneManager.objects.Where(go => go.activeInHierarchy && !scaffold.Contains(Root(go).gameObject)))
        {
            Transform t = go.transform;
            if (t.parent != null && t.parent.parent != null)
            {
                continue;
            }
            screen.Append($"{go.name} {t.position}");
            MeshRenderer mesh = t.childCount > 0 ? t.GetChild(0).GetComponent<MeshRenderer>() : null;
            if (mesh != null)
            {
                screen.Append(" corners " + string.Join(" ", mesh.materials.Select(m => m.name)));
            }
            screen.Append('\n');
        }
        screen.Append($"stars: {GameObject.FindObjectOfType<AmbientStars>().transform.childCount}\n");
        return screen.ToString();
    }

    static Transform Root(GameObject go)
    {
        Transform t = go.transform;
        while (t.parent != null)
        {
            t = t.parent;
        }
        return t;
    }

    static string Describe(string name, Component ui)
    {
        if (!ui.gameObject.activeInHierarchy)
        {
            return "";
        }
        switch (ui)
        {
            case TMP_Text text:
                return $"  {name}: {text.text}\n";
            case TMP_InputField input:
                return $"  {name}: {(input.text == "" ? input.placeholder.GetComponent<TMP_Text>().text : input.text)}\n";
            case TMP_Dropdown dropdown:
                return $"  {name}: {dropdown.captionText.text} [{string.Join(", ", dropdown.options)}]\n";
            case Toggle toggle:
                return $"  {name}: {toggle.isOn}\n";
            default:
                return $"  [{name}]\n";
        }
    }
}
