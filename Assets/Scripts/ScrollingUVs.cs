/*
 * Scrolls one material's texture offset at uvAnimationRate units per second. The offset
 * accumulates even while the renderer is disabled, but it is written to the material only while
 * the renderer is enabled.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour {
	
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	
	Vector2 uvOffset = Vector2.zero;
	
	void LateUpdate() 
	{
		uvOffset += ( uvAnimationRate * Time.deltaTime );
		if(renderer.enabled )
		{
			renderer.materials[ materialIndex ].SetTextureOffset( textureName, uvOffset );
		}
	}

    public void editUpdate()
    {
        // Advances the offset by a thousand frames' worth of movement in one call.
        uvOffset += (uvAnimationRate * Time.deltaTime * 1000.0f);
        if(renderer.enabled )
        {
            renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }
}
