// Stand-in for the UniRate app-rating plug-in: the rating prompt is never shown.
using UnityEngine;

public class UniRate : MonoBehaviour
{
	private static UniRate instance;

	public static UniRate Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType(typeof(UniRate)) as UniRate;
			if (instance == null)
			{
				instance = new GameObject("UniRate").AddComponent<UniRate>();
				DontDestroyOnLoad(instance.gameObject);
			}
			return instance;
		}
	}

	public void PromptIfNetworkAvailable() { }
}
