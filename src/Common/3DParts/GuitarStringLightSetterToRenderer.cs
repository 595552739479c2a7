using UnityEngine;

/// <summary>
/// Sets the tint colour of the per-string glow renderers. Ids without a renderer are ignored.
/// </summary>
public class GuitarStringLightSetterToRenderer : MonoBehaviour
{
	// index must be stringId. Can be null after changing gtr string count.
	public Renderer[] stringLightRenderers;
	public string rendererColorPropertyName = "_TintColor";

	public void SetGuitarStringColor(int stringId, Color stringColor)
	{
		// Some GtrStringObjects do not have lights.
		if(stringLightRenderers != null &&
		   stringId < stringLightRenderers.Length &&
		   stringLightRenderers[stringId] != null)
		{
			// Avoid showing this object before shader has loaded.
			if( stringColor.r < 0.01f && stringColor.g < 0.01f ) // i.e. black.
			{
				stringLightRenderers[stringId].enabled = false;
				return;
			}
			stringLightRenderers[stringId].enabled = true;
			// Renderer.material gives this renderer its own material instance.
			stringLightRenderers[stringId].material.SetColor(rendererColorPropertyName, stringColor);
		}
	}
}
