/*
 * Keeps one persistent component that holds a gacha info list. The Instance getter finds or
 * creates it. Awake discards duplicates and builds the list in Init for the survivor, and Start
 * empties the list, so Reset depends on Init having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AS_GachaList : MonoBehaviour
{
    public static AS_GachaList Instance
    {
	    get
	    {		    	
		    if (instance == null)
		    {
			    instance = (AS_GachaList) FindObjectOfType(typeof(AS_GachaList));			    
			    if (instance == null)
			    {
				    GameObject obj = new GameObject();
                    obj.name = "GachaList";
                    instance = (AS_GachaList)obj.AddComponent(typeof(AS_GachaList));
			    }
		    }
		    return instance;
	    }
    }
	
	private static AS_GachaList instance;

    public List<AS_GachaInfo> infoList;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
            Init();
        }
    }

	void Start ()
    {
        Reset();	
	}

    private void Init()
    {
        infoList = new List<AS_GachaInfo>();
    }

    public void Reset()
    {
        infoList.Clear();
    }
}
