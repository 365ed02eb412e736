/*
 * Gives each component type T one shared static Instance; any later copy logs an error and
 * destroys its GameObject.
 */
using UnityEngine;

public class UnitySingleton<T> : MonoBehaviour where T : Component
{

    public static T Instance { get; private set; }

    public virtual void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogError(this);
            Destroy(gameObject);
            return;
        }

        Instance = gameObject.GetComponent<T>();
    }

}
