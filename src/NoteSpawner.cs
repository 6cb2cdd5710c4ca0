using System;
using UnityEngine;

public class NoteSpawner : MonoBehaviour
{
    [SerializeField] private float bpm;
    [SerializeField] private float speed;
    [SerializeField] float players;
    [SerializeField] GameObject[] beats;
    [SerializeField] string filepath;
    [SerializeField] Vector3 offset;
    [TextArea]
    [SerializeField] string levelFile;
    [SerializeField] string[] level;

    // Start is called before the first frame update
    void Start()
    {
        // Spacing per chart line is seconds per beat times fall speed. At bpm 120 and speed 4,
        // that is 0.5 × 4 = 2 units.
        float lineSpacing = 60 / bpm * speed;
        float yScale = 0;
        
        // Each line is one beat; lanes past a short line's end are empty.
        level = levelFile.Split('\n');

        foreach (var line in level)
        {
            // Incremented before use, so the first line sits one spacing above the base height.
            yScale++;
            for (int i = 0; i < players; i++)
            {
                if(i < line.Length && line[i] == 'x')
                {
                    GameObject note = Instantiate(beats[i]);
                    note.GetComponent<NoteScript>().speed = speed;
                    // Lanes sit 2 units apart: x = -3, -1, 1, 3, plus offset.
                    note.transform.position = new Vector3(-3 + i*2, lineSpacing * yScale, 0) + offset;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
