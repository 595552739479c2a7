/*
 * Destroys the parent GameObject, either on demand through KillIt or automatically five seconds
 * after Start when killItIn10Sec is set. The object must have a parent transform.
 */
using UnityEngine;
using System.Collections;

public class DestroyIt : MonoBehaviour 
{
	public bool killItIn10Sec;
	
	private void Start()
	{
		if( killItIn10Sec )
		{
			StartCoroutine("Kill");        
		}
	}
	
	private IEnumerator Kill()
	{
		yield return new WaitForSeconds(5f);
		
		KillIt();
	}
	
	public void KillIt()
	{
		Destroy(transform.parent.gameObject);
	}
}
