/*
 * Plays a timed splash sequence and then loads AS_TitleScene. Awake finds the three logo children
 * and hides them, and Start launches StartEffect. That coroutine fades one logo in and out, fades
 * the other two in together, and then fades in a Cover child before switching scenes. Each step
 * sets LifeTime and the start and end alpha on a UIEffectColor before calling ReStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_LogoClass : MonoBehaviour {
	
	GameObject			Logo;
	GameObject			LogoEvtanix;
	GameObject			LogoVelrovia;
			
	UIEffectColor		logoEffect;
	UIEffectColor		logoEvtanixEffect;
	UIEffectColor		logoVelroviaEffect;
	

	
	void	Awake() {
		Logo = transform.Find("Logo").gameObject;
		LogoEvtanix = transform.Find("LogoEvtanix").gameObject;
		LogoVelrovia = transform.Find("LogoVelroVia").gameObject;
		Logo.SetActive(false);
		LogoEvtanix.SetActive(false);
		LogoVelrovia.SetActive(false);
		
		logoEffect		= Logo		.GetComponent<UIEffectColor>();
		logoEvtanixEffect	= LogoEvtanix	.GetComponent<UIEffectColor>();
		logoVelroviaEffect = LogoVelrovia.GetComponent<UIEffectColor>();
	}
	
	// Use this for initialization
	void	Start () {
		StartCoroutine( StartEffect() );
	}
	
	// private method
	IEnumerator StartEffect() {
		
		yield return new WaitForSeconds(0.1f);
		
		LogoVelrovia.SetActive(true);
		
		logoVelroviaEffect.LifeTime = 0.3f;
		logoVelroviaEffect.ColorStart.a = 0.000f;
		logoVelroviaEffect.ColorEnd.a = 1.000f;
		
		logoVelroviaEffect.ReStart();

		// The logo stays fully visible for about 0.95 s after its 0.3 s fade-in before it fades
		// out.
		yield return new WaitForSeconds(1.25f);

		logoVelroviaEffect.LifeTime = 0.2f;
		logoVelroviaEffect.ColorStart.a = 1.000f;
		logoVelroviaEffect.ColorEnd.a = 0.000f;
		
		logoVelroviaEffect.ReStart();

		// Waiting 0.3 s, longer than the 0.2 s fade-out, lets the fade finish before the object is
		// hidden.
		yield return new WaitForSeconds(0.3f);
		
		LogoVelrovia.SetActive(false);
		
		Logo.SetActive(true);
		
		LogoEvtanix.SetActive(true);
		
		logoEffect.LifeTime = 0.3f;
		logoEffect.ColorStart.a = 0.000f;
		logoEffect.ColorEnd.a = 1.000f;
		
		logoEffect.ReStart();
		
		logoEvtanixEffect.LifeTime = 0.3f;
		logoEvtanixEffect.ColorStart.a = 0.000f;
		logoEvtanixEffect.ColorEnd.a = 1.000f;
		
		logoEvtanixEffect.ReStart();
		
		yield return new WaitForSeconds(1.000f);

		UIEffectColor CoverEffect;
		
		GameObject Cover = transform.Find("Cover").gameObject;
		
		Cover.SetActive(true);
		
		CoverEffect = Cover.GetComponent<UIEffectColor>();
		
		CoverEffect.LifeTime = 0.2f;
		
		CoverEffect.ColorStart.a = 0.000f;
		
		CoverEffect.ColorEnd.a = 1.000f;

		CoverEffect.ReStart();

		// The whole sequence takes about 2.85 s: 0.1 + 1.25 + 0.3 + 1.0 + 0.2.
		yield return new WaitForSeconds(0.200f);
		
		Application.LoadLevel("AS_TitleScene");
	}
}
