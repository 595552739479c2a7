/*
 * Runs a timed syllable drill. Every 5 s it picks a random romanized syllable, logs it and appends
 * it with its paired kana to a result string, adding a line break before every fifth pick. It then
 * removes that pair from both lists, so each pair is drawn once. When the last pair is drawn, it
 * logs the full result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NewBehaviourScript : MonoBehaviour
{
	/// <summary>
	/// characters and charactersJap are parallel lists, so entry i of one must pair with entry i of
	/// the other.
	/// </summary>
	private List<string> characters;
	private List<string> charactersJap;
	private string endResult;
	/// <summary>
	/// The starting count, used to tell how many picks have been made.
	/// </summary>
	private int max;

	public NewBehaviourScript ()
	{
		characters = new List<string>(){ "a","i","u","e","o","ka","ki","ku","ke","ko","sa","shi","su","se","so","ta","chi","tsu","te","to","na","ni","nu","ne","no","ha","hi","fu","he","ho","ma","mi","mu","me","mo","ya","yu","yo","ra","ri","ru","re","ro","wa","wo","n","ga","gi","gu","ge","go","za","ji","zu","ze","zo","da","ji","zu","de","do","ba","bi","bu","be","bo","pa","pi","pu","pe","po"};
		charactersJap = new List<string>(){ "" + 'あ',"" + 'い',"" + 'う',"" + 'え',"" + 'お',"" + 'か',"" + 'き',"" + 'く',"" + 'け',"" + 'こ',"" + 'さ',"" + 'し',"" + 'す',"" + 'せ',"" + 'そ',"" + 'た',"" + 'ち',"" + 'つ',"" + 'て',"" + 'と',"" + 'な',"" + 'に',"" + 'ぬ',"" + 'ね',"" + 'の',"" + 'は',"" + 'ひ',"" + 'ふ',"" + 'へ',"" + 'ほ',"" + 'ま',"" + 'み',"" + 'む',"" + 'め',"" + 'も',"" + 'や',"" + 'ゆ',"" + 'よ',"" + 'ら',"" + 'り',"" + 'る',"" + 'れ',"" + 'ろ',"" + 'わ',"" + 'を',"" + 'ん',"" + 'が',"" + 'ぎ',"" + 'ぐ',"" + 'げ',"" + 'ご',"" + 'ざ',"" + 'じ',"" + 'ず',"" + 'ぜ',"" + 'ぞ',"" + 'だ',"" + 'ぢ',"" + 'づ',"" + 'で',"" + 'ど',"" + 'ば',"" + 'び',"" + 'ぶ',"" + 'べ',"" + 'ぼ',"" + 'ぱ',"" + 'ぴ',"" + 'ぷ',"" + 'ぺ',"" + 'ぽ'};

	}

	private void Start(){
		max = characters.Count;
		// Both coroutines start together. Begin only logs after 2 s and does not delay NextLetter,
		// whose first pick comes at 5 s.
		StartCoroutine (Begin ());
		StartCoroutine (NextLetter ());
	}

	private IEnumerator Begin(){
		yield return new WaitForSeconds (2);
		Debug.Log ("START!");
	}

	private void Next(){
		// The upper bound of Random.Next is exclusive, so next is always a valid index.
		int next = new System.Random ().Next (0, characters.Count);
		Debug.Log ("" + characters [next] + "            " + (characters.Count - 1));
		// A line break goes before picks 1, 6, 11 and so on. endResult starts null, and string
		// concatenation treats null as empty.
		if ((max - characters.Count) % 5 == 0) {
			endResult = endResult + "\n";
		}
		endResult = endResult + "\t" + characters [next] + "-" + charactersJap [next];
		// A count of 1 means this is the last pair, so the result is logged before the final
		// removal.
		if (characters.Count == 1) {
			Debug.Log ("END!      RESULT: " + endResult);
		}
		// The same index is removed from both lists to keep them aligned.
		characters.RemoveAt (next);
		charactersJap.RemoveAt (next);
	}

	private IEnumerator NextLetter(){
		yield return new WaitForSeconds (5);
		Next ();
		// Rescheduling stops once every pair has been drawn.
		if (characters.Count != 0) {
			StartCoroutine (NextLetter ());
		}
	}
}
