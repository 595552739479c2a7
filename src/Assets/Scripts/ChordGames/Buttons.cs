using UnityEngine;

// The answer buttons of games 1 and 2: one holds the right chord's name; a press answers the round.
public class Buttons : MonoBehaviour
{
    public Diagrams diagrams;
    public UISprite[] buttons;
    public float spacing = 150f;

    private int correct = -1;
    private bool pressed;

    public void Reset()
    {
        correct = -1;
        pressed = false;
        for (int i = 0; i < buttons.Length; i++)
        {
            ColorButtonsBack(i);
        }
    }

    public void DisableAllButtons()
    {
        foreach (UISprite button in buttons)
        {
            button.gameObject.SetActive(false);
        }
    }

    public void ResetPressed()
    {
        pressed = false;
    }

    // Games 1 and 2 answer by button: the names are dealt each round.
    public void NewRound()
    {
        pressed = false;
        if (Games.gameType == 1 || Games.gameType == 2)
        {
            diagrams.ShowButtonText();
        }
    }

    // Lays the first n buttons out in a centred row.
    public void Recalculate(int n)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.localPosition = new Vector3((i - (n - 1) * 0.5f) * spacing, buttons[i].transform.localPosition.y, 0f);
        }
    }

    public void SetCorrect(int index) { correct = index; }

    public void ColorButtonsBack(int index) { buttons[index].color = Color.white; }

    public void SetText(int index, string text)
    {
        buttons[index].transform.Find("Label").GetComponent<UILabel>().text = text;
    }

    // A button's UIButtonMessage sends itself here.
    public void Pressed(GameObject button)
    {
        int index = System.Array.FindIndex(buttons, b => b.gameObject == button);
        if (pressed || index < 0)
        {
            return;
        }
        if (index == correct)
        {
            pressed = true;
            buttons[index].color = new Color32(128, 201, 0, 255);
            diagrams.CorrectAnswer();
        }
        else
        {
            buttons[index].color = new Color32(214, 41, 2, 255);
            diagrams.WrongAnswer();
        }
    }
}
