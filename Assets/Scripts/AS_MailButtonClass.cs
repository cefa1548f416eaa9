/*
 * Fills one row of the mail list from an AS_Mail. Awake caches the child sprites and text meshes,
 * and SetInfo, called from AS_MailClass.BuildList, writes a fixed mail-box icon, the sender, the
 * subject and the send time into them. OpenButtonClick opens the mail dialog and hands it the
 * owning AS_MailClass's BuildList as its callback.
 */
using UnityEngine;
using System;

public class AS_MailButtonClass : MonoBehaviour {
	
	tk2dSprite 					SpriteElement;
	tk2dSprite 					SpriteIcon;
	tk2dSpriteFromTexture		SpriteTextureIcon;
	
	tk2dTextMesh				TextMeshLevel;
	TextMesh					TextMeshName;
	TextMesh					TextMeshSubject;
	TextMesh					TextMeshTime;
	
	public AS_Mail				MailData;
	
	bool							isHold = false;
	float							HoldTime = 0.0f;
	float							HoldTimeMAX = 0.5f;
	
	GameObject						MainObject;
	
	void	Awake() {
		Transform BT = transform.Find("ButtonGraphic");
		
		SpriteElement = BT.Find("IconButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		SpriteIcon = BT.Find("IconButton/ButtonGraphic/Icon").GetComponent<tk2dSprite>();
		SpriteTextureIcon = SpriteIcon.gameObject.GetComponent<tk2dSpriteFromTexture>();
		TextMeshLevel	= BT.Find("Level")	.GetComponent<tk2dTextMesh>();
		TextMeshName	= BT.Find("Name")	.GetComponent<TextMesh>();
		TextMeshSubject = BT.Find("Subject")	.GetComponent<TextMesh>();
		TextMeshTime	= BT.Find("Time")	.GetComponent<TextMesh>();
	}
	
	// Use this for initialization
	void	Start () {
	}
	
	// Update is called once per frame
	void	Update () {
		
	}
	
	// public interface
	public void		SetInfo( AS_Mail Data, GameObject mainObject ) {
        try
        {
		MailData = Data;
		MainObject = mainObject;
		
		SpriteTextureIcon.texture = Resources.Load("CharBox/Box_Mail", typeof(Texture)) as Texture;
		SpriteTextureIcon.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		SpriteTextureIcon.spriteCollectionSize.pixelsPerMeter = 1;
		SpriteTextureIcon.ForceBuild();

		// Scales the sprite so the texture spans 192 units at 1 pixel per meter; a 96-pixel-wide
		// texture gives x = 2.
		Vector3 scale = SpriteIcon.scale;
		scale.x = 192f / SpriteTextureIcon.texture.width;
		scale.y = 192f / SpriteTextureIcon.texture.height;
		SpriteIcon.scale = scale;

		// Mail rows reuse the character icon button, so its element badge and level text are
		// hidden.
		SpriteElement.gameObject.SetActive(false);
		TextMeshLevel.gameObject.SetActive(false);
		
		TextMeshName.text = Data.fromPlayerName;
		TextMeshSubject.text = Data.subject;
        // Data.time is seconds since the Unix epoch; ToLocalTime treats this unspecified-kind
        // DateTime as UTC and converts it to the device's zone.
        DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0);
		TextMeshTime.text = origin.AddSeconds((double) Data.time).ToLocalTime().ToString();
        }
        catch (Exception e)
        {
            AS_Log.Error("SetInfo: " + e.ToString());
        }
	}

	public void		IconButtonDown() {
	}
	public void		IconButtonUp() {
	}
	public void		IconButtonClick() {
		if( HoldTime <= HoldTimeMAX) {
		}
	}
	public void		OpenButtonClick() {
		AS_MailDialogClass.Show(MailData, MainObject.GetComponent<AS_MailClass>().BuildList);
	}
}
