/*
 * Reuses game objects through a stack and clones the prototype only when the stack is empty; both
 * new and returned objects are parented under the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameObjectPool : MonoBehaviour {
	public GameObject prototype;
	private Stack<GameObject> pool = new Stack<GameObject>();

	public GameObject GetFromPool() {
		if (pool.Count == 0) {
			GameObject go = Instantiate ( prototype ) as GameObject;
			go.transform.parent = this.transform;
			return go;
		}
		else {
			return pool.Pop();
		}
	}

	public void ReturnToPool(GameObject go) {
		go.transform.parent = this.transform;
		pool.Push(go);
	}
}
