using UnityEngine.SceneManagement;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Scenes load by build index, so these numbers must match the order in Build Settings.
    /// </summary>
    public void GoToLevel2()
    {
        SceneManager.LoadScene(2);
    }

    public void GoToLevel1()
    {
        SceneManager.LoadScene(1);
    }
}
