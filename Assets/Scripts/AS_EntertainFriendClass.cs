/*
 * Runs an invite-code screen. On Start it fills its text from the system string table and shows
 * either the code-entry widgets or an alternate background, depending on whether it runs on
 * iPhone. It then starts loading a banner image. Digits typed on a touch keyboard are copied in by
 * a polling coroutine and capped at 30 characters. OK sends the parsed number through a request
 * object that is polled every frame until it replies or times out; the reconnect prompt reruns the
 * send. The banner is chosen by end time from a table, downloaded into persistent storage if
 * absent, then loaded through FileStream in the editor or WWW on a device.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

public class AS_EntertainFriendClass : MonoBehaviour
{
	public GameObject EntertainLayer;

	private UIFadeInOut EntertainFadeInOut;

	private GameObject BannerLayer;

	private bool WaitFadeOut;

	private tk2dTextMesh InputCode;

	private TouchScreenKeyboard keyboard;

	private void Awake()
	{
		this.EntertainFadeInOut = this.EntertainLayer.GetComponent<UIFadeInOut>();
		this.InputCode = this.EntertainLayer.transform.Find("InputCode").GetComponent<tk2dTextMesh>();
	}

	private void Start()
	{
		bool isIPhone = Application.platform == RuntimePlatform.IPhonePlayer;
		// On iPhone the description uses string 535 and the entry widgets below stay hidden.
		// Elsewhere it uses 523, wrapped by LimitMultiLine with 20 as its limit.
		this.EntertainLayer.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys((!isIPhone) ? 523 : 535), 20);
		this.EntertainLayer.transform.Find("Des2").GetComponent<TextMesh>().text = ST.sys(524);
		this.InputCode.text = string.Empty;
		this.EntertainLayer.transform.Find("Des2").gameObject.SetActive(!isIPhone);
		this.EntertainLayer.transform.Find("OKButton").gameObject.SetActive(!isIPhone);
		this.EntertainLayer.transform.Find("EditButton").gameObject.SetActive(!isIPhone);
		this.EntertainLayer.transform.Find("InputCode").gameObject.SetActive(!isIPhone);
		this.EntertainLayer.transform.Find("BG").gameObject.SetActive(!isIPhone);
		this.EntertainLayer.transform.Find("BGi").gameObject.SetActive(isIPhone);
		this.CliendLoadBanner();
	}

	public static void CreateUI()
	{
	}

	public static void DestroyUI()
	{
	}

	public void BannerClick()
	{
		Application.OpenURL(ST.sys(542));
	}

	public void CodeKeyboardClick()
	{
		// The keyboard opens as a number pad seeded with the current text, so editing continues
		// from what is already entered.
		this.keyboard = TouchScreenKeyboard.Open(this.InputCode.text, TouchScreenKeyboardType.NumberPad, false, false, false, false);
		base.StartCoroutine("KeyboardLoop");
	}

	private IEnumerator KeyboardLoop()
	{
		// Polls every 0.1 s until the keyboard is done, dismissed or null. The label is rewritten
		// and truncated only when the keyboard text differs from it.
		while (this.keyboard != null && !this.keyboard.done && this.keyboard.active)
		{
			if (this.InputCode.text.CompareTo(this.keyboard.text) != 0)
			{
				this.InputCode.text = this.keyboard.text;
				this.ValiCode();
			}
			yield return new WaitForSeconds(0.1f);
		}
		// A final copy after the keyboard closes catches any edit made after the last poll.
		if (this.keyboard != null)
		{
			this.InputCode.text = this.keyboard.text;
			this.ValiCode();
		}
		yield break;
	}

	private void ValiCode()
	{
		// For example, 35 typed characters are cut down to the first 30.
		if (this.InputCode.text.Length > 30)
		{
			this.InputCode.text = this.InputCode.text.Substring(0, 30);
		}
	}

	public void OKButtonClick()
	{
		// An empty code shows message 701 and sends nothing.
		if (this.InputCode.text.Length == 0)
		{
			AS_MessageClass.ShowSys(701);
			return;
		}
		AS_ConnectingMsgClass.Show();
		// A new sequence number is taken only here. Retries from the reconnect prompt call
		// ClientEntertain directly, so they reuse it.
		AS_Client.NewSeqNo();
		this.ClientEntertain();
	}

	private void ClientEntertain()
	{
		base.StartCoroutine(this.SendClientEntertain());
	}

	private IEnumerator SendClientEntertain()
	{
		yield return null;
		AS_ClientUseInviteCode command = new AS_ClientUseInviteCode();
		int freindId = 0;
		// If parsing fails, freindId stays 0 and 0 is what is sent. This covers non-digit text and
		// a number beyond int range; the 30-character cap alone does not prevent the second case.
		int.TryParse(this.InputCode.text, out freindId);
		command.Execute(freindId);
		// Polls once per frame. On timeout it hands ClientEntertain to the reconnect prompt and
		// ends this run.
		do
		{
			yield return null;
			if (((AS_Client)command).IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientEntertain), null);
				yield break;
			}
		}
		while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		// A reply that cannot be parsed brings back the connecting indicator and offers a retry. A
		// positive result shows message 525; a refusal shows the server's promptMsg.
		if (((AS_Client)command).ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(new Action(this.ClientEntertain), null);
		}
		else if (command.result)
		{
			AS_MessageClass.ShowSys(525);
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail");
		}
		yield break;
	}

	private void CliendLoadBanner()
	{
		base.StartCoroutine(this.LoadBanner());
	}

	private IEnumerator LoadBanner()
	{
		// This default is kept when no table entry has an end time still ahead of TimeNow.
		string filename = "banner-o_friendscode.png";
		DateTime TimeNow = default(DateTime);
		// TimeNow is local time minus serverTSOffset seconds. For example, an offset of 60 places
		// it one minute before DateTime.Now.
		TimeNow = TimeNow.AddSeconds((DateTime.Now - default(DateTime)).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		for (int i = 0; i < AS_EntertainBannerTable.instance.BannerList.Count; i++)
		{
			AS_BannerDefine ad = AS_EntertainBannerTable.instance.BannerList[i];
			DateTime ed;
			// End times are day-month-year with hour:minute:second. An entry that fails to parse
			// leaves ed at DateTime.MinValue, which is never >= TimeNow, so that entry is skipped.
			DateTime.TryParseExact(ad.endTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out ed);
			// The first entry in list order that has not ended wins.
			if (ed >= TimeNow)
			{
				filename = AS_EntertainBannerTable.instance.BannerList[i].name;
				break;
			}
		}
		MeshRenderer MeshBanner = this.EntertainLayer.transform.Find("Banner").GetComponent<MeshRenderer>();
		MeshBanner.renderer.material.shader = Shader.Find("Unlit/Transparent");
		// The banner stays hidden until a texture is actually loaded.
		MeshBanner.gameObject.SetActive(false);
		string url = Application.persistentDataPath + "/Image/" + filename;
		// The image is downloaded only when it is not already cached under
		// persistentDataPath/Image.
		if (!File.Exists(url))
		{
			AS_ConnectingMsgClass.Show();
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(filename);
			do
			{
				yield return null;
				if (command.IsTimeout())
				{
					AS_ConnectingMsgClass.ReConnecting(new Action(this.CliendLoadBanner), null);
					yield break;
				}
			}
			while (!command.CheckReply());
			AS_ConnectingMsgClass.hide();
			if (command.ParseError())
			{
				AS_Log.Error("Parse Reply Fail");
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(new Action(this.CliendLoadBanner), null);
				yield break;
			}
			if (command.result)
			{
				// After a successful download, a fresh LoadBanner run starts and finds the file
				// now cached.
				this.CliendLoadBanner();
			}
		}
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
		{
			try
			{
				FileStream stream = new FileStream(url, FileMode.Open);
				BinaryReader br = new BinaryReader(stream);
				Texture2D tt = new Texture2D(1, 1);
				// LoadImage resizes the 1x1 placeholder texture to the image's real size.
				tt.LoadImage(br.ReadBytes((int)stream.Length));
				MeshBanner.renderer.material.mainTexture = tt;
				MeshBanner.renderer.enabled = true;
				stream.Close();
				stream.Dispose();
				MeshBanner.gameObject.SetActive(true);
			}
			catch (Exception ex)
			{
				Exception e = ex;
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + e.ToString());
				yield break;
			}
		}
		else
		{
			url = "file://" + url;
			WWW www = new WWW(url);
			float elapsedTime = 0f;
			// Waits about 10 s of accumulated frame time at most. If loading is still unfinished
			// after that, isDone is false and the error branch runs.
			while (!www.isDone)
			{
				elapsedTime += Time.deltaTime;
				if (elapsedTime > 10f)
				{
					break;
				}
				yield return null;
			}
			if (www.isDone && string.IsNullOrEmpty(www.error))
			{
				MeshBanner.gameObject.SetActive(true);
				MeshBanner.renderer.material.mainTexture = www.texture;
				MeshBanner.renderer.enabled = true;
			}
			else
			{
				AS_Log.Error("Error or time out : " + www.error);
				MeshBanner.gameObject.SetActive(false);
				yield break;
			}
		}
		// The banner is hidden when there is no texture or the texture is narrower than 32 pixels;
		// an 8-pixel-wide image, for example, stays hidden.
		MeshBanner.gameObject.SetActive(MeshBanner.renderer.material.mainTexture != null);
		if (MeshBanner.renderer.material.mainTexture != null && MeshBanner.renderer.material.mainTexture.width < 32)
		{
			MeshBanner.gameObject.SetActive(false);
		}
		yield break;
	}
}
