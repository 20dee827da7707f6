/*
 * Narrates the Mafia game by building an ordered list of AudioClips for each game event and
 * passing it to MafiaUISoundManager.PlaySound, which plays the clips back to back and then runs
 * the optional callback. The announcing methods first cancel the shared timer on
 * MafiaUIGameManager.head, so a countdown does not keep running under the narration. Spoken
 * numbers come from the numbers list. It is indexed directly by player index or turn, and by count
 * minus one for the inquiry totals. PreviousState carries over between TalkNarrator calls, so an
 * identical repeated talking, voting or night state skips the narration and only runs the
 * callback.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

public class MafiaNarratorSoundManager : MonoBehaviour
{
    // 1)
    [Header("Start States")] 
    [SerializeField] private AudioClip audioWellComeToGame;
    [SerializeField] private AudioClip audioStartTalking;
    [SerializeField] private AudioClip audioStartVoting;
    [SerializeField] private AudioClip audioStartNight;
    
    [Space(5)]
    [Header("Use In Many Places")]
    [SerializeField] private AudioClip audioPlayerNumber;
    [SerializeField] private AudioClip audioWereLeaveTheGame;
    
    // 2)
    [Space(5f)]
    [Header("Execution Before Night")]
    [SerializeField] private AudioClip audioArmoredDoesntLeaveTheGame;
    [SerializeField] private AudioClip audioLastTalkingPlayerNumber;
    
    
    // 3)
    [Space(5f)]
    [Header("previous Night Report")]
    [SerializeField] private AudioClip audioLastNight;
    [SerializeField] private AudioClip audioLastNightNoOneDead;
    [SerializeField] private AudioClip andLastNightNegotiateHappened;
    
    
    // 4)
    [Space(5f)]
    [Header("Inquiry")]
    [SerializeField] private AudioClip audioVoteForInquiry;
    [SerializeField] private AudioClip audioUntillToday;
    [SerializeField] private AudioClip audioCitiaen;
    [SerializeField] private AudioClip audioAnd;
    [SerializeField] private AudioClip audioMafia;
    
    
    // 5)
    [Space(5f)]
    [Header("Win")]
    [SerializeField] private AudioClip audioCitizenWin;
    [SerializeField] private AudioClip audioMafiaWin;
    [SerializeField] private List<AudioClip> numbers = new List<AudioClip>();
    
    
    /// <summary>
    /// The last state TalkNarrator handled. It starts at none, so the first call for any covered
    /// state narrates. States the switch does not cover also overwrite it, which lets the next
    /// covered state narrate again.
    /// </summary>
    private MafiaLogic.GameState PreviousState=MafiaLogic.GameState.none;
    
    /// <summary>
    /// Plays the welcome clip only before the first day (dayCount 0). No callback is passed, so
    /// nothing runs after it.
    /// </summary>
    public void PlayWellComeToGame()
    {
        if (MafiaUIGameManager.head.network.dayCount==0)
        {
            MafiaUISoundManager.instance.PlaySound(new List<AudioClip>() { audioWellComeToGame }, null);
        }
    }
    

    public void TalkNarrator(MafiaLogic.GameState state, Action action)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();

        // Each branch adds an intro clip and, except Night, the number clip for the current
        // network turn. States not listed add nothing and fall through to invoking the action
        // directly.
        switch (state)
        {
            case MafiaLogic.GameState.DayTalking:
            case MafiaLogic.GameState.Vindication:
                // The check compares the exact state, so Vote followed by FinalVote, or DayTalking
                // followed by Vindication, still narrates. Only an identical repeat skips straight
                // to the callback.
                if (PreviousState==state)
                {
                    action?.Invoke();
                    return;
                }
                temp.Add(audioStartTalking);
                temp.Add(numbers[MafiaUIGameManager.head.network.Turn]);
                break;
            
            case MafiaLogic.GameState.Vote:
            case MafiaLogic.GameState.FinalVote:
                if (PreviousState==state)
                {
                    action?.Invoke();
                    return;
                }
                temp.Add(audioStartVoting);
                temp.Add(numbers[MafiaUIGameManager.head.network.Turn]);
                break;
            
            // Execution has no repeat check, so it narrates on every call.
            case MafiaLogic.GameState.Execution:
                temp.Add(audioLastTalkingPlayerNumber);
                temp.Add(numbers[MafiaUIGameManager.head.network.Turn]);
                break;
            
            case MafiaLogic.GameState.Night:
                if (PreviousState==state)
                {
                    action?.Invoke();
                    return;
                }
                temp.Add(audioStartNight);
                break;
        }
        PreviousState = state;
        // PlaySound invokes the action after the last clip's length has elapsed. An empty list
        // runs the action at once.
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp,action);
        }
        else
        {
            action?.Invoke();
        }
    }

    public void OnAromreManExecuted(Action action)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        // Takes the index of the first player whose role is Armored and uses it as the key into
        // numbers.
        int armoredPlayerNumber = MafiaUIGameManager.head.players.Find(p => p.roleData.role == Mafia_Player.PlayerRole.Armored).index;
        temp.Add(audioPlayerNumber);
        temp.Add(numbers[armoredPlayerNumber]);
        temp.Add(audioArmoredDoesntLeaveTheGame);
        temp.Add(audioStartNight);
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp,action);
        }
        else
        {
            action?.Invoke();
        }
    }
    public void OnPlayerExecuted(MafiaLogic.GameState state,Action action,int deadPlayer)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        temp.Add(audioPlayerNumber);
        temp.Add(numbers[deadPlayer]);
        temp.Add(audioWereLeaveTheGame);
        temp.Add(audioStartNight);
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp,action);
        }
        else
        {
            action?.Invoke();
        }
    }
    public void NightReport([CanBeNull] Action action,List<byte> deadPlayers,bool isNegotiated)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        // Example: deadPlayers [2, 5] yields last-night, player-number, numbers[2], numbers[5],
        // left-the-game. An empty list gives only the no-one-dead clip. The negotiation clip is
        // appended after either branch.
        if (deadPlayers.Count>0)
        {
            temp.Add(audioLastNight);
            temp.Add(audioPlayerNumber);
            foreach (var deadIndex in deadPlayers)
            {
                temp.Add(numbers[deadIndex]);
            }
            temp.Add(audioWereLeaveTheGame);
        }
        else
        {
            temp.Add(audioLastNightNoOneDead);
        }

        if (isNegotiated)
        {
            temp.Add(andLastNightNegotiateHappened);
        }
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp,action);
        }
        else
        {
            action?.Invoke();
        }
    }
    public void InquiryVote()
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        temp.Add(audioVoteForInquiry);

        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp, null);
        }
    }
    /// <summary>
    /// Counts are spoken through numbers[count - 1], unlike player indexes, which index numbers
    /// directly. Example: citizenDeadNumber 2 and mafiaDeadNumber 1 give until-today, numbers[1],
    /// citizen, and, numbers[0], mafia, left-the-game. With both counts zero, only until-today and
    /// left-the-game play. No callback is passed.
    /// </summary>
    public void InquiryReport(byte mafiaDeadNumber,byte citizenDeadNumber)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        temp.Add(audioUntillToday);
        if (citizenDeadNumber>0)
        {
            temp.Add(numbers[citizenDeadNumber-1]);
            temp.Add(audioCitiaen);
            // The "and" clip joins the two parts only when both counts are nonzero.
            if (mafiaDeadNumber>0)
            {
                temp.Add(audioAnd);
            }
        }

        if (mafiaDeadNumber>0)
        {
            temp.Add(numbers[mafiaDeadNumber-1]);
            temp.Add(audioMafia);
        }

        temp.Add(audioWereLeaveTheGame);
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp, null);
        }
    }
    /// <summary>
    /// Builds the same dead-player sequence as NightReport but without the last-night intro, then
    /// appends the "and" clip and the winner clip. A winnerTeam other than Bad or Good adds no
    /// winner clip.
    /// </summary>
    public void TalkBeforeFinishGame([CanBeNull] Action action,List<byte> deadPlayers,MafiaLogic.GameTeams winnerTeam,bool isNegotiated)
    {
        MafiaUIGameManager.head.timerManager.CancelTimer();
        
        List<AudioClip> temp = new List<AudioClip>();
        if (deadPlayers.Count>0)
        {
            temp.Add(audioPlayerNumber);
            foreach (var deadIndex in deadPlayers)
            {
                temp.Add(numbers[deadIndex]);
            }
            temp.Add(audioWereLeaveTheGame);
        }
        else
        {
            temp.Add(audioLastNightNoOneDead);
        }

        if (isNegotiated)
        {
            temp.Add(andLastNightNegotiateHappened);
        }
        temp.Add(audioAnd);
        if (winnerTeam==MafiaLogic.GameTeams.Bad)
        {
            temp.Add(audioMafiaWin);
        }else if (winnerTeam==MafiaLogic.GameTeams.Good)
        {
            temp.Add(audioCitizenWin);
        }
        if (temp.Count > 0)
        {
            MafiaUISoundManager.instance.PlaySound(temp,action);
        }
    }
    
    
    public void VoiceBeforeFinishGame([CanBeNull] Action action,List<byte> deadPlayers,MafiaLogic.GameTeams winnerTeam)
    {
    }
    
    
    /// <summary>
    /// Concatenates clips into one new clip by copying their interleaved sample data end to end.
    /// Returns null for a null or empty list, or when any clip differs from the first in frequency
    /// or channel count.
    /// </summary>
    private AudioClip MergeAudioClips(List<AudioClip> clips)
    {
        if (clips == null || clips.Count == 0)
        {
            return null;
        }
    
        int frequency = clips[0].frequency;
        int channels = clips[0].channels;
        int totalSamples = 0;
    
        // Ensure all clips have the same format
        foreach (AudioClip clip in clips)
        {
            if (clip.frequency != frequency || clip.channels != channels)
            {
                SelvoroLog.Error("All clips must have the same sample rate and channel count!");
                return null;
            }
            // totalSamples counts interleaved floats, which is per-channel samples times channels.
            // Example: two stereo clips of 1000 and 500 samples give 3000 floats and a merged clip
            // of 1500 samples.
            totalSamples += clip.samples * channels;
        }
    
        float length = (float) totalSamples / (float) (frequency * channels);
        AudioClip mergedClip = AudioClip.Create("MergedAudio", totalSamples / channels, channels, frequency, false);
        float[] mergedData = new float[totalSamples];
    
        int position = 0;
        foreach (AudioClip clip in clips)
        {
            float[] clipData = new float[clip.samples * channels];
            clip.GetData(clipData, 0);
            // position advances by each clip's float count, so the next clip starts right after
            // the previous one.
            Array.Copy(clipData, 0, mergedData, position, clipData.Length);
            position += clipData.Length;
        }
    
        mergedClip.SetData(mergedData, 0);
        return mergedClip;
    }
    
}
