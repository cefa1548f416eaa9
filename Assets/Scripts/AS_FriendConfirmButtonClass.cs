/*
 * Shows one pending friend request, with the leader's level, element, name, rank and icon, and
 * sends the player's accept or decline. OK and Cancel show the connecting indicator, take a new
 * sequence number and run SendAddFriend with accept 1 or 0. The Redo variants rerun it without a
 * new sequence number and are what the reconnect prompt calls. On success the main object's
 * AS_FriendRequestClass removes the entry by UID. Holding the icon past 0.5 s opens the character
 * status view.
 */
using System;
using System.Collections;
using UnityEngine;

public class AS_FriendConfirmButtonClass : MonoBehaviour
{
	private tk2dSprite SpriteElement;

	private tk2dTextMesh TextMeshLevel;

	private TextMesh TextMeshName;

	private tk2dTextMesh TextMeshRank;

	private float HoldTimeMAX = 0.5f;

	private GameObject MainObj;

	private bool isHold;

	private float HoldTime;

	public int UID;

	public AS_FriendData FriendData;

	private void Awake()
	{
		// SetInfo uses these cached components, so it must run after Awake.
		Transform graphic = base.transform.Find("ButtonGraphic");
		this.SpriteElement = graphic.Find("BasicButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		this.TextMeshLevel = graphic.Find("Level").GetComponent<tk2dTextMesh>();
		this.TextMeshName = graphic.Find("Name").GetComponent<TextMesh>();
		this.TextMeshRank = graphic.Find("Rank").GetComponent<tk2dTextMesh>();
		graphic.Find("Text").GetComponent<TextMesh>().text = ST.sys(533);
	}

	private void OnDestroy()
	{
	}

	private void Update()
	{
		if (this.isHold)
		{
			// Unlike the friend-list button, the per-frame increment here is not capped.
			this.HoldTime += Time.deltaTime;
			if (this.HoldTime > this.HoldTimeMAX)
			{
				this.isHold = false;
				AS_CharStatusClass.Show(this.FriendData.leaderChar);
			}
		}
	}

	public void SetInfo(AS_FriendData fdData, GameObject mainObj)
	{
		this.MainObj = mainObj;
		this.UID = fdData.UID;
		this.FriendData = fdData;
		this.TextMeshLevel.text = fdData.leaderChar.level.ToString();
		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.characterTable[fdData.leaderChar.ID];
		this.SpriteElement.SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));
		this.TextMeshName.text = fdData.playerName;
		this.TextMeshRank.text = fdData.playerRank.ToString();
		// The icon loads asynchronously, and the renderer stays disabled if the bundle yields no
		// texture.
		base.StartCoroutine("coLoadIcon", fdData.leaderChar.ID);
	}

	private IEnumerator coLoadIcon(int charID)
	{
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID, false);
		while (!obj.Loaded)
		{
			yield return null;
		}
		MeshRenderer MeshIcon = base.transform.Find("ButtonGraphic/BasicButton/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = (obj.texture != null);
		yield break;
	}

	public void ButtonClick()
	{
	}

	public void IconButtonDown()
	{
		this.isHold = true;
		this.HoldTime = 0f;
	}

	public void IconButtonUp()
	{
		this.isHold = false;
		this.HoldTime = 0f;
	}

	public void IconButtonClick()
	{
	}

	public void OKButtonClick()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		base.StartCoroutine(this.SendAddFriend(this.FriendData.UID, 1));
	}

	public void RedoOKButtonClick()
	{
		base.StartCoroutine(this.SendAddFriend(this.FriendData.UID, 1));
	}

	public void CancelButtonClick()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		base.StartCoroutine(this.SendAddFriend(this.FriendData.UID, 0));
	}

	public void RedoCancelButtonClick()
	{
		base.StartCoroutine(this.SendAddFriend(this.FriendData.UID, 0));
	}

	private IEnumerator SendAddFriend(int friendID, int accept)
	{
		AS_ClientConfirmFriend command = new AS_ClientConfirmFriend();
		command.Execute(friendID, accept);
		do
		{
			yield return null;
			// On timeout, the retry handler is chosen by accept, so the retry repeats the same
			// answer.
			if (((AS_Client)command).IsTimeout())
			{
				if (accept == 1)
				{
					AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoOKButtonClick), null);
				}
				else
				{
					AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoCancelButtonClick), null);
				}
				yield break;
			}
		}
		while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		if (((AS_Client)command).ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			if (accept == 1)
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoOKButtonClick), null);
			}
			else
			{
				AS_ConnectingMsgClass.ReConnecting(new Action(this.RedoCancelButtonClick), null);
			}
		}
		else if (command.result)
		{
			// Accepting shows message 501 and declining shows message 505.
			if (accept == 1)
			{
				AS_MessageClass.ShowSys(501);
			}
			else
			{
				AS_MessageClass.ShowSys(505);
			}
			AS_Log.Log("AS_FriendConfirm Success");
			// The entry is removed only on success. A refusal shows the server's promptMsg and
			// keeps the entry.
			this.MainObj.GetComponent<AS_FriendRequestClass>().DeleteObj(friendID);
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
		}
		yield break;
	}
}
