using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelTimer : MonoBehaviour
{
    [SerializeField] float levelTime;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // levelTime is in seconds. Once it drops below zero, scene 0 is loaded.
        levelTime -= Time.deltaTime;
        if (levelTime < 0)
        {
            SceneManager.LoadScene(0);
        }
    }
}
