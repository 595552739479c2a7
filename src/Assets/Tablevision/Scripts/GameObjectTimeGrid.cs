/*
 * Holds a fixed array of copies of a prototype and lays them out along the local x axis, all
 * sharing one position, rotation and scale otherwise.
 */
using UnityEngine;

public class GameObjectTimeGrid : MonoBehaviour {
    public GameObject prototype;
    public GameObject[] pool;

    public int PoolSize {
        get {
            return pool != null ? pool.Length : 0;
        }
    }
    
    void Start () {
        prototype.SetActive( false );
    }
    
    /// <summary>
    /// Destroys the current copies before building a new array of the given size.
    /// </summary>
    public void SetPoolSize( int size ) {
        GameObjectUtility.DestroyAllInObjectPool( pool );
        GameObjectUtility.InstantiateObjectPool( ref pool, prototype, size, false, false );
    }
    
    public void SetGameObjectXPositions( float[] xPositions, Vector3 localPosition, Vector3 eulerAngles, Vector3 localScale ) {
        // xPositions must be no longer than the pool, since index i places pool object i.
        for( int i = 0; i < xPositions.Length; i++ ) {
            Transform t = pool[ i ].transform;
            
            t.localPosition = localPosition;
            t.localEulerAngles = eulerAngles;
            t.localScale = localScale;
            
            GameObjectUtility.SetTransformLocalPositionX( xPositions[ i ], t );
        } 
    }   
}
