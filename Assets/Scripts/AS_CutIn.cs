/*
 * Plays a character cut-in. Show starts loading the character's sprites and a coroutine that waits
 * for the load, slides the face from x 1100 to endPos over 0.3 s and then reveals the skill name.
 * curTime, startPos and endPos are shared with ShortenTime and ChangeEndPos, so either method can
 * adjust the slide while it runs.
 */
using UnityEngine;
using System.Collections;

public class AS_CutIn : MonoBehaviour
{
	public GameObject face;
	public GameObject skillName;
	
	tk2dSpriteCollectionData collectionData;
	
	public float curTime;
	public float totalTime;
	private const float moveTime = 0.3f;
	public int charID;
	public AS_Element element1;
	public float faceOffsetX;

	private Vector3 startPos;
	private Vector3 endPos;
	
	private bool LoadCollectComplete = false;
	
	
	void Awake ()
	{
		curTime = 0f;
	}

	void OnDestroy ()
	{
	}
	
	void Start ()
	{
		skillName.SetActive(false);
	}
	
	public void Show (int _charID, AS_Element _element1)
	{
		charID = _charID;
		element1 = _element1;
		face.renderer.enabled = false;
		skillName.renderer.enabled = false;
		LoadCollectComplete = false;
		StartCoroutine(LoadCuteIn(charID));
		
		float totalTime = 2;
		this.totalTime = totalTime;
		curTime = 0;
		startPos = new Vector3(1100f - 0, 493f, -100);
		endPos = new Vector3(0, 493f, -100);
		face.transform.localPosition = startPos;
		StartCoroutine(WaitMoving());
	}
	
	/// <summary>
	/// Jumps ahead so that at most timeLeft of the slide remains. Example: curTime 0.1 and timeLeft
	/// 0.05 give 0.2 &gt; 0.05, so curTime becomes 0.25 and x sits 0.25/0.3 of the way from 1100 to
	/// 0, about 183.
	/// </summary>
	public void ShortenTime(float timeLeft)
	{
		if(moveTime - this.curTime > timeLeft)
		{
			this.curTime = moveTime - timeLeft;
			float xPos = Mathf.Lerp(this.startPos.x, this.endPos.x, this.curTime/moveTime);
			this.face.transform.localPosition = new Vector3(xPos, this.endPos.y, this.endPos.z);
		}
	}
	
	IEnumerator WaitMoving ()
	{
		do
		{
			yield return null;
		}while(!LoadCollectComplete);
		
		do
		{
			yield return null;
			this.curTime += Time.deltaTime;
			
			// Mathf.Lerp clamps the fraction at 1, so when the last frame overshoots curTime the
			// face still lands exactly on endPos.x.
			float xPos = Mathf.Lerp(this.startPos.x, this.endPos.x, this.curTime/moveTime);
			this.face.transform.localPosition = new Vector3(xPos, this.endPos.y, this.endPos.z);
			
		}while(this.curTime < moveTime);
		
		skillName.SetActive(true);
	}
	
	public void ChangeEndPos()
	{
		if (faceOffsetX != 0.0f)
		{
			// Example: faceOffsetX 100 and sprite scale.x 2 give endPos.x = -200; the face is then
			// snapped to its current progress toward the new end.
			this.endPos.x = -1.0f*faceOffsetX*face.GetComponent<tk2dClippedSprite>().scale.x;
			float xPos = Mathf.Lerp(this.startPos.x, this.endPos.x, this.curTime/moveTime);
			this.face.transform.localPosition = new Vector3(xPos, this.endPos.y, this.endPos.z);
		}
	}
	
	IEnumerator LoadCuteIn(int id)
	{
		TextureLoaderClass Loader = face.GetComponent<TextureLoaderClass>();
		Loader.Reset();
		Loader.CharCutin(id);
		do
		{
			yield return null;
		}while(!Loader.Loaded);
		
		tk2dBaseSprite faceSprite = face.GetComponent<tk2dBaseSprite>();
		tk2dBaseSprite nameSprite = skillName.GetComponent<tk2dBaseSprite>();
		// Ids are zero-padded to four digits, so id 7 gives Cut-in_Monster0007 and, because Show
		// sets charID to the same id, Cut-in_Monster0007-skill.
		faceSprite.SetSprite(Loader.Collection, "Cut-in_Monster" + string.Format("{0:D4}", id));
		nameSprite.SetSprite(Loader.Collection, "Cut-in_Monster" + string.Format("{0:D4}", charID) + "-skill");
		face.renderer.enabled = true;
		skillName.renderer.enabled = true;
		
		Loader.Reset();
		LoadCollectComplete = true;
	}
}
