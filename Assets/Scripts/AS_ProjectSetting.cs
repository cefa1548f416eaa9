using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// A singleton holding the localization and server type, defaulting to TraditionalChinese and
/// TestServer. Instance creates the object under the GameObject named Data if none exists, and
/// Awake destroys duplicates and keeps one across scene loads.
/// </summary>
public class AS_ProjectSetting : MonoBehaviour {
	public AS_Localization localization = AS_Localization.TraditionalChinese;
	public AS_ServerType server = AS_ServerType.TestServer;

	private static AS_ProjectSetting instance = null;
	public static AS_ProjectSetting Instance {
		get { 
			if(instance == null) {
				instance = (AS_ProjectSetting)FindObjectOfType(typeof(AS_ProjectSetting));
				if(instance == null) {
					var obj = new GameObject();
					obj.name = "ProjectSetting";
					instance = (AS_ProjectSetting)obj.AddComponent(typeof(AS_ProjectSetting));
					obj.transform.parent = GameObject.Find("Data").transform;
				}
			}
			return instance;
		}
	}

	void Awake () {
		if(instance  &&  instance != this) {
			Destroy(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
	}
}
