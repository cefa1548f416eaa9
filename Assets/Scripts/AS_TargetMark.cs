/*
 * Animates a target ring. Show places the ring and shrinks it from 12 to 1 times its original
 * scale while it fades in. Hide grows it back and deactivates the object once it reaches 12 times.
 * The inner and outer circles turn in opposite directions at 90 degrees per second.
 */
using UnityEngine;
public class AS_TargetMark : MonoBehaviour
{
    public GameObject inCircle;
    public GameObject outCircle;

    static float MIN_SCALE      = 1.0f;     // 最小尺寸.
    static float MAX_SCALE      = 12.0f;    // 最大尺寸.
    static float SPEED          = 50.0f;    // 收縮速度.

    Vector3     originalScale;              // 起始大小.
    bool        isShow;                     // 開啟or關閉.
    float       circleScale     = MAX_SCALE;// 目前的大小.

    void Awake()
    {
        originalScale = transform.localScale;
        // Starts at full size, matching circleScale's initial value.
        gameObject.transform.localScale = new Vector3(originalScale.x * MAX_SCALE, originalScale.y * MAX_SCALE, 1);
    }

    void Start()
    {

    }

    void Update()
    {
        // 收縮.
        if (isShow)
        {
            // At 50 per second, shrinking from 12 to 1 takes 11 / 50 = 0.22 s.
            circleScale -= Time.deltaTime*SPEED;
            if (circleScale <= MIN_SCALE)
            {
                circleScale = MIN_SCALE;
            }
        }
        else
        {
            circleScale += Time.deltaTime * SPEED;
            if (circleScale >= MAX_SCALE)
            {
                circleScale = MAX_SCALE;
                gameObject.SetActive(false);
            }
        }

        // 變透明.
        tk2dBaseSprite[] _list = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
        foreach (tk2dBaseSprite sprite in _list)
        {
            // Alpha = 1 - (scale - 1) / 12, so it is 1 at the smallest size and about 0.083 at the
            // largest, just before deactivation.
            sprite.color = new Color(1, 1, 1, 1.0f - (circleScale - MIN_SCALE)/MAX_SCALE);
        }
        gameObject.transform.localScale = new Vector3(originalScale.x * circleScale, originalScale.y * circleScale, 1);

        // 旋轉.
        inCircle.transform.Rotate(Vector3.back,90.0f*Time.deltaTime);
        outCircle.transform.Rotate(Vector3.back,-90.0f*Time.deltaTime);
    }

    public void Show(Vector3 pos)
    {
        gameObject.SetActive(true);
        gameObject.transform.position = pos;
        isShow = true;
        // Resetting to the maximum replays the shrink even if the ring is already shown.
        circleScale = MAX_SCALE;
    }

    public void Hide()
    {
        isShow = false;
    }

    public void Move(Vector3 pos)
    {
        gameObject.transform.position = pos;
    }
}
