using UnityEngine;

/// <summary>
/// Town top bar; the static instance allows ToTown from anywhere and is cleared on destroy so no
/// stale reference survives a scene change.
/// </summary>
public class AS_TopBarClass : MonoBehaviour {
	private AS_MainButtonBarClass MainButtonBarClass;
	private AS_TownMainClass TownMainClass;
	private AS_BattleListClass BattleListClass;

    public static AS_TopBarClass instance;

	// Use this for initialization
	void Awake () {
        instance = this;

		GameObject element = GameObject.Find("TownMainClass");
		if(element != null){
			this.TownMainClass = element.GetComponent<AS_TownMainClass>();
		}
		
		element = GameObject.Find("MainButtonBar");
		if(element != null){
			this.MainButtonBarClass = element.GetComponent<AS_MainButtonBarClass>();
		}
		
		element = GameObject.Find("BattleListMain");
		if(element != null){
			this.BattleListClass = element.GetComponent<AS_BattleListClass>();
		}
	}

    void OnDestroy() {
        instance = null;
    }

	// Update is called once per frame
	void Update () {
	}

	public void TownButtonClick(){
		// The town is the home screen; this throws if MainButtonBar was not found in Awake.
		this.MainButtonBarClass.HomeButtonClick();
	}

    public static void ToTown() {
        if(instance != null) {
            instance.TownButtonClick();
        }
    }
}
