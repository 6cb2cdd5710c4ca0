/*
 * Polls a web relay about four times a second for which of four players have tapped, and hits the
 * falling notes near this object whose lane matches a tap or the A, S, D or F key. Tick drives the
 * loop: it waits for Get to store the response in inputs, then CheckNote and IsTapped read that
 * string, and each tapped slot is reset through Put. Hits make the matching character sing and
 * shake the main camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NoteHitter : MonoBehaviour
{
    /// <summary>
    /// Raw relay response, where character k is '1' when player k+1 has tapped; it stays null until
    /// the first Get completes.
    /// </summary>
    string inputs;
    [SerializeField] CharacterActionScript[] characters;
    public float timeBetweenBeats;
    // The tap relay's base address.
    [SerializeField] string relayAddress = "https://tap-relay.example/api/";

    // Start is called before the first frame update
    void Start()
    {
        timeBetweenBeats = 0f;
        StartCoroutine(Tick());
    }

    IEnumerator Tick()
    {
        while (true)
        {
            // Awaited, so that CheckNote below reads this tick's response.
            yield return StartCoroutine(Get(relayAddress + "tap/1"));

            Debug.Log(inputs);
            CheckNote(FindObjectsOfType<NoteScript>());

            // Writes the JSON string "0" to each tapped player's slot after checking notes, so that a tap
            // that came after the read stays for the next tick.
            if (IsTapped(0))
            {
                StartCoroutine(Put(relayAddress + "Tap/1", "\"0\""));
            }

            if (IsTapped(1))
            {
                StartCoroutine(Put(relayAddress + "Tap/2", "\"0\""));
            }

            if (IsTapped(2))
            {
                StartCoroutine(Put(relayAddress + "Tap/3", "\"0\""));
            }

            if (IsTapped(3))
            {
                StartCoroutine(Put(relayAddress + "Tap/4", "\"0\""));
            }

            // The wait starts only after the GET and the checks finish, so each tick spans 0.25 s
            // plus the request time; the PUTs run alongside without being awaited, and keys are
            // only read at tick time.
            yield return new WaitForSeconds(0.25f);
        }
    }

    IEnumerator Get(string url)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            inputs = webRequest.downloadHandler.text;
        }
    }

    bool IsTapped(int index)
    {
        // Guards null and short responses: with inputs "10", index 0 is tapped, index 1 is not,
        // and indexes 2 and 3 are out of range and count as untapped.
        return inputs != null && inputs.Length > index && inputs[index] == '1';
    }

    void CheckNote(NoteScript[] notes)
    {
        float camShake = 0f;
        foreach (NoteScript notescript in notes)
        {
            // Only notes within 2 units above or below this object can be hit; a tap or key on the
            // wrong lane leaves the note falling.
            if(notescript.transform.position.y >= transform.position.y - 2f && notescript.transform.position.y <= transform.position.y + 2f)
            {
                if (IsTapped(0) || Input.GetKey(KeyCode.A))
                {
                    if (notescript.note == 1)
                    {
                        notescript.NoteHit();
                        characters[0].Sing();
                        camShake += 0.005f;
                    }
                }
                if (IsTapped(1) || Input.GetKey(KeyCode.S))
                {
                    if (notescript.note == 2)
                    {
                        notescript.NoteHit();
                        characters[1].Sing();
                        camShake += 0.005f;
                    }
                }
                if (IsTapped(2) || Input.GetKey(KeyCode.D))
                {
                    if (notescript.note == 3)
                    {
                        notescript.NoteHit();
                        characters[2].Sing();
                        camShake += 0.005f;
                    }
                }
                if (IsTapped(3) || Input.GetKey(KeyCode.F))
                {
                    if (notescript.note == 4)
                    {
                        notescript.NoteHit();
                        characters[3].Sing();
                        camShake += 0.005f;
                    }
                }
            }
        }
        // Each hit adds 0.005 to the magnitude, so two notes hit in one tick shake by 0.01; with
        // no hits the shake still runs with magnitude zero.
        Camera.main.GetComponent<CameraScript>().Shake(camShake);

    }

    IEnumerator Put(string url, string val)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Put(url, val))
        {
            webRequest.SetRequestHeader("Content-Type", "application/json");
            // wait for completion
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(webRequest.error);
            }
            else
            {
                Debug.Log("Upload complete!");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
