/*
 * Bobs the object vertically from its start position in alternating up and down arcs, and shows
 * Jewel or JewelB to match whether Button is active.
 */
using UnityEngine;
using SmoothMoves;

public class UIEffectF : MonoBehaviour {
	public GameObject Button;
	public GameObject Jewel;
	public GameObject JewelB;
	public bool RandomOnAwake;
	private Vector3 OrgPosition;
	public float Speed = 1f;
	public float Limit = 100f;
	public float MoveTime;
	private float dir = 1f;
	// Use this for initialization
	void Start () {
		OrgPosition = transform.localPosition;
		if(RandomOnAwake)
		{
			// Integer overload picks 0 to 18 for a varied phase; calling Update places the object
			// at once.
			MoveTime = UnityEngine.Random.Range(0, 19);
			Update();
		}
	}
	// Update is called once per frame
	void Update() {
		MoveTime += Time.deltaTime * Speed;
		if(MoveTime > 10)
		{
			MoveTime -= 10;
			dir = -dir;
		}
		float ratio = MoveTime / 10;
		// Peaks at ratio 0.5: with Limit 100 the offset reaches 25, then returns to 0 where dir
		// flips.
		float buf = dir * (-1 * ratio * ratio + ratio) * Limit;
		Vector3 buf2 = OrgPosition;
		buf2.y += buf;
		transform.localPosition = buf2;
		if(Button != null)
		{
			if(Jewel != null)
			{
				Jewel.SetActive(Button.activeSelf);
			}
			if(JewelB != null)
			{
				JewelB.SetActive(!Button.activeSelf);
			}
		}
	}
}
