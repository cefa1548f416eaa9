using UnityEngine;

/// <summary>
/// Point event result shown after a cleared quest: the points gained, the new total and rank.
/// It lives only while open; the battle result waits until instance is null again.
/// </summary>
public class AS_PointEventResultClass : MonoBehaviour
{
	public static AS_PointEventResultClass instance;

	UIFadeInOut DlgFadeInOut;
	AS_BackButtonClass BackButtonChecker;

	void Awake()
	{
		instance = this;
		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Update()
	{
		if (BackButtonChecker.IsBackButtonClick(true))
		{
			OKButtonClick();
		}
	}

	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/PointEventResult", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.name = "PointEventResult";
			go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);

		transform.Find("Get").GetComponent<tk2dTextMesh>().text = "+" + AS_GlobalData.Instance.PointEventGet;
		transform.Find("Total").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventPoint.ToString();
		// As on the event screen, the rank shows only when both rank and points are positive.
		bool ranked = AS_GlobalData.Instance.PointEventRank > 0 && AS_GlobalData.Instance.PointEventPoint > 0;
		transform.Find("Rank").GetComponent<tk2dTextMesh>().text = ranked ? AS_GlobalData.Instance.PointEventRank.ToString() : "-";
		GameObject crown = transform.Find("Crown").gameObject;
		crown.SetActive(ranked && AS_GlobalData.Instance.PointEventRank <= 3);
		if (crown.activeSelf)
		{
			crown.GetComponent<tk2dSprite>().SetSprite("ranking_crown" + AS_GlobalData.Instance.PointEventRank);
		}

		DlgFadeInOut.ScaleEffect(0.2f, false);
	}

	public void OKButtonClick()
	{
		gameObject.SetActive(false);
		DestroyUI();
	}
}
