/*
 * Picks an integer pixel scale from the screen size and uses it in Awake to size the orthographic
 * camera, choose matching panel sprites, and set the size, font and position of named UI objects
 * in screen pixels. GameObject.Find only finds active objects, so every named object must be
 * active when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSize : MonoBehaviour
{
    /// <summary>
    /// Recomputed on every read. Returns the largest scale from 10 down to 1 at which the screen is
    /// still at least 240 scaled units tall or 180 wide, using integer division. For example, at
    /// 1080 wide by 1920 tall: 10 gives 192 and 108, 9 gives 213 and 120, and 8 gives 240, so the
    /// result is 8.
    /// </summary>
    public static int pixelSize
    {
        get 
        {
            int pixelSize = 10;
            while (pixelSize > 1 && (Screen.height / pixelSize < 240 && Screen.width / pixelSize < 180)) pixelSize--;
            return pixelSize;
        }
    }

    public Sprite[] m_Toppanel;
    public Sprite[] m_Bottompanel;
    public Sprite[] m_Border;

	void Awake () 
    {
        // Half the screen height in scaled units, so one world unit equals pixelSize screen
        // pixels. With 1920 pixels and scale 8 this is 120, a view 240 units tall.
        Camera.main.orthographicSize = (float)Screen.height / (pixelSize * 2);

        // Scales 2 to 8 map to indices 0 to 6, so each panel array needs seven sprites. Scale 1
        // reuses index 0, and scales 9 and 10 reuse index 6.
        int spriteindex = Mathf.Clamp(pixelSize, 2, 8) - 2;
        GameObject.Find("Bg1").GetComponent<Image>().sprite = m_Toppanel[spriteindex];
        GameObject.Find("Bg2").GetComponent<Image>().sprite = m_Bottompanel[spriteindex];
        GameObject.Find("Restart").GetComponent<Image>().sprite = m_Border[spriteindex];
        GameObject.Find("Replay").GetComponent<Image>().sprite = m_Border[spriteindex];

        GameObject.Find("Audio").GetComponent<RectTransform>().sizeDelta = new Vector2(pixelSize * 16, pixelSize * 16);
        GameObject.Find("Audio").GetComponent<RectTransform>().localPosition = new Vector2(-Screen.width * 0.5f + pixelSize * 4, -Screen.height / 2 + pixelSize);

        GameObject.Find("Gameoverscore").GetComponent<Text>().fontSize = pixelSize * 10;
        GameObject.Find("Watchreplay").GetComponent<Text>().fontSize = pixelSize * 10;
        GameObject.Find("Newgame").GetComponent<Text>().fontSize = pixelSize * 10;

        GameObject.Find("Score").GetComponent<Text>().fontSize = pixelSize * 10;
        GameObject.Find("Score").GetComponent<RectTransform>().sizeDelta = new Vector2(-pixelSize*2, pixelSize * 12);
        GameObject.Find("Score").GetComponent<RectTransform>().localPosition = new Vector2(0, Screen.height/2 - pixelSize * 3.5f);

        GameObject.Find("Bg1").GetComponent<RectTransform>().sizeDelta = new Vector2(-pixelSize * 6, pixelSize * 12);
        GameObject.Find("Bg1").GetComponent<RectTransform>().localPosition = new Vector2(0, Screen.height / 2 - pixelSize * 3);

        GameObject.Find("Bg2").GetComponent<RectTransform>().sizeDelta = new Vector2(-pixelSize * 6, pixelSize * 12);
        GameObject.Find("Bg2").GetComponent<RectTransform>().localPosition = new Vector2(0, -Screen.height / 2 + pixelSize * 3);

        GameObject.Find("Panel").GetComponent<RectTransform>().sizeDelta = new Vector2(0, -pixelSize * 32);
	}
	
	void Update () 
    {
	}
}
