/*
 * Plays one-shot UI transitions: an eased slide along x or y, a scale-in that overshoots and
 * settles at 1, or a shrink that deactivates the object. The start methods set the starting
 * transform immediately, then Update advances the effect each frame while callers poll the
 * IsMoveEnd, IsScaleEnd or IsScaleHideEnd methods. A move can run alongside a scale, but starting
 * a scale cancels a hide and vice versa. Pause freezes all progress.
 */
using UnityEngine;

public class UIFadeInOut : MonoBehaviour {
	/// <summary>
	/// Divided by 1000 in the move methods, so 2500 means progress of 2.5 per second and a 0.4 s
	/// slide.
	/// </summary>
	public static readonly float DefSpeed = 2500;
	private bool IsMove = false;
	private bool IsScale = false;
	private bool IsScaleHide = false;
	private bool Delay = false;
	private bool IsPause = false;
	private bool vertical = false;
	private float PosEndX = 0;
	private float PosEndY = 0;
	private float PosFormula = 0;
	private float ScaleTime = 0;
	private float PosX = 600;
	private float PosY = 600;
	private float Speed = 3000;
	private float Scale = 4;
	private float ScaleStart = 0.01f;
	private float ScaleMax = 1.1f;

	void Update() {
		if(IsPause) {
			return;
		}
		// Skips exactly one frame, so the start transform is shown once before motion begins.
		if(Delay) {
			Delay = false;
			return;
		}
		// 移動中の処理
		if(IsMove) {
			PosFormula += Speed * Time.deltaTime;
			Vector3 buf_pos = transform.localPosition;
			// Ease-out curve 2t - t²: t=0.5 covers 0.75 of the distance; at t≥1 the position snaps
			// to the end.
			float tmp = -1 * PosFormula * PosFormula + 2 * PosFormula;
			if(!vertical) {
				buf_pos.x = PosX + tmp * (PosEndX - PosX);
				IsMove = PosFormula < 1;
				if(!IsMove) {
					buf_pos.x = PosEndX;
				}
			}else{
				buf_pos.y = PosY + tmp * (PosEndY - PosY);
				IsMove = PosFormula < 1;
				if(!IsMove) {
					buf_pos.y = PosEndY;
				}
			}
			transform.localPosition = buf_pos;
		}
		// スケール中の処理
		if (IsScale) {
			ScaleTime += Scale * Time.deltaTime;
			// At t=1 the scale reaches ScaleMax, then falls back; once it drops below 1 it is
			// fixed at exactly 1 and the effect ends.
			float diff = (-1 * ScaleTime * ScaleTime + 2 * ScaleTime) * (ScaleMax - ScaleStart);
			if(ScaleTime > 1 && ScaleStart + diff < 1.0f) {
				diff = 1.0f - ScaleStart;
				IsScale = false;
			}
			Vector3 buf_scale = transform.localScale;
			buf_scale.y = buf_scale.x = ScaleStart + diff;
			transform.localScale = buf_scale;
		}
		else if(IsScaleHide) {
			Vector3 buf_scale = transform.localScale;
			// Linear shrink: at the default rate of 5, a scale of 1 reaches 0.01 in about 0.2 s;
			// deactivating then stops Update.
			buf_scale.x -= Scale * Time.deltaTime;
			if(buf_scale.x < 0.01f) {
				buf_scale.x = 0.01f;
				IsScaleHide = false;
				gameObject.SetActive(false);
			}
			buf_scale.y = buf_scale.x;
			transform.localScale = buf_scale;
		}
	}

	public void MoveEffect() {
		// Horizontal slide from x=1100 to x=0 at DefSpeed.
		MoveEffect(1100, 0, DefSpeed, false);
	}

	public void MoveEffect(float PosStart, float PosEnd, float speed, bool delay = false) {
		Delay = delay;
		IsMove = true;
		vertical = false;
		PosX = PosStart;
		PosEndX = PosEnd;
		PosFormula = 0;
		// Abs makes a negative speed still move toward the end.
		Speed = System.Math.Abs(speed / 1000);
		Vector3 buf_pos = transform.localPosition;
		buf_pos.x = PosStart;
		transform.localPosition = buf_pos;
	}
	
	public void MoveEffectV(float PosStart, float PosEnd, float speed, bool delay = false) {
		Delay = delay;
		IsMove = true;
		vertical = true;
		PosY = PosStart;
		PosEndY = PosEnd;
		Speed = System.Math.Abs(speed / 1000);
		PosFormula = 0;
		Vector3 buf_pos = transform.localPosition;
		buf_pos.y = PosStart;
		transform.localPosition = buf_pos;
	}

	public void ScaleEffect(float scaleStart, bool delay = false) {
		Delay = delay;
		IsScale = true;
		IsScaleHide = false;
		ScaleTime = 0;
		// Preset overshoot peaks at 1.15 after about 0.29 s.
		Scale = 3.5f;
		ScaleMax = 1.15f;
		ScaleStart = scaleStart;
		Vector3 buf_scale = transform.localScale;
		buf_scale.x = buf_scale.y = scaleStart;
		transform.localScale = buf_scale;
	}
	public void ScaleEffect(float scaleStart, float scaleMax, float scaleSpeed, bool delay = false) {
		Delay = delay;
		IsScale = true;
		IsScaleHide = false;
		ScaleTime = 0;
		Scale = scaleSpeed;
		ScaleMax = scaleMax;
		ScaleStart = scaleStart;
		Vector3 buf_scale = transform.localScale;
		buf_scale.x = buf_scale.y = scaleStart;
		transform.localScale = buf_scale;
	}

	public void ScaleHideEffect(bool delay = false) {
		Delay = delay;
		IsScale = false;
		IsScaleHide = true;
		Scale = 5f;
		ScaleTime = 0;
	}
	public void ScaleHideEffect(float scaleSpeed, bool delay = false) {
		Delay = delay;
		IsScale = false;
		IsScaleHide = true;
		Scale = scaleSpeed;
		ScaleTime = 0;
	}

	/// <summary>
	/// Also true before any effect starts, since the flags start false.
	/// </summary>
	public bool IsMoveEnd() {
		return !IsMove;
	}

	public bool IsScaleEnd() {
		return !IsScale;
	}

	public bool IsScaleHideEnd() {
		return !IsScaleHide;
	}

	public void Pause(bool pause) {
		IsPause = pause;
	}
}
