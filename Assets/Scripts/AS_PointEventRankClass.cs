using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Rank panel of the point event screen: asks the server for the player's current points and rank
/// in the event, then shows them. Closing runs the caller's callback.
/// </summary>
public class AS_PointEventRankClass : MonoBehaviour
{
	int EventID;
	Action Callback;

	public void Show(int eventID, Action callback)
	{
		EventID = eventID;
		Callback = callback;
		gameObject.SetActive(true);

		transform.Find("Info/Total").GetComponent<tk2dTextMesh>().text = "-";
		transform.Find("Info/Rank").GetComponent<tk2dTextMesh>().text = "-";
		transform.Find("Info/Crown").gameObject.SetActive(false);
		gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);

		AS_ConnectingMsgClass.Show();
		ClientGetPointEvent();
	}

	public void CloseButton()
	{
		StopAllCoroutines();
		gameObject.SetActive(false);

		if (Callback != null)
		{
			Callback();
		}
	}

	void ClientGetPointEvent()
	{
		StartCoroutine(SendClientGetPointEvent());
	}

	IEnumerator SendClientGetPointEvent()
	{
		AS_ClientGetPointEvent command = new AS_ClientGetPointEvent();
		command.Execute(EventID);
		do {
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent, CloseButton);
				yield break;
			}
		} while (!command.CheckReply());

		AS_ConnectingMsgClass.hide();
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent, CloseButton);
			yield break;
		}

		if (!command.result)
		{
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			yield break;
		}

		int point = AS_GlobalData.Instance.PointEventPoint;
		int rank = AS_GlobalData.Instance.PointEventRank;
		transform.Find("Info/Total").GetComponent<tk2dTextMesh>().text = point.ToString();
		// The rank shows only when both rank and points are positive; crowns exist for ranks 1 to 3.
		transform.Find("Info/Rank").GetComponent<tk2dTextMesh>().text = rank > 0 && point > 0 ? rank.ToString() : "-";
		if (point > 0 && rank >= 1 && rank <= 3)
		{
			GameObject crown = transform.Find("Info/Crown").gameObject;
			crown.SetActive(true);
			crown.GetComponent<tk2dSprite>().SetSprite("ranking_crown" + rank);
		}
	}
}
