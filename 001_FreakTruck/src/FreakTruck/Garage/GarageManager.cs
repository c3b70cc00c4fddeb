/*
 * Runs the garage scene: it waits for the game manager, wires every UI button, and shows one
 * player car at a time on playerCarPoint, loading the car's saved skin, addons and availability
 * from GameManager. Browsing cars and the customize, colors and addons modes each run as a
 * coroutine kept in changeModeAction, so starting one ends any transition still running. The
 * colors and addons windows preview an item on the live car, then buy, install or uninstall it and
 * write the car's whole state back through GameManager.SetPlayerCarData. A shop window switches
 * among power-up upgrades, a spanner shop and crates, and every purchase redraws the money and
 * spanner fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Alnolix.Unity.Core;
using Alnolix.Utils;
using FreakTruck.Base;
using FreakTruck.MainScene;
using Alnolix.Unity.MonoUnityObject.UI;
using UnityEngine.UI;
using FreakTruck.UI;
using Alnolix.Unity.Sound;

namespace FreakTruck.Garage
{
    /// <summary>
    /// Scene singleton reached through Current. Every coroutine here goes through BeginAction, and
    /// the handle it returns is what EndAction later receives.
    /// </summary>
    public class GarageManager : BaseObject
    {
        /// <summary>
        /// Set in Awake; if more than one manager wakes, the last one wins.
        /// </summary>
        private static GarageManager current = null;
        public static GarageManager Current
        {
            get
            {
                return current;
            }
        }

        #region inspector

        [BeginGroup("Main")]
        public GameObject garageLamp;
        public Projector garageShadowProjector;
        public Transform garageChangeCarEffect;
        public Canvas garageCanvas;
        public RectTransform garageCanvasTransform;
        public EventSystem unityEventSystem;
        public Camera playerCamera;
        public Transform playerCameraTransform;
        public Transform playerCarPoint;
        /// <summary>
        /// Local pose of playerCameraTransform in customize mode: 16 units up, pitched 90 degrees
        /// to look straight down at the car.
        /// </summary>
        public Vector3 customizeCameraPosition = new Vector3(-0.3f, 16, 0f);
        public Vector3 customizeCameraEulers = new Vector3(90f, 0f, 0f);
        public GameObject moneyTextGroup;
        public FakeShadowedText moneyTextField;
        public GameObject spannerTextGroup;
        public FakeShadowedText spannerTextField;
        public GameObject carBlockImage;
        public FakeShadowedText carBlockName;
        public BaseGarageButton shopButton;
        public BaseGarageButton socialButton;
        public GameObject newOffersText;
        public GameObject hintWindow;
        public FakeShadowedText hintTextField;
        public BaseGarageButton closeHintButton;
        public BaseGarageButton exitButton;
        public MainSceneManager.MusicGroup garageMusic;

        [BeginGroup("Cars")]
        public BaseGarageButton prevCarButton;
        public BaseGarageButton nextCarButton;

        public GameObject availableCarPanel;
        public GameObject notAvailableCarPanel;
        public GameObject boughtCarPanel;

        public FakeShadowedText carNameField1;

        public FakeShadowedText moneyCarPriceField;
        public BaseGarageButton moneyCarBuyButton;

        public FakeShadowedText spannerCarPriceField;
        public BaseGarageButton spannerCarBuyButton;

        public BaseGarageButton notAvailableCarButton;

        public UIWindow carLockedWindow;
        public FakeShadowedText carLockedStarsField;
        public BaseGarageButton carLockedCloseButton;

        public StatsPanel carStatsPanel;

        [BeginGroup("Shop")]
        public ShopWindow shopWindow;
        public FakeShadowedText shopNameField;
        public RectTransform[] shopPanels;
        public BaseGarageButton shopPrevButton;
        public BaseGarageButton shopNextButton;
        public FakeShadowedText shopMoneyTextField;
        public FakeShadowedText shopSpannerTextField;
        public BaseGarageButton closeShopButton;

        [BeginGroup("PowerUps")]
        public ScrollRect powerUpsScroll;
        public RectTransform powerUpsContainer;
        public PowerUpSlot powerUpsSlotPrefab;

        [BeginGroup("Crates")]
        public ScrollRect cratesScroll;
        public CratesSubScroll cratesOpenSubScroll;
        public RectTransform cratesOpenContainer;
        public BonusKitOpenSlot cratesOpenSlotPrefab;
        public RectTransform cratesBuyContainer;
        public BonusKitBuySlot[] cratesBuySlots;

        [BeginGroup("Customize")]
        public BaseGarageButton customizeButton;
        public GameObject customizeAlertSign;
        public BaseGarageButton closeCustomizeButton;
        public GameObject customizePanel;
        public RectTransform customizeAddonIconsCont;
        public AddonPanelIcon customizeAddonIconPrefab;
        /// <summary>
        /// Copied into customizeCameraPointsDict in PrepareScene. SetAddonsWindowActive indexes
        /// that dictionary by the clicked position, so every position that can have a customize
        /// icon needs an entry. Two entries with the same position make the Add throw, which stops
        /// the rest of setup.
        /// </summary>
        public List<GarageCameraPoint> customizeCameraPoints;
        internal Dictionary<BaseAddon.AddonPositions, GarageCameraPoint> customizeCameraPointsDict = new Dictionary<BaseAddon.AddonPositions, GarageCameraPoint>();
        public UIWindow itemProgressWindow;
        public Image itemProgressIcon;
        public RectTransform itemProgressFill;
        public FakeShadowedText itemProgressNameField;
        public FakeShadowedText itemProgressField;
        public BaseGarageButton itemProgressClose;
        public UIWindow itemStarsWindow;
        public FakeShadowedText itemStarsField;
        public BaseGarageButton itemStarsClose;

        [BeginGroup("CarColors")]
        public BaseGarageButton openColorsButton;
        public GameObject openColorsAlertSign;
        public BaseGarageButton closeColorsButton;

        public GameObject carColorWindow;
        public ScrollRect carColorScroll;
        public RectTransform carColorContainer;
        public AddonPanelIcon carColorIconPrefab;

        public GameObject buyColorWindow;

        public GameObject colorAvailablePanel;
        public FakeShadowedText colorAvailableName;

        public GameObject colorEnoughStarsPanel;
        public FakeShadowedText colorEnoughStarsName;
        public FakeShadowedText colorEnoughStarsField;

        public GameObject colorEnoughPartsPanel;
        public FakeShadowedText colorEnoughPartsName;
        public FakeShadowedText colorEnoughPartsField;
        public RectTransform colorEnoughPartsFill;

        public FakeShadowedText colorMoneyPriceField;
        public FakeShadowedText colorSpannerPriceField;

        public BaseGarageButton colorBuyBackButton;
        public BaseGarageButton colorBuyButton;
        public BaseGarageButton colorLockedButton;
        public BaseGarageButton colorInstallButton;

        [BeginGroup("CarAddons")]
        public BaseGarageButton closeAddonsButton;

        public GameObject carAddonWindow;
        public FakeShadowedText carAddonTypeField;
        public ScrollRect carAddonScroll;
        public RectTransform carAddonContainer;
        public AddonPanelIcon carAddonIconPrefab;

        public GameObject buyAddonWindow;

        public GameObject addonEnoughStarsPanel;
        public FakeShadowedText addonEnoughStarsName;
        public FakeShadowedText addonEnoughStarsField;

        public GameObject addonEnoughPartsPanel;
        public FakeShadowedText addonEnoughPartsName;
        public FakeShadowedText addonEnoughPartsField;
        public RectTransform addonEnoughPartsFill;

        public GameObject addonAvailablePanel;
        public GameObject addonBoughtPanel;

        public FakeShadowedText addonMoneyPriceField;
        public FakeShadowedText addonSpannerPriceField;

        public FakeShadowedText addonNameField2;
        public FakeShadowedText addonInfoField2;

        public FakeShadowedText addonNameField3;
        public FakeShadowedText addonInfoField3;

        public BaseGarageButton addonBuyBackButton;
        public BaseGarageButton addonBuyButton;
        public BaseGarageButton addonLockedButton;
        public BaseGarageButton addonInstallButton;
        public BaseGarageButton addonUninstallButton;

        [BeginGroup("Statistic")]
        public BaseGarageButton statisticOpenButton;
        public StatisticPanel statisticPanel;
        public FakeShadowedText statisticLevelField;
        public RectTransform statisticLevelFill;
        public BaseGarageButton statisticLeadButton;
        public BaseGarageButton statisticAchieveButton;
        public BaseGarageButton statisticCloseButton;

        [BeginGroup("Sounds")]
        public AudioClip changeCarSound;
        public AudioClip changeSkinSound;
        public AudioClip changeAddonSound;
        public AudioClip changeShopScreen;
        public AudioClip buyPowerUpSound;

        #endregion inspector

        /// <summary>
        /// Fixes the shadow distance at 10 units while in the garage; called once during scene
        /// preparation.
        /// </summary>
        internal void UpdateQuality()
        {
            QualitySettings.shadowDistance = 10f;
        }

        /// <summary>
        /// Loaded when the power-ups panel opens and unloaded when it closes; null before the first
        /// opening.
        /// </summary>
        internal BonusManager bonusManager;
        /// <summary>
        /// Loaded once in PrepareScene. Its skillsDict supplies skill icons for buttons, and it is
        /// passed to PlayerSkills.GetInstance in DrawCarParams.
        /// </summary>
        internal PlayerSkills playerSkills;

        /// <summary>
        /// Camera pose captured in PrepareScene, before any mode change, and eased back to when
        /// customize mode or the colors window closes.
        /// </summary>
        internal Vector3 defaultCameraPosition;
        internal Vector3 defaultCameraEulers;

        /// <summary>
        /// selectedCarID is set by InitGarageCar, by SetAvailableCar for a bought car and by a
        /// purchase; showingCarID is the car on the stand, which may be locked or not bought.
        /// </summary>
        internal string selectedCarID;
        internal string showingCarID;
        internal GameManager.PlayerCarItem playerCarItem;
        /// <summary>
        /// Raw flags from GameManager for the shown car; LoadCar still treats the default car as
        /// available and bought when these are false.
        /// </summary>
        internal bool isCarItemAvailable;
        internal bool isCarItemBought;
        internal string playerSkinID;
        internal PlayerVehicle player;
        /// <summary>
        /// Index of the shown car in GameManager.Current.playerCars, set at the end of LoadCar and
        /// used for wrap-around browsing.
        /// </summary>
        internal int playerCarNumder;

        /// <summary>
        /// Refreshed in InitGarageCar; only its keys are checked, to decide whether the shown car
        /// can be bought.
        /// </summary>
        internal Dictionary<string, string> availableCars = new Dictionary<string, string>();

        /// <summary>
        /// Per-car collections. LoadCar replaces them with fresh instances when a car is swapped
        /// out, and the colors and addons windows reload the bought lists each time they open.
        /// </summary>
        internal List<BaseSkin> boughtSkins = new List<BaseSkin>();
        internal HashSet<string> availableSkins = new HashSet<string>();

        internal List<BaseAddon> boughtAddons = new List<BaseAddon>();
        internal Dictionary<BaseAddon.AddonPositions, BaseAddon> playerAddons = new Dictionary<BaseAddon.AddonPositions, BaseAddon>();
        /// <summary>
        /// Collected part counts by item name; a name with no key counts as zero parts.
        /// </summary>
        internal Dictionary<string, int> addonsParts = new Dictionary<string, int>();
        internal HashSet<string> availableAddons = new HashSet<string>();

        /// <summary>
        /// Item names that carry an alert sign. Viewing an item in its buy window removes the name
        /// and saves the reduced set; names starting with "skin" are treated as colors.
        /// </summary>
        internal Dictionary<string, int> changedAddons = new Dictionary<string, int>();

        /// <summary>
        /// Handle of the running mode coroutine (car change, customize, colors or addons). Each
        /// starter ends the previous one first, and the customize, colors and addons coroutines set
        /// it back to null when they finish.
        /// </summary>
        internal IEnumerator changeModeAction;

        /// <summary>
        /// Captured in PrepareScene: shadowScale is the stand's world scale, used to size the
        /// garage shadow from the car's own projector; carPointScale is the local size the stand
        /// grows back to after a car change.
        /// </summary>
        private Vector3 shadowScale;
        private Vector3 carPointScale;

        /// <summary>
        /// Lines made by CreateCarParam; DrawCarParams destroys them before drawing a new set.
        /// </summary>
        private List<GameObject> createdCarParams = new List<GameObject>();

        public Transform carsParamsContainer;
        public Transform addonParamsContainer;
        public CarParamLine addonParamPlusPrefab;
        public CarParamLine addonParamMinusPrefab;
        public CarParamLine addonParamSecretPrefab;
        internal List<BaseAddon> exclusiveAddons = new List<BaseAddon>();

        public BaseGarageButton openCarStatsButton;

        /// <summary>
        /// Returns the world point an addon icon should sit over; one is captured per icon so
        /// OnUpdate can follow a moving container every frame.
        /// </summary>
        private delegate Vector3 GetAddonContainerPos();

        /// <summary>
        /// Index of the shop panel shown: 0 power-ups, 1 spanners, 2 crates, matching the cases in
        /// SetShopPanelActive.
        /// </summary>
        internal int shopPanelNumber;
        /// <summary>
        /// Panel currently on screen and the source of the slide in SwitchPanel; null makes the
        /// next panel appear directly with no slide.
        /// </summary>
        private RectTransform lastShopPanel;
        /// <summary>
        /// Created on the first visit to the spanners panel and reused afterwards.
        /// </summary>
        private SpannersShop spannersShop;

        private bool isCustomizeModeActive;
        /// <summary>
        /// Customize icons mapped to their position getters. OnUpdate moves every key each frame,
        /// and since the keys are the icons' own RectTransforms, destroying them removes every
        /// icon.
        /// </summary>
        private Dictionary<RectTransform, GetAddonContainerPos> addonIconsTransforms = new Dictionary<RectTransform, GetAddonContainerPos>();
        /// <summary>
        /// The same icons, iterated by RedrawCustomizeModeAddons; cleared together with
        /// addonIconsTransforms.
        /// </summary>
        private Dictionary<AddonPanelIcon, Transform> addonIcons = new Dictionary<AddonPanelIcon, Transform>();

        /// <summary>
        /// Full width of the parts fill bar, cached the first time a skin's parts panel is drawn; x
        /// equal to 0 means not cached yet.
        /// </summary>
        private Vector2 colorEnoughPartsFillSize;
        /// <summary>
        /// equippedColorButton carries the completed mark for the installed skin;
        /// selectedColorButton is the button last clicked.
        /// </summary>
        internal AddonPanelIcon equippedColorButton;
        internal AddonPanelIcon selectedColorButton;
        /// <summary>
        /// selectedSkin is the skin being previewed; lastSkin is the installed skin that
        /// HideBuyColorWindow puts back.
        /// </summary>
        internal BaseSkin selectedSkin;
        internal BaseSkin lastSkin;

        /// <summary>
        /// Set by clicking a customize icon; the addons window, previews, installs and uninstalls
        /// all act on this position.
        /// </summary>
        internal BaseAddon.AddonPositions customizeAddonPosition;
        /// <summary>
        /// Full width of itemProgressFill, read in PrepareScene before any resize shrinks it.
        /// </summary>
        private Vector2 progressFillSize;
        internal AddonPanelIcon equippedAddonButton;
        internal AddonPanelIcon selectedAddonButton;
        internal BaseAddon selectedAddon;
        private Vector2 addonEnoughPartsFillSize;

        internal int sceneMusicsTracksNum;
        internal int sceneMusicsNum;
        internal GameSound currentMusic;
        private IEnumerator musicAction;

        /// <summary>
        /// Publishes Current and releases assets left unreferenced by the previous scene.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            current = this;

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Setup runs as a coroutine because it must wait for GameManager and the localized images.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            BeginAction(PrepareScene());
        }

        /// <summary>
        /// Order matters: the two waits come first because everything after reads GameManager
        /// state, and prefab templates are hidden and moved out of their containers before any code
        /// empties those containers. The car is loaded as a separate action, so button wiring
        /// carries on while it loads.
        /// </summary>
        private IEnumerator PrepareScene()
        {
            yield return GameManager.Current.WaitInitiation();
            yield return LocalizedImage.WaitLocalizedImages();

            UpdateQuality();

            Resources.UnloadUnusedAssets();

            // Started before the rest of setup and kept in musicAction.
            musicAction = BeginAction(StartPlayMusic());

            GameManager.Current.socialWindow.InitSocialWindow();

            newOffersText.SetActive(SocialWindow.HasNewOffers);

            // A duplicate addonPosition makes Add throw here and stops the remaining setup.
            foreach(GarageCameraPoint garageCameraPoint in customizeCameraPoints)
            {
                customizeCameraPointsDict.Add(garageCameraPoint.addonPosition, garageCameraPoint);
            }

            // Templates are hidden so only their active clones appear on screen.
            powerUpsSlotPrefab.gameObject.SetActive(false);
            customizePanel.SetActive(false);

            carColorWindow.gameObject.SetActive(false);
            carColorIconPrefab.gameObject.SetActive(false);
            customizeAddonIconPrefab.gameObject.SetActive(false);

            // Reparented to this object so the loop that destroys every child of carColorContainer
            // cannot destroy the template with it.
            carColorIconPrefab.SelfTransform.SetParent(SelfTransform);

            carsParamsContainer.gameObject.SetActive(false);

            // Read before any ChangeCar shrink, so both hold the stand's full size.
            shadowScale = playerCarPoint.lossyScale;
            carPointScale = playerCarPoint.localScale;

            playerSkills = PlayerSkills.LoadPlayerSkills();

            // The first car shown is the player's current car.
            BeginAction(InitGarageCar(GameManager.PlayerCarID));

            // Detaching the three line templates to the scene root keeps them out of every
            // container this class empties child by child.
            addonParamPlusPrefab.gameObject.SetActive(false);
            addonParamPlusPrefab.SelfTransform.SetParent(null);

            addonParamMinusPrefab.gameObject.SetActive(false);
            addonParamMinusPrefab.SelfTransform.SetParent(null);

            addonParamSecretPrefab.gameObject.SetActive(false);
            addonParamSecretPrefab.SelfTransform.SetParent(null);

            // Captured before customize mode ever moves the camera.
            defaultCameraPosition = playerCameraTransform.localPosition;
            defaultCameraEulers = playerCameraTransform.localEulerAngles;

            // Read while the fill still has its full width; TryBuyColor and TryBuyAddon scale from
            // it.
            progressFillSize = itemProgressFill.sizeDelta;
            itemProgressClose.button.onClick.AddListener(itemProgressWindow.CloseWindow);
            itemStarsClose.button.onClick.AddListener(itemStarsWindow.CloseWindow);

            RedrawMoneyFields();
            RedrawSpannerFields();

            moneyTextGroup.SetActive(true);
            spannerTextGroup.SetActive(true);

            // The hint window is a plain GameObject and closes by deactivation.
            closeHintButton.button.onClick.AddListener(() => hintWindow.SetActive(false));

            prevCarButton.button.onClick.AddListener(LoadPrevCar);
            nextCarButton.button.onClick.AddListener(LoadNextCar);

            moneyCarBuyButton.button.onClick.AddListener(TryBuyCarForMoney);
            spannerCarBuyButton.button.onClick.AddListener(TryBuyCarForSpanners);

            notAvailableCarButton.button.onClick.AddListener(ShowCarOpenCondition);
            carLockedCloseButton.button.onClick.AddListener(() => carLockedWindow.CloseWindow());

            // The same toggle serves both the open and close buttons, as do the customize and
            // colors pairs below.
            shopButton.button.onClick.AddListener(SetShopWindowActive);
            shopPrevButton.button.onClick.AddListener(PrevShopPanelActive);
            shopNextButton.button.onClick.AddListener(NextShopPanelActive);
            closeShopButton.button.onClick.AddListener(SetShopWindowActive);

            socialButton.button.onClick.AddListener(GameManager.Current.socialWindow.OpenWindow);

            customizeButton.button.onClick.AddListener(SetCustomizeModeActive);
            closeCustomizeButton.button.onClick.AddListener(SetCustomizeModeActive);

            openColorsButton.button.onClick.AddListener(SetColorsWindowActive);
            closeColorsButton.button.onClick.AddListener(SetColorsWindowActive);

            // The addons window has no open button here; customize icons open it through
            // InitAddonCustomizeIcon.
            closeAddonsButton.button.onClick.AddListener(SetAddonsWindowActive);

            colorBuyBackButton.button.onClick.AddListener(HideBuyColorWindow);
            addonBuyBackButton.button.onClick.AddListener(HideBuyAddonWindow);

            statisticOpenButton.button.onClick.AddListener(() => statisticPanel.OpenWindow());
            statisticLeadButton.button.onClick.AddListener(() => GameManager.Current.BeginAction(GameManager.Current.ShowLeaderboard()));
            statisticAchieveButton.button.onClick.AddListener(() => GameManager.Current.BeginAction(GameManager.Current.ShowAchievements()));
            statisticCloseButton.button.onClick.AddListener(() => statisticPanel.CloseWindow());

            openCarStatsButton.button.onClick.AddListener(() => carStatsPanel.OpenWindow());

            exitButton.button.onClick.AddListener(Exit);
        }

        /// <summary>
        /// Reloads availability and shows the car whose ID is carId, if playerCars holds one; if
        /// none matches, no car is loaded and the preloader is only shown and hidden.
        /// </summary>
        private IEnumerator InitGarageCar(string carId)
        {
            GameManager.Current.ShowSmallPreloader();

            GameManager.GetAvailableCars(out availableCars);
            // Set before the car loads; SetAvailableCar sets it again if the car turns out to be
            // bought.
            selectedCarID = carId;

            foreach (GameManager.PlayerCarItem carItem in GameManager.Current.playerCars)
            {
                if (carItem.carId == selectedCarID)
                {
                    yield return LoadCar(carItem);

                    // Garage shadow size is the car projector's size times the stand's world x
                    // scale, e.g. size 2 and scale 1.5 give 3.
                    garageShadowProjector.orthographicSize = player.blobShadowProjector.orthographicSize * shadowScale.x;
                    garageShadowProjector.aspectRatio = player.blobShadowProjector.aspectRatio;

                    break;
                }
            }
            GameManager.Current.HideSmallPreloader();
        }

        /// <summary>
        /// Keeps each customize icon over its addon container while the car animates; outside
        /// customize mode the dictionary is empty and nothing happens.
        /// </summary>
        public override void OnUpdate()
        {
            foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
            {
                Vector2 screenPosition = WorldToCanvasPosition(garageCanvasTransform, playerCamera, pair.Value.Invoke());
                pair.Key.anchoredPosition = screenPosition;
            }
        }

        /// <summary>
        /// Wraps from the first car to the last, e.g. with 4 cars index 0 goes to 3.
        /// </summary>
        private void LoadPrevCar()
        {
            if (playerCarNumder > 0)
            {
                LoadCar(playerCarNumder - 1);
            }
            else
            {
                LoadCar(GameManager.Current.playerCars.Length - 1);
            }
        }

        /// <summary>
        /// Wraps from the last car to the first, e.g. with 4 cars index 3 goes to 0.
        /// </summary>
        private void LoadNextCar()
        {
            if (playerCarNumder < GameManager.Current.playerCars.Length - 1)
            {
                LoadCar(playerCarNumder + 1);
            }
            else
            {
                LoadCar(0);
            }
        }

        /// <summary>
        /// Ending the running mode coroutine first keeps two transitions from scaling the stand or
        /// moving the camera at the same time.
        /// </summary>
        private void LoadCar(int carNumber)
        {
            if (changeModeAction != null)
            {
                EndAction(changeModeAction);
                changeModeAction = null;
            }
            changeModeAction = BeginAction(ChangeCar(GameManager.Current.playerCars[carNumber]));
        }

        /// <summary>
        /// Shrinks the stand and the garage shadow to zero over about a quarter second (timer gains
        /// 4 × deltaTime per frame), swaps the car, then grows both back over another quarter
        /// second. The grow target is carPointScale rather than the scale at the start, so a change
        /// that interrupts another one still ends at full size.
        /// </summary>
        private IEnumerator ChangeCar(GameManager.PlayerCarItem carItem)
        {
            GameManager.Current.ShowSmallPreloader();

            float shadowSize = garageShadowProjector.orthographicSize;

            Vector3 playerCarScale = carPointScale;

            Vector3 startScale = playerCarPoint.localScale;
            Vector3 endScale = Vector3.zero;
            float timer = 0f;

            while (timer < 1f)
            {
                yield return null;

                timer += Time.deltaTime * 4f;

                // Vector3.Lerp clamps its t, so a last frame with timer above 1 still lands
                // exactly on endScale.
                playerCarPoint.localScale = Vector3.Lerp(startScale, endScale, timer);
                garageShadowProjector.orthographicSize = (1f - timer) * shadowSize;
            }

            yield return LoadCar(carItem);

            GameManager.Current.PlayUISoundEffect(changeCarSound);

            // The shadow target is taken from the newly loaded car before the grow phase starts.
            garageShadowProjector.aspectRatio = player.blobShadowProjector.aspectRatio;
            shadowSize = player.blobShadowProjector.orthographicSize * shadowScale.x;

            startScale = Vector3.zero;
            endScale = playerCarScale;
            timer = 0f;

            while (timer < 1f)
            {
                yield return null;

                timer += Time.deltaTime * 4f;

                playerCarPoint.localScale = Vector3.Lerp(startScale, endScale, timer);

                // On the last frame timer may pass 1, so the shadow is set to the exact target
                // instead.
                if (timer < 1f)
                {
                    garageShadowProjector.orthographicSize = timer * shadowSize;
                }
                else
                {
                    garageShadowProjector.orthographicSize = shadowSize;
                }
            }

            GameManager.Current.HideSmallPreloader();
        }

        /// <summary>
        /// Loads the prefab, the saved data and the skin for carItem one after another, then
        /// instantiates the car under playerCarPoint and applies skin and addons. It yields, so
        /// callers that read the car's data must wait for it to finish.
        /// </summary>
        private IEnumerator LoadCar(GameManager.PlayerCarItem carItem)
        {
            // Replacing the collections drops everything that belonged to the previous car before
            // the new car's data is read.
            if (player != null)
            {
                Destroy(player.gameObject);
                player = null;

                boughtSkins = new List<BaseSkin>();
                playerAddons = new Dictionary<BaseAddon.AddonPositions, BaseAddon>();
                boughtAddons = new List<BaseAddon>();
                availableAddons = new HashSet<string>();
                changedAddons = new Dictionary<string, int>();
            }

            showingCarID = carItem.carId;
            playerCarItem = carItem;

            PlayerVehicle playerPrefab = null;

            // The loader reports the ID it actually loaded, and showingCarID takes that value, so
            // every read below uses the loaded car's ID.
            yield return GameManager.LoadPlayerCar(showingCarID, delegate (string loadedPlayerId, PlayerVehicle loadedPlayerPrefab)
            {
                playerPrefab = loadedPlayerPrefab;
                showingCarID = loadedPlayerId;
            });

            isCarItemAvailable = availableCars.ContainsKey(showingCarID);
            GameManager.GetChangedAddons(showingCarID, out changedAddons);
            // The customize button shows an alert whenever this car has any flagged item.
            customizeAlertSign.SetActive(changedAddons.Count > 0);

            GameManager.GetPlayerCarData(showingCarID, out isCarItemBought, out playerSkinID);
            GameManager.GetAvailableAddonsIDs(showingCarID, out availableAddons);

            // GetSelectedAddons fills the dictionary it is given, so it receives a fresh instance
            // here.
            playerAddons = new Dictionary<BaseAddon.AddonPositions, BaseAddon>();
            yield return GameManager.GetSelectedAddons(showingCarID, playerAddons);

            GameManager.GetAddonsParts(showingCarID, out addonsParts);

            BaseSkin skin = null;
            yield return GameManager.LoadPlayerSkin(showingCarID, playerSkinID, delegate (BaseSkin loadedSkin)
            {
                skin = loadedSkin;
            });

            // The default car counts as available and bought even without saved data.
            SetAvailableCar(isCarItemAvailable || showingCarID == GameManager.DefaultPlayerCarID, isCarItemBought || showingCarID == GameManager.DefaultPlayerCarID, carItem, playerPrefab);

            player = Instantiate(playerPrefab, playerCarPoint);
            player.name = playerPrefab.name;
            player.SetSkin(skin);
            lastSkin = skin;

            // Each saved position is cleared before its addon is set, replacing whatever the
            // prefab carried there.
            foreach (var pair in playerAddons)
            {
                player.DeleteAddon(pair.Key);
                player.SetAddon(pair.Key, pair.Value);
            }

            // A car with no wheels addon gets its default wheel from Resources, placed at
            // FrontRight.
            if (player.wheelsAddon == null && !string.IsNullOrEmpty(player.defWheelAddonID))
            {
                player.SetAddon(
                    BaseAddon.AddonPositions.FrontRight,
                    Resources.Load<BaseAddon>("FreakTruck/PlayerCars/" + showingCarID + "/addons/" + player.defWheelAddonID));
            }

            player.SelfTransform.localPosition = Vector3.zero;
            player.SelfTransform.localEulerAngles = Vector3.zero;

            // The car's smoke and its own shadow projector are switched off; the garage projector
            // draws the shadow instead.
            player.simpleSmoke.gameObject.SetActive(false);
            player.startSmoke.gameObject.SetActive(false);
            player.blobShadowProjector.enabled = false;

            player.OnStartGarageAnim(null);

            // IndexOf gives -1 if carItem is not an element of playerCars.
            playerCarNumder = Array.IndexOf(GameManager.Current.playerCars, carItem);
            DrawCarParams();
        }

        /// <summary>
        /// Shows one of three panels. A bought car becomes the player's car through
        /// GameManager.PlayerCarID and enables customize; a car not yet bought shows both prices,
        /// disables customize, and shows the block image only when it is also unavailable.
        /// </summary>
        public void SetAvailableCar(bool available, bool bought, GameManager.PlayerCarItem carItem, PlayerVehicle playerCar)
        {
            if (bought)
            {
                boughtCarPanel.SetActive(true);
                availableCarPanel.SetActive(false);
                notAvailableCarPanel.SetActive(false);

                carNameField1.SetText(playerCar.carName);

                selectedCarID = carItem.carId;
                GameManager.PlayerCarID = selectedCarID;

                customizeButton.button.interactable = true;

                carBlockImage.SetActive(false);
            }
            else
            {
                boughtCarPanel.SetActive(false);
                notAvailableCarPanel.SetActive(!available);
                availableCarPanel.SetActive(available);

                moneyCarPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)playerCar.moneyPrice, "$"));
                spannerCarPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)playerCar.spannerPrice, string.Empty));

                // After a forced mesh update the first shadow text is resized to its preferred
                // width, so its rect fits the new price string.
                TMPro.TMP_Text text = spannerCarPriceField.shadowTexts[0];
                text.ForceMeshUpdate();
                Vector2 size = text.rectTransform.sizeDelta;
                size.x = text.preferredWidth;
                text.rectTransform.sizeDelta = size;

                customizeButton.button.interactable = false;

                carBlockName.SetText(playerCar.carName);
                carBlockImage.SetActive(!available);
            }
        }

        /// <summary>
        /// Compares as ulong and charges by passing a negative amount to ChangeMoneyAmount. Without
        /// enough money the player is sent to the crates panel instead. On success the car is saved
        /// with the default skin and no addons, keeping availableAddons and addonsParts, and the
        /// purchase is counted in the statistics.
        /// </summary>
        public void TryBuyCarForMoney()
        {
            if (GameManager.PlayerMoney < (ulong)player.moneyPrice)
            {
                BeginAction(FromBuyToCrates());
                return;
            }

            GameManager.Current.PlayUISoundEffect(GameManager.Current.buyComplete);

            GameManager.ChangeMoneyAmount(-player.moneyPrice);
            RedrawMoneyFields();

            selectedCarID = showingCarID;

            SetAvailableCar(true, true, playerCarItem, player);

            GameManager.SetPlayerCarData(selectedCarID, GameManager.DefaultPlayerSkinID, new Dictionary<BaseAddon.AddonPositions, BaseAddon>(), new List<BaseAddon>(), new List<BaseSkin>(), availableAddons, addonsParts);

            GameStatistic.BoughtCars++;
            GameStatistic.WriteChanges();

            RedrawMoneyFields();
        }

        /// <summary>
        /// Same as the money purchase but paid in spanners; without enough spanners the spanner
        /// shop opens instead of the crates panel.
        /// </summary>
        public void TryBuyCarForSpanners()
        {
            if (GameManager.PlayerSpanners < (ulong)player.spannerPrice)
            {
                GameManager.Current.ShowSpannersShop();
                return;
            }

            GameManager.Current.PlayUISoundEffect(GameManager.Current.buyComplete);

            GameManager.ChangeSpannersAmount(-player.spannerPrice);
            RedrawSpannerFields();

            selectedCarID = showingCarID;

            SetAvailableCar(true, true, playerCarItem, player);

            GameManager.SetPlayerCarData(selectedCarID, GameManager.DefaultPlayerSkinID, new Dictionary<BaseAddon.AddonPositions, BaseAddon>(), new List<BaseAddon>(), new List<BaseSkin>(), availableAddons, addonsParts);

            GameStatistic.BoughtCars++;
            GameStatistic.WriteChanges();
        }

        /// <summary>
        /// Opens the locked-car window with the number of stars the shown car needs.
        /// </summary>
        public void ShowCarOpenCondition()
        {
            carLockedWindow.OpenWindow();

            carLockedStarsField.SetText(GameManager.Current.GetCarFromID(showingCarID).starsForOpen.ToString());
        }

        /// <summary>
        /// Rebuilds the durability, regeneration and utility lines. Starting from the car's base
        /// values, each installed addon at an active location applies its multiplier and then its
        /// flat bonus, in turn. Example: health 100 and one addon with healthMultiply 1.2 and
        /// addedHealth 10 give 100 × 1.2 + 10 = 130; a second addon would multiply that 130.
        /// </summary>
        public void DrawCarParams()
        {
            foreach (GameObject carParam in createdCarParams)
            {
                Destroy(carParam);
            }
            createdCarParams.Clear();

            // The instance returned here is destroyed once the totals are computed.
            PlayerSkills skills = PlayerSkills.GetInstance(Current.playerSkills);
            Dictionary<string, CarParamLine.CarParam> carParams = CarParamLine.GetCarParams(player);

            float healthFromCar = player.vehicleHealth;
            float healthFromAddon = healthFromCar;

            float regenFromCar = player.baseRegeneration;
            float regenFromAddon = regenFromCar;

            float utilityCharge = player.baseSkillCharge;
            float utilityChargeFromAddon = utilityCharge;

            float utilityChargeMultiply = 1f;
            SkillType? openSkill = null;

            // Holds only the skills changed by non-forAll options so far.
            Dictionary<SkillType, BaseSkill> skillsDict = new Dictionary<SkillType, BaseSkill>();
            Dictionary<string, CarParamLine.CarParam> carAddonParams = new Dictionary<string, CarParamLine.CarParam>();

            // Only locations whose container is active and that hold a saved addon are counted.
            foreach (var addonLoc in player.addonLocations)
            {
                if (addonLoc.container.gameObject.activeSelf && Current.playerAddons.TryGetValue(addonLoc.positionType, out var playerAddon))
                {
                    CarParamLine.GetAddonParams(new Dictionary<string, CarParamLine.CarParam>(), playerAddon, carParams);

                    CarParamLine.GetAddonParams(carAddonParams, playerAddon, carParams);

                    regenFromAddon *= playerAddon.regenerationMultiply;
                    healthFromAddon *= playerAddon.healthMultiply;
                    healthFromAddon += playerAddon.addedHealth;
                    regenFromAddon += playerAddon.addedRegeneration;

                    // forAll options change the shared utility charge and its multiplier; other
                    // options change the charge values of one skill.
                    foreach (BaseAddon.Skillptions skillptions in playerAddon.addedSkills)
                    {
                        // The first time a skill type appears it is taken from skills.skillsDict;
                        // later options for that type keep modifying the same object.
                        if (!skillsDict.TryGetValue(skillptions.skillType, out BaseSkill skill))
                        {
                            skill = skills.skillsDict[skillptions.skillType];
                        }

                        if (skillptions.forAll)
                        {
                            utilityChargeMultiply *= skillptions.chargeMultiply;
                            utilityChargeFromAddon += skillptions.addedCount;
                        }
                        else
                        {
                            skill.chargeMult *= skillptions.chargeMultiply;
                            skill.chargeBonus += skillptions.addedCount;

                            if (!skillsDict.ContainsKey(skillptions.skillType))
                            {
                                skillsDict.Add(skillptions.skillType, skill);
                            }
                        }

                        // An opening option adds addedFullCharge full charges measured in that
                        // skill's oneCharge, e.g. 2 × 25 = 50. openSkill ends up holding the last
                        // opened skill type met.
                        if (skillptions.openSkill)
                        {
                            if (skillptions.forAll)
                            {
                                utilityChargeFromAddon += skillptions.addedFullCharge * skill.oneCharge;
                            }
                            else
                            {
                                skill.chargeBonus += skillptions.addedFullCharge * skill.oneCharge;

                                if (!skillsDict.ContainsKey(skillptions.skillType))
                                {
                                    skillsDict.Add(skillptions.skillType, skill);
                                }
                            }

                            openSkill = skillptions.skillType;
                        }
                    }
                }
            }

            // Destroys the instance from GetInstance now that the totals are done.
            Destroy(skills);

            // carParams must hold the keys "dur", "regen" and "util" for this car, or the indexer
            // throws.
            CreateCarParam(carParams["dur"], healthFromAddon).SetCarParam(Variables.GetTextVar("main", "dur1"), carParams["dur"], healthFromAddon);

            CreateCarParam(carParams["regen"], regenFromAddon).SetCarParam(Variables.GetTextVar("main", "regen1"), carParams["regen"], regenFromAddon);

            // StatsPanel.GetAddedUtility combines the shared charge, its multiplier, the per-skill
            // changes and the opened skill into the value shown.
            float utilityMaxCharge = StatsPanel.GetAddedUtility(utilityChargeFromAddon, utilityChargeMultiply, skillsDict, openSkill);

            CreateCarParam(carParams["util"], utilityMaxCharge).SetCarParam(Variables.GetTextVar("main", "util1"), carParams["util"], utilityMaxCharge);

            carsParamsContainer.gameObject.SetActive(true);

        }

        /// <summary>
        /// Picks the line prefab: secret first; a multiplier gives minus when the final value is
        /// below the car's own value; a NaN addon value gives minus; otherwise minus below the car
        /// value and plus at or above it. Example: ValueFromCar 100 with actualValue 130 gives
        /// plus, with 90 gives minus. The line is recorded so the next DrawCarParams destroys it.
        /// </summary>
        private CarParamLine CreateCarParam(CarParamLine.CarParam carParam, float actualValue)
        {
            CarParamLine carParamObject;

            if (carParam.IsSecret)
            {
                carParamObject = Instantiate(addonParamSecretPrefab, carsParamsContainer);
            }
            else if (carParam.IsMultiplier)
            {
                if (actualValue < carParam.ValueFromCar)
                {
                    carParamObject = Instantiate(addonParamMinusPrefab, carsParamsContainer);
                }
                else
                {
                    carParamObject = Instantiate(addonParamPlusPrefab, carsParamsContainer);
                }
            }
            else if (float.IsNaN(carParam.ValueFromAddon))
            {
                carParamObject = Instantiate(addonParamMinusPrefab, carsParamsContainer);
            }
            else if (actualValue < carParam.ValueFromCar)
            {
                carParamObject = Instantiate(addonParamMinusPrefab, carsParamsContainer);
            }
            else
            {
                carParamObject = Instantiate(addonParamPlusPrefab, carsParamsContainer);
            }
            carParamObject.SelfTransform.localScale = Vector3.one;
            createdCarParams.Add(carParamObject.gameObject);
            carParamObject.gameObject.SetActive(true);
            return carParamObject;
        }

        /// <summary>
        /// Disabling the event system blocks further clicks while the main scene loads.
        /// </summary>
        public void Exit()
        {
            unityEventSystem.enabled = false;
            GameManager.ChangeScene("Main");
        }

        /// <summary>
        /// The top bar uses the detailed number format and the shop header uses GetNumberString;
        /// both read the current total from GameManager.
        /// </summary>
        public void RedrawMoneyFields()
        {
            moneyTextField.SetText(GameManager.Current.GetDetailNumberString(GameManager.PlayerMoney, "$"));
            shopMoneyTextField.SetText(GameManager.Current.GetNumberString(GameManager.PlayerMoney, "$"));
        }

        public void RedrawSpannerFields()
        {
            spannerTextField.SetText(GameManager.Current.GetDetailNumberString(GameManager.PlayerSpanners, string.Empty));
            shopSpannerTextField.SetText(GameManager.Current.GetNumberString(GameManager.PlayerSpanners, string.Empty));
        }

        /// <summary>
        /// Toggles the shop. Each panel method is itself a toggle, so on closing,
        /// SetShopPanelActive with the current number hides the visible panel; lastShopPanel is
        /// cleared first so the next opening shows its panel directly rather than sliding. After
        /// closing, the shown car is reloaded from GameManager data.
        /// </summary>
        public void SetShopWindowActive()
        {
            if (shopWindow.gameObject.activeSelf)
            {
                lastShopPanel = null;
                SetShopPanelActive(0);

                shopWindow.CloseWindow();

                BeginAction(InitGarageCar(showingCarID));
            }
            else
            {
                // Every opening starts on the power-ups panel.
                shopPanelNumber = 0;
                SetShopPanelActive(0);

                shopWindow.OpenWindow();
            }
        }

        /// <summary>
        /// Wraps below zero to the last panel, e.g. with three panels 0 goes to 2; the -1 makes the
        /// slide run backward.
        /// </summary>
        public void PrevShopPanelActive()
        {
            GameManager.Current.PlayUISoundEffect(changeShopScreen);

            shopPanelNumber--;
            if (shopPanelNumber < 0)
            {
                shopPanelNumber = shopPanels.Length - 1;
            }

            SetShopPanelActive(-1);
        }

        /// <summary>
        /// Wraps past the last panel back to 0; the 1 makes the slide run forward.
        /// </summary>
        public void NextShopPanelActive()
        {
            GameManager.Current.PlayUISoundEffect(changeShopScreen);

            shopPanelNumber++;
            if (shopPanelNumber == shopPanels.Length)
            {
                shopPanelNumber = 0;
            }

            SetShopPanelActive(1);
        }

        /// <summary>
        /// Numbers other than 0, 1 and 2 do nothing.
        /// </summary>
        public void SetShopPanelActive(int fromSwitchButton)
        {
            switch (shopPanelNumber)
            {
                case 0:
                    SetPowerUpsWindowActive(fromSwitchButton);
                    break;
                case 1:
                    SetSpannersWindowActive(fromSwitchButton);
                    break;
                case 2:
                    SetCratesWindowActive(fromSwitchButton);
                    break;
            }
        }

        public void BuySpannerPanelItem(string packId)
        {
            GameManager.Current.BuySpannersPack(packId);
        }

        /// <summary>
        /// The count is not used; the fields are redrawn from GameManager totals.
        /// </summary>
        internal void OnPlayerMoneyAdded(ulong count)
        {
            RedrawMoneyFields();
        }

        internal void OnPlayerSpannersAdded(ulong count)
        {
            RedrawSpannerFields();
        }

        /// <summary>
        /// Toggle for panel 0. Hiding unloads the BonusManager asset and destroys the slots;
        /// showing loads BonusManager, spawns one slot per bonus in a fixed order and either slides
        /// in from the previous panel or simply activates this one.
        /// </summary>
        public void SetPowerUpsWindowActive(int fromSwitchButton)
        {
            RectTransform targetPanel = shopPanels[0];
            if (targetPanel.gameObject.activeSelf)
            {
                Resources.UnloadAsset(bonusManager);
                targetPanel.gameObject.SetActive(false);

                while (powerUpsContainer.childCount > 0)
                {
                    Transform child = powerUpsContainer.GetChild(0);

                    child.gameObject.SetActive(false);
                    // Detaching makes childCount drop at once; Destroy only removes the object at
                    // the end of the frame, so the loop would not end without SetParent(null).
                    child.SetParent(null);

                    Destroy(child.gameObject);
                }
            }
            else
            {
                // начало чистки ненужных мусоров
                while (powerUpsContainer.childCount > 0)
                {
                    Transform child = powerUpsContainer.GetChild(0);

                    child.gameObject.SetActive(false);
                    child.SetParent(null);

                    Destroy(child.gameObject);
                }
                // конец чистки ненужных мусоров

                bonusManager = Resources.Load<BonusManager>("FreakTruck/BonusManager");

                SpawnBonusSlot(bonusManager.nitroBonus);
                SpawnBonusSlot(bonusManager.shellBonus);
                SpawnBonusSlot(bonusManager.snailBonus);
                SpawnBonusSlot(bonusManager.warpBonus);
                SpawnBonusSlot(bonusManager.shrinkBonus);
                SpawnBonusSlot(bonusManager.growBonus);
                SpawnBonusSlot(bonusManager.nukeBonus);
                SpawnBonusSlot(bonusManager.x2MoneyBonus);
                // 1 scrolls the list to its top.
                powerUpsScroll.verticalNormalizedPosition = 1f;

                // The panel's own object name is the text key for its title, with "text error" as
                // the fallback.
                shopNameField.SetText(Variables.GetTextVar("main", targetPanel.name, "text error"));

                if (lastShopPanel != null)
                {
                    shopWindow.SwitchPanel(lastShopPanel, targetPanel, fromSwitchButton < 0);
                    lastShopPanel = targetPanel;
                }
                else
                {
                    targetPanel.gameObject.SetActive(true);
                    lastShopPanel = targetPanel;
                }
            }
        }

        /// <summary>
        /// Toggle for panel 1: hiding calls EndCheckDate on the spanners shop, showing makes sure
        /// the shop exists and prepares it.
        /// </summary>
        public void SetSpannersWindowActive(int fromSwitchButton)
        {
            RectTransform targetPanel = shopPanels[1];
            if (targetPanel.gameObject.activeSelf)
            {
                if (spannersShop != null)
                {
                    spannersShop.EndCheckDate();
                }

                targetPanel.gameObject.SetActive(false);
            }
            else
            {
                shopNameField.SetText(Variables.GetTextVar("main", targetPanel.name, "text error"));

                if (spannersShop == null)
                {
                    // Created once under the panel; its scale is reset to 1 after parenting, as
                    // for the other clones in this class.
                    spannersShop = Instantiate(GameManager.Current.spannerShop, targetPanel);
                    spannersShop.SelfTransform.localScale = Vector3.one;
                }
                // Runs on every visit, not only the first.
                spannersShop.PrepareSpannersShop();

                if (lastShopPanel != null)
                {
                    shopWindow.SwitchPanel(lastShopPanel, targetPanel, fromSwitchButton < 0);
                    lastShopPanel = targetPanel;
                }
                else
                {
                    targetPanel.gameObject.SetActive(true);
                    lastShopPanel = targetPanel;
                }
            }
        }

        /// <summary>
        /// Toggle for panel 2; the crate lists are redrawn only after the panel is visible.
        /// </summary>
        internal void SetCratesWindowActive(int fromSwitchButton)
        {
            RectTransform targetPanel = shopPanels[2];
            if (targetPanel.gameObject.activeSelf)
            {
                targetPanel.gameObject.SetActive(false);
            }
            else
            {
                shopNameField.SetText(Variables.GetTextVar("main", targetPanel.name, "text error"));

                if (lastShopPanel != null)
                {
                    shopWindow.SwitchPanel(lastShopPanel, targetPanel, fromSwitchButton < 0);
                    lastShopPanel = targetPanel;
                }
                else
                {
                    targetPanel.gameObject.SetActive(true);
                    lastShopPanel = targetPanel;
                }

                RedrawCratesWindow();
            }
        }

        /// <summary>
        /// Rebuilds the owned-crate slots from crates, or from GameManager.GetPlayerCrates when
        /// none is given, and binds the fixed buy slots to that same dictionary. The currency
        /// fields are redrawn first.
        /// </summary>
        internal void RedrawCratesWindow(Dictionary<BonusKitType, List<BaseBonusKit>> crates = null)
        {
            RedrawSpannerFields();
            RedrawMoneyFields();

            cratesOpenSubScroll.parentScrollRect = cratesScroll;
            GameObject targetPanel = shopPanels[2].gameObject;

            // The template is moved under the canvas so the clearing loop below cannot destroy it.
            cratesOpenSlotPrefab.gameObject.SetActive(false);
            cratesOpenSlotPrefab.SelfTransform.SetParent(garageCanvasTransform);

            while (cratesOpenContainer.childCount > 0)
            {
                Transform child = cratesOpenContainer.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            bool noCrates = true;
            if (crates == null)
            {
                crates = GameManager.GetPlayerCrates();
            }

            // One open slot per owned kit, listed by type and then by place in that type's list.
            foreach (KeyValuePair<BonusKitType, List<BaseBonusKit>> pair in crates)
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    BaseBonusKit kit = pair.Value[i];
                    BonusKitOpenSlot openSlot = Instantiate(cratesOpenSlotPrefab, cratesOpenContainer);
                    openSlot.SelfTransform.localScale = Vector3.one;
                    openSlot.InitSlot(kit);

                    PrepareClickOpenKitBox(openSlot, crates, kit.KitType, i);

                    openSlot.gameObject.SetActive(true);
                    noCrates = false;
                }

            // The open-crates area is hidden when no kit is owned.
            cratesOpenContainer.gameObject.SetActive(!noCrates);

            // Buy slots are fixed objects reused on every redraw, so PrepareClickBuyKitBox clears
            // their old listeners first.
            foreach (BonusKitBuySlot slot in cratesBuySlots)
            {
                slot.InitSlot();

                PrepareClickBuyKitBox(slot, crates);
            }

            // Layouts are rebuilt now so the sizes read below are current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(cratesOpenContainer);
            LayoutRebuilder.ForceRebuildLayoutImmediate(cratesBuyContainer);
            // Content height reaches the bottom of the open-crates container plus a 20-unit
            // margin, e.g. anchoredPosition.y −300 and height 400 give 720.
            cratesScroll.content.sizeDelta = new Vector2(cratesScroll.content.sizeDelta.x, -cratesOpenContainer.anchoredPosition.y + cratesOpenContainer.sizeDelta.y + 20f);

            // If the buy row's right edge sits inside its anchor (offsetMax.x below 0), the size
            // fitter is switched off, the row is stretched to the right anchor and the layout
            // group takes control of child widths.
            if (cratesBuyContainer.offsetMax.x < 0f)
            {
                ContentSizeFitter fitter = cratesBuyContainer.GetComponent<ContentSizeFitter>();
                HorizontalLayoutGroup group = cratesBuyContainer.GetComponent<HorizontalLayoutGroup>();

                fitter.enabled = false;

                cratesBuyContainer.offsetMax = new Vector2(0f, cratesBuyContainer.offsetMax.y);
                group.childControlWidth = true;
            }
        }

        /// <summary>
        /// boxType and index are captured per slot, so each click opens the kit at that place in
        /// crates.
        /// </summary>
        private void PrepareClickOpenKitBox(BonusKitOpenSlot slot, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index)
        {
            slot.button.button.onClick.AddListener(() => GameManager.Current.BeginAction(GameManager.Current.ShowKitBoxWindow(crates, boxType, index)));
        }

        /// <summary>
        /// Listeners are removed first because the same slot is rebound on every redraw.
        /// </summary>
        private void PrepareClickBuyKitBox(BonusKitBuySlot slot, Dictionary<BonusKitType, List<BaseBonusKit>> crates)
        {
            slot.button.button.onClick.RemoveAllListeners();
            slot.button.button.onClick.AddListener(() => slot.OnClickSlot(crates));
        }

        /// <summary>
        /// Levels are stored in tenths: level 0.3 shows as 3, and maxLevel is maxLevels / 10, e.g.
        /// 5 gives 0.5. The price starts at bonusPrice and is multiplied by priceMultiplier once
        /// per tenth up to and including the current level, plus once more: level 0 gives
        /// bonusPrice × priceMultiplier, and level 0.1 with bonusPrice 100 and multiplier 2 gives
        /// 400.
        /// </summary>
        private void SpawnBonusSlot(BaseBonus baseBonus)
        {
            float bonusLevel = GameManager.GetPowerUpLevel(baseBonus.type.ToString());
            float nextLevel = bonusLevel + 0.1f;
            float maxLevel = baseBonus.maxLevels / 10f;

            if (nextLevel > maxLevel)
            {
                nextLevel = maxLevel;
            }

            float minLevel = 0f;
            float moneyPrice = baseBonus.bonusPrice;

            while (minLevel <= bonusLevel)
            {
                minLevel += 0.1f;
                moneyPrice *= baseBonus.priceMultiplier;
            }

            PowerUpSlot slot = Instantiate(powerUpsSlotPrefab, powerUpsContainer);

            slot.firstIcon.sprite = baseBonus.bonusIcon;
            slot.titleField.SetText(GameManager.Current.GetBonusName(baseBonus.type));
            slot.infoField.SetText(GameManager.Current.GetBonusInfo(baseBonus.type));

            // The level badge stays hidden until the first upgrade.
            if (bonusLevel > 0f)
            {
                slot.levelField.SetText(Mathf.RoundToInt(bonusLevel * 10f).ToString());
                slot.levelField.SelfTransform.parent.gameObject.SetActive(true);
            }
            else
            {
                slot.levelField.SelfTransform.parent.gameObject.SetActive(false);
            }

            // At max level the price field reads "full".
            if (bonusLevel < maxLevel)
            {
                slot.priceField.SetText(GameManager.Current.GetDetailNumberString((ulong)moneyPrice, "$"));
            }
            else
            {
                slot.priceField.SetText("full");
            }

            slot.gameObject.SetActive(true);

            // Fill fraction is level over max, e.g. 0.3 / 0.5 = 0.6.
            slot.UpdateProgressBar(bonusLevel / maxLevel);

            // The hint button and the icon both open the same hint window.
            slot.hintButton.button.onClick.AddListener(() =>
            {
                hintTextField.SetText(GameManager.Current.GetBonusHint(baseBonus.type));
                hintWindow.SetActive(true);
            });

            slot.iconButton.button.onClick.AddListener(() =>
            {
                hintTextField.SetText(GameManager.Current.GetBonusHint(baseBonus.type));
                hintWindow.SetActive(true);
            });

            // The buy listener is added only if the upgrade is affordable when the slot spawns;
            // otherwise the button stays disabled until the panel is rebuilt. The closure keeps
            // bonusLevel and moneyPrice, so each click checks and updates this slot's own values.
            if (bonusLevel < maxLevel && GameManager.PlayerMoney >= moneyPrice)
            {
                slot.buyButton.button.onClick.AddListener(() =>
                {
                    if (bonusLevel < maxLevel && GameManager.PlayerMoney >= moneyPrice)
                    {
                        GameManager.Current.PlayUISoundEffect(buyPowerUpSound);

                        GameManager.ChangeMoneyAmount(-moneyPrice);
                        // One purchase raises the level by a tenth, and the price is recomputed
                        // from the base exactly as at spawn.
                        bonusLevel += 0.1f;
                        nextLevel = bonusLevel + 0.1f;

                        if (nextLevel > maxLevel)
                        {
                            nextLevel = maxLevel;
                        }

                        minLevel = 0f;
                        moneyPrice = baseBonus.bonusPrice;

                        while (minLevel <= bonusLevel)
                        {
                            minLevel += 0.1f;
                            moneyPrice *= baseBonus.priceMultiplier;
                        }

                        slot.levelField.SetText(Mathf.RoundToInt(bonusLevel * 10f).ToString());
                        slot.levelField.SelfTransform.parent.gameObject.SetActive(true);

                        if (bonusLevel < maxLevel)
                        {
                            slot.priceField.SetText(GameManager.Current.GetDetailNumberString((ulong)moneyPrice, "$"));
                        }
                        else
                        {
                            slot.priceField.SetText("full");
                        }

                        GameManager.SetPowerUpLevel(baseBonus.type.ToString(), bonusLevel);

                        // The statistic records the level as level × 10, truncated to a whole
                        // number.
                        GameStatistic.AddUpgradeBonus(baseBonus.type, (ulong)(bonusLevel * 10f));
                        GameStatistic.WriteChanges();

                        RedrawMoneyFields();
                        slot.UpdateProgressBar(bonusLevel / maxLevel);

                        // Disabled once maxed or once the new price exceeds the player's money.
                        if (bonusLevel >= maxLevel || GameManager.PlayerMoney < moneyPrice)
                        {
                            slot.buyButton.button.interactable = false;
                        }
                    }
                    else
                    {
                        slot.buyButton.button.interactable = false;
                    }
                });
            }
            else
            {
                slot.buyButton.button.interactable = false;
            }
        }

        /// <summary>
        /// Toggles customize mode, ending any running mode coroutine first.
        /// </summary>
        public void SetCustomizeModeActive()
        {
            if (changeModeAction != null)
            {
                EndAction(changeModeAction);
                changeModeAction = null;
            }
            changeModeAction = BeginAction(SetCustomizeModeActive(!isCustomizeModeActive));
        }

        /// <summary>
        /// With active true the garage lamp and currency bar hide, the colors button shows and the
        /// car animation pauses; false reverses each. The camera eases to the target local pose
        /// over about one second; Mathf.SmoothStep clamps its t, so the final frame lands exactly
        /// on the target.
        /// </summary>
        public IEnumerator SetCustomizeCameraMode(bool active, Vector3 endCamPos, Vector3 endCamEulers)
        {
            Vector3 startCamPos = playerCameraTransform.localPosition;
            Vector3 startCamEulers = playerCameraTransform.localEulerAngles;

            garageLamp.SetActive(!active);
            openColorsButton.gameObject.SetActive(active);
            moneyTextGroup.SetActive(!active);
            spannerTextGroup.SetActive(!active);

            player.animController.IsPaused = active;

            float timer = 0f;
            while (timer < 1f)
            {
                timer += Time.deltaTime * 1f;

                playerCameraTransform.localPosition = Vector3.Lerp(startCamPos, endCamPos, Mathf.SmoothStep(0f, 1f, timer));
                // Euler angles go through GameManager.LerpEulers rather than Vector3.Lerp.
                playerCameraTransform.localEulerAngles = GameManager.LerpEulers(startCamEulers, endCamEulers, Mathf.SmoothStep(0f, 1f, timer));

                yield return null;
            }
        }

        /// <summary>
        /// Input is off for the whole transition. Entering builds one icon per active addon
        /// location, each following its container on screen; leaving redraws the car parameters and
        /// destroys those icons. The camera moves only after the icons are set up, and
        /// customizePanel switches once it arrives.
        /// </summary>
        public IEnumerator SetCustomizeModeActive(bool active)
        {
            unityEventSystem.enabled = false;

            isCustomizeModeActive = active;
            if (isCustomizeModeActive)
            {
                carsParamsContainer.gameObject.SetActive(false);

                openColorsAlertSign.SetActive(false);
                // Colors get an alert when any flagged name starts with "skin".
                foreach (string item in changedAddons.Keys)
                {
                    if (item.StartsWith("skin"))
                    {
                        openColorsAlertSign.SetActive(true);
                        break;
                    }
                }

                // itemsInfo lists this car's addons and the positions each fits; it is unloaded
                // once the icons are built.
                CarItemsInfo itemsInfo = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + showingCarID + "/itemsInfo");

                foreach (BaseAddon.AddonContainer addonLoc in player.addonLocations)
                {
                    if (addonLoc.container.gameObject.activeSelf)
                    {
                        AddonPanelIcon icon = Instantiate(customizeAddonIconPrefab, customizeAddonIconsCont);
                        icon.alertSign.SetActive(false);
                        foreach (CarItemsInfo.SearchAddonData addonData in itemsInfo.addons)
                        {
                            // addonPositions is tested as a bit mask, so an addon that fits
                            // several positions flags each of them.
                            if ((addonData.addonPositions & addonLoc.positionType) != 0 && changedAddons.ContainsKey(addonData.name))
                            {
                                icon.alertSign.SetActive(true);
                                break;
                            }
                        }

                        // blockImage is reset, then shows the icon of the first skill the
                        // installed addon opens, if it opens one.
                        icon.blockImage.gameObject.SetActive(false);
                        icon.blockImage.sprite = null;

                        if (playerAddons.TryGetValue(addonLoc.positionType, out BaseAddon playerAddon))
                        {
                            icon.iconImage.sprite = playerAddon.icon;
                            icon.iconImage.gameObject.SetActive(true);
                            foreach (BaseAddon.Skillptions skillptions in playerAddon.addedSkills)
                            {
                                if (skillptions.openSkill)
                                {
                                    icon.blockImage.sprite = playerSkills.skillsDict[skillptions.skillType].icon;
                                    icon.blockImage.gameObject.SetActive(true);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            icon.iconImage.gameObject.SetActive(false);
                        }

                        InitAddonCustomizeIcon(icon, addonLoc.positionType);

                        icon.gameObject.SetActive(true);

                        // The front bumper icon's anchor is shifted 0.03 world units along x.
                        if (addonLoc.positionType == BaseAddon.AddonPositions.FrontBumper)
                        {
                            addonIconsTransforms.Add(icon.SelfTransform as RectTransform, delegate ()
                            {
                                Vector3 vector = addonLoc.container.position;
                                vector.x += 0.03f;
                                return vector;
                            });
                        }
                        else
                        {
                            addonIconsTransforms.Add(icon.SelfTransform as RectTransform, delegate ()
                            {
                                return addonLoc.container.position;
                            });
                        }

                        addonIcons.Add(icon, icon.SelfTransform);
                    }
                }
                Resources.UnloadAsset(itemsInfo);
            }
            else
            {
                DrawCarParams();
                carsParamsContainer.gameObject.SetActive(true);

                // Destroying each key removes every icon, since the keys are the icons' own
                // RectTransforms.
                foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
                {
                    Destroy(pair.Key.gameObject);
                }

                addonIconsTransforms.Clear();
                addonIcons.Clear();
                // The customize alert is refreshed because viewing items may have removed flags.
                customizeAlertSign.SetActive(changedAddons.Count > 0);
            }

            yield return SetCustomizeCameraMode(isCustomizeModeActive,
                isCustomizeModeActive ? customizeCameraPosition : defaultCameraPosition,
                isCustomizeModeActive ? customizeCameraEulers : defaultCameraEulers);

            customizePanel.SetActive(isCustomizeModeActive);

            unityEventSystem.enabled = true;

            // Cleared here so the next starter finds no transition running.
            changeModeAction = null;
            yield break;
        }

        /// <summary>
        /// Refreshes the alert, skill and addon images of the existing customize icons after an
        /// install, uninstall or alert change, using the position stored in each icon's extraData.
        /// </summary>
        public void RedrawCustomizeModeAddons()
        {
            CarItemsInfo itemsInfo = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + showingCarID + "/itemsInfo");

            foreach (KeyValuePair<AddonPanelIcon, Transform> pair in addonIcons)
            {
                BaseAddon.AddonPositions addonPosition = (BaseAddon.AddonPositions)pair.Key.extraData;
                pair.Key.alertSign.SetActive(false);
                foreach (CarItemsInfo.SearchAddonData addonData in itemsInfo.addons)
                {
                    if ((addonData.addonPositions & addonPosition) != 0 && changedAddons.ContainsKey(addonData.name))
                    {
                        pair.Key.alertSign.SetActive(true);
                        break;
                    }
                }

                pair.Key.blockImage.gameObject.SetActive(false);
                pair.Key.blockImage.sprite = null;

                if (playerAddons.TryGetValue(addonPosition, out BaseAddon playerAddon))
                {
                    pair.Key.iconImage.sprite = playerAddon.icon;
                    foreach (BaseAddon.Skillptions skillptions in playerAddon.addedSkills)
                    {
                        if (skillptions.openSkill)
                        {
                            pair.Key.blockImage.sprite = playerSkills.skillsDict[skillptions.skillType].icon;
                            pair.Key.blockImage.gameObject.SetActive(true);
                            break;
                        }
                    }

                    pair.Key.iconImage.gameObject.SetActive(true);
                }
                else
                {
                    pair.Key.iconImage.gameObject.SetActive(false);
                }
            }

            Resources.UnloadAsset(itemsInfo);
        }

        /// <summary>
        /// Stores the position in extraData, where RedrawCustomizeModeAddons reads it back, and
        /// makes a click choose that position and toggle the addons window.
        /// </summary>
        private void InitAddonCustomizeIcon(BaseGarageButton btn, BaseAddon.AddonPositions addonPosition)
        {
            btn.extraData = addonPosition;
            btn.gameObject.SetActive(true);
            btn.button.onClick.AddListener(() =>
            {
                customizeAddonPosition = addonPosition;
                SetAddonsWindowActive();
            });
        }

        /// <summary>
        /// Toggles the colors window, ending any running mode coroutine first.
        /// </summary>
        public void SetColorsWindowActive()
        {
            if (changeModeAction != null)
            {
                EndAction(changeModeAction);
                changeModeAction = null;
            }
            changeModeAction = BeginAction(SetColorsWindowActive(!carColorWindow.gameObject.activeSelf));
        }

        /// <summary>
        /// Sends the player to the crates panel after a money purchase falls short. The first call
        /// opens the shop on panel 0 when it is closed, and PrevShopPanelActive wraps to the last
        /// panel, which is crates when shopPanels has three entries. An open buy window is hidden,
        /// then the addons or colors window and customize mode are closed in turn, each waited on
        /// through changeModeAction, with the shop's close button disabled meanwhile.
        /// </summary>
        private IEnumerator FromBuyToCrates()
        {
            SetShopWindowActive();
            PrevShopPanelActive();

            closeShopButton.button.interactable = false;

            if (buyAddonWindow.activeSelf)
            {
                HideBuyAddonWindow();

                SetAddonsWindowActive();
                yield return changeModeAction;

                SetCustomizeModeActive();
                yield return changeModeAction;
            }
            else if (buyColorWindow.activeSelf)
            {
                HideBuyColorWindow();

                SetColorsWindowActive();
                yield return changeModeAction;

                SetCustomizeModeActive();
                yield return changeModeAction;
            }

            closeShopButton.button.interactable = true;
        }

        /// <summary>
        /// Opening hides the customize icons and reloads bought and available skins.
        /// SetCustomizeCameraMode gets !active, so while colors are shown the camera returns to its
        /// default pose with lamp and currency bar back; closing returns to the customize pose.
        /// Skins are then listed as skin1, skin2 and so on from Resources until the first missing
        /// number.
        /// </summary>
        public IEnumerator SetColorsWindowActive(bool active)
        {
            unityEventSystem.enabled = false;

            if (!active)
            {
                foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
                {
                    pair.Key.gameObject.SetActive(true);
                }

                openColorsAlertSign.SetActive(false);
                // Recomputed on close, since viewing skins may have removed their flags.
                foreach (string item in changedAddons.Keys)
                {
                    if (item.StartsWith("skin"))
                    {
                        openColorsAlertSign.SetActive(true);
                        break;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
                {
                    pair.Key.gameObject.SetActive(false);
                }

                GameManager.Current.ShowSmallPreloader();
                boughtSkins = new List<BaseSkin>();
                // GetBoughtSkins fills the fresh list it is given.
                yield return GameManager.GetBoughtSkins(showingCarID, boughtSkins);
                GameManager.GetAvailableSkins(showingCarID, out availableSkins);
            }

            yield return SetCustomizeCameraMode(!active,
                !active ? customizeCameraPosition : defaultCameraPosition,
                !active ? customizeCameraEulers : defaultCameraEulers);

            if (!active)
            {
                carColorWindow.gameObject.SetActive(false);

                // Same detach-then-destroy pattern as the power-ups list.
                while (carColorContainer.childCount > 0)
                {
                    Transform child = carColorContainer.GetChild(0);

                    child.gameObject.SetActive(false);
                    child.SetParent(null);

                    Destroy(child.gameObject);
                }

                // Frees the skin assets that were loaded for the list.
                Resources.UnloadUnusedAssets();
            }
            else
            {
                carColorWindow.gameObject.SetActive(true);

                // Company stars decide which star-locked skins open.
                int stars = GameManager.GetCompanyStars();
                int i = 1;

                BaseSkin colorSkin = Resources.Load<BaseSkin>("FreakTruck/PlayerCars/" + selectedCarID + "/Skins/skin" + i);
                while (colorSkin != null)
                {
                    AddonPanelIcon slot = Instantiate(carColorIconPrefab, carColorContainer);
                    slot.SelfTransform.localScale = Vector3.one;

                    InitColorSkinButton(slot, colorSkin, stars);

                    i++;
                    colorSkin = Resources.Load<BaseSkin>("FreakTruck/PlayerCars/" + selectedCarID + "/Skins/skin" + i);
                }
            }
            GameManager.Current.HideSmallPreloader();

            unityEventSystem.enabled = true;

            changeModeAction = null;
        }

        /// <summary>
        /// True for the default skin, a skin listed in availableSkins, a skin with no availability
        /// requirement, or a premium skin.
        /// </summary>
        public static bool IsSkinAvailable(BaseSkin skin, HashSet<string> availableSkins)
        {
            return skin.name == GameManager.DefaultPlayerSkinID
                || availableSkins.Contains(skin.name)
                || skin.availability == BaseAddon.Availability.None
                || skin.addonType == BaseAddon.AddonType.Premium;
        }

        /// <summary>
        /// The default skin always counts as bought; any other skin must be in the list, by
        /// reference here and by name in the overload below.
        /// </summary>
        public static bool IsSkinBought(BaseSkin skin, List<BaseSkin> boughtSkins)
        {
            return skin.name == GameManager.DefaultPlayerSkinID
                || boughtSkins.Contains(skin);
        }

        public static bool IsSkinBought(BaseSkin skin, List<string> boughtSkins)
        {
            return skin.name == GameManager.DefaultPlayerSkinID
                || boughtSkins.Contains(skin.name);
        }

        /// <summary>
        /// A locked skin is shown as available when stars or parts meet its requirement; stars are
        /// checked first, so a skin flagged for both is judged by stars alone. Locked non-premium
        /// skins get one pip per required part or star, with only the earned ones visible:
        /// partsToOpen 5 and parts 2 give five pips, the first two shown.
        /// </summary>
        private void InitColorSkinButton(AddonPanelIcon btn, BaseSkin colorSkin, int stars)
        {
            btn.extraData = colorSkin;
            btn.iconImage.sprite = colorSkin.icon;

            bool available = IsSkinAvailable(colorSkin, availableSkins);

            bool bought = IsSkinBought(colorSkin, boughtSkins);

            int parts = addonsParts.ContainsKey(colorSkin.name) ? addonsParts[colorSkin.name] : 0;

            if (!available)
            {
                if ((colorSkin.availability & BaseAddon.Availability.FromStars) != 0)
                {
                    if (stars >= colorSkin.starsToOpen)
                    {
                        available = true;
                    }
                }
                else if ((colorSkin.availability & BaseAddon.Availability.ForParts) != 0)
                {
                    if (parts >= colorSkin.partsToOpen)
                    {
                        available = true;
                    }
                }
            }

            // The alert sign mirrors whether the skin's name is still flagged.
            if (changedAddons.ContainsKey(colorSkin.name))
            {
                btn.alertSign.gameObject.SetActive(true);
            }
            else
            {
                btn.alertSign.gameObject.SetActive(false);
            }

            btn.partsSign.SetActive(false);
            btn.starsIcon.gameObject.SetActive(false);
            btn.partsIcon.gameObject.SetActive(false);
            if (!available)
            {
                if (colorSkin.addonType != BaseAddon.AddonType.Premium)
                {
                    if ((colorSkin.availability & BaseAddon.Availability.ForParts) != 0)
                    {
                        for (int i = 0; i < colorSkin.partsToOpen; i++)
                        {
                            Image element = Instantiate(carColorIconPrefab.partsElementPrefab, btn.partsGroup.SelfTransform);

                            if (i >= parts)
                            {
                                // Image.enabled false hides the pip's graphic while keeping its
                                // place in the row.
                                element.enabled = false;
                            }

                            element.gameObject.SetActive(true);
                        }
                        btn.partsIcon.gameObject.SetActive(true);
                        btn.partsSign.SetActive(true);
                    }
                    else if ((colorSkin.availability & BaseAddon.Availability.FromStars) != 0)
                    {
                        for (int i = 0; i < colorSkin.starsToOpen; i++)
                        {
                            Image element = Instantiate(carColorIconPrefab.partsElementPrefab, btn.partsGroup.SelfTransform);

                            if (i >= stars)
                            {
                                element.enabled = false;
                            }

                            element.gameObject.SetActive(true);
                        }
                        btn.partsSign.SetActive(true);
                        btn.starsIcon.gameObject.SetActive(true);
                    }
                }
            }
            else if (!bought)
            {
                // Available but not owned: premium skins show a spanner icon, others the buy
                // image.
                if (colorSkin.addonType == BaseAddon.AddonType.Premium)
                {
                    btn.spannerIcon.gameObject.SetActive(true);
                }
                else
                {
                    btn.buyImage.gameObject.SetActive(true);
                }
            }

            // Marks the installed skin and remembers its button.
            if (playerSkinID == colorSkin.name)
            {
                equippedColorButton = btn;
                btn.completeImage.gameObject.SetActive(true);
            }

            // The click records its button before OnClickColorSkin, which reads
            // selectedColorButton.
            btn.button.onClick.AddListener(() =>
            {
                selectedColorButton = btn;

                OnClickColorSkin(colorSkin, stars);
            });

            btn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Availability and ownership come from IsSkinAvailable and IsSkinBought.
        /// </summary>
        public void OnClickColorSkin(BaseSkin colorSkin, int stars)
        {
            selectedSkin = colorSkin;

            ShowBuyColorWindow(
                colorSkin,
                IsSkinAvailable(colorSkin, availableSkins),
                IsSkinBought(colorSkin, boughtSkins),
                stars);
        }

        /// <summary>
        /// Puts baseSkin on the car as a preview, clears its alert, moves the completed mark if it
        /// is the installed skin, and fills the window. Install shows for an owned skin other than
        /// the installed one, buy for an available skin not owned, locked for neither. The three
        /// listeners are replaced on each call because the window's buttons are shared by all
        /// skins.
        /// </summary>
        public void ShowBuyColorWindow(BaseSkin baseSkin, bool available, bool bought, int stars)
        {
            player.SetSkin(baseSkin);

            int parts = addonsParts.ContainsKey(baseSkin.name) ? addonsParts[baseSkin.name] : 0;

            if (changedAddons.ContainsKey(baseSkin.name))
            {
                changedAddons.Remove(baseSkin.name);

                selectedColorButton.alertSign.gameObject.SetActive(false);
                // The reduced alert set is saved at once.
                GameManager.SetChangedAddons(showingCarID, changedAddons);
            }

            bool isSelectedEquipped = playerSkinID == baseSkin.name;
            if(isSelectedEquipped)
            {
                if(equippedColorButton != null)
                {
                    equippedColorButton.completeImage.gameObject.SetActive(false);
                }

                equippedColorButton = selectedColorButton;
            }

            selectedColorButton.buyImage.gameObject.SetActive(available && !bought);
            selectedColorButton.completeImage.gameObject.SetActive(isSelectedEquipped);

            // Skins not owned are drawn halfway to black, owned ones in white.
            selectedColorButton.iconImage.color = Color.Lerp(Color.white, Color.black, !bought ? 0.5f : 0f);

            if (baseSkin.addonType == BaseAddon.AddonType.Premium)
            {
                colorSpannerPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)baseSkin.spannerToOpen, string.Empty));
                if (!bought)
                {
                    colorSpannerPriceField.SelfTransform.parent.gameObject.SetActive(true);
                }
                else
                {
                    colorSpannerPriceField.SelfTransform.parent.gameObject.SetActive(false);
                }
                colorMoneyPriceField.SelfTransform.parent.gameObject.SetActive(false);

            }
            else
            {
                colorMoneyPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)baseSkin.moneyPrice, "$"));
                colorSpannerPriceField.SelfTransform.parent.gameObject.SetActive(false);
                if (!bought)
                {
                    colorMoneyPriceField.SelfTransform.parent.gameObject.SetActive(true);
                }
                else
                {
                    colorMoneyPriceField.SelfTransform.parent.gameObject.SetActive(false);
                }
            }

            colorAvailablePanel.gameObject.SetActive(available);

            colorEnoughStarsPanel.gameObject.SetActive(false);
            colorEnoughPartsPanel.gameObject.SetActive(false);
            selectedColorButton.starsIcon.gameObject.SetActive(false);
            selectedColorButton.partsIcon.gameObject.SetActive(false);
            if (!available)
            {
                if ((baseSkin.availability & BaseAddon.Availability.FromStars) != 0)
                {
                    colorEnoughStarsPanel.gameObject.SetActive(true);
                    colorEnoughStarsName.SetText(baseSkin.skinName);
                    colorEnoughStarsField.SetText(stars + "/" + baseSkin.starsToOpen);
                    selectedColorButton.starsIcon.gameObject.SetActive(true);
                }
                else if ((baseSkin.availability & BaseAddon.Availability.ForParts) != 0)
                {
                    colorEnoughPartsPanel.gameObject.SetActive(true);
                    colorEnoughPartsName.SetText(baseSkin.skinName);
                    colorEnoughPartsField.SetText(parts + "/" + baseSkin.partsToOpen);

                    // Cached before the first resize so the full width stays known, e.g. 200 wide
                    // with 3 of 4 parts becomes 150.
                    if (colorEnoughPartsFillSize.x == 0f)
                    {
                        colorEnoughPartsFillSize = colorEnoughPartsFill.sizeDelta;
                    }

                    colorEnoughPartsFill.sizeDelta = new Vector2(colorEnoughPartsFillSize.x * ((float)parts / (float)baseSkin.partsToOpen), colorEnoughPartsFillSize.y);
                    selectedColorButton.partsIcon.gameObject.SetActive(true);
                }
            }

            colorAvailableName.SetText(baseSkin.skinName);

            colorInstallButton.gameObject.SetActive(available && bought && selectedSkin.name != playerSkinID);
            colorBuyButton.gameObject.SetActive(available && !bought);
            colorLockedButton.gameObject.SetActive(!available && !bought);

            buyColorWindow.SetActive(true);

            colorBuyButton.button.onClick.RemoveAllListeners();
            colorBuyButton.button.onClick.AddListener(() => TryBuyColor(stars));

            colorLockedButton.button.onClick.RemoveAllListeners();
            colorLockedButton.button.onClick.AddListener(() => TryBuyColor(stars));

            colorInstallButton.button.onClick.RemoveAllListeners();
            colorInstallButton.button.onClick.AddListener(() => InstallColor(stars));
        }

        /// <summary>
        /// Undoes the preview: lastSkin goes back on the car unless the previewed skin is both
        /// owned and installed.
        /// </summary>
        public void HideBuyColorWindow()
        {
            buyColorWindow.SetActive(false);

            if (!boughtSkins.Contains(selectedSkin))
            {
                player.SetSkin(lastSkin);
            }
            else if (selectedSkin.name != playerSkinID)
            {
                player.SetSkin(lastSkin);
            }
        }

        /// <summary>
        /// Availability is the same test as IsSkinAvailable; a skin failing it opens the
        /// parts-progress or stars window instead. Premium skins cost spannerToOpen spanners and
        /// open the spanner shop when short; others cost moneyPrice and lead to the crates panel
        /// when short.
        /// </summary>
        public void TryBuyColor(int stars)
        {
            bool isAvailable = selectedSkin.name == GameManager.DefaultPlayerSkinID
                || availableSkins.Contains(selectedSkin.name)
                || selectedSkin.availability == BaseAddon.Availability.None
                || selectedSkin.addonType == BaseAddon.AddonType.Premium;

            if (!isAvailable)
            {
                if (selectedSkin.addonType != BaseAddon.AddonType.Premium)
                {
                    if ((selectedSkin.availability & BaseAddon.Availability.ForParts) != 0)
                    {
                        int parts = addonsParts.ContainsKey(selectedSkin.name) ? addonsParts[selectedSkin.name] : 0;

                        itemProgressIcon.sprite = selectedSkin.icon;
                        itemProgressNameField.SetText(selectedSkin.skinName);
                        itemProgressFill.sizeDelta = new Vector2(progressFillSize.x * ((float)parts / (float)selectedSkin.partsToOpen), progressFillSize.y);
                        itemProgressField.SetText(parts + "/" + selectedSkin.partsToOpen);

                        itemProgressWindow.OpenWindow();
                    }
                    else if ((selectedSkin.availability & BaseAddon.Availability.FromStars) != 0)
                    {
                        itemStarsField.SetText(selectedSkin.starsToOpen.ToString());
                        itemStarsWindow.OpenWindow();
                    }
                }

                return;
            }

            if (selectedSkin.addonType == BaseAddon.AddonType.Premium)
            {
                if (GameManager.PlayerSpanners >= (ulong)selectedSkin.spannerToOpen)
                {
                    GameManager.ChangeSpannersAmount(-selectedSkin.spannerToOpen);
                }
                else
                {
                    GameManager.Current.ShowSpannersShop();
                    return;
                }
            }
            else
            {
                if (GameManager.PlayerMoney >= (ulong)selectedSkin.moneyPrice)
                {
                    GameManager.ChangeMoneyAmount(-selectedSkin.moneyPrice);
                }
                else
                {
                    BeginAction(FromBuyToCrates());
                    return;
                }
            }

            GameManager.Current.PlayUISoundEffect(GameManager.Current.buyComplete);

            // The purchase is saved with the installed skin unchanged, so buying does not install.
            boughtSkins.Add(selectedSkin);
            GameManager.SetPlayerCarData(selectedCarID, playerSkinID, playerAddons, boughtAddons, boughtSkins, availableAddons, addonsParts);

            RedrawMoneyFields();
            RedrawSpannerFields();

            ShowBuyColorWindow(selectedSkin, true, true, stars);
        }

        /// <summary>
        /// Makes the previewed skin the installed one; lastSkin is updated too, so closing the
        /// window keeps it on the car.
        /// </summary>
        public void InstallColor(int stars)
        {
            GameManager.Current.PlayUISoundEffect(changeSkinSound);

            lastSkin = selectedSkin;
            playerSkinID = selectedSkin.name;
            GameManager.SetPlayerCarData(selectedCarID, playerSkinID, playerAddons, boughtAddons, boughtSkins, availableAddons, addonsParts);

            ShowBuyColorWindow(selectedSkin, true, true, stars);
        }


        /// <summary>
        /// Toggles the addons window, ending any running mode coroutine first.
        /// </summary>
        public void SetAddonsWindowActive()
        {
            if (changeModeAction != null)
            {
                EndAction(changeModeAction);
                changeModeAction = null;
            }
            changeModeAction = BeginAction(SetAddonsWindowActive(!carAddonWindow.gameObject.activeSelf));
        }

        /// <summary>
        /// Opening hides the customize icons and reloads the bought addons. As with colors,
        /// SetCustomizeCameraMode gets !active: opening moves the camera to the clicked position's
        /// GarageCameraPoint, closing moves it back to the customize pose. Each addon whose
        /// positions include customizeAddonPosition is loaded in turn, and its slot is built in the
        /// load callback.
        /// </summary>
        public IEnumerator SetAddonsWindowActive(bool active)
        {

            if (!active)
            {
                foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
                {
                    pair.Key.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (KeyValuePair<RectTransform, GetAddonContainerPos> pair in addonIconsTransforms)
                {
                    pair.Key.gameObject.SetActive(false);
                }

                GameManager.Current.ShowSmallPreloader();
                boughtAddons = new List<BaseAddon>();
                // GetBoughtAddons fills the fresh list it is given.
                yield return GameManager.GetBoughtAddons(showingCarID, boughtAddons);
                GameManager.Current.HideSmallPreloader();
            }

            // Throws if no camera point was set for this position.
            GarageCameraPoint cameraPoint = customizeCameraPointsDict[customizeAddonPosition];
            carAddonTypeField.SetText(Variables.GetTextVar("main", cameraPoint.addonPosition.ToString(), "text error"));
            yield return SetCustomizeCameraMode(!active,
                !active ? customizeCameraPosition : cameraPoint.position,
                !active ? customizeCameraEulers : cameraPoint.rotation);

            if (!active)
            {
                carAddonWindow.gameObject.SetActive(false);

                while (carAddonContainer.childCount > 0)
                {
                    Transform child = carAddonContainer.GetChild(0);

                    child.gameObject.SetActive(false);
                    child.SetParent(null);

                    Destroy(child.gameObject);
                }

                Resources.UnloadUnusedAssets();
            }
            else
            {
                carAddonWindow.gameObject.SetActive(true);
                exclusiveAddons.Clear();

                int stars = GameManager.GetCompanyStars();

                CarItemsInfo itemsInfo = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + showingCarID + "/itemsInfo");

                foreach (CarItemsInfo.SearchAddonData data in itemsInfo.addons)
                {
                    if ((data.addonPositions & customizeAddonPosition) != 0)
                    {
                        yield return GameManager.LoadAddon(showingCarID, data.name, delegate (BaseAddon loadedAddon)
                        {
                            AddonPanelIcon slot = Instantiate(carAddonIconPrefab, carAddonContainer);
                            InitAddonWindowButton(slot, loadedAddon, stars);
                        });
                    }
                }
            }

            changeModeAction = null;
        }

        /// <summary>
        /// The car's default wheel counts as available and bought, as the default skin does for
        /// colors.
        /// </summary>
        public static bool IsAddonAvailable(PlayerVehicle player, BaseAddon baseAddon, HashSet<string> availableAddons)
        {
            return baseAddon.name == player.defWheelAddonID
                || availableAddons.Contains(baseAddon.name)
                || baseAddon.availability == BaseAddon.Availability.None
                || baseAddon.addonType == BaseAddon.AddonType.Premium;
        }

        public static bool IsAddonBought(PlayerVehicle player, BaseAddon baseAddon, List<BaseAddon> boughtAddons)
        {
            return baseAddon.name == player.defWheelAddonID
                || boughtAddons.Contains(baseAddon);
        }

        public static bool IsAddonBought(PlayerVehicle player, BaseAddon baseAddon, List<string> boughtAddons)
        {
            return baseAddon.name == player.defWheelAddonID
                || boughtAddons.Contains(baseAddon.name);
        }

        /// <summary>
        /// Follows the same availability and pip rules as InitColorSkinButton, with unavailable
        /// icons dimmed. The completed mark goes on an owned addon saved at this position or, at
        /// FrontRight with nothing saved there, on the default wheel.
        /// </summary>
        private void InitAddonWindowButton(AddonPanelIcon btn, BaseAddon baseAddon, int stars)
        {
            btn.extraData = baseAddon;
            btn.iconImage.sprite = baseAddon.icon;

            bool available = IsAddonAvailable(player, baseAddon, availableAddons);

            bool bought = IsAddonBought(player, baseAddon, boughtAddons);

            int parts = addonsParts.ContainsKey(baseAddon.name) ? addonsParts[baseAddon.name] : 0;

            if (!available)
            {
                if ((baseAddon.availability & BaseAddon.Availability.FromStars) != 0)
                {
                    if (stars >= baseAddon.starsToOpen)
                    {
                        available = true;
                    }
                }
                else if ((baseAddon.availability & BaseAddon.Availability.ForParts) != 0)
                {
                    if (parts >= baseAddon.partsToOpen)
                    {
                        available = true;
                    }
                }
            }

            if (changedAddons.ContainsKey(baseAddon.name))
            {
                btn.alertSign.gameObject.SetActive(true);
            }
            else
            {
                btn.alertSign.gameObject.SetActive(false);
            }

            btn.partsSign.SetActive(false);
            btn.partsIcon.gameObject.SetActive(false);
            btn.starsIcon.gameObject.SetActive(false);
            if (!available)
            {
                btn.iconImage.color = Color.Lerp(Color.white, Color.black, 0.5f);

                if (baseAddon.addonType != BaseAddon.AddonType.Premium)
                {
                    if ((baseAddon.availability & BaseAddon.Availability.ForParts) != 0)
                    {
                        for (int i = 0; i < baseAddon.partsToOpen; i++)
                        {
                            Image element = Instantiate(carColorIconPrefab.partsElementPrefab, btn.partsGroup.SelfTransform);

                            if (i >= parts)
                            {
                                element.enabled = false;
                            }

                            element.gameObject.SetActive(true);
                        }
                        btn.partsSign.SetActive(true);
                        btn.partsIcon.gameObject.SetActive(true);
                    }
                    else if ((baseAddon.availability & BaseAddon.Availability.FromStars) != 0)
                    {
                        for (int i = 0; i < baseAddon.starsToOpen; i++)
                        {
                            Image element = Instantiate(carColorIconPrefab.partsElementPrefab, btn.partsGroup.SelfTransform);

                            if (i >= stars)
                            {
                                element.enabled = false;
                            }

                            element.gameObject.SetActive(true);
                        }
                        btn.partsSign.SetActive(true);
                        btn.starsIcon.gameObject.SetActive(true);
                    }
                }
            }
            else if (!bought)
            {
                if (baseAddon.addonType == BaseAddon.AddonType.Premium)
                {
                    btn.spannerIcon.gameObject.SetActive(true);
                }
                else
                {
                    btn.buyImage.gameObject.SetActive(true);
                }
            }
            else if(playerAddons.ContainsKey(customizeAddonPosition))
            {
                if(playerAddons[customizeAddonPosition] == baseAddon)
                {
                    btn.completeImage.gameObject.SetActive(true);
                    equippedAddonButton = btn;
                }
            }
            else if(customizeAddonPosition == BaseAddon.AddonPositions.FrontRight
                && baseAddon.name == player.defWheelAddonID)
            {
                btn.completeImage.gameObject.SetActive(true);
                equippedAddonButton = btn;
            }

            // Shows the icon of the first skill this addon opens.
            foreach (BaseAddon.Skillptions skillptions in baseAddon.addedSkills)
            {
                if (skillptions.openSkill)
                {
                    btn.skillIcon.sprite = playerSkills.skillsDict[skillptions.skillType].icon;
                    btn.skillIcon.gameObject.SetActive(true);
                    break;
                }
            }

            btn.button.onClick.AddListener(() =>
            {
                selectedAddonButton = btn;
                OnClickAddon(baseAddon, stars);
            });

            btn.gameObject.SetActive(true);
        }

        /// <summary>
        /// ShowBuyAddonWindow takes bought before available, the reverse of the colors window.
        /// </summary>
        public void OnClickAddon(BaseAddon baseAddon, int stars)
        {
            selectedAddon = baseAddon;

            ShowBuyAddonWindow(
                baseAddon,
                IsAddonBought(player, baseAddon, boughtAddons),
                IsAddonAvailable(player, baseAddon, availableAddons),
                stars);
        }

        /// <summary>
        /// Lists what the addon changes relative to the car. A key starting with "[sk]" has the
        /// form "[sk]textKey:skillId"; the text is a format string filled with the skill's name,
        /// e.g. "[sk]a:b" reads text "a" and skill "b". A multiplier below 1, a NaN value or a
        /// negative value gets the minus line, anything else the plus line; e.g. multiplier 0.9 is
        /// minus, 1.1 plus.
        /// </summary>
        public void DrawAddonParams(BaseAddon baseAddon)
        {
            while (addonParamsContainer.childCount > 0)
            {
                Transform child = addonParamsContainer.GetChild(0);

                // Detached first so the loop condition sees the child gone before Destroy
                // completes.
                child.SetParent(null);

                Destroy(child.gameObject);
            }

            Dictionary<string, CarParamLine.CarParam> carParams = CarParamLine.GetCarParams(player);
            Dictionary<string, CarParamLine.CarParam> addonParams = new Dictionary<string, CarParamLine.CarParam>();

            CarParamLine.GetAddonParams(addonParams, baseAddon, carParams);

            foreach (KeyValuePair<string, CarParamLine.CarParam> pair in addonParams)
            {
                string name;
                CarParamLine addonParamObject;

                if (pair.Value.IsSecret)
                {
                    addonParamObject = Instantiate(addonParamSecretPrefab, addonParamsContainer);
                    name = Variables.GetTextVar("main", "secret1");
                }
                else
                {
                    if (pair.Key.StartsWith("[sk]"))
                    {
                        string[] keyParts = pair.Key.Substring(4).Split(':');
                        name = string.Format(Variables.GetTextVar("main", keyParts[0]), GameManager.Current.GetSkillName(keyParts[1]));
                    }
                    else
                    {
                        name = Variables.GetTextVar("main", pair.Key);
                    }

                    if (pair.Value.IsMultiplier)
                    {
                        if (pair.Value.ValueFromAddon < 1f)
                        {
                            addonParamObject = Instantiate(addonParamMinusPrefab, addonParamsContainer);
                        }
                        else
                        {
                            addonParamObject = Instantiate(addonParamPlusPrefab, addonParamsContainer);
                        }
                    }
                    else if (float.IsNaN(pair.Value.ValueFromAddon))
                    {
                        addonParamObject = Instantiate(addonParamMinusPrefab, addonParamsContainer);
                    }
                    else if (pair.Value.ValueFromAddon < 0f)
                    {
                        addonParamObject = Instantiate(addonParamMinusPrefab, addonParamsContainer);
                    }
                    else
                    {
                        addonParamObject = Instantiate(addonParamPlusPrefab, addonParamsContainer);
                    }
                }

                addonParamObject.SelfTransform.localScale = Vector3.one;

                addonParamObject.SetAddonParam(name, pair.Value);

                addonParamObject.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Previews the addon by replacing whatever sits at customizeAddonPosition and rewinding
        /// the car animation to its start, then draws its parameter lines. Clearing its alert also
        /// refreshes the customize icons. Uninstall is never offered at FrontRight, so wheels can
        /// only be swapped. Listeners are replaced on each call, as in the colors window.
        /// </summary>
        public void ShowBuyAddonWindow(BaseAddon baseAddon, bool bought, bool available, int stars)
        {
            player.DeleteAddon(customizeAddonPosition);
            player.animController.SetNormalizedTime(0f);
            player.SetAddon(customizeAddonPosition, selectedAddon);
            DrawAddonParams(baseAddon);
            addonParamsContainer.gameObject.SetActive(true);

            int parts = addonsParts.ContainsKey(baseAddon.name) ? addonsParts[baseAddon.name] : 0;

            if (changedAddons.ContainsKey(baseAddon.name))
            {
                changedAddons.Remove(baseAddon.name);

                selectedAddonButton.alertSign.gameObject.SetActive(false);
                GameManager.SetChangedAddons(showingCarID, changedAddons);
                RedrawCustomizeModeAddons();
            }

            // Equipped means saved at this position, or at FrontRight with nothing saved and this
            // being the default wheel.
            bool isSelectedEquipped = playerAddons.ContainsKey(customizeAddonPosition) && playerAddons[customizeAddonPosition] == selectedAddon;
            if(customizeAddonPosition == BaseAddon.AddonPositions.FrontRight
                && !playerAddons.ContainsKey(customizeAddonPosition) && baseAddon.name == player.defWheelAddonID)
            {
                isSelectedEquipped = true;
            }
            if (isSelectedEquipped)
            {
                if (equippedAddonButton != null)
                {
                    equippedAddonButton.completeImage.gameObject.SetActive(false);
                }

                equippedAddonButton = selectedAddonButton;
            }

            selectedAddonButton.buyImage.gameObject.SetActive(available && !bought);

            // Unavailable addons are dimmed halfway to black.
            selectedAddonButton.iconImage.color = Color.Lerp(Color.white, Color.black, !available ? 0.5f : 0f);
            selectedAddonButton.completeImage.gameObject.SetActive(isSelectedEquipped);

            addonNameField2.SetText(baseAddon.title);
            addonNameField3.SetText(baseAddon.title);
            addonInfoField2.SetText(baseAddon.info);
            addonInfoField3.SetText(baseAddon.info);

            if (baseAddon.addonType == BaseAddon.AddonType.Premium)
            {
                addonSpannerPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)baseAddon.spannerToOpen, string.Empty));
                addonSpannerPriceField.SelfTransform.parent.gameObject.SetActive(true);
                addonMoneyPriceField.SelfTransform.parent.gameObject.SetActive(false);
            }
            else
            {
                addonMoneyPriceField.SetText(GameManager.Current.GetDetailNumberString((ulong)baseAddon.moneyPrice, "$"));
                addonSpannerPriceField.SelfTransform.parent.gameObject.SetActive(false);
                addonMoneyPriceField.SelfTransform.parent.gameObject.SetActive(true);
            }

            addonBoughtPanel.gameObject.SetActive(bought);

            addonEnoughStarsPanel.gameObject.SetActive(false);
            addonEnoughPartsPanel.gameObject.SetActive(false);
            selectedAddonButton.starsIcon.gameObject.SetActive(false);
            selectedAddonButton.partsIcon.gameObject.SetActive(false);
            if (!available)
            {
                if ((baseAddon.availability & BaseAddon.Availability.FromStars) != 0)
                {
                    addonEnoughStarsPanel.gameObject.SetActive(true);
                    addonEnoughStarsName.SetText(baseAddon.title);
                    addonEnoughStarsField.SetText(stars + "/" + baseAddon.starsToOpen);
                    selectedAddonButton.starsIcon.gameObject.SetActive(true);
                }
                else if ((baseAddon.availability & BaseAddon.Availability.ForParts) != 0)
                {
                    addonEnoughPartsPanel.gameObject.SetActive(true);
                    addonEnoughPartsName.SetText(baseAddon.title);
                    addonEnoughPartsField.SetText(parts + "/" + baseAddon.partsToOpen);

                    if (addonEnoughPartsFillSize.x == 0f)
                    {
                        addonEnoughPartsFillSize = addonEnoughPartsFill.sizeDelta;
                    }

                    addonEnoughPartsFill.sizeDelta = new Vector2(addonEnoughPartsFillSize.x * ((float)parts / (float)baseAddon.partsToOpen), addonEnoughPartsFillSize.y);
                    selectedAddonButton.partsIcon.gameObject.SetActive(true);
                }
            }

            addonAvailablePanel.gameObject.SetActive(available && !bought);

            addonInstallButton.gameObject.SetActive(bought && !isSelectedEquipped);
            addonUninstallButton.gameObject.SetActive(isSelectedEquipped && customizeAddonPosition != BaseAddon.AddonPositions.FrontRight);

            addonBuyButton.gameObject.SetActive(available && !bought);
            addonLockedButton.gameObject.SetActive(!available && !bought);

            buyAddonWindow.SetActive(true);

            addonBuyButton.button.onClick.RemoveAllListeners();
            addonBuyButton.button.onClick.AddListener(() => TryBuyAddon(stars));

            addonLockedButton.button.onClick.RemoveAllListeners();
            addonLockedButton.button.onClick.AddListener(() => TryBuyAddon(stars));

            addonInstallButton.button.onClick.RemoveAllListeners();
            addonInstallButton.button.onClick.AddListener(() => InstallAddon(stars));

            addonUninstallButton.button.onClick.RemoveAllListeners();
            addonUninstallButton.button.onClick.AddListener(() => UninstallAddon(stars));
        }

        /// <summary>
        /// Undoes the preview: an empty position is cleared again, with FrontRight getting the
        /// default wheel back, and a position with a saved addon gets it back when a different one
        /// was previewed.
        /// </summary>
        public void HideBuyAddonWindow()
        {
            addonParamsContainer.gameObject.SetActive(false);
            buyAddonWindow.SetActive(false);

            player.animController.SetNormalizedTime(0f);

            if (!playerAddons.ContainsKey(customizeAddonPosition))
            {
                player.DeleteAddon(customizeAddonPosition);

                if (customizeAddonPosition == BaseAddon.AddonPositions.FrontRight && !string.IsNullOrEmpty(player.defWheelAddonID))
                {
                    player.SetAddon(
                        customizeAddonPosition,
                        Resources.Load<BaseAddon>("FreakTruck/PlayerCars/" + selectedCarID + "/addons/" + player.defWheelAddonID));
                }
            }
            else
            {
                BaseAddon targetAddon = playerAddons[customizeAddonPosition];

                if (targetAddon != selectedAddon)
                {
                    player.DeleteAddon(customizeAddonPosition);
                    player.SetAddon(customizeAddonPosition, targetAddon);
                }
            }
        }

        /// <summary>
        /// Availability is the same test as IsAddonAvailable; an addon failing it opens the
        /// parts-progress or stars window. Premium addons cost spanners and open the spanner shop
        /// when short; others cost money and lead to the crates panel when short. A purchase is
        /// counted in the statistics and does not install the addon.
        /// </summary>
        public void TryBuyAddon(int stars)
        {
            bool isAvailable = selectedAddon.name == player.defWheelAddonID
                || availableAddons.Contains(selectedAddon.name)
                || selectedAddon.availability == BaseAddon.Availability.None
                || selectedAddon.addonType == BaseAddon.AddonType.Premium;

            if (!isAvailable)
            {
                if (selectedAddon.addonType != BaseAddon.AddonType.Premium)
                {
                    if ((selectedAddon.availability & BaseAddon.Availability.ForParts) != 0)
                    {
                        int parts = addonsParts.ContainsKey(selectedAddon.name) ? addonsParts[selectedAddon.name] : 0;

                        itemProgressIcon.sprite = selectedAddon.icon;
                        itemProgressNameField.SetText(selectedAddon.title);
                        itemProgressFill.sizeDelta = new Vector2(progressFillSize.x * ((float)parts / (float)selectedAddon.partsToOpen), progressFillSize.y);
                        itemProgressField.SetText(parts + "/" + selectedAddon.partsToOpen);

                        itemProgressWindow.OpenWindow();
                    }
                    else if ((selectedAddon.availability & BaseAddon.Availability.FromStars) != 0)
                    {
                        itemStarsField.SetText(selectedAddon.starsToOpen.ToString());
                        itemStarsWindow.OpenWindow();
                    }
                }

                return;
            }

            if (selectedAddon.addonType == BaseAddon.AddonType.Premium)
            {
                if (GameManager.PlayerSpanners >= (ulong)selectedAddon.spannerToOpen)
                {
                    GameManager.ChangeSpannersAmount(-selectedAddon.spannerToOpen);
                }
                else
                {
                    GameManager.Current.ShowSpannersShop();
                    return;
                }
            }
            else
            {
                if (GameManager.PlayerMoney >= (ulong)selectedAddon.moneyPrice)
                {
                    GameManager.ChangeMoneyAmount(-selectedAddon.moneyPrice);
                }
                else
                {
                    BeginAction(FromBuyToCrates());
                    return;
                }
            }

            GameManager.Current.PlayUISoundEffect(GameManager.Current.buyComplete);

            boughtAddons.Add(selectedAddon);
            GameManager.SetPlayerCarData(selectedCarID, playerSkinID, playerAddons, boughtAddons, boughtSkins, availableAddons, addonsParts);

            GameStatistic.BoughtAddons++;
            GameStatistic.WriteChanges();

            RedrawMoneyFields();
            RedrawSpannerFields();

            ShowBuyAddonWindow(selectedAddon, true, true, stars);
        }

        /// <summary>
        /// Saves selectedAddon at the position, overwriting any addon there, then refreshes the
        /// icons and the window.
        /// </summary>
        public void InstallAddon(int stars)
        {
            GameManager.Current.PlayUISoundEffect(changeAddonSound);

            if (playerAddons.ContainsKey(customizeAddonPosition))
            {
                playerAddons[customizeAddonPosition] = selectedAddon;
            }
            else
            {
                playerAddons.Add(customizeAddonPosition, selectedAddon);
            }
            GameManager.SetPlayerCarData(selectedCarID, playerSkinID, playerAddons, boughtAddons, boughtSkins, availableAddons, addonsParts);

            RedrawCustomizeModeAddons();
            ShowBuyAddonWindow(selectedAddon, true, true, stars);
        }

        /// <summary>
        /// Removing a position that holds nothing does nothing; the window then shows the addon as
        /// owned but not installed.
        /// </summary>
        public void UninstallAddon(int stars)
        {
            GameManager.Current.PlayUISoundEffect(changeAddonSound);

            playerAddons.Remove(customizeAddonPosition);
            GameManager.SetPlayerCarData(selectedCarID, playerSkinID, playerAddons, boughtAddons, boughtSkins, availableAddons, addonsParts);

            RedrawCustomizeModeAddons();
            ShowBuyAddonWindow(selectedAddon, true, true, stars);
        }

        /// <summary>
        /// When no music is playing yet, waits ten frames first; then fades in the first track of
        /// garageMusic with its volume offset, so musics needs at least one entry.
        /// </summary>
        private IEnumerator StartPlayMusic()
        {
            if (!GameManager.Current.MusicPlaying)
            {
                for (int i = 0; i < 10; i++)
                {
                    yield return null;
                }
            }
            currentMusic = GameManager.Current.PlayMusicWithFade(garageMusic.musics[0], garageMusic.volumeOffset);
            yield break;
        }

        /// <summary>
        /// Projects to viewport coordinates (0 to 1), scales by canvas size and shifts by pivot and
        /// half size. With pivot (0.5, 0.5) the result is (vx·w, vy·h − h), an offset from the
        /// canvas's top-left corner; e.g. a 1000×500 canvas and viewport (0.5, 0.5) give (500,
        /// −250).
        /// </summary>
        private static Vector2 WorldToCanvasPosition(RectTransform canvasRect, Camera camera, Vector3 position)
        {
            Vector2 result = camera.WorldToViewportPoint(position);

            result.x *= canvasRect.sizeDelta.x;
            result.y *= canvasRect.sizeDelta.y;

            result.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
            result.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

            result.x += canvasRect.sizeDelta.x * 0.5f;
            result.y -= canvasRect.sizeDelta.y * 0.5f;

            return result;
        }

        /// <summary>
        /// One camera pose per addon position; position and rotation are the camera's local
        /// position and Euler angles, and addonPosition is the key in customizeCameraPointsDict.
        /// </summary>
        [Serializable]
        public class GarageCameraPoint
        {
            public BaseAddon.AddonPositions addonPosition;
            public string name;
            public Vector3 position;
            public Vector3 rotation;
        }
    }
}
