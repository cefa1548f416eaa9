// Stand-in for the in-game DebugConsole script: its lines go to the engine's debug log.
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
	public static void Log(string message) { Debug.Log(message); }
}
