/*
 * Interfaces that separate game and UI logic from the objects that carry it out: backgammon dice
 * and line activation, chat message storage, hardware back handling, night actions in the mafia
 * game, and panel navigation with translation.
 */
using System.Collections.Generic;

public interface IBackgammonDiceActivityContext
{
    /// <summary>
    /// Both activity contexts declare PlayerState, Turn and HomeLineCount with matching types, so
    /// one class can implement both interfaces with a single member for each.
    /// </summary>
    BackgammonDicePlayState PlayerState { get; }
    int Turn { get; }
    int ActiveDiceCount { get; }
    int GetDiceValue(int index);
    bool IsDiceActive(int index);
    void SetDiceCanMove(int index, bool canMove);
    void SelectDice(int index);
    void ActiveLines(int dice);
    bool AnyOccupiedBoardLineActive();
    bool AnyOccupiedDeadLineActive();
    void CheckPass();
    int HomeLineCount { get; }
    int GetHomeLineIndex(int index);
    int GetHomeLineNutCount(int index);
    bool IsHomeLineMine(int index);
    bool IsBoardTargetOpen(int boardIndex);
}

public interface IBackgammonLineActivityContext
{
    BackgammonDicePlayState PlayerState { get; }
    int Turn { get; }
    int BoardLineCount { get; }
    int GetBoardIndex(int slot);
    int GetBoardNutCount(int slot);
    bool IsBoardLineMine(int slot);
    bool IsBoardLineNone(int slot);
    bool IsBoardTopKiller(int slot);
    void SetBoardLineActive(int slot, bool active);
    int FindBoardSlot(int index);
    void DeactivateBoardLines();
    int GetDeadLineIndex();
    void SetDeadLineActive(bool active);
    int HomeLineCount { get; }
    int GetHomeIndex(int slot);
    int GetHomeNutCount(int slot);
    bool IsHomeLineMine(int slot);
    bool IsHomeTopKiller(int slot);
    void SetHomeLineActive(int slot, bool active);
}

public interface IChatStorageService
{
    void Init();
    void Close();
    void SaveMessage(ChatMessage msg);
    void SaveMessages(List<ChatMessage> messages);
    /// <summary>
    /// The optional defaults (30 messages, timestamp 0) are copied into each call site at compile
    /// time, so a changed default reaches callers only once they are rebuilt.
    /// </summary>
    List<ChatMessage> GetMessages(string chatId, int limit = 30, long beforeTimestamp = 0L);
    bool UpdateMessageStatus(int messageId, string newStatus);
    long GetLastTimestamp(string chatId);
    void UpdateSyncTimestamp(string chatId, long timestamp);
    void DeleteOldMessages(string chatId, int keepCount);
    void ClearAll();
    string StorageType { get; }
    bool IsInitialized { get; }
}

public interface IHardwareBackHandler
{
    bool TryHandleHardwareBack();
}

public interface IMafiaINightAction
{
    MafiaLogic head { get; }
    Mafia_Player Player { get; }
    EffectMode ActionExecuteMode { get; }
    IReadOnlyList<NightEffect> Effects { get; }
    bool IsRoleActiveForNight();
    bool Negotiated { get; set; }
    bool CanNegotioate();
    bool IsNegotiated();
    NightActionResult RoleExecute(Mafia_Player target);
    NightActionResult CancelNightTarget(Mafia_Player targetIndex);
    void AddEffect(NightEffect effect);
    void RemoveEffect(NightEffect effect);
    void ResetAction();
}

public interface IPanel
{
    void InitPanel(UiManager manager);
    void GoBack();
    string Translate(string tabelName, string text);
    void UpdateUi();
}

public interface IUiManager
{
    string Translate(string tabel, string textForTranslate);
    void ClearStack();
    /// <summary>
    /// When omitted, isJumpingBack and topStyle are filled in as true and 1 at the call site.
    /// </summary>
    void ShowPanel(PanelType typePanel, bool isJumpingBack = true, int topStyle = 1);
}
