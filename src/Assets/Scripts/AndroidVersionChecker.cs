/*
 * IsItHigherThen4_1 returns true unconditionally, without inspecting any device version.
 */
using UnityEngine;

public class AndroidVersionChecker : MonoBehaviour {

	public static bool IsItHigherThen4_1() {
		return true;
	}
}
