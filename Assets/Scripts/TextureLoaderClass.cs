/*
 * Subclass of AS_AssetsBundleLoaderClass that adds no members of its own.
 */
using UnityEngine;

public class TextureLoaderClass : AS_AssetsBundleLoaderClass 
{
}
