/*
 * Exercises the popup queue with no scene behind it: the constructor builds a PopupManager on an
 * inactive root, gives its context a banner and a dialog prefab, then activates it. Each test asks
 * for popups, drives 50 ms frames through EngineHost and reads which popup components report
 * IsVisible. The first test checks the order banners reach the screen and that each close runs its
 * OnClose. The second checks that dialogs and banners take turns in one slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Popups
{
    // The popup queue as the scene holds it: a PopupManager whose banner and dialog prefabs are GameObjects
    // holding the popup component, frames of 50 ms so the 0.3 s show/hide tweens finish, banners closed as
    // the player does (tap on the banner, tap on the background, hardware back).
    [Collection("Engine")]
    public sealed class PopupQueueTests : IDisposable
    {
        readonly PopupManager manager;
        readonly GameObject[] prefabs;

        public PopupQueueTests()
        {
            EngineHost.FixedStep = 0.05f;
            GameObject root = new GameObject("PopupManager", typeof(RectTransform));
            // The root stays inactive until the context holds both prefabs, because Unity defers
            // Awake and OnEnable of a component added to an inactive object until activation.
            root.SetActive(false);
            manager = root.AddComponent<PopupManager>();
            prefabs = new[] { Prefab<BannerPopup>(), Prefab<DialogPopup>() };
            manager.context.BannerPrefab = prefabs[0].GetComponent<BannerPopup>();
            manager.context.DialogPrefab = prefabs[1].GetComponent<DialogPopup>();
            root.SetActive(true);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(manager.gameObject);
            foreach (GameObject prefab in prefabs) UnityEngine.Object.Destroy(prefab);
            // Object.Destroy takes effect at the end of the frame, so one step is needed before
            // the next test builds its own manager.
            EngineHost.Step();
            // Puts the step back so later tests in the shared Engine collection do not inherit 50
            // ms frames.
            EngineHost.FixedStep = 0f;
        }

        static GameObject Prefab<T>() where T : PopupBase
            => new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));

        List<PopupBase> OnScreen<T>() where T : PopupBase
            => manager.GetComponentsInChildren<T>(true).Where(p => p.IsVisible).Cast<PopupBase>().ToList();

        // Waits until the one banner on screen has finished its show tween, closes it the given way, then
        // runs 8 frames (0.4 s), past the 0.3 s hide tween.
        void CloseBanner(int way)
        {
            // Allows up to 40 frames (2 s) for the banner to appear and settle.
            Assert.True(EngineHost.RunUntil(() => OnScreen<BannerPopup>().Count == 1 && !OnScreen<BannerPopup>()[0].IsAnimating, 40));
            Transform banner = OnScreen<BannerPopup>()[0].transform;
            if (way == 0) banner.Find("bannerButton").GetComponent<Button>().onClick.Invoke();
            else if (way == 1) banner.Find("backgroundButton").GetComponent<Button>().onClick.Invoke();
            else manager.CloseCurrentBanner();
            EngineHost.RunUntil(() => false, 8);
        }

        static string Title(PopupBase banner) => banner.transform.Find("titleText").GetComponent<TMPro.TextMeshProUGUI>().text;

        [Fact]
        public void Banners_show_one_at_a_time_higher_priority_first_and_fifo_within_a_priority()
        {
            List<string> shown = new List<string>();
            List<string> closed = new List<string>();
            // Every banner's OnClose records its title, so closing order can be compared with
            // showing order.
            void Show(string name, PopupPriority priority)
                => manager.ShowBanner(BannerRequest.Create(null).WithTitle(name).WithPriority(priority)
                    .WithOnClose(() => closed.Add(name)).Build());
            Show("A", PopupPriority.Normal);
            Show("B", PopupPriority.Low);
            Show("C", PopupPriority.Normal);
            Show("D", PopupPriority.High);
            Show("E", PopupPriority.Normal);
            Show("F", PopupPriority.Critical);
            Assert.True(manager.HasActiveBanner());
            // A takes the free slot the moment it is asked for, so only the other five wait in the
            // queue.
            Assert.Equal(5, manager.BannerQueueCount);

            // The cap of 10 ends the loop if a banner never closes; i % 3 cycles the close ways 0,
            // 1, 2.
            for (int i = 0; manager.HasActiveBanner() && i < 10; i++)
            {
                Assert.Single(OnScreen<BannerPopup>());
                shown.Add(Title(OnScreen<BannerPopup>()[0]));
                CloseBanner(i % 3);
            }

            // A shows first because it arrived with the slot free; the queue then yields Critical
            // F, High D, Normal C before Normal E, and Low B last.
            Assert.Equal(new[] { "A", "F", "D", "C", "E", "B" }, shown);
            Assert.Equal(shown, closed); // each close, whichever way, runs that request's OnClose
            Assert.Equal(0, manager.BannerQueueCount);
            Assert.Empty(OnScreen<BannerPopup>());
        }

        [Fact]
        public void Dialogs_and_banners_share_one_slot_that_passes_on_release()
        {
            manager.ShowAlert("Dialog 1", "first");
            manager.ShowBanner(BannerRequest.Create(null).WithTitle("X").Build());
            Assert.True(manager.HasActiveDialog());
            Assert.False(manager.HasActiveBanner());
            // The dialog holds the slot, so the banner only queues.
            Assert.Equal(1, manager.BannerQueueCount);

            EngineHost.RunUntil(() => !OnScreen<DialogPopup>()[0].IsAnimating, 40);
            manager.CloseCurrentDialog();
            Assert.True(EngineHost.RunUntil(() => manager.HasActiveBanner(), 40));
            Assert.False(manager.HasActiveDialog());
            Assert.Empty(OnScreen<DialogPopup>());

            // A dialog asked for while a banner holds the slot waits behind the banners still queued.
            manager.ShowAlert("Dialog 2", "second");
            manager.ShowBanner(BannerRequest.Create(null).WithTitle("Y").Build());
            Assert.False(manager.HasActiveDialog());
            CloseBanner(2);
            // Y, asked for after Dialog 2, still shows before it.
            Assert.True(manager.HasActiveBanner());
            Assert.False(manager.HasActiveDialog());
            CloseBanner(0);
            Assert.True(EngineHost.RunUntil(() => manager.HasActiveDialog(), 40));
            Assert.False(manager.HasActiveBanner());
            Assert.Single(OnScreen<DialogPopup>());
            Assert.Empty(OnScreen<BannerPopup>());
        }
    }
}
