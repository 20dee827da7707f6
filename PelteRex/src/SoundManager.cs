/*
 * Plays sound effects and background music from one object that persists across scene loads. Awake
 * builds per-type lists of database items; effects pick a random item and play it on a pooled
 * source, while music runs on the object's own source. Every music change first calls
 * StopAllMusicCoroutines, then either sets the clip directly or starts a coroutine; the fades, the
 * shuffle loop and the fade-out all write the same musicSource volume. Playback volumes come from
 * GetMusicVolume and GetSoundVolume, which prefer the user's on/off flags from SelvoroManager over
 * the inspector defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The required AudioSource is the single music channel; effects use the pool.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Awake, with a private setter and nothing in this class clearing it, so
    /// it keeps pointing at the surviving object for the rest of the session.
    /// </summary>
    public static SoundManager Instance { get; private set; }
    
    [Header("Sound Database")]
    [SerializeField] private SoundDatabase soundDatabase;
    
    [Header("Pool Settings")]
    [SerializeField] private int initialPoolSize = 5;
    /// <summary>
    /// Caps the number of pooled effect sources; once that many are playing at once, the next Play
    /// cuts off the oldest one.
    /// </summary>
    [SerializeField] private int maxPoolSize = 15;
    
    [Header("Music Settings")]
    [SerializeField] private float fadeDuration = 1.5f;
    [SerializeField] private bool shuffle = true;
    [SerializeField] private bool playOnStart = true;
    [SerializeField] private MusicType startMusicType;
    
    [Header("Default Volumes")]
    [Range(0f, 1f)] public float defaultMusicVolume = 1f;
    [FormerlySerializedAs("defaultSoundVolume")]
    [Range(0f, 1f)] public float defaultSoundVolume = 1f;
    
    private AudioSource musicSource;
    private AudioSourcePool pool;
    
    /// <summary>
    /// Filled by LoadFromDatabase with only the types that have at least one clip, so a missing key
    /// means no usable entries.
    /// </summary>
    private Dictionary<SoundType, List<SoundItem>> soundMap;
    private Dictionary<MusicType, List<MusicItem>> musicMap;
    
    /// <summary>
    /// Play order for ShuffleMusicCoroutine; shuffleIndex walks it, and Shuffle resets the index to
    /// 0.
    /// </summary>
    private List<MusicItem> shuffleList;
    private int shuffleIndex;
    /// <summary>
    /// Handle of the running shuffle loop, or null. The MusicType overload of PlayBackgroundMusic
    /// reads it to tell shuffle playback from single-track playback.
    /// </summary>
    private Coroutine musicLoop;
    /// <summary>
    /// Holds only the stop-with-fade coroutine, so StopAllMusicCoroutines can cancel a fade-out
    /// when new music starts.
    /// </summary>
    private Coroutine fadeCoroutine;
    
    /// <summary>
    /// Starts as MusicType.None, the enum's zero value. The AudioClip overload leaves it unchanged,
    /// so it can still name a type while a custom clip plays.
    /// </summary>
    private MusicType currentMusicType;
    private MusicItem currentMusicItem;
    private AudioClip currentCustomMusic;
    
    #region Unity Lifecycle

    private void Awake()
    {
        // Only the first instance survives scene loads; later copies destroy themselves.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        musicSource = GetComponent<AudioSource>();
        musicSource.playOnAwake = false;
        
        // Pooled sources are made children of this transform, so they persist across scene loads
        // together with it.
        pool = new AudioSourcePool(
            transform,
            initialPoolSize,
            maxPoolSize
        );
        
        LoadFromDatabase();
    }

    private void Start()
    {
        // Shuffle ignores startMusicType and plays all tracks from every type.
        if (playOnStart && musicMap.Count > 0)
        {
            if (shuffle)
                PlayBackgroundMusicShuffle();
            else
                PlayBackgroundMusic(startMusicType);
        }
    }
    
    #endregion

    #region Initialization
    
    /// <summary>
    /// Groups clips by type so one type can have variants; entries without clips are skipped.
    /// </summary>
    private void LoadFromDatabase()
    {
        soundMap = new Dictionary<SoundType, List<SoundItem>>();
        musicMap = new Dictionary<MusicType, List<MusicItem>>();
        
        // The maps are created before this check, so with no database each Play call just logs a
        // warning rather than hitting a null map.
        if (soundDatabase == null)
        {
            SelvoroLog.Warning("Sound Database is not assigned!");
            return;
        }
        
        foreach (var sound in soundDatabase.Sounds)
        {
            if (sound.clip == null) continue;
            
            if (!soundMap.ContainsKey(sound.type))
                soundMap[sound.type] = new List<SoundItem>();
            
            soundMap[sound.type].Add(sound);
        }
        
        foreach (var music in soundDatabase.Music)
        {
            if (music.clip == null) continue;
            
            if (!musicMap.ContainsKey(music.type))
                musicMap[music.type] = new List<MusicItem>();
            
            musicMap[music.type].Add(music);
        }
    }
    
    #endregion
    
    #region Sound Effects API
    
    public void Play(SoundType type)
    {
        if (!soundMap.TryGetValue(type, out var list) || list.Count == 0)
        {
            SelvoroLog.Warning($"Sound '{type}' not found in database!");
            return;
        }
        
        // The int Random.Range excludes list.Count, so each variant is equally likely; with three
        // entries, each plays about one time in three.
        var item = list[Random.Range(0, list.Count)];
        var audio = pool.Get();
        
        audio.clip = item.clip;
        // Volume is applied only at start, so later volume changes do not reach sounds already
        // playing. With the user's flag off the result is 0, and the sound plays silently but
        // still takes a pool slot.
        audio.volume = item.volume * GetSoundVolume();
        // Pitch is 1 plus a random offset in [-variation, variation], for example 0.9 to 1.1 with
        // the 0.1 default.
        audio.pitch = 1f + Random.Range(-item.pitchVariation, item.pitchVariation);
        audio.Play();
    }

    public void Play(AudioClip audioClip, float volume = 1f, float pitchVariation = 0f)
    {
        if (audioClip == null)
        {
            // A null clip returns without the warning the typed overload logs.
            return;
        }

        var audio = pool.Get();
        
        audio.clip = audioClip;
        audio.volume = volume * GetSoundVolume();
        // With the default variation of 0, Random.Range(0, 0) gives 0, so the pitch stays exactly
        // 1.
        audio.pitch = 1f + Random.Range(-pitchVariation, pitchVariation);
        audio.Play();
    }
    
    public void StopAllSound()
    {
        pool.StopAll();
    }
    
    #endregion

    #region Background Music API
    
    /// <summary>
    /// The early-return check needs currentMusicItem, which the AudioClip overload sets to null. So
    /// coming back from custom music to the same type still restarts the music.
    /// </summary>
    public void PlayBackgroundMusic(MusicType type, bool withFade = true, bool loop = true)
    {

        // Avoids restarting the same type while it is already playing.
        if (currentMusicType == type && musicSource.isPlaying && currentMusicItem != null)
            return;

        if (!musicMap.TryGetValue(type, out var list) || list.Count == 0)
        {
            SelvoroLog.Warning($"Music '{type}' not found in database!");
            return;
        }
        
        var item = list[Random.Range(0, list.Count)];
        
        // Same clip already playing alone (not in a shuffle, which moves on) is left as is to
        // avoid a restart.
        if (musicSource.isPlaying && musicSource.clip == item.clip && musicLoop == null)
            return;

        // Stops any shuffle loop, so it cannot switch tracks after this call.
        StopAllMusicCoroutines();
        
        currentMusicType = type;
        currentMusicItem = item;
        currentCustomMusic = null;
        
        if (withFade)
        {
            // Not stored in fadeCoroutine, so a later StopAllMusicCoroutines cannot cancel this
            // fade.
            StartCoroutine(PlayMusicWithFade(item, loop));
        }
        else
        {
            // Without a fade, the clip switches at once at its full target volume.
            musicSource.clip = item.clip;
            musicSource.volume = item.volume * GetMusicVolume();
            musicSource.loop = loop;
            musicSource.Play();
        }
    }
    
    public void PlayBackgroundMusic(AudioClip audioClip, float volume = 1f, bool withFade = true, bool loop = true)
    {
        if (audioClip == null)
        {
            SelvoroLog.Warning("AudioClip is null!");
            return;
        }

        StopAllMusicCoroutines();

        // currentMusicType is left unchanged here, so CurrentMusicType can still report the
        // previous type.
        currentCustomMusic = audioClip;
        currentMusicItem = null;

        if (withFade)
        {
            StartCoroutine(PlayCustomMusicWithFade(audioClip, volume, loop));
        }
        else
        {
            musicSource.clip = audioClip;
            musicSource.volume = volume * GetMusicVolume();
            musicSource.loop = loop;
            musicSource.Play();
        }
    }
    
    public void PlayBackgroundMusicShuffle()
    {
        if (musicMap.Count == 0)
        {
            SelvoroLog.Warning("No music tracks in database!");
            return;
        }
        
        StopAllMusicCoroutines();
        PrepareShuffle();
        // None matches no real type, so a later PlayBackgroundMusic(type) is never blocked by the
        // same-type check.
        currentMusicType = MusicType.None;
        musicLoop = StartCoroutine(ShuffleMusicCoroutine());
    }

    public void PlayBackgroundMusicShuffle(MusicType type)
    {
        if (!musicMap.TryGetValue(type, out var list) || list.Count == 0)
        {
            SelvoroLog.Warning($"Music '{type}' not found in database!");
            return;
        }

        StopAllMusicCoroutines();

        // Copies the list so shuffling it never reorders musicMap.
        shuffleList = new List<MusicItem>(list);
        Shuffle();
        currentMusicType = type;

        musicLoop = StartCoroutine(ShuffleMusicCoroutine());
    }

    public void StopBackgroundMusic(bool withFade = true)
    {
        StopAllMusicCoroutines();

        // A fade-out only happens when something is playing; otherwise the source is stopped at
        // once.
        if (withFade && musicSource.isPlaying)
        {
            fadeCoroutine = StartCoroutine(StopWithFadeCoroutine());
        }
        else
        {
            musicSource.Stop();
            // Leaving the volume at 0 is harmless, since every play path sets the volume or fades
            // up from 0.
            musicSource.volume = 0f;
        }
    }
    
    #endregion

    #region Music Internal Logic
    
    /// <summary>
    /// Must run before starting new music so two coroutines don't drive musicSource.volume at once.
    /// </summary>
    private void StopAllMusicCoroutines()
    {
        if (musicLoop != null)
        {
            StopCoroutine(musicLoop);
            musicLoop = null;
        }

        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
    }
    
    /// <summary>
    /// Fades the current track to silence, swaps the clip, then fades in from 0 to the item's
    /// volume. The target is read once, when the fade-in starts.
    /// </summary>
    private IEnumerator PlayMusicWithFade(MusicItem musicItem, bool loop)
    {
        if (musicSource.isPlaying)
        {
            yield return Fade(musicSource.volume, 0f);
            musicSource.Stop();
        }
        
        musicSource.clip = musicItem.clip;
        musicSource.loop = loop;
        musicSource.Play();

        yield return Fade(0f, musicItem.volume * GetMusicVolume());
    }

    private IEnumerator PlayCustomMusicWithFade(AudioClip audioClip, float volume, bool loop)
    {
        if (musicSource.isPlaying)
        {
            yield return Fade(musicSource.volume, 0f);
            musicSource.Stop();
        }

        musicSource.clip = audioClip;
        musicSource.loop = loop;
        musicSource.Play();

        yield return Fade(0f, volume * GetMusicVolume());
    }

    private IEnumerator StopWithFadeCoroutine()
    {
        float startVolume = musicSource.volume;
        yield return Fade(startVolume, 0f);
        musicSource.Stop();
        // Clearing the handle lets a later StopAllMusicCoroutines skip it.
        fadeCoroutine = null;
    }

    private void PrepareShuffle()
    {
        shuffleList = new List<MusicItem>();
        
        // Merges every type's list in dictionary order; Shuffle then randomises the combined
        // order.
        foreach (var kvp in musicMap)
        {
            shuffleList.AddRange(kvp.Value);
        }
        
        Shuffle();
    }

    private void Shuffle()
    {
        // Fisher–Yates: each position i swaps with a random j in 0..i, because the int
        // Random.Range excludes i + 1. For three items, i=2 picks j from 0..2 and i=1 picks from
        // 0..1. An empty list skips the loop.
        for (int i = shuffleList.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (shuffleList[i], shuffleList[j]) = (shuffleList[j], shuffleList[i]);
        }

        shuffleIndex = 0;
    }

    /// <summary>
    /// Plays tracks once each without looping, reshuffling after a full pass. It waits for a track
    /// to end before advancing.
    /// </summary>
    private IEnumerator ShuffleMusicCoroutine()
    {
        while (true)
        {
            // Reshuffling happens only after the whole pass has played, so the last track of one
            // pass can also open the next.
            if (shuffleIndex >= shuffleList.Count)
                Shuffle();

            var musicItem = shuffleList[shuffleIndex];
            currentMusicItem = musicItem;
            currentCustomMusic = null;

            // Only on the first pass through this loop can old music still be playing. Later
            // tracks have already ended, so the fade-out is skipped.
            if (musicSource.isPlaying)
            {
                yield return Fade(musicSource.volume, 0f);
                musicSource.Stop();
            }

            musicSource.clip = musicItem.clip;
            musicSource.loop = false;
            musicSource.Play();

            yield return Fade(0f, musicItem.volume * GetMusicVolume());

            // The loop advances only when the source stops, so with the user's music flag off,
            // tracks still play through silently at volume 0.
            yield return new WaitWhile(() => musicSource.isPlaying);
            shuffleIndex++;
        }
    }

    /// <summary>
    /// Linear volume ramp over fadeDuration; the final assignment lands exactly on the target
    /// despite frame overshoot.
    /// </summary>
    private IEnumerator Fade(float from, float to)
    {
        float elapsed = 0f;

        // A fadeDuration of 0 or less skips the loop and jumps straight to the target. With 1.5
        // and half-second frames, the volume goes to 1/3, 2/3, then all the way to the target.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            musicSource.volume = Mathf.Lerp(from, to, elapsed / fadeDuration);
            yield return null;
        }

        musicSource.volume = to;
    }
    
    #endregion

    #region Public Properties
    
    public bool IsMusicPlaying => musicSource != null && musicSource.isPlaying;
    public MusicType CurrentMusicType => currentMusicType;
    public MusicItem CurrentMusicItem => currentMusicItem;
    public AudioClip CurrentCustomMusic => currentCustomMusic;
    
    #endregion

    #region Volume Control
    
    /// <summary>
    /// Applies immediately, but GetMusicVolume ignores this default whenever the user's Music flag
    /// is set.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        // Not clamped, and a running Fade overwrites it on its next frame.
        musicSource.volume = volume;
        defaultMusicVolume = volume;
    }
    
    public void SetSoundVolume(float volume)
    {
        // Only sounds started after this call use the new value.
        defaultSoundVolume = volume;
    }

    /// <summary>
    /// The user's on/off setting overrides the default slider: 1 or 0. The default is used only
    /// when no user value exists.
    /// </summary>
    public float GetMusicVolume()
    {
        // Music is a nullable bool. Through the null-conditional chain, a missing manager,
        // userData or user all count as no value, and the default is used.
        if(SelvoroManager.Instance?.userData?.user?.Music != null)
        {
            if(SelvoroManager.Instance?.userData?.user?.Music == true)
            {
                return 1;
            }
            return 0;
        }
        return defaultMusicVolume;
    }

    public float GetSoundVolume()
    {
        // Same precedence as GetMusicVolume, applied to the SoundEffect flag.
        if (SelvoroManager.Instance?.userData?.user?.SoundEffect != null)
        {
            if (SelvoroManager.Instance?.userData?.user?.SoundEffect == true)
            {
                return 1;
            }
            return 0;
        }
        return defaultSoundVolume;
    }


    #endregion
}

/// <summary>
/// Database entries are matched by this type. Unity stores enum fields as their integer values, so
/// members added anywhere but the end would shift the meaning of entries already saved.
/// </summary>
public enum SoundType
{
    None,
    ButtonClick,
    SendMessage,
    UiPopupOpen,
    UiPopupClose,
    SendCode,
    ReceiveCode,
    AddItemToBag,
    ShowKanban,
    RemoveKanban,    
    Typewriter,
    ReceiveFlower,
    Cancel,
    RemoveItemFromBag,
    BackButton,
    RoomItemClick,
    MainMenuBottomButton,
    ClosePanel,
    PopUp,
    ConfirmButton,
    CancelButton,
    DropdownList,
    ToggleButton,
    PresentSeatDown,
    PresentSeatUp,
    PresentSeatDownBot,
    PresentSeatUpBot,
    PresentReady,
    PresentNotReady,
}


/// <summary>
/// None doubles as the marker for shuffling every type at once.
/// </summary>
public enum MusicType
{
    None,
    MainMenu,
    ChoosePet,
    MainPanel
}
