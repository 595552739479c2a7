/*
 * Highlights the main menu background that matches the currently pressed tool, and slides a tools
 * panel in and out with two named animations. Disable greys every background, hides the tools
 * panel if it is showing, then recolors the backgrounds for the tool that GUIChooser reports.
 * toolsActive records which animation ran last, so OpenTools can toggle between them.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour 
{
    public UISprite[] bgs;
    public Animation animationTools;
    public GameObject shopButton;
    public GameObject skillTestButton;
    
    private bool toolsActive = false;
    private Color32 disableColor = new Color32(36, 36, 36, 255);
    private Color32 enableColor = new Color32(128, 201, 0, 255);
    
    void Awake()
    {
        bgs[0].color = enableColor;
        shopButton.SetActive(false);
    }
    
    public void Disable()
    {
        for(int i = 0; i < bgs.Length; i++)
        {
            bgs[i].color = disableColor;
        }

        if(toolsActive)
        {
            StartCoroutine(HideTools());
        }

        Enable(SingletonBehaviour<GUIChooser>.Instance.GetPressedTool());
    }
    
    private void Enable(GUIChooser.ToolType tool)
    {
        // Metronome and Library each light two backgrounds and share index 4; the Songs case reads
        // index 7, so bgs must hold at least eight entries.
        switch(tool)
        {
            case GUIChooser.ToolType.Tuner:
                bgs[0].color = enableColor;
                break;
            case GUIChooser.ToolType.Games:
                bgs[1].color = enableColor;
                break;
            case GUIChooser.ToolType.Privaren:
                bgs[2].color = enableColor;
                break;
            case GUIChooser.ToolType.Songs:
                bgs[7].color = enableColor;
                break;
            case GUIChooser.ToolType.Shop:
                bgs[3].color = enableColor;
                break;          
            case GUIChooser.ToolType.Metronome:
                bgs[4].color = enableColor;
                bgs[5].color = enableColor;
                break;
            case GUIChooser.ToolType.Library:
                bgs[4].color = enableColor;
                bgs[6].color = enableColor;
                break;
        }
    }         
    
    public void OpenTools()
    {
        // Stopping the current animation first lets a press interrupt a slide that is still
        // playing.
        animationTools.Stop();        
        if(!toolsActive)
        {
            StartCoroutine(ShowTools());
        }
        else
        {
            StartCoroutine(HideTools());
        }
    }
    
    private void CloseTools()
    {
        animationTools.Stop(); 
        StartCoroutine(HideTools());
    }
    
    IEnumerator ShowTools()
    {   
        // toolsActive is flipped only after three frames, so a second press within that window
        // still sees the old state.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        toolsActive = true;
        animationTools.Play("ShowTools");
    }    
    
    IEnumerator HideTools()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        toolsActive = false;
        animationTools.Play("HideTools");
    }    
}
