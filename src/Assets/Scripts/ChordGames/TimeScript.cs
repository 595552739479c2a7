using UnityEngine;

// The chord games' countdown: shown on its label, stretched by right answers and cut by wrong ones;
// at zero the game's time is up (unless the custom game runs with unlimited time).
public class TimeScript : MonoBehaviour
{
    public static bool unlimited;

    public Games games;
    public UILabel label;
    public float startSeconds = 60f;

    private float secondsLeft;
    private bool running;

    public void Reset()
    {
        running = false;
        secondsLeft = startSeconds;
        Show();
    }

    public void Play() { running = true; }
    public void Stop() { running = false; }
    public void Pause() { running = false; }
    public void Resume() { running = true; }

    public void PlusTime(int seconds)
    {
        secondsLeft += seconds;
        Show();
    }

    public void MinusTime(int seconds)
    {
        secondsLeft = Mathf.Max(0f, secondsLeft - seconds);
        Show();
    }

    void Update()
    {
        if (!running || unlimited)
        {
            return;
        }
        secondsLeft -= Time.deltaTime;
        Show();
        if (secondsLeft <= 0f)
        {
            running = false;
            games.ShowTimesUp();
        }
    }

    private void Show()
    {
        label.text = unlimited ? "∞" : string.Empty + Mathf.CeilToInt(Mathf.Max(0f, secondsLeft));
    }
}
