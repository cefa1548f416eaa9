/*
 * Lays out one notice entry in a scrolling list: title, an optional banner scaled to a fixed
 * width, summary lines, time text, a separator line and a detail button stacked downward, after
 * which the background and collider are sized to the total height that GetHight returns. SetNotic
 * does all of this and relies on Awake having cached the button and banner. A click passes the
 * notice and its banner texture to the AS_NoticeMainClass found under the main object given to
 * SetNotic.
 */
using UnityEngine;

public class AS_NoticeButtonClass : MonoBehaviour {
	private GameObject DetialButton;
	private GameObject ImageObj;
	private MeshRenderer MeshBanner;
	private GameObject MainObject;
	private float UIHight;
	private AS_Notice Notice;
	void Awake() { 
		DetialButton = transform.Find("Button").gameObject;
		Transform tmp = transform.Find("Image");
		// The Image child is optional; when absent, ImageObj and MeshBanner stay null and every
		// banner step below is skipped.
		if(tmp != null){
			ImageObj = tmp.gameObject;
			MeshBanner = ImageObj.GetComponent<MeshRenderer>();
			MeshBanner.renderer.material.shader = Shader.Find("Unlit/Transparent");
		}
	}


	public void SetNotic(AS_Notice notice, Texture texture,GameObject mainObject){
		MainObject = mainObject; 
		Notice = notice;
		transform.Find("Title").GetComponent<TextMesh>().text = (Notice.title);

		System.DateTime parsedDate;
		// When parsing fails parsedDate keeps the default DateTime, the difference below is zero,
		// and the time text is hidden.
		System.DateTime.TryParseExact(notice.startTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture,
		                              System.Globalization.DateTimeStyles.None, out parsedDate);

		TextMesh timeText = transform.Find("Time").GetComponent<TextMesh>();
		timeText.text = string.Format("{0: yyyy-MM-dd HH:mm}",parsedDate);
		timeText.gameObject.SetActive((parsedDate - new System.DateTime()).TotalSeconds >0);

		if(ImageObj!=null) ImageObj.SetActive( texture!=null );
		if( texture!=null && ImageObj!=null ){
			if(texture.width <32){
				ImageObj.SetActive(false);
			}
			MeshBanner.renderer.material.mainTexture = texture;
			// Width is fixed at 921.6 and height keeps the texture's aspect ratio, so a 512 by 256
			// texture gives 460.8.
			float scaleY = 921.6f * MeshBanner.renderer.material.mainTexture.height/ MeshBanner.renderer.material.mainTexture.width;
			ImageObj.transform.localScale = new Vector3(921.6f,scaleY,1f);
			MeshBanner.renderer.enabled = true;
		}
		//set UI height
		UIHight = 0;
		float ImageHight = 0f;
		
		if(ImageObj!=null && MeshBanner.renderer.material.mainTexture!=null ){
			ImageHight = 921.6f / MeshBanner.renderer.material.mainTexture.width * MeshBanner.renderer.material.mainTexture.height;
		}
		

		
		// The summary is wrapped at 18 characters and each line becomes a clone of the hidden
		// Summary template, placed below the banner and 48 units further down per line.
		string[] array = StringCommand.LimitMultiLine(Notice.summary,18).Split('\n');
		GameObject tmpOriObj = transform.Find("Summary").GetComponent<TextMesh>().gameObject;
		tmpOriObj.SetActive(false);
		for(int i=0;i<array.Length;i++){
			GameObject tmpLbl = (GameObject)Instantiate(tmpOriObj);
			tmpLbl.SetActive(true);
			tmpLbl.GetComponent<TextMesh>().text = array[i];
			tmpLbl.transform.parent = tmpOriObj.transform.parent;
			Vector3 pos = tmpOriObj.transform.localPosition;
			pos.y -= ImageHight;
			pos.y -= (i * 48);
			tmpLbl.transform.localPosition= pos;
			tmpLbl.transform.localScale = tmpOriObj.transform.localScale;
		}
		Vector3 tmppos = timeText.transform.localPosition;
		// With no banner and two summary lines this gives 0 - 0 - 3*48 - 160 = -304, and UIHight
		// then becomes 319.
		tmppos.y = (ImageObj!=null ? ImageObj.transform.localPosition.y : 0f) - ImageHight - (array.Length+1) * 48f - 80f -40 - 40;
		timeText.transform.localPosition = tmppos;
		
		GameObject Line = transform.Find("Line").gameObject;
		tmppos = Line.transform.localPosition;
		tmppos.y = timeText.transform.localPosition.y + 40;
		Line.transform.localPosition = tmppos;
		
		tmppos = DetialButton.transform.localPosition;
		tmppos.y = Line.transform.localPosition.y + 50;
		DetialButton.transform.localPosition = tmppos;
		
		
		
		tk2dSlicedSprite BG = transform.Find("BG").GetComponent<tk2dSlicedSprite>();
		Vector3 tmpDimen = (Vector3)BG.dimensions;
		tmpDimen.y = Mathf.Abs(timeText.transform.localPosition.y - BG.transform.localPosition.y) + 15;
		BG.dimensions = tmpDimen;
		
		UIHight  = Mathf.Abs(timeText.transform.localPosition.y) + 15;
		
		BoxCollider scrBox = base.gameObject.GetComponent<BoxCollider>();
		tmpDimen = scrBox.size;
		tmpDimen.y = UIHight;
		scrBox.size = tmpDimen;
		
		tmpDimen = scrBox.center;
		// The collider's centre sits at minus half the height, so the box spans from the entry's
		// origin down to its bottom edge.
		tmpDimen.y = -UIHight/2;
		scrBox.center = tmpDimen;
		
		if(ImageObj!=null && MeshBanner.renderer.material.mainTexture!=null ){
			tmpDimen = ImageObj.transform.localPosition;
			// The banner is moved down by half its scaled height after all other positions have
			// been worked out from its original y.
			tmpDimen.y -= ImageObj.transform.localScale.y * 0.5f;
			ImageObj.transform.localPosition = tmpDimen;
		}
	}
	
	
	void NoticeButtonClick(){
		MainObject.transform.Find("NoticeMainClass").GetComponent<AS_NoticeMainClass>().ShowNoticeDetail(Notice,(MeshBanner!=null ? MeshBanner.renderer.material.mainTexture : null));
	}
	
	public float GetHight(){
		return UIHight;
	}
}
