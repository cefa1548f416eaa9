using UnityEngine;

public class AS_ModifierIconClass : MonoBehaviour {

	public static readonly float STATE_TIME = 1.8f;

	public static float curTime;
	
	public int stateFlag;
	public int curState;

	public tk2dBaseSprite iconSprite;

	// Use this for initialization
	void Start () {
		iconSprite = gameObject.GetComponent<tk2dBaseSprite>();
	}
	
	// Update is called once per frame
	void Update () {
		if (stateFlag == 0) {
			return;
		}

		// curTime is shared by every icon; the battle main advances it and wraps it to 0 every
		// STATE_TIME, so the icon moves to its next state once per STATE_TIME.
		if (curTime == 0) {
			FindNextState();
		}
	
		// animation
		float color = 1.0f;
		
		iconSprite.color = new Color(1.0f, 1.0f, 1.0f, color);
	}
	
	public void Reset() {
		stateFlag = 0;
		renderer.enabled = false;
	}
	
	public void SetState(long state) {
		stateFlag = (int)state;
		FindNextState();
	}
	
	/// <summary>
	/// Moves to the next set bit of stateFlag, stopping after one full wrap so that no bits set
	/// cannot loop forever.
	/// </summary>
	private void FindNextState() {
		int initState = curState;
		bool hitFlag = false;
		do {
			hitFlag = NextState();
		} while (hitFlag == false && curState != initState);
	}
	
	private bool NextState() {
		curState++;
		if (curState >= AS_Modifier.MAX_STATE) {
			curState = 0;
		}
		
		// Bit n of stateFlag enables state n; for example, flag 5 shows states 0 and 2.
		if ( ((1 << curState) & stateFlag) != 0 ) {
			iconSprite.SetSprite(AS_Modifier.spriteName[curState]);
			renderer.enabled = true;
			return true;
		} else {
			renderer.enabled = false;
			return false;
		}
	}
}
