/*
 * Plays named sound effects and one looping background track through AudioSources that are child
 * objects of this component. Awake indexes each child by its object name and maps every AudioName
 * enum value to its text, so the public AudioName overloads resolve to a child name and then to a
 * list of units. The first unit of a list is the scene child; PlayMultipleAudio adds clones of
 * baseAudioPrefab to that list up to maxAudioCount. Mute state comes from PlayerPrefs through
 * UpdateSetting, and the play methods read it through isSoundMute. Volume ramps run as coroutines
 * on real time, and static fields carry the background track's clip name and position from one
 * manager instance to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameAudioManager : MonoBehaviour
{
    /// <summary>
    /// One playable entry: a child or cloned AudioSource and the name it is indexed under.
    /// </summary>
    [Serializable]
    public class MultipleAudioUnit
    {
        public string audioName;
        public AudioSource audio;

        /// <summary>
        /// Set by PlayMultipleAudio and compared by reference in StopMultipleAudio, so a caller can
        /// stop only the copies it started.
        /// </summary>
        internal object owner;
    }
    public GameObject baseAudioPrefab;
    /// <summary>
    /// Target volume that XIn, XInOut and XFadeOutIn ramp up to and that XFade raises the incoming
    /// source towards; XOut restores it after stopping.
    /// </summary>
    public float maxSfxVolume;
    /// <summary>
    /// Cap on units per name, counting the original child; once a list reaches it with every unit
    /// busy, further PlayMultipleAudio requests for that name are dropped.
    /// </summary>
    public int maxAudioCount = 10;
    public AudioSource loopBgm;
    /// <summary>
    /// These static fields outlive the component, so StoreBgmState on one manager lets the next
    /// manager's OnEnable resume the same clip at the same position.
    /// </summary>
    public static float bgmPlayTime = 0f;
    public static string previousBgm = null;
    public static float bgmFadeInTime = 2f;
    public bool enableMultipleAudio;

    /// <summary>
    /// Checked by PlaySingleAudio, PlayAudioIgnorePause, PlayMultipleAudio and FadeAudio;
    /// InterruptPlaySingleAudio, PlayRandomPitchAudio and FadeOutInAudio do not read it.
    /// </summary>
    private bool isSoundMute;
    private Dictionary<AudioName, string> audioNameDictionary;
    private Dictionary<string, List<GameAudioManager.MultipleAudioUnit>> mutipleAudioDictionary;
    private static GameAudioManager instance;

    /// <summary>
    /// Falls back to a scene search when the cached reference is empty, which happens before Awake
    /// and after OnDisable clears it.
    /// </summary>
    public static GameAudioManager GetInstance()
    {
        if (instance == null)
        {
            instance = GameObject.FindObjectOfType<GameAudioManager>();
        }

        return instance;
    }
    private void Awake()
    {  
        // Both maps must exist before anything calls a play method, since every lookup goes
        // through them.
        mutipleAudioDictionary = new Dictionary<string, List<MultipleAudioUnit>>();
        audioNameDictionary = new Dictionary<AudioName, string>();

        // Only direct children are visited, and each one must carry an AudioSource or the
        // playOnAwake line fails on a null source.
        foreach (Transform item in transform)
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = new GameAudioManager.MultipleAudioUnit
            {
                audioName = item.name,
                audio = item.GetComponent<AudioSource>()
            };
            mutipleAudioUnit.audio.playOnAwake = false;

            // When two children share a name only the first is kept, so later duplicates are never
            // played.
            if (!mutipleAudioDictionary.ContainsKey(mutipleAudioUnit.audioName))
            {
                mutipleAudioDictionary.Add(mutipleAudioUnit.audioName, new List<MultipleAudioUnit> { mutipleAudioUnit });
            }
        }
        instance = this;
        // Enum names must match child object names exactly; an enum value with no matching child
        // makes the string overloads do nothing.
        foreach (AudioName enumValue in Enum.GetValues(typeof(AudioName)))
        {
            audioNameDictionary.Add(enumValue, enumValue.ToString());
        }
    }
    private void OnEnable()
    {
        if (loopBgm != null && !loopBgm.isPlaying)
        { 
            EndlessLevelDataContainer instance = EndlessLevelDataContainer.Instance;

            // Matching clip names mean StoreBgmState ran for this track, so playback resumes at
            // the stored time with a fade-in instead of restarting from zero.
            if (previousBgm == loopBgm.clip.name)
            {
                loopBgm.time = bgmPlayTime;
                StartCoroutine(XIn(bgmFadeInTime, loopBgm, null));
            }
            else
            {
                loopBgm.Play();
            }
        }

        // Runs after the track starts so the mute flags from PlayerPrefs apply to it straight
        // away.
        UpdateSetting();
    }

    private void Start()
    {
        UpdateSetting();
    }
    /// <summary>
    /// Clearing the static reference makes GetInstance search the scene again for whichever manager
    /// is active next.
    /// </summary>
    private void OnDisable()
    {
        instance = null;
    }
    public void StoreBgmState()
    {
        // Requires loopBgm to be assigned; it reads the clip name and current position for
        // OnEnable to compare later.
        previousBgm = loopBgm.clip.name;
        bgmPlayTime = loopBgm.time;
    }
    public void FadeOutBgm()
    {
        StartCoroutine(XOut(bgmFadeInTime, loopBgm));
    }
    private void ResumeAudioPlay()
    {
        if (loopBgm != null)
        {
            // UpdateSetting reports whether the track ended up muted; a muted track is left
            // paused.
            bool forceStop = UpdateSetting();
            if (!forceStop)
            {
                loopBgm.UnPause();
            }
        }
    }
    /// <summary>
    /// When the SettingConfig preference is false nothing is changed, so isSoundMute and the
    /// track's mute keep their earlier values.
    /// </summary>
    private bool UpdateSetting()
    {
        bool settingEnable = GameSettingViewModel.PlayerPrefsGetBool("SettingConfig");
        if (settingEnable)
        {
            isSoundMute = !GameSettingViewModel.PlayerPrefsGetBool("SoundSwitch");
            if (loopBgm != null)
            {
                // The background track's mute follows the EffectSwitch preference, while
                // SoundSwitch drives isSoundMute for the other sounds.
                bool mute1 = !GameSettingViewModel.PlayerPrefsGetBool("EffectSwitch");
                loopBgm.mute = mute1;
                if (loopBgm.name == "InGame_BGM")
                {
                    // With ignoreListenerPause set, this track keeps playing while
                    // AudioListener.pause is on.
                    loopBgm.ignoreListenerPause = true;
                }
            }
        }

        // Returns false when there is no background track, so callers treat that case as not
        // muted.
        return loopBgm != null ? loopBgm.mute : false;
    }
    public void FadeAudio(float duration, AudioName source, AudioName dest)
    {
        if (isSoundMute)
        {
            return;
        }

        // TryGetValue leaves the list null for a name with no child object, and the guard below
        // then ends the call.
        List<GameAudioManager.MultipleAudioUnit> list = null;
        mutipleAudioDictionary.TryGetValue(audioNameDictionary[source], out list);
        List<GameAudioManager.MultipleAudioUnit> list2 = null;
        mutipleAudioDictionary.TryGetValue(audioNameDictionary[dest], out list2);
        if (list == null || list2 == null)
        {
            return;
        }

        // Only the first unit of each name takes part, so clones made by PlayMultipleAudio are not
        // faded.
        StartCoroutine(XFade(duration, list[0].audio, list2[0].audio));
    }

    public void FadeOutInAudio(float inDuration, float outDuration, float waitTime, float minVolume, AudioName audioName)
    {
        List<GameAudioManager.MultipleAudioUnit> list = null;
        mutipleAudioDictionary.TryGetValue(audioNameDictionary[audioName], out list);
        if (list == null)
        {
            return;
        }

        StartCoroutine(XFadeOutIn(inDuration, outDuration, waitTime, minVolume, list[0].audio));
    }

    /// <summary>
    /// set sound switch
    /// </summary>
    public void SetSoundSwitch(bool soundSwitch)
    {
        // Every unit is muted or unmuted except those named like the background track; when
        // loopBgm is null the condition fails for all units and only isSoundMute changes.
        foreach (KeyValuePair<string, List<MultipleAudioUnit>> kv in mutipleAudioDictionary)
        {
            foreach (var v in kv.Value)
            {
                if (loopBgm != null && v.audioName != loopBgm.name)
                {
                    v.audio.mute = !soundSwitch;
                }
            }
        }
        isSoundMute = !soundSwitch;
    }
    /// <summary>
    /// set Effect switch
    /// </summary>
    public void SetEffectSwitch(bool effectSwitch)
    {
        if (loopBgm != null)
        {
            loopBgm.mute = !effectSwitch;
        }
    }
    /// <summary>
    /// 全体静音
    /// </summary>
    public void MuteAllAudio()
    {
        // Mutes the effect units and isSoundMute first, then the background track.
        SetSoundSwitch(false);
        SetEffectSwitch(false);
    }
    /// <summary>
    /// resume all
    /// </summary>
    public void ResumeAllAudio()
    {
        bool soundSwitch = GameSettingViewModel.PlayerPrefsGetBool("SoundSwitch");
        bool effectSwitch = GameSettingViewModel.PlayerPrefsGetBool("EffectSwitch");
        bool settingEnable = GameSettingViewModel.PlayerPrefsGetBool("SettingConfig");
        // Without a saved SettingConfig both channels are switched on, whatever the two stored
        // switches say.
        if (!settingEnable)
        {
            soundSwitch = true;
            effectSwitch = true;
        }
        SetSoundSwitch(soundSwitch);
        SetEffectSwitch(effectSwitch);
    }

    /// <summary>
    /// play single audio
    /// </summary>
    public void PlaySingleAudio(AudioName audioName)
    {
        PlaySingleAudio(audioNameDictionary[audioName]);
    }

    public void PlayAudioIgnorePause(AudioName audioName)
    {
        PlayAudioIgnorePause(audioNameDictionary[audioName]);
    }

    public void PlayAudioIgnorePause(string audioName)
    {
        if (isSoundMute)
        {
            return;
        }

        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = mutipleAudioDictionary[audioName][0];
            // A sound already playing is left running rather than restarted.
            if(mutipleAudioUnit.audio.isPlaying)
            {
                return;
            }
            // The flag stays on this source after the call, so later plays of it also ignore a
            // listener pause.
            mutipleAudioUnit.audio.ignoreListenerPause = true;
            mutipleAudioUnit.audio.Play();
        }
    }

    /// <summary>
    /// Unlike PlaySingleAudio, this path does not check isSoundMute.
    /// </summary>
    public void PlayeInterruptSingleAudio(AudioName audioName)
    {
        InterruptPlaySingleAudio(audioNameDictionary[audioName]);
    }

    public void RandomPitchPlayAudio(AudioName audioName)
    {
        PlayRandomPitchAudio(audioNameDictionary[audioName]);
    }

    public void StopSingleAudio(AudioName audioName)
    {
        StopSingleAudio(audioNameDictionary[audioName]);
    }

    /// <summary>
    /// play multiple audio
    /// </summary>
    public void PlayMultipleAudio(AudioName audioName, object owner)
    {
        PlayMultipleAudio(audioNameDictionary[audioName], owner);
    }

    public void PlayMultipleAudio(AudioName audioName, object owner, bool play)
    {
        string name = audioNameDictionary[audioName];
        if (mutipleAudioDictionary.ContainsKey(name))
        {
            List<GameAudioManager.MultipleAudioUnit> list = mutipleAudioDictionary[name];
            foreach (GameAudioManager.MultipleAudioUnit item in list)
            {
                // Applies only to units that exist now; clones made afterwards get this flag from
                // baseAudioPrefab.
                item.audio.ignoreListenerPause = play;
            }
        }
        PlayMultipleAudio(audioNameDictionary[audioName], owner);
    }

    public void StopMultipleAudio(AudioName audioName, object owner)
    {
        StopMultipleAudio(audioNameDictionary[audioName], owner);
    }

    /// <summary>
    /// play single audio
    /// </summary>
    public void PlaySingleAudio(string audioName)
    {
        if (isSoundMute)
        {
            return;
        }

        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = mutipleAudioDictionary[audioName][0];
            mutipleAudioUnit.audio.Play();
        }
    }

    public void InterruptPlaySingleAudio(string audioName)
    {
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = mutipleAudioDictionary[audioName][0];
            // Stopping first makes Play start the clip from its beginning instead of layering or
            // continuing it.
            if (mutipleAudioUnit.audio.isPlaying)
            {
                mutipleAudioUnit.audio.Stop();
            }
            mutipleAudioUnit.audio.Play();
        }
    }

    public void PlayRandomPitchAudio(string audioName)
    {
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = mutipleAudioDictionary[audioName][0];
            if (mutipleAudioUnit.audio.isPlaying)
            {
                return;
            }
            // The pitch stays on the source afterwards; PlaySingleAudio and
            // InterruptPlaySingleAudio do not reset it, but PlayMultipleAudio sets pitch 1 on the
            // unit it picks.
            mutipleAudioUnit.audio.pitch = UnityEngine.Random.Range(0.5f, 1f);
            mutipleAudioUnit.audio.Play();
        }
    }

    public void StopSingleAudio(string audioName)
    {
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            GameAudioManager.MultipleAudioUnit mutipleAudioUnit = mutipleAudioDictionary[audioName][0];
            mutipleAudioUnit.audio.Stop();
        }
    }

    /// <summary>
    /// play multiple audio
    /// </summary>
    public void PlayMultipleAudio(string audioName, object owner)
    {
        if (isSoundMute)
        {
            return;
        }

        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            List<GameAudioManager.MultipleAudioUnit> multipleAudioUnitList = mutipleAudioDictionary[audioName];
            MultipleAudioUnit targetUnit = null;
            // The loop does not stop at the first match, so the last idle unit in the list is the
            // one reused.
            foreach (var v in multipleAudioUnitList)
            {
                if (!v.audio.isPlaying)
                {
                    targetUnit = v;
                }
            }
            if (targetUnit == null)
            {
                // With maxAudioCount 10 and ten units all playing, the request returns without
                // sound.
                if (multipleAudioUnitList.Count >= maxAudioCount)
                    return;

                GameAudioManager.MultipleAudioUnit baseAudioUnit = multipleAudioUnitList[0];
                // The clone is parented under the first unit and takes all its settings from
                // baseAudioPrefab; only the clip is copied below, so volume, mute and
                // ignoreListenerPause come from the prefab.
                GameObject audioObject = GameObject.Instantiate(baseAudioPrefab);
                audioObject.transform.SetParent(baseAudioUnit.audio.transform, false);
                audioObject.name = audioName;

                GameAudioManager.MultipleAudioUnit mutipleAudioUnit = new GameAudioManager.MultipleAudioUnit
                {
                    audioName = audioName,
                    audio = audioObject.GetComponent<AudioSource>()
                };
                mutipleAudioUnit.audio.clip = baseAudioUnit.audio.clip;
                targetUnit = mutipleAudioUnit;
                mutipleAudioDictionary[audioName].Add(mutipleAudioUnit);
            }

            // A reused unit's previous owner is overwritten, so StopMultipleAudio with the old
            // owner no longer reaches it.
            targetUnit.owner = owner;
            // Resets any pitch left over from PlayRandomPitchAudio.
            targetUnit.audio.pitch = 1f;
            targetUnit.audio.Play();
        }
    }

    public void StopMultipleAudio(string audioName, object owner)
    {
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            List<GameAudioManager.MultipleAudioUnit> mutipleAudioUnits = mutipleAudioDictionary[audioName];
            foreach (MultipleAudioUnit unit in mutipleAudioUnits)
            {
                // The comparison is on object references, so a null owner stops every unit whose
                // owner was also left null.
                if (unit.owner == owner)
                {
                    unit.audio.Stop();
                }
            }
        }
    }
    /// <summary>
    /// Crossfades on real time, so a zero Time.timeScale does not stall it: a1 goes down from its
    /// start volume and a2 is started if needed and moved towards maxSfxVolume.
    /// </summary>
    IEnumerator XFade(float duration, AudioSource a1, AudioSource a2, Action runOnEndFunction = null)
    {
        float originalVolume = a1.volume;
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;

        if (!a2.isPlaying)
        {
            a2.Play();
        }

        float a1StartVolume = a1.volume;
        float a2StartVolume = a2.volume;
        float deltaPercent = 0f;
        float a1DeltaVolume = 0f;
        float a2DeltaVolume = 0f;

        float startMaxMusicVolume = maxSfxVolume;
        float volumePercent = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;

            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > duration)
            {
                // endTime minus now exceeds duration only when the clock reads earlier than
                // startTime, and then the window restarts from the current time.
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + duration;
            }

            // set volume on both now
            deltaPercent = (Time.realtimeSinceStartup - startTime) / duration;
            // deltaPercent runs from 0 to 1; with a1 at 0.8 and half the duration gone, a1's
            // computed volume is 0.8 minus 0.4, so 0.4.
            a1DeltaVolume = deltaPercent * a1StartVolume;
            a2DeltaVolume = deltaPercent * (startMaxMusicVolume - a2StartVolume);
            a1.volume = Mathf.Clamp(0f, (a1StartVolume - a1DeltaVolume) * volumePercent, originalVolume);
            a2.volume = Mathf.Clamp(0f, (a2DeltaVolume + a2StartVolume) * volumePercent, originalVolume);
            yield return null;
        }

        // Afterwards a1 is silent, stopped and rewound; a2 keeps the volume of the last frame, as
        // it is not set here.
        a1.volume = 0f;
        a1.Stop();
        a1.timeSamples = 0;

        if (runOnEndFunction != null)
        {
            runOnEndFunction();
        }
    }

    /// <summary>
    /// Fades a1 linearly from its current volume to zero over real time, then stops and rewinds it.
    /// </summary>
    IEnumerator XOut(float duration, AudioSource a1, Action runOnEndFunction = null)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;

        float maxVolume = a1.volume;
        float deltaVolume = 0f;
        float volumePercent = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > duration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + duration;
            }

            // With a start volume of 0.6 and a duration of 2, one second in gives 0.3 taken away,
            // so a volume of 0.3.
            deltaVolume = (Time.realtimeSinceStartup - startTime) / duration * maxVolume;
            a1.volume = Mathf.Clamp01((maxVolume - deltaVolume) * volumePercent);
            yield return null;
        }

        // Resetting the volume after Stop means the next Play of this source is heard at
        // maxSfxVolume and not at zero.
        a1.volume = maxSfxVolume;
        a1.Stop();

        a1.timeSamples = 0;

        if (runOnEndFunction != null)
        {
            runOnEndFunction();
        }
    }

    /// <summary>
    /// Fades a1 up from silence to maxSfxVolume over real time, starting playback when needed;
    /// OnEnable uses it to bring back a resumed background track.
    /// </summary>
    IEnumerator XIn(float duration, AudioSource a1, Action runOnEndFunction = null)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;
        float a1StartVolume = 0f;
        float startMaxMusicVolume = maxSfxVolume;
        float volumePercent = 1f;
        a1.volume = a1StartVolume;
        if (!a1.isPlaying)
        {
            a1.Play();
        }

        float deltaVolume = 0f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > duration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + duration;
            }

            // With maxSfxVolume 1 and a duration of 2, half a second in gives 0.25.
            deltaVolume = (Time.realtimeSinceStartup - startTime) / duration * (startMaxMusicVolume - a1StartVolume);
            a1.volume = Mathf.Clamp01((deltaVolume + a1StartVolume) * volumePercent);
            yield return null;
        }

        // Sets the exact target, since the last frame of the loop usually ends slightly short of
        // it.
        a1.volume = startMaxMusicVolume;

        if (runOnEndFunction != null)
        {
            runOnEndFunction();
        }
    }

    /// <summary>
    /// Fades in to maxSfxVolume, holds, then fades out to zero and stops and rewinds the source.
    /// </summary>
    IEnumerator XInOut(float inDuration, float outDuration, float waitTime, AudioSource a1)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + inDuration;
        float a1StartVolume = 0f;
        float startMaxMusicVolume = maxSfxVolume;
        float volumePercent = 1f;
        a1.volume = a1StartVolume;
        if (!a1.isPlaying)
        {
            a1.Play();
        }

        float deltaVolume = 0f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > inDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + inDuration;
            }

            deltaVolume = (Time.realtimeSinceStartup - startTime) / inDuration * (startMaxMusicVolume - a1StartVolume);
            a1.volume = Mathf.Clamp01((deltaVolume + a1StartVolume) * volumePercent);
            yield return null;
        }

        a1.volume = startMaxMusicVolume;

        // WaitForSeconds uses scaled time, unlike the two fades around it, so the hold stretches
        // or stalls with Time.timeScale.
        yield return new WaitForSeconds(waitTime);

        startTime = Time.realtimeSinceStartup;
        endTime = startTime + outDuration;
        float maxVolume = a1.volume;
        deltaVolume = 0f;
        volumePercent = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > outDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + outDuration;
            }

            deltaVolume = (Time.realtimeSinceStartup - startTime) / outDuration * maxVolume;
            a1.volume = Mathf.Clamp01((maxVolume - deltaVolume) * volumePercent);
            yield return null;
        }

        a1.volume = 0f;
        a1.Stop();

        a1.timeSamples = 0;
    }

    /// <summary>
    /// Lowers a1 to minVolume, holds for waitTime, then raises it from minVolume back to
    /// maxSfxVolume.
    /// </summary>
    IEnumerator XFadeOutIn(float inDuration, float outDuration, float waitTime, float minVolume, AudioSource a1)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + outDuration;
        float maxVolume = a1.volume;
        float deltaVolume = 0f;
        float volumePercent = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > outDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + outDuration;
            }

            deltaVolume = (Time.realtimeSinceStartup - startTime) / outDuration * maxVolume;
            // The clamp keeps the dip from going below minVolume: from 1 with minVolume 0.2 over
            // one second, 0.5 s gives 0.5 and 0.9 s gives 0.1, which becomes 0.2.
            a1.volume = Mathf.Clamp((maxVolume - deltaVolume) * volumePercent, minVolume, 1f);
            yield return null;
        }

        a1.volume = minVolume;

        // This hold runs on scaled time, while both ramps use realtimeSinceStartup.
        yield return new WaitForSeconds(waitTime);

        startTime = Time.realtimeSinceStartup;
        endTime = startTime + inDuration;
        float a1StartVolume = minVolume;
        float startMaxMusicVolume = maxSfxVolume;
        volumePercent = 1f;
        a1.volume = a1StartVolume;
        if (!a1.isPlaying)
        {
            a1.Play();
        }

        deltaVolume = 0f;
        while (Time.realtimeSinceStartup < endTime)
        {
            volumePercent = 1f;
            // if we have more time, keep sliding along
            if (endTime - Time.realtimeSinceStartup > inDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + inDuration;
            }

            deltaVolume = (Time.realtimeSinceStartup - startTime) / inDuration * (startMaxMusicVolume - a1StartVolume);
            // Unity's overloaded null check also catches a source destroyed during the wait or the
            // ramp.
            if (a1 != null)
            {
                a1.volume = Mathf.Clamp01((deltaVolume + a1StartVolume) * volumePercent);
            }
            yield return null;
        }

        if (a1 != null)
        {
            a1.volume = startMaxMusicVolume;
        }
    }

    #region //编辑器扩展
    /// <summary>
    /// Shows up in the component's inspector context menu; it prints an enum declaration built from
    /// the audio files' names.
    /// </summary>
    [ContextMenu("Output Audio Enum")]
    void OutputAudioEnum()
    {
        // Relative to the project folder; Directory.GetFiles throws if this folder does not exist.
        string path = "Assets/Audio";
    
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("public enum AudioName");
        sb.AppendLine("{");
        OutputAudioEnum(sb, path);
        sb.AppendLine("}\r\n");

        // Each line of the output is a member of the AudioName enum, which must then match the
        // child object names for playback to work.
        Console.Write(sb.ToString());
    }

    // 导出音频文件的名字
    static void OutputAudioEnum(StringBuilder sb, string path)
    {
        List<string> names = new List<string>();
        string[] strExts = { "*.mp3", "*.wav" };

        // 搜索音频文件的名字
        foreach (string ext in strExts)
        {
            // Only the top folder is searched, mp3 files first and wav files second, before the
            // sort mixes them.
            string[] findFiles = Directory.GetFiles(path, ext);
            names.AddRange(findFiles);
        }

        // 排序
        names.Sort();

        // 导出
        for (int i = 0, length = names.Count; i < length; i++)
        {
            // Extensions are dropped, so sound.mp3 and sound.wav would both become the same member
            // name.
            string name = Path.GetFileNameWithoutExtension(names[i]);
            sb.AppendLine("\t" + name + ",");
        }
    }
    #endregion
}
