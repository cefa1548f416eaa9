// Stand-in for the unity-webview plug-in (WebViewObject): no page is shown; the URL, margins and
// visibility the game sets are kept.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	private Action<string> callback;

	public string Url { get; private set; }
	public bool Visible { get; private set; }
	public int[] Margins { get; private set; }

	public void Init(Action<string> cb = null) { callback = cb; }
	public void SetMargins(int left, int top, int right, int bottom) { Margins = new[] { left, top, right, bottom }; }
	public void SetVisibility(bool v) { Visible = v; }
	public void LoadURL(string url) { Url = url; }
}
