/*
 * Combines named time-scale factors into Unity's global Time.timeScale. Each caller registers or
 * removes a factor under its own name, and every change applies the product of all current
 * factors. A static instance is set in Awake and cleared on disable, and GetInstance searches the
 * scene when it is missing.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeController : MonoBehaviour {

    #region Singleton
    private static TimeController instance = null;
    #endregion

    private float timeScale;
    /// <summary>
    /// One factor per name: setting a name that already exists replaces its factor instead of
    /// multiplying it in again.
    /// </summary>
    private Dictionary<string,float> timeScaleDictionary = new Dictionary<string, float>();

    #region MonoBehaviour
    private void Awake() {
        instance = this;
    }

    private void OnDisable() {
        instance = null;
    }
    #endregion

    public static TimeController GetInstance() {
        if(!instance) {
            instance = FindObjectOfType(typeof(TimeController)) as TimeController;
            if(!instance) {
                Debug.Log ("Can not find TimeController instance");
            }
        }
        return instance;
    }

    public bool enableDebug = false;

    public void SetTimeScale(string name, float scaleFactor) {
        if(!timeScaleDictionary.ContainsKey(name)) {
            timeScaleDictionary.Add(name, scaleFactor);
        }
        else {
            timeScaleDictionary[name] = scaleFactor;
        }
        UpdateTimeScale();
    }

    public void RemoveTimeScale(string name) {
        if(!timeScaleDictionary.ContainsKey(name)) {
            Debug.LogWarning("Unknown time scale name: " + name, gameObject);
            return;
        }
        timeScaleDictionary.Remove(name);
        UpdateTimeScale();
    }

    void UpdateTimeScale() {
        // Starts from 1 so that an empty dictionary restores normal speed; factors 0.5 and 0 give
        // 0, which freezes scaled time until the 0 entry is removed.
        timeScale = 1;
        foreach(var pair in timeScaleDictionary) {
            timeScale *= pair.Value;
        }
        Time.timeScale = timeScale;
        if(enableDebug) {
            Debug.Log("TimeScale changed: " + timeScale, gameObject);
        }
    }
}
