/*
 * Scrolls a single-line text mesh to the left and, after each pass, picks a random message from a
 * list. Start builds that list from a server string and from the titles of banners that are
 * currently inside their time window.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AS_Marquee : MonoBehaviour {
	public static AS_Marquee instance;
	
	private List<string> marqeeList = new List<string>();
	
	private float StartPos = 500;
	private float EndPos = -2500;
	
	private Vector3 pos;
	private TextMesh TextMeshMsg;
	
	private float Speed = 120;
	
	void Awake()
	{
		instance = this;
		
		pos = this.transform.localPosition;
		TextMeshMsg = this.gameObject.GetComponent<TextMesh>();
	}
	
	void Start()
	{
		// Server Msg
		AddMessage(ST.s(1200001));
		// Banner
		AddMessage(AS_BannerTable.instance.BannerList);
		// GachaBanner
		AddMessage(AS_GachaBannerDefine.instance.BannerList);
		// ShopBanner
		AddMessage(AS_ShopBannerDefine.instance.BannerList);
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	
	void Update()
	{
		// At 120 units per second, the 3000-unit trip from 500 to -2500 takes 25 s. With only one
		// message, the text is never replaced here.
		pos.x -= Speed * Time.deltaTime;
		if(pos.x < EndPos) {
			pos.x = StartPos;
			
			if(marqeeList.Count > 1) {
				SetMessage(marqeeList[UnityEngine.Random.Range(0, marqeeList.Count)]);
			}
		}
		this.transform.localPosition = pos;
	}
	
	public void SetMessage(string msg)
	{
		TextMeshMsg.text = msg;
	}
		
	public void AddMessage(string msg) {
		marqeeList.Add(msg);
	}
	
	public void AddMessage (List<AS_BannerDefine> bannerList) {
		DateTime nowDate = new DateTime();
		// The current time shifted by serverTSOffset seconds, for comparison with the banner
		// times.
		nowDate = nowDate.AddSeconds( (DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset );
		
		for (int i = 0; i < bannerList.Count; i++) {
			if (!System.String.IsNullOrEmpty(bannerList[i].title)) {
				DateTime startDate;
				DateTime endDate;

				// TryParseExact leaves DateTime.MinValue when parsing fails. A bad end time
				// therefore hides the banner, while a bad start time means there is no lower
				// limit.
				DateTime.TryParseExact(bannerList[i].startTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startDate);
				DateTime.TryParseExact(bannerList[i].endTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out endDate);
				
				if (nowDate < startDate || nowDate > endDate) {
					continue;
				}
				
				AddMessage(bannerList[i].title);
			}
		}
	}
}
