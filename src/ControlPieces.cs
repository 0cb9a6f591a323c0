/*
 * Moves a group of LogicPiece children as one unit on a square grid. AddPiece parents pieces and
 * grows the group's extent. BeforeDrag lifts the group and calls each piece's UpdateBoard with
 * false. SetPosition snaps the group to the nearest collision-free cell, calls UpdateBoard with
 * true and runs connection checks. Grid cells map to local positions through GlobalConfig.UnitSize
 * with Y negated, so row numbers grow downward on screen. During gameplay, when no UnitBackground
 * child is visible, Update places a hint near the viewport edge that points toward the group, and
 * match effects spawn a burst at the centre of the matched cells.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlPieces : MonoBehaviour
{
    /// <summary>
    /// Group origin in board cells; each child piece adds its own XPos/YPos offset to it.
    /// </summary>
    public int XPos;
    public int YPos;

    /// <summary>
    /// Bounding extent in cells measured from the origin; AddPiece only ever enlarges it.
    /// </summary>
    int m_width;
    int m_height;
    GameObject m_hint;
    List<int> m_ids = new List<int>();
    /// <summary>
    /// True when any UnitBackground child reports visible; only UpdateVisibility refreshes it, and
    /// Start calls that once.
    /// </summary>
    bool m_bVisible = true;

    /// <summary>
    /// -1 means unset; PrepareMatchEffect widens this group-local box, and PlayMatchEffect does
    /// nothing unless all four bounds are set.
    /// </summary>
    int matchRangeMinX = -1;
    int matchRangeMaxX = -1;
    int matchRangeMinY = -1;
    int matchRangeMaxY = -1;

    public int Width { get { return m_width; } private set { } }
    public int Height { get { return m_height; } private set { } }

    /// <summary>
    /// Setting true locks every LogicPiece child, while setting false only clears the flag and
    /// calls nothing on the pieces.
    /// </summary>
    public bool Locked { get { return m_locked; } 
        set 
        { 
            m_locked = value;
            if (m_locked)
            {
                for (int i = 0; i < transform.childCount; ++i)
                {
                    GameObject obj = transform.GetChild(i).gameObject;
                    LogicPiece piece = obj.GetComponent<LogicPiece>();
                    if (piece != null)
                    {
                        piece.Lock();
                    }
                }
            }
        }
    }
    bool m_locked;


    bool isDragging = false;

    void Start ()
    {
        // The hint is a separate scene object rather than a child, so OnDestroy has to destroy it
        // explicitly.
        m_hint = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UnitHint"));
        m_hint.SetActive(false);
        UpdateVisibility();
    }

	void OnDestroy()
	{
        if (m_hint != null)
        {
            GameObject.Destroy(m_hint);
        }
	}

	void Update()
	{

        if (GameManager.Instance.IsInGamePlay())
        {
            // The hint is hidden while dragging, while any background is on screen, or when this
            // object is inactive.
            if (isDragging || m_bVisible || !gameObject.activeSelf)
            {
                if (m_hint.activeSelf)
                {
                    m_hint.SetActive(false);
                }
            }
            else
            {
                if (!m_hint.activeSelf)
                {
                    m_hint.SetActive(true);
                }

                // Recentres the viewport position on the screen middle, then scales it so the
                // larger axis lands at 1/2.4 of the way out; e.g. viewport (1.5,0.5) becomes
                // (1,0), maxAxis 2.4, then (0.417,0), and back at (0.917,0.5), just inside the
                // right edge.
                Vector3 direction = Camera.main.WorldToViewportPoint(transform.position);
                direction -= new Vector3(0.5f, 0.5f, 0);
                direction.z = 0;
                float maxAxis = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
                maxAxis *= 2.4f;
                direction /= maxAxis;
                direction += new Vector3(0.5f, 0.5f, 0);
                Vector3 position = Camera.main.ViewportToWorldPoint(direction);
                position.z = -1;
                Vector3 target = Camera.main.transform.position;
                target.z = transform.position.z;
                Vector3 normal = target - transform.position;
                m_hint.transform.position = position;
                // Turns the hint's up axis along the vector from the camera centre (taken at the
                // group's depth) to the group, so it points toward the group.
                m_hint.transform.localRotation = Quaternion.FromToRotation(Vector3.up, -normal);
            }
        }
        else if (m_hint.activeSelf)
        {
            m_hint.SetActive(false);
        }
    }

    /// <summary>
    /// Sets grid coordinates with no collision test; column x maps to +X and row y to -Y, then the
    /// stock offset is added.
    /// </summary>
    public void SetPositionDirectly(int x, int y)
	{
        XPos = x;
        YPos = y;
        transform.localPosition = new Vector3(x * GlobalConfig.UnitSize, -y * GlobalConfig.UnitSize, 0) + GameManager.Instance.GetStockOffset();
	}

    /// <summary>
    /// When the requested cell collides, this searches rings of growing Manhattan distance with
    /// disX then disY ascending, so around (3,3) the order is (2,3), (3,2), (3,4), (4,3). Cells
    /// outside 0..BoardSize-1 are skipped, and if no ring has a free cell the group returns to its
    /// previous XPos/YPos.
    /// </summary>
    public void SetPosition(int x, int y)
	{
        if (CheckCollision(x, y))
        {
            bool found = false;
            for (int range = 1; range < GlobalConfig.BoardSize * 2; range++)
            {
                for (int disX = -range; disX <= range; disX++)
                {
                    int tx = x + disX;
                    if (tx < 0 || tx >= GlobalConfig.BoardSize)
                    {
                        continue;
                    }

                    for (int disY = -range; disY <= range; disY++)
                    {
                        int ty = y + disY;
                        if (ty < 0 || ty >= GlobalConfig.BoardSize)
                        {
                            continue;
                        }

                        // Keeps only cells exactly on the current ring; inner cells were already
                        // tested at smaller ranges.
                        if(Mathf.Abs(disX) + Mathf.Abs(disY) != range)
                        {
                            continue;
                        }

                        if (!CheckCollision(tx, ty))
                        {
                            x = tx;
                            y = ty;
                            found = true;
                            break;
                        }
                    }

                    // The outer loops must break as well, because tx is derived from x, which has
                    // just been overwritten.
                    if(found)
                    {
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            if(!found)
            {
                Debug.Log("Cannot resolve collision!!!!");
                x = XPos;
                y = YPos;
            }
        }

        SetPositionDirectly(x, y);
        

        // Undoes the 1.2 scale that BeforeDrag gives arithmetic units.
        ArithmeticUnit[] arr = this.GetComponentsInChildren<ArithmeticUnit>();
        foreach (ArithmeticUnit unit in arr)
        {
            unit.transform.localScale = Vector3.one;
        }

        // Pairs with the false call in BeforeDrag, and must run after SetPositionDirectly so each
        // piece receives the final origin.
        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                piece.UpdateBoard(XPos, YPos, true);
            }
        }
        // Connections are checked only after every piece has been given the new board position.
        CheckConnection();

        isDragging = false;
	}

    /// <summary>
    /// Each piece's board cell is the group origin plus its local offset; e.g. group (4,2) with a
    /// piece at (1,0) checks (5,2).
    /// </summary>
    public void CheckConnection()
    {
        LogicPiece[] pieces = transform.GetComponentsInChildren<LogicPiece>();
        int[] bx = new int[pieces.Length];
        int[] by = new int[pieces.Length];

        for (int i=0; i< pieces.Length; ++i)
        {
            bx[i] = XPos + pieces[i].XPos;
            by[i] = YPos + pieces[i].YPos;
        }

        for (int i = 0; i < pieces.Length; i++)
        {
            LogicPiece piece = pieces[i];
            if (piece != null)
            {
                piece.CheckConnection(bx[i],by[i]);
            }
        }
    }

    /// <summary>
    /// Parents the piece, places it at its local cell and records its id for ContainPiece; a piece
    /// 2 wide added at x=3 raises Width to 5 if it was smaller.
    /// </summary>
    public void AddPiece(LogicPiece piece, int x, int y)
    {
        //Add Child
        piece.transform.SetParent(transform);
        piece.transform.localPosition = new Vector3(x * GlobalConfig.UnitSize, -y * GlobalConfig.UnitSize, 0);
        piece.XPos = x;
        piece.YPos = y;
        
        if (x + piece.GetWidth() > m_width)
        {
            m_width = x + piece.GetWidth();
        }
        if (y + piece.GetHeight() > m_height)
        {
            m_height = y + piece.GetHeight();
        }

        m_ids.Add(piece.id);
    }

    /// <summary>
    /// Lifts the group 0.2 up and 0.2 toward the camera, and enlarges arithmetic units to 1.2 while
    /// clearing their conflict state; SetPosition later resets both the scale and the position.
    /// </summary>
    public void BeforeDrag(Vector3 startPos)
    {
        transform.Translate(0, 0.2f, -0.2f);

        ArithmeticUnit[] units = this.GetComponentsInChildren<ArithmeticUnit>();
        foreach (ArithmeticUnit unit in units)
        {
            unit.transform.localScale = new Vector3(1.2f, 1.2f, 1);
            unit.ClearConflict();
        }
        

        BeforeDrag();
    }

    public void BeforeDrag()
    {
        // Hides the hint in Update; only SetPosition clears it.
        isDragging = true;
        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                piece.UpdateBoard(XPos, YPos, false);
            }
        }
    }

    /// <summary>
    /// Returns true when origin (x,y) lies outside the playable band, which the GameManager left,
    /// right and bottom limits narrow, or when any child piece reports a collision there.
    /// </summary>
    bool CheckCollision(int x, int y)
    {
        int boardsize = GlobalConfig.BoardSize;
        if (x < GameManager.Instance.GetLeftLimit() || x >= boardsize - GameManager.Instance.GetRightLimit())
        {
            return true;
        }

        if (y < 0 || y >= boardsize - GameManager.Instance.GetBottomLimit())
        {
            return true;
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                if (piece.CheckCollision(x, y))
                {
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Must be called again whenever background visibility changes, because Update reads only the
    /// cached flag.
    /// </summary>
    public void UpdateVisibility()
    {
        m_bVisible = false;
        UnitBackground[] bgs = this.GetComponentsInChildren<UnitBackground>();
        foreach(UnitBackground bg in bgs)
        {
            if (bg.IsVisible)
            {
                m_bVisible = true;
                break;
            }
        }
    }

    public bool ContainPiece(int id)
    {
        return m_ids.Contains(id);
    }

    /// <summary>
    /// Converts board coordinates to group-local ones and widens the match box; e.g. a group at
    /// (4,2) with cells (5,2) and (7,3) gives X 1..3 and Y 0..1.
    /// </summary>
    public void PrepareMatchEffect(int x, int y)
    {
        int localX = x - XPos;
        int localY = y - YPos;
            if (matchRangeMinX < 0 || matchRangeMinX > localX)
            {
                matchRangeMinX = localX;
            }
            if(matchRangeMaxX < 0 || matchRangeMaxX < localX)
            {
                matchRangeMaxX = localX;
            }

        if (matchRangeMinY < 0 || matchRangeMinY > localY)
        {
            matchRangeMinY = localY;
        }
        if (matchRangeMaxY < 0 || matchRangeMaxY < localY)
        {
            matchRangeMaxY = localY;
        }
    }

    public void PlayMatchEffect()
    {
        if(matchRangeMinX < 0 || matchRangeMaxX < 0 || matchRangeMinY < 0 || matchRangeMaxY < 0)
        {
            return;
        }

        // The effect centre is the box midpoint in cells, so X 1..3 and Y 0..1 give (2,0.5),
        // placed at that offset with Y negated.
        float eX = (matchRangeMinX + matchRangeMaxX) * 0.5f;
        float eY = (matchRangeMinY + matchRangeMaxY) * 0.5f;

        GameObject effectObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("UI/Effect/Burst"));
        effectObj.transform.position = transform.position + new Vector3(eX * GlobalConfig.UnitSize, -eY * GlobalConfig.UnitSize, 0);
    }

    /// <summary>
    /// Runs three passes in order. First, every piece adds its invalid rows and columns to shared
    /// lists. Next, pieces are asked in turn until one reports a possibility. Finally, every piece
    /// gets the same verdict. The lists must be complete before the second pass reads them.
    /// </summary>
    public void CheckPossibility(GameManager.MarkHelper mark)
    {
        List<int> invalidColumns = new List<int>();
        List<int> invalidRows = new List<int>();

        //Mark invalid options
        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                piece.MarkInvalid(mark, invalidRows, invalidColumns);
            }
        }

        bool possible = false;
        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                if (piece.CheckPossibility(mark, invalidRows, invalidColumns))
                {
                    possible = true;
                    break;
                }
            }
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject obj = transform.GetChild(i).gameObject;
            LogicPiece piece = obj.GetComponent<LogicPiece>();
            if (piece != null)
            {
                piece.MarkPossible(possible);
            }
        }
    }
}
