using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class, so that the tests run one at a time: the stand-in engine's state is shared.
public class GameTests
{
    public GameTests()
    {
        SceneManager.scenes = Scenes.list;
        Input.held.Clear();
    }

    static T[] Find<T>() => Object.FindObjectsOfType<T>();

    // Loads the menu and presses its level 1 button, as the game does, then runs the level's first frame.
    static void PlayLevel1()
    {
        SceneManager.LoadScene(0);
        Engine.Frame(0.25f);
        Find<LevelController>()[0].GoToLevel1();
        Engine.Frame(0.25f);
    }

    static float SquaredDistance(Vector3 a, Vector3 b)
    {
        Vector3 d = a + b * -1;
        return d.x * d.x + d.y * d.y + d.z * d.z;
    }

    [Fact]
    public void MenuButtonLoadsLevel2()
    {
        SceneManager.LoadScene(0);
        Engine.Frame(0.25f);
        Find<LevelController>()[0].GoToLevel2();
        Engine.Frame(0.25f);
        Assert.Empty(Find<LevelController>());
        Assert.Equal(Scenes.charts[1].Count(c => c == 'x'), Find<NoteScript>().Length);
    }

    [Fact]
    public void ChartBecomesFallingNotesInTheirLanes()
    {
        PlayLevel1();
        // The level's bpm 120 and speed 4 space the lines 2 units apart, above its offset of 4.
        var expected = Scenes.charts[0].Split('\n').SelectMany((line, n) => Enumerable.Range(0, 4).Where(i => line[i] == 'x')
            .Select(i => (i + 1, new Vector3(-3 + i * 2, (n + 1) * 2 + 4, 0), 4f)));
        Assert.Equal(expected, Find<NoteScript>().Select(note => (note.note, note.transform.position, note.speed)));
    }

    [Fact]
    public void NoteLetFallIsRemovedAndMutesItsSingerForAWhile()
    {
        PlayLevel1();
        NoteScript first = Find<NoteScript>()[0];
        AudioSource voice = Find<CharacterActionScript>()[first.note - 1].GetComponent<AudioSource>();
        float y = first.transform.position.y;
        Engine.Frame(0.25f);
        Assert.Equal(y - 1, first.transform.position.y);
        while (Find<NoteScript>().Contains(first))
        {
            Engine.Frame(0.05f);
        }
        Assert.True(first.transform.position.y < -4);
        Engine.Frame(0.15f);
        Assert.Equal(0, voice.volume);
        Engine.Frame(0.1f);
        Assert.Equal(1, voice.volume);
    }

    [Fact]
    public void HeldKeyHitsTheLanesNoteAtTheHitter()
    {
        PlayLevel1();
        NoteScript first = Find<NoteScript>()[0];
        SpriteRenderer singer = Find<CharacterActionScript>()[0].GetComponent<SpriteRenderer>();
        Vector3 cameraStart = Camera.main.transform.position;
        float hitterY = Find<NoteHitter>()[0].transform.position.y;
        while (first.transform.position.y > hitterY)
        {
            Engine.Frame(0.05f);
        }
        Input.held.Add(KeyCode.A);
        while (Find<NoteScript>().Contains(first))
        {
            Engine.Frame(0.05f);
        }
        Assert.True(first.transform.position.y >= hitterY - 2);
        Assert.Contains(Find<SpriteRenderer>(), particles => particles.transform.position == first.transform.position);
        Assert.InRange(SquaredDistance(Camera.main.transform.position, cameraStart), 1e-12f, 0.005f * 0.005f);
        Assert.Equal("img2", singer.sprite.name);
        Input.held.Clear();
        Engine.Frame(0.15f);
        Assert.Equal("img2", singer.sprite.name);
        Engine.Frame(0.1f);
        Assert.Equal("img1", singer.sprite.name);
    }

    [Fact]
    public void OnlyNotesOfTheKeysLaneWithinTwoUnitsOfTheHitterAreHit()
    {
        PlayLevel1();
        float hitterY = Find<NoteHitter>()[0].transform.position.y;
        NoteScript[] lane1 = Find<NoteScript>().Where(note => note.note == 1).Take(3).ToArray();
        NoteScript lane2 = Find<NoteScript>().First(note => note.note == 2);
        // The next 0.25 s frame moves each note 1 unit down, then the tick checks them.
        lane1[0].transform.position = new Vector3(-3, hitterY + 3, 0);
        lane1[1].transform.position = new Vector3(-3, hitterY - 1, 0);
        lane1[2].transform.position = new Vector3(-3, hitterY + 3.5f, 0);
        lane2.transform.position = new Vector3(-1, hitterY + 1, 0);
        Input.held.Add(KeyCode.A);
        Engine.Frame(0.25f);
        Assert.Equal(new[] { lane2, lane1[2] }, Find<NoteScript>().Where(note => lane1.Contains(note) || note == lane2));
    }

    [Fact]
    public void ShakeJittersAroundTheStartPositionThenPutsTheCameraBack()
    {
        PlayLevel1();
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        Engine.Frame(0.05f);
        camera.position = new Vector3(5, 5, 5);
        Camera.main.GetComponent<CameraScript>().Shake(1);
        // Frames of 0.05 s: the 0.125 s shake jitters in three of them.
        for (int frame = 0; frame < 3; frame++)
        {
            Assert.InRange(SquaredDistance(camera.position, start), 1e-12f, 1);
            Engine.Frame(0.05f);
        }
        Assert.Equal(start, camera.position);
    }

    [Fact]
    public void LevelReturnsToTheMenuOnceItsTimeIsOver()
    {
        PlayLevel1();
        // levelTime is 8 s, and the level's first frame took 0.25 s of it.
        for (int frame = 0; frame < 31; frame++)
        {
            Engine.Frame(0.25f);
        }
        Assert.Empty(Find<LevelController>());
        Engine.Frame(0.25f);
        Assert.NotEmpty(Find<LevelController>());
    }
}
