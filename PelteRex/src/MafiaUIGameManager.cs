/*
 * Drives the client side of a Mafia match's UI. On wake it binds each player widget to the room's
 * seat data and marks the local owner. It then reacts to state changes and night results passed in
 * from the network layer. Most owner actions, such as targeting, voting, challenges and night
 * acts, are not applied locally but forwarded to Mafia_Network as server posts. Results come back
 * through RefreshPlayersUI, RefreshPlayersStatesAtNight and CnacelNightAct, and several methods
 * index players directly by a server target index, relying on list position equalling index.
 * SetplayersRole must run before the night methods, because they read roleData on the owner and on
 * other players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MafiaUIGameManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake; SetGunmanInMafiaTeam and the night refresh code reach the
    /// player list through it.
    /// </summary>
    public static MafiaUIGameManager head;

    public MafiaUIProfilesNightStateManageMent mafiaUIProfilesNightStateManageMent;

    public MafiaNarratorSoundManager narrator;

    [Header("Panels")]
    public MafiaUIVictoryPanel panelVictory;
    public RectTransform panelGame;
    public Mafia_Loading panelLoading;
    [Header("Only For Owner")]
    public Mafia_SetPlayersRole panelSetplayersRole;
    public MafiaUIPlayerInputPanelManager panelMafiaUIPlayerInputPanelManager;
    public MafiaUIOwnerNotification panelNotification;
    public MafiaUIDialogManager panelDialogManager;
    public MafiaUITargetResultPanel panelTargetResult;

    [Space(20)]
    [Header("Important scripts")]
    public Mafia_Network network;
    public GamesTimer timerManager;
    public MafiaUIPlayer ownerPlayer;
    /// <summary>
    /// Filled in the editor; SortPlayersOnUI gives each entry an index equal to its list position,
    /// so players[i].index == i afterwards.
    /// </summary>
    public List<MafiaUIPlayer> players = new List<MafiaUIPlayer>();

    [Space(20)]
    [Header("Roles")]
    public List<MafiaRolesData> RolesData = new List<MafiaRolesData>();

    [Space(20)]
    [Header("Game States")]
    public MafiaLogic.GameState gameState;
    public GameObject nightPanel;
    public Image nightPanelImage;

    /// <summary>
    /// Last mafia night act received by SetMafiaAbilityAccessAtNight; it is only updated when the
    /// owner is on the bad team.
    /// </summary>
    public MafiaLogic.MafiaNightAct mafiaTeamAct;

    /// <summary>
    /// Minimum network.dayCount before SendNightAction posts anything; with 1, an action sent while
    /// dayCount is 0 is dropped.
    /// </summary>
    public readonly byte dayAccessToTarget = 1;

    private void Awake()
    {
        // Keeps a single instance: a second manager destroys its own GameObject and returns before
        // touching the players or the music.
        if (head != null && head != this)
        {
            Destroy(gameObject);
            return;
        }
        head = this;

        // Sorting has to happen before any role or state message arrives, since later methods look
        // players up by index and use ownerPlayer.
        SortPlayersOnUI();

        SoundManager.Instance.StopBackgroundMusic(true);
    }

    private void SortPlayersOnUI()
    {
        // The owner's present is found by matching the logged-in user id; its ChairNumber later
        // picks ownerPlayer.
        Present OwnerPresent = SelvoroManager.Instance.gamesManager
            .ActiveRoom.Presents.Find(x => x.user.Id == SelvoroManager.Instance.userData.user.Id);

        // The counter is a byte because index and indexInUI are bytes. indexInUI is one-based for
        // display, e.g. position 0 gets index 0 and shows "1".
        for (byte i = 0; i < players.Count; i++)
        {
            players[i].index = i;
            players[i].indexInUI = (byte)(i + 1);
            players[i].Profile_index.text = players[i].indexInUI.ToString();

            // Chair i of the room is bound to list position i, so chair numbers are expected to
            // run from 0 to players.Count - 1.
            players[i].present = SelvoroManager.Instance.gamesManager
                .ActiveRoom.Presents.Find(p => p.ChairNumber == i);

            players[i].Profile.SetImageByUser(players[i].present.user);
        }

        ownerPlayer = players.Find(x => x.index == OwnerPresent.ChairNumber);

        // Only the owner's widget is given the input and notification panels, so only that widget
        // can raise requests.
        ownerPlayer.MakePlayerOwner();

        panelMafiaUIPlayerInputPanelManager.OwnerPlayer = ownerPlayer;
        ownerPlayer.InputPanel = panelMafiaUIPlayerInputPanelManager;

        ownerPlayer.notificationPanel = panelNotification;
    }

    /// <summary>
    /// playersRole is indexed by player index and the loop stops at the shorter list. Each byte is
    /// matched against RolesData by casting the role enum; a byte with no match leaves that
    /// player's roleData null.
    /// </summary>
    public void SetplayersRole(List<byte> playersRole, List<byte> playersTeam)
    {
        for (int i = 0; i < players.Count && i < playersRole.Count; i++)
        {
            MafiaUIPlayer MafiaUIPlayer = players.Find(p => p.index == i);

            if (MafiaUIPlayer == null)
                continue;

            MafiaUIPlayer.roleData = RolesData.Find(r => (byte)r.role == playersRole[i]);
        }

        // The godfather, if present, starts as the mafia gunman; SetGunmanInMafiaTeam later moves
        // it to another index.
        MafiaUIPlayer godfather = players.Find(p => (p.roleData != null) && (p.roleData.role == Mafia_Player.PlayerRole.Godfather));
        if (godfather != null)
            network.MafiaGunman = godfather.index;
    }

    /// <summary>
    /// The new state is stored even when it has no case or an empty handler, so gameState always
    /// holds the last state passed in.
    /// </summary>
    public void DecidedForStates(MafiaLogic.GameState NewState)
    {
        gameState = NewState;

        switch (NewState)
        {
            case MafiaLogic.GameState.Inquiry: Start_Inquiry(); break;
            case MafiaLogic.GameState.DayTalking: Start_Day(); break;
            case MafiaLogic.GameState.Vote: Start_Voting(); break;
            case MafiaLogic.GameState.Vindication: Start_Vindication(); break;
            case MafiaLogic.GameState.FinalVote: Start_FinalVote(); break;
            case MafiaLogic.GameState.Execution: Start_Execution(); break;
            case MafiaLogic.GameState.Night: Start_Night(); break;
        }
    }

    #region States

    private void Start_Inquiry()
    {
        // Night markers are cleared before target controls are shown again for the day phase.
        mafiaUIProfilesNightStateManageMent.ResetNightState();

        foreach (MafiaUIPlayer p in players)
        {
            p.mafiaUIGetPlayerEffect.TargetParent.SetActive(true);

            p.mafiaUIGetPlayerEffect.RefreshState(
                MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                NightEffect.None,
                false);
        }

        // Fades the night overlay to transparent over three seconds and deactivates it only when
        // the tween completes, so the fade stays visible.
        nightPanelImage.DOFade(0f, 3f)
            .OnComplete(() =>
            {
                nightPanel.SetActive(false);
            });
    }

    private void Start_Day()
    {
        // Same reset as the inquiry phase: night markers cleared, every widget back to
        // ReadyForSelect with no effect, overlay faded out.
        mafiaUIProfilesNightStateManageMent.ResetNightState();

        foreach (MafiaUIPlayer p in players)
        {
            p.mafiaUIGetPlayerEffect.TargetParent.SetActive(true);

            p.mafiaUIGetPlayerEffect.RefreshState(
                MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                NightEffect.None,
                false);
        }

        nightPanelImage.DOFade(0f, 3f)
            .OnComplete(() =>
            {
                nightPanel.SetActive(false);
            });
    }

    private void Start_Voting() { }
    private void Start_Vindication() { }
    private void Start_FinalVote() { }
    private void Start_Execution() { }

    private void Start_Night()
    {
        foreach (MafiaUIPlayer p in players)
        {
            // Target controls are hidden at night, and the challenge and accusation flags are
            // cleared so they do not carry into the next day.
            p.mafiaUIGetPlayerEffect.TargetParent.SetActive(false);

            p.mafiaUIGetPlayerEffect.RefreshState(
                MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                NightEffect.None,
                false);

            p.IsRequestForChallenge = false;
            p.IsChallengeAccepted = false;
            p.IsAccused = false;
        }

        // The overlay is activated first so its image is visible while its alpha rises to 1 over
        // three seconds.
        nightPanel.SetActive(true);
        nightPanelImage.DOFade(1f, 3f);
    }

    #endregion

    #region RoleManagement

    public void HideMafiaData()
    {
        // Clears State on every alive bad-team snapshot; dead snapshots and those of other teams
        // keep theirs. The query is materialized with ToList before the loop changes the
        // snapshots.
        foreach (MafiaPlayerSnapshot s in network.snapshots.Where(s => (s.Team == MafiaLogic.GameTeams.Bad) && (s.Health == Mafia_Player.PlayerHealthState.Alive)).ToList())
        {
            s.State = Mafia_Player.PlayerGameState.none;
        }
    }

    #endregion

    #region DayRequests

    public void ChangeTargetRequest(byte TargetPlayerindex, Mafia_Player.PlayerTarget CurrentTarget)
    {
        // Only the player whose turn it is may change targets; the owner's index is compared with
        // network.Turn.
        if (network.Turn != ownerPlayer.index)
            return;

        byte CurrentTargetIndex;
        // If the input panel's ProfileTarget differs from CurrentTarget, the panel's target is
        // sent as the current one; if they match, None is sent instead.
        if (panelMafiaUIPlayerInputPanelManager.ProfileTarget != CurrentTarget)
        {
            CurrentTargetIndex = (byte)panelMafiaUIPlayerInputPanelManager.ProfileTarget;
        }
        else
        {
            CurrentTargetIndex = (byte)Mafia_Player.PlayerTarget.None;
        }

        network.PostToServer_SelectProfileTarget(ownerPlayer.index, TargetPlayerindex, CurrentTargetIndex);
    }

    public void PlayerGetChallengeRequest(byte index)
    {
        network.PostToServer_ChallengeRequest(index, true);
    }

    public void PlayerCancelChallenge(byte index)
    {
        network.PostToServer_ChallengeRequest(index, false);
    }

    public void PlayerSendAcceptChallengeRequest(byte PlayerApplicantorIndex)
    {
        network.PostToServer_AcceptChallenge(ownerPlayer.index, PlayerApplicantorIndex);
    }

    public void MicroPhoneActivity(byte PlayerIndex, bool Activity)
    {
        network.PostToServer_MicrophoneActivity(PlayerIndex, Activity);
    }

    public void RefreshPlayersUI()
    {
        // Snapshots are matched to widgets by Index; a snapshot with no matching widget is
        // skipped.
        foreach (MafiaPlayerSnapshot snapshot in network.snapshots)
        {
            MafiaUIPlayer MafiaUIPlayer = players.Find(p => p.index == snapshot.Index);
            if (MafiaUIPlayer != null)
                MafiaUIPlayer.Refresh(snapshot);
        }
    }

    #endregion

    #region DayVoteRequests

    public void PlayerSendVoteRequest(byte VoterPlayerIndex)
    {
        network.PostToServer_SendVote(VoterPlayerIndex);
    }

    public void CancelVote(byte VoterPlayerIndex)
    {
        network.PostToServer_CancelVote(VoterPlayerIndex);
    }

    public void PlayerSendInquiryVoteRequest(byte VoterPlayerIndex)
    {
        network.PostToServer_SendInquiryVote(VoterPlayerIndex);
    }

    public void SkipPlayerTurn()
    {
        // Ends the turn for the owner's index only, never for another player.
        network.PostToServer_EndPlayerTurn(ownerPlayer.index);
    }

    #endregion

    #region NightRequests

    public void SendNightAction(byte actor, byte target)
    {
        // Night actions are ignored until dayCount reaches dayAccessToTarget; e.g. dayCount 0 is
        // below 1, so nothing is posted.
        if (network.dayCount < dayAccessToTarget)
            return;

        network.PostToServer_SendNightAction(actor, target);
    }

    public void CancelNightTarget(byte actorIndex, byte targetIndex)
    {
        network.PostToServer_CancelNightTarget(actorIndex, targetIndex);
    }

    public void SetGunmanInMafiaTeam(byte oldGunman, byte newGunman)
    {
        // Only mafia-team owners are shown a gunman change, and only this client's
        // network.MafiaGunman is updated.
        if (ownerPlayer.roleData.team != MafiaLogic.GameTeams.Bad)
            return;

        // Nothing happens if the gunman is unchanged or if newGunman is 255.
        if (oldGunman == newGunman || newGunman == 255)
            return;

        // Converts the new gunman's index to its one-based UI number for the popup text; e.g.
        // index 3 is shown as 4.
        byte IndexForUI = head.players.Find(p => p.index == newGunman)
            .indexInUI;

        string describe = "اکنون تنفگ به دست بازیکن ";
        describe += IndexForUI.ToString();
        describe += " داده شد!";

        panelTargetResult.ShowPopularPanel(
                "تنفگدار شما کشته شد",
                describe,
                panelTargetResult.like,
                5);

        network.MafiaGunman = newGunman;
    }

    /// <summary>
    /// Decides whether the local owner may see a night result, and needs ownerPlayer.roleData to be
    /// set. The acting role is the first RolesData entry whose nightEffect equals the result's
    /// Effect.
    /// </summary>
    private bool CanOwnerWatchEffect([CanBeNull] MafiaUIPlayer targetPlayer, NightActionResult nightActionResult)
    {
        bool _CanWatchEffect = false;

        // 1. Initial null check to prevent crashes.
        if (nightActionResult == null)
        {
            SelvoroLog.Warning("[CanOwnerWatchEffect] Failed: nightActionResult is null.");
            return false;
        }

        // Find the role data based on the night effect.
        MafiaRolesData selectedRole = RolesData.Find(r => r.nightEffect == nightActionResult.Effect);

        // --- Primary Checks ---

        // Check 1: Do both the acting role and the owner belong to the mafia team?
        bool isSameBadTeam = selectedRole != null &&
                             selectedRole.team == MafiaLogic.GameTeams.Bad &&
                             ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad;

        // Check 2: Is the owner the same role as the one performing the action?
        // This covers the case where an owner of a specific role sees their own action result.
        bool isSameRole = selectedRole != null && selectedRole == ownerPlayer.roleData;

        // Example: an owner holding the Doctor entry, given a result whose Effect equals that
        // entry's nightEffect, gets isSameRole true and returns without the fallback.
        _CanWatchEffect = isSameBadTeam || isSameRole;
        if (_CanWatchEffect) return _CanWatchEffect;

        // --- Fallback Check for Negotiation ---

        // A negotiation result is visible to the mafia team and to the negotiated player.
        bool isDirectNegotiation = nightActionResult.Effect == NightEffect.Negotiated;
        // Reached only when both primary checks fail, e.g. a Negotiated result whose effect
        // matches no role entry is still shown to mafia owners and to the target.
        bool ownerIsMafiaTeam = ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad;
        // targetPlayer may be null, as CnacelNightAct passes; then only a mafia-team owner passes
        // this check.
        bool ownerIsTheTarget = targetPlayer != null && ownerPlayer == targetPlayer;

        _CanWatchEffect = isDirectNegotiation && (ownerIsMafiaTeam || ownerIsTheTarget);
        if (_CanWatchEffect) return _CanWatchEffect;

        // Logged on every refusal, including the routine case of a town owner receiving a
        // mafia-only result.
        SelvoroLog.Warning($"[CanOwnerWatchEffect] Returning false. Diagnostic breakdown:\n" +
                  $"- targetPlayer: {(targetPlayer != null ? targetPlayer.name : "null")}\n" +
                  $"- Action Effect: {nightActionResult.Effect}\n" +
                  $"- Selected Role Found: {(selectedRole != null ? selectedRole.role.ToString() : "null")}\n" +
                  $"- Selected Role Team: {(selectedRole != null ? selectedRole.team.ToString() : "N/A")}\n" +
                  $"- Owner Role Team: {ownerPlayer.roleData.team}\n" +
                  $"- Owner Is Target: {ownerIsTheTarget}\n" +
                  $"- Failed Primary Check: (selectedRole was {(selectedRole == null ? "null" : "found")}, " +
                     $"Same Bad Team = {isSameBadTeam}, Same Role = {isSameRole})\n" +
                  $"- Failed Negotiation Check: (Is Negotiated = {isDirectNegotiation}, " +
                         $"Owner Is Bad Team = {ownerIsMafiaTeam}, Owner Is Target = {ownerIsTheTarget})");

        return _CanWatchEffect;
    }

    public void RefreshPlayersStatesAtNight(NightActionResult nightActionResult)
    {
        // Results with no targets are ignored, and only the first target is used for the
        // visibility check.
        if (nightActionResult.TargetsIndex.Count < 1)
            return;

        // players is indexed directly by the target index, relying on position == index from
        // SortPlayersOnUI.
        if (!CanOwnerWatchEffect(players[nightActionResult.TargetsIndex[0]], nightActionResult))
            return;

        // Ability access is updated before the IsActDone check, so it changes even when the act is
        // not yet done.
        SetMafiaAbilityAccessAtNight(nightActionResult);

        // Only a finished act redraws widgets: each targeted widget goes through SubmitNightAct
        // and every other widget is reset to ReadyForSelect with no effect.
        if (nightActionResult.IsActDone)
        {
            for (int i = 0; i < players.Count; i++)
            {
                MafiaUIPlayer p = players[i];

                if (nightActionResult.TargetsIndex.Contains(p.index))
                {
                    SubmitNightAct(p, nightActionResult);
                }
                else
                {
                    head.players[i].mafiaUIGetPlayerEffect
                        .RefreshState(
                            MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                            NightEffect.None, false);
                }
            }
        }
    }

    /// <summary>
    /// Handles a cancelled night act. A null target is passed, so the negotiation fallback in
    /// CanOwnerWatchEffect only admits mafia-team owners.
    /// </summary>
    public void CnacelNightAct(NightActionResult actionActResult)
    {
        if (!CanOwnerWatchEffect(null, actionActResult))
            return;

        SetMafiaAbilityAccessAtNight(actionActResult);

        if (actionActResult.IsActDone)
        {
            if (actionActResult.TargetsIndex.Count > 0)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    MafiaUIPlayer p = players[i];

                    if (actionActResult.TargetsIndex.Contains(p.index))
                    {
                        // Remaining targets are redrawn in cancel mode with the effect only for
                        // Doctor, Godfather and Sniper actors; targets of any other actor role
                        // keep their current display.
                        switch (actionActResult.ActorRole)
                        {
                            case Mafia_Player.PlayerRole.Doctor:
                            {
                                p.mafiaUIGetPlayerEffect
                                    .RefreshState(
                                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                                        actionActResult.Effect,
                                        true);
                                break;
                            }

                            case Mafia_Player.PlayerRole.Godfather:
                            {
                                p.mafiaUIGetPlayerEffect
                                    .RefreshState(
                                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                                        actionActResult.Effect,
                                        true);
                                break;
                            }

                            case Mafia_Player.PlayerRole.Sniper:
                            {
                                p.mafiaUIGetPlayerEffect
                                    .RefreshState(
                                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                                        actionActResult.Effect,
                                        true);
                                break;
                            }
                        }
                    }
                    else
                    {
                        players[i].mafiaUIGetPlayerEffect
                        .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                        NightEffect.None, false);
                    }
                }
            }
            else
            {
                // With no targets left, every widget is reset except one still in Selecting mode,
                // so a selection in progress is not wiped.
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].mafiaUIGetPlayerEffect.Mode != MafiaUIGetPlayerEffect.GetPlayerEffectModes.Selecting)
                    {
                        players[i].mafiaUIGetPlayerEffect
                        .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                        NightEffect.None, false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Called once per targeted widget by RefreshPlayersStatesAtNight. The inquiry, negotiation and
    /// report branches read TargetsIndex[0] rather than targetPlayer, so they act on the first
    /// target whichever widget is passed.
    /// </summary>
    private void SubmitNightAct(MafiaUIPlayer targetPlayer, NightActionResult nightActionResult)
    {
        string _header = "";
        string _describe = "";

        // True when the owner's own role produces this effect; it is passed as the last
        // RefreshState argument for heal and kill marks.
        bool isYourselfRole = ownerPlayer.roleData.nightEffect == nightActionResult.Effect;

        switch (nightActionResult.Effect)
        {
            case NightEffect.Investigated:

                // The first target's one-based UI number, used in the popup header.
                byte IndexForUI = players.Find(p => p.index == nightActionResult.TargetsIndex[0])
                .indexInUI;

                string header = "تنیجه استعلام برای بازیکن شماره" + IndexForUI.ToString();

                string describe;
                Sprite sprite;

                // A true result picks the like sprite and the first description; false picks
                // disLike and the other description.
                if (nightActionResult.ActResult)
                {
                    sprite = panelTargetResult.like;
                    describe = "شخص مورد نظر از اعضای مافیا است";
                }
                else
                {
                    sprite = panelTargetResult.disLike;
                    describe = "شخص مورد نظر از اعضای شهر است";
                }

                panelTargetResult.ShowPopularPanel(
                    header,
                    describe,
                    sprite,
                    2);

                // An inquiry leaves no mark: the target widget returns to ReadyForSelect right
                // after the popup.
                players[nightActionResult.TargetsIndex[0]].mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                        NightEffect.None, false);

                SelvoroLog.Log("\n Detective: your Target State was " + nightActionResult.ActResult);

                break;

            case NightEffect.Healed:

                SelvoroLog.Log("\n Doctor: your Target State was " + nightActionResult.ActResult);

                targetPlayer.mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                        nightActionResult.Effect, isYourselfRole);

                break;

            case NightEffect.Killed:

                SelvoroLog.Log("\n Godfather: your Target State was " + nightActionResult.ActResult);

                targetPlayer.mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                        nightActionResult.Effect, isYourselfRole);

                break;

            case NightEffect.KilledBySniper:

                SelvoroLog.Log("\n Sniper: your Target State was " + nightActionResult.ActResult);

                targetPlayer.mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel,
                        nightActionResult.Effect, isYourselfRole);

                break;

            case NightEffect.Negotiated:

                SelvoroLog.Log("\n Negotiator: your Target State was " + nightActionResult.ActResult);

                // On success the target's roleData is switched locally to the Mafia entry before
                // the branches below, so later role checks on that widget read Mafia.
                if (nightActionResult.ActResult)
                {
                    targetPlayer.roleData = RolesData.Find(r => r.role == Mafia_Player.PlayerRole.Mafia);
                }

                // Mafia-team owners other than the target get a result popup. A successfully
                // negotiated owner goes through Negotiate instead, and a failed negotiation on the
                // owner shows nothing.
                if ((ownerPlayer.index != targetPlayer.index) && (ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad))
                {
                    _header = "نتیجه مذاکره";

                    _describe = "نتیجه مذاکره با بازیکن مورد نظر" +
                        (nightActionResult.ActResult ? "مثبت است" : "منفی است");

                    Sprite sprite1 = nightActionResult.ActResult ?
                            panelTargetResult.like : panelTargetResult.disLike;

                    panelTargetResult.ShowPopularPanel(_header, _describe, sprite1, 5);
                }
                else if (nightActionResult.ActResult)
                {
                    if (ownerPlayer.index == targetPlayer.index)
                        Negotiate(targetPlayer);
                }

                players[nightActionResult.TargetsIndex[0]].mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                        NightEffect.None, false);

                break;

            case NightEffect.Reported:

                _header = "نتیجه تحقیق";

                _describe = "بازیکن مورد نظر مذاکره" +
                            (nightActionResult.ActResult ? "شده است" : "نشده است");

                // The Negotiator entry's NightIcon is used as the sprite, so RolesData is expected
                // to contain a Negotiator entry.
                Sprite NegotiatorIconMain = RolesData.Find(r => r.role == Mafia_Player.PlayerRole.Negotiator)
                .NightIcon;

                panelTargetResult.ShowPopularPanel(
                    _header,
                    _describe,
                    NegotiatorIconMain, 5);

                players[nightActionResult.TargetsIndex[0]].mafiaUIGetPlayerEffect
                .RefreshState(
                        MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect,
                        NightEffect.None, false);

                SelvoroLog.Log("\n Reporter: your Target State was " + nightActionResult.ActResult);

                break;
        }
    }

    /// <summary>
    /// Shows the negotiated-owner popup, then switches ownerPlayer.roleData to the Mafia entry and
    /// redraws the role panel through FillRoleDataOnUI, so later team checks read the Mafia entry's
    /// team.
    /// </summary>
    public void Negotiate(MafiaUIPlayer selected)
    {
        string describe = "";
        string header = "";

        header = " شب گذشته با شما مذاکره صورت گرفت";

        describe = "شما از این پس عضو گروه مافیا هستید";
        describe += "\n";
        describe += "و از شب بعد همراه با مافیا بیدار خواهید شد";

        Sprite NegotiatorIcon = RolesData.Find(r => r.role == Mafia_Player.PlayerRole.Negotiator)
        .NightIcon;

        panelTargetResult.ShowPopularPanel(
            header,
            describe,
            NegotiatorIcon,
            5);

        MafiaRolesData newRole = RolesData.Find(x => x.role == Mafia_Player.PlayerRole.Mafia);
        ownerPlayer.roleData = newRole;
        panelSetplayersRole.FillRoleDataOnUI();
    }

    #endregion

    /// <summary>
    /// Applies the mafia team's shared night act to who may still act; owners outside the bad team
    /// skip it. The lambdas read roleData on every player, so roles must already be assigned.
    /// </summary>
    private void SetMafiaAbilityAccessAtNight(NightActionResult nightActionResult)
    {
        if (ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad)
        {
            mafiaTeamAct = nightActionResult.MafiaNightAct;
            // Shoot: the negotiator can no longer act tonight, and the input panel is refreshed
            // through ActUIActivity.
            if (mafiaTeamAct == MafiaLogic.MafiaNightAct.Shoot)
            {
                MafiaUIPlayer negotiator = players.Find(
                    p => p.roleData.role == Mafia_Player.PlayerRole.Negotiator);

                if (negotiator != null)
                    negotiator.CanActAtNight = false;

                panelMafiaUIPlayerInputPanelManager.ActUIActivity();
            }

            // Negotiation: the Godfather and every Mafia player lose their night act, then the
            // input panel is refreshed.
            if (mafiaTeamAct == MafiaLogic.MafiaNightAct.Negotiation)
            {
                List<MafiaUIPlayer> playersList = players.Where(
                    p => (p.roleData.role == Mafia_Player.PlayerRole.Godfather)
                    || (p.roleData.role == Mafia_Player.PlayerRole.Mafia))
                    .ToList();

                foreach (MafiaUIPlayer player in playersList)
                {
                    player.CanActAtNight = false;
                }

                panelMafiaUIPlayerInputPanelManager.ActUIActivity();
            }

            // Both: the owner's access is copied from its own snapshot's IsNightActActive, so that
            // snapshot must exist in network.snapshots.
            if (mafiaTeamAct == MafiaLogic.MafiaNightAct.Both)
            {
                ownerPlayer.CanActAtNight = network.snapshots.Find(
                    s => s.Index == ownerPlayer.index).IsNightActActive;
            }
        }
    }

    /// <summary>
    /// Debug helper that prefixes the message and logs it in chartreuse.
    /// </summary>
    void Log(string message)
    {
        SelvoroLog.LogColor("GameManager Log : " + message, Color.chartreuse);
    }
}
