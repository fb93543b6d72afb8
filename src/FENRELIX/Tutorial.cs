/*
 * Base tutorial and its two instances. TutorialManager polls each tutorial: checkActivate asks the
 * subclass hook shouldActivate, and activate records the start time, registers with the manager
 * and runs onActivate. While active, update is called every frame until isComplete; completion
 * comes from onMessagesComplete or from subclass logic. Only the completion flag is saved, and
 * loading clears it when ConfigOptions.TutorialsAlwaysOn is set; with ConfigOptions.TutorialsOn
 * off, isComplete and isActivatedOrComplete both report true.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class Tutorial
    {
        private bool m_complete;
        private bool m_activated;
        private float m_startTime;

        protected const float UNLIMITED = 999999f;
        protected static Color FLASH_COLOR = Color.Yellow;
        protected const float FLASH_CYCLE_SPEED = 1f;
        protected Map m_map;
        /// <summary>
        /// Set by update once five seconds of world time have passed since activation.
        /// </summary>
        private bool m_stoppedFlashing;

        public Tutorial(Map map)
        {
            m_map = map;
        }

        public virtual void reset()
        {
            this.m_complete = false;
            this.m_activated = false;
            this.m_startTime = 0f;
            this.m_stoppedFlashing = false;
        }

        public virtual void onWorldBegin()
        {
        }

        public virtual void checkActivate()
        {
            if (this.shouldActivate())
            {
                this.activate();
            }
        }

        protected virtual bool shouldActivate()
        {
            return false;
        }

        /// <summary>
        /// The guard keeps a finished or already-active tutorial from being added to the manager's
        /// active list a second time.
        /// </summary>
        protected void activate()
        {
            if (this.m_complete || this.m_activated)
            {
                return;
            }
            this.m_activated = true;
            this.m_startTime = World.getElapsedTime();
            TutorialManager.addActiveTutorial(this);
            this.onActivate();
        }

        protected virtual void onActivate()
        {
        }

        /// <summary>
        /// IntroMap and Money override this without calling it.
        /// </summary>
        public virtual void update()
        {
            if (!this.m_stoppedFlashing)
            {
                if (World.isTimePast(this.m_startTime + 5f))
                {
                    this.m_stoppedFlashing = true;
                }
            }
        }

        /// <summary>
        /// Called by TutorialManager on every active tutorial once the last queued message has run
        /// its duration.
        /// </summary>
        public virtual void onMessagesComplete()
        {
            this.complete();
        }

        /// <summary>
        /// Private, but reachable from the nested subclasses. It does not deregister; the manager
        /// drops the tutorial on its next update once isComplete is true.
        /// </summary>
        private void complete()
        {
            this.m_complete = true;
            this.onComplete();
        }

        protected virtual void onComplete()
        {
        }

        /// <summary>
        /// Writes one bool. Loading reads them back in the manager's list order, so that order must
        /// stay the same between save and load.
        /// </summary>
        public void save(ISaveData saveData)
        {
            saveData.saveBool(this.m_complete);
        }

        public void load(ILoadData loadData)
        {
            this.m_complete = loadData.loadBool();
            if(ConfigOptions.TutorialsAlwaysOn)
            {
                m_complete = false;
            }
        }

        public virtual void postInit()
        {
        }

        /// <summary>
        /// With tutorials turned off this returns true, so the manager never activates anything.
        /// </summary>
        public bool isActivatedOrComplete()
        {
            if(!ConfigOptions.TutorialsOn)
            {
                return true;
            }
            if (this.m_complete)
            {
                return true;
            }
            if (this.m_activated)
            {
                return true;
            }
            return false;
        }

        public bool isComplete()
        {
            if(!ConfigOptions.TutorialsOn)
            {
                return true;
            }
            if(this.m_complete)
            {
                return true;
            }
            return false;
        }

        public bool isActivated()
        {
            return this.m_activated;
        }

        #region Tutorial instances

        /// <summary>
        /// Activates only on the map named MAP_NAME and zooms the camera out from 2 to 1 over its
        /// first 12 seconds.
        /// </summary>
        public class IntroMap : Tutorial
        {
            private const string MAP_NAME = "ProtoIntro01";

            private const float CAMERA_ZOOM_OUT_DURATION = 12f;
            private const float CAMERA_ZOOM_START = 2;

            private FENRELIX.Rendering.BloomComponent m_bloom;

            public IntroMap(Map map, FENRELIX.Rendering.BloomComponent bloomComponent)
                : base(map)
            {
                m_bloom = bloomComponent;
                this.init();
            }

            private void init()
            {
            }

            protected override bool shouldActivate()
            {
                if (m_map.getName() == MAP_NAME)
                {
                    return true;
                }
                return false;
            }

            protected override void onActivate()
            {
                // Activation switches bloom on in the options; the stored m_bloom is not touched
                // here.
                ConfigOptions.Bloom = true;
                base.onActivate();
            }

            /// <summary>
            /// Finishes the tutorial if it was started but the world now begins on another map. On
            /// the intro map it instead sets an instant SCRIPT zoom of 2 before the zoom-out.
            /// </summary>
            public override void onWorldBegin()
            {
                if (!this.isComplete() && this.isActivated() && this.m_map.getName() != MAP_NAME)
                {
                    this.complete();
                }
                else if (this.m_map.getName() == MAP_NAME)
                {
                    Camera.requestInstantZoom("SCRIPT", CAMERA_ZOOM_START, 1f);
                }
                base.onWorldBegin();
            }

            public override void update()
            {
                if (this.m_map.getName() != MAP_NAME)
                {
                    this.complete();
                    return;
                }

                // Fraction of CAMERA_ZOOM_OUT_DURATION in World.getElapsedTime(): at 6 s it is 0.5
                // and SmoothStep(2, 1, 0.5) gives 1.5. Past 12 s it stops below 1.1 and no more
                // INTRO requests are made.
                float elapsedCameraTime = World.getElapsedTime() - CAMERA_ZOOM_OUT_DURATION * 0;
                float cameraLineFraction = elapsedCameraTime / CAMERA_ZOOM_OUT_DURATION;
                cameraLineFraction = Functions.clamp(cameraLineFraction, 0f, 1.1f);

                if (cameraLineFraction < 1f)
                {
                    float cameraZoom = MathHelper.SmoothStep(CAMERA_ZOOM_START, 1f, cameraLineFraction);
                    Camera.requestZoom("INTRO", cameraZoom, 0.5f);
                }
            }
        }

        /// <summary>
        /// Activates on the first check; it reveals the money display the first time money is above
        /// 0 and completes only when both found-flags are true.
        /// </summary>
        public class Money : Tutorial
        {
            private bool m_foundMoney;
            private bool m_foundMaterials;

            public Money(Map map)
                : base(map)
            {
                
            }

            public override void postInit()
            {
                this.isComplete();
            }

            protected override bool shouldActivate()
            {
                return true;
            }

            protected override void onActivate()
            {

            }

            public override void update()
            {
                var player = FENRELIX.Code.Players.PlayerManager.getPlayer();
                if (!m_foundMoney)
                {
                    if (FENRELIX.Code.Players.ProgressHelper.getMoney() > 0)
                    {
                        // Image and text fade in together over 3 seconds, and m_foundMoney stops
                        // this from repeating.
                        InGameUI.m_moneyImage.show();
                        InGameUI.m_moneyImage.fadeInOverDuration(3);
                        InGameUI.m_moneyText.show();
                        InGameUI.m_moneyText.fadeInOverDuration(3);
                        m_foundMoney = true;
                    }
                }
                if (this.m_foundMoney && this.m_foundMaterials)
                {
                    this.complete();
                }
            }

            protected override void onComplete()
            {
            }

            public override void reset()
            {
                base.reset();
            }
        }
                

        #endregion
    }
}
