/*
 * Loads the lottery history at startup and turns each entry into a LotteryHistoryItemView under
 * the list container. Awake creates the API client that Start then uses. Each reload destroys the
 * previously spawned cards before creating new ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class LotteryHistoryManager : MonoBehaviour
{
    [SerializeField] private SelvoroManager selvoroManager;
    [SerializeField] private Transform lotteryListContainer;
    [SerializeField] private LotteryHistoryItemView lotteryItemPrefab;

    private SelvoroApi _selvoroApi;
    private List<LotteryHistoryDto> _lotteries = new List<LotteryHistoryDto>();
    /// <summary>
    /// Tracks only the cards this manager created, so clearing never touches other children of the
    /// container.
    /// </summary>
    private readonly List<LotteryHistoryItemView> _spawnedItems = new List<LotteryHistoryItemView>();

    public IReadOnlyList<LotteryHistoryDto> Lotteries => _lotteries;
    
    private void Awake()
    {
        _selvoroApi = new SelvoroApi(selvoroManager);
    }
    
    private async void Start()
    {
        await LoadAndBuildLotteryHistory();
    }
    

    public async Task LoadAndBuildLotteryHistory()
    {
        try
        {
            List<LotteryHistoryDto> lotteries = await _selvoroApi.GetLotteryWinner();
            // A null result becomes an empty list, so Lotteries never exposes null.
            _lotteries = lotteries ?? new List<LotteryHistoryDto>();
            
            BuildLotteryBlocks();
        }
        catch (System.Exception e)
        {
            // The error is only logged. Clearing happens inside BuildLotteryBlocks, so cards from
            // an earlier successful load stay on screen.
            SelvoroLog.Error($"Failed to load lottery history: {e.Message}");
        }
    }

    private void BuildLotteryBlocks()
    {
        ClearLotteryBlocks();
        
        if (_lotteries == null || _lotteries.Count <= 0) return;

        for (int i = 0; i < _lotteries.Count; i++)
        {
            LotteryHistoryDto lottery = _lotteries[i];
            if (lottery == null) continue;
                
            LotteryHistoryItemView itemView = Instantiate(lotteryItemPrefab, lotteryListContainer);
            // Bind is async void and not awaited, so all cards are created in this loop and each
            // fills in its icon and winners as its loads complete.
            itemView.Bind(lottery);
            _spawnedItems.Add(itemView);
        }
    }

    private void ClearLotteryBlocks()
    {
        for (int i = 0; i < _spawnedItems.Count; i++)
        {
            if (_spawnedItems[i] != null)
            {
                Destroy(_spawnedItems[i].gameObject);
            }
        }

        _spawnedItems.Clear();
    }
}
