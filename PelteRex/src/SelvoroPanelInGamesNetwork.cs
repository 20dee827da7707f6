using System.Collections.Generic;
using UnityEngine;

public class SelvoroPanelInGamesNetwork : MonoBehaviour
{
    [SerializeField]
    [Header("تودو های مورد استفاده در این پنل")]
    private readonly List<int> Todos = new List<int>
    {
        4024,
        4015,
        (int)ObjectForSend.TodoEnum.AddMessage,
        (int)ObjectForSend.TodoEnum.GamesSticker,
        (int)ObjectForSend.TodoEnum.PeresentExitRoom,
        (int)ObjectForSend.TodoEnum.ExitViewerPresent,
    };

    public GamesChatManager gameschatmanager;

    // ---------------------------------
    // Buffer for incoming ObjectForSend
    // ---------------------------------
    [Space(30)]
    [Header("برای اجرای سیستم آب سرور")]
    protected Queue<ObjectForSend> buffer = new();
    /// <summary>
    /// When the queue holds this many packets, the oldest is dropped. The value must be at least 1,
    /// since a capacity of zero would dequeue from an empty queue, which throws.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    private void OnEnable()
    {
        // Clear buffer on enable for a fresh start
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }
        
        // If no registry is available, the null-conditional skips registration and this panel
        // receives nothing.
        Network.SocketServiceLocator.GetObserverRegistry?.RegisterGlobalHandler(ReceiveMessage);
    }

    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        // Example: with capacity 100 and 100 packets queued, one is dequeued and the new one
        // added, so the count stays at 100.
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
        }
        
        buffer.Enqueue(objectForSend);
    }
    
    // ---------------------------------
    // Sequential processing per frame
    // ---------------------------------
    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
            HandleData(objectForSend);
    }

    private void OnDisable()
    {
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
    }

    private void Update()
    {
        // Only one packet is handled per frame, so a burst of 30 packets takes 30 frames to clear.
        if (buffer.Count <= 0)
            return;

        var objectForSend = buffer.Dequeue();
        ProcessMessage(objectForSend);
    }

    // ---------------------------------
    // Main dispatcher
    // ---------------------------------
    private void HandleData(ObjectForSend packet)
    {
        if (packet == null) return;
        if (!Todos.Contains(packet.todo)) return;

        switch (packet.todoEnum)
        {
            case ObjectForSend.TodoEnum.AddMessage:
                HandleChatMessage(packet);
                break;
            case ObjectForSend.TodoEnum.GamesSticker:
                // Another player's sticker shows on that player's seat.
                if (TryDeserialize(packet, 0, out StickerAction action))
                    FindFirstObjectByType<Sticker_Manager>()?.ShowSticker(action);
                break;
            case ObjectForSend.TodoEnum.ExitViewerPresent:
            case ObjectForSend.TodoEnum.PeresentExitRoom:
                HandleExit(packet);
                break;
        }
    }

    // ---------------------------------
    // Safe deserialize helper
    // ---------------------------------
    private bool TryDeserialize<T>(ObjectForSend packet, int index, out T result)
    {
        // Set to default first, so every false return, including after an exception, leaves result
        // at default.
        result = default;

        try
        {
            // The index must fall within objectData; a list of one element accepts only index 0.
            if (packet.objectData == null || packet.objectData.Count <= index)
                return false;

            result = Serializer.Deserialize<T>(packet.objectData[index]);
            return true;
        }
        catch (System.Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize<{typeof(T).Name}> failed. Todo={packet.todoEnum} Error={ex}", Color.gold);
            return false;
        }
    }


    // ---------------------------------
    // Chat message
    // ---------------------------------
    private void HandleChatMessage(ObjectForSend packet)
    {
        if (!TryDeserialize(packet, 0, out Message message))
            return;

        gameschatmanager.SendMessage(message);
    }

    // ---------------------------------
    // Exit room / Leave viewers
    // ---------------------------------
    private void HandleExit(ObjectForSend packet)
    {
        // If server not confirmed exit, ignore
        if (packet.response?.id != 200)
            return;

        // Ensure singleton is alive
        if (SelvoroManager.Instance == null || SelvoroManager.Instance.gamesManager == null)
            return;

        // Analytics
        var game = SelvoroManager.Instance.gamesManager.ActiveGame;
        if (game != null)
            AnalyticsManager.LogEvent($"{game.Name}:Game:Online:Quit");

        // Back to main menu
        SelvoroManager.Instance.SceneManage.UnloadLastScene();
        SelvoroManager.Instance.uiManager.DefaultHomePage();
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20);
    }
}
