/*
 * Moves a note down at speed units per second; a hit spawns particles and removes it, while a note
 * falling below y = -4 silences the character whose note number matches its own, found once at
 * Start, and is destroyed.
 */
using UnityEngine;

public class NoteScript : MonoBehaviour
{
    public float speed;
    public int note;
    CharacterActionScript characterActionScript;
    [SerializeField] GameObject particles;
    // Start is called before the first frame update
    void Start()
    {
        foreach (var item in FindObjectsOfType<CharacterActionScript>())
        {
            if(item.note == note)
            {
                characterActionScript = item;
                break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += Vector3.up * -1 * speed * Time.deltaTime;
        if (transform.position.y < -4)
        {
            characterActionScript.Silence();
            Destroy(gameObject);
        }
    }

    public void NoteHit()
    {
        Instantiate(particles, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
