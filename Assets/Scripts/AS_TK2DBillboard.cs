/*
 * Keeps a sprite facing the "CharCamera" object whenever Calculate is called and enabled is true.
 * Start mirrors the x scale once when isFlip is set.
 */
using UnityEngine;
public class AS_TK2DBillboard : MonoBehaviour
{
    public bool isFlip;
    public bool enabled = true;

    private Vector3 originalScale;

    public  GameObject camObj;

    void Awake()
    {
        camObj = GameObject.Find( "CharCamera" );
    }

    void Start()
    {
        originalScale = transform.localScale;

        if( isFlip )
        {
            transform.localScale = new Vector3( -1.0f*originalScale.x, originalScale.y, originalScale.z );
        }
    }

    public void Calculate()
    {
        if ( enabled )
        {
            // Aiming along the camera's forward direction copies its orientation, so the sprite
            // stays parallel to the view plane.
            transform.LookAt (transform.position + camObj.transform.rotation * Vector3.forward, camObj.transform.rotation * Vector3.up);
        }
    }

    public void Enable(bool value)
    {
        enabled = value;
    }
}
