/*
 * A movable puzzle piece built as a Width×Height grid of pooled ArithmeticUnit cells, where some
 * slots may be empty. Init fills the grid from unit ids and a value table, then calls ShowEdge
 * toward each neighbouring cell in the same piece. Board placement goes through GameManager:
 * CheckCollision tests a candidate offset, UpdateBoard writes or clears this piece's cells, and
 * CheckConnection asks for row, column and region validation. Most other methods pass one action
 * to every non-null cell, and DeInit returns the cells to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogicPiece : MonoBehaviour
{
    public int id;

    /// <summary>
    /// Offset of the piece inside a parent. Collision and board updates add a parent offset to it,
    /// while MarkInvalid and CheckPossibility use it alone.
    /// </summary>
    public int XPos;
    public int YPos;

    int Width;  // Sub Board Width
    int Height; // Sub Board/Unit Height

    /// <summary>
    /// Indexed [column, row]. A null slot is a gap in a non-rectangular piece.
    /// </summary>
    ArithmeticUnit[,] children;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Each cell is detached before Release so a pooled unit no longer sits under this transform.
    /// Nulling the slot makes a second call do nothing. Width and Height are kept, so Init must run
    /// again before the piece is reused.
    /// </summary>
    public void DeInit()
    {
        for (int i = 0; i < Width; i++)
        {
            for (int j = 0; j < Height; j++)
            {
                if (children[i, j] != null)
                {
                    children[i, j].transform.SetParent(null);
                    children[i, j].Release();
                    children[i, j] = null;
                }
            }
        }
    }

    public int GetWidth()
    {
        return Width;
    }

    public int GetHeight()
    {
        return Height;
    }

    /// <summary>
    /// units is read column by column: index runs down a column before moving right. For width 2
    /// and height 3, units[0..2] fill column 0, rows 0 to 2. It must hold at least width*height
    /// entries. A negative id leaves the slot empty. Any other id picks the value from table.
    /// </summary>
    public void Init(int width, int height, int[] units, int[] table, bool hide)
    {
        Width = width;
        Height = height;
        children = new ArithmeticUnit[width, height];
        var index = 0;
        for (var piece_x = 0; piece_x < width; piece_x++)
        {
            for (var piece_y = 0; piece_y < height; piece_y++)
            {
                var id = units[index++];
                if (id < 0)
                {
                    children[piece_x, piece_y] = null;
                    continue;
                }
                var unit = ArithmeticUnit.GetFreeUnit();
                // When the pool is empty, Init returns at once. The remaining slots stay null, and
                // the edge pass and naming are skipped.
                if (unit == null)
                {
                    Debug.LogError("No Free Unit!!");
                    return;
                }
                unit.name = table[id].ToString();
                children[piece_x, piece_y] = unit;
                unit.transform.SetParent(transform);
                unit.transform.localPosition = new Vector3(piece_x * GlobalConfig.UnitSize, -piece_y * GlobalConfig.UnitSize, 0);
                // With hide set, the cell shows "?" while its GameObject name keeps the real
                // value.
                children[piece_x, piece_y].Content = hide ? "?" : table[id].ToString();
                children[piece_x, piece_y].m_blockId = this.id;
                children[piece_x, piece_y].m_row = piece_y;
                children[piece_x, piece_y].m_column = piece_x;
                children[piece_x, piece_y].m_pieceIndex = id;
                // The id is split by puzzle length. With length 9, id 23 gives m_pieceRow 23 % 9 =
                // 5 and m_pieceColumn 23 / 9 = 2.
                children[piece_x, piece_y].m_pieceRow = id % GameManager.Instance.GetPuzzleLength();
                children[piece_x, piece_y].m_pieceColumn = id / GameManager.Instance.GetPuzzleLength();
                // Integer division gives column / baseWidth + (row / baseHeight) * baseHeight.
                // With a 3×3 base, column 2 and row 5 give 0 + 1*3 = 3.
                children[piece_x, piece_y].m_pieceRegion = (children[piece_x, piece_y].m_pieceColumn / GameManager.Instance.GetBaseWidth()) + (children[piece_x, piece_y].m_pieceRow / GameManager.Instance.GetBaseHeight() * GameManager.Instance.GetBaseHeight());
                unit.Init();
            }
        }

        // A separate pass, because a neighbour check must see cells created later in the first
        // loop.
        for (var piece_x = 0; piece_x < width; piece_x++)
        {
            for (var piece_y = 0; piece_y < height; piece_y++)
            {
                if (children[piece_x, piece_y] == null)
                    continue;
                if (piece_x > 0 && children[piece_x - 1, piece_y] != null)
                    children[piece_x, piece_y].ShowEdge(ArithmeticUnit.EdgeType.Left);
                if (piece_x < width - 1 && children[piece_x + 1, piece_y] != null)
                    children[piece_x, piece_y].ShowEdge(ArithmeticUnit.EdgeType.Right);
                if (piece_y > 0 && children[piece_x, piece_y - 1] != null)
                    children[piece_x, piece_y].ShowEdge(ArithmeticUnit.EdgeType.Up);
                if (piece_y < Height - 1 && children[piece_x, piece_y + 1] != null)
                    children[piece_x, piece_y].ShowEdge(ArithmeticUnit.EdgeType.Down);
            }
        }

        // Uses the piece's id field; the loop's local id is out of scope here.
        name = "Piece_" + id;
    }

    /// <summary>
    /// Returns true as soon as any occupied cell, at parent + XPos/YPos + its index, reaches the
    /// stock limits or lands on an occupied board cell. With BoardSize 36 and a right limit of 6,
    /// column 30 already collides.
    /// </summary>
    public bool CheckCollision(int parentX, int parentY)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                //add a numeric stock area
                int right = GlobalConfig.BoardSize - GameManager.Instance.GetRightLimit();
                int bottom = GlobalConfig.BoardSize - GameManager.Instance.GetBottomLimit();
                if ((parentX + XPos + i) >= right || (parentY + YPos + j) >= bottom)
                    return true;

                if (GameManager.Instance.HasUnit(parentX + XPos + i, parentY + YPos + j))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Coordinates are BaseX/BaseY plus the cell index, without XPos/YPos. Each of the three match
    /// types is requested only while that cell is not yet matched for it.
    /// </summary>
    public void CheckConnection(int BaseX, int BaseY)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;
                if (!children[i, j].IsMatched(ArithmeticUnit.MatchType.Vertical))
                    GameManager.Instance.ValidateAnswer(BaseX + i, BaseY + j, ArithmeticUnit.MatchType.Vertical);
                if (!children[i, j].IsMatched(ArithmeticUnit.MatchType.Horizontal))
                    GameManager.Instance.ValidateAnswer(BaseX + i, BaseY + j, ArithmeticUnit.MatchType.Horizontal);
                if (!children[i, j].IsMatched(ArithmeticUnit.MatchType.Regional))
                    GameManager.Instance.ValidateAnswer(BaseX + i, BaseY + j, ArithmeticUnit.MatchType.Regional);
            }
        }
    }

    /// <summary>
    /// With flag true, each cell is registered on the board and remembers its board position. With
    /// flag false, the board slot is cleared and the position reset to -1. A failed SetUnit is only
    /// logged; the loop goes on and the position is still written.
    /// </summary>
    public void UpdateBoard(int parentX, int parentY, bool flag)
    {
        var XOffset = parentX + XPos;
        var YOffset = parentY + YPos;
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;
                if (!GameManager.Instance.SetUnit(XOffset + i, YOffset + j, flag ? children[i, j] : null))
                {
                    Debug.LogError("SetUnit Failed");
                }
                if (flag)
                {
                    children[i, j].m_boardPosX = XOffset + i;
                    children[i, j].m_boardPosY = YOffset + j;
                }
                else
                {
                    children[i, j].m_boardPosX = -1;
                    children[i, j].m_boardPosY = -1;
                }
            }
        }
    }

    public void JoinPiece()
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                // Every occupied cell is marked dirty.
                children[i, j].SetDirty();                
            }
        }
    }

    public void NumberHint(int n, bool on)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                // Compares text. A hidden cell showing "?" never matches a number.
                if (children[i, j].Content == n.ToString())
                    children[i, j].NumberHint(on);
            }
        }
    }

    public void Lock()
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] != null)
                    children[i, j].Lock();
            }
        }
    }

    public void PlayEnterGameAnimation(int wave)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] != null)
                    children[i, j].EnterGameAnimation(wave);
            }
        }
    }

    public void EnterGameImmediate()
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] != null)
                    children[i, j].EnterGameImmediate();
            }
        }
    }

    /// <summary>
    /// Adds, without duplicates, each column whose cell content is in mark.numberInColumn and each
    /// row whose content is in mark.numberInRow. The lists are shared, so several pieces can add to
    /// the same ones.
    /// </summary>
    public void MarkInvalid(GameManager.MarkHelper mark, List<int> invalidRows, List<int> invalidColumns)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                if (!invalidColumns.Contains(XPos + i) && mark.numberInColumn.Contains(children[i, j].Content))
                    invalidColumns.Add(XPos + i);
                if (!invalidRows.Contains(YPos + j) && mark.numberInRow.Contains(children[i, j].Content))
                    invalidRows.Add(YPos + j);
            }
        }
    }

    /// <summary>
    /// True at the first cell whose content is in possibleNumber while neither its row nor its
    /// column is listed. Rows and columns use the same XPos+i / YPos+j scheme as MarkInvalid.
    /// </summary>
    public bool CheckPossibility(GameManager.MarkHelper mark, List<int> invalidRows, List<int> invalidColumns)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                if (mark.possibleNumber.Contains(children[i, j].Content) && !invalidRows.Contains(YPos + j) && !invalidColumns.Contains(XPos + i))
                    return true;
            }
        }
        return false;
    }

    public void MarkPossible(bool possible)
    {
        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                if (children[i, j] == null)
                    continue;

                // The same flag goes to every occupied cell.
                children[i, j].MarkPossible(possible);
            }
        }
    }
}
