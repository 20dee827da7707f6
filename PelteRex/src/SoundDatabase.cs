/*
 * Stores sound-effect and music entries as an editor-created asset and looks them up by their type
 * enum. Lookups only count entries that have a clip assigned. Adding refuses a second entry for a
 * type that is already present, whether or not that entry has a clip, and removing drops every
 * entry of that type. Each entry carries a base volume, and sound effects also carry a pitch
 * variation.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundDatabase", menuName = "Audio/Sound Database", order = 1)]
public class SoundDatabase : ScriptableObject
{
    [Header("Sound Effects Collection")]
    [Tooltip("List of all game sounds and effects")]
    [SerializeField] private List<SoundItem> sounds = new List<SoundItem>();
    
    [Header("Music Collection")]
    [Tooltip("List of all background music tracks")]
    [SerializeField] private List<MusicItem> music = new List<MusicItem>();
    
    /// <summary>
    /// These return the live lists, so changes made through them skip the one-per-type check in
    /// AddSound and AddMusic.
    /// </summary>
    public List<SoundItem> Sounds => sounds;
    public List<MusicItem> Music => music;
    
    public SoundItem GetSound(SoundType type)
    {
        // Returns the first entry of that type that has a clip, or null when none has one.
        return sounds.Find(s => s.type == type && s.clip != null);
    }
    
    public MusicItem GetMusic(MusicType type)
    {
        return music.Find(m => m.type == type && m.clip != null);
    }
    
    public bool HasSound(SoundType type)
    {
        return sounds.Exists(s => s.type == type && s.clip != null);
    }
    
    public bool HasMusic(MusicType type)
    {
        return music.Exists(m => m.type == type && m.clip != null);
    }

    public void AddSound(SoundItem soundItem)
    {
        // Checks the type only, so an existing entry with no clip still blocks the new one.
        if (!sounds.Exists(s => s.type == soundItem.type))
        {
            sounds.Add(soundItem);
        }
    }
    
    public void AddMusic(MusicItem musicItem)
    {
        if (!music.Exists(m => m.type == musicItem.type))
        {
            music.Add(musicItem);
        }
    }
    
    public void RemoveSound(SoundType type)
    {
        sounds.RemoveAll(s => s.type == type);
    }
    
    public void RemoveMusic(MusicType type)
    {
        music.RemoveAll(m => m.type == type);
    }
}

[System.Serializable]
public class SoundItem
{
    [Tooltip("Sound identifier")]
    public SoundType type;
    
    [Tooltip("Audio clip")]
    public AudioClip clip;
    
    /// <summary>
    /// Unity's object truth test makes a missing or destroyed clip fall back to the enum name.
    /// </summary>
    public string DisplayName => clip ? clip.name : type.ToString();
    
    [Range(0f, 1f)]
    [Tooltip("Base volume")]
    public float volume = 1f;
    
    [Range(0f, 0.3f)]
    [Tooltip("Random pitch variation")]
    public float pitchVariation = 0.1f;
}

[System.Serializable]
public class MusicItem
{
    [Tooltip("Music track identifier")]
    public MusicType type;
    
    [Tooltip("Audio clip for this track")]
    public AudioClip clip;
    
    public string DisplayName => clip ? clip.name : type.ToString();
    
    [Range(0f, 1f)]
    [Tooltip("Base volume for this track")]
    public float volume = 0.7f;
}
