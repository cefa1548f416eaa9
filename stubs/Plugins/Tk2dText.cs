// Stand-in for the 2D Toolkit (tk2d) plug-in's text mesh: the text, colour and scale are kept
// (the Player's `show` reads `text`); nothing is drawn.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	private string _text = string.Empty;
	private Color _color = Color.white;
	private Vector3 _scale = Vector3.one;

	public string text { get { return _text; } set { _text = value ?? string.Empty; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }

	// Builds the mesh in the real plug-in; the values are already kept.
	public void Commit() { }
}
