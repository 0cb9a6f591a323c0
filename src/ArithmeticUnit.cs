/*
 * Drives one pooled board cell of an arithmetic puzzle. Init turns the Content character into
 * display sprites and registers the cell's background, four edges and four corners in
 * m_edgestates. Matched, Lock, ShowEdge and the hint methods then swap textures through SetState
 * as rows, columns and regions are solved. Update counts down the blink and light-up timers set by
 * Matched, firing the animator trigger and switching to the lit sprite when each runs out.
 * Instances come from a static pool filled by the InitPool coroutine: GetFreeUnit hands one out
 * active, and Release resets flags and textures before returning it inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ArithmeticUnit : MonoBehaviour
{
    public int m_pieceIndex;
    public int m_pieceRow;
    public int m_pieceColumn;
    public int m_pieceRegion;
    public string Content;
    public GameObject m_background, m_upperEdge, m_lowerEdge, m_leftEdge, m_rightEdge;
    public UnitCorner m_upperLeft, m_upperRight, m_lowerLeft, m_lowerRight;
    public TextMesh m_letter;
    public SpriteRenderer m_symbol, m_blinkMask;
    public int m_blockId;
    public int m_row, m_column;
    /// <summary>
    /// Set by Matched. Once either the vertical or the horizontal flag is true, NumberHint stops
    /// changing the sprite and MarkPossible keeps the lit background.
    /// </summary>
    private bool m_bVerticalDone = false;
    private bool m_bHorizontalDone = false;
    private bool m_bRegionDone = false;
    private bool m_isDirty = false;
    /// <summary>
    /// Sprites for the current Content: on is the lit number, and off is the plain or stone number
    /// depending on m_isLocked when Init or Lock last ran.
    /// </summary>
    private Sprite m_spriteOff, m_spriteOn;
    private bool m_isLocked = false;
    /// <summary>
    /// Shared free list of inactive instances. It is null until InitPool starts, and Release
    /// appends to it, so InitPool must have run before any unit is released.
    /// </summary>
    private static List<ArithmeticUnit> m_freePool;
    private static bool m_isPoolReady;

    /// <summary>
    /// -1 marks a unit with no board position; Release restores this value.
    /// </summary>
    public int m_boardPosX = -1, m_boardPosY = -1;

    /// <summary>
    /// Both timers are inactive at negative values. Matched sets them to seconds of delay, and
    /// Update fires each one once when it drops below zero.
    /// </summary>
    private float m_blinkTimer = -1.0f;
    private float m_lightUpTimer = -1.0f;

    private enum EdgeState
    {
        Outline = 0,
        On = 1,
        Off = 2,
        Stone = 3
    }

    public enum EdgeType
    {
        Up=0, Down=1, Left=2, Right=3
    }
    
    public enum MatchType
    {
        Horizontal = 0,
        Vertical = 1,
        Regional = 2
    }

    /// <summary>
    /// Current state of the background, edges and corner objects, filled only by Init. SetState
    /// updates entries but never adds them, and EdgeExist and Lock index it directly, so both need
    /// Init to have run first.
    /// </summary>
    private Dictionary<GameObject, EdgeState> m_edgestates = new Dictionary<GameObject, EdgeState>();

    /// <summary>
    /// Built lazily by GetReadableString on its first call and then shared by all units.
    /// </summary>
    private static Dictionary<string, string> m_charMapping = null;

    #region Memory Pool

    /// <summary>
    /// Coroutine that creates one instance per frame, so filling a large pool does not stall a
    /// single frame. A second call returns at once while m_freePool exists, even if the first call
    /// is still filling it.
    /// </summary>
    public static IEnumerator InitPool(int size)
    {
        if (m_freePool != null) yield break;
        m_freePool = new List<ArithmeticUnit>();
        for (int _i=0; _i < size; _i++)
        {
            var prefab = Resources.Load<GameObject>("Prefabs/ArithmeticUnit");
            var _go = UnityEngine.Object.Instantiate(prefab);
            var _au = _go.GetComponent<ArithmeticUnit>();
            _au.gameObject.SetActive(false);
            m_freePool.Add(_au);
            yield return 1;
        }
        // Set only after the loop, so GetFreeUnit can already hand out units from a partly filled
        // pool while IsPoolReady is still false.
        m_isPoolReady = true;
    }

    public static bool IsPoolReady()
    {
        return m_isPoolReady;
    }

    public static ArithmeticUnit GetFreeUnit()
    {
        // Callers must handle null, which is returned before InitPool has started and whenever
        // every unit is in use.
        if (m_freePool == null || m_freePool.Count == 0)
        {
            return null;
        }
        // Takes from the front while Release appends at the back, so units are reused in release
        // order.
        ArithmeticUnit _au = m_freePool[0];
        m_freePool.RemoveAt(0);
        _au.gameObject.SetActive(true);
        return _au;
    }

    public void Release()
    {
        m_isLocked = false;
        m_spriteOn = m_spriteOff = null;
        m_blinkTimer = m_lightUpTimer = -1.0f;
        m_bVerticalDone = m_bHorizontalDone = m_bRegionDone = false;
        m_boardPosX = m_boardPosY = -1;
        // The dictionary is emptied before the SetState calls below, so those calls only reset
        // textures and record nothing; the entries come back with the next Init.
        m_edgestates.Clear();
        SetState(m_background, EdgeState.Off);
        SetState(m_upperEdge, EdgeState.Outline);
        SetState(m_lowerEdge, EdgeState.Outline);
        SetState(m_leftEdge, EdgeState.Outline);
        SetState(m_rightEdge, EdgeState.Outline);
        m_upperLeft.Reset();
        m_upperRight.Reset();
        m_lowerLeft.Reset();
        m_lowerRight.Reset();
        // Alpha zero hides the number until the next Init assigns a sprite, and this also clears
        // any red conflict tint.
        m_symbol.color = new Color(1, 1, 1, 0);
        m_isDirty = true;
        this.gameObject.SetActive(false);
        m_freePool.Add(this);
    }

    #endregion

    /// <summary>
    /// Expects Content to be set first. An unmapped character logs an error and returns before any
    /// sprite or edge state is set.
    /// </summary>
    public void Init()
    {
        // Convert internal text to display
        string _contentText = GetReadableString(Content);
        if (string.IsNullOrEmpty(_contentText))
        {
            Debug.LogError("Unknown unit: "+Content);
            return;
        }
        
        m_letter.gameObject.SetActive(false);
        m_symbol.gameObject.SetActive(true);
        m_spriteOn = SpriteAtlasLoader.Instance.getSprite("UI/Atlas/Gameplay","Number-num_on_"+_contentText);
        // A unit locked before Init gets the stone off sprite. Release clears the lock, so
        // recycled units start with the plain one.
        if (m_isLocked)
        {
            m_spriteOff = SpriteAtlasLoader.Instance.getSprite("UI/Atlas/Gameplay","Number-num_stone_"+_contentText);
        }
        else
        {
            m_spriteOff = SpriteAtlasLoader.Instance.getSprite("UI/Atlas/Gameplay", "Number-num_off_" + _contentText);
        }
        m_symbol.sprite = m_spriteOff;

        // Default display
        m_edgestates.Clear();
        // Clear comes first because Dictionary.Add throws on duplicate keys, so running Init again
        // on a live unit would fail without it.
        m_edgestates.Add(m_background, EdgeState.Off);
        m_edgestates.Add(m_upperEdge, EdgeState.Outline);
        m_edgestates.Add(m_lowerEdge, EdgeState.Outline);
        m_edgestates.Add(m_leftEdge, EdgeState.Outline);
        m_edgestates.Add(m_rightEdge, EdgeState.Outline);
        m_edgestates.Add(m_upperLeft.gameObject, EdgeState.Outline);
        m_edgestates.Add(m_upperRight.gameObject, EdgeState.Outline);
        m_edgestates.Add(m_lowerLeft.gameObject, EdgeState.Outline);
        m_edgestates.Add(m_lowerRight.gameObject, EdgeState.Outline);
    }

    // Use this for initialization
    void Start ()
    {
	}

    // Update is called once per frame
    void Update ()
    {
        // Skips all work, including the timers, while the camera group is inactive, so the
        // countdowns pause rather than fire.
        if (!CameraManager.Instance.CameraGroup.activeSelf)
        {
            return;
        }
        // Calculate font size
        float fontSize = (Camera.main.orthographicSize / Screen.height);
        // Scales text with zoom. Orthographic size 10 on a 1000-pixel-high screen gives 0.01,
        // characterSize 0.15 and fontSize (int)(7 / 0.15) = 46. characterSize grows and fontSize
        // shrinks together, keeping their product near 7.
        m_letter.characterSize = (15 * fontSize);
        m_letter.fontSize = (int)(7 / m_letter.characterSize);
        
        // Handle blinking
        if (m_blinkTimer >= 0.0f)
        {
            // With index 0 the timer starts at exactly 0, which still counts as active, so the
            // trigger fires on the first frame.
            m_blinkTimer -= Time.deltaTime;
            if (m_blinkTimer < 0.0f)
            {
                Animator _animator = GetComponent<Animator>();
                if (_animator != null)
                {
                    _animator.SetTrigger("OnBlink");
                }
            }
        }
        if (m_lightUpTimer >= 0.0f)
        {
            m_lightUpTimer -= Time.deltaTime;
            if (m_lightUpTimer < 0.0f)
            {
                // Locked units keep their stone background, and only the number sprite lights up.
                if (!m_isLocked)
                {
                    SetState(m_background, EdgeState.On);
                }
                if (m_symbol != null)
                {
                    m_symbol.sprite = m_spriteOn;
                }
            }
        }
    }

    public void NumberHint(bool on)
    {
        // A regional match alone does not block the hint, while a unit matched in a row or column
        // keeps its lit sprite.
        if (m_bHorizontalDone == true || m_bVerticalDone == true)
        {
            return;
        }
        if (on)
        {
            if (m_symbol != null)
            {
                m_symbol.sprite = m_spriteOn;
            }
        }
        else 
        {
            if (m_symbol != null)
            {
                m_symbol.sprite = m_spriteOff;
            }
        }
    }

    public bool IsMatched(MatchType type)
    {
        if (type == MatchType.Horizontal)
        {
            return m_bHorizontalDone;
        }
        if (type == MatchType.Vertical)
        {
            return m_bVerticalDone;
        }
        if (type == MatchType.Regional)
        {
            return m_bRegionDone;
        }
        return false;
    }

    /// <summary>
    /// index staggers the blink along a matched line, and total sets a light-up delay shared by
    /// every unit of the match. For example, index 3 of total 5 blinks after 0.255 s and lights up
    /// after 0.26 s. A vertical match lights the top and bottom edges and a horizontal one lights
    /// the left and right edges.
    /// </summary>
    public void Matched(MatchType type, int index, int total)
    {
        m_blinkTimer = index * 0.085f;
        m_lightUpTimer = total * 0.05f + 0.01f;
        if (type == MatchType.Vertical)
        {
            m_bVerticalDone = true;
            // Row 0 and the last row (GetPuzzleLength() - 1) have no neighbour on the outer side,
            // so that border edge stays as outline; the same length bounds the columns below.
            if (m_pieceRow != 0)
            {
                if (m_isLocked)
                {
                    SetState(m_upperEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_upperEdge, EdgeState.On);
                }
                // Top and bottom edges are horizontal lines, so they set the corners' horizontal
                // link; the horizontal-match branch sets the vertical links for the side edges.
                m_upperLeft.m_horizontalLink = true;
                m_upperRight.m_horizontalLink = true;
            }
            if (m_pieceRow != GameManager.Instance.GetPuzzleLength() - 1)
            {
                if (m_isLocked)
                {
                    SetState(m_lowerEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_lowerEdge, EdgeState.On);
                }
                m_lowerLeft.m_horizontalLink = true;
                m_lowerRight.m_horizontalLink = true;
            }
        }
        else if (type == MatchType.Horizontal)
        {
            m_bHorizontalDone = true;
            if (m_pieceColumn != 0)
            {
                if (m_isLocked)
                {
                    SetState(m_leftEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_leftEdge, EdgeState.On);
                }
                m_upperLeft.m_verticalLink = true;
                m_lowerLeft.m_verticalLink = true;
            }
            if (m_pieceColumn != GameManager.Instance.GetPuzzleLength() - 1)
            {
                if (m_isLocked)
                {
                    SetState(m_rightEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_rightEdge, EdgeState.On);
                }
                m_upperRight.m_verticalLink = true;
                m_lowerRight.m_verticalLink = true;
            }
        }
        else if (type == MatchType.Regional)
        {
            m_bRegionDone = true;
        }
    }

    public void SetDirty()
    {
        m_isDirty = true;
    }

    public bool IsDirty()
    {
        return m_isDirty;
    }

    /// <summary>
    /// Any state except Outline counts as an edge, so On, Off and Stone all exist. Throws
    /// KeyNotFoundException if Init has not filled m_edgestates.
    /// </summary>
    public bool EdgeExist(EdgeType type)
    {
        if (type == EdgeType.Up)
        {
            return (m_edgestates[m_upperEdge] != EdgeState.Outline);
        }
        if (type == EdgeType.Down)
        {
            return (m_edgestates[m_lowerEdge] != EdgeState.Outline);
        }
        if (type == EdgeType.Left)
        {
            return (m_edgestates[m_leftEdge] != EdgeState.Outline);
        }
        if (type == EdgeType.Right)
        {
            return (m_edgestates[m_rightEdge] != EdgeState.Outline);
        }
        return false;
    }

    /// <summary>
    /// Null objects are ignored. Objects without a TPHelper keep their texture but still get their
    /// state recorded, and untracked objects change texture only.
    /// </summary>
    private void SetState(GameObject obj, EdgeState state)
    {
        if (obj == null)
        {
            return;
        }
        
        TPHelper _tp = obj.GetComponent<TPHelper>();
        if (_tp != null)
        {
            if (state == EdgeState.On)
            {
                _tp.SetTexture("piece_on.png");
            }
            else if (state == EdgeState.Off)
            {
                _tp.SetTexture("piece_off.png");
            }
            else if (state == EdgeState.Stone)
            {
                _tp.SetTexture("piece_stone.png");
            }
            else if (state == EdgeState.Outline)
            {
                _tp.SetTexture("piece_outline.png");
            }
        }
        if (m_edgestates.ContainsKey(obj))
        {
            m_edgestates[obj] = state;
        }
    }

    /// <summary>
    /// Shows a border edge in its unlit look, or stone for locked units, and plays the first
    /// particle system under that edge if one exists. A value outside the four cases does nothing.
    /// </summary>
    public void ShowEdge(EdgeType type)
    {
        ParticleSystem _particle = null;
        switch (type)
        {
            case EdgeType.Up:
                if (m_isLocked)
                {
                    SetState(m_upperEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_upperEdge, EdgeState.Off);
                }
                _particle = m_upperEdge.GetComponentInChildren<ParticleSystem>();
                break;
            case EdgeType.Down:
                if (m_isLocked)
                {
                    SetState(m_lowerEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_lowerEdge, EdgeState.Off);
                }
                _particle = m_lowerEdge.GetComponentInChildren<ParticleSystem>();
                break;
            case EdgeType.Left:
                if (m_isLocked)
                {
                    SetState(m_leftEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_leftEdge, EdgeState.Off);
                }
                _particle = m_leftEdge.GetComponentInChildren<ParticleSystem>();
                break;
            case EdgeType.Right:
                if (m_isLocked)
                {
                    SetState(m_rightEdge, EdgeState.Stone);
                }
                else
                {
                    SetState(m_rightEdge, EdgeState.Off);
                }
                _particle = m_rightEdge.GetComponentInChildren<ParticleSystem>();
                break;
        }
        if (_particle != null)
        {
            _particle.Play();
        }
    }

    public void OnAnimationMiddle()
    {
        if (m_symbol != null)
        {
            m_symbol.sprite = m_spriteOn;
        }
    }

    public void OnAnimationEnd()
    {
        m_blinkMask.color = Color.clear;
        if (m_background != null)
        {
            m_background.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Maps an internal puzzle character to its display form: digits and =, +, -, ? map to
    /// themselves, * to × and / to ÷. An unknown character logs an error and returns string.Empty,
    /// which Init treats as failure, and a null argument makes ContainsKey throw
    /// ArgumentNullException.
    /// </summary>
    public static string GetReadableString(string s)
    {
        if (m_charMapping == null)
        {
            m_charMapping = new Dictionary<string, string>();
            for (int _i=0; _i < 10; _i++)
            {
                m_charMapping.Add(_i.ToString(), _i.ToString());
            }
            m_charMapping.Add("=", "=");
            m_charMapping.Add("+", "+");
            m_charMapping.Add("-", "-");
            m_charMapping.Add("*", "×");
            m_charMapping.Add("/", "÷");
            m_charMapping.Add("?", "?");
        }

        if (!m_charMapping.ContainsKey(s))
        {
            Debug.LogError("Unknown character "+s);
            return string.Empty;
        }

        return m_charMapping[s];
    }

    /// <summary>
    /// Offsets the hint letter by the cell's row and column modulo 3, so x and y each take -0.1, 0
    /// or 0.1. For example, column 5 gives 5 % 3 = 2 and x = 0.1, and row 4 gives 4 % 3 = 1 and y =
    /// 0.
    /// </summary>
    public void PositionHint()
    {
        m_letter.transform.localPosition = new Vector3(m_pieceColumn % 3 * 0.1f - 0.1f, -(m_pieceRow % 3) * 0.1f + 0.1f, -0.1f);
    }

    public void ClearConflict()
    {
        m_symbol.color = Color.white;
    }

    public void SetConflict()
    {
        m_symbol.color = Color.red;
    }

    public bool IsLocked()
    {
        return m_isLocked;
    }

    /// <summary>
    /// Turns the unit to stone: the background and every edge already shown switch to stone, and
    /// corners flagged as interior are locked too. Needs Init first, since it indexes m_edgestates.
    /// </summary>
    public void Lock()
    {
        m_isLocked = true;
        SetState(m_background, EdgeState.Stone);
        if (m_edgestates[m_upperEdge] != EdgeState.Outline)
        {
            SetState(m_upperEdge, EdgeState.Stone);
        }
        if (m_edgestates[m_lowerEdge] != EdgeState.Outline)
        {
            SetState(m_lowerEdge, EdgeState.Stone);
        }
        if (m_edgestates[m_leftEdge] != EdgeState.Outline)
        {
            SetState(m_leftEdge, EdgeState.Stone);
        }
        if (m_edgestates[m_rightEdge] != EdgeState.Outline)
        {
            SetState(m_rightEdge, EdgeState.Stone);
        }
        if (m_upperLeft.m_isInterior == true)
        {
            m_upperLeft.Lock();
        }
        if (m_upperRight.m_isInterior == true)
        {
            m_upperRight.Lock();
        }
        if (m_lowerLeft.m_isInterior == true)
        {
            m_lowerLeft.Lock();
        }
        if (m_lowerRight.m_isInterior == true)
        {
            m_lowerRight.Lock();
        }
        // The off sprite is replaced by the stone one, but a unit already showing its lit sprite
        // keeps it.
        m_spriteOff = SpriteAtlasLoader.Instance.getSprite("UI/Atlas/Gameplay", "Number-num_stone_" + GetReadableString(Content));
        if (m_symbol.sprite != m_spriteOn)
        {
            m_symbol.sprite = m_spriteOff;
        }
    }

    IEnumerator PlayEnterGameAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        Animator _animator = GetComponent<Animator>();
        if (_animator != null)
        {
            _animator.SetTrigger("OnAppear");
        }
    }

    /// <summary>
    /// Delays the appear trigger by 0.3 s per wave, so wave 2 starts after 0.6 s and units in the
    /// same wave appear together.
    /// </summary>
    public void EnterGameAnimation(int wave)
    {
        StartCoroutine(PlayEnterGameAnimation(wave*0.3f));
    }

    public void EnterGameImmediate()
    {
        Animator _animator = GetComponent<Animator>();
        if (_animator != null)
        {
            _animator.SetTrigger("OnContinue");
        }
    }
    
    /// <summary>
    /// Changes only the background texture and bypasses SetState, so m_edgestates keeps the
    /// previous background state, and locked units are left as they are. A possible unit shows lit
    /// if matched in a row or column and plain otherwise; an impossible one shows the exclude
    /// texture.
    /// </summary>
    public void MarkPossible(bool possible)
    {
        if (m_isLocked)
        {
            return;
        }
        if (m_background != null)
        {
            TPHelper _tp = m_background.GetComponent<TPHelper>();
            if (_tp != null)
            {
                if (possible)
                {
                    if (m_bVerticalDone || m_bHorizontalDone)
                    {
                        _tp.SetTexture("piece_on.png");
                    }
                    else
                    {
                        _tp.SetTexture("piece_off.png");
                    }
                }
                else
                {
                    _tp.SetTexture("piece_off_exclude.png");
                }
            }
        }
    }
}
