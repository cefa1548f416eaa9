// Stand-in for the SmoothMoves bone animation plug-in: animations are not played; the values the
// game sets are kept, and user-trigger delegates are registered but never fired.
using UnityEngine;

namespace SmoothMoves
{
	public class UserTriggerEvent
	{
		public string tag = string.Empty;
		public Transform spriteTransform;
	}

	public delegate void UserTriggerDelegate(UserTriggerEvent triggerEvent);

	public class BoneAnimation : MonoBehaviour
	{
		public bool playAutomatically = true;
		// Tweened by name (HOTween "mMeshColor").
		public Color mMeshColor = Color.white;
		private UserTriggerDelegate userTriggerDelegate;

		public string CurrentClipName { get; private set; }

		public bool Play(string clipName) { CurrentClipName = clipName; return true; }
		public void SetMeshColor(Color color) { mMeshColor = color; }
		public void RegisterUserTriggerDelegate(UserTriggerDelegate triggerDelegate) { userTriggerDelegate += triggerDelegate; }
	}
}
