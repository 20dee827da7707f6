using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

/// <summary>
/// 로딩 서브 매니저
/// LoadingRequest 스택 관리 + 최소 노출 시간 보장 + 팝업 풀링 + 리사이클
/// </summary>
public class LoadingSubManager
{
    private readonly PopupContext context;
    private readonly PopupPool<LoadingPopup> pool;

    // 스택 관리
    private readonly Dictionary<int, LoadingRequest> activeRequests = new Dictionary<int, LoadingRequest>();

    // 현재 로딩 (하나만 표시)
    private LoadingPopup currentLoading;
    private Coroutine delayedHideCoroutine;

    // 최소 노출 시간 관리
    private float showStartTime = 0f;      // 현재 로딩 시작 시간
    private float minDisplayTime = 0f;     // 최소 표시 시간

    // 중복 호출 방지
    private bool isHidingUI = false;

    // 핸들러 추적 (메모리 누수 방지)
    private readonly Dictionary<LoadingPopup, (Action shownHandler, Action hiddenHandler)> handlers
        = new Dictionary<LoadingPopup, (Action, Action)>();

    // 이벤트
    public event Action<PopupBase> OnPopupShown;
    public event Action<PopupBase> OnPopupHidden;

    // 상태
    public bool IsLoadingActive => currentLoading != null && currentLoading.IsVisible;
    public int ActiveRequestCount => activeRequests.Count;

    public LoadingSubManager(PopupContext context)
    {
        this.context = context;

        pool = new PopupPool<LoadingPopup>(
            context.LoadingPrefab,
            context.LoadingContainer,
            context.LoadingPoolInitialSize,
            context.LoadingPoolMaxSize
        );
    }

    /// <summary>
    /// LoadingRequest로 로딩 표시 (스택에 추가)
    /// ShowTime 경과 전에는 하이드 명령이 와도 실제 숨김을 지연함
    /// </summary>
    public void Show(LoadingRequest request)
    {
        if (request == null) return;

        // 지연된 숨김이 예약되어 있으면 취소
        if (delayedHideCoroutine != null)
        {
            context.CoroutineRunner.StopCoroutine(delayedHideCoroutine);
            delayedHideCoroutine = null;
        }

        // 이미 로딩 UI가 표시되어 있으면 스택에만 추가
        if (currentLoading != null && !isHidingUI)
        {
            // 첫 요청이면 시간 측정 시작
            bool isFirstRequest = activeRequests.Count == 0;

            activeRequests[request.RequestId] = request;

            if (isFirstRequest)
            {
                showStartTime = Time.time;
                minDisplayTime = request.ShowTime;
            }
            else
            {
                // 최대 시간 갱신 (더 긴 로딩 시간 채택)
                minDisplayTime = Mathf.Max(minDisplayTime, request.ShowTime);
            }

            // 메시지가 변경되었으면 적용
            if (!string.IsNullOrEmpty(request.MessageText))
            {
                UpdateMessage(request.MessageText);
            }

            // 취소 가능 설정
            if (request.IsCancellable)
            {
                currentLoading.SetCancellable(true);
            }
            return;
        }

        // 첫 로딩 요청
        activeRequests[request.RequestId] = request;

        // 로딩 시작 시간 기록
        showStartTime = Time.time;
        minDisplayTime = request.ShowTime;

        // UI 표시
        CreateAndShow(request);

        PopupSoundManager.Instance?.PlayLoadingShow();
    }

    /// <summary>
    /// UI 생성 및 표시 (내부 메서드)
    /// </summary>
    private void CreateAndShow(LoadingRequest request)
    {
        var loading = pool.Get();
        if (loading == null)
        {
            // 풀 고갈 또는 프리팹/컨테이너 null → 스택 정합성 유지
            activeRequests.Clear();
            ResetTimingState();
            return;
        }

        currentLoading = loading;
        isHidingUI = false;  // 새로 표시할 때는 플래그 리셋

        // 핸들러 생성 (참조 보관하여 정리 가능하게)
        Action shownHandler = () => OnLoadingShown(loading);
        Action hiddenHandler = null;
        // hiddenHandler is declared null first so the lambda can capture its own variable and
        // unsubscribe itself; the handler pair is kept so Dispose can detach them if the popup
        // never finishes hiding.
        hiddenHandler = () => OnLoadingClosed(loading, shownHandler, hiddenHandler);

        handlers[loading] = (shownHandler, hiddenHandler);

        loading.OnShowCompleted += shownHandler;
        loading.OnHideCompleted += hiddenHandler;

        loading.Setup(request);
        loading.SetCancelHandler(HandleCancelRequested);
        loading.Show();
    }

    /// <summary>
    /// 로딩 UI 취소 버튼 처리 - 활성 요청의 OnCancel 호출 후 UI 숨김
    /// </summary>
    private void HandleCancelRequested()
    {
        // 활성 요청들의 OnCancel 호출
        var cancellableCallbacks = new List<Action>();
        foreach (var request in activeRequests.Values)
        {
            if (request.IsCancellable && request.OnCancel != null)
            {
                cancellableCallbacks.Add(request.OnCancel);
            }
        }

        foreach (var callback in cancellableCallbacks)
        {
            callback();
        }

        // 스택 비우고 UI 숨김
        if (activeRequests.Count > 0)
        {
            HideAll();
        }
    }

    /// <summary>
    /// LoadingRequest로 로딩 숨김 (스택에서 제거)
    /// </summary>
    public void Hide(LoadingRequest request)
    {
        // Unknown or already-removed ids are ignored, so hiding the same request twice invokes
        // OnHide only once.
        if (request == null || !activeRequests.ContainsKey(request.RequestId))
            return;

        // 스택에서 제거
        activeRequests.Remove(request.RequestId);

        // OnHide 콜백 호출 (스택에서 제거되어 로딩 종료됨)
        request.OnHide?.Invoke();

        // 스택이 비었으면 숨김 (시간 딜레이 적용)
        if (activeRequests.Count == 0)
        {
            HideUIWithDelay();
        }
    }

    /// <summary>
    /// 모든 로딩 제거 (스택 비우고 숨김)
    /// </summary>
    public void HideAll()
    {
        if (activeRequests.Count == 0)
        {
            // 스택이 비어있으면 강제로 UI 숨김
            if (currentLoading != null && currentLoading.IsVisible)
            {
                HideUIWithDelay();
            }
            return;
        }

        // 모든 요청의 OnHide 콜백 호출
        var requestsList = new List<LoadingRequest>(activeRequests.Values);
        activeRequests.Clear();

        foreach (var request in requestsList)
        {
            request.OnHide?.Invoke();
        }

        // UI 숨김 (시간 딜레이 적용)
        HideUIWithDelay();
    }

    /// <summary>
    /// UI 숨김 (최소 표시 시간 보장)
    /// </summary>
    private void HideUIWithDelay()
    {
        // isHidingUI keeps a second hide from restarting the popup's hide while one is already
        // under way.
        if (currentLoading == null || !currentLoading.IsVisible || isHidingUI)
            return;

        // 남은 시간 확인
        float remainingTime = GetRemainingShowTime();

        if (remainingTime > 0f)
        {
            // 지연 대기 중이면 먼저 취소
            if (delayedHideCoroutine != null)
            {
                context.CoroutineRunner.StopCoroutine(delayedHideCoroutine);
            }

            // 지연 숨김 코루틴
            delayedHideCoroutine = context.CoroutineRunner.StartCoroutine(DelayedHideRoutine(remainingTime));
            return;
        }

        // 남은 시간 없으면 즉시 숨김
        HideUIImmediate();
    }

    /// <summary>
    /// 로딩 UI의 남은 노출 시간 계산
    /// </summary>
    private float GetRemainingShowTime()
    {
        // Result is never negative. Example: ShowTime 2 started at t=5, asked at t=6.5, waits 0.5
        // seconds; asked at t=8, hides at once.
        float elapsed = Time.time - showStartTime;
        return Mathf.Max(0f, minDisplayTime - elapsed);
    }

    /// <summary>
    /// 지연 후 숨김 코루틴 (최소 노출 시간 대기)
    /// </summary>
    private System.Collections.IEnumerator DelayedHideRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        // 코루틴 재사용 방지를 위해 즉시 리셋
        delayedHideCoroutine = null;

        // 최소 시간 경과 후 즉시 숨김
        HideUIImmediate();
    }

    /// <summary>
    /// UI 즉시 숨김
    /// </summary>
    private void HideUIImmediate()
    {
        if (currentLoading != null && currentLoading.IsVisible && !isHidingUI)
        {
            // Set before Hide so any reentrant call during the hide sees the UI as leaving.
            isHidingUI = true;
            currentLoading.Hide();
        }
    }

    /// <summary>
    /// 로딩 표시 완료 핸들러
    /// </summary>
    private void OnLoadingShown(LoadingPopup loading)
    {
        OnPopupShown?.Invoke(loading);
    }

    /// <summary>
    /// 로딩 닫힘 핸들러
    /// </summary>
    private void OnLoadingClosed(LoadingPopup loading, Action shownHandler, Action hiddenHandler)
    {
        if (loading == null) return;

        // 핸들러 정리
        loading.OnShowCompleted -= shownHandler;
        loading.OnHideCompleted -= hiddenHandler;
        handlers.Remove(loading);

        PopupSoundManager.Instance?.PlayLoadingHide();

        OnPopupHidden?.Invoke(loading);

        // 풀로 반환
        pool.Return(loading);

        // Only the popup still tracked as current clears the shared state; a popup returned late
        // must not wipe the requests or timing of a newer loading.
        if (loading == currentLoading)
        {
            currentLoading = null;
            isHidingUI = false;
            ResetTimingState();
            // The request stack is dropped after the close, so requests still open when the UI
            // closed get no OnHide call from here.
            activeRequests.Clear();
        }
    }

    /// <summary>
    /// 강제로 로딩 종료 (스택 비우고 즉시 숨김)
    /// </summary>
    public void ForceHide()
    {
        // 지연된 숨김 취소
        if (delayedHideCoroutine != null)
        {
            context.CoroutineRunner.StopCoroutine(delayedHideCoroutine);
            delayedHideCoroutine = null;
        }

        activeRequests.Clear();
        ResetTimingState();

        // HideImmediate is expected to raise OnHideCompleted, which returns the popup to the pool
        // and clears currentLoading.
        if (currentLoading != null)
        {
            currentLoading.HideImmediate();
        }
    }

    /// <summary>
    /// 로딩 메시지 동적 변경 (기존 UI 유지하고 메시지만 변경)
    /// </summary>
    public void UpdateMessage(string message)
    {
        if (currentLoading != null && currentLoading.IsVisible)
        {
            currentLoading.UpdateMessage(message);
        }
    }

    /// <summary>
    /// 타이밍 상태 초기화
    /// </summary>
    private void ResetTimingState()
    {
        showStartTime = 0f;
        minDisplayTime = 0f;
    }

    public void Dispose()
    {
        // 코루틴 정리
        if (delayedHideCoroutine != null)
        {
            context.CoroutineRunner.StopCoroutine(delayedHideCoroutine);
            delayedHideCoroutine = null;
        }

        // 핸들러 정리
        foreach (var kvp in handlers)
        {
            if (kvp.Key != null)
            {
                kvp.Key.OnShowCompleted -= kvp.Value.shownHandler;
                kvp.Key.OnHideCompleted -= kvp.Value.hiddenHandler;
            }
        }
        handlers.Clear();

        currentLoading = null;
        isHidingUI = false;
        activeRequests.Clear();
        ResetTimingState();
        pool.Clear();
    }
}

/// <summary>
/// 알림 서브 매니저
/// NotificationRequest 기반, 큐에 추가하여 순차 표시, 콜백 지원
/// </summary>
public class NotificationSubManager
{
    private readonly PopupContext context;
    private readonly PopupPool<NotificationPopup> pool;
    private readonly Queue<NotificationRequest> queue = new Queue<NotificationRequest>();

    private NotificationPopup currentNotification;

    // 이벤트
    public event Action<PopupBase> OnPopupShown;
    public event Action<PopupBase> OnPopupHidden;

    // 상태
    public int QueueCount => queue.Count;
    public bool HasActiveNotification => currentNotification != null;

    public NotificationSubManager(PopupContext context)
    {
        this.context = context;

        pool = new PopupPool<NotificationPopup>(
            context.NotificationPrefab,
            context.NotificationContainer,
            context.NotificationPoolInitialSize,
            context.NotificationPoolMaxSize
        );
    }

    /// <summary>
    /// NotificationRequest으로 알림 표시 (큐에 추가)
    /// </summary>
    public void Show(NotificationRequest request)
    {
        // 현재 알림이 없으면 바로 생성, 있으면 큐에 추가
        if (currentNotification != null)
        {
            queue.Enqueue(request);
            return;
        }

        CreateAndShow(request);
    }

    /// <summary>
    /// 알림 표시 (간단 버전 - 하위 호환)
    /// </summary>
    public void Show(string title, string message, float duration)
    {
        Show(new NotificationRequest(title, message, duration, NotificationRequest.NotificationType.Attention));
    }

    /// <summary>
    /// 알림 표시 (클릭 콜백 포함 - 하위 호환)
    /// </summary>
    public void Show(string title, string message, Action onClick, Action onHide, float duration)
    {
        Show(new NotificationRequest(title, message, duration, NotificationRequest.NotificationType.Attention)
            .SetOnClick(onClick)
            .SetOnHide(onHide));
    }

    /// <summary>
    /// UI 생성 및 표시 (내부 메서드)
    /// </summary>
    private void CreateAndShow(NotificationRequest request)
    {
        currentNotification = pool.Get();
        // On pool failure currentNotification stays null, so the next Show displays at once while
        // anything already queued stays queued until a later close.
        if (currentNotification == null)
        {
            return;
        }

        // A method group is used here, so -= with the same method removes it without keeping a
        // separate handler reference.
        currentNotification.OnHideCompleted += OnNotificationClosed;
        currentNotification.Setup(request);
        currentNotification.Show();

        PopupSoundManager.Instance?.PlayNotificationShow();

        OnPopupShown?.Invoke(currentNotification);
    }

    /// <summary>
    /// 알림 닫힘 핸들러 (큐 처리 포함)
    /// </summary>
    private void OnNotificationClosed()
    {
        if (currentNotification != null)
        {
            currentNotification.OnHideCompleted -= OnNotificationClosed;

            PopupSoundManager.Instance?.PlayNotificationHide();

            OnPopupHidden?.Invoke(currentNotification);

            pool.Return(currentNotification);
            currentNotification = null;
        }

        // 큐에 있으면 다음 알림 표시
        if (queue.Count > 0)
        {
            var nextRequest = queue.Dequeue();
            CreateAndShow(nextRequest);
        }
    }

    /// <summary>
    /// 현재 알림 숨김
    /// </summary>
    public void HideCurrent()
    {
        currentNotification?.Hide();
    }

    /// <summary>
    /// 큐 비우기
    /// </summary>
    public void ClearQueue()
    {
        // Only pending requests are dropped; the notification on screen stays until it closes.
        queue.Clear();
    }

    public void Dispose()
    {
        queue.Clear();
        pool.Clear();
    }
}

/// <summary>
/// 토스트 서브 매니저
/// ToastRequest 큐 시스템, 슬롯 수만큼 동시 표시, 닫히면 위로 재배치
/// </summary>
public class ToastSubManager
{
    private readonly PopupContext context;
    private readonly PopupPool<ToastPopup> pool;

    // 토스트 슬롯 (고정 크기 배열)
    private readonly ToastPopup[] slots;

    // 요청 큐 (초 단위로 처리)
    private readonly Queue<ToastRequest> requestQueue = new Queue<ToastRequest>();

    // 처리 코루틴
    private Coroutine processCoroutine;

    // 핸들러 추적 (메모리 누수 방지)
    private readonly Dictionary<ToastPopup, Action> hideHandlers
        = new Dictionary<ToastPopup, Action>();

    // 이벤트
    public event Action<PopupBase> OnPopupShown;
    public event Action<PopupBase> OnPopupHidden;

    // 상태
    public int ActiveCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null) count++;
            }
            return count;
        }
    }
    public int QueueCount => requestQueue.Count;
    public bool HasActiveToast => ActiveCount > 0;

    public ToastSubManager(PopupContext context)
    {
        this.context = context;
        // The slot count fixes how many toasts are visible at once; index 0 is the top slot.
        slots = new ToastPopup[context.MaxActiveToasts];

        pool = new PopupPool<ToastPopup>(
            context.ToastPrefab,
            context.ToastContainer,
            context.ToastPoolInitialSize,
            context.ToastPoolMaxSize
        );
    }

    /// <summary>
    /// ToastRequest로 토스트 표시 (큐에 추가)
    /// </summary>
    public void Show(ToastRequest request)
    {
        requestQueue.Enqueue(request);
        TryProcessQueue();
    }

    /// <summary>
    /// 토스트 표시 (간단 버전 - 하위 호환)
    /// </summary>
    public void Show(string message, float duration = 2f)
    {
        Show(new ToastRequest(message, duration));
    }

    /// <summary>
    /// 토스트 표시 (아이콘 포함 - 하위 호환)
    /// </summary>
    public void Show(string message, float duration, Sprite icon)
    {
        Show(new ToastRequest(message, duration).SetIcon(icon));
    }

    /// <summary>
    /// 타입별 토스트 표시 - 성공
    /// </summary>
    public void ShowSuccess(string message, float duration = 2f)
    {
        Show(new ToastRequest(message, duration).SetType(ToastType.Success));
    }

    /// <summary>
    /// 타입별 토스트 표시 - 에러
    /// </summary>
    public void ShowError(string message, float duration = 3f)
    {
        Show(new ToastRequest(message, duration).SetType(ToastType.Error));
    }

    /// <summary>
    /// 타입별 토스트 표시 - 경고
    /// </summary>
    public void ShowWarning(string message, float duration = 2.5f)
    {
        Show(new ToastRequest(message, duration).SetType(ToastType.Warning));
    }

    /// <summary>
    /// 타입별 토스트 표시 - 정보
    /// </summary>
    public void ShowInfo(string message, float duration = 2f)
    {
        Show(new ToastRequest(message, duration).SetType(ToastType.Info));
    }

    /// <summary>
    /// 큐 처리 시작
    /// </summary>
    private void TryProcessQueue()
    {
        // 이미 처리 중이면 무시
        if (processCoroutine != null)
            return;

        if (requestQueue.Count > 0)
        {
            Coroutine started = context.CoroutineRunner.StartCoroutine(ProcessQueueRoutine());
            // The routine runs to its first wait within StartCoroutine; one that ended there (the queue
            // emptied) has cleared the field already and must not be kept as still running.
            if (requestQueue.Count > 0) processCoroutine = started;
        }
    }

    /// <summary>
    /// 큐 처리 코루틴
    /// </summary>
    private System.Collections.IEnumerator ProcessQueueRoutine()
    {
        while (requestQueue.Count > 0)
        {
            // 빈 슬롯 찾기 (가장 위쪽 빈 슬롯)
            int emptySlotIndex = GetFirstEmptySlot();

            if (emptySlotIndex != -1)
            {
                // 빈 슬롯에 토스트 생성
                var request = requestQueue.Dequeue();
                CreateAndShowAtSlot(request, emptySlotIndex);

                // 초 단위로 딜레이 (마지막 요청이 아니면 대기)
                if (requestQueue.Count > 0)
                {
                    // Toasts appear with ToastSpawnDelay between them instead of all in one frame;
                    // no wait follows the last one.
                    yield return new WaitForSeconds(context.ToastSpawnDelay);
                }
            }
            else
            {
                // 모든 슬롯이 차면 대기
                yield return null;
            }
        }

        processCoroutine = null;
    }

    /// <summary>
    /// 첫 번째 빈 슬롯 인덱스 반환 (없으면 -1)
    /// </summary>
    private int GetFirstEmptySlot()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == null)
                return i;
        }
        return -1; // 모든 슬롯이 차있음
    }

    /// <summary>
    /// 특정 슬롯에 토스트 생성 및 표시
    /// </summary>
    private void CreateAndShowAtSlot(ToastRequest request, int slotIndex)
    {
        var toast = pool.Get();
        // When the pool gives nothing, the request is dropped and the slot stays empty for the
        // next request.
        if (toast == null)
        {
            return;
        }

        slots[slotIndex] = toast;

        // 핸들러 생성
        Action hideHandler = null;
        hideHandler = () => OnToastClosed(toast, hideHandler);

        hideHandlers[toast] = hideHandler;
        toast.OnHideCompleted += hideHandler;

        toast.Setup(request);

        // 첫 표시는 즉시 위치 설정
        SetToastPosition(toast, slotIndex, immediate: true);

        toast.Show();

        PopupSoundManager.Instance?.PlayToastSound(request.Type);

        OnPopupShown?.Invoke(toast);
    }

    /// <summary>
    /// 토스트 슬롯 Y 위치 설정 (명확한 계산)
    /// 슬롯 0 = 맨 위 (Y = 0)
    /// 슬롯 1 = 아래 (Y = -(SlotHeight + Spacing))
    /// 슬롯 2 = 더 아래 (Y = -(SlotHeight + Spacing) * 2)
    /// </summary>
    private void SetToastPosition(ToastPopup toast, int slotIndex, bool immediate)
    {
        var rectTransform = toast.GetComponent<RectTransform>();

        // 슬롯 0이 맨 위
        float targetY = -slotIndex * (context.ToastSlotHeight + context.ToastSpacing);

        if (immediate)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, targetY);
        }
        else
        {
            rectTransform.DOAnchorPosY(targetY, 0.3f).SetEase(DG.Tweening.Ease.OutCubic);
        }
    }

    /// <summary>
    /// 토스트 숨김 핸들러
    /// </summary>
    private void OnToastClosed(ToastPopup closedToast, Action hideHandler)
    {
        // A toast not found in the slots is already released, so it is not returned to the pool
        // again.
        if (closedToast == null) return;

        // 핸들러 정리
        if (hideHandler != null)
        {
            closedToast.OnHideCompleted -= hideHandler;
        }
        hideHandlers.Remove(closedToast);

        // 닫힌 슬롯 찾기
        int closedSlotIndex = FindSlotIndex(closedToast);
        if (closedSlotIndex == -1)
        {
            return;
        }

        // 슬롯 비우기
        slots[closedSlotIndex] = null;

        OnPopupHidden?.Invoke(closedToast);

        // 풀로 반환
        pool.Return(closedToast);

        // 나머지 토스트들 슬롯 재배치 (위로 시프트)
        ShiftToastsUp(closedSlotIndex);

        // 큐에 대기 중인 토스트가 있으면 처리
        TryProcessQueue();
    }

    /// <summary>
    /// 토스트가 몇 번째 슬롯에 있는지 찾기
    /// </summary>
    private int FindSlotIndex(ToastPopup toast)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == toast)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// 닫힌 슬롯 이후의 모든 토스트를 위로 이동
    /// </summary>
    private void ShiftToastsUp(int fromSlotIndex)
    {
        // Each toast moves up one slot only, into the freed gap, and the gap travels down with it;
        // a single empty slot is filled in one pass.
        for (int i = fromSlotIndex; i < slots.Length - 1; i++)
        {
            if (slots[i + 1] != null)
            {
                // 다음 슬롯의 토스트를 현재 슬롯으로 이동
                slots[i] = slots[i + 1];
                slots[i + 1] = null;

                // 애니메이션 재생
                SetToastPosition(slots[i], i, immediate: false);
            }
        }
    }

    /// <summary>
    /// 모든 토스트 숨김
    /// </summary>
    public void HideAll()
    {
        // Each toast's close handler returns it and shifts the others, so the loop relies on Hide
        // finishing later rather than changing slots during the loop.
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != null)
            {
                slots[i].Hide();
            }
        }
    }

    /// <summary>
    /// 큐 비우기 (대기 중인 요청만 제거, 표시 중인 토스트는 유지)
    /// </summary>
    public void ClearQueue()
    {
        requestQueue.Clear();
    }

    public void Dispose()
    {
        // 코루틴 정지
        if (processCoroutine != null)
        {
            context.CoroutineRunner.StopCoroutine(processCoroutine);
            processCoroutine = null;
        }

        // 핸들러 정리
        foreach (var kvp in hideHandlers)
        {
            if (kvp.Key != null)
                kvp.Key.OnHideCompleted -= kvp.Value;
        }
        hideHandlers.Clear();

        // 큐 초기화
        requestQueue.Clear();

        // 슬롯 비우기
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != null)
            {
                pool.Return(slots[i]);
                slots[i] = null;
            }
        }

        pool.Clear();
    }
}

/// <summary>
/// Scene singleton through which the game shows dialogs, loading, notifications, toasts and banners;
/// it hands each kind to its sub-manager, which queues, pools and animates it. Dialogs and banners
/// share one slot, so neither shows while the other is up.
/// </summary>
public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance { get; private set; }

    public PopupContext context = new PopupContext();

    private DialogSubManager dialogs;
    private LoadingSubManager loading;
    private NotificationSubManager notifications;
    private ToastSubManager toasts;
    private BannerSubManager banners;

    public bool IsLoadingActive => loading.IsLoadingActive;
    public int BannerQueueCount => banners.QueueCount;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        context.CoroutineRunner = this;
        dialogs = new DialogSubManager(context);
        loading = new LoadingSubManager(context);
        notifications = new NotificationSubManager(context);
        toasts = new ToastSubManager(context);
        banners = new BannerSubManager(context);
    }

    private void OnDestroy()
    {
        if (Instance != this)
            return;
        Instance = null;
        dialogs.Dispose();
        loading.Dispose();
        notifications.Dispose();
        toasts.Dispose();
        banners.Dispose();
    }

    public void ShowDialog(DialogRequest request) => dialogs.Show(request);

    public void ShowAlert(string title, string message, string buttonText = "OK", Action onConfirm = null)
        => dialogs.Show(DialogRequest.Alert(title, message, buttonText, onConfirm));

    public void ShowConfirm(string title, string message, Action onConfirm = null, Action onCancel = null,
        string confirmText = "Confirm", string cancelText = "Cancel")
        => dialogs.Show(DialogRequest.Confirm(title, message, onConfirm, onCancel, confirmText, cancelText));

    public bool HasActiveDialog() => dialogs.HasActiveDialog;
    public void CloseCurrentDialog() => dialogs.HideCurrent();

    public void ShowLoading(string message = "Loading...") => loading.Show(new LoadingRequest(message));

    public void ShowLoading(string message, bool cancellable, Action onCancel = null)
        => loading.Show(new LoadingRequest(message).SetCancellable(cancellable).SetCancelCallback(onCancel));

    public void ShowLoading(LoadingRequest request) => loading.Show(request);
    /// <summary>Ends every open loading request.</summary>
    public void HideLoading() => loading.HideAll();
    public void HideLoading(LoadingRequest request) => loading.Hide(request);
    public void ForceHideLoading() => loading.ForceHide();
    public void UpdateLoadingMessage(string message) => loading.UpdateMessage(message);

    public void ShowNotification(NotificationRequest request) => notifications.Show(request);
    public void ShowNotification(string title, string message, float duration = 4f) => notifications.Show(title, message, duration);

    public void ShowToast(ToastRequest request) => toasts.Show(request);
    public void ShowToast(string message, float duration = 2f) => toasts.Show(message, duration);
    public void ShowSuccessToast(string message, float duration = 2f) => toasts.ShowSuccess(message, duration);
    public void ShowErrorToast(string message, float duration = 3f) => toasts.ShowError(message, duration);
    public void ShowWarningToast(string message, float duration = 2.5f) => toasts.ShowWarning(message, duration);

    public void ShowBanner(BannerRequest request) => banners.Show(request);
    public void ShowBanner(Sprite image, Action onClick = null) => banners.Show(image, onClick);
    public bool HasActiveBanner() => banners.HasActiveBanner;
    public void CloseCurrentBanner() => banners.HideCurrent();

    /// <summary>
    /// Drops every queued popup and closes those on screen.
    /// </summary>
    public void HideAllPopups()
    {
        dialogs.ClearQueue();
        dialogs.HideCurrent();
        banners.ClearQueue();
        banners.HideCurrent();
        notifications.ClearQueue();
        notifications.HideCurrent();
        toasts.ClearQueue();
        toasts.HideAll();
        loading.ForceHide();
    }
}
