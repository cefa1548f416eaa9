/*
 * Animates a panel's vertical scale. After Show, scale Y grows from 0 to 1 over 0.5 s and holds.
 * From 2.5 s to 3 s it shrinks back to 0, and then the object deactivates itself.
 */
using UnityEngine;

public class AS_FailPanel : MonoBehaviour
{
	private const float APPEAR_TIME = 0.5f;

	private const float MAX_TIME = 3f;

	private float DISAPPEAR_START_TIME;

	private float curTime;

	private float scaleY;

	private void Awake()
	{
		this.DISAPPEAR_START_TIME = 2.5f;
	}

	private void Start()
	{
	}

	private void Update()
	{
		this.curTime += Time.deltaTime;
		if (this.curTime < this.DISAPPEAR_START_TIME)
		{
			// For example, curTime 0.25 gives scale 0.5.
			this.scaleY = this.curTime / 0.5f;
			if (this.scaleY > 1f)
			{
				this.scaleY = 1f;
			}
			base.gameObject.transform.localScale = new Vector3(1f, this.scaleY, 1f);
		}
		else if (this.curTime < 3f)
		{
			// For example, curTime 2.75 gives (3 − 2.75) / 0.5 = 0.5.
			this.scaleY = (3f - this.curTime) / 0.5f;
			if (this.scaleY < 0f)
			{
				this.scaleY = 0f;
			}
			base.gameObject.transform.localScale = new Vector3(1f, this.scaleY, 1f);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public void Show()
	{
		this.curTime = 0f;
		base.gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.curTime = 0f;
		base.gameObject.SetActive(false);
	}
}
