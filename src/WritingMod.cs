using BoneLib;
using MelonLoader;
using UnityEngine;
using WritingSystem;

[assembly: MelonInfo(typeof(WritingMod), "WritingSystem", "1.0.0", "WritingSystem")]

namespace WritingSystem
{
    /// <summary>
    /// The class MelonLoader starts: it loads the saved writing and draws it on items when a level
    /// loads and when one is picked up.
    /// </summary>
    public class WritingMod : MelonMod
    {
        /// <summary>Maintain runs a few times a second rather than every frame.</summary>
        private const float MaintainInterval = 0.25f;
        private float _nextMaintain;

        public static WritingMod Instance { get; private set; }
        public InkStore Store { get; private set; }

        public override void OnInitializeMelon()
        {
            Instance = this;
            Store = new InkStore(LoggerInstance);
            Store.Load();
            // Items of the previous level are gone; the new level's pooled items are picked up.
            Hooking.OnLevelLoaded += _ =>
            {
                Store.ForgetLiveItems();
                Store.ScanLevelForSavedItems();
            };
            Hooking.OnGrabObject += (grabbed, _) => Store.ApplySavedTo(grabbed);
        }

        public override void OnUpdate()
        {
            if (Time.time < _nextMaintain)
                return;
            _nextMaintain = Time.time + MaintainInterval;
            Store.Maintain();
        }
    }
}
