using UnityEngine;
using System;

/// <summary>
/// Mail dialog: Show reads a received mail (or a gift's message), Send shows a mail addressed to
/// a player. It lives only while open, so instance is null once it closes.
/// </summary>
public class AS_MailDialogClass : MonoBehaviour
{
	public static AS_MailDialogClass instance;

	UIFadeInOut DlgFadeInOut;
	AS_BackButtonClass BackButtonChecker;

	TextMesh TextMeshName;
	TextMesh TextMeshSubject;
	TextMesh TextMeshContent;
	TextMesh TextMeshTime;

	Action CloseCallBack;

	void Awake()
	{
		instance = this;

		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();

		TextMeshName = transform.Find("Name").GetComponent<TextMesh>();
		TextMeshSubject = transform.Find("Subject").GetComponent<TextMesh>();
		TextMeshContent = transform.Find("Content").GetComponent<TextMesh>();
		TextMeshTime = transform.Find("Time").GetComponent<TextMesh>();
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Update()
	{
		if (BackButtonChecker.IsBackButtonClick(true))
		{
			CloseButtonClick();
		}
	}

	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/MailDialog", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.name = "MailDialog";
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

	/// <summary>
	/// Reads a mail. A mail with mailUID 0 is a gift's message: it has no sender and no time.
	/// onClose runs after the dialog has closed.
	/// </summary>
	public static void Show(AS_Mail mail, Action onClose)
	{
		string time = string.Empty;
		if (mail.mailUID > 0)
		{
			// Mail time is in Unix seconds and is shown in the device's local time.
			time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds((double)mail.time).ToLocalTime().ToString();
		}
		Open(mail.fromPlayerName, mail.subject, mail.content, time, onClose);
	}

	public static void Send(AS_FriendData friend)
	{
		Send(friend, string.Empty, string.Empty);
	}

	/// <summary>
	/// Shows a mail addressed to the player, with the given title and text (null shows as empty).
	/// </summary>
	public static void Send(AS_FriendData friend, string title, string text)
	{
		if (friend == null) return;
		Open(friend.playerName, title, text, string.Empty, null);
	}

	static void Open(string name, string subject, string content, string time, Action onClose)
	{
		CreateUI();

		instance.gameObject.SetActive(true);
		instance.CloseCallBack = onClose;
		instance.TextMeshName.text = name;
		instance.TextMeshSubject.text = subject ?? string.Empty;
		instance.TextMeshContent.text = StringCommand.LimitMultiLine(content ?? string.Empty, 16);
		instance.TextMeshTime.text = time;
		instance.DlgFadeInOut.ScaleEffect(0.2f, 1.15f, 5.0f, true);
	}

	public void CloseButtonClick()
	{
		Action callBack = CloseCallBack;
		gameObject.SetActive(false);
		DestroyUI();

		if (callBack != null)
		{
			callBack();
		}
	}
}
