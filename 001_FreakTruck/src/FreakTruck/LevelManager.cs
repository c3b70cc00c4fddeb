/*
 * Runs one driving session: builds the player's truck, streams road fragments, traffic,
 * pedestrians and effects from prefab pools, moves the player and camera each frame, scores hits
 * and distance, and ends in game over, repair or level completion. Awake publishes the instance
 * through Current. Start launches PrepareScene, which waits for the game and the location to load
 * and wires up the UI. WaitPreloader then enables per-frame OnUpdate and starts the generator
 * coroutines once the intro animation finishes. A null static campaignMission selects free mode
 * with the shared daily missions, and shared flags such as isGameOver, isCrossroadTurn and
 * isLevelComplete gate the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VacuumShaders.CurvedWorld;
using Random = UnityEngine.Random;
using FreakTruck.UI;
using FreakTruck.MainScene;
using FreakTruck.Base;
using FreakTruck.DebugMenu;
using FreakTruck.Garage;
using Alnolix.Unity.Sound;
using Alnolix.Unity.Core;
using Alnolix.Utils;

namespace FreakTruck
{
  public class LevelManager : BaseObject
  {
    /// <summary>
    /// Used only in campaign mode, where WaitPreloader plays its intro animation.
    /// </summary>
    public Helicopter startHelicopter;
    public PhysicMaterial defPhysicMaterial;
    public Material defMaterial;

    /// <summary>
    /// Static, so it survives scene reloads; it holds the location IDs cycled at crossroads, and
    /// PrepareScene may insert an event location at index 0 in free mode.
    /// </summary>
    internal static List<string> levelIds = new List<string> { "TownLevel3" };
    /// <summary>
    /// Static daily missions shared with the rest of the game; PrepareScene sorts them by
    /// difficulty so that index i matches dailyBars[i] and the daily box lists.
    /// </summary>
    internal static List<BaseMission> dailyMissions = new List<BaseMission>();
    internal const float defaultDamage = 75f;
    /// <summary>
    /// When this is null at scene start, PrepareScene sets freeMode; otherwise the level plays this
    /// single campaign mission.
    /// </summary>
    internal static BaseMission campaignMission;
    internal static int levelNum;
    internal GameManager.GameLocation currentLocation;
    internal int levelIdNum;

    [BeginGroup("Daily Missions UI")]
    public FakeShadowedText dailySpannersField;
    public BaseGarageButton showDailyMissionsInfo;
    public List<Image> incompleteDailyBoxes;
    public List<Image> completeDailyBoxes;
    public List<Image> dailyBoxesLock;
    public List<Image> percentDailyImages;
    public List<FakeShadowedText> percentDailyFields;
    public List<Image> dailyBars;
    public Image campaignBar;
    public BaseGarageButton campaignBarButton;
    public FakeShadowedText goalsField;
    public Image goalsCrossIcon;
    public AnimationController dailyMedalAnim;
    public UIWindow dailyCongratsWindow;
    public BaseGarageButton dailyCongratsClose;
    public Image crateIcon;
    public AnimationController crateIconAnim;
    /// <summary>
    /// Full-size bar dimensions captured before any scaling; UpdateCanvas multiplies their height
    /// by mission progress on each refresh.
    /// </summary>
    internal List<Vector2> dailyBarsSizes;
    internal Vector2 campaignBarSize;

    [BeginGroup("UI")]
    public Canvas levelCanvas;
    public RectTransform levelCanvasTransform;
    public Image gamePanel;
    public RectTransform messagesTransform;

    public GameObject leftCrossroadButton;
    public Image leftCrossroadIcon;
    public FakeShadowedText leftCrossroadField;
    public GameObject rightCrossroadButton;
    public Image rightCrossroadIcon;
    public FakeShadowedText rightCrossroadField;

    public FakeShadowedText playerPointsField;
    public FakeShadowedText playerScoresField;
    public FakeShadowedText playerSpannersField;
    public Image playerSpannersIcon;
    public BaseGarageButton pauseButton;
    public UIWindow pausePanel;
    public FakeShadowedText pausePointsField;
    public FakeShadowedText pauseScoresField;
    public FakeShadowedText pauseSpannersField;
    public BaseGarageButton pauseShopButton;
    public BaseGarageButton pauseMenuButton;
    public BaseGarageButton pauseSettingsButton;
    public BaseGarageButton pauseResumeButton;
    public Image pauseFreePanel;
    public Image pauseCampaignPanel;
    public FakeShadowedText campaignMissionField;
    public Image campaignMissionIncomplete;
    public Image campaignMissionComplete;
    public GameMessage comboMessagePrefab;
    public GameMessage scoresMessagePrefab;

    public RectTransform healthBar;
    public Image healthBarFill;

    public GameObject bonusIndicator;
    public Image bonusIcon;
    public Image bonusWarning;
    public Image bonusFill;
    public FakeShadowedText bonusTimeField;

    public RectTransform skillBarBg;
    public SkillBar skillBarFirst;
    public SkillBar skillBarPref;
    public float firstSkillBarInterval;
    public float secondSkillBarInterval;
    public float bgSkillBarSizeOffset;
    public Image skillIcon;

    public AnimationController healthAlarm;
    public AnimationController skillSignal;
    public AnimationController timeShiftAnim;

    internal List<SkillBar> activeSkillBars = new List<SkillBar>();
    internal Dictionary<float, List<Building>> sortedBuilding = new Dictionary<float, List<Building>>();
    internal Dictionary<float, List<Building>> sortedSmallBuilding = new Dictionary<float, List<Building>>();

    [BeginGroup("Sounds")]
    public AudioClip skillOneCharge;
    public AudioClip skillFullCharge;
    public AudioClip healthWarningSound;
    public AudioClip dailyCompleteSound;
    public AudioClip campaignCompleteSound;
    public AudioClip dashSkillSound;
    public AudioClip levelUpSound;
    public AudioClip startDriftSound;
    public AudioClip foundCrateSound;
    public List<MainSceneManager.MusicGroup> looseMusics = new List<MainSceneManager.MusicGroup>();

    [BeginGroup("UI Effects")]
    public Image slowMoGlowScreenImage;
    public Image bonusGlowScreenImage;
    public float minBonusGlowScreenAlpha;
    public float maxBonusGlowScreenAlpha = 1f;
    public float bonusGlowSpeed = 5f;
    internal Color bonusGlowScreenColor = Color.clear;
    internal float currentBonusGlowPower;
    internal float bonusGlowTimer;
    /// <summary>
    /// Eased toward currentBonusGlowPower each frame in OnUpdate; together with the min and max
    /// alphas it sets how far the screen glow swings.
    /// </summary>
    float bonusGlowPower;
    float minBonusGlowAlpha = 1f;
    float maxBonusGlowAlpha = 1f;
    float bonusGlowAlpha;

    private static LevelManager current;

    public static LevelManager Current
    {
      get { return current; }
    }

    /// <summary>
    /// Keys name active pause sources such as "gamePause" and "debugMenu". Time.timeScale is
    /// restored, and the camera moves, only while this is empty. Add throws on a duplicate key, so
    /// each source must register once.
    /// </summary>
    internal Dictionary<string, bool> pauseStates = new Dictionary<string, bool>();
    /// <summary>
    /// Set true in PrepareScene and cleared when the rewarded-video callback returns, so the ad
    /// repair is offered once per scene load.
    /// </summary>
    private bool canRepairFromAds;

    internal bool freeMode = true;

    [BeginGroup("Camera")]
    public Camera playerCamera;
    public Transform playerCameraTransform;
    public Transform skyboxContainer;
    public Transform skyboxTransform;
    public Renderer skyboxRenderer;
    public float skyBoxNormXAngle = 20f;
    public float skyBoxGrowXAngle = 18f;
    public float skyboxRotationSpeed = 0.1f;
    public float skyboxGameoverXAngle = 15f;
    public float cameraLaneFactor = .67f;
    public float cameraHeight = 2.16f;
    public float cameraDistance = 4;
    public Vector3 cameraAngle = new Vector3(0, 0, 0);
    public float cameraFollowSpeed = 5;
    public float cameraShakePower = 0.1f;
    public float cameraShakeTime = 0.3f;
    public int cameraShakeSpeed = 40;
    public float cameraRotatePower = 15f;
    public float cameraRotateTime = 3;
    public float cameraRotateSpeed = 0.5f;
    internal float skyboxXAngle;
    IEnumerator shakeCameraAction1;
    IEnumerator shakeCameraAction2;
    Vector3 shakePosition;
    Vector3 shakeAngle;
    float shakeRotatePow;
    [BeginGroup("Options")]
    public float playerY = .1f;
    public float roadGenDistance = 20;
    public int roadGenAmount = 3;
    public float laneWidth = 1f;
    public float changeLaneSpeed = 5;
    public AnimationCurve changeLaneCurve;
    public float speedUpTime = 2;
    public float maxSpeedMultiplier = 20;
    public float colorSchemeTime = 20;
    public float nearMissDistance = 1;
    internal PlayerVehicle player;

    [BeginGroup("Scores")]
    public float roadScores = 1;
    public double playerScores = 0;
    public float scoreBonus = 1f;
    public float nearMissScores = 100f;
    public float heavyBumpScores = 30f;
    /// <summary>
    /// Whole distance units travelled, fed from playerPointBuffer; shown as km by dividing by 1000.
    /// </summary>
    public ulong playerPoints = 0;
    public float playerXP = 0;
    /// <summary>
    /// Fractional distance not yet moved into playerPoints.
    /// </summary>
    internal float playerPointBuffer = 0;

    [BeginGroup("Debug")]
    public Button debugMenuButton;
    public LevelDebugMenu debugMenuPrefab;
    internal LevelDebugMenu debugMenu;
    internal Dictionary<Texture, Material> cachedMaterials = new Dictionary<Texture, Material>();

    [BeginGroup("Bonuses")]
    public BonusBox bonusBoxPrefab;
    public AnimationCurve bonusSpawnTimeCurve;
    public float bonusSpawnTime;
    internal BonusManager bonusManager;
    /// <summary>
    /// Multiplies playerPoints whenever distance is converted into money: in SaveGameScores, in
    /// star checks and in per-location statistics.
    /// </summary>
    internal float fromScoreToMoney;

    /// <summary>
    /// Pools keyed by prefab; each queue holds inactive instances of that prefab for the Spawn
    /// methods below to reuse.
    /// </summary>
    internal Dictionary<RoadFragment, Queue<RoadFragment>> cachedRoads = new Dictionary<RoadFragment, Queue<RoadFragment>>();
    internal Dictionary<Building, Queue<Building>> cachedBuilds = new Dictionary<Building, Queue<Building>>();
    internal Dictionary<StreetLight, Queue<StreetLight>> cachedStreetLights = new Dictionary<StreetLight, Queue<StreetLight>>();
    internal Dictionary<SmallObject, Queue<SmallObject>> cachedSmallObjects = new Dictionary<SmallObject, Queue<SmallObject>>();

    internal HashSet<RoadFragment> spawnedRoads = new HashSet<RoadFragment>();
    internal RoadFragment lastSpawnerRoad;

    internal Dictionary<AIVehicle, Queue<AIVehicle>> cachedCars = new Dictionary<AIVehicle, Queue<AIVehicle>>();
    internal HashSet<AIVehicle> spawnedCars = new HashSet<AIVehicle>();
    internal Dictionary<IPhysical, AIVehicle> spawnedCarsDict = new Dictionary<IPhysical, AIVehicle>();
    internal Dictionary<IPhysical, Dictionary<int, Queue<AIVehiclePart>>> cachedCarsParts = new Dictionary<IPhysical, Dictionary<int, Queue<AIVehiclePart>>>();
    internal HashSet<AIVehiclePart> spawnedCarsParts = new HashSet<AIVehiclePart>();

    internal Dictionary<AIHuman, Queue<AIHuman>> cachedHumans = new Dictionary<AIHuman, Queue<AIHuman>>();
    internal HashSet<AIHuman> spawnedHumans = new HashSet<AIHuman>();
    internal Dictionary<IPhysical, AIHuman> spawnedHumansDict = new Dictionary<IPhysical, AIHuman>();

    internal Dictionary<BonusBox, Queue<BonusBox>> cachedBonusBoxes = new Dictionary<BonusBox, Queue<BonusBox>>();
    internal HashSet<BonusBox> spawnedBonusBoxes = new HashSet<BonusBox>();
    internal HashSet<BonusBox> spawnedUndeadBonusBoxes = new HashSet<BonusBox>();

    internal Dictionary<DelayEffect, Queue<DelayEffect>> cachedEffects = new Dictionary<DelayEffect, Queue<DelayEffect>>();
    internal HashSet<DelayEffect> spawnedEffects = new HashSet<DelayEffect>();

    internal Dictionary<GameMessage, Queue<GameMessage>> cachedMessages = new Dictionary<GameMessage, Queue<GameMessage>>();
    internal Dictionary<GameBullet, Queue<GameBullet>> cachedBullets = new Dictionary<GameBullet, Queue<GameBullet>>();

    internal Dictionary<GameObject, IPhysical> colliderObjects = new Dictionary<GameObject, IPhysical>();

    /// <summary>
    /// Money earned per object but not yet banked; RemoveScoreObject moves it into playerScores.
    /// </summary>
    internal Dictionary<GameObject, float> mainScoresObjects = new Dictionary<GameObject, float>();
    internal Dictionary<GameObject, float> comboScoresObjects = new Dictionary<GameObject, float>();
    /// <summary>
    /// Distinct objects counted in the current chain; every tenth new member can trigger a combo
    /// message.
    /// </summary>
    internal HashSet<GameObject> comboObjects = new HashSet<GameObject>();
    float mainScoresToAdd;
    float comboScoresToAdd;
    /// <summary>
    /// Maps a combo count to the time its message was last shown, so the same count is announced at
    /// most once every ten seconds.
    /// </summary>
    internal Dictionary<int, float> countComboTimer = new Dictionary<int, float>();

    [BeginGroup("Colliders Distance")]
    public float enableRoadColliderDistance = 20;
    public float enableCarColliderDistance = 20;
    /// <summary>
    /// Roads found behind the player during one EnableNearColliders pass; they are reset at the
    /// start of the next pass.
    /// </summary>
    readonly HashSet<RoadFragment> readyToResetRoads = new HashSet<RoadFragment>();

    /// <summary>
    /// Z used to place a road fragment when there is no previous one to attach to.
    /// </summary>
    internal float roadGenPosition;
    /// <summary>
    /// Z of the last spawned crossroad; OnUpdate measures road ends against it and
    /// levelOptions.crossroadInterval.
    /// </summary>
    internal float lastCrossRoadPoint;

    /// <summary>
    /// Grows by speedUpTime per second in OnUpdate up to maxSpeedMultiplier; it also scales scores,
    /// collider polling and car timing.
    /// </summary>
    internal float speedMultiplier = 1f;
    internal float scoreMultiplier = 1f;
    internal float crossroadTimer;

    /// <summary>
    /// timeSlowdown divides the global time scale (Time.timeScale = 1 / timeSlowdown), while
    /// playerSlowdown scales only player movement, the lane timer and animation speed.
    /// </summary>
    internal float timeSlowdownDefault = 1f;
    internal float playerSlowdownDefault = 1f;
    internal float timeSlowdown = 1f;
    internal float playerSlowdown = 1f;
    internal float changeLaneTimer = 0;
    float playTimer = 0;
    bool justswiped;
    internal Vector3 playerPos;

    internal bool isCrossroadSpawned;
    internal CrossroadFragment currentCrossroad;
    internal List<BaseBonusKit> foundBonusKits = new List<BaseBonusKit>();
    internal float nextBonusTimer;

    [BeginGroup("Humans Generation")]
    public Transform humansContainer;
    public float humanGenerateDistance = 30;
    public float humanMaxGenInterval = 5;
    public float humanMinGenInterval = 1;
    public float humanForceGenRandom = 0.3f;
    public AnimationCurve humanenCurve;

    [BeginGroup("Cars Generation")]
    public Transform carsContainer;
    public float backCarRemovePoint = 2;
    public float maxDifficulty = 100;
    public float difficultySpeedUp = 0.1f;
    public float carGenerateDistance = 30;
    public float carGenerateStep = 0.3f;
    public float carTurnDistance = 2;
    [Range(0, 1)]
    public float carTurnChance = 1;
    internal float carGenPosition;
    internal float difficulty;
    internal float difficultyFactor;
    internal float lastHeavyTime;
    /// <summary>
    /// One entry per lane index from -2 to 2, each starting at float.MaxValue; nearHeavyVehicle
    /// below uses the same keys.
    /// </summary>
    internal Dictionary<int, float> nearHeavyPosition = new Dictionary<int, float>
    {
      { -2, float.MaxValue },
      { -1, float.MaxValue },
      {  0, float.MaxValue },
      {  1, float.MaxValue },
      {  2, float.MaxValue }
    };
    internal Dictionary<int, AIVehicle> nearHeavyVehicle = new Dictionary<int, AIVehicle>
    {
      { -2, null },
      { -1, null },
      {  0, null },
      {  1, null },
      {  2, null }
    };
    /// <summary>
    /// Weights for light, heavy and bike cars, read as carType 0, 1 and 2 in GenerateCars. This set
    /// has zero heavy weight and is used shortly after a heavy car spawns.
    /// </summary>
    int[] onlyLightCarTypeChances = new int[] { 50, 0, 5 };
    /// <summary>
    /// Replaced from the level options each time GenerateCars starts.
    /// </summary>
    int[] carTypeChances = new int[] { 50, 10, 5 };
    /// <summary>
    /// Weights for groups of one, two or three cars; entries 1 and 2 are recomputed from
    /// difficultyFactor before each draw.
    /// </summary>
    int[] carGroupChances = new int[] { 50, 10, 5 };

    internal float colorSchemeTimer;
    int colorSchemeNum;
    internal ColorSchemeType currentColorScheme = ColorSchemeType.RedScheme;

    internal LevelOptions levelOptions;

    [BeginGroup("CurvedWorld Options")]
    public CurvedWorld_Controller curvedWorldController;
    public float worldCurveFactor = -4;
    public float worldTurnLimit = 5f;
    float bendX;
    float newBendX;
    float bendY;
    float newBendY;
    float nowBendY;
    float bendTimer;
    float bendTime;
    float bendProgress;
    float skyBoxAngle;
    IEnumerator turnWorldAction;

    internal LocationLoader locationLoader;

    [BeginGroup("Effects")]
    public DelayEffect clashEffectPrefab;
    public DelayEffect[] explodeEffectPrefab;

    internal Quaternion defaultCamRotation;

    internal LayerMask playerBonusLayer;

    internal string playerCarID = null;
    internal PlayerVehicle playerPrefab;
    internal int sceneMusicsTracksNum;
    internal int sceneMusicsNum;
    internal GameSound currentMusic;
    IEnumerator musicAction;
    internal Vector2 maxHealthBarFill;
    /// <summary>
    /// A 1 at index i marks a daily mission that CheckPossible rejected; UpdateCanvas then draws
    /// that bar at full height.
    /// </summary>
    private int[] dailyImpossible = new int[15];

    internal PlayerSkills playerSkills;
    internal float startGameTime;
    internal float startLocationTime;
    internal float startLocationDistance;
    internal double startLocationMoney;
    float lastLaneDirectionRandom;
    [BeginGroup("Game over")]
    public Transform gameoverPlace;
    public Transform gameoverCameraPoint;
    public Transform gameoverRoadPoint;
    public Transform gameoverPlayerPoint;
    public Transform gameoverWheelPoint;
    public Transform gameoverCar1Point;
    public GameObject gameoverCar1Fire;
    public Transform gameoverCar2Point;
    public GameObject gameoverCar2Fire;
    public float gameoverCameraPerspective = 100;
    public float gameoverReplaceTime = 0.3f;
    public float gameoverExplodeTime = 0.6f;
    public Image gameoverPanel;
    public FakeShadowedText gameoverPointsField;
    public FakeShadowedText gameoverScoresField;
    public FakeShadowedText gameoverLevelField;
    public BaseGarageButton gameoverRepairChooseBtn; //кнопка "выбрать способ"
    public BaseGarageButton gameoverRepairSpannersBtn;
    public GameObject gameoverRepairFree; //галочка-иконка безплатной чинки
    public FakeShadowedText gameoverRepairSpannersField;
    public UIWindow gameoverRepairChooseWindow;
    public BaseGarageButton gameoverRepairFreeBtn;
    public BaseGarageButton gameoverRepairPayBtn;
    public FakeShadowedText gameoverRepairPayField;
    public BaseGarageButton gameoverRepairChooseClose;
    public RectTransform gameoverLevelFill;
    public BaseGarageButton gameoverMenuButton;
    public BaseGarageButton gameoverReplayButton;

    public UIWindow levelCompletePanel;
    public Image levelCompleteKitIcon;
    public Image levelCompleteKitLock;
    public BaseGarageButton levelCompleteOkButton;

    public AnimationController gameOverWinAnim;
    public AnimationController wastedBlinkAnim;
    public AnimationController levelUpAnim;
    public FakeShadowedText levelUpField;
    public FakeShadowedText levelUpRewardField;
    public LevelUpKitSlot levelUpKitPrefab;
    public BaseGarageButton levelUpCloseButton;
    public BaseGarageButton gameOverBlockButton;
    internal List<LevelUpKitSlot> levelUpKitSlots = new List<LevelUpKitSlot>();
    float iterateLevelBarSpeed = 1;

    [BeginGroup("Statistic")]
    public BaseGarageButton statisticOpenButton;
    public StatisticPanel statisticPanel;
    public BaseGarageButton statisticCloseButton;

    internal bool showFoundBonusKits;
    /// <summary>
    /// Found kits that would push their type past the closed-crate limit, grouped by type; any
    /// still listed when ShowFoundBonusKits ends are discarded.
    /// </summary>
    internal Dictionary<BonusKitType, List<BaseBonusKit>> overFlowCrates = new Dictionary<BonusKitType, List<BaseBonusKit>>();
    BonusKitType currentFoundKitType;

    internal RoadFragment gameoverRoadFragment;
    internal bool isGameStarted;
    internal bool isGameOver = false;
    internal Vector3 repairPlayerPos;
    internal float repairCameraPerspective;

    /// <summary>
    /// The original parent and local pose of the road fragment (and, below, the wheel) moved onto
    /// the game-over set, so DoRepairAfterGameOver can put them back.
    /// </summary>
    internal Transform gmRoadParent;
    internal Vector3 gmRoadPosition;
    internal Quaternion gmRoadRotation;

    internal Transform playerWheelParent;
    internal Vector3 playerWheelPosition;
    internal Quaternion playerWheelRotation;
    Vector2 gameoverFillSize;

    bool isLooseMusic;
    internal int repairCount;
    /// <summary>
    /// Escalating spanner prices; repairPriceIndex advances after each paid repair and stops at the
    /// last entry.
    /// </summary>
    public int[] repairPrices;
    internal int repairPriceIndex;
    AIVehicle gmCar1;
    AIVehicle gmCar2;
    /// <summary>
    /// Side picked with a crossroad button (negative for left, positive for right), or 0 when none
    /// is picked; OnUpdate starts CrossroadTurn with it once the player passes the turn point.
    /// </summary>
    internal int waitCrossroadTurn;
    internal bool isCrossroadTurn;
    internal bool isLevelComplete;

    /// <summary>
    /// Position in the enumeration order of playerSkills.skillsDict, which ChangeSkillType uses to
    /// cycle through skills.
    /// </summary>
    int currentSkillNumber = 5;
    internal SkillType currentSkillType;
    internal BaseSkill currentSkill;

    internal Dictionary<BonusType, BaseBonus> bonusDict;
    internal List<BaseBonus> bonusList;
    internal List<BaseBonus> notUndeadBonusList;

    /// <summary>
    /// The same four types are removed from notUndeadBonusList in PrepareScene.
    /// </summary>
    internal static HashSet<BonusType> undeadBonusTypes = new HashSet<BonusType>
    {
      BonusType.Grow, BonusType.Shell, BonusType.Shrink, BonusType.Warp
    };

    Vector2 lastMousePos;
    Vector2 swipeStartPos;
    TouchPhase lastTouchPhase;


    /// <summary>
    /// Objects queued for reset; OnUpdate resets and clears them only after it finishes looping
    /// over the matching spawned set.
    /// </summary>
    internal HashSet<AIVehicle> carsToDestroy = new HashSet<AIVehicle>();
    internal HashSet<AIHuman> humansToDestroy = new HashSet<AIHuman>();
    internal HashSet<BonusBox> bonusesToDestroy = new HashSet<BonusBox>();

    internal Vector3 lastPlayerPos;

    /// <summary>
    /// Throttles SetDamageFire during regeneration to once every 0.1 seconds after the first
    /// countdown runs out.
    /// </summary>
    internal float setPlayerFireTimer = 0.3f;

    internal bool IsScriptScene
    {
      // True during scripted sequences; the car and pedestrian generators pause while it holds,
      // and CrossroadTurn refuses to start.
      get { return isCrossroadTurn || isLevelComplete; }
    }

    internal bool CanRepairFromAds
    {
      // Needs both the once-per-scene flag and some network reachability.
      get { return canRepairFromAds && Application.internetReachability != NetworkReachability.NotReachable; }
    }

    /// <summary>
    /// Refreshes the pause panel's daily mission boxes. The loop runs to completeDailyBoxes.Count
    /// and indexes dailyMissions and the other lists with the same i, so each of them needs at
    /// least that many entries. The percentage is floored, so progress 0.456 shows as 45%.
    /// </summary>
    internal void PrepareDailyMissionsUI()
    {
      for (int i = 0; i < completeDailyBoxes.Count; i++)
      {
        BaseMission mission = dailyMissions[i];
        incompleteDailyBoxes[i].enabled = !mission.IsComplete;
        completeDailyBoxes[i].gameObject.SetActive(mission.IsComplete);
        Image completeBox = completeDailyBoxes[i];
        bool isKitOpened;
        Sprite kitIcon = mission.GetBonusKitIcon(out isKitOpened);
        incompleteDailyBoxes[i].sprite = kitIcon;
        completeBox.sprite = kitIcon;
        dailyBoxesLock[i].enabled = !isKitOpened;
        percentDailyImages[i].fillAmount = mission.Progress;
        percentDailyFields[i].SetText(Mathf.FloorToInt(mission.Progress * 100f).ToString() + "%");
      }
    }

    internal void UpdateQuality()
    {
      // Sets a fixed shadow distance at scene start, whatever the quality level.
      QualitySettings.shadowDistance = 10f;
    }

    /// <summary>
    /// Restarts the skill signal animation from its beginning and hides it again once the
    /// controller stops playing; each call starts the signal over.
    /// </summary>
    internal IEnumerator PlaySkillSignal()
    {
      skillSignal.gameObject.SetActive(true);
      skillSignal.SetNormalizedTime(0);
      skillSignal.IsPlaying = true;
      while (skillSignal.IsPlaying)
      {
        yield return null;
      }
      skillSignal.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the screen glow in the given colour. Alpha begins at zero, and OnUpdate then
    /// oscillates it between minBonusGlowScreenAlpha and maxBonusGlowScreenAlpha times alphaMult.
    /// For example, a maximum of 1 with alphaMult 0.5 caps the glow at half opacity.
    /// </summary>
    internal void StartBonusGlow(Color color, float alphaMult)
    {
      bonusGlowScreenColor = color;
      bonusGlowScreenColor.a = 0;
      minBonusGlowAlpha = minBonusGlowScreenAlpha;
      maxBonusGlowAlpha = maxBonusGlowScreenAlpha * alphaMult;
      currentBonusGlowPower = 1;
      bonusGlowTimer = 0;
    }

    internal void StopBonusGlow()
    {
      // A power of zero makes OnUpdate fade the glow alpha back to zero rather than cutting it
      // off.
      currentBonusGlowPower = 0;
    }

    /// <summary>
    /// Pausing sets isGameOver, which stops OnUpdate's gameplay, the generators and the button
    /// handlers. It also freezes time and registers the "gamePause" key. Unpausing restores 1 /
    /// timeSlowdown only when no other pause key remains. Buttons check isGameOver before pausing,
    /// because a second pause would add the same key again.
    /// </summary>
    internal void SetGamePause(bool pause)
    {
      if (pause)
      {
        isGameOver = true;
        Time.timeScale = 0;
        pausePointsField.SetText((playerPoints / 1000f).ToString("f2") + " km");
        PrepareDailyMissionsUI();
        pausePanel.OpenWindow();
        pauseStates.Add("gamePause", true);
        goalsCrossIcon.gameObject.SetActive(false);
      }
      else
      {
        pausePanel.CloseWindow();
        isGameOver = false;
        pauseStates.Remove("gamePause");
        if (pauseStates.Count == 0)
        {
          Time.timeScale = 1 / timeSlowdown;
        }
      }
    }

    internal void OnPlayerMoneyAdded(ulong count)
    {
    }

    internal void OnPlayerSpannersAdded(ulong count)
    {
      // Keeps every spanners label in step and, during game over, re-evaluates which repair button
      // to offer.
      UpdateSpannersText(GameManager.PlayerSpanners);
      if (isGameOver)
      {
        RedrawRepairButton();
      }
    }

    /// <summary>
    /// Turns raw scores into money: multiplies by scoreBonus, scoreMultiplier and the player's
    /// moneyMultiply, adds the skill's flat bonuses while a skill is active, then rounds. For
    /// example, 40 raw with factors 1, 2.5 and 1.2 gives 120. With chargeSkill set, the skill also
    /// gains raw / 10 charge, here 4.
    /// </summary>
    internal float CalculateScores(float scores, bool chargeSkill)
    {
      if (currentSkill != null)
      {
        if (chargeSkill)
        {
          currentSkill.AddCharge(scores / 10f, false);
        }
        if (currentSkill.IsActive)
        {
          return Mathf.Round(scores * scoreBonus * scoreMultiplier * player.moneyMultiply + currentSkill.scoreBonus + BaseSkill.globalScoreBonus);
        }
      }
      return Mathf.Round(scores * scoreBonus * scoreMultiplier * player.moneyMultiply);
    }

    internal void AddPlayerScores(float addedScores)
    {
      // Banks the money, then reports it to every daily mission in free mode or to the campaign
      // mission otherwise.
      playerScores += addedScores;
      if (freeMode)
      {
        foreach (var item in dailyMissions)
        {
          item.OnPlayerGetMoney(addedScores);
        }
      }
      else
      {
        campaignMission.OnPlayerGetMoney(addedScores);
      }
    }

    /// <summary>
    /// Shows a floating money number at a world position. The value always passes through
    /// CalculateScores but is banked only when onlyEffect is false. A position more than one unit
    /// behind the player still banks but shows nothing.
    /// </summary>
    internal void AddPlayerScores(float scores, Color color, Vector3 position, bool onlyEffect = true)
    {
      scores = CalculateScores(scores, false);
      if (!onlyEffect)
      {
        AddPlayerScores(scores);
      }
      if (position.z - playerPos.z < -1)
      {
        return;
      }
      // Viewport coordinates from 0 to 1 become offsets from the canvas centre. For example,
      // viewport (0.75, 0.5) on an 800 by 600 canvas gives (200, 0); flyHeight is then 300 and the
      // fly width 200, the distances to the top and right edges.
      Vector2 viewportPos = playerCamera.WorldToViewportPoint(position);
      Vector2 canvasPos = new Vector2(
        viewportPos.x * levelCanvasTransform.sizeDelta.x - levelCanvasTransform.sizeDelta.x * 0.5f,
        viewportPos.y * levelCanvasTransform.sizeDelta.y - levelCanvasTransform.sizeDelta.y * 0.5f);
      GameMessage message = CreateGameMessage(scoresMessagePrefab, color, scores.ToString());
      message.flyHeight = levelCanvasTransform.sizeDelta.y / 2 - canvasPos.y;
      message.minFlyWidth = message.maxFlyWidth = levelCanvasTransform.sizeDelta.x / 2 - canvasPos.x;
      message.startPosition = canvasPos;
      message.ReuseEffect();
    }

    internal void UpdateSpannersText(ulong spanners)
    {
      string spannersText = GameManager.Current.GetDetailNumberString(spanners, string.Empty);
      playerSpannersField.SetText(spannersText);
      // The icon sits 10 units further left than the text's preferred width, so it moves with the
      // text as the number grows.
      playerSpannersIcon.rectTransform.anchoredPosition = new Vector2(-10f - playerSpannersField.generalText.preferredWidth, playerSpannersIcon.rectTransform.anchoredPosition.y);
      dailySpannersField.SetText(spannersText);
      pauseSpannersField.SetText(spannersText);
    }

    /// <summary>
    /// Records a crate found during the run, plays the found sound and replays the crate icon
    /// animation with the closed icon of its type. Unknown types fall back to the simple icon.
    /// </summary>
    internal void AddFoundBonusKit(BaseBonusKit kit)
    {
      foundBonusKits.Add(kit);
      GameManager.Current.PlayUISoundEffect(foundCrateSound);
      switch (kit.KitType)
      {
        case BonusKitType.Simple:
          crateIcon.sprite = GameManager.Current.simpleKitCloseIcon;
          break;
        case BonusKitType.Metal:
          crateIcon.sprite = GameManager.Current.metalKitCloseIcon;
          break;
        case BonusKitType.Gold:
          crateIcon.sprite = GameManager.Current.goldKitCloseIcon;
          break;
        case BonusKitType.Diamond:
          crateIcon.sprite = GameManager.Current.diamondKitCloseIcon;
          break;
        default:
          crateIcon.sprite = GameManager.Current.simpleKitCloseIcon;
          break;
      }
      crateIconAnim.SetNormalizedTime(0);
      crateIconAnim.IsPlaying = true;
    }

    /// <summary>
    /// Holds money against an object until RemoveScoreObject banks it. Combo money goes to
    /// comboScoresObjects and does not charge the skill. Direct money goes to mainScoresObjects,
    /// charges the skill, and reports the whole pending total to missions as money destroyed at
    /// once. Repeat calls for the same object add up. A score of zero is ignored, so such an object
    /// never joins the chain.
    /// </summary>
    internal void AddScoreObject(GameObject go, float scores, bool fromCombo = true)
    {
      if (scores == 0) return;

      scores = CalculateScores(scores, !fromCombo);
      if (fromCombo)
      {
        if (comboScoresObjects.ContainsKey(go))
        {
          comboScoresObjects[go] += scores;
        }
        else
        {
          comboScoresObjects.Add(go, scores);
        }
        comboScoresToAdd += scores;
      }
      else
      {
        if (mainScoresObjects.ContainsKey(go))
        {
          mainScoresObjects[go] += scores;
        }
        else
        {
          mainScoresObjects.Add(go, scores);
        }
        mainScoresToAdd += scores;

        if (freeMode)
        {
          foreach (var item in dailyMissions)
          {
            item.OnSameTimeDestroyedMoney(mainScoresToAdd + comboScoresToAdd);
          }
        }
        else
        {
          campaignMission.OnSameTimeDestroyedMoney(mainScoresToAdd + comboScoresToAdd);
        }
      }

      // Only the first score for an object extends the chain. At counts 10, 20, 30 and so on a
      // message can appear. A count seen for the first time has a stored time of 0, so it shows as
      // soon as Time.time reaches 10.
      if (comboObjects.Add(go))
      {
        if (comboObjects.Count % 10 == 0)
        {
          float lastComboTime;
          if (!countComboTimer.TryGetValue(comboObjects.Count, out lastComboTime))
          {
            countComboTimer.Add(comboObjects.Count, Time.time);
          }
          if (Time.time - lastComboTime >= 10)
          {
            GameMessage message = CreateGameMessage(comboMessagePrefab, BaseCombo.limeGreenColor, comboObjects.Count + " in a row!");
            message.startPosition = comboMessagePrefab.selfRectTransform.anchoredPosition;
            message.ReuseEffect();
            countComboTimer[comboObjects.Count] = Time.time;
          }
        }
      }
    }

    /// <summary>
    /// Banks both pending amounts for the object through AddPlayerScores, removes them from the
    /// on-screen pending total and drops the object from the chain. Unknown objects are ignored.
    /// </summary>
    internal void RemoveScoreObject(GameObject go)
    {
      if (mainScoresObjects.ContainsKey(go))
      {
        float scores = mainScoresObjects[go];
        mainScoresToAdd -= scores;
        AddPlayerScores(scores);
        mainScoresObjects.Remove(go);
      }
      if (comboScoresObjects.ContainsKey(go))
      {
        float scores = comboScoresObjects[go];
        comboScoresToAdd -= scores;
        AddPlayerScores(scores);
        comboScoresObjects.Remove(go);
      }
      comboObjects.Remove(go);
    }

    /// <summary>
    /// Refreshes HUD text, mission bars and the health bar in a loop for the life of the scene.
    /// Money shows banked playerScores plus the pending total. Bar heights scale with progress
    /// capped at 1; for example, progress 0.4 on a bar 200 high gives 80.
    /// </summary>
    IEnumerator UpdateCanvas()
    {
      while (true)
      {
        playerScoresField.SetText(Variables.GetTextVar("main", "money") + ": " + GameManager.Current.GetDetailNumberString((ulong)playerScores, "$")
          + " +" + GameManager.Current.GetDetailNumberString((ulong)(mainScoresToAdd + comboScoresToAdd), "$"));
        pauseScoresField.SetText(GameManager.Current.GetDetailNumberString((ulong)playerScores, "$"));
        playerPointsField.SetText((playerPoints / 1000f).ToString("f2") + " km");

        if (freeMode)
        {
          for (int i = 0; i < dailyBars.Count; i++)
          {
            Vector2 barSize = dailyBarsSizes[i];
            float progress = dailyMissions[i].Progress;
            barSize.y *= progress > 1 || dailyImpossible[i] == 1 ? 1 : progress;
            dailyBars[i].rectTransform.sizeDelta = barSize;
          }
        }
        else
        {
          Vector2 barSize = campaignBarSize;
          float progress = campaignMission.Progress;
          barSize.y *= progress > 1 ? 1 : progress;
          campaignBar.rectTransform.sizeDelta = barSize;
        }

        // Health drains the fill from the top by lowering its upper edge. At half health
        // offsetMax.y is minus half the full bar height, and the colour sits halfway from red to
        // green.
        float healthFactor = player.baseHealth / player.maxHealth;
        Vector2 healthOffset = Vector2.zero;
        healthOffset.y = -maxHealthBarFill.y * (1 - healthFactor);
        healthBarFill.rectTransform.offsetMax = healthOffset;
        healthBarFill.color = Color.Lerp(Color.red, Color.green, healthFactor);

        if (currentSkill != null)
        {
          BaseSkill.RedrawScales();
        }
        yield return 0.1f;
      }
    }

    IEnumerator StartPlayMusic()
    {
      // When no music is playing yet, waits ten frames first; the completion callback set
      // afterwards chains the following tracks.
      if (!GameManager.Current.MusicPlaying)
      {
        for (int i = 0; i < 10; i++)
        {
          yield return null;
        }
      }
      currentMusic = GameManager.Current.PlayMusicWithFade(locationLoader.musics[sceneMusicsTracksNum].musics[sceneMusicsNum], locationLoader.musics[sceneMusicsTracksNum].volumeOffset);
      currentMusic.onSoundComplete = OnMusicComplete;
    }

    /// <summary>
    /// Advances to the next track in the current group. After the group's last track it moves to
    /// the next group, wrapping to 0, and fades that in through ChangeMusicTracks. With a single
    /// group the index wraps inside it and resumes at its second track, or at its first if the
    /// group has only one. A new track starts only while GameManager still reports currentMusic as
    /// current.
    /// </summary>
    void OnMusicComplete(GameSound gameSound, float timeOffset)
    {
      sceneMusicsNum++;
      if (sceneMusicsNum == locationLoader.musics[sceneMusicsTracksNum].musics.Count)
      {
        int lastTracksNum = sceneMusicsTracksNum;
        sceneMusicsTracksNum++;
        if (sceneMusicsTracksNum == locationLoader.musics.Count)
        {
          sceneMusicsTracksNum = 0;
        }
        if (lastTracksNum != sceneMusicsTracksNum)
        {
          sceneMusicsNum = 0;
          musicAction = BeginAction(ChangeMusicTracks());
          return;
        }
        sceneMusicsNum = locationLoader.musics[sceneMusicsTracksNum].musics.Count > 1 ? 1 : 0;
      }
      if (GameManager.Current.IsThisCurrentMusic(currentMusic))
      {
        currentMusic = GameManager.Current.PlayMusic(locationLoader.musics[sceneMusicsTracksNum].musics[sceneMusicsNum], locationLoader.musics[sceneMusicsTracksNum].volumeOffset, timeOffset);
        currentMusic.onSoundComplete = OnMusicComplete;
      }
    }

    /// <summary>
    /// Stops the music, yields 1f, then fades in the new group's track if currentMusic still counts
    /// as current.
    /// </summary>
    IEnumerator ChangeMusicTracks()
    {
      GameManager.Current.StopMusic();
      yield return 1f;
      if (GameManager.Current.IsThisCurrentMusic(currentMusic))
      {
        currentMusic = GameManager.Current.PlayMusicWithFade(locationLoader.musics[sceneMusicsTracksNum].musics[sceneMusicsNum], locationLoader.musics[sceneMusicsTracksNum].volumeOffset);
        currentMusic.onSoundComplete = OnMusicComplete;
      }
    }

    /// <summary>
    /// Waits for the level complete window to finish closing, shows found crates, then returns to
    /// the main scene flagged as coming from a completed level.
    /// </summary>
    IEnumerator ShowBonusKitsAfterLevelComplete()
    {
      levelCompletePanel.CloseWindow();
      while (levelCompletePanel.windowAnim.IsPlaying)
      {
        yield return null;
      }
      yield return ShowFoundBonusKits();
      MainSceneManager.fromLevelComplete = true;
      GameManager.ChangeScene("Main");
    }

    /// <summary>
    /// Colours a daily bar green when its mission is done, or orange for a one-ride mission whose
    /// progress is reset at the start of each run. It also hooks completion to recolour the bar,
    /// play the medal animation, show the goals mark, open the congratulations window and play a
    /// sound.
    /// </summary>
    void PrepareDailyMission(BaseMission dailyMission, Image img)
    {
      if (dailyMission.IsComplete)
      {
        img.color = BaseCombo.greenColor;
      }
      else if (dailyMission.forOneRide)
      {
        dailyMission.ResetProgress();
        img.color = BaseCombo.orangeColor;
      }
      dailyMission.onComplete = () =>
      {
        img.color = BaseCombo.greenColor;
        dailyMedalAnim.SetNormalizedTime(0);
        dailyMedalAnim.IsPlaying = true;
        goalsCrossIcon.gameObject.SetActive(true);
        dailyCongratsWindow.OpenWindow();
        GameManager.Current.PlayUISoundEffect(dailyCompleteSound);
      };
    }

    /// <summary>
    /// Runs after the location loads. Complete missions turn green, those failing CheckPossible
    /// gray and flagged in dailyImpossible, and one-ride missions orange. The checks run in that
    /// order, so a complete mission is never flagged.
    /// </summary>
    void SetDailyMissionsColor()
    {
      dailyImpossible = new int[dailyBars.Count];
      for (int i = 0; i < dailyBars.Count; i++)
      {
        Image img = dailyBars[i];
        BaseMission mission = dailyMissions[i];
        if (mission.IsComplete)
        {
          img.color = BaseCombo.greenColor;
        }
        else if (!mission.CheckPossible())
        {
          img.color = Color.gray;
          dailyImpossible[i] = 1;
        }
        else if (mission.forOneRide)
        {
          img.color = BaseCombo.orangeColor;
        }
      }
    }

    protected override void Awake()
    {
      base.Awake();
      // Set in Awake, which Unity runs before any Start, so other objects can read Current during
      // their own Start.
      current = this;
      comboMessagePrefab.textField.enabled = false;
      scoresMessagePrefab.textField.enabled = false;
      Resources.UnloadUnusedAssets();
    }

    protected override void Start()
    {
      base.Start();
      BeginAction(PrepareScene());
    }

    /// <summary>
    /// Waits for the game manager and localized images, then builds the session in a fixed order:
    /// mode and location, mission UI, button handlers, bonuses, the player car with skin and
    /// addons, skill, health bar, time scale, level options, location loading and camera.
    /// LoadLevelOptions must come after the player is created because it sets the player's starting
    /// speed.
    /// </summary>
    IEnumerator PrepareScene()
    {
      yield return GameManager.Current.WaitInitiation();
      yield return LocalizedImage.WaitLocalizedImages();   

      startGameTime = startLocationTime = Time.time;
      // Mode is decided once per scene from the static campaignMission.
      freeMode = campaignMission == null;
      canRepairFromAds = true;
      UpdateQuality();
      Resources.UnloadUnusedAssets();
      // The check keeps the event location from being inserted again, since levelIds is static and
      // persists across reloads.
      if (freeMode && GameManager.Current.EventLocationEnabled && !levelIds.Contains(GameManager.Current.eventLocation.id))
      {
        levelIds.Insert(0, GameManager.Current.eventLocation.id);
      }
      currentLocation = GameManager.Current.GetLocationFromID(levelIds[levelIdNum]);
      colorSchemeNum = 0;
      currentColorScheme = currentLocation.colorSchemes[colorSchemeNum];
      playerSkills = PlayerSkills.LoadPlayerSkills();

      if (freeMode)
      {
        pauseFreePanel.gameObject.SetActive(true);
        pauseCampaignPanel.gameObject.SetActive(false);

        // Sorting by difficulty fixes the order that links each mission to its bar and box entries
        // by index.
        dailyMissions = dailyMissions.OrderBy(o => o.difficulty).ToList();

        foreach (var item in dailyMissions)
        {
          item.InitMission();
        }

        dailyBarsSizes = new List<Vector2>();
        // With no missions the bars list is emptied, so the loops that index dailyMissions by bar
        // never run.
        if (dailyMissions == null || dailyMissions.Count == 0) { dailyBars.Clear(); }
        for (int i = 0; i < dailyBars.Count; i++)
        {

          Image img = dailyBars[i];
          dailyBarsSizes.Add(img.rectTransform.sizeDelta);

          BaseMission dailyMission = dailyMissions[i];
          PrepareDailyMission(dailyMission, img);

          img.gameObject.SetActive(true);
        }
        campaignBar.gameObject.SetActive(false);
        goalsField.SetText(Variables.GetTextVar("main", "goals"));
        campaignBarButton.button.onClick.AddListener(() =>
        {
          if (isLevelComplete) return;
          if (isGameOver) return;

          SetGamePause(true);
          GameManager.Current.ShowDailyMissions();
        });
      }
      else
      {
        for (int i = 0; i < dailyBars.Count; i++)
        {
          dailyBars[i].gameObject.SetActive(false);
        }

        pauseFreePanel.gameObject.SetActive(false);
        pauseCampaignPanel.gameObject.SetActive(true);

        campaignMission.InitMission();
        campaignMissionField.SetText(campaignMission.title);
        campaignMissionIncomplete.enabled = true;
        campaignMissionComplete.gameObject.SetActive(false);

        campaignBarSize = campaignBar.rectTransform.sizeDelta;
        campaignMission.onComplete = () =>
        {
          campaignBar.color = BaseCombo.greenColor;
          GameManager.Current.PlayUISoundEffect(campaignCompleteSound);
        };
        campaignBar.gameObject.SetActive(true);
        goalsField.SetText(Variables.GetTextVar("main", "goal"));
        campaignBarButton.button.onClick.AddListener(() =>
        {
          if (isLevelComplete) return;
          if (isGameOver) return;

          SetGamePause(true);
        });
      }

      dailyCongratsClose.button.onClick.AddListener(() =>
      {
        dailyCongratsWindow.CloseWindow();
      });

      skyboxXAngle = skyBoxNormXAngle;
      playerPoints = 0;
      playerScores = 0;
      playerXP = GameManager.PlayerXP;
      playerPointsField.SetText((playerPoints / 1000f).ToString("f2") + " km");

      UpdateSpannersText(GameManager.PlayerSpanners);

      showDailyMissionsInfo.button.onClick.AddListener(GameManager.Current.ShowDailyMissions);

      pauseButton.button.onClick.AddListener(() =>
      {
        if (isLevelComplete) return;
        if (isGameOver) return;

        SetGamePause(true);
      });
      pauseShopButton.button.onClick.AddListener(() =>
      {
        GameManager.Current.ShowSpannersShop();
      });
      // Leaving from the pause menu stops any bonus or skill and clears the pause and debug menu
      // states so time is restored. It then sets isGameOver to block gameplay and saves results
      // before loading Main.
      pauseMenuButton.button.onClick.AddListener(() =>
      {
        if (BaseBonus.usedBonus != null) { BaseBonus.usedBonus.StopBonus(); }
        if (BaseSkill.usedSkill != null) { BaseSkill.usedSkill.StopSkill(); }
        if (pauseStates.ContainsKey("gamePause")) { SetGamePause(false); }
        if (pauseStates.ContainsKey("debugMenu")) { debugMenu.OpenOrCloseMenu(); }
        isGameOver = true;
        BeginAction(SaveGameScores("Main"));
      });
      pauseSettingsButton.button.onClick.AddListener(() =>
      {
        GameManager.Current.settingsCanvas.OpenWindow();
      });
      pauseResumeButton.button.onClick.AddListener(() =>
      {
        SetGamePause(false);
      });

      // Both game-over buttons save the run first; replay reloads Game and the other goes to Main.
      gameoverMenuButton.button.onClick.AddListener(() =>
      {
        BeginAction(SaveGameScores("Main"));
      });
      gameoverReplayButton.button.onClick.AddListener(() =>
      {
        BeginAction(SaveGameScores("Game"));
      });
      gameoverRepairChooseClose.button.onClick.AddListener(() =>
      {
        gameoverRepairChooseWindow.CloseWindow();
      });
      gameoverRepairChooseBtn.button.onClick.AddListener(() =>
      {
        gameoverRepairChooseWindow.OpenWindow();
      });
      gameoverRepairSpannersBtn.button.onClick.AddListener(() =>
      {
        // A free resurrection repairs without payment; otherwise the current price is checked, and
        // the shop opens when spanners are short.
        if (player.freeResurrection > 0)
        {
          BeginAction(RepairAfterGameOver(false));
        }
        else
        {
          if (GameManager.PlayerSpanners >= (ulong)repairPrices[repairPriceIndex])
          {
            BeginAction(RepairAfterGameOver(false));
          }
          else
          {
            GameManager.Current.ShowSpannersShop();
          }
        }
      });
      gameoverRepairPayBtn.button.onClick.AddListener(() =>
      {
        if (GameManager.PlayerSpanners >= (ulong)repairPrices[repairPriceIndex])
        {
          BeginAction(RepairAfterGameOver(false));
        }
        else
        {
          GameManager.Current.ShowSpannersShop();
        }
      });
      gameoverRepairFreeBtn.button.onClick.AddListener(() =>
      {
        // Only starts the ad flow while an ad repair is still offered and the network is
        // reachable.
        if (CanRepairFromAds)
        {
          BeginAction(RepairAfterGameOver(true));
        }
      });

      // Shows found crates before leaving the completed level.
      levelCompleteOkButton.button.onClick.AddListener(() =>
      {
        BeginAction(ShowBonusKitsAfterLevelComplete());
      });

      statisticOpenButton.button.onClick.AddListener(() =>
      {
        statisticPanel.OpenWindow();
      });

      statisticCloseButton.button.onClick.AddListener(() =>
      {
        statisticPanel.CloseWindow();
      });

      // Bonus definitions come from a BonusManager prefab in Resources, instantiated once per
      // scene.
      bonusManager = Instantiate(Resources.Load<BonusManager>("FreakTruck/BonusManager"));

      bonusDict = new Dictionary<BonusType, BaseBonus> {
        { BonusType.Nitro, bonusManager.nitroBonus },
        { BonusType.Shell, bonusManager.shellBonus },
        { BonusType.Snail, bonusManager.snailBonus },
        { BonusType.Warp, bonusManager.warpBonus },
        { BonusType.Shrink,bonusManager.shrinkBonus },
        { BonusType.Grow, bonusManager.growBonus },
        { BonusType.Nuke, bonusManager.nukeBonus },
        { BonusType.X2Money, bonusManager.x2MoneyBonus },
        { BonusType.SimpleKitBox, bonusManager.simpleKitBonus },
        { BonusType.MetalKitBox, bonusManager.metalKitBonus }
      };

      // bonusList holds every bonus; notUndeadBonusList drops the same four types listed in
      // undeadBonusTypes.
      bonusList = new List<BaseBonus>(bonusDict.Values);
      notUndeadBonusList = new List<BaseBonus>(bonusDict.Values);
      notUndeadBonusList.Remove(bonusManager.growBonus);
      notUndeadBonusList.Remove(bonusManager.shellBonus);
      notUndeadBonusList.Remove(bonusManager.shrinkBonus);
      notUndeadBonusList.Remove(bonusManager.warpBonus);

      // The time-shift animation hides itself when it completes.
      timeShiftAnim.AnimationCompleted = (a) =>
      {
        timeShiftAnim.IsPlaying = false;
        timeShiftAnim.gameObject.SetActive(false);
      };
      timeShiftAnim.gameObject.SetActive(false);

      playerCarID = GameManager.PlayerCarID;
      playerPrefab = GameManager.LoadPlayerCar(ref playerCarID);
      bool availableCar;
      string playerSkinID;
      GameManager.GetPlayerCarData(playerCarID, out availableCar, out playerSkinID);
      Dictionary<BaseAddon.AddonPositions, BaseAddon> playerAddons;
      GameManager.GetSelectedAddons(playerCarID, out playerAddons);
      BaseSkin skin = GameManager.LoadPlayerSkin(playerCarID, playerSkinID);

      player = Instantiate(playerPrefab, SelfTransform);
      player.name = playerPrefab.name;
      player.SelfTransform.eulerAngles = new Vector3(0, 90, 0);
      player.SetSkin(skin);
      // Each selected addon replaces whatever the prefab had in that slot.
      foreach (var addonPair in playerAddons)
      {
        player.DeleteAddon(addonPair.Key);
        player.SetAddon(addonPair.Key, addonPair.Value);
      }
      // A car with no wheel addon gets its default one, loaded by ID from the car's addon folder.
      if (player.wheelsAddon == null && !string.IsNullOrEmpty(player.defWheelAddonID))
      {
        player.SetAddon(BaseAddon.AddonPositions.FrontRight, Resources.Load<BaseAddon>("FreakTruck/PlayerCars/" + playerCarID + "/addons/" + player.defWheelAddonID));
      }

      player.simpleSmoke.gameObject.SetActive(false);

      // Each bonus takes its strength from the stored power-up level for its type's name.
      foreach (BaseBonus bonus in bonusList)
      {
        bonus.SetBonusLevel(GameManager.GetPowerUpLevel(bonus.type.ToString()));
      }

      if (currentSkill != null)
      {
        BaseSkill.InitSkillScales(currentSkill);
        // Skills marked lessThanOneCharge start with two charges, others with one.
        currentSkill.AddCharge(currentSkill.lessThanOneCharge ? currentSkill.oneCharge * 2 : currentSkill.oneCharge, true);
        skillIcon.sprite = currentSkill.icon;
        skillIcon.enabled = true;
      }
      else
      {
        BaseSkill.InitSkillScales(null);
        skillIcon.enabled = false;
      }      

      // The bar is four units high per health point, capped at 1500: 200 health gives 800, and 500
      // health gives 1500.
      healthBar.sizeDelta = new Vector2(healthBar.sizeDelta.x, Mathf.Min(player.maxHealth * 4, 1500));
      maxHealthBarFill = healthBar.sizeDelta;

      timeSlowdown = timeSlowdownDefault;
      playerSlowdown = playerSlowdownDefault;
      Time.timeScale = 1 / timeSlowdown;
      LoadLevelOptions();
      // The world bends around the player's transform.
      curvedWorldController.pivotPoint = player.SelfTransform;

      playerBonusLayer = LayerMask.GetMask("PlayerBonus");

      leftCrossroadButton.SetActive(false);
      rightCrossroadButton.SetActive(false);
      justswiped = false;
      defaultCamRotation = playerCameraTransform.rotation;
      playerPos = player.SelfTransform.position;
      player.OnStopLaneAnim(null);

      locationLoader = new LocationLoader();
      locationLoader.locationId = levelIds[levelIdNum];
      BeginAction(locationLoader.LoadLocation());
      BeginAction(WaitLocationLoaded());

      if (debugMenuButton != null) InitDebugMenu();

      player.SelfTransform.rotation = Quaternion.identity;
      // The player is moved one unit forward from its spawn point, and playerPos is updated in the
      // same expression.
      player.SelfTransform.position = playerPos += new Vector3(0, 0, 1);

      player.StartFirstAnim();
      player.animController.IsPaused = true;
      // Follow speed is raised to float.MaxValue for one update so the horizontal Lerp, whose
      // factor clamps at 1, snaps the camera into place; the old value is then restored.
      float follow = cameraFollowSpeed;
      cameraFollowSpeed = float.MaxValue;
      UpdateCameraPosition();
      cameraFollowSpeed = follow;
      curvedWorldController.SetBend(new Vector3(worldCurveFactor, bendY));

      BeginAction(WaitPreloader());
      BeginAction(UpdateCanvas());
    }

    /// <summary>
    /// Turns minutes from the level data into per-second rates. With maxDifficulty 100 and
    /// increaseDifficultyTime 5, difficulty rises by 100 / 300, about 0.33 per second; the speed
    /// multiplier scales the same way. The first bonus wait is (1 - curve(difficultyFactor)) *
    /// bonusSpawnTime, so a curve value of 0.2 and a time of 10 give 8. The player must already
    /// exist.
    /// </summary>
    private void LoadLevelOptions()
    {
      levelOptions = LevelOptions.LoadData(levelIds[levelIdNum]);
      difficulty = levelOptions.startDifficulty;
      difficultySpeedUp = maxDifficulty / (levelOptions.increaseDifficultyTime * 60);
      player.SetStartSpeed(levelOptions.startPlayerSpeed);
      speedUpTime = maxSpeedMultiplier / (levelOptions.increasePlayerSpeedTime * 60);
      carTurnDistance = levelOptions.carTurnDistance;
      carTurnChance = levelOptions.carTurnChance / 100f;
      difficultyFactor = difficulty / maxDifficulty;
      nextBonusTimer = (1f - bonusSpawnTimeCurve.Evaluate(difficultyFactor)) * bonusSpawnTime;
    }

    IEnumerator WaitLocationLoaded()
    {
      // Polls each frame until the location loader finishes, then colours the daily bars in free
      // mode.
      while (!locationLoader.LocationLoaded)
        yield return null;

      if (freeMode) SetDailyMissionsColor();
    }

    /// <summary>
    /// Clears completion callbacks and applies rewards for missions completed this run, those whose
    /// WasComplete is false. In reset mode it also clears one-ride progress. If every mission is
    /// complete and at least one was newly completed, a full set is counted and 10 spanners are
    /// granted. Found crates are shown afterwards in either mode.
    /// </summary>
    IEnumerator SaveDailyMissions(bool resetOneRunProgress)
    {
      if (freeMode)
      {
        int completeCount = 0;
        bool needAddMissions = false;
        foreach (BaseMission mission in dailyMissions)
        {
          mission.onComplete = null;
          if (mission.IsComplete)
          {
            completeCount++;

            if (!mission.WasComplete)
            {
              GameStatistic.AddDailyMission(mission.difficulty, 1);
              mission.ApplyMissionComplete(foundBonusKits);
              needAddMissions = true;
            }
          }
          else if (resetOneRunProgress && mission.forOneRide)
          {
            mission.ResetProgress();
          }
        }
        GameManager.Current.SaveDailyMissions();
        if (needAddMissions && completeCount == dailyMissions.Count)
        {
          GameStatistic.FullDailyMissions++;
          GameManager.ChangeSpannersAmount(10);
        }
      }
      yield return ShowFoundBonusKits();
    }

    /// <summary>
    /// A star is earned by finishing in under starValue seconds, earning at least starValue money
    /// including converted distance, or ending before z reaches starValue, depending on its option.
    /// </summary>
    bool CheckLevelStars(BaseMission.MissionStar missionStar)
    {
      switch (missionStar.starOption)
      {
        case BaseMission.StarOption.FromTime:
          if (Time.time - startGameTime < missionStar.starValue)
          {
            return true;
          }
          break;
        case BaseMission.StarOption.FromMoney:
          if (playerScores + fromScoreToMoney * playerPoints >= missionStar.starValue)
          {
            return true;
          }
          break;
        case BaseMission.StarOption.FromDistance:
          if (playerPos.z < missionStar.starValue)
          {
            return true;
          }
          break;
      }
      return false;
    }

    /// <summary>
    /// Writes run results and optionally loads another scene. Free mode saves daily missions. A
    /// completed campaign mission records status, opens the next level on first completion,
    /// upgrades stars, unlocks cars, skins and addons whose star thresholds are met, and adds level
    /// rewards to the found crates. An incomplete one resets its progress. Best distance, money and
    /// statistics are saved in every mode, and a null or empty nextScene stays in the scene.
    /// </summary>
    System.Collections.IEnumerator SaveGameScores(string nextScene)
    {
      if (freeMode)
      {
        yield return SaveDailyMissions(true);
      }
      else if (campaignMission.IsComplete)
      {
        var lastStatus = GameManager.GetCompanyLevelStatus(levelNum);
        // Starts at one star and rises only when a later star check passes;
        // MapLevelPoint.GetLevelReward compares it with the old status.
        var newStatus = MapLevelStatus.Stars1;

        if (!campaignMission.WasComplete)
        {
          campaignMission.ApplyMissionComplete(foundBonusKits);
          GameManager.SetCompanyLevelStatus(levelNum, newStatus);
          GameManager.SetCompanyLevelStatus(levelNum + 1, MapLevelStatus.Current);
          GameStatistic.CampaignMissions = levelNum;
        }
        if ((int)lastStatus < 4)
        {
          if (CheckLevelStars(campaignMission.secondStar))
          {
            newStatus = MapLevelStatus.Stars2;
            GameManager.SetCompanyLevelStatus(levelNum, newStatus);
          }
        }
        if ((int)lastStatus < 5)
        {
          if (CheckLevelStars(campaignMission.thirdStar))
          {
            newStatus = MapLevelStatus.Stars3;
            GameManager.SetCompanyLevelStatus(levelNum, newStatus);
          }
        }


        // Stars are counted after the updates above, so stars won in this run can unlock items
        // right away.
        int starsCount = GameManager.GetCompanyStars();

        Dictionary<string, string> availableCars;
        GameManager.GetAvailableCars(out availableCars);
        for (int cnt = 0; cnt < GameManager.Current.playerCars.Length; cnt++)
        {
          GameManager.PlayerCarItem carItem = GameManager.Current.playerCars[cnt];
          // Index 0 is skipped; every other car whose star requirement is met and that is not yet
          // available is unlocked and listed for the map.
          if (cnt > 0 && carItem.starsForOpen <= starsCount && !availableCars.ContainsKey(carItem.carId))
          {
            availableCars.Add(carItem.carId, string.Empty);
            CompanyMap.openedCars.Add(carItem.carId);
            GameManager.SetAvailableCars(availableCars);
          }

          // Each car's item info is loaded, scanned with a frame yield between stages, and
          // unloaded again.
          CarItemsInfo info = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + carItem.carId + "/itemsInfo");
          yield return null;
          foreach (CarItemsInfo.SearchAddonData addon in info.skins)
          {
            if ((addon.availability & BaseAddon.Availability.FromStars) != 0 && addon.starsToOpen <= starsCount)
            {
              Dictionary<string, int> changedAddons;
              GameManager.GetChangedAddons(carItem.carId, out changedAddons);
              HashSet<string> availableAddons;
              GameManager.GetAvailableSkins(carItem.carId, out availableAddons);
              // HashSet.Add returns false for items already owned, so counters and change flags
              // update only for new unlocks.
              if (availableAddons.Add(addon.name))
              {
                GameStatistic.OpenedAddons++;
                GameManager.SetAvailableSkins(carItem.carId, availableAddons);

                if (CompanyMap.openedSkins.ContainsKey(carItem.carId))
                {
                  CompanyMap.openedSkins[carItem.carId].Add(addon.name);
                }
                else
                {
                  CompanyMap.openedSkins.Add(carItem.carId, new List<string> { addon.name });
                }

                changedAddons.Add(addon.name, 2);
                GameManager.SetChangedAddons(carItem.carId, changedAddons);
              }
            }
          }

          yield return null;
          foreach (CarItemsInfo.SearchAddonData addon in info.addons)
          {
            if ((addon.availability & BaseAddon.Availability.FromStars) != 0 && addon.starsToOpen <= starsCount)
            {
              Dictionary<string, int> changedAddons;
              GameManager.GetChangedAddons(carItem.carId, out changedAddons);
              HashSet<string> availableAddons;
              GameManager.GetAvailableAddonsIDs(carItem.carId, out availableAddons);
              if (availableAddons.Add(addon.name))
              {
                GameStatistic.OpenedAddons++;
                GameManager.SetAvailableAddons(carItem.carId, availableAddons);

                if (CompanyMap.openedAddons.ContainsKey(carItem.carId))
                {
                  CompanyMap.openedAddons[carItem.carId].Add(addon.name);
                }
                else
                {
                  CompanyMap.openedAddons.Add(carItem.carId, new List<string> { addon.name });
                }

                changedAddons.Add(addon.name, 2);
                GameManager.SetChangedAddons(carItem.carId, changedAddons);
              }
            }
          }
          Resources.UnloadAsset(info);
          yield return null;
        }

        List<BaseBonusKit> rewards = MapLevelPoint.GetLevelReward(lastStatus, newStatus, campaignMission);

        if (rewards.Count > 0)
        {
          foundBonusKits.AddRange(rewards);
        }

      }
      else
        campaignMission.ResetProgress();

      // Keeps the best distance. Money is banked as scores plus playerPoints times
      // fromScoreToMoney; for example, 500 scores, 2000 points and a factor of 0.1 give 700.
      if (GameManager.PlayerScores < playerPoints)
      {
        GameManager.PlayerScores = playerPoints;
      }
      var money = playerScores + fromScoreToMoney * playerPoints;
      if (GameStatistic.MaxOneRunMoney < money)
      {
        GameStatistic.MaxOneRunMoney = money;
      }
      GameStatistic.AddAverageOneRunMoney(money);
      GameManager.ChangeMoneyAmount(money);

      if (GameStatistic.MaxOneRunDistance < playerPos.z)
      {
        GameStatistic.MaxOneRunDistance = playerPos.z;
      }
      GameStatistic.AddAverageOneRunDistance(playerPos.z);
      GameStatistic.GameRunCount++;
      GameStatistic.WriteChanges();
      

      if (!string.IsNullOrEmpty(nextScene))
        GameManager.ChangeScene(nextScene);
    }

    IEnumerator WaitPreloader()
    {
      // Places three road fragments starting 10 units behind the player, then waits for the
      // loading screen to close before starting music, collider polling and world bending,
      // releasing the intro animation and enabling updates.
      roadGenPosition = playerPos.z - 10f;
      SpawnRoadFragment(false);
      SpawnRoadFragment(false);
      SpawnRoadFragment(false);

      while (GameManager.Current.loadingCanvas.gameObject.activeSelf)
        yield return null;

      musicAction = BeginAction(StartPlayMusic());

      player.simpleSmoke.gameObject.SetActive(true);

      BeginAction(UpdateSpeedText());

      BeginAction(EnableNearColliders());
      turnWorldAction = BeginAction(TurnWorld());

      player.animController.IsPaused = false;
      // Cars and pedestrians start only when the intro animation completes, and isGameStarted
      // makes later completions do nothing. Cars use lanes -1, 0 and 1 at x = -laneWidth, 0 and
      // laneWidth; pedestrians walk at x of plus or minus 1.3 and 1.5, in both directions.
      player.animController.AnimationCompleted += (AnimationController anim) =>
      {
        if (isGameStarted) return;
        isGameStarted = true;
        BeginAction(GenerateCars(-1, -laneWidth, levelOptions.laneDirection1));
        BeginAction(GenerateCars(0, 0, levelOptions.laneDirection2));
        BeginAction(GenerateCars(1, laneWidth, levelOptions.laneDirection3));
        BeginAction(GenerateHumans(1.5f, true));
        BeginAction(GenerateHumans(1.3f, false));
        BeginAction(GenerateHumans(-1.3f, true));
        BeginAction(GenerateHumans(-1.5f, false));
      };
      GameManager.Current.PlayUISoundEffect(startDriftSound);

      if (!freeMode) startHelicopter.BeginAction(startHelicopter.PlayStartAnim(this));

      updateEnable = true;
      fixedUpdateEnable = true;
    }

    void InitDebugMenu()
    {
      // Builds the debug menu with input fields for the level options, randomised lane directions,
      // save and reset buttons, and live info fields. The content height is 7 percent of the
      // screen height per field.
      debugMenu = Instantiate(debugMenuPrefab, levelCanvasTransform);
      var pos = debugMenu.scrollRect.content.localPosition;
      pos.y = 0;
      debugMenu.scrollRect.content.localPosition = pos;
      debugMenu.scrollRect.normalizedPosition = new Vector2(0, 0);
      debugMenu.scrollRect.gameObject.SetActive(false);

      var debugGroup = debugMenu.AddGroup("LevelOptions");
      debugGroup.AddInputField("startDifficulty", "сложность", levelOptions.startDifficulty);
      debugGroup.AddInputField("increaseDifficultyTime", "усложнение (мин)", levelOptions.increaseDifficultyTime);
      debugGroup.AddInputField("startPlayerSpeed", "скорость игрока", levelOptions.startPlayerSpeed);
      debugGroup.AddInputField("increasePlayerSpeedTime", "ускорение (мин)", levelOptions.increasePlayerSpeedTime);
      debugGroup.AddInputField("startBotBackwardSpeed", "скорость ботов (встречка)", levelOptions.startBotBackwardSpeed);
      debugGroup.AddInputField("startBotTowardSpeed", "скорость ботов (поток)", levelOptions.startBotTowardSpeed);
      debugGroup.AddInputField("carTurnDistance", "фары ботов дистанц.", levelOptions.carTurnDistance);
      debugGroup.AddInputField("carTurnChance", "шанс включения фар", levelOptions.carTurnChance);
      debugGroup.AddInputField("carDamageDistance", "дистанция урона (взрыв)", levelOptions.carDamageDistance, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddInputField("carExplodeDistance", "дистанция взрыва (взрыв)", levelOptions.carExplodeDistance);
      debugGroup.AddInputField("changeLaneInterval", "интервал поворота", levelOptions.changeLaneInterval, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddInputField("lightCarChance", "шанс легковушки", levelOptions.lightCarChance, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddInputField("heavyCarChance", "шанс грузовика", levelOptions.heavyCarChance, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddInputField("bikeCarChance", "шанс мотоцикла", levelOptions.bikeCarChance, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddToggleField("laneDirection1", "поток на полосе 1", levelOptions.laneDirection1);
      debugGroup.AddToggleField("laneDirection2", "поток на полосе 2", levelOptions.laneDirection2);
      debugGroup.AddToggleField("laneDirection3", "поток на полосе 3", levelOptions.laneDirection3);

      debugGroup.AddInputField("laneDirectionRandom", "шанс включения фар", levelOptions.laneDirectionRandom, TMP_InputField.CharacterValidation.Decimal);
      // With a positive laneDirectionRandom, each lane in turn gets a random direction until two
      // come out true; lanes after the second true keep their stored value. For example, rolls of
      // true and true set lanes 1 and 2 and leave lane 3 unchanged.
      if(levelOptions.laneDirectionRandom > 0)
      {
        for(int dirInd = 0, trueCount = 0; dirInd < 3 && trueCount < 2; dirInd++)
        {
          var newDirection = Random.value < levelOptions.laneDirectionRandom;
          if (newDirection)
          {
            if (dirInd == 0) levelOptions.laneDirection1 = true;
            else if (dirInd == 1) levelOptions.laneDirection2 = true;
            else if (dirInd == 2) levelOptions.laneDirection3 = true;
            trueCount++;
          }
          else
          {
            if (dirInd == 0) levelOptions.laneDirection1 = false;
            else if (dirInd == 1) levelOptions.laneDirection2 = false;
            else if (dirInd == 2) levelOptions.laneDirection3 = false;
          }
        }
      }

      debugGroup.AddInputField("fixedDeltaTime", "timestep физики", levelOptions.fixedDeltaTime, TMP_InputField.CharacterValidation.Decimal);
      debugGroup.AddButtonField("SaveAndRestart", "Save and restart", Color.green, () =>
      {
        SaveDebugMenu(false);
      });
      debugGroup.AddButtonField("ResetAndRestart", "Reset and restart", Color.red, () =>
      {
        SaveDebugMenu(true);
      });
      debugGroup = debugMenu.AddGroup("LevelInfo");
      debugGroup.AddInfoField("difficulty", "сложность", difficulty);
      debugGroup.AddInfoField("speedMultiplier", "ускорение", speedMultiplier);
      debugGroup.AddInfoField("playTimer", "время игры", playTimer);

      var summaryHeight = 0f;
      var fieldHeight = Screen.height * 0.07f;
      foreach (var group in debugMenu.groups)
      {
        foreach (var field in group.Value.fields)
        {
          summaryHeight += fieldHeight;
        }
      }
      var contentSize = debugMenu.scrollRect.content.sizeDelta;
      contentSize.y = summaryHeight;
      debugMenu.scrollRect.content.sizeDelta = contentSize;

      debugMenuButton.onClick.AddListener(() =>
      {
        debugMenu.OpenOrCloseMenu();
      });
    }

    /// <summary>
    /// Enables the three lane toggles only while laneDirectionRandom is positive, checking each
    /// frame for a change.
    /// </summary>
    IEnumerator DebugMenuUpdate()
    {
      while (true)
      {
        if(lastLaneDirectionRandom != levelOptions.laneDirectionRandom)
        {
          lastLaneDirectionRandom = levelOptions.laneDirectionRandom;
          (debugMenu.GetGroup("LevelOptions").fields["laneDirection1"] as DebugToggleField).toggleField.enabled = lastLaneDirectionRandom > 0;
          (debugMenu.GetGroup("LevelOptions").fields["laneDirection2"] as DebugToggleField).toggleField.enabled = lastLaneDirectionRandom > 0;
          (debugMenu.GetGroup("LevelOptions").fields["laneDirection3"] as DebugToggleField).toggleField.enabled = lastLaneDirectionRandom > 0;
        }
        yield return null;
      }
    }

    /// <summary>
    /// Closes the menu, writes the level options and reloads the active scene. Reset loads the
    /// bundled levelData JSON. If that asset is missing, the current field values are saved
    /// instead; if loading throws, fresh defaults are used. Otherwise every field is parsed from
    /// text, so a non-numeric field throws before anything is saved.
    /// </summary>
    void SaveDebugMenu(bool reset)
    {
      debugMenu.OpenOrCloseMenu();
      bool newLevelOptions = true;
      if (reset)
      {
        try
        {
          TextAsset loadOptions = Resources.Load<TextAsset>("FreakTruck/" + levelIds[levelIdNum] + "/levelData");
          if (loadOptions != null)
          {
            levelOptions = JsonUtility.FromJson<LevelOptions>(loadOptions.text);
            newLevelOptions = false;
          }
        }
        catch
        {
          levelOptions = new LevelOptions();
          newLevelOptions = false;
        }
      }
      if (newLevelOptions)
      {
        levelOptions.startDifficulty = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("startDifficulty"));
        levelOptions.increaseDifficultyTime = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("increaseDifficultyTime"));
        levelOptions.startPlayerSpeed = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("startPlayerSpeed"));
        levelOptions.increasePlayerSpeedTime = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("increasePlayerSpeedTime"));
        levelOptions.startBotBackwardSpeed = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("startBotBackwardSpeed"));
        levelOptions.startBotTowardSpeed = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("startBotTowardSpeed"));
        levelOptions.carTurnDistance = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("carTurnDistance"));
        levelOptions.carTurnChance = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("carTurnChance"));
        levelOptions.carDamageDistance = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("carDamageDistance"));
        levelOptions.carExplodeDistance = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("carExplodeDistance"));
        levelOptions.changeLaneInterval = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("changeLaneInterval"));
        levelOptions.lightCarChance = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("lightCarChance"));
        levelOptions.heavyCarChance = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("heavyCarChance"));
        levelOptions.bikeCarChance = int.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("bikeCarChance"));
        levelOptions.laneDirection1 = debugMenu.GetGroup("LevelOptions").GetToggleFieldValue("laneDirection1");
        levelOptions.laneDirection2 = debugMenu.GetGroup("LevelOptions").GetToggleFieldValue("laneDirection2");
        levelOptions.laneDirection3 = debugMenu.GetGroup("LevelOptions").GetToggleFieldValue("laneDirection3");
        levelOptions.laneDirectionRandom = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("laneDirectionRandom"));
        levelOptions.fixedDeltaTime = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("fixedDeltaTime"));
      }

      levelOptions.version = LevelOptions.optVersion;

      LevelOptions.SaveData(levelOptions, levelIds[levelIdNum], false);
      UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Ends a run, or with fromCampaign completes a campaign level. Returns at once if the game is
    /// already over, or on a normal death after level completion. A death plays loss music and the
    /// crash, stages the game-over scene with burning cars, counts up distance and money, animates
    /// XP, applies it and saves missions. Completion applies XP, shows the level complete window
    /// and saves scores without changing scene.
    /// </summary>
    internal IEnumerator GameOver(bool fromCampaign = false)
    {
      if (isLevelComplete && !fromCampaign) { yield break; }
      if (isGameOver) { yield break; }
      isGameOver = true;

      // The full fill width is read once, on the first game over, before the bar is zeroed; later
      // game overs reuse it.
      if (gameoverFillSize.x == 0) { gameoverFillSize = gameoverLevelFill.sizeDelta; }
      gameoverLevelFill.sizeDelta = Vector2.zero;

      // Statistics cover only the span since the last location change or repair, using the start
      // marks.
      GameStatistic.AddGameTime(locationLoader.locationId, (ulong)(Time.time - startLocationTime));
      GameStatistic.AddGameDistance(locationLoader.locationId, (ulong)(playerPos.z - startLocationDistance));
      GameStatistic.AddGameScore(locationLoader.locationId, (ulong)(playerScores + fromScoreToMoney * playerPoints - startLocationMoney));

      wastedBlinkAnim.IsPlaying = false;
      levelUpAnim.SetNormalizedTime(0);
      levelUpAnim.gameObject.SetActive(false);
      levelUpCloseButton.button.onClick.RemoveAllListeners();
      levelUpCloseButton.button.onClick.AddListener(() =>
      {
        levelUpAnim.gameObject.SetActive(false);
      });

      if (player.playingHealthWarning != null)
      {
        player.playingHealthWarning.DestroyGameSound();
        player.playingHealthWarning = null;
      }

      if (!fromCampaign)
      {
        if (freeMode)
        {
          foreach (var item in dailyMissions)
          {
            item.OnPlayerDie();
          }
        }
        else
        {
          campaignMission.OnPlayerDie();
        }
      }

      if (BaseBonus.usedBonus != null)
      {
        BaseBonus.usedBonus.StopBonus();
      }

      if (BaseSkill.usedSkill != null)
      {
        BaseSkill.usedSkill.StopSkill();
      }

      repairPlayerPos = playerPos;
      repairCameraPerspective = playerCamera.fieldOfView;
      leftCrossroadButton.SetActive(false);
      rightCrossroadButton.SetActive(false);

      EndAction(turnWorldAction);

      // The player's rigidbody stops colliding and sleeps until a repair turns collisions back on.
      player.rigBody.detectCollisions = false;
      player.rigBody.Sleep();

      if (!fromCampaign)
      {

        currentMusic = GameManager.Current.PlayMusicWithFade(looseMusics[0].musics[0], looseMusics[0].volumeOffset);
        isLooseMusic = true;
        // When the loss track ends, normal music resumes, but only if this is still the playing
        // loss track and this level is still current.
        currentMusic.onSoundComplete = (gsnd, t) =>
        {
          if (isLooseMusic && currentMusic == gsnd && current == this && current != null)
          {
            isLooseMusic = false;
            EndAction(musicAction);
            musicAction = BeginAction(StartPlayMusic());
          }
        };
        player.StartGameOverAnim();
        ShowCarExplodeEffect(player.bodyContainer.position);
        player.baseHealth = 0;
        player.SetDamageFire();

        bool wasExplode = false;
        bool wasReplaced = false;
        // Once the crash animation passes gameoverReplaceTime, the car is pulled back to within
        // 1.5 lane widths of the centre. A second explosion plays at gameoverExplodeTime.
        while (player.animController.IsPlaying)
        {
          if (!wasReplaced && player.animController.NormalizedTime >= gameoverReplaceTime)
          {
            if (playerPos.x < laneWidth * -1.5f)
            {
              playerPos.x = laneWidth * -1.5f;
              player.SelfTransform.position = playerPos;
              wasReplaced = true;
            }
            else if (playerPos.x > laneWidth * 1.5f)
            {
              playerPos.x = laneWidth * 1.5f;
              player.SelfTransform.position = playerPos;
              wasReplaced = true;
            }

            player.SelfTransform.rotation = Quaternion.identity;
          }
          if (!wasExplode && player.animController.NormalizedTime >= gameoverExplodeTime)
          {
            ShowCarExplodeEffect(player.bodyContainer.position);
            wasExplode = true;
          }
          yield return null;
        }
      }
      if (player.lastDamageFire != null)
      {
        player.lastDamageFire.gameObject.SetActive(false);
        player.lastDamageSmoke.gameObject.SetActive(false);
      }

      if (!fromCampaign)
      {
        player.SetGameoverFireEnabled(true);
        // The staged road is the last non-crossroad fragment the set yields; its parent and local
        // pose are stored for the repair.
        foreach (RoadFragment item in spawnedRoads)
        {
          if (item as CrossroadFragment == null)
          {
            gameoverRoadFragment = item;
          }
        }

        gmRoadParent = gameoverRoadFragment.SelfTransform.parent;
        gmRoadPosition = gameoverRoadFragment.SelfTransform.localPosition;
        gmRoadRotation = gameoverRoadFragment.SelfTransform.localRotation;

        SetGameOverPosition(gameoverRoadFragment.SelfTransform, gameoverRoadPoint);
        SetGameOverPosition(player.SelfTransform, gameoverPlayerPoint);
        player.StopGameOverAnim();
        player.simpleSmoke.gameObject.SetActive(false);
        player.nitroSmoke.gameObject.SetActive(false);

        playerWheelParent = player.gameoverWheelLeft.parent;
        playerWheelPosition = player.gameoverWheelLeft.localPosition;
        playerWheelRotation = player.gameoverWheelLeft.localRotation;
        SetGameOverPosition(player.gameoverWheelLeft, gameoverWheelPoint);

        gmCar1 = SpawnGameOverCar(gameoverCar1Point);
        gameoverCar1Fire.SetActive(true);
        gmCar2 = SpawnGameOverCar(gameoverCar2Point);
        gameoverCar2Fire.SetActive(true);

        SetGameOverPosition(playerCameraTransform, gameoverCameraPoint);
        playerCamera.fieldOfView = gameoverCameraPerspective;

        gameoverRepairPayField.SetText(repairPrices[repairPriceIndex].ToString());
        gameoverRepairSpannersField.SetText(repairPrices[repairPriceIndex].ToString());
        RedrawRepairButton();

        if (healthAlarm.IsPlaying)
        {
          healthAlarm.IsPlaying = false;
          healthAlarm.gameObject.SetActive(false);
        }

        gameoverPanel.gameObject.SetActive(true);
        gamePanel.gameObject.SetActive(false);

        int lastlev;
        int lastNextlev;
        float lastProgress;
        // Level and fractional progress are computed for the stored XP and for the run's XP; the
        // bar then animates from lastlev + lastProgress to newlev + newProgress.
        GameManager.GetPlayerXPData(GameManager.PlayerXP, out lastlev, out lastNextlev, out lastProgress);
        int newlev;
        int newNextlev;
        float newProgress;
        GameManager.GetPlayerXPData(playerXP, out newlev, out newNextlev, out newProgress);

        gameoverLevelField.SetText(Variables.GetTextVar("main", "level") + " " + (lastlev + 1));

        var fillSize = gameoverFillSize;
        fillSize.x = Mathf.Lerp(0, gameoverFillSize.x, lastProgress);
        gameoverLevelFill.sizeDelta = fillSize;

        gameOverWinAnim.SetNormalizedTime(0);
        gameOverWinAnim.IsPlaying = true;
        iterateLevelBarSpeed = 1;
        float waitTime = 1;
        float waitTimer = 0;
        float pointsValue = 0;
        float scoresValue = 0;
        gameOverBlockButton.gameObject.SetActive(true);
        gameOverBlockButton.button.onClick.RemoveAllListeners();
        // A tap skips ahead: the banner jumps to its end, the count-up moves to its last frame and
        // the level bar speeds up 1000 times. Further taps do nothing once the speed is above 500.
        gameOverBlockButton.button.onClick.AddListener(() =>
        {
          if (iterateLevelBarSpeed > 500) { return; }
          if (gameOverWinAnim.IsPlaying)
          {
            gameOverWinAnim.IsPlaying = false;
            gameOverWinAnim.SetNormalizedTime(1);
          }
          if (waitTimer < waitTime)
          {
            waitTimer = waitTime * 0.999f;
          }
          iterateLevelBarSpeed = 1000;
        });

        while (gameOverWinAnim.IsPlaying)
        {
          yield return null;
        }
        wastedBlinkAnim.IsPlaying = true;
        // Counts distance and money up from zero over waitTime seconds. After a tap sets waitTimer
        // to 0.999, one more frame still runs and prints the final values.
        while (waitTimer < waitTime)
        {
          waitTimer += Time.deltaTime;
          var lerp = waitTimer / waitTime;
          gameoverPointsField.SetText((Mathf.Lerp(pointsValue, playerPoints, lerp) / 1000f).ToString("f2") + " km");
          gameoverScoresField.SetText(GameManager.Current.GetDetailNumberString((ulong)Mathf.Lerp(scoresValue, (float)playerScores, lerp), "$"));
          yield return null;
        }

        yield return IterateLevelBar(lastlev, lastlev + lastProgress, newlev + newProgress);
        gameOverBlockButton.gameObject.SetActive(false);
        yield return ApplyPlayerXp(lastlev, newlev);
        yield return SaveDailyMissions(false);
      }
      else
      {
        int lastlev;
        int lastNextlev;
        float lastProgress;
        GameManager.GetPlayerXPData(GameManager.PlayerXP, out lastlev, out lastNextlev, out lastProgress);
        int newlev;
        int newNextlev;
        float newProgress;
        GameManager.GetPlayerXPData(playerXP, out newlev, out newNextlev, out newProgress);
        yield return ApplyPlayerXp(lastlev, newlev);

        bool isKitOpened;
        levelCompleteKitIcon.sprite = campaignMission.GetBonusKitIcon(out isKitOpened);
        levelCompleteKitLock.enabled = !isKitOpened;

        levelCompletePanel.OpenWindow();
        gamePanel.gameObject.SetActive(false);

        yield return SaveGameScores(null);
      }
    }

    /// <summary>
    /// Saves the run's XP and, when the level rose, plays the level up animation and shows the new
    /// level. Each gained level adds a crate: gold when lastlev + 1 is a multiple of 5, metal
    /// otherwise. For example, going from 3 to 6 checks 4, 5 and 6, giving metal, gold and metal.
    /// The method then waits until the level up panel is closed and removes the kit slots.
    /// </summary>
    IEnumerator ApplyPlayerXp(int lastlev, int newlev)
    {
      GameManager.PlayerXP = playerXP;
      if (newlev > lastlev)
      {
        GameManager.Current.PlayUISoundEffect(levelUpSound);
        levelUpAnim.gameObject.SetActive(true);
        levelUpAnim.IsPlaying = true;
        levelUpField.SetText((newlev + 1).ToString());
        // One spanner per level gained.
        int levelsGained = newlev - lastlev;
        levelUpRewardField.SetText("+ " + levelsGained.ToString());
        GameManager.ChangeSpannersAmount(levelsGained);
      }
      int levelUpGoldKits = 0;
      int levelUpMetalKits = 0;
      while (newlev > lastlev)
      {
        if ((lastlev + 1) % 5 == 0)
        {
          foundBonusKits.Add(GoldBonusKit.GenerateKit(false));
          levelUpGoldKits++;
        }
        else
        {
          foundBonusKits.Add(MetalBonusKit.GenerateKit());
          levelUpMetalKits++;
        }
        lastlev++;
      }
      if (levelUpGoldKits > 0)
      {
        LevelUpKitSlot lkit = Instantiate(levelUpKitPrefab, levelUpKitPrefab.SelfTransform.parent);
        lkit.textField.SetText("+" + levelUpGoldKits);
        lkit.icon.sprite = GameManager.Current.goldKitCloseIcon;
        lkit.gameObject.SetActive(true);
        levelUpKitSlots.Add(lkit);
      }
      if (levelUpMetalKits > 0)
      {
        LevelUpKitSlot lkit = Instantiate(levelUpKitPrefab, levelUpKitPrefab.SelfTransform.parent);
        lkit.textField.SetText("+" + levelUpMetalKits);
        lkit.icon.sprite = GameManager.Current.metalKitCloseIcon;
        lkit.gameObject.SetActive(true);
        levelUpKitSlots.Add(lkit);
      }
      while (levelUpAnim.gameObject.activeSelf)
      {
        yield return null;
      }

      foreach (var item in levelUpKitSlots)
      {
        Destroy(item.gameObject);
      }
      levelUpKitSlots.Clear();
    }

    /// <summary>
    /// Animates a level bar whose integer part is the level and whose fraction is the fill, over
    /// about 2 seconds with SmoothStep. Each frame's time is applied in steps of 0.1, so even a
    /// sped-up frame passes every level boundary and advances the shown level. For example, 3.8 to
    /// 5.2 starts at 80% fill, wraps at 4 and 5, and stops at 20% two levels higher.
    /// </summary>
    IEnumerator IterateLevelBar(int startLevel, float lastProgress, float nextProgress)
    {
      float time = 2f;
      float timer = 0;
      float progress = lastProgress;

      var fillSize = gameoverFillSize;
      fillSize.x = Mathf.Lerp(0, gameoverFillSize.x, progress % 1);
      gameoverLevelFill.sizeDelta = fillSize;

      int lastRound = Mathf.FloorToInt(progress);

      do
      {
        yield return null;
        float deltaTime = Time.deltaTime * iterateLevelBarSpeed;
        while (deltaTime > 0)
        {
          if (deltaTime < 0.1f)
          {
            timer += deltaTime;
            deltaTime = 0;
          }
          else
          {
            timer += 0.1f;
            deltaTime -= 0.1f;
          }

          progress = Mathf.SmoothStep(lastProgress, nextProgress, timer / time);
          var newRound = Mathf.FloorToInt(progress);
          if (lastRound < newRound)
          {
            startLevel++;
            lastRound = newRound;
          }
          gameoverLevelField.SetText(Variables.GetTextVar("main", "level") + " " + (startLevel + 1));

          fillSize.x = Mathf.Lerp(0, gameoverFillSize.x, progress % 1);
          gameoverLevelFill.sizeDelta = fillSize;
        }
      } while (progress < nextProgress);
    }

    internal int GetFoundKitBoxCount(BonusKitType kitType)
    {
      // Counts the kits of one type found so far this run.
      int count = 0;
      foreach (var item in foundBonusKits)
      {
        if (item.KitType == kitType)
        {
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// Moves found crates into the player's crate lists and shows them one at a time. A closed kit
    /// overflows when its type already has three or more closed crates, counting kits added earlier
    /// in this pass. With two closed gold crates, the first new gold kit is kept and the second
    /// overflows. Closing the window drops the rest of that type; continuing shows the next kit and
    /// clears its overflow mark.
    /// </summary>
    IEnumerator ShowFoundBonusKits()
    {
      if (foundBonusKits.Count > 0)
      {
        BaseBonusKit.SortKits(foundBonusKits);
        showFoundBonusKits = true;
        Dictionary<BonusKitType, List<BaseBonusKit>> crates = GameManager.GetPlayerCrates();

        overFlowCrates.Clear();
        HashSet<BaseBonusKit> overFlowSet = new HashSet<BaseBonusKit>();
        foreach (BaseBonusKit kit in foundBonusKits)
        {
          int closedCount = 0;
          foreach (BaseBonusKit crate in crates[kit.KitType])
          {
            if (!crate.IsOpened)
            {
              closedCount++;
            }
          }
          if (closedCount >= 3 && !kit.IsOpened)
          {
            if (overFlowCrates.ContainsKey(kit.KitType))
            {
              overFlowCrates[kit.KitType].Add(kit);
            }
            else
            {
              overFlowCrates.Add(kit.KitType, new List<BaseBonusKit> { kit });
            }
            overFlowSet.Add(kit);
          }
          crates[kit.KitType].Add(kit);
        }

        while (foundBonusKits.Count > 0)
        {
          bool windowClosed = false;
          var kit = foundBonusKits[0];
          currentFoundKitType = kit.KitType;
          GameManager.Current.BeginAction(GameManager.Current.ShowKitBoxWindow(
            crates, kit.KitType, crates[kit.KitType].IndexOf(kit)));

          // Waits for either the window to close, or the kit light animation to run backwards
          // without a close request; in the second case the speed is reset and the next kit
          // follows.
          while (true)
          {
            if (!GameManager.Current.kitBoxCanvas.gameObject.activeSelf)
            {
              for (int i = 0; i < foundBonusKits.Count; i++)
              {
                if (kit.KitType == foundBonusKits[i].KitType)
                {
                  foundBonusKits.RemoveAt(i);
                  i--;
                }
              }
              windowClosed = true;
              break;
            }
            if (GameManager.Current.kitLightAnim.Speed < 0 && !GameManager.Current.closeBonusKitBox)
            {
              GameManager.Current.kitLightAnim.Speed = 1;
              break;
            }
            yield return null;
          }

          if (!windowClosed && foundBonusKits.Count > 0)
          {
            foundBonusKits.RemoveAt(0);
            if (overFlowSet.Contains(kit))
            {
              overFlowSet.Remove(kit);
              overFlowCrates[kit.KitType].Remove(kit);
              if (overFlowCrates[kit.KitType].Count == 0)
              {
                overFlowCrates.Remove(kit.KitType);
              }
            }
          }
        }

        // Hides the window if the last kit left it open.
        if (GameManager.Current.kitBoxCanvas.gameObject.activeSelf)
        {
          GameManager.Current.HideKitBoxWindow();
        }

        // Overflow kits that were never cleared are removed from the saved crates and counted as
        // lost.
        foreach (var keyValue in overFlowCrates)
        {
          List<BaseBonusKit> crateGroup = crates[keyValue.Key];
          foreach (var lostKit in keyValue.Value)
          {
            int indexOf = crateGroup.IndexOf(lostKit);
            if (indexOf >= 0)
            {
              GameStatistic.AddLostBonusKit(lostKit.KitType, 1);
              crateGroup.RemoveAt(indexOf);
            }
          }
        }

        GameManager.SetPlayerCrates(crates);
        GameStatistic.WriteChanges();

        foundBonusKits.Clear();
        overFlowCrates.Clear();
        showFoundBonusKits = false;
      }
    }
    internal bool ShowSkipBonusKitWarning()
    {
      // Warns before a skip when the shown kit type still has overflow crates, and tells the
      // caller that a warning was shown.
      if (overFlowCrates.ContainsKey(currentFoundKitType) && overFlowCrates[currentFoundKitType].Count > 0)
      {
        GameManager.Current.ShowBonusSkipWarning(overFlowCrates[currentFoundKitType].Count);
        return true;
      }
      return false;
    }

    internal void SkipBonusKitBox()
    {
    }

    void RedrawRepairButton()
    {
      // Free resurrections show the spanners button with the free mark, an ad offer still open
      // shows the choose button, and otherwise the spanners button is shown.
      int price = repairPrices[repairPriceIndex];

      gameoverRepairChooseBtn.gameObject.SetActive(false);
      gameoverRepairSpannersBtn.gameObject.SetActive(false);
      gameoverRepairFree.SetActive(false);

      if (player.freeResurrection > 0)
      {
        gameoverRepairSpannersBtn.gameObject.SetActive(true);
        gameoverRepairFree.SetActive(true);
      }
      else if (CanRepairFromAds)
      {
        gameoverRepairChooseBtn.gameObject.SetActive(true);
      }
      else if (GameManager.PlayerSpanners >= (ulong)price)
      {
        gameoverRepairSpannersBtn.gameObject.SetActive(true);
      }
      else
      {
        gameoverRepairSpannersBtn.gameObject.SetActive(true);
      }
    }

    void RepairAdsWatchFinished(bool hasReward)
    {
      // Rewarded-video callback: closes the ad offer for this scene and, on reward, grants a free
      // resurrection, turning a negative count into 1. The player then repairs with the spanners
      // button.
      canRepairFromAds = false;
      if (hasReward)
      {
        if (player.freeResurrection >= 0)
        {
          player.freeResurrection++;
        }
        else
        {
          player.freeResurrection = 1;
        }
      }
      RedrawRepairButton();
      gameoverRepairChooseWindow.CloseWindow();
    }

    /// <summary>
    /// With fromAds it requests a video, waits until the callback closes the offer and returns
    /// without repairing. Otherwise it spends a free resurrection or the current price, reports the
    /// resurrection to missions and advances the price, capped at the last entry. With prices 5, 10
    /// and 20, repairs cost 5, 10, then 20 each time after that. The scene is rebuilt behind the
    /// preloader, and play resumes with fresh location statistics marks.
    /// </summary>
    internal IEnumerator RepairAfterGameOver(bool fromAds)
    {
      if (fromAds)
      {
        GameManager.Current.ShowSmallPreloader();
        FyberSDKManager.Current.RequestFyberRewardedVideo(RepairAdsWatchFinished);
        while (CanRepairFromAds) { yield return null; }
        GameManager.Current.HideSmallPreloader();
        yield break;
      }
      else
      {
        int price = repairPrices[repairPriceIndex];
        if (player.freeResurrection > 0)
        {
          player.freeResurrection--;
          if (freeMode)
          {
            foreach (var item in dailyMissions)
            {
              item.OnResurrection(repairCount + 1, price, false);
            }
          }
          else
          {
            campaignMission.OnResurrection(repairCount + 1, price, false);
          }
        }
        else if (GameManager.PlayerSpanners >= (ulong)price)
        {
          GameManager.ChangeSpannersAmount(-price);
          UpdateSpannersText(GameManager.PlayerSpanners);
          if (freeMode)
          {
            foreach (var item in dailyMissions)
            {
              item.OnResurrection(repairCount + 1, price, false);
            }
          }
          else
          {
            campaignMission.OnResurrection(repairCount + 1, price, false);
          }
          repairPriceIndex++;
          if (repairPriceIndex >= repairPrices.Length)
          {
            repairPriceIndex = repairPrices.Length - 1;
          }
        }
      }
      gameoverRepairChooseWindow.CloseWindow();

      repairCount++;
      // The bonus timer restarts from the current difficulty.
      nextBonusTimer = (1f - bonusSpawnTimeCurve.Evaluate(difficultyFactor)) * bonusSpawnTime;
      yield return GameManager.Current.ShowPreloader(DoRepairAfterGameOver());

      if (isLooseMusic)
      {
        isLooseMusic = false;
        EndAction(musicAction);
        musicAction = BeginAction(StartPlayMusic());
      }
      startLocationTime = Time.time;
      startLocationDistance = playerPos.z;
      startLocationMoney = playerScores + fromScoreToMoney * playerPoints;
      turnWorldAction = BeginAction(TurnWorld());
      player.simpleSmoke.gameObject.SetActive(true);
      player.rigBody.detectCollisions = true;
      isGameOver = false;
    }

    /// <summary>
    /// Undoes the game-over staging: resets the two staged cars and puts the player, wheel, road
    /// and camera back. It restores full health and resets every heavy car and every car within 10
    /// units of the player.
    /// </summary>
    IEnumerator DoRepairAfterGameOver()
    {
      gmCar1.ResetVehicle();
      gmCar2.ResetVehicle();
      gameoverCar1Fire.SetActive(false);
      gameoverCar2Fire.SetActive(false);

      player.SelfTransform.SetParent(SelfTransform);
      // The player returns to the centre lane at the z where it died.
      repairPlayerPos.x = 0;
      player.rigBody.position = player.SelfTransform.position = playerPos = repairPlayerPos;
      player.SelfTransform.rotation = Quaternion.identity;
      player.playerPosX = 0;
      player.lane = 0;

      player.gameoverWheelLeft.SetParent(playerWheelParent);
      player.gameoverWheelLeft.localPosition = playerWheelPosition;
      player.gameoverWheelLeft.localRotation = playerWheelRotation;

      gameoverRoadFragment.SelfTransform.SetParent(gmRoadParent);
      gameoverRoadFragment.SelfTransform.localPosition = gmRoadPosition;
      gameoverRoadFragment.SelfTransform.localRotation = gmRoadRotation;

      player.SetGameoverFireEnabled(false);
      player.baseHealth = player.maxHealth;
      player.SetDamageFire();
      player.OnStopLaneAnim(null);

      wastedBlinkAnim.IsPlaying = false;
      gameoverPanel.gameObject.SetActive(false);
      gamePanel.gameObject.SetActive(true);

      playerCamera.fieldOfView = repairCameraPerspective;
      playerCameraTransform.SetParent(SelfTransform);

      float follow = cameraFollowSpeed;
      cameraFollowSpeed = float.MaxValue;

      UpdateCameraPosition();

      cameraFollowSpeed = follow;

      var allVehicle = new HashSet<AIVehicle>(spawnedCars);
      foreach (AIVehicle vh in allVehicle)
      {
        if (vh.isHeavy || Vector3.Distance(playerPos, vh.SelfTransform.position) < 10)
        {
          vh.ResetVehicle();
        }
      }
      yield break;
    }

    void SetGameOverPosition(Transform target, Transform parent)
    {
      // Reparents the target and zeroes its local rotation and position, so it takes the anchor's
      // pose.
      target.SetParent(parent);
      target.localEulerAngles = Vector3.zero;
      target.localPosition = Vector3.zero;
    }

    AIVehicle SpawnGameOverCar(Transform parent)
    {
      AIVehicle lastCar;
      // A random light car is spawned in lane 0 facing backward, then pinned to the game-over
      // anchor.
      lastCar = SpawnCar(locationLoader.lightVehicles[Random.Range(0, locationLoader.lightVehicles.Count)], Vector3.zero, 0, false);
      lastCar.ReuseVehicle();
      SetGameOverPosition(lastCar.SelfTransform, parent);
      return lastCar;
    }

    //////////--this for crossRoadTurn--///////////

    public void StartCrossroadTurn(int side)
    {
      // Stores the chosen side for OnUpdate, which starts the turn once the player passes the
      // crossroad's turn point.
      waitCrossroadTurn = side;
      leftCrossroadButton.SetActive(false);
      rightCrossroadButton.SetActive(false);
    }

    /// <summary>
    /// Plays the turn animation while pinning the rigidbody at playerPos and slowly aiming the
    /// camera at the truck. It then loads the neighbouring location behind the preloader and
    /// resumes music and world bending.
    /// </summary>
    internal IEnumerator CrossroadTurn(int side)
    {
      if (IsScriptScene) { yield break; }
      isCrossroadTurn = true;
      waitCrossroadTurn = 0;
      changeLaneTimer = 0;
      crossroadTimer = 0;

      EndAction(turnWorldAction);
      if (BaseBonus.usedBonus != null) { BaseBonus.usedBonus.StopBonus(); }
      if (BaseSkill.usedSkill != null) { BaseSkill.usedSkill.StopSkill(); }
      if (side < 0)
        player.StartCrossroadAnim(player.leftCrossroadAnim);
      else
        player.StartCrossroadAnim(player.rightCrossroadAnim);

      // Detaching the callback keeps OnMusicComplete from running for the old sound; the same clip
      // is restarted with a fade, and the indices return to the first group.
      currentMusic.onSoundComplete = null;
      currentMusic = GameManager.Current.PlayMusicWithFade(currentMusic.AudioSrc.clip, 0);
      sceneMusicsNum = 0;
      sceneMusicsTracksNum = 0;

      while (player.animController.IsPlaying)
      {
        player.rigBody.velocity = Vector3.zero;
        player.rigBody.angularVelocity = Vector3.zero;
        player.rigBody.rotation = Quaternion.identity;
        player.rigBody.position = playerPos;
        Quaternion lookAtAngle = Quaternion.LookRotation(player.bodyContainer.position - playerCameraTransform.position);
        playerCameraTransform.rotation = Quaternion.Slerp(playerCameraTransform.rotation, lookAtAngle, 2.5f * Time.deltaTime);
        yield return null;
      }

      yield return GameManager.Current.ShowPreloader(CrossroadHidedMethod(side));

      EndAction(musicAction);
      musicAction = BeginAction(StartPlayMusic());
      turnWorldAction = BeginAction(TurnWorld());
      isCrossroadTurn = false;
    }

    IEnumerator CrossroadHidedMethod(int side)
    {
      // Moves the player to the crossroad's end bound in the centre lane, and restarts road and
      // car generation positions from there.
      playerPos = currentCrossroad.SelfTransform.position + new Vector3(0, 0, currentCrossroad.EndBound);
      player.SelfTransform.position = playerPos;
      player.rigBody.velocity = Vector3.zero;
      player.rigBody.angularVelocity = Vector3.zero;
      player.rigBody.rotation = Quaternion.identity;
      player.lane = 0;
      player.playerPosX = 0;
      player.OnStopLaneAnim(null);
      UpdateCameraPosition();

      roadGenPosition = playerPos.z - 10f;
      carGenPosition = playerPos.z - defaultDamage;

      yield return locationLoader.UnloadLocation();

      GameStatistic.AddGameTime(locationLoader.locationId, (ulong)(Time.time - startLocationTime));
      GameStatistic.AddGameDistance(locationLoader.locationId, (ulong)(playerPos.z - startLocationDistance));
      GameStatistic.AddGameScore(locationLoader.locationId, (ulong)(playerScores + fromScoreToMoney * playerPoints - startLocationMoney));

      // Right moves to the next location and left to the previous, wrapping at both ends; with
      // three IDs, left from 0 goes to 2.
      if (side > 0)
      {
        levelIdNum++;
        if (levelIdNum >= levelIds.Count)
          levelIdNum = 0;
      }
      else
      {
        levelIdNum--;
        if (levelIdNum < 0)
          levelIdNum = levelIds.Count - 1;
      }

      startLocationTime = Time.time;
      startLocationDistance = playerPos.z;
      startLocationMoney = playerScores + fromScoreToMoney * playerPoints;
      // Reloads level options, location and colour scheme for the new ID, then spawns three fresh
      // road fragments.
      LoadLevelOptions();
      locationLoader.locationId = levelIds[levelIdNum];
      currentLocation = GameManager.Current.GetLocationFromID(levelIds[levelIdNum]);
      colorSchemeNum = 0;
      currentColorScheme = currentLocation.colorSchemes[colorSchemeNum];
      
      BeginAction(locationLoader.LoadLocation());
      BeginAction(WaitLocationLoaded());
      SpawnRoadFragment(false);
      SpawnRoadFragment(false);
      SpawnRoadFragment(false);
    }

    /// <summary>
    /// Runs once per level. It stops bonus and skill, then ramps the time scale linearly to zero
    /// over two unscaled seconds; after one second it is half the default. It then restores the
    /// time scale, marks the mission complete in the pause panel and calls GameOver in completion
    /// mode.
    /// </summary>
    private IEnumerator LevelComplete()
    {
      if (isLevelComplete) { yield break; }
      isLevelComplete = true;
      if (BaseBonus.usedBonus != null) { BaseBonus.usedBonus.StopBonus(); }
      if (BaseSkill.usedSkill != null) { BaseSkill.usedSkill.StopSkill(); }

      float time = 2;
      float timer = time;
      while (timer > 0)
      {
        timer -= Time.unscaledDeltaTime;
        timeSlowdown = timer / time * timeSlowdownDefault;
        if (timeSlowdown < 0) { timeSlowdown = 0; }
        Time.timeScale = 1 * timeSlowdown;
        yield return null;
      }

      campaignMissionIncomplete.enabled = false;
      campaignMissionComplete.gameObject.SetActive(true);
      timeSlowdown = timeSlowdownDefault;
      Time.timeScale = 1 * timeSlowdown;

      BeginAction(GameOver(true));
    }

    ///////--this for BaseSkill--/////////

    public void ChangeSkillType()
    {
      // Advances to the next skill in dictionary order, wrapping to 0. From the starting value of
      // 5, the first call selects index 0 unless there are more than six skills.
      currentSkillNumber++;
      var keys = new SkillType[playerSkills.skillsDict.Keys.Count];
      playerSkills.skillsDict.Keys.CopyTo(keys, 0);
      if (currentSkillNumber >= keys.Length)
      {
        currentSkillNumber = 0;
      }

      for (int i = 0; i < keys.Length; i++)
      {
        if (i == currentSkillNumber)
        {
          currentSkillType = (SkillType)keys.GetValue(i);
          currentSkill = playerSkills.skillsDict[currentSkillType];
        }
      }
    }

    public void ApplySkillType(SkillType skillType)
    {
      // Finds the skill's position in the same enumeration order ChangeSkillType uses, so cycling
      // continues from it.
      currentSkillNumber = 0;
      foreach (KeyValuePair<SkillType, BaseSkill> item in playerSkills.skillsDict)
      {
        if (item.Key == skillType) break;
        currentSkillNumber++;
      }      
      currentSkillType = skillType;
      currentSkill = playerSkills.skillsDict[currentSkillType];
    }

    ////////////--this for events--///////

    public void ResetBonus(bool cancel, Vector3 pos)
    {
      // The bonus cancel or release runs as a coroutine on the player.
      player.BeginAction(player.CancelBonus(cancel, pos));
    }

    internal bool ScreenTouched()
    {
      return Input.touchCount > 0;
    }

    internal Vector2 TouchDeltaPosition()
    {
      // Reads only the first touch; callers check ScreenTouched first.
      return Input.GetTouch(0).deltaPosition;
    }

    internal TouchPhase GetTouchPhase()
    {
      return Input.GetTouch(0).phase;
    }

    /// <summary>
    /// Each frame, unless the game is over or a crossroad turn is running, reads swipes, moves the
    /// player, regenerates health, counts distance, raises speed and difficulty, cycles colour
    /// schemes, spawns roads and checks campaign completion. AI updates and crossroad prompts run
    /// whenever the game is not over. The bonus glow always updates.
    /// </summary>
    public override void OnUpdate()
    {
      if (!isGameOver)
      {
        playTimer += Time.deltaTime;
        if (!isCrossroadTurn)
        {
          // justswiped lets each touch trigger at most one action. A move counts as horizontal
          // when its vertical delta is under half the horizontal one, such as (10, 3), and
          // vertical in the reverse case; in-between moves do nothing.
          if (ScreenTouched())
          {
            TouchPhase ts = GetTouchPhase();
            if (ts == TouchPhase.Began)
            {
              justswiped = true;
              swipeStartPos = Input.mousePosition;
            }
            else if (ts == TouchPhase.Moved)
            {
              Vector2 touchDeltaPosition = TouchDeltaPosition();
              if (Mathf.Abs(touchDeltaPosition.y) < Mathf.Abs(touchDeltaPosition.x) / 2)
              {
                if (player.firstAnimComplete && changeLaneTimer <= 0)
                {
                  // A horizontal move beyond 4 pixels changes lane once the intro is done and the
                  // lane timer has run out.
                  if (touchDeltaPosition.x < -4 && justswiped)
                  {
                    if (changeLaneTimer <= 0)
                    {
                      player.Turn(-1);
                    }
                    justswiped = false;
                  }
                  if (touchDeltaPosition.x > 4 && justswiped)
                  {
                    if (changeLaneTimer <= 0)
                    {
                      player.Turn(1);
                    }
                    justswiped = false;
                  }
                }
              }
              else if (Mathf.Abs(touchDeltaPosition.x) < Mathf.Abs(touchDeltaPosition.y) / 2)
              {
                // An upward swipe over 8 uses the skill. A downward one cancels the bonus, either
                // directly when no platform addon is fitted, or when the swipe's start point hits
                // the player bonus layer within 10 units.
                if (touchDeltaPosition.y > 8)
                {

                  if (justswiped)
                  {
                    if (isGameStarted && !isLevelComplete && waitCrossroadTurn == 0 && currentSkill != null)
                    {
                      currentSkill.TryUseSkill();
                    }
                    justswiped = false;
                  }
                }
                else if (touchDeltaPosition.y < -8)
                {
                  if (justswiped)
                  {
                    if (isGameStarted && !isLevelComplete && waitCrossroadTurn == 0)
                    {
                      RaycastHit hit;
                      hit = new RaycastHit();
                      if (player.platformAddon == null || Physics.Raycast(Camera.main.ScreenPointToRay(swipeStartPos), out hit, 10, playerBonusLayer))
                      {
                        ResetBonus(true, hit.point);
                      }
                    }
                    justswiped = false;
                  }
                }
              }
            }
            else if (ts == TouchPhase.Ended)
            {
              // A tap that never became a swipe releases the bonus at the tapped point, unless the
              // object hit is named Platform.
              if (justswiped)
              {
                if (isGameStarted && !isLevelComplete && waitCrossroadTurn == 0)
                {
                  RaycastHit hit;
                  hit = new RaycastHit();
                  if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 10, playerBonusLayer))
                  {
                    if (hit.collider.name != "Platform")
                    {
                      ResetBonus(false, hit.point);
                    }
                  }
                }
              }
            }
          }

          if (changeLaneTimer > 0)
          {
            changeLaneTimer -= Time.deltaTime * playerSlowdown;
          }

          lastPlayerPos = player.SelfTransform.position;
          // Forward movement is the player's speed times the multiplier and slowdown; the x part
          // moves the player to player.playerPosX.
          Vector3 offset = Vector3.forward * (player.TowardSpeed * speedMultiplier * Time.deltaTime * playerSlowdown);
          offset.x = player.playerPosX - playerPos.x;
          offset.y = playerY;
          player.SelfTransform.Translate(offset);

          // Health regenerates at regeneration / 5 per second once the regeneration delay runs
          // out.
          if (player.regenerationTimer > 0)
          {
            player.regenerationTimer -= Time.deltaTime;
          }
          else
          {
            player.Regenerate(player.regeneration * (Time.deltaTime / 5));

            if (setPlayerFireTimer > 0)
            {
              setPlayerFireTimer -= Time.deltaTime;
            }
            else
            {
              setPlayerFireTimer = .1f;
              player.SetDamageFire();
            }
          }

          playerPos = player.SelfTransform.position;

          speedMultiplier += speedUpTime * Time.deltaTime;
          if (speedMultiplier > maxSpeedMultiplier)
          {
            speedMultiplier = maxSpeedMultiplier;
          }

          // Distance is kept as whole points plus a fractional buffer; a buffer of 2.7 adds 2
          // points and keeps 0.7. Missions get the whole delta, or 0 on frames without a whole
          // unit.
          playerPointBuffer += playerPos.z - lastPlayerPos.z;
          if (playerPointBuffer >= 1)
          {
            float rest = playerPointBuffer % 1;
            float delta = playerPointBuffer - rest;

            playerPoints += (uint)(delta);
            playerPointBuffer = rest;

            if (freeMode)
            {
              foreach (var item in dailyMissions)
              {
                item.OnDistanceTraveled(delta);
              }
            }
            else
            {
              campaignMission.OnDistanceTraveled(delta);
            }
          }
          else
          {
            if(freeMode)
            {
              foreach (var item in dailyMissions)
              {
                item.OnDistanceTraveled(0);
              }
            }
            else
            {
              campaignMission.OnDistanceTraveled(0);
            }
          }

          player.animController.Speed = player.currentAnimSpeed * playerSlowdown;
          scoreMultiplier = speedMultiplier;

          UpdateCameraPosition();

          // Colour schemes rotate every colorSchemeTime seconds and wrap back to the first.
          colorSchemeTimer += Time.deltaTime;
          if (colorSchemeTimer >= colorSchemeTime)
          {
            colorSchemeTimer = 0;
            colorSchemeNum++;
            if (colorSchemeNum >= currentLocation.colorSchemes.Length)
            {
              colorSchemeNum = 0;
            }
            currentColorScheme = currentLocation.colorSchemes[colorSchemeNum];
          }

          nextBonusTimer -= Time.deltaTime;
          crossroadTimer += Time.deltaTime;

          // When the last road is within roadGenDistance, a crossroad is spawned if the distance
          // from the last crossroad has reached crossroadInterval, none is pending and the
          // location is loaded. Otherwise a normal fragment is spawned.
          if (Vector3.Distance(lastSpawnerRoad.SelfTransform.position, playerPos) < roadGenDistance)
          {
            if (lastSpawnerRoad.SelfTransform.position.z + lastSpawnerRoad.EndBound - lastCrossRoadPoint < levelOptions.crossroadInterval)
            {
              SpawnRoadFragment(false);
            }
            else if (!isCrossroadSpawned && locationLoader.LocationLoaded)
            {
              crossroadTimer = 0;
              SpawnRoadFragment(true);
            }
            else
            {
              SpawnRoadFragment(false);
            }
          }

          // Difficulty grows by difficultySpeedUp per second, scaled by the player's multiplier
          // and capped at maxDifficulty.
          difficulty += difficultySpeedUp * Time.deltaTime * player.difficultyAccelMultiply;
          if (difficulty > maxDifficulty)
          {
            difficulty = maxDifficulty;
          }
          difficultyFactor = difficulty / maxDifficulty;

          // LevelComplete guards itself, so starting it on every frame after completion has no
          // further effect.
          if (!freeMode && campaignMission.IsComplete)
          {
            BeginAction(LevelComplete());
          }
        }

        // carTurnDistance grows with speedMultiplier on top of the level value.
        carTurnDistance = levelOptions.carTurnDistance + speedMultiplier;
        foreach (AIVehicle vh in spawnedCars)
        {
          // A car's colliders are enabled once it comes within enableCarColliderDistance ahead of
          // the player.
          if (!vh.CollidersEnabled)
          {
            if (vh.SelfTransform.position.z - playerPos.z < enableCarColliderDistance)
            {
              vh.EnableColliders();
            }
          }

          vh.UpdateAI();
        }
        foreach (AIVehicle vh in carsToDestroy)
        {
          vh.ResetVehicle();
        }
        carsToDestroy.Clear();

        foreach (AIHuman human in spawnedHumans)
        {
          human.UpdateAI();
        }
        foreach (AIHuman human in humansToDestroy)
        {
          human.ResetHuman();
        }
        humansToDestroy.Clear();

        foreach (BonusBox box in spawnedBonusBoxes)
        {
          box.UpdateAI();
        }
        foreach (BonusBox box in bonusesToDestroy)
        {
          box.ResetAmbient();
        }
        bonusesToDestroy.Clear();

        // Within 10 units before a crossroad in free mode, buttons for the neighbouring locations
        // appear while the player is still short of the turn point. Past that point, a chosen side
        // starts the turn and the buttons hide.
        if (isCrossroadSpawned && !isCrossroadTurn)
        {
          float pathOnCross = currentCrossroad.SelfTransform.position.z - playerPos.z;
          if (pathOnCross < 10 && freeMode && levelIds.Count > 0)
          {
            if (pathOnCross > currentCrossroad.startTurnPosition)
            {
              if (waitCrossroadTurn == 0 && !leftCrossroadButton.activeSelf)
              {
                // The next location index is shown on the right button and the previous index on
                // the left. Both wrap around levelIds.
                int neighbourIdNum = levelIdNum + 1;
                if (neighbourIdNum >= levelIds.Count)
                  neighbourIdNum = 0;
                GameManager.GameLocation rightLoc = GameManager.Current.GetLocationFromID(levelIds[neighbourIdNum]);
                neighbourIdNum = levelIdNum - 1;
                if (neighbourIdNum < 0)
                  neighbourIdNum = levelIds.Count - 1;
                GameManager.GameLocation leftLoc = GameManager.Current.GetLocationFromID(levelIds[neighbourIdNum]);

                leftCrossroadField.SetText(Variables.GetTextVar("main", leftLoc.name));
                leftCrossroadIcon.sprite = leftLoc.icon;
                leftCrossroadButton.SetActive(true);
                rightCrossroadField.SetText(Variables.GetTextVar("main", rightLoc.name));
                rightCrossroadIcon.sprite = rightLoc.icon;
                rightCrossroadButton.SetActive(true);
              }
            }
            else
            {
              if (waitCrossroadTurn != 0)
              {
                BeginAction(CrossroadTurn(waitCrossroadTurn));
              }
              leftCrossroadButton.SetActive(false);
              rightCrossroadButton.SetActive(false);
            }
          }
        }
      }

      // Glow alpha follows a sine between the min and max alphas, scaled by bonusGlowPower, and
      // the colour eases toward it each frame. With no power it eases down to zero.
      if (currentBonusGlowPower > 0)
      {
        bonusGlowTimer += Time.deltaTime * bonusGlowSpeed;
        bonusGlowPower = Mathf.Lerp(bonusGlowPower, currentBonusGlowPower, Time.deltaTime * 3);
        bonusGlowAlpha = Mathf.Lerp(minBonusGlowAlpha, maxBonusGlowAlpha, Mathf.Sin(bonusGlowTimer) * bonusGlowPower);
        bonusGlowScreenColor.a = Mathf.Lerp(bonusGlowScreenColor.a, bonusGlowAlpha, Time.deltaTime * 3);
        bonusGlowScreenImage.color = bonusGlowScreenColor;
      }
      else
      {
        bonusGlowAlpha = 0;
        bonusGlowScreenColor.a = Mathf.Lerp(bonusGlowScreenColor.a, bonusGlowAlpha, Time.deltaTime * 3);
        bonusGlowScreenImage.color = bonusGlowScreenColor;
      }

      lastMousePos = Input.mousePosition;
    }

    internal void ShakeCamera()
    {
      // Restarts both shake coroutines, stopping any that are still running.
      if (shakeCameraAction1 != null)
      {
        EndAction(shakeCameraAction1);
        shakeCameraAction1 = null;
      }
      shakeCameraAction1 = BeginAction(DoShakeCamera1(cameraShakePower, cameraShakeTime));

      if (shakeCameraAction2 != null)
      {
        EndAction(shakeCameraAction2);
        shakeCameraAction2 = null;
      }
      shakeCameraAction2 = BeginAction(DoShakeCamera2(cameraRotatePower, cameraRotateTime, cameraRotateSpeed));
    }

    /// <summary>
    /// Jitters the camera by -1, 0 or 1 times a power that shrinks linearly to zero over shakeTime,
    /// then clears the offset.
    /// </summary>
    IEnumerator DoShakeCamera1(float shakePower, float shakeTime)
    {
      float pow = shakePower;
      float timer = shakeTime;
      while (timer > 0)
      {
        timer -= Time.deltaTime;
        shakePosition = new Vector3(Random.Range(-1, 2) * pow, Random.Range(-1, 2) * pow, 0);
        pow = shakePower * (timer / shakeTime);
        yield return null;
      }
      shakePosition = Vector3.zero;
      shakeCameraAction1 = null;
    }

    /// <summary>
    /// Rolls the camera along a sine whose amplitude decays. Time advances at rotateSpeed, so
    /// rotateTime 3 with speed 0.5 lasts 6 seconds.
    /// </summary>
    IEnumerator DoShakeCamera2(float rotatePower, float rotateTime, float rotateSpeed)
    {
      float pow = rotatePower;
      float timer = 0;
      while (timer < rotateTime)
      {
        timer += Time.deltaTime * rotateSpeed;
        shakeRotatePow = Mathf.Sin(timer * Mathf.PI) * pow;
        pow = (1 - timer / rotateTime) * rotatePower;
        yield return null;
      }
      shakeRotatePow = 0;
      shakeCameraAction2 = null;
    }

    /// <summary>
    /// Does nothing while any pause key is set. The x position eases toward playerPos.x times
    /// cameraLaneFactor, so a lane at x 1 puts the camera at 0.67 by default. Height is fixed, z
    /// trails by cameraDistance, and shake is added on top.
    /// </summary>
    internal void UpdateCameraPosition()
    {
      if (pauseStates.Count > 0)
        return;

      shakeAngle.z = Mathf.Lerp(shakeAngle.z, shakeRotatePow, Time.deltaTime);

      Vector3 targetPosition = playerCameraTransform.position;
      targetPosition.x = Mathf.Lerp(targetPosition.x, playerPos.x * cameraLaneFactor, Time.deltaTime * cameraFollowSpeed);
      targetPosition.y = cameraHeight;
      targetPosition.z = playerPos.z - cameraDistance;
      playerCameraTransform.eulerAngles = cameraAngle + shakeAngle;
      playerCameraTransform.position = targetPosition + shakePosition;
    }

    public void ChangeSpeedMultiplier(float value)
    {
      // Caps playTimer at speedUpTime, then shifts it by value times speedUpTime / 5, never below
      // 0; with speedUpTime 2, a value of 1 adds 0.4.
      if (playTimer > speedUpTime)
      {
        playTimer = speedUpTime;

      }
      playTimer += value * (speedUpTime / 5);
      if (playTimer < 0)
      {
        playTimer = 0;
      }
    }

    IEnumerator UpdateSpeedText()
    {
      // While the debug menu exists, applies its fixed timestep and updates the info fields.
      while (true)
      {
        if (debugMenu != null)
        {
          float fdt = float.Parse(debugMenu.GetGroup("LevelOptions").GetInputFieldValue("fixedDeltaTime"));
          if (Time.fixedDeltaTime != fdt) Time.fixedDeltaTime = fdt;

          debugMenu.GetGroup("LevelInfo").SetInfoFieldValue("difficulty", difficulty);
          debugMenu.GetGroup("LevelInfo").SetInfoFieldValue("speedMultiplier", speedMultiplier);
          debugMenu.GetGroup("LevelInfo").SetInfoFieldValue("playTimer", playTimer);
        }
        yield return 0.5f;
      }
    }

    /// <summary>
    /// Polls at intervals that shrink as speed rises. Roads more than EndBound + 3 behind the
    /// player are reset on the next pass. Roads within enableRoadColliderDistance ahead get their
    /// colliders enabled, along with those of their buildings, lights and small objects.
    /// </summary>
    IEnumerator EnableNearColliders()
    {
      yield return .1f;
      while (true)
      {
        if (!isGameOver)
        {
          foreach (RoadFragment item in readyToResetRoads)
          {
            item.ResetAmbient();
          }
          readyToResetRoads.Clear();

          foreach (RoadFragment road in spawnedRoads)
          {
            Vector3 roadPos = road.SelfTransform.position - playerPos;
            if (roadPos.z < -road.EndBound - 3)
            {
              readyToResetRoads.Add(road);
            }
            else if (!road.CollidersEnabled && roadPos.z < enableRoadColliderDistance)
            {
              road.EnableColliders();
              foreach (Building o in road.spawnedBuildings)
              {
                o.EnableColliders();
              }

              foreach (StreetLight o in road.spawnedLights)
              {
                o.EnableColliders();
              }

              foreach (SmallObject o in road.spawnedSmallObjects)
              {
                o.EnableColliders();
              }
            }
          }
        }
        yield return 1 / speedMultiplier;
      }
    }


    /// <summary>
    /// Takes a random road or crossroad prefab and reuses a pooled instance, or creates one with
    /// colliders off. It places the fragment so its StartBound meets the previous fragment's end: a
    /// previous fragment at z 100 with EndBound 20 and a new StartBound of 5 gives 115. With no
    /// previous fragment it uses roadGenPosition, and a crossroad also updates lastCrossRoadPoint.
    /// </summary>
    void SpawnRoadFragment(bool useCrossRoad)
    {
      RoadFragment roadPrefab;
      if (useCrossRoad)
      {
        roadPrefab = locationLoader.crossroads[Random.Range(0, locationLoader.crossroads.Count)];
      }
      else
      {
        roadPrefab = locationLoader.roads[Random.Range(0, locationLoader.roads.Count)];
      }

      RoadFragment spawnedRoad;
      Queue<RoadFragment> queue;
      if (cachedRoads.TryGetValue(roadPrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawnedRoad = queue.Dequeue();
        }
        else
        {
          spawnedRoad = Instantiate(roadPrefab);
          spawnedRoad.prefab = roadPrefab;
          spawnedRoad.DisableColliders();
        }
      }
      else
      {
        spawnedRoad = Instantiate(roadPrefab);
        spawnedRoad.prefab = roadPrefab;
        spawnedRoad.DisableColliders();
      }

      spawnedRoad.SelfTransform.SetParent(SelfTransform);
      if (lastSpawnerRoad != null)
      {
        var pos = lastSpawnerRoad.SelfTransform.position.z + lastSpawnerRoad.EndBound - spawnedRoad.StartBound;
        Vector3 newPosition = Vector3.zero;
        newPosition.z = pos;
        spawnedRoad.SelfTransform.position = newPosition;
      }
      else
      {
        spawnedRoad.SelfTransform.position = new Vector3(0, 0, roadGenPosition);
      }
      if (useCrossRoad)
      {
        spawnedRoad.SelfTransform.localEulerAngles = new Vector3(0, Random.Range(0, 5) * 90, 0);
        lastCrossRoadPoint = spawnedRoad.SelfTransform.position.z;
      }

      spawnedRoad.ReuseAmbient();

      lastSpawnerRoad = spawnedRoad;
    }

    /// <summary>
    /// Reuses a queued instance, or creates one that remembers its prefab and starts with colliders
    /// off. This method only takes from queues, and the caller positions the result.
    /// </summary>
    internal Building SpawnBuilding(Building buildPref)
    {
      Building spawnedBuild;
      Queue<Building> queue;
      if (cachedBuilds.TryGetValue(buildPref, out queue))
      {
        if (queue.Count > 0)
        {
          spawnedBuild = queue.Dequeue();
        }
        else
        {
          spawnedBuild = Instantiate(buildPref);
          spawnedBuild.prefab = buildPref;
          spawnedBuild.DisableColliders();
        }
      }
      else
      {
        spawnedBuild = Instantiate(buildPref);
        spawnedBuild.prefab = buildPref;
        spawnedBuild.DisableColliders();
      }
      return spawnedBuild;
    }

    /// <summary>
    /// Pools street lights the same way SpawnBuilding pools buildings.
    /// </summary>
    internal StreetLight SpawnLight(StreetLight lightPref)
    {
      StreetLight spawnedLight;
      Queue<StreetLight> queue;
      if (cachedStreetLights.TryGetValue(lightPref, out queue))
      {
        if (queue.Count > 0)
        {
          spawnedLight = queue.Dequeue();
        }
        else
        {
          spawnedLight = Instantiate(lightPref);
          spawnedLight.prefab = lightPref;
          spawnedLight.DisableColliders();
        }
      }
      else
      {
        spawnedLight = Instantiate(lightPref);
        spawnedLight.prefab = lightPref;
        spawnedLight.DisableColliders();
      }
      return spawnedLight;
    }

    /// <summary>
    /// Pools small objects the same way SpawnBuilding pools buildings.
    /// </summary>
    internal SmallObject SpawnSmallObject(SmallObject objPref)
    {
      SmallObject spawnedObj;
      Queue<SmallObject> queue;
      if (cachedSmallObjects.TryGetValue(objPref, out queue))
      {
        if (queue.Count > 0)
        {
          spawnedObj = queue.Dequeue();
        }
        else
        {
          spawnedObj = Instantiate(objPref);
          spawnedObj.prefab = objPref;
          spawnedObj.DisableColliders();
        }
      }
      else
      {
        spawnedObj = Instantiate(objPref);
        spawnedObj.prefab = objPref;
        spawnedObj.DisableColliders();
      }
      return spawnedObj;
    }

    /// <summary>
    /// Pools bonus boxes like the others but leaves their colliders untouched.
    /// </summary>
    internal BonusBox SpawnBonusBox(BonusBox boxPref)
    {
      var spawnedBonus = default(BonusBox);
      Queue<BonusBox> queue;
      if (cachedBonusBoxes.TryGetValue(boxPref, out queue))
      {
        if (queue.Count > 0)
        {
          spawnedBonus = queue.Dequeue();
        }
        else
        {
          spawnedBonus = Instantiate(boxPref);
          spawnedBonus.prefab = boxPref;
        }
      }
      else
      {
        spawnedBonus = Instantiate(boxPref);
        spawnedBonus.prefab = boxPref;
      }
      return spawnedBonus;
    }


    /// <summary>
    /// Spawns pedestrians on one sidewalk line ahead of the player, for as long as the scene runs.
    /// After each spawn it waits either humanMinGenInterval, with chance humanForceGenRandom, or
    /// humanMaxGenInterval scaled down by the curve at the current difficulty, such as 5 * (1 -
    /// 0.4) = 3 seconds. While paused it retries every frame.
    /// </summary>
    IEnumerator GenerateHumans(float posX, bool moveTowards)
    {
      float nextTime = 0;
      while (true)
      {
        while (nextTime >= 0)
        {
          nextTime -= Time.deltaTime;
          yield return null;
        }

        if (waitCrossroadTurn != 0 || IsScriptScene || isGameOver)
        {
          yield return null;
        }
        else
        {
          if (Random.value < humanForceGenRandom)
            nextTime = humanMinGenInterval;
          else
            nextTime = humanMaxGenInterval - humanMaxGenInterval * humanenCurve.Evaluate(difficultyFactor);

          SpawnHuman(ChanceOfHuman(locationLoader.humans), new Vector3(posX, 0, playerPos.z + humanGenerateDistance), moveTowards);
        }
      }
    }

    AIHuman SpawnHuman(AIHuman humanPrefab, Vector3 pos, bool moveTowards)
    {
      AIHuman spawned;
      Queue<AIHuman> queue;
      if (cachedHumans.TryGetValue(humanPrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawned = queue.Dequeue();
        }
        else
        {
          spawned = Instantiate(humanPrefab);
          spawned.prefab = humanPrefab;
        }
      }
      else
      {
        spawned = Instantiate(humanPrefab);
        spawned.prefab = humanPrefab;
      }

      spawned.SelfTransform.position = pos;
      spawned.ReuseHuman();
      return spawned;
    }

    /// <summary>
    /// Weighted pick: sums the weights, draws a value between 0 and the total, then removes weights
    /// from the end until the rest no longer exceeds the draw. For example, weights 50, 10 and 5
    /// with a draw of 55 go 65, 60, 50 and return index 1.
    /// </summary>
    internal static AIHuman ChanceOfHuman(IList<AIHuman> args)
    {
      int count = args.Count;
      int chance = 0;
      for (int i = 0; i < count; i++)
      {
        chance += args[i].chance;
      }

      float rnd = Random.value * chance;
      while (chance > rnd || chance == rnd && rnd > 0)
      {
        chance -= args[count - 1].chance;
        count--;
      }
      return args[count];
    }

    /// <summary>
    /// Fills one lane. When the previous car is gone, a new group starts 30 to 60 units ahead at
    /// the default distance. Otherwise the lane waits until its cursor is within
    /// carGenerateDistance of the player. Cars in a group sit end to end, carGenerateStep apart.
    /// The gap after a group shrinks with difficulty: a factor of 0.5 and a distance of 30 give 6
    /// to 9 units.
    /// </summary>
    IEnumerator GenerateCars(int lane, float posX, bool moveTowards)
    {
      AIVehicle lastCar = null;
      float lastPos = 0;
      carTypeChances = new int[] { levelOptions.lightCarChance, levelOptions.heavyCarChance, levelOptions.bikeCarChance };
      float interval = difficultyFactor * carGenerateDistance;
      int lastGroup = 0;
      Vector3 pos = new Vector3(posX, 0, 0);

      while (true)
      {
        yield return null;
        if (waitCrossroadTurn != 0 || IsScriptScene || isGameOver)
        {
          continue;
        }

        if (lastCar == null || !lastCar.IsActive)
        {
          pos.z = playerPos.z + carGenerateDistance + Random.value * carGenerateDistance;
        }
        else if (pos.z - playerPos.z >= carGenerateDistance)
        {
          continue;
        }

        int carType;
        // Right after a heavy car only light or bike weights apply, and after a longer gap a heavy
        // car is forced into the player's lane. At speedMultiplier 2 these windows are 1.5 and 2.5
        // seconds.
        if (Time.time - lastHeavyTime < 3 / speedMultiplier) { carType = MathUtils.ChanceOfRandom(onlyLightCarTypeChances); }
        else if (Time.time - lastHeavyTime > 5 / speedMultiplier && player.lane == lane) { carType = 1; }
        else carType = MathUtils.ChanceOfRandom(carTypeChances);        

        // Larger groups become likelier as difficulty rises; at a factor of 0.6 the weights are
        // 50, 15 and 4. The draw is used as an index, so sizes run from 1 to 3, and a size equal
        // to lastGroup falls back to 1.
        carGroupChances[1] = (int)(difficultyFactor * carGroupChances[0] * 0.5f);
        carGroupChances[2] = (int)(difficultyFactor * carGroupChances[0] * 0.15f);
        int carAmount = MathUtils.ChanceOfRandom(carGroupChances) + 1;
        if (lastGroup == carAmount)
        {
          carAmount = 1;
        }
        while (carAmount > 0)
        {
          AIVehicle vehiclePrefab = null;
          if (carType == 2 && locationLoader.bikes.Count > 0)
          {
            vehiclePrefab = ChanceOfCar(locationLoader.bikes);
          }
          else if (carType == 1 && locationLoader.heavyVehicles.Count > 0)
          {
            vehiclePrefab = ChanceOfCar(locationLoader.heavyVehicles);
            // After a heavy or light car the type is drawn again for the next car in the group; a
            // bike keeps its type.
            carType = MathUtils.ChanceOfRandom(carTypeChances);
            lastHeavyTime = Time.time;
          }
          else
          {
            vehiclePrefab = ChanceOfCar(locationLoader.lightVehicles);
            carType = MathUtils.ChanceOfRandom(carTypeChances);
          }

          // Advances by half the prefab's length plus the gap and places the car's centre there;
          // the next line advances the other half.
          pos.z += vehiclePrefab.corpusCollider.size.z / 2 + carGenerateStep;

          lastCar = SpawnCar(vehiclePrefab, pos, lane, moveTowards);
          lastPos = pos.z;          
          pos.z += lastCar.corpusCollider.size.z / 2;

          carAmount--;
        }
        pos.z += (1 - difficultyFactor) * carGenerateDistance * Random.Range(0.4f, 0.6f);
        lastGroup = carAmount;
      }
    }

    /// <summary>
    /// Same weighted pick as ChanceOfHuman, for vehicles.
    /// </summary>
    internal static AIVehicle ChanceOfCar(IList<AIVehicle> args)
    {
      int count = args.Count;
      int chance = 0;
      for (int i = 0; i < count; i++)
      {
        chance += args[i].chance;
      }

      float rnd = Random.value * chance;
      while (chance > rnd || chance == rnd && rnd > 0)
      {
        chance -= args[count - 1].chance;
        count--;
      }
      return args[count];
    }

    /// <summary>
    /// Places a pooled car in its lane. Cars moving with the player face forward and use the toward
    /// speed; oncoming cars are turned 180 degrees and use the backward speed. Cars moving with the
    /// player and heavy cars are marked turnChecked. A car whose neighbouring-lane check fails is
    /// reset right after reuse but is still returned.
    /// </summary>
    AIVehicle SpawnCar(AIVehicle vehiclePrefab, Vector3 pos, int lane, bool moveTowards)
    {
      AIVehicle car;
      Queue<AIVehicle> queue;
      if (cachedCars.TryGetValue(vehiclePrefab, out queue))
      {
        if (queue.Count > 0)
        {
          car = queue.Dequeue();
        }
        else
        {
          car = Instantiate(vehiclePrefab);
          car.prefab = vehiclePrefab;
          car.DisableColliders();
        }
      }
      else
      {
        car = Instantiate(vehiclePrefab);
        car.prefab = vehiclePrefab;
        car.DisableColliders();
      }

      car.SelfTransform.position = pos;
      if (moveTowards)
      {
        car.SelfTransform.eulerAngles = new Vector3(0, 0, 0);
        car.moveTowards = true;
        car.TowardSpeed = levelOptions.startBotTowardSpeed;
      }
      else
      {
        car.SelfTransform.eulerAngles = new Vector3(0, 180, 0);
        car.BackwardSpeed = levelOptions.startBotBackwardSpeed;
      }

      car.lane = lane;
      if (moveTowards || car.isHeavy)
        car.turnChecked = true;

      car.SelfTransform.SetParent(carsContainer);

      car.ReuseVehicle();
      if (lane != 0)
      {
        if (!AIVehicle.CheckFreeLane(car.corpusCollider, car.corpusTransform, 0))
          car.ResetVehicle();
      }
      else
      {
        if (!AIVehicle.CheckFreeLane(car.corpusCollider, car.corpusTransform, -1))
          car.ResetVehicle();
        else if (!AIVehicle.CheckFreeLane(car.corpusCollider, car.corpusTransform, 1))
          car.ResetVehicle();
      }

      return car;
    }

    /// <summary>
    /// Bends the world continuously. Each bend eases from the old target to the new one over
    /// bendTime with sin(t / T * π / 2), so halfway through gives about 0.71 of the change, and the
    /// skybox turns with the sideways bend. After each bend it yields 0.1f and picks a new target.
    /// </summary>
    IEnumerator TurnWorld()
    {
      bendX = newBendX = worldCurveFactor;
      while (true)
      {
        yield return null;
        while (bendTimer < bendTime)
        {
          yield return null;
          bendTimer += Time.deltaTime;
          bendProgress = Mathf.Sin(bendTimer / bendTime * Mathf.PI / 2);
          nowBendY = Mathf.Lerp(bendY, newBendY, bendProgress);

          curvedWorldController.SetBend(new Vector3(Mathf.Lerp(bendX, newBendX, bendProgress), nowBendY));
          skyBoxAngle += nowBendY * Time.deltaTime * skyboxRotationSpeed;
          skyboxContainer.eulerAngles = new Vector3(skyboxXAngle, 0, 0);
          skyboxTransform.localEulerAngles = new Vector3(0, skyBoxAngle, 0);
        }
        bendX = newBendX;
        bendY = newBendY;
        yield return 0.1f;
        CalculateTurnWorldAngle();
      }
    }

    /// <summary>
    /// Picks the next bend. The sideways value changes by a random amount within plus or minus
    /// worldTurnLimit and is pulled back by one limit if it leaves that range: limit 5, current 3
    /// and a change of 4 give 7, then 2. The vertical value lies between worldCurveFactor - 3 and +
    /// 1, and the bend lasts 5 to 15 seconds.
    /// </summary>
    void CalculateTurnWorldAngle()
    {
      var localBend = Random.Range(-worldTurnLimit, worldTurnLimit);
      newBendY = bendY + localBend;

      if (newBendY < -worldTurnLimit)
      {
        newBendY += worldTurnLimit;
      }
      else if (newBendY > worldTurnLimit)
      {
        newBendY -= worldTurnLimit;
      }

      newBendX = Random.Range(worldCurveFactor - 3, worldCurveFactor + 1);
      bendTime = Random.Range(5f, 15f);
      bendTimer = 0;
    }

    internal void ShowCarExplodeEffect(Vector3 position)
    {
      // Explosion effects are skipped while a nuke bonus is active.
      if (NukeBonus.current == null)
      {
        ShowDelayEffect(explodeEffectPrefab[Random.Range(0, explodeEffectPrefab.Length)], position);
      }
    }

    internal void ShowPlayerClashEffect()
    {
      // The clash effect appears one unit ahead of the player and is parented to the player so it
      // moves along.
      Vector3 pos = playerPos;
      pos.z += 1;
      DelayEffect delayEffect = ShowDelayEffect(clashEffectPrefab, pos);
      delayEffect.SelfTransform.SetParent(player.SelfTransform);
    }

    internal void ShowPlayerClashEffect(Vector3 position)
    {
      DelayEffect delayEffect = ShowDelayEffect(clashEffectPrefab, position);
      delayEffect.SelfTransform.SetParent(player.SelfTransform);
    }

    /// <summary>
    /// Places a pooled effect at the position and restarts it through ReuseEffect.
    /// </summary>
    internal DelayEffect ShowDelayEffect(DelayEffect effectPrefab, Vector3 position)
    {
      DelayEffect spawned;
      Queue<DelayEffect> queue;
      if (cachedEffects.TryGetValue(effectPrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawned = queue.Dequeue();
        }
        else
        {
          spawned = Instantiate(effectPrefab);
          spawned.prefab = effectPrefab;
        }
      }
      else
      {
        spawned = Instantiate(effectPrefab);
        spawned.prefab = effectPrefab;
      }

      spawned.SelfTransform.position = position;
      spawned.ReuseEffect();
      return spawned;
    }

    /// <summary>
    /// Reused messages get a new colour and text, and new ones are initialised with their prefab.
    /// Callers set the position and call ReuseEffect.
    /// </summary>
    internal GameMessage CreateGameMessage(GameMessage messagePrefab, Color color, string text)
    {
      GameMessage spawned;
      Queue<GameMessage> queue;
      if (cachedMessages.TryGetValue(messagePrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawned = queue.Dequeue();
          spawned.UpdateMessage(color, text);
        }
        else
        {
          spawned = Instantiate(messagePrefab);
          spawned.InitMessage(messagePrefab, color, text);
        }
      }
      else
      {
        spawned = Instantiate(messagePrefab);
        spawned.InitMessage(messagePrefab, color, text);
      }

      return spawned;
    }

    /// <summary>
    /// Unlike ShowDelayEffect, returns the effect cast to T without positioning or starting it; the
    /// caller does both.
    /// </summary>
    internal T CreateDelayEffect<T>(T effectPrefab) where T : DelayEffect
    {
      DelayEffect spawned;
      Queue<DelayEffect> queue;
      if (cachedEffects.TryGetValue(effectPrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawned = queue.Dequeue();
        }
        else
        {
          spawned = Instantiate(effectPrefab);
          spawned.prefab = effectPrefab;
        }
      }
      else
      {
        spawned = Instantiate(effectPrefab);
        spawned.prefab = effectPrefab;
      }

      return spawned as T;
    }

    /// <summary>
    /// Places a pooled bullet at the position and starts it through ReuseBullet.
    /// </summary>
    internal GameBullet SpawnBullet(GameBullet effectPrefab, Vector3 position)
    {
      GameBullet spawned;
      Queue<GameBullet> queue;
      if (cachedBullets.TryGetValue(effectPrefab, out queue))
      {
        if (queue.Count > 0)
        {
          spawned = queue.Dequeue();
        }
        else
        {
          spawned = Instantiate(effectPrefab);
          spawned.prefab = effectPrefab;
        }
      }
      else
      {
        spawned = Instantiate(effectPrefab);
        spawned.prefab = effectPrefab;
      }

      spawned.SelfTransform.position = position;
      spawned.ReuseBullet();
      return spawned;
    }
  }
}
