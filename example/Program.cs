// The start: does the host's part. It gives the engine the build settings' scene list, feeds the
// keyboard and runs the frames in real time.
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

Scenes.relayAddress = args.FirstOrDefault();
SceneManager.scenes = Scenes.list;
SceneManager.LoadScene(0);
Dictionary<KeyCode, double> releaseAt = new();
Stopwatch clock = Stopwatch.StartNew();
double last = 0, nextLine = 0;
while (true)
{
    double now = clock.Elapsed.TotalSeconds;
    while (Console.KeyAvailable)
    {
        char key = Console.ReadKey(true).KeyChar;
        foreach (LevelController menu in Object.FindObjectsOfType<LevelController>())
        {
            if (key == '1') menu.GoToLevel1();
            if (key == '2') menu.GoToLevel2();
        }
        // A terminal reports presses only, so each press holds its key for a quarter second.
        releaseAt[(KeyCode)char.ToLower(key)] = now + 0.25;
    }
    Input.held = releaseAt.Where(k => k.Value > now).Select(k => k.Key).ToHashSet();
    Engine.Frame((float)(now - last));
    last = now;
    if (now >= nextLine)
    {
        nextLine += 0.25;
        // What a player sees: each singer's sprite and whether it is muted, the notes left, the camera.
        Console.WriteLine(Camera.main == null ? "menu: press 1 or 2 to play level 1 or 2" : string.Join(", ", Object.FindObjectsOfType<CharacterActionScript>()
            .Select(s => s.GetComponent<SpriteRenderer>().sprite.name + (s.GetComponent<AudioSource>().volume == 0 ? " muted" : "")))
            + " | notes " + Object.FindObjectsOfType<NoteScript>().Length + " | camera " + Camera.main.transform.position);
    }
    Thread.Sleep(15);
}

/// <summary>
/// The build settings' scene list: 0 is the menu, 1 and 2 the levels. Each entry builds its scene's
/// objects and sets their serialized fields as the scene would.
/// </summary>
public static class Scenes
{
    // The tap relay's base address, from the command line; null keeps NoteHitter's own.
    public static string relayAddress;
    public static string[] charts = { "x...\n.x..\nx.x.\n...x\nx...\n.xx.\nx..x\n....\nx...\n", "...x\n..x.\n.x..\nx...\n.x.x\nx.x.\nxxxx" };
    public static Action[] list = { () => new GameObject().AddComponent<LevelController>(), () => Level(charts[0]), () => Level(charts[1]) };

    static void Level(string chart)
    {
        GameObject camera = new();
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraScript>();
        Sprite img1 = new() { name = "img1" };
        GameObject particles = new(true);
        particles.AddComponent<SpriteRenderer>();
        CharacterActionScript[] singers = new CharacterActionScript[4];
        GameObject[] beats = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject singer = new();
            singer.AddComponent<SpriteRenderer>().sprite = img1;
            singer.AddComponent<AudioSource>();
            singers[i] = Set(singer.AddComponent<CharacterActionScript>(), "img1", img1, "img2", new Sprite { name = "img2" });
            singers[i].note = i + 1;
            beats[i] = new(true);
            Set(beats[i].AddComponent<NoteScript>(), "particles", particles).note = i + 1;
        }
        NoteHitter hitter = Set(new GameObject().AddComponent<NoteHitter>(), "characters", singers);
        hitter.transform.position = new Vector3(0, -1, 0);
        if (relayAddress != null)
        {
            Set(hitter, "relayAddress", relayAddress);
        }
        Set(new GameObject().AddComponent<NoteSpawner>(), "bpm", 120f, "speed", 4f, "players", 4f, "beats", beats, "offset", new Vector3(0, 4, 0), "levelFile", chart);
        Set(new GameObject().AddComponent<LevelTimer>(), "levelTime", 8f);
    }

    // Sets private serialized fields by name, as loading a scene does.
    static T Set<T>(T component, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        }
        return component;
    }
}
