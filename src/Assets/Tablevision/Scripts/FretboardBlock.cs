/*
 * Controls one fretboard block's look by toggling its rod, colouring the rod, and swapping between
 * light and dark block meshes for alternating measures.
 */
using UnityEngine;

public class FretboardBlock : MonoBehaviour {
    public Renderer rodRenderer;
    
    public Mesh lightBlockMesh;
    public Mesh darkBlockMesh;
	

    public void SetRodEnabled( bool doEnable )
    {
        rodRenderer.gameObject.SetActive( doEnable );
    }

    public void SetSharedRodColor( Color color )
    {
        // Writes to the shared material, so every renderer using that material changes colour too.
        rodRenderer.sharedMaterial.color = color;
    }
    
    public Color GetSharedRodColor()
    {
        return rodRenderer.sharedMaterial.color;
    }
    
    
    public void SetBasicColoring( bool isSecondaryMeasure )
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        Mesh meshToUse;
        
        if( isSecondaryMeasure )
            meshToUse = darkBlockMesh;
        else
            meshToUse = lightBlockMesh;
        
        meshFilter.mesh = meshToUse;
    }
}
