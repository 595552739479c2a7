/*
 * Static helpers in two groups. The setters change one axis of a transform's local position or
 * scale. The pool helpers work on a GameObject array: InstantiateObjectPool fills it with copies
 * of a prototype, GetComponentFromEach and SetActiveForAll act on every entry, and
 * DestroyAllInObjectPool removes the copies.
 */
using UnityEngine;

/// <summary>
/// Small helpers for transforms and pools of copies of a prototype object.
/// </summary>
public static class GameObjectUtility
{
    /// <summary>
    /// Vector3 is a struct handed back by value, so each setter copies the vector, changes one axis
    /// and writes the whole vector back.
    /// </summary>
    public static void SetTransformLocalPositionX(float x, Transform t) { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }
    public static void SetTransformLocalPositionY(float y, Transform t) { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }
    public static void SetTransformLocalPositionZ(float z, Transform t) { Vector3 p = t.localPosition; p.z = z; t.localPosition = p; }
    public static void SetTransformLocalScaleX(float x, Transform t) { Vector3 s = t.localScale; s.x = x; t.localScale = s; }
    public static void SetTransformLocalScaleZ(float z, Transform t) { Vector3 s = t.localScale; s.z = z; t.localScale = s; }

    // The object's component of the type, added if it has none.
    public static void AddComponentIfDoesNotExist<T>(GameObject go, ref T component) where T : Component
    {
        component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
    }

    /// <summary>
    /// A null pool, and any entry that compares equal to null, is skipped; the array keeps its
    /// references afterwards.
    /// </summary>
    public static void DestroyAllInObjectPool(GameObject[] pool)
    {
        if (pool == null)
        {
            return;
        }
        foreach (GameObject go in pool)
        {
            if (go != null)
            {
                Object.Destroy(go);
            }
        }
    }

    // count copies of the prototype beside it (same parent and place), active or not; the prototype may be hidden.
    public static void InstantiateObjectPool(ref GameObject[] pool, GameObject prototype, int count, bool active, bool deactivatePrototype)
    {
        // The array is replaced and nothing already in it is destroyed here, so objects from an
        // earlier pool stay in the scene unless DestroyAllInObjectPool ran first.
        pool = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            pool[i] = (GameObject)Object.Instantiate(prototype);
            // The parent is set before the local values are copied, so each copy lands on the
            // prototype's spot in the parent's space; with count 3, three copies sit on top of it.
            pool[i].transform.parent = prototype.transform.parent;
            pool[i].transform.localPosition = prototype.transform.localPosition;
            pool[i].transform.localRotation = prototype.transform.localRotation;
            pool[i].transform.localScale = prototype.transform.localScale;
            pool[i].SetActive(active);
        }
        if (deactivatePrototype)
        {
            prototype.SetActive(false);
        }
    }

    /// <summary>
    /// An entry without the component gives null; a null array or null entry throws.
    /// </summary>
    public static T[] GetComponentFromEach<T>(GameObject[] objects) where T : Component
    {
        T[] components = new T[objects.Length];
        for (int i = 0; i < objects.Length; i++)
        {
            components[i] = objects[i].GetComponent<T>();
        }
        return components;
    }

    /// <summary>
    /// There is no null check, so a null array or entry throws.
    /// </summary>
    public static void SetActiveForAll(GameObject[] objects, bool active)
    {
        foreach (GameObject go in objects)
        {
            go.SetActive(active);
        }
    }
}
