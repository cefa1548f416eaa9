/*
 * Animates a floating number at a world position for one second. A Show overload sets the text,
 * colour and scale range. WaitPlaying then eases the scale from startScale to endScale over the
 * first 0.8 s, raises the text 2 units over the same span, and fades it out in the last 0.2 s
 * before deactivating the object. The typed helpers only choose a colour and end scale; for
 * example, critical hits are red at twice the size. isActive is true from Show until the animation
 * ends.
 */
using UnityEngine;
using System.Collections;

public class AS_HitNumber : MonoBehaviour
{
    public bool isActive = false;
    public float curTime = 0.0f;
    public float totalTime = 0.0f;

    
    private readonly float LIFE_TIME = 1.0f;
    private readonly float SCALE_TIME = 0.8f;
    private readonly float FADEOUT_TIME = 0.2f;
    private readonly float Y_MOVE = 2.0f;

    public float startScale = 0.2f;
    public float endScale = 1.0f;

    float r = 1.0f;
    float g = 1.0f;
    float b = 1.0f;

    private Vector3 originalScale;
    private Vector3 originalPos;

    private tk2dTextMesh textMesh;

    /// <summary>
    /// Captures originalScale before hiding the object, so every later Show scales from the same
    /// base.
    /// </summary>
    void Awake()
    {
        textMesh = gameObject.GetComponent<tk2dTextMesh>();

        gameObject.SetActive(false);

        originalScale = gameObject.transform.localScale;
    }

    // Use this for initialization
    void Start()
    {

    }
    /// <summary>
    /// 3d上のオブジェクトのように表示
    /// </summary>
    /// <param name="number">Number.</param>
    /// <param name="x">x座標</param>
    /// <param name="y">y座標</param>
    /// <param name="z">z座標</param>
    public void Show(int number, float x, float y, float z, bool isCritical)
    {
        Color col = new Color(1f, 1f, 1f);

        if (isCritical)
        {
            col.g = 0;
            col.b = 0;
            Show(number.ToString(), x, y, z, col, 0.2f, 2f);
        }
        else
        {
            Show(number.ToString(), x, y, z, col, 0.2f, 1f);
        }

    }

    public void ShowHeal(int number, float x, float y, float z)
    {
        Show(number.ToString(), x, y, z, new Color(0.5f, 1f, 0.5f), 0.2f, 1f);
    }
    public void ShowPoison(int number, float x, float y, float z)
    {
        Show(number.ToString(), x, y, z, new Color(1f, 0.5f, 01f), 0.2f, 1f);
    }
	public void ShowBleed(int number, float x, float y, float z)
	{
		Show(number.ToString(), x, y, z, new Color(1f, 0f, 0f), 0.2f, 1f);
	}
    public void ShowReflectHit(int number, float x, float y, float z)
    {
        Show(number.ToString(), x, y, z, new Color(1f, 0.5f, 0.5f), 0.2f, 2f);
    }
    /// <summary>
    /// 敵の上の数字
    /// </summary>
    public void Show(string str, float x, float y, float z, Color color, float _startScale, float _endScale)
    {
        startScale = _startScale;
        endScale = _endScale;

        gameObject.SetActive(true);

        isActive = true;

        originalPos = new Vector3(x, y, z);
        transform.position = originalPos;

        curTime = 0.0f;
        totalTime = LIFE_TIME;

        textMesh.text = str;
        textMesh.Commit();

        r = color.r;
        g = color.g;
        b = color.b;

        textMesh.color = new Color(r, g, b, 1);



        // Resets to originalScale; from the first frame of WaitPlaying on, the scale is set as a
        // multiple of it.
        gameObject.transform.localScale = originalScale;

        StartCoroutine(WaitPlaying());
    }
    IEnumerator WaitPlaying()
    {
        do
        {
            yield return null;

            curTime += Time.deltaTime;

            float timeLeft = totalTime - curTime;

            // Alpha is cos(pi/2 * (1 - timeLeft/0.2)): 1 with 0.2 s left, about 0.71 with 0.1 s
            // left, and 0 at the end.
            if (timeLeft <= FADEOUT_TIME)
            {
                textMesh.color = new Color(r, g, b, Mathf.Cos((Mathf.PI / 2) * (1 - timeLeft / FADEOUT_TIME)));
            }

            float ratio = 1.0f;
            // Sine ease: at 0.4 s the ratio is sin(pi/4) ≈ 0.71, so with scales 0.2 to 2 the size
            // is about 1.47 times originalScale. After 0.8 s the ratio stays at 1 and the scale is
            // left as it is.
            if (curTime <= SCALE_TIME)
            {
                ratio = Mathf.Sin((Mathf.PI / 2) * (curTime / SCALE_TIME));
                float curScale = startScale + (endScale - startScale) * ratio;

                gameObject.transform.localScale = originalScale * curScale;
            }

            // The same ratio drives the rise, so the text settles 2 units above its start and
            // fades there.
            transform.position = new Vector3(originalPos.x, originalPos.y + ratio * Y_MOVE, originalPos.z);

        } while (curTime < totalTime);

        isActive = false;
        gameObject.SetActive(false);
    }
}
