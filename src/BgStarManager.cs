/*
 * Keeps a background star object alive across scene loads. It records the object in
 * GlobalHelper.keepObjectList so that a later copy whose name is already on that list destroys
 * itself.
 */
using UnityEngine;

public class BgStarManager : MonoBehaviour {
    public static BgStarManager instance;
    void Awake() {
        if(instance) {
            // An extra copy survives only when no kept object has the same name.
            if(GlobalHelper.keepObjectList.FindIndex(mObject => { return mObject.name == gameObject.name; }) == -1) {
                DontDestroyOnLoad(gameObject);
            }
            else {
                DestroyImmediate(gameObject);
                return;
            }
        }
        else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        GlobalHelper.keepObjectList.Add(gameObject);
    }

    void Start() {

    }

    void Update() {
        // A destroyed Unity object compares as false, so a surviving copy takes over the static
        // reference.
        if(instance == false) {
            instance = this;
        }
    }
}
