using UnityEngine;

/// <summary>
/// Battle stage banner. It grows in, shrinks out, and then turns itself off.
/// </summary>
public class AS_SectionPanel : MonoBehaviour
{
	#region CONSTANTS
	private const float APPEAR_TIME = 0.2f;
	private const float MAX_TIME = 1.2f;
	private const float MAX_SCALE = 1.2f;
	#endregion
	
	#region VARIABLES
	private float DISAPPEAR_START_TIME;
	#endregion
	
	#region PROPERTIES
	public tk2dTextMesh sectionText;
	public tk2dTextMesh sectionTextShadow;
	#endregion
	
	#region MEMBER_VARIABLES
	private float curTime;
	private float scaleY;
	#endregion
	
	#region MONOBEHAVIOUR_METHODS
	// USE THIS FOR INITIALIZATION
	void Awake() {
		// Grow phase: while curTime is under 1, scale = curTime / 0.2 with a cap of 1.2. For
		// example, it is 0.5 at 0.1s and reaches the 1.2 cap at 0.24s.
		DISAPPEAR_START_TIME = 1;
	}
	
	// USE THIS FOR INITIALIZATION
	void Start () {
	}
	
	// UPDATE IS CALLED ONCE PER FRAME
	void Update () {
		//EXPANDING DURING THE FIRST ~20% OF THE TIME
		curTime += Time.deltaTime;
		if(curTime < DISAPPEAR_START_TIME)
		{
			scaleY = curTime / APPEAR_TIME;
			
			if(scaleY > MAX_SCALE)
			{
				scaleY = MAX_SCALE;
			}
			
			gameObject.transform.localScale = new Vector3(scaleY, scaleY, 1);
		}
		//DISAPPEARING THEN
		else if(curTime < MAX_TIME)
		{
			// Shrink phase, from 1 to 1.2s: scale = (1.2 - curTime) / 0.2. It is 1.0 at 1.0s, 0.5
			// at 1.1s and 0 at 1.2s.
			scaleY = (MAX_SCALE - curTime) / APPEAR_TIME;
			
			if(scaleY < 0)
			{
				scaleY = 0;
			}
			
			gameObject.transform.localScale = new Vector3(scaleY, scaleY, 1);
		}
		//SET THE OBJECT DISABLE
		else
		{
			gameObject.SetActive(false);
		}
	}
	#endregion
	
	#region PUBLIC_METHODS
	public void ShowSection(int curSection, int maxSection)
	{
		// Resetting curTime restarts the whole timing, even if the banner is already showing.
		curTime = 0;
		
		string sectionString = "BATTLE " + curSection  + "/" + maxSection;
		
		sectionText.text = sectionString;
		sectionText.Commit();
		
		sectionTextShadow.text = sectionString;
		sectionTextShadow.Commit();
		
		//RESET SCALE TO ZERO
		gameObject.transform.localScale = new Vector3 (0, 0, 1);
		
		//SET ACTIVE TO TRUE
		gameObject.SetActive (true);
	}
	#endregion
}
