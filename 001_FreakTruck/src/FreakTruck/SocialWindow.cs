/*
 * Runs a social rewards window with one watch-ad slot and several share slots. The ad slot is
 * locked by a cooldown kept in PlayerPrefs: UpdateAdSlotTimer counts it down every frame, and the
 * button does nothing while that coroutine handle is set. A rewarded video that reports a reward
 * grants a random bonus kit and starts a new 60-minute cooldown. Each share slot is shown once a
 * day has passed since its recorded share, and pressing it runs SocialManager.Init, then Auth if
 * needed (guarded by ShareTimeout), then Share, then a spanner reward. The static hasNewOffers
 * flag is raised when a slot becomes available, cleared when the window opens, and drives
 * newOffersText in the main or garage scene.
 */
namespace FreakTruck
{
    using System.Collections;
    using FreakTruck.Base;
    using FreakTruck.Garage;
    using FreakTruck.MainScene;
    using FreakTruck.Social;
    using Alnolix.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    
    public
    class
    SocialWindow
      : UIWindow
    {
        
        #region Static members

        /// <summary>
        /// Static, so it outlives window instances; PrepareShareSlot and UpdateAdSlotTimer raise
        /// it, and OpenWindow clears it.
        /// </summary>
        private static bool hasNewOffers;
        /// <summary>
        /// False until the window has been opened once; before that, every available share slot
        /// counts as new.
        /// </summary>
        private static bool wasOpened = false;

        public static bool HasNewOffers
        {
            get
            {
                return SocialWindow.hasNewOffers;
            }
        }
        #endregion

        public WatchAdSlot             watchAdSlot;
        public SocialShareSlot[]       shareSlots;

        /// <summary>
        /// Prepares the same slots as OpenWindow but leaves hasNewOffers as the slots set it, so
        /// the indicator can reflect offers before the window is opened.
        /// </summary>
        public
          void
        InitSocialWindow()
        {
            this.PrepareAdSlot();

            foreach( var shareSlot in this.shareSlots )
            {
                this.PrepareShareSlot( shareSlot );
            }
        }
        
        
        public override
          void
        OpenWindow()
        {
            base.OpenWindow();
            
            this.PrepareAdSlot();
            
            foreach( var shareSlot in this.shareSlots )
            {
                this.PrepareShareSlot( shareSlot );
            }
            
            // Cleared after the slots are prepared, so offers found during this preparation count
            // as seen; passing HasNewOffers right after this always hides the indicator.
            SocialWindow.hasNewOffers = false;
            SocialWindow.wasOpened = true;

            if ( MainSceneManager.Current != null )
            {
                MainSceneManager.Current.newOffersText.SetActive( SocialWindow.HasNewOffers );
            }
            else if ( GarageManager.Current != null )
            {
                GarageManager.Current.newOffersText.SetActive( SocialWindow.HasNewOffers );
            }
        }
        
        private
          void
        PrepareAdSlot()
        {
            // The cooldown end is stored as DateTime.ToBinary text. A missing or unparsable value
            // leaves DateTime.MinValue, so the countdown finishes at once and the slot is
            // unlocked.
            string nextTimestamp = PlayerPrefs.GetString( GameManager.Encrypt( "watchAdTimer" ), string.Empty );
            System.DateTime nextDate = System.DateTime.MinValue;
            if ( !string.IsNullOrEmpty( nextTimestamp ) )
            {
                try
                {
                    long binary  = long.Parse( GameManager.Decrypt( nextTimestamp ) );
                    nextDate     = System.DateTime.FromBinary( binary );
                }
                catch
                {
                }
            }

            // Only one countdown runs at a time; the old one is stopped before a new one starts.
            if ( this.updateAdSlotTimer != null )
            {
                this.EndAction( this.updateAdSlotTimer );
            }
            this.updateAdSlotTimer = this.BeginAction( this.UpdateAdSlotTimer( nextDate ) );

            this.watchAdSlot.button.onClick.RemoveAllListeners();
            this.watchAdSlot.button.onClick.AddListener(
                () =>
                {
                    // A non-null handle means a countdown is still running, so taps are ignored
                    // until UpdateAdSlotTimer clears it.
                    if ( this.updateAdSlotTimer != null )
                    {
                        return;
                    }

                    GameManager.Current.ShowSmallPreloader();

                    FyberSDKManager.Current.RequestFyberRewardedVideo( this.AdsWatchFinished );
                }
            );
        }

        private
          void
        AdsWatchFinished( bool hasReward )
        {
            // With a reward, the preloader stays up until ShowAdReward hides it; without one, it
            // is hidden at once.
            if ( hasReward )
            {
                this.BeginAction( this.ShowAdReward() );
            }
            else
            {
                GameManager.Current.HideSmallPreloader();
            }
        }

        public
          int
        GetCratesCount( BonusKitType kitType )
        {
            // Returns 1 for every kit type; kitType is not read.
            return 1;
        }

        private
          IEnumerator
        ShowAdReward()
        {
            Debug.LogWarning( "ShowAdReward" );
            // The cooldown starts before the kit is granted: a reward at time T locks the slot
            // until T plus 60 minutes UTC.
            System.DateTime nextDate = System.DateTime.UtcNow + System.TimeSpan.FromMinutes( 60 );

            PlayerPrefs.SetString( GameManager.Encrypt( "watchAdTimer" ), GameManager.Encrypt( nextDate.ToBinary().ToString() ) );
            if ( this.updateAdSlotTimer != null )
            {
                this.EndAction( this.updateAdSlotTimer );
            }
            this.updateAdSlotTimer = this.BeginAction( this.UpdateAdSlotTimer( nextDate ) );

            var crates       = GameManager.GetPlayerCrates();
            BaseBonusKit
              bonusKit;
            float rand = Random.value;
            // Random.value below 0.8 (about 80% of draws) yields a SimpleBonusKit; otherwise
            // GenerateKit(true) yields a MetalBonusKit.
            if (rand < 0.8f)
            {
                bonusKit = SimpleBonusKit.GenerateKit();
            }
            else
            {
                bonusKit = MetalBonusKit.GenerateKit( true );
            }

            // The kit is appended to the crate list for its type and saved, and its index there is
            // what ShowKitBoxWindow opens.
            crates[ bonusKit.KitType ].Add( bonusKit );
            GameManager.SetPlayerCrates( crates );
            
            GameManager.Current.HideSmallPreloader();
            
            GameManager.Current.BeginAction(
                GameManager.Current.ShowKitBoxWindow(
                    crates,
                    bonusKit.KitType,
                     crates[ bonusKit.KitType ].IndexOf( bonusKit )
                )
            );

            // Waits frame by frame while the kit box is shown. If kitLightAnim runs backward
            // (Speed < 0) while closeBonusKitBox is false, Speed is reset to 1 and the wait ends,
            // and the box is then hidden if still active.
            while( GameManager.Current.kitBoxCanvas.gameObject.activeSelf )
            {
                if ( GameManager.Current.kitLightAnim.Speed < 0.0f )
                {
                    if ( !GameManager.Current.closeBonusKitBox )
                    {
                        GameManager.Current.kitLightAnim.Speed = 1.0f;
                        break;
                    }
                }

                yield return null;
            }

            if ( GameManager.Current.kitBoxCanvas.gameObject.activeSelf )
            {
                GameManager.Current.HideKitBoxWindow();
            }
        }

        private IEnumerator updateAdSlotTimer;
        /// <summary>
        /// Remaining time is shown in the largest unit below a day, rounded by "f0": 45 s shows 45
        /// s, 30 min shows 30 m, 5 h shows 5 h. From a day upward, the text keeps its previous
        /// value.
        /// </summary>
        private
          IEnumerator
        UpdateAdSlotTimer( System.DateTime nextDate )
        {
            while ( true )
            {
                var nowDate = System.DateTime.UtcNow;

                if ( nextDate > nowDate)
                {
                    System.TimeSpan diff = nextDate - nowDate;
                    if ( diff.TotalMinutes < 1 )
                    {
                        this.watchAdSlot.timerField.SetText( diff.TotalSeconds.ToString( "f0" ) + "<sub>s</sub>" );
                    }
                    else if ( diff.TotalHours < 1 )
                    {
                        this.watchAdSlot.timerField.SetText( diff.TotalMinutes.ToString( "f0" ) + "<sub>m</sub>" );
                    }
                    else if ( diff.TotalDays < 1 )
                    {
                        this.watchAdSlot.timerField.SetText( diff.TotalHours.ToString( "f0" ) + "<sub>h</sub>" );
                    }

                    this.watchAdSlot.blockImage.gameObject.SetActive( true );
                    this.watchAdSlot.timerCircleBg.gameObject.SetActive( true );

                    Image image = this.watchAdSlot.timerCircleBg;
                    // The fill is the remaining minutes over 60, e.g. 15 minutes left gives 0.25,
                    // and it is applied to both the circle and its background.
                    float val = (float)( diff.TotalMinutes / 60f );
                    this.watchAdSlot.timerCircle.fillAmount = val;
                    image.fillAmount = val;
                }
                else
                {
                    // The flag is raised only if the lock was visible, so a slot that was already
                    // unlocked is not announced again.
                    if ( this.watchAdSlot.blockImage.gameObject.activeSelf )
                    {
                        hasNewOffers = true;
                    }

                    this.watchAdSlot.blockImage.gameObject.SetActive( false );
                    this.watchAdSlot.timerCircleBg.gameObject.SetActive( false );
                    break;
                }

                yield return null;
            }

            // One extra frame passes before the handle is cleared, and ad taps are still ignored
            // during it.
            yield return null;

            this.updateAdSlotTimer = null;
        }

        private
          void
        PrepareShareSlot( SocialShareSlot shareSlot )
        {
            // The last share time per platform uses the same encrypted binary format as the ad
            // timer; missing or bad data gives MinValue, so the slot counts as available.
            string lastShareTimestamp = PlayerPrefs.GetString( GameManager.Encrypt( "socialShaer_" + shareSlot.platform ), string.Empty );
            System.DateTime lastShareDate = System.DateTime.MinValue;
            if ( !string.IsNullOrEmpty( lastShareTimestamp ) )
            {
                try
                {
                    long binary = long.Parse( GameManager.Decrypt( lastShareTimestamp ) );
                    lastShareDate = System.DateTime.FromBinary( binary );
                }
                catch
                {
                    
                }
            }

            var nowDate = System.DateTime.UtcNow;
            // Needs a full day since the last share: 23 hours after sharing the slot stays hidden,
            // and at 24 hours it is shown.
            if ( ( nowDate - lastShareDate ).TotalDays >= 1 )
            {
                // Counts as new only if the slot was hidden before or the window has never been
                // opened.
                if ( !shareSlot.gameObject.activeSelf || !SocialWindow.wasOpened )
                {
                    hasNewOffers = true;
                }

                shareSlot.gameObject.SetActive(true);
            }
            else
            {
                shareSlot.gameObject.SetActive(false);
            }           
            
            shareSlot.button.onClick.RemoveAllListeners();
            shareSlot.button.onClick.AddListener(
                () =>
                {
                    // Remembers the pressed slot for the callback chain; pressing another slot
                    // replaces it.
                    this.currentWaitShareSlot = shareSlot;

                    GameManager.Current.ShowSmallPreloader();
                    SocialManager.Init( this.currentWaitShareSlot.platform, this.OnSocialInit );
                }
            );
        }

        private SocialShareSlot currentWaitShareSlot;
        private IEnumerator shareTimeout;

        /// <summary>
        /// Yields 10.0 to the runner, then drops the pending share by clearing the slot and hiding
        /// the preloader; a later successful OnSocialAuth then stops at its null-slot check.
        /// </summary>
        private
          IEnumerator
        ShareTimeout()
        {
            yield return 10.0f;

            this.currentWaitShareSlot    = null;
            this.shareTimeout             = null;
            GameManager.Current.HideSmallPreloader();
        }

        /// <summary>
        /// Failure hides the preloader. On success the share goes out directly if the platform is
        /// already authorised; otherwise Auth is requested and a fresh ShareTimeout replaces any
        /// earlier one.
        /// </summary>
        private
          void
        OnSocialInit( bool success )
        {
            if ( !success )
            {
                GameManager.Current.HideSmallPreloader();
                return;
            }

            if ( this.currentWaitShareSlot == null )
            {
                return;
            }

            if ( !SocialManager.IsAuth( this.currentWaitShareSlot.platform ) )
            {
                SocialManager.Auth( this.currentWaitShareSlot.platform, this.OnSocialAuth );
                if ( this.shareTimeout != null )
                {
                    this.EndAction( this.shareTimeout );
                }

                this.shareTimeout = this.BeginAction( this.ShareTimeout() );
            }
            else
            {
                SocialManager.Share(
                    this.currentWaitShareSlot.platform,
                    this.currentWaitShareSlot.shareImage,
                    Variables.GetTextVar( "main", this.currentWaitShareSlot.platform + "Post" ),
                    OnSocialShare
                );
            }
        }

        private
          void
        OnSocialAuth( bool success )
        {
            // The timeout is stopped first so it cannot clear the slot while Share is in progress.
            if ( this.shareTimeout != null )
            {
                this.EndAction( this.shareTimeout );
                this.shareTimeout = null;
            }
            
            if ( !success )
            {
                GameManager.Current.HideSmallPreloader();
                return;
            }
            if ( this.currentWaitShareSlot == null )
            {
                return;
            }
            
            SocialManager.Share(
                this.currentWaitShareSlot.platform,
                this.currentWaitShareSlot.shareImage,
                Variables.GetTextVar( "main", this.currentWaitShareSlot.platform + "Post" ),
                OnSocialShare
            );
        }

        private
          void
        OnSocialShare( bool success )
        {
            // The preloader is hidden whatever the result.
            GameManager.Current.HideSmallPreloader();
            
            if ( !success )
            {
                return;
            }

            if ( this.currentWaitShareSlot == null )
            {
                return;
            }

            // Recording the share time makes PrepareShareSlot hide this slot for a day; the slot's
            // spanners are added and the display of whichever scene is present is refreshed.
            PlayerPrefs.SetString( GameManager.Encrypt( "socialShaer_" + this.currentWaitShareSlot.platform ), GameManager.Encrypt( System.DateTime.UtcNow.ToBinary().ToString() ) );
            GameManager.ChangeSpannersAmount( this.currentWaitShareSlot.spanners );

            if ( MainSceneManager.Current != null )
            {
                MainSceneManager.Current.UpdateSpannersField();
            }
            else if ( GarageManager.Current != null )
            {
                GarageManager.Current.OnPlayerSpannersAdded( (ulong)this.currentWaitShareSlot.spanners );
            }

            this.currentWaitShareSlot.gameObject.SetActive( false );
        }
    }
}
