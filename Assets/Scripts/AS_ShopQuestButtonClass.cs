/*
 * Fills one shop quest button from an AS_ShopQuestInfo and forwards its click to the
 * AS_ShopQuestListClass on the object passed to SetInfo, so SetInfo must run before ButtonClick.
 * Once its purchase count reaches the maximum, the button greys out and stops taking clicks. Its
 * icon loads asynchronously after the text is set.
 */
using UnityEngine;
using System.Collections;

public class AS_ShopQuestButtonClass : MonoBehaviour{
	
	AS_ShopQuestInfo ShopQuestInfo;
	GameObject MainObject;
	
	public void SetInfo(
		AS_ShopQuestInfo data,
		GameObject mainObject)
	{
		ShopQuestInfo =  data;
		
		AS_QuestInfo quest = data.quest;
		MainObject = mainObject;
		
		Transform obj = transform.Find("ButtonGraphic");
			
		TextMesh name = obj.Find("Name").GetComponent<TextMesh>();
		TextMesh shadow = obj.Find("NameShd").GetComponent<TextMesh>();
		string questName = ST.s( 500000 + quest.ID);
		shadow.text = questName;
		name.text = questName;
		obj.Find("TextPrice").GetComponent<tk2dTextMesh>().text = data.magicStone.ToString();
		
		if (data.count == data.countMax){
			obj.Find("Des").GetComponent<TextMesh>().text = ST.sys(1025);//"ContractExceed";
		}
		else{
			obj.Find("Des").GetComponent<TextMesh>().text = quest.Hints;
		}
		
		
		// Once count reaches countMax the collider is off, so ButtonClick can no longer fire for
		// this button.
		GetComponent<BoxCollider>().enabled = data.count < data.countMax;
		if (data.count >= data.countMax){
			obj.GetComponent<tk2dSlicedSprite>().color = obj.GetComponent<tk2dSlicedSprite>().color * new Color(0.5f, 0.5f, 0.5f, 1);
			obj.Find("TextCount").GetComponent<tk2dTextMesh>().color = new Color(1, 0.3f, 0.3f , 1);
		}
		
		// Shows the purchases still left: countMax 3 and count 1 show "2".
		obj.Find("TextCount").GetComponent<tk2dTextMesh>().text = (data.countMax - data.count).ToString();
		
		switch(quest.Type){
		case 1:
			obj.Find("Type").GetComponent<tk2dTextMesh>().text = "DAILY QUEST";
			break;
		default:
			obj.Find("Type").GetComponent<tk2dTextMesh>().text = "QUEST";
			break;
		}
		tk2dTextMesh type = obj.Find("Type").GetComponent<tk2dTextMesh>();
		type.color = new Color(0.58f, 0.47f, 0.26f, 1f);
		
		StartCoroutine(LoadQuestIcon(quest.icon));
	}
	
	IEnumerator LoadQuestIcon(int icon){
		
		Transform IconQuest = transform.Find("ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		
		// The renderer stays hidden until a texture is found, so no blank quad shows while the
		// icon loads.
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.enabled = false;
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		
		while(!obj.Loaded){
			yield return null;
		}
			MeshIcon.renderer.material.mainTexture = obj.texture;
		// If the bundle gave no texture, a Resources texture named after the icon number is tried
		// instead.
		if(MeshIcon.renderer.material.mainTexture == null){
			MeshIcon.renderer.material.mainTexture = (Texture) Resources.Load("QuestIcon/QuestIcon_"+icon, typeof(Texture));
		}
		if(MeshIcon.renderer.material.mainTexture!=null){
			MeshIcon.renderer.enabled = true;
			// The scale follows the texture's pixel size times 1.7, so a 64×64 icon becomes 108.8
			// by 108.8 units.
			float width = (float)MeshIcon.renderer.material.mainTexture.width * 1.7f;
			float height = (float)MeshIcon.renderer.material.mainTexture.height * 1.7f;
			IconQuest.transform.localScale = new Vector3(width, height, 1);
		}
	}
	
	
	public void ButtonClick(){
		// Players below rank 30 get a system message and no confirm dialog.
		if(AS_GlobalData.Instance.playerData.playerRank < 30){
			AS_MessageClass.ShowSys(941);
			return;
		}
		MainObject.GetComponent<AS_ShopQuestListClass>().BuyQuestConfirm(ShopQuestInfo.quest.ID);
	}
}
