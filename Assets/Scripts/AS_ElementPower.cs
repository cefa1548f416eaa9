/// <summary>
/// Damage factor of an attacker's element against a target's element: power[attacker, target],
/// indexed by AS_Element. Fire beats wind, wind beats water and water beats fire; light and dark
/// beat each other; none is neutral.
/// </summary>
public class AS_ElementPower
{
	public static readonly float[,] power = new float[,] {
		//	none	fire	water	wind	light	dark
		{	1f,		1f,		1f,		1f,		1f,		1f		},	// none
		{	1f,		1f,		0.5f,	2f,		1f,		1f		},	// fire
		{	1f,		2f,		1f,		0.5f,	1f,		1f		},	// water
		{	1f,		0.5f,	2f,		1f,		1f,		1f		},	// wind
		{	1f,		1f,		1f,		1f,		1f,		2f		},	// light
		{	1f,		1f,		1f,		1f,		2f,		1f		},	// dark
	};
}
