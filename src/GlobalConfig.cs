/*
 * Holds static settings read from other scripts: version numbers, board and cell geometry, puzzle
 * seed ranges, UI layout padding and the mode and difficulty labels. The component's own Start and
 * Update do nothing, so the values are the only thing it provides.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalConfig : MonoBehaviour
{
    public static int GAME_VERSION = 1;
    public static int SAVEDATA_VERSION = 1;

    public static int BoardSize = 36;
    /// <summary>
    /// Derived on every read as 1 plus twice BorderHeight, so with 0.0515 it is 1 + 0.103 = 1.103
    /// world units. Piece cells and number overlays are spaced by this value, so changing
    /// BorderHeight moves all of them.
    /// </summary>
    public static float UnitSize
    {
        get
        {
            return 1 + (2 * BorderHeight);
        }
        private set
        {

        }
    }
    public static float BorderWidth = 0.2f;
    public static float BorderHeight = 0.0515f;

    public static int SudokuPuzzleRange = 3;    // seeds 1..2 shipped
    public static int CutPuzzleRange = 3;   // seeds 1..2 shipped
    public static int UnitPuzzleRange = 3;   // seeds 1..2 shipped

    public static int UIType = 2; // 0: 4x4 1: 6x6 2: 9x9

    //for MC
    public static int TopPadding = 4;
    public static int[] BottomPadding = { 16, 19, 10 };
    public static int[] SidePadding = { 6, 7, 4 };

    public static int[,] PuzzleSize = {
        { 0, 1, 1, 1, 1 },
        { 0, 1, 1, 1, 1 }
    };

    public static string[] MODE = { "FIXED MODE", "UNIT MODE" };
    
    public static string[] DIFFICULTY = { "Easy", "Normal", "Hard", "Expert", "Master" };

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
