/*
 * Plain data for one level: pieces with their unit ids, size, start cell and lock flag, plus the
 * board values, hint lists, initial units, base region size and background path.
 */
using System.Collections.Generic;

using UnityEngine;

public class LevelInfo
{
    public List<Piece> Blocks;
    public int[] board;
    public List<int>[] hints;
    public List<int> initUnits;
    public int baseWidth;
    public int baseHeight;
    public string BGPath;
    public class Piece
    {
        public int ID;
        public int Width;    // Sub Board/Piece Width
        public int Height;   // Sub Board/Unit/Piece Height
        public int[] units;
        public int InitX;
        public int InitY;
        public bool Locked;
    }
}
