using UnityEngine;

#if UNITY_IPHONE
public class AS_PushMsgManager : MonoBehaviour {
    
    private static AS_PushMsgManager instance;
    
    public static AS_PushMsgManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = (AS_PushMsgManager)FindObjectOfType(typeof(AS_PushMsgManager));
				if(instance == null)
				{
					instance = new GameObject ( "AS_PushMsgManager" ).AddComponent(typeof(AS_PushMsgManager)) as AS_PushMsgManager;
				}
			}
			return instance;
		}
	}
	
    void Awake ()
    {
        if(instance != null && instance != this)
		{
			Destroy( gameObject );
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;
    }
	
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
    }
}
#endif
