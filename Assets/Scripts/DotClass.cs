using UnityEngine;

public class DotClass : MonoBehaviour {
	public GameObject DotOn;
	public GameObject DotOff;
	
	// Use this for initialization
	void Awake() {
	}	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Exactly one of the two dots is shown at a time.
	/// </summary>
	public void SetState(bool OnOff){
		DotOn.SetActive(OnOff);			
		DotOff.SetActive(!OnOff);		
	}
}
