/*
 * Runs the custom-game options window: a slider mirrors TimeScript's static unlimited-time flag,
 * and one button per game type hands that type to CustomPackMenu and starts the game with the
 * current chord selection.
 */
using UnityEngine;

public class GamesCustomWindow : MonoBehaviour
{

    public CustomPackMenu customPM;
    public UISlider unlimitedTime;
    public UISprite[] games;

    void Awake()
    {
        // Clears the game highlights and moves the slider to off on load; TimeScript.unlimited
        // itself is not changed here.
        SetGames(0);
		unlimitedTime.value = 0;
    }

    public void SetUnlimited()
    {
        // The flag is true only when the slider sits exactly at 1.
        TimeScript.unlimited = unlimitedTime.value == 1 && true;
    }
    
    public void UnlimitedPressed()
    {
        TimeScript.unlimited = !TimeScript.unlimited;
        unlimitedTime.value = TimeScript.unlimited ? 1 : 0;
    }

    public void SetWindow(int index)
    {
        // Indexes 1 to 6 start that game type; any other value does nothing.
        switch(index)
        {
            case 1: Game1Pressed(); break;
            case 2: Game2Pressed(); break;
            case 3: Game3Pressed(); break;
            case 4: Game4Pressed(); break;
            case 5: Game5Pressed(); break;
            case 6: Game6Pressed(); break;
        }
    }

    void SetGames(int index)
    {
        // Makes the first five sprites fully transparent whatever index is, so games needs at
        // least five entries.
        for(int i = 0; i < 5; i++)
        {
            games[i].color = new Color(0, 0, 0, 0);
        }
    }

    public void Game1Pressed()
    {        
        customPM.OnChangeGame(1);
        customPM.SaveAndStart();
    }

    public void Game2Pressed()
    {
        customPM.OnChangeGame(2);
        customPM.SaveAndStart();
    }

    public void Game3Pressed()
    {        
        customPM.OnChangeGame(3);
        customPM.SaveAndStart();
    }

    public void Game4Pressed()
    {        
        customPM.OnChangeGame(4);
        customPM.SaveAndStart();
    }

    public void Game5Pressed()
    {        
        customPM.OnChangeGame(5);
        customPM.SaveAndStart();
    }

    public void Game6Pressed()
    {        
        customPM.OnChangeGame(6);
        customPM.SaveAndStart();
    }
}
