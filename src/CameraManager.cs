/*
 * Keeps one persistent camera manager that pans and zooms the orthographic gameplay camera and
 * holds it inside the board through ValidateCamera, which runs after every move, zoom and
 * animation step. AnimateCamera precomputes a clamped target, and Update then steps toward it each
 * frame, ignoring manual moves and zooms until arrival and then running the callback. The cutscene
 * methods hand the view to CutsceneCamera and blend its projection between orthographic and
 * perspective through CameraBlender.
 */
using UnityEngine;
using System;

public class CameraManager : MonoBehaviour
{
    public Camera GameplayCamera;
    public Camera CutsceneCamera;
    public Camera UICamera;
    public GameObject CameraGroup;

    #region ZOOM
    public float perspectiveZoomSpeed = 0.5f;        // The rate of change of the field of view in perspective mode.
    public float orthoZoomSpeed = 0.1f;        // The rate of change of the orthographic size in orthographic mode.

    public float maxZoom = 0.03f;
    public float minZoom = 0.01f;
    public float zoomSpeed = 1f;
    public float switchDuration = 1f;
    public float xCamVelocity;        // current velocity of camera movement
    public float yCamVelocity;        // current velocity of camera movement
    public float smoothCameraTime = 0.03f;

    /// <summary>
    /// Bounds for orthographicSize enforced by ValidateCamera; SetZoomRange replaces them.
    /// </summary>
    private float m_maxOrthoSize = 18.0f;
    private float m_minOrthoSize = 12.0f;
    /// <summary>
    /// Target sizes for the Increasing and Decreasing zoom animations run in Update.
    /// </summary>
    private float m_suggestMaxOrthoSize=13.0f;
    private float m_suggestMinOrthoSize = 7.0f;
    public float zoomSmoothTime = 0.1f;
    #endregion
    #region INTERPOLATION
    private bool m_isAnimating = false;
    private Action m_animationCallback = null;
    private Vector3 m_animateTargetPos;
    private float m_animateTargetSize;
    #endregion

    // Temporarily holder for current "trip"
    Matrix4x4 ortho;
    Matrix4x4 perspective;
    /// <summary>
    /// Defaults until Start copies the cutscene camera's field of view and clip planes.
    /// OrthographicSize holds the gameplay size saved by SwitchToOrthogonal.
    /// </summary>
    private float FieldOfView = 60;
    private float NearPlane = 0.3f;
    private float FarPlane = 1000f;
    private float OrthographicSize = 10f;

    #region SINGLETON
    // Singleton.
    static CameraManager _instance = null;

    public static CameraManager Instance
    {
        get
        {
            return _instance;
        }
        private set
        {
        }
    }

    /// <summary>
    /// The first instance survives scene loads and becomes Instance. Any later copy destroys its
    /// own GameObject, so the original keeps its camera references.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            DontDestroyOnLoad(gameObject);
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }
    #endregion

    void Start()
    {
        FieldOfView = CutsceneCamera.fieldOfView;
        NearPlane = CutsceneCamera.nearClipPlane;
        FarPlane = CutsceneCamera.farClipPlane;
    }

    /// <summary>
    /// Cancels zoom and camera animations without running the pending callback.
    /// </summary>
    public void Reset()
    {
        m_animation = ZoomAnimation.None;
        m_isAnimating = false;
        m_animationCallback = null;
    }

    /// <summary>
    /// The translation uses the camera's local axes, and the call is ignored while AnimateCamera is
    /// running.
    /// </summary>
    public void MoveCamera(float x, float y, float z)
    {
        if (m_isAnimating)
        {
            return;
        }
        GameplayCamera.transform.Translate(x, y, z);
        ValidateCamera();
    }

    public void MoveCameraToward(Vector3 target)
    {
        if (m_isAnimating)
        {
            return;
        }
        // Damps x and y separately, with velocities kept in xCamVelocity and yCamVelocity between
        // calls, so it must be called every frame to reach the target; z is left unchanged.
        GameplayCamera.transform.localPosition= new Vector3(Mathf.SmoothDamp(GameplayCamera.transform.localPosition.x, target.x, ref xCamVelocity, smoothCameraTime), Mathf.SmoothDamp(GameplayCamera.transform.localPosition.y, target.y, ref yCamVelocity,smoothCameraTime), GameplayCamera.transform.localPosition.z);
        ValidateCamera();
    }

    public bool AnimateCamera(Vector3 target, Action callback = null)
    {
        return AnimateCamera(target, GameplayCamera.orthographicSize, callback);
    }

    /// <summary>
    /// Returns false without changing anything while another animation runs, and cancels any zoom
    /// animation when it starts.
    /// </summary>
    public bool AnimateCamera(Vector3 targetPos, float targetSize, Action callback = null)
    {
        if (m_isAnimating)
        {
            return false;
        }
        m_isAnimating = true;
        // The target is clamped as ValidateCamera clamps the camera each frame, so it can be
        // reached.
        Vector3 pos = GameplayCamera.transform.localPosition;
        float size = GameplayCamera.orthographicSize;
        // Applies the target briefly so ValidateCamera clamps it, stores the clamped result, then
        // restores the real position and size; Update moves from there.
        GameplayCamera.transform.localPosition = new Vector3(targetPos.x, targetPos.y, pos.z);
        GameplayCamera.orthographicSize = targetSize;
        ValidateCamera();
        m_animateTargetPos = GameplayCamera.transform.localPosition;
        m_animateTargetSize = GameplayCamera.orthographicSize;
        GameplayCamera.transform.localPosition = pos;
        GameplayCamera.orthographicSize = size;
        m_animationCallback = callback;
        m_animation = ZoomAnimation.None;
        return true;
    }

    public void ZoomCamera(float diff)
    {
        if (m_isAnimating)
        {
            return;
        }
        // Only a positive diff above 0.01 cancels a running zoom animation, so zooming in or a
        // tiny change leaves it running.
        if (diff > 0.01f)
        {
            m_animation = ZoomAnimation.None;
        }
        if (GameplayCamera.orthographic)
        {
            // With the default orthoZoomSpeed of 0.1, a diff of 5 grows the size by 0.5 before
            // clamping.
            GameplayCamera.orthographicSize += diff * orthoZoomSpeed;
            ValidateCamera();
        }
        else
        {
            // Perspective mode only clamps the field of view to 0.1–179.9 degrees and skips
            // ValidateCamera.
            GameplayCamera.fieldOfView += diff * perspectiveZoomSpeed;
            GameplayCamera.fieldOfView = Mathf.Clamp(GameplayCamera.fieldOfView, 0.1f, 179.9f);
        }
    }

    public void SetZoomRange(float minOrthoSize, float maxOrthoSize)
    {
        // A reversed range collapses to the minimum, fixing the size at minOrthoSize.
        if (minOrthoSize > maxOrthoSize)
        {
            Debug.Log("min size is greater than max size!");
            maxOrthoSize = minOrthoSize;
        }
        m_minOrthoSize = minOrthoSize;
        m_maxOrthoSize = maxOrthoSize;
        Debug.Log("max ortho: " + maxOrthoSize);
        Debug.Log("min ortho: " + minOrthoSize);
    }

    #region CAMERA MANAGEMENT
    private enum ZoomAnimation
    {
        None=0,
        Increasing=1,
        Decreasing=2
    }
    private ZoomAnimation m_animation = ZoomAnimation.None;
    public float zoomVelocity = 0.0f;

    void Update()
    {
        if (m_animation == ZoomAnimation.Increasing)
        {
            GameplayCamera.orthographicSize = Mathf.SmoothDamp(GameplayCamera.orthographicSize, m_suggestMaxOrthoSize, ref zoomVelocity, zoomSmoothTime);
            // Mathf.SmoothDamp only approaches its target, so this comparison and snap end the
            // animation once the size gets there.
            if (GameplayCamera.orthographicSize >= m_suggestMaxOrthoSize)
            {
                GameplayCamera.orthographicSize = m_suggestMaxOrthoSize;
                m_animation = ZoomAnimation.None;
            }
            ValidateCamera();
        }
        else if (m_animation == ZoomAnimation.Decreasing)
        {
            GameplayCamera.orthographicSize = Mathf.SmoothDamp(GameplayCamera.orthographicSize, m_suggestMinOrthoSize, ref zoomVelocity, zoomSmoothTime);
            if (GameplayCamera.orthographicSize <= m_suggestMinOrthoSize)
            {
                GameplayCamera.orthographicSize = m_suggestMinOrthoSize;
                m_animation = ZoomAnimation.None;
            }
            ValidateCamera();
        }
        if (m_isAnimating)
        {
            // Moves up to 50 units per second in position and 30 in size, so a target 100 units
            // away takes about 2 s. Arrival needs the position within 0.01 (squared 0.0001) and
            // the size within 0.01.
            GameplayCamera.transform.localPosition = Vector3.MoveTowards(GameplayCamera.transform.localPosition, m_animateTargetPos, Time.deltaTime*50);
            GameplayCamera.orthographicSize = Mathf.MoveTowards(GameplayCamera.orthographicSize, m_animateTargetSize, Time.deltaTime*30);
            ValidateCamera();
            if ((GameplayCamera.transform.localPosition - m_animateTargetPos).sqrMagnitude < 0.0001f && Mathf.Abs(GameplayCamera.orthographicSize - m_animateTargetSize) < 0.01f)
            {
                // The flag is cleared before the callback runs, so the callback may start another
                // AnimateCamera.
                m_isAnimating = false;
                Debug.Log("Arrived");
                if (m_animationCallback != null)
                {
                    m_animationCallback();
                }
            }
            return;
        }
    }

    /// <summary>
    /// Clamps the size first, because the position limits depend on it. The board extends toward
    /// negative y and positive x.
    /// </summary>
    public void ValidateCamera()
    {
        GameplayCamera.orthographicSize = Mathf.Clamp(GameplayCamera.orthographicSize, m_minOrthoSize, m_maxOrthoSize);
        float _halfHeight = GameplayCamera.orthographicSize;
        // With size 10 and aspect 1.6, the half-width is 16 units.
        float _halfWidth = _halfHeight * GameplayCamera.aspect;

        // Retrieve the position from the center of the camera to border
        float _margin = GameManager.Instance.GetBottomLimit() * GlobalConfig.UnitSize;
        // Check the side we are looking at.  Can not let it go beyond the edge.
        if (GameplayCamera.transform.localPosition.y > -_halfHeight + GlobalConfig.UnitSize*0.5f)
        {
            // Keeps the top of the view at most half a unit above y = 0; with UnitSize 1 and size
            // 10, y is capped at -9.5.
            GameplayCamera.transform.Translate(0, -GameplayCamera.transform.localPosition.y - _halfHeight + GlobalConfig.UnitSize*.5f, 0);
        }
        // Lowest allowed y, raised by GetBottomLimit units. It is checked after the top limit, so
        // when the view is taller than the allowed area this bound wins.
        float _sideLimit = -GlobalConfig.BoardSize * GlobalConfig.UnitSize + _halfHeight + GlobalConfig.UnitSize * 0.5f + _margin;
        if (GameplayCamera.transform.localPosition.y < _sideLimit)
        {
            GameplayCamera.transform.Translate(0, _sideLimit - GameplayCamera.transform.localPosition.y, 0);
        }

        _margin = GameManager.Instance.GetLeftLimit() * GlobalConfig.UnitSize;
        // Leftmost allowed x, shifted right by GetLeftLimit units.
        if (GameplayCamera.transform.localPosition.x < _margin + _halfWidth - GlobalConfig.UnitSize * 0.5f)
        {
            GameplayCamera.transform.Translate(_margin + _halfWidth - GameplayCamera.transform.localPosition.x - GlobalConfig.UnitSize * 0.5f, 0, 0);
        }
        _margin = GameManager.Instance.GetRightLimit() * GlobalConfig.UnitSize;
        // Rightmost allowed x, pulled in by GetRightLimit units. It is checked last, so it
        // overrides the left bound when the view is wider than the allowed area.
        _sideLimit = GlobalConfig.BoardSize * GlobalConfig.UnitSize - _halfWidth - GlobalConfig.UnitSize * 0.5f - _margin;
        if (GameplayCamera.transform.localPosition.x > _sideLimit)
        {
            GameplayCamera.transform.Translate(_sideLimit - GameplayCamera.transform.localPosition.x, 0, 0);
        }
    }
    #endregion

    #region CUTSCENE
    /// <summary>
    /// Ends the switch started by SwitchToOrthogonal: it restores the size saved there, or 10 if it
    /// never ran, and swaps back to the gameplay camera.
    /// </summary>
    public void SwitchToOrthogonalComplete()
    {
        GameplayCamera.orthographicSize = OrthographicSize;
        GameplayCamera.gameObject.SetActive(true);
        CutsceneCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the cutscene camera from the gameplay camera's current projection so the swap shows
    /// no jump, then blends toward a perspective matrix built from the values Start copied.
    /// </summary>
    public void SwitchToPerspective(float duration)
    {
        float _aspect = (float)Screen.width / (float)Screen.height;
        perspective = Matrix4x4.Perspective(FieldOfView, _aspect, NearPlane, FarPlane);

        CameraBlender blender = CutsceneCamera.GetComponent<CameraBlender>();
        GameplayCamera.gameObject.SetActive(false);
        CutsceneCamera.gameObject.SetActive(true);

        CutsceneCamera.projectionMatrix = GameplayCamera.projectionMatrix;
        blender.BlendToMatrix(perspective, duration);
    }

    /// <summary>
    /// Saves the gameplay size and blends the cutscene camera toward an orthographic matrix
    /// matching it; SwitchToOrthogonalComplete then restores the gameplay camera.
    /// </summary>
    public void SwitchToOrthogonal(float duration)
    {
        float _aspect = (float)Screen.width / (float)Screen.height;
        OrthographicSize = GameplayCamera.orthographicSize;
        ortho = Matrix4x4.Ortho(-OrthographicSize * _aspect, OrthographicSize * _aspect, -OrthographicSize, OrthographicSize, GameplayCamera.nearClipPlane, GameplayCamera.farClipPlane);
        CameraBlender blender = CutsceneCamera.GetComponent<CameraBlender>();
        blender.BlendToMatrix(ortho, duration);
    }
    #endregion
}
