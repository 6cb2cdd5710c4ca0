/*
 * Drive the game's levels through Engine.Frame with fixed time steps, then check the notes, the
 * singers' sprites and volume, and the camera, all found through FindObjectsOfType. Static state
 * shared by every test (the engine's object and coroutine lists, Input.held and
 * Scenes.relayAddress) is reset by the constructor and by LoadScene before each test. The last
 * test starts the tap relay on a background thread and sends taps to it over HTTP as a phone
 * would.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class, so that the tests run one at a time: the stand-in engine's state is shared.
public class GameTests
{
    public GameTests()
    {
        // No relay: each request fails at once, and nothing counts as tapped.
        Scenes.relayAddress = "";
        SceneManager.scenes = Scenes.list;
        Input.held.Clear();
    }

    static T[] Find<T>() => Object.FindObjectsOfType<T>();

    /// <summary>
    /// Lane is 1-based; this relies on the singers being found in creation order, lane 1 first,
    /// since Level builds them in that order.
    /// </summary>
    static T Singer<T>(int lane) => Find<CharacterActionScript>()[lane - 1].GetComponent<T>();

    // Presses the menu's level 1 button, as the game does, then runs the level's first frame.
    static void PlayLevel1()
    {
        SceneManager.LoadScene(0);
        Find<LevelController>()[0].GoToLevel1();
        Engine.Frame(0.25f);
    }

    static float SquaredDistance(Vector3 a, Vector3 b)
    {
        // Vector3 here has only + and scalar *, so a - b is written as a + b * -1.
        Vector3 d = a + b * -1;
        return d.x * d.x + d.y * d.y + d.z * d.z;
    }

    [Fact]
    public void MenuButtonLoadsLevel2()
    {
        SceneManager.LoadScene(0);
        Find<LevelController>()[0].GoToLevel2();
        Engine.Frame(0.25f);
        Assert.Empty(Find<LevelController>());
        // Chart 1 holds 12 x's, so the level must spawn exactly 12 notes.
        Assert.Equal(Scenes.charts[1].Count(c => c == 'x'), Find<NoteScript>().Length);
    }

    [Fact]
    public void ChartBecomesNotesInTheirLanes()
    {
        PlayLevel1();
        // bpm 120 and speed 4 space the lines 2 units apart, above the offset of 4.
        var expected = Scenes.charts[0].Split('\n').SelectMany((line, n) => Enumerable.Range(0, 4).Where(i => line.PadRight(4)[i] == 'x')
            .Select(i => (i + 1, new Vector3(-3 + i * 2, n * 2 + 6, 0), 4f)));
        // The comparison is ordered, so the notes must be spawned line by line and left to right.
        Assert.Equal(expected, Find<NoteScript>().Select(note => (note.note, note.transform.position, note.speed)));
    }

    [Fact]
    public void NoteLetFallIsRemovedAndMutesItsSinger()
    {
        PlayLevel1();
        NoteScript first = Find<NoteScript>()[0];
        float y = first.transform.position.y;
        Engine.Frame(0.25f);
        // At speed 4, a 0.25 s frame moves the note 4 × 0.25 = 1 unit down.
        Assert.Equal(y - 1, first.transform.position.y);
        while (Find<NoteScript>().Contains(first))
        {
            Engine.Frame(0.05f);
        }
        Assert.True(first.transform.position.y < -4);
        // The singer is muted 0.15 s after the miss and has its volume back by 0.25 s.
        Engine.Frame(0.15f);
        Assert.Equal(0, Singer<AudioSource>(1).volume);
        Engine.Frame(0.1f);
        Assert.Equal(1, Singer<AudioSource>(1).volume);
    }

    [Fact]
    public void HeldKeyHitsTheLanesNoteAtTheHitter()
    {
        PlayLevel1();
        NoteScript first = Find<NoteScript>()[0];
        Vector3 cameraStart = Camera.main.transform.position;
        // The key is held only once the note reaches the hitter's height of -1, so the hit lands
        // at the hitter.
        while (first.transform.position.y > -1)
        {
            Engine.Frame(0.05f);
        }
        Input.held.Add(KeyCode.A);
        while (Find<NoteScript>().Contains(first))
        {
            Engine.Frame(0.05f);
        }
        // A hit is expected to leave a SpriteRenderer, the particles prefab's copy, at the note's
        // last position.
        Assert.Contains(Find<SpriteRenderer>(), particles => particles.transform.position == first.transform.position);
        // The lower bound proves that the camera moved; the upper one, that the hit's shake stays
        // under 0.005 units.
        Assert.InRange(SquaredDistance(Camera.main.transform.position, cameraStart), 1e-12f, 0.005f * 0.005f);
        Input.held.Clear();
        Engine.Frame(0.15f);
        Assert.Equal("img2", Singer<SpriteRenderer>(1).sprite.name);
        Engine.Frame(0.1f);
        Assert.Equal("img1", Singer<SpriteRenderer>(1).sprite.name);
    }

    [Fact]
    public void OnlyNotesOfTheKeysLaneWithinTwoUnitsOfTheHitterAreHit()
    {
        PlayLevel1();
        NoteScript[] lane1 = Find<NoteScript>().Where(note => note.note == 1).Take(3).ToArray();
        NoteScript lane2 = Find<NoteScript>().First(note => note.note == 2);
        // The hitter stands at -1. The next 0.25 s frame moves each note 1 down, then the tick checks them.
        lane1[0].transform.position = new Vector3(-3, 2, 0);
        lane1[1].transform.position = new Vector3(-3, -2, 0);
        lane1[2].transform.position = new Vector3(-3, 2.5f, 0);
        lane2.transform.position = new Vector3(-1, 0, 0);
        Input.held.Add(KeyCode.A);
        Engine.Frame(0.25f);
        // After the 1-unit fall, lane1[0] is at 1 and lane1[1] at -3, both exactly 2 from -1, so
        // both are hit; lane1[2], at 1.5, is 2.5 away and stays; lane2 is close but in another
        // lane. The two left keep their spawn order.
        Assert.Equal(new[] { lane2, lane1[2] }, Find<NoteScript>().Where(note => lane1.Contains(note) || note == lane2));
    }

    [Fact]
    public void ShakeJittersAroundTheStartPositionThenPutsTheCameraBack()
    {
        PlayLevel1();
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        Engine.Frame(0.05f);
        // Moving the camera to (5, 5, 5) first shows that the shake jitters around the position
        // recorded earlier, not the current one.
        camera.position = new Vector3(5, 5, 5);
        Camera.main.GetComponent<CameraScript>().Shake(1);
        // In frames of 0.05 s, the 0.125 s shake jitters for three.
        for (int frame = 0; frame < 3; frame++)
        {
            // With Shake(1), each jittered position must lie within 1 unit of the start but not
            // exactly on it.
            Assert.InRange(SquaredDistance(camera.position, start), 1e-12f, 1);
            Engine.Frame(0.05f);
        }
        Assert.Equal(start, camera.position);
    }

    [Fact]
    public void LevelReturnsToTheMenuOnceItsTimeIsOver()
    {
        PlayLevel1();
        // levelTime is 8 s, and the first frame took 0.25 s of it.
        for (int frame = 0; frame < 31; frame++)
        {
            Engine.Frame(0.25f);
        }
        Assert.Empty(Find<LevelController>());
        Engine.Frame(0.25f);
        Assert.NotEmpty(Find<LevelController>());
    }

    [Fact]
    public async Task PhoneTapThroughTheRelayHitsItsLane()
    {
        // The relay's entry point gets the loopback host and port as its arguments; the thread is
        // a background one, so it does not keep the test run alive.
        new Thread(() => Assembly.Load("TapRelay").EntryPoint.Invoke(null, new object[] { new[] { "127.0.0.1", "5087" } })) { IsBackground = true }.Start();
        Scenes.relayAddress = "http://127.0.0.1:5087/api/";
        HttpClient phone = new HttpClient { BaseAddress = new System.Uri(Scenes.relayAddress) };
        // Polls every 50 ms, at most 100 times, until the relay answers.
        for (int i = 0; i < 100 && !await phone.GetAsync("tap/1").ContinueWith(get => get.IsCompletedSuccessfully); i++)
        {
            await Task.Delay(50);
        }
        PlayLevel1();
        NoteScript note = Find<NoteScript>().First(n => n.note == 3);
        note.transform.position = new Vector3(1, 0, 0);
        // Frames of 1/16 s, slower than real time so that requests finish: the fifth's tick fetches tap 3, the
        // seventh hits with it; tap 4, sent between, stays.
        for (int frame = 1; frame <= 8; frame++)
        {
            if (frame == 5 || frame == 7)
            {
                // The body is the JSON string "1", which the relay binds to its string tap.
                await phone.PutAsync(frame == 5 ? "tap/3" : "tap/4", new StringContent("\"1\"", null, "application/json"));
            }
            await Task.Delay(250);
            Engine.Frame(0.0625f);
        }
        Assert.DoesNotContain(note, Find<NoteScript>());
        Assert.Equal("img2", Singer<SpriteRenderer>(3).sprite.name);
        // Slot 3 is back to "0" after the hit, while slot 4 still holds its tap.
        Assert.Equal("0001", await phone.GetStringAsync("tap/1"));
    }
}
