/*
 * Switches the app between login, lobby and game stages, each a child object cloned from a prefab
 * and shown or hidden rather than loaded as its own scene. ChangeStage runs a coroutine that fades
 * out, waits half a second, closes popups, records previous and current stage, toggles stage
 * objects and music, frees unused assets and collects garbage, waits for the lobby to finish
 * loading when entering it, then fades in. The login stage is created hidden in Awake and shown by
 * Start's first change to Login; lobby and game stages are created when their Create methods are
 * called, and leaving the game for the lobby rebuilds the game stage. It also switches a camera
 * blur between fixed presets and reloads scene 0 to return to login.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using SuperBlur;

public class StageManager : MonoBehaviour
{
    public enum StageType
    {
        Login,
        Lobby,
        Game,
    }

    public enum BlurType
    {
        /// <summary>
        /// None is -1 so that Weak and Strong index BlurOption directly; Max is the preset count
        /// checked in Awake.
        /// </summary>
        None = -1,
        Weak,
        Strong,
        Max,
    }
    
    private static StageManager m_inst = null;
    public static StageManager Inst
    {
        get
        {
            if (m_inst == null)
            {
                GameObject go = GameObject.Find("StageManager");
                m_inst = go.GetComponent<StageManager>();
            }
            return m_inst;
        }
    }

    public GameObject m_prefabLoginStage = null;
    public GameObject m_prefabLobbyStage = null;
    public GameObject m_prefabGameStage = null;

    private LoginStage m_loginStage;
    private LobbyStage m_lobbyStage;
    private GameStage m_gameStage;

    public LoginStage loginStage { get { return m_loginStage; } }
    public LobbyStage lobbyStage { get { return m_lobbyStage; } }
    public GameStage gameStage { get { return m_gameStage; } }

    private StageType m_preStage;
    private StageType m_currStage;
    public StageType prevStage { get { return m_preStage; } }
    public StageType currStage { get { return m_currStage; } }

    public SuperBlurFast m_goCameraBlur = null;
    /// <summary>
    /// One preset per blur type, in enum order.
    /// </summary>
    private static BlurOption[] BlurOption = { new BlurOption(1f, 1, 1), new BlurOption(1f, 2, 2) };
    /// <summary>
    /// Starts at None, so the first SetBlur with a real type turns the effect on.
    /// </summary>
    private BlurType m_blurType = BlurType.None;

    public SuperBlurFast goCameraBlur { get { return m_goCameraBlur; } }


    /// <summary>
    /// The blur starts off, and the login stage exists hidden until Start's ChangeStage shows it
    /// behind the fade.
    /// </summary>
    private void Awake()
    {
        m_goCameraBlur.enabled = false;

        CreateLoginStage(false);

        if( BlurOption.Length != (int)BlurType.Max )
            Debug.LogError(string.Format("[StageManager] Error BlurOption.Length != (int)BlurType.Max! {0}/{1}", BlurOption.Length, (int)BlurType.Max));
    }

    private void Start()
    {
        ChangeStage(StageType.Login);
    }

    public void CreateLoginStage(bool active)
    {
        GameObject go = NGUITools.AddChild(this.gameObject, m_prefabLoginStage);
        go.name = "LoginStage";
        go.SetActive(active);

        m_loginStage = go.GetComponent<LoginStage>();
    }

    /// <summary>
    /// Creates the lobby only on the first call; later calls just set its visibility.
    /// </summary>
    public void CreateLobbyStage(bool active)
    {
        if (m_lobbyStage == null)
        {
            GameObject go = NGUITools.AddChild(this.gameObject, m_prefabLobbyStage);
            go.name = "LobbyStage";
            m_lobbyStage = go.GetComponent<LobbyStage>();
        }

        m_lobbyStage.gameObject.SetActive(active);
    }

    public void CreateGameStage(bool active)
    {
        if ( m_gameStage == null )
        {
            GameObject go = NGUITools.AddChild(this.gameObject, m_prefabGameStage);
            go.name = "GameStage";
            m_gameStage = go.GetComponent<GameStage>();
        }

        m_gameStage.gameObject.SetActive(active);
    }

    /// <summary>
    /// Returns at once; the switch itself happens over several frames in the coroutine, started by
    /// its name.
    /// </summary>
    public void ChangeStage(StageType stage)
    {
        StartCoroutine("ChangeStageSmooth", stage);
    }

    IEnumerator ChangeStageSmooth(StageType stage)
    {
        FadeInOutManager.Inst.SetFadeOut();
        yield return new WaitForSeconds(0.5f);

        PopupManager.Inst.ClosePopupAll();

        // m_currStage starts as Login, the enum's first value, so the first change to Login also
        // records Login as the previous stage.
        m_preStage = m_currStage;
        m_currStage = stage;

        switch (stage)
        {
        case StageType.Login:
            if (m_loginStage != null)
                m_loginStage.gameObject.SetActive(true);
            if (m_lobbyStage != null)
                m_lobbyStage.gameObject.SetActive(false);
            if (m_gameStage != null)
                m_gameStage.gameObject.SetActive(false);
            break;

        // The lobby stage must already exist here, because its init methods are called without a
        // null check.
        case StageType.Lobby:
            if (m_loginStage != null)
                m_loginStage.gameObject.SetActive(false);
            if (m_lobbyStage != null)
                m_lobbyStage.gameObject.SetActive(true);
            if (m_gameStage != null)
                m_gameStage.gameObject.SetActive(false);

            // Coming from a game, the game stage is destroyed immediately and recreated hidden so
            // the next match starts from a new instance, and the lobby is set up without
            // animation; from any other stage it is set up with 0.8.
            if (m_preStage == StageType.Game)
            {
                // 배경음 In-Display-Match --> Lobby 적용.
                SoundManager.Inst.PlayBgm(Const.SoundType.BgmLobbyMain);

                Const.Inst.UpdateTimeScale();
                NGUITools.DestroyImmediate(m_gameStage.gameObject);
                m_gameStage = null;
                CreateGameStage(false);
                m_lobbyStage.InitLobbyFromLoginNoAni();
            }
            else
            {
                m_lobbyStage.InitLobbyFromLogin(0.8f);
            }
            break;

        case StageType.Game:
            // Slot choice: FFA mode gives FFA1; otherwise tutorial step 0 or GamePlay02 gives
            // FFA2, and any other step uses the slot the game stage holds.
            GameStage.Inst.LoadStage();

            GameSlotType.SlotType slotType = GameSlotType.SlotType.None;
            if (GameStage.Inst.gameMode == GameMode.FFA)
            {
                slotType = GameSlotType.SlotType.FFA1;
            }
            else
            {
                // FFA2 : Local(AI)
                // TSM : FFA2
                // Online : GameStage에서 정한 슬롯

                if (UserData.Inst.@dynamic.tutorialStep == 0 || UserData.Inst.@dynamic.tutorialStep == Const.TutorialStep.GamePlay02)
                    slotType = GameSlotType.SlotType.FFA2;
                else
                    slotType = GameStage.Inst.slotType;
            }

            // The match intro is shown only when arriving from the lobby in a non-FFA mode.
            if (m_preStage == StageType.Lobby && GameStage.Inst.gameMode != GameMode.FFA)
            {
                FadeInOutManager.Inst.EnableMatchToGameStage(slotType, GameStage.Inst.gameStrategy.gameUserInfo);
            }

            if (m_loginStage != null)
                m_loginStage.gameObject.SetActive(false);
            if (m_lobbyStage != null)
                m_lobbyStage.gameObject.SetActive(false);
            if (m_gameStage != null)
                m_gameStage.gameObject.SetActive(true);

            // 배경음 Lobby --> In-Display-Match 적용.
            SoundManager.Inst.PlayBgm(Const.SoundType.BgmGameMain);
            break;

        default:
            Debug.LogError("[StageManager] Invalid StageType : " + stage );
            break;
        }


        // 언로드자원 --
        Resources.UnloadUnusedAssets();
        // Yields a frame after unloading and another after collecting, so the work is spread over
        // frames while the screen is faded out.
        yield return null;
        // 가비지 컬랙트
        System.GC.Collect();
        yield return null;

        bool loginToLobby = (stage == StageType.Lobby);
        if (loginToLobby)
        {
            // Keeps the screen faded until the lobby reports loading complete, then waits two more
            // frames.
            while (!LobbyStage.Inst.IsLoadingComplete())
                yield return null;

            // Lobby는 블러가 생성되고 확인 필요..
            yield return null;
            yield return null;
        }

        // Reloading a game from a game waits another half second before fading in.
        bool reloadGame = (m_preStage == StageType.Game && m_currStage == StageType.Game);
        if(reloadGame)
            yield return new WaitForSeconds(0.5f);

        FadeInOutManager.Inst.SetFadeIn();
    }

    /// <summary>
    /// Does nothing if the type is unchanged; None turns the component off, any other type turns it
    /// on and copies that preset's settings.
    /// </summary>
    public void SetBlur(BlurType blurType)
    {
        if (m_blurType == blurType)
            return;
        m_blurType = blurType;

        if (blurType != BlurType.None)
        {
            m_goCameraBlur.enabled = true;
            m_goCameraBlur.interpolation = BlurOption[(int)blurType].interpolation;
            m_goCameraBlur.downsample = BlurOption[(int)blurType].downsample;
            m_goCameraBlur.iterations = BlurOption[(int)blurType].iterations;
        }
        else
            m_goCameraBlur.enabled = false;
    }

    /// <summary>
    /// ret is not used; user data is reset and saved before the first scene is loaded, which
    /// replaces this scene's objects.
    /// </summary>
    public void CallbackResetAndGotoLogin(int ret)
    {
        UserData.Inst.Reset();
        UserData.Inst.Save();

        SceneManager.LoadScene(0);
    }

    public void CallbackGotoLogin(int ret)
    {
        SceneManager.LoadScene(0);
    }
}
