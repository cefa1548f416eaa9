/*
 * Plays a short hit label, such as critical or resist, at a world position and then hides itself.
 * Show picks the sprite, duration and scale range for the type and starts the WaitPlaying
 * coroutine. WaitPlaying advances curTime each frame and animates the label by type. During the
 * last FADEOUT_TIME seconds it fades and shrinks every type toward hideScale, then deactivates the
 * object.
 */
using UnityEngine;
using System.Collections;

public class AS_HitText : MonoBehaviour {
   
    public bool isActive;
    public float curTime;
    public float totalTime;

    public float startScale=1f;
    public float endScale=1f;
    public float hideScale=0.5f;
    
    private AS_HitTextType type;
    private readonly float FADEOUT_TIME=0.3f;
    private tk2dBaseSprite sprite;
    /// <summary>
    /// Indexed by (int)type, so the order must match the AS_HitTextType values.
    /// </summary>
    private readonly string[] spriteName={"fusion","critical","overkill","act_charge","resist"};
    
    void Awake () {
	    sprite=gameObject.GetComponent<tk2dBaseSprite>();
        gameObject.SetActive(false);
	}
	
	void Start () {
    }
    
	//設定位置及大小
	public void Show(AS_HitTextType _type,float x,float y,float z){
	    type=_type;
	    gameObject.SetActive(true);
	    isActive = true;
	    transform.position = new Vector3(x,y,z);
	    transform.localScale=new Vector3(1f,1f,1f);
	    curTime=0f;
	   	sprite.SetSprite(spriteName[(int)type]);
	   	switch(type){
	   	case AS_HitTextType.FUSION:
	   		// Each totalTime includes the shared 0.3 s fade. For FUSION, 0.3 s of growth plus 0.3
	   		// s of fade gives 0.6 s in total.
	   		totalTime=0.3f+FADEOUT_TIME;
	   		startScale=0.5f;
	   		endScale=1.5f;
	   		break;
	   	case AS_HitTextType.CRITICAL:
	   	case AS_HitTextType.OVERKILL:
	   		totalTime=1.3f+FADEOUT_TIME;
	   		startScale=1f;
	   		endScale=1f;
	   		break;
	   	case AS_HitTextType.ACT_CHARGE:
	   		totalTime=0.8f+FADEOUT_TIME;
	   		startScale=1f;
	   		endScale=1f;
	   		break;
	   	case AS_HitTextType.RESIST:
	   		totalTime=1f+FADEOUT_TIME;
	   		startScale=1f;
	   		endScale=1f;
	   		break;
	   	}
	    gameObject.transform.localScale=new Vector3(startScale,startScale,1f);
	    sprite.color=new Color(1f,1f,1f,1f);
	    StartCoroutine(WaitPlaying());
	}
	
	private IEnumerator WaitPlaying(){
	    
	    do{
	    	yield return null;
	    	curTime+=Time.deltaTime;
	    	float timeLeft=totalTime-curTime;
	        // Worked example: with timeLeft = 0.15, the angle is PI/2 * 0.5, so alpha = cos(PI/4)
	        // ≈ 0.707. The scale has then moved about 29% of the way from endScale to hideScale.
	        if(timeLeft<=FADEOUT_TIME){
	        	//to fadeOut
	        	float ratio=Mathf.Cos(Mathf.PI/2f*(1f-timeLeft/FADEOUT_TIME));
	        	sprite.color=new Color(1f,1f,1f,ratio);
	        	float curScale=endScale+(hideScale-endScale)*(1f-ratio);
	        	
	        	gameObject.transform.localScale=new Vector3(curScale,curScale,1f);
	        }else{
		        switch(type){
		        case AS_HitTextType.FUSION:
		        		// FUSION grows with sine easing over the whole totalTime. The fade branch
		        		// takes over at the 0.3 s mark, when the scale is 0.5 + 1.0 * sin(PI/4) ≈
		        		// 1.21, so the label never reaches 1.5.
		        		float curScale=startScale+(endScale-startScale)*Mathf.Sin(Mathf.PI/2*curTime/totalTime);
				    	gameObject.transform.localScale=new Vector3(curScale,curScale,1f);
		        	break;
		        case AS_HitTextType.ACT_CHARGE:
		        	// ACT_CHARGE drifts upward at 2 world units per second until the fade starts.
		        	transform.position+=new Vector3(0f,Time.deltaTime*2f,0f);
		        	break;
		        case AS_HitTextType.CRITICAL:
		        case AS_HitTextType.OVERKILL:
		        case AS_HitTextType.RESIST:
		        default:
		        	break;
		        }
	        }
	    }while(curTime<totalTime);
	    // isActive is cleared only after the full duration, so callers can read it to tell whether
	    // the label is still playing.
	    isActive = false;
	    gameObject.SetActive(false);
	}
}
