using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Mail dialog: Show reads a received mail (or a gift's message), Send writes a mail to a player
/// (subject and text through the keyboard) and posts it. It lives only while open, so instance is
/// null once it closes.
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

	// The player the mail is written to; null while a received mail is read.
	AS_FriendData Receiver;
	string Subject = string.Empty;
	string Content = string.Empty;

	TouchScreenKeyboard keyboard;
	// Tells the shared KeyboardLoop to write into the subject instead of the text.
	bool isSubject;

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
		Open(null, mail.fromPlayerName, mail.subject, mail.content, time, onClose);
	}

	public static void Send(AS_FriendData friend)
	{
		Send(friend, string.Empty, string.Empty);
	}

	/// <summary>
	/// Writes a mail to the player, starting from the given title and text (null starts empty).
	/// </summary>
	public static void Send(AS_FriendData friend, string title, string text)
	{
		if (friend == null) return;
		Open(friend, friend.playerName, title, text, string.Empty, null);
	}

	static void Open(AS_FriendData receiver, string name, string subject, string content, string time, Action onClose)
	{
		CreateUI();

		instance.gameObject.SetActive(true);
		instance.CloseCallBack = onClose;
		instance.Receiver = receiver;
		instance.Subject = subject ?? string.Empty;
		instance.Content = content ?? string.Empty;
		instance.TextMeshName.text = name;
		instance.ShowTexts();
		instance.TextMeshTime.text = time;
		instance.DlgFadeInOut.ScaleEffect(0.2f, 1.15f, 5.0f, true);
	}

	void ShowTexts()
	{
		TextMeshSubject.text = Subject;
		TextMeshContent.text = StringCommand.LimitMultiLine(Content, 16);
	}

	public void SubjectKeyboardClick()
	{
		keyboard = TouchScreenKeyboard.Open(Subject, TouchScreenKeyboardType.Default, false, false, false, false);
		isSubject = true;
		Input.imeCompositionMode = IMECompositionMode.On;
		StartCoroutine("KeyboardLoop");
	}

	public void ContentKeyboardClick()
	{
		keyboard = TouchScreenKeyboard.Open(Content, TouchScreenKeyboardType.Default, false, true, false, false);
		isSubject = false;
		Input.imeCompositionMode = IMECompositionMode.On;
		StartCoroutine("KeyboardLoop");
	}

	/// <summary>
	/// Copies the keyboard text into the subject or the text every 0.1 s while the keyboard is
	/// open, and once more after it closes, so the final edit is not lost.
	/// </summary>
	IEnumerator KeyboardLoop()
	{
		while (keyboard != null && !keyboard.done && keyboard.active)
		{
			SetKeyboardText(keyboard.text);
			yield return new WaitForSeconds(0.1f);
		}
		if (keyboard != null)
		{
			SetKeyboardText(keyboard.text);
		}
		Input.imeCompositionMode = IMECompositionMode.Off;
	}

	void SetKeyboardText(string text)
	{
		if (isSubject)
			Subject = text;
		else
			Content = text;
		ShowTexts();
	}

	/// <summary>
	/// Posts the mail; an empty text is refused before anything is posted. The dialog closes once
	/// the server has taken the mail, and stays open on a refusal.
	/// </summary>
	public void SendButtonClick()
	{
		if (Receiver == null) return;
		if (Content.Length == 0)
		{
			AS_MessageClass.ShowSys(509);
			return;
		}
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientSendMail();
	}

	void ClientSendMail()
	{
		StartCoroutine(SendClientSendMail());
	}

	IEnumerator SendClientSendMail()
	{
		AS_ClientSendMail command = new AS_ClientSendMail();
		command.Execute(Receiver.UID, Subject, Content);

		do
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSendMail, null);
				yield break;
			}
		} while (!command.CheckReply());

		AS_ConnectingMsgClass.hide();

		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSendMail, null);
			yield break;
		}

		if (command.result)
		{
			AS_MessageClass.ShowSys(508);
			CloseButtonClick();
		}
		else
		{
			AS_Log.Error("SendClientSendMail Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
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
