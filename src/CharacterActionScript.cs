/*
 * Gives a character two short timed reactions: Sing swaps to the second sprite and Silence mutes
 * its AudioSource, and Update counts each timer down to restore the first sprite or full volume
 * after 0.2 seconds.
 */
using UnityEngine;

public class CharacterActionScript : MonoBehaviour
{
    [SerializeField] Sprite img1, img2;
    private float time = 0.2f;

    SpriteRenderer sr;
    AudioSource audioSource;
    [SerializeField] public float note;
    float timer;
    float quietTimer;

    // Start is called before the first frame update
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // A timer at zero or below means nothing is pending; calling Sing again while one runs
        // restarts the 0.2 s wait.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                sr.sprite = img1;
            }
        }
        if (quietTimer > 0)
        {
            quietTimer -= Time.deltaTime;
            if (quietTimer <= 0)
            {
                audioSource.volume = 1;
            }
        }
    }

    public void Sing()
    {
        sr.sprite = img2;
        timer = time;
    }
    public void Silence()
    {
        audioSource.volume = 0;
        quietTimer = time;
    }
}
