/*
 * Runs a rating dialog. A first panel with five smile choices leads either to a low-rating panel
 * (1 to 3) with a feedback form or to a high-rating panel (4 or 5) with a store link. The static
 * rateWindow flag is true while the dialog is open, and every closing path clears it. Submitting
 * stores Rated = 2 and posts the feedback as JSON together with a summary of the purchases
 * recorded in SaveShop; rating stores 1 and opens the store page. Each step sends an analytics
 * event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RateWindow : MonoBehaviour
{
    public static bool rateWindow = false;

    public GameObject rateFirst;
    public GameObject rateBad;
    public GameObject rateGood;
    public UILabel textFeedback;
    public UILabel textEmail;

    private int starsPressed;

    void Start()
    {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("RateWindow", "Show", "Show");
        rateWindow = true;
        rateFirst.SetActive(true);
    }

    public void ClosePressed()
    {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("RateWindow", "PressedBad", "Close " + starsPressed);
        rateWindow = false;
        // Hides the whole dialog by deactivating the parent that the panels share.
        rateBad.transform.parent.gameObject.SetActive(false);
    }
    public void SubmitPressed()
    {
        // Rated is stored as 2 after feedback and as 1 after going to the store, and is saved at
        // once.
        PlayerPrefs.SetInt("Rated", 2);
        PlayerPrefs.Save();
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("RateWindow", "PressedBad", "Submit " + starsPressed);
        SendReportToServer(textFeedback.text, textEmail.text);
        rateWindow = false;
        // Submit hides only the low-rating panel and its sibling Shadow, leaving the parent object
        // active while the thank-you warning is shown.
        rateBad.SetActive(false);
        rateBad.transform.parent.Find("Shadow").gameObject.SetActive(false);
        WarningPopUp.ShowWarningWindow(true, " ", Localization.Get("RateThanksText"));
    }

    public void LaterPressed()
    {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("RateWindow", "PressedGood", "Later " + starsPressed);
        rateWindow = false;
        rateGood.transform.parent.gameObject.SetActive(false);
    }
    public void RatePressed()
    {
        rateGood.transform.parent.gameObject.SetActive(false);
        rateWindow = false;
        PlayerPrefs.SetInt("Rated", 1);
        PlayerPrefs.Save();
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("RateWindow", "PressedGood", "Rate " + starsPressed);
        rateWindow = false;
        rateGood.SetActive(false);
        rateGood.transform.parent.Find("Shadow").gameObject.SetActive(false);
        Application.OpenURL("https://itunes.apple.com/gb/app/guitartuna/id527588389");
    }

    private void SmilePressed(int index)
    {
        starsPressed = index;
        // starsPressed is kept for the later Close, Submit, Later or Rate events.
        if (index < 4)
        {
            rateBad.SetActive(true);
            rateGood.SetActive(false);
        }
        else
        {
            rateGood.SetActive(true);
            rateBad.SetActive(false);
        }
        rateFirst.SetActive(false);
        SingletonBehaviour < FlurryStuff>.Instance.SendToFlurry("RateWindow", "Smile", string.Empty + starsPressed);
    }

    public void Smile1Pressed()
    {
        SmilePressed(1);
    }
    public void Smile2Pressed()
    {
        SmilePressed(2);
    }
    public void Smile3Pressed()
    {
        SmilePressed(3);
    }
    public void Smile4Pressed()
    {
        SmilePressed(4);
    }
    public void Smile5Pressed()
    {
        SmilePressed(5);
    }
    
    private void SendReportToServer(string text, string email)
    {
        // Nothing is sent when the box is empty or still holds the localized placeholder text; an
        // untouched email field is reported as "No email".
        if (!string.IsNullOrEmpty(text) && text != Localization.Get("YouCanTypeHere"))
        {
            string message = text;
            string emailFeedback = null;
            if (email != Localization.Get("RateEmail"))
            {
                emailFeedback = email;
            }
            else
            {
                emailFeedback = "No email";
            }
            
            Send(message, emailFeedback);
        }
    }

    private static string EscapeJson(string value)
    {
        // Backslashes are escaped first so that the backslashes added for quotes and control
        // characters are not doubled again; null and empty values pass through unchanged.
        if (string.IsNullOrEmpty(value)) return value;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    private void Send(string text, string email)
    {
        // The JSON body is posted with a JSON content-type header.
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");
        
        string purchases = string.Empty;
        
        // Pro overrides everything else; otherwise the two all-in-one unlocks are listed.
        if(SaveShop.proVersion)
        {
            purchases = "!PRO VERSION!";
        }
        else
        {
            if(SaveShop.guitarCustomOpen)
            {
                purchases = "All Tunings, ";
            }
            if(SaveShop.chordsAllOpen)
            {
                purchases += "All Chords, ";
            }
        }
        
        string tunings = string.Empty;
        
        if(!SaveShop.guitarCustomOpen && !SaveShop.proVersion)
        {
            // Individual tuning packs are listed only when neither the all-tunings unlock nor pro
            // is owned.
            tunings = string.Concat(new object[] { string.Empty, 
                (SaveShop.bundle1Open ? "Power Tunings, " : string.Empty), 
                (SaveShop.bundle2Open ? "Open Tunings, " : string.Empty), 
                (SaveShop.ukulele1Open ? "Ukulele & Cavaquinho Tunings, " : string.Empty),
                (SaveShop.bass41Open ? "Bass Tunings, " : string.Empty),
                (SaveShop.banjo41Open ? "Banjo Tunings, " : string.Empty),
                (SaveShop.guitar71Open ? "Guitar 7 Tunings, " : string.Empty),
                (SaveShop.guitar121Open ? "Guitar 12 Tunings, " : string.Empty),
                (SaveShop.balalaika1Open ? "Balalaika Tunings, " : string.Empty),
                (SaveShop.violin1Open ? "Violin Tunings, " : string.Empty),
                (SaveShop.guitars1Open ? "Guitars Tunings, " : string.Empty),
                (SaveShop.otherInstr1Open ? "Other Tunings, " : string.Empty),
                (SaveShop.mandolin1Open ? "Mandolin Tunings, " : string.Empty) });

            // Every pack name is at least 10 characters long, so a length under 10 means no pack
            // was owned.
            if(tunings.Length < 10)
            {
                tunings = string.Empty;
            }
            else
            {
                purchases += tunings;
            }
        }
        
        string chords = string.Empty;
        
        if(!SaveShop.chordsAllOpen && !SaveShop.proVersion)
        {
            chords = string.Concat(new object[] { string.Empty, 
                (SaveShop.openChordsOpen ? "Open Chords, " : string.Empty), 
                (SaveShop.powerChordsOpen ? "Power Chords, " : string.Empty), 
                (SaveShop.seventhChordsOpen ? "7th Chords, " : string.Empty),
                (SaveShop.aShapeChordsOpen ? "A Shape Chords, " : string.Empty),
                (SaveShop.eShapeChordsOpen ? "E Shape Chords, " : string.Empty) });

            if(chords.Length < 10)
            {
                chords = string.Empty;
            }
            else
            {
                purchases += chords;
            }
        }   
        
        // With nothing owned, purchases stays empty and is reported as "Free".
        if(purchases.Length < 10)
        {
            purchases = "Free";
        }
        
        // Email and feedback are escaped; purchases, platform and version strings are inserted as
        // they are, and the rating goes in as a quoted number string.
        string postData = @"{""token"": ""YOUR_FEEDBACK_TOKEN"", ""platform"": """ + GUIChooser.platform + @""", ""platform_ver"": """ + SystemInfo.operatingSystem + @""", ""version"": """ + 
            GUIChooser.version + @""", ""email"": """ + EscapeJson(email) + @""", ""purchases"": """ + purchases + @""", ""rating"": """ + starsPressed + 
            @""", ""feedback"": """ + EscapeJson(text) + @"""" + " }";
        
        byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);

        // The coroutine overload below performs the POST and logs the outcome.
        StartCoroutine(Send("https://api.feedback.example/tuner/feedback", data, headers));
    }

    IEnumerator Send(string url, byte[] dataBytes, Dictionary<string,string> headers)
    {
        using(WWW www = new WWW(url, dataBytes, headers))
        {
            // Yielding the WWW suspends the coroutine until the request finishes; the result is
            // only logged.
            yield return www;

            if(string.IsNullOrEmpty(www.error))
            {
                Debug.Log("Send Done");
            }
            else
            {
                Debug.Log("Send Fail " + www.error);
            }
        }
    }
}
