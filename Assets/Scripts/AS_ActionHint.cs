/*
 * Pops up a hint at a given point. Show places it and grows the center picture from zero. At full
 * size it reveals the charge picture, and the skill picture too when one was flagged. Hide shrinks
 * it away, and SetLoading shows a bar whose cover scales with a ratio.
 */
using UnityEngine;

public class AS_ActionHint : MonoBehaviour
{
	public GameObject CenterPic;
	public GameObject SkillPic;
	public GameObject ChargePic;
	public GameObject Loading;
	public GameObject LoadingCover;
	
	private bool isShow;
	private float centerScale;

	private bool haveSkill;

	void Start()
	{
		CenterPic.SetActive(true);
		CenterPic.transform.localScale = new Vector3(0,0,1);
		SkillPic.SetActive(false);
		ChargePic.SetActive(false);
	}
	
	void Update()
	{
		if(isShow)
		{
			// Growth runs at 10 per second, so full size arrives after about 0.1 seconds.
			centerScale += Time.deltaTime * 10;
			if(centerScale >= 1)
			{
				centerScale = 1;
				if(haveSkill)
				{
					SkillPic.SetActive(true);
				}
				ChargePic.SetActive(true);
			}
		}
		else
		{
			// Shrinking runs at 5 per second, about 0.2 seconds. At zero the object deactivates,
			// which also stops this Update.
			centerScale -= Time.deltaTime * 5;
			if(centerScale < 0)
			{
				centerScale = 0;
				gameObject.SetActive(false);
			}
		}
		
		CenterPic.transform.localScale = new Vector3(centerScale, centerScale, 1);
	}
	
	/// <summary>
	/// The scale resets to zero, so each call replays the pop. The object keeps its own z and takes
	/// only x and y from pos.
	/// </summary>
	public void Show(Vector3 pos, bool _haveSkill)
	{
		centerScale = 0;
		CenterPic.transform.localScale = new Vector3(centerScale, centerScale, 1);
		gameObject.SetActive(true);
		gameObject.transform.position = new Vector3(pos.x, pos.y, gameObject.transform.position.z);
		isShow = true;
		haveSkill = _haveSkill;
		Loading.SetActive(false);
		LoadingCover.SetActive(false);
		LoadingCover.transform.localScale = new Vector3(1,1,1);
	}
	
	public void Hide()
	{
		isShow = false;
		SkillPic.SetActive(false);
		ChargePic.SetActive(false);
		
		Loading.SetActive(false);
		LoadingCover.SetActive(false);
	}
	
	/// <summary>
	/// Only the cover's x scale follows ratio. Show resets the scale to 1.
	/// </summary>
	public void SetLoading(float ratio)
	{
		Loading.SetActive(true);
		LoadingCover.SetActive(true);
		LoadingCover.transform.localScale = new Vector3(ratio,1,1);
	}
}
