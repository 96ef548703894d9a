/*
 * Forces every screen-space canvas to scale with screen size against one reference resolution,
 * applying again after each scene load and whenever the screen size changes. A static bootstrap
 * runs before the first scene loads and creates a persistent instance if none exists. A later
 * instance copies its Inspector settings into the running one and removes itself. The match value
 * given to each CanvasScaler is either fixed or, in adaptive mode, picked by comparing the
 * screen's aspect with the reference's.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The negative order runs this component's Awake, Start and Update ahead of scripts left at the
/// default order of zero.
/// </summary>
[DefaultExecutionOrder(-900)]
public class GlobalCanvasScalerEnforcer : MonoBehaviour
{
    private static GlobalCanvasScalerEnforcer instance;
    private int lastScreenWidth = -1;
    private int lastScreenHeight = -1;

    [Header("Reference Resolution")]
    public Vector2 referenceResolution = new Vector2(1920f, 1080f);

    [Range(0f, 1f)]
    public float matchWidthOrHeight = 0.5f;

    public bool adaptiveMatchByAspect = true;

    [Range(0f, 1f)]
    public float wideScreenMatch = 1f;

    [Range(0f, 1f)]
    public float tallScreenMatch = 0f;

    [Header("Options")]
    public bool includeWorldSpaceCanvases = false;

    /// <summary>
    /// Runs once before the first scene loads; if no enforcer is found, inactive ones included, it
    /// creates one on a GameObject kept across scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        if (instance != null)
        {
            return;
        }

        GlobalCanvasScalerEnforcer existing = FindObjectOfType<GlobalCanvasScalerEnforcer>(true);
        if (existing != null)
        {
            instance = existing;
            return;
        }

        GameObject go = new GameObject("[GlobalCanvasScalerEnforcer]");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<GlobalCanvasScalerEnforcer>();
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // The running enforcer takes this one's settings, so a scene's configured enforcer
            // still sets how its canvases scale.
            instance.referenceResolution = referenceResolution;
            instance.matchWidthOrHeight = matchWidthOrHeight;
            instance.adaptiveMatchByAspect = adaptiveMatchByAspect;
            instance.wideScreenMatch = wideScreenMatch;
            instance.tallScreenMatch = tallScreenMatch;
            instance.includeWorldSpaceCanvases = includeWorldSpaceCanvases;
            // Only this component is removed, not its GameObject; the copied values take effect at
            // the running enforcer's next apply.
            Destroy(this);
            return;
        }

        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        ApplyToAllCanvases();
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
    }

    private void Update()
    {
        // Canvases are scaled again only on frames where the screen size changed, such as after a
        // rotation or window resize.
        if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
        {
            return;
        }

        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        ApplyToAllCanvases();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ApplyToAllCanvases();
    }

    public void ApplyToAllCanvases()
    {
        Canvas[] canvases = FindObjectsOfType<Canvas>(true);
        float effectiveMatch = ResolveMatchByAspect();

        foreach (Canvas canvas in canvases)
        {
            if (canvas == null)
            {
                continue;
            }

            // World-space canvases keep their own scaler unless includeWorldSpaceCanvases is set.
            if (!includeWorldSpaceCanvases && canvas.renderMode == RenderMode.WorldSpace)
            {
                continue;
            }

            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler == null)
            {
                // A canvas without a CanvasScaler gets one, so every processed canvas is scaled
                // the same way.
                scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            }

            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = referenceResolution;
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = effectiveMatch;
        }
    }

    private float ResolveMatchByAspect()
    {
        if (!adaptiveMatchByAspect)
        {
            return matchWidthOrHeight;
        }

        // The int width is divided by a float, so the result keeps its fraction; Max(1) avoids
        // dividing by a zero height.
        float currentAspect = Screen.width / Mathf.Max(1f, Screen.height);
        float referenceAspect = referenceResolution.x / Mathf.Max(1f, referenceResolution.y);

        // With the default 1920x1080 reference (1.78), a 2400x1080 screen (2.22) takes
        // wideScreenMatch 1, matching height, and a 1440x1080 screen (1.33) takes tallScreenMatch
        // 0, matching width; equal aspects count as wide.
        bool isWiderThanReference = currentAspect >= referenceAspect;
        return isWiderThanReference ? wideScreenMatch : tallScreenMatch;
    }
}
