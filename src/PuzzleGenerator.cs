/*
 * Builds a level asynchronously from text resources. The resources are a solved number grid, a cut
 * map that splits the grid into pieces, and an optional map of pre-filled cells. Each map can be
 * randomly rotated or mirrored, and the grid's values can be relabelled. GeneratePuzzleAsync is a
 * coroutine that pauses between stages. It flattens the grid into a board, derives each piece's
 * bounding box and cells, and abandons the level with a null callback when two pieces look
 * interchangeable. It then locks some pieces in place, scatters the rest around the working area
 * on a shared occupancy grid, and records the corner pieces' cells as hints. LoadPuzzle parses and
 * transforms each map, using the static permutationMapping list as scratch state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GalriVo;


public class PuzzleGenerator
{

	/// <summary>
	/// Mode and difficulty index GlobalConfig.PuzzleSize and pick the resource folders; sudokuid
	/// and cutid name the files, and the variant flags allow random transforms.
	/// </summary>
	public class PuzzleParam {
		public int mode;
		public int difficulty;
		public LockPieceParam lockPiece;
		public int sudokuid;
		public int cutid;
		public bool variantSudoku;
		public bool variantCut;
		public InitNumberParam initNumber;
		public bool debugMode;

	}

	public class InitNumberParam {
		public int initNumberID;
		public bool variantInitNumber;
	}

	public class LockPieceParam {
		public int pieceCount;
		/// <summary>
		/// Read by lock-slot index, so it needs at least pieceCount entries: 2 takes the smallest
		/// remaining piece, 1 the largest, and any other value a random one.
		/// </summary>
		public int[] pickRule;
	}

	/// <summary>
	/// Bounding box of one piece in cut-map coordinates; X is the first array index and Y the
	/// second.
	/// </summary>
	private class PieceInfo {
		public int id;
		public int minX;
		public int maxX;
		public int minY;
		public int maxY;
	}

	/// <summary>
	/// Filled by LoadPuzzle with distinct grid values in first-seen order, then shuffled; value v
	/// becomes mapping[v-1]. For example, shuffled [4,1,6,2,5,3] turns 1 into 4 and 2 into 1. This
	/// assumes the values are exactly 1..N.
	/// </summary>
	private static List<int> permutationMapping = new List<int>();

	private enum Mirror {
		Normal,
		MirrorX,
		MirrorY
	}

	private enum Rotation {
		Normal,
		CW90,
		CW180,
		CW270

	}

	/// <summary>
	/// Yields 1 between stages so the caller's coroutine spreads the work over frames; the callback
	/// receives the finished LevelInfo, or null when duplicate pieces are found.
	/// </summary>
	public static IEnumerator GeneratePuzzleAsync(PuzzleParam param, Action<LevelInfo> callback)
	{
		string sudokuPath = "seedsu/";
		string cutPath = "seedcu/";
		string initNumberPath = "seedhint/";
		// 0 means a 6x6 grid of 3x2 boxes, 2 means 4x4 of 2x2, and any other value means 9x9 of
		// 3x3.
		var sizeType = GlobalConfig.PuzzleSize[param.mode, param.difficulty];
		int baseWidth, baseHeight;
		if (sizeType == 0)
		{
			sudokuPath += "6x6/";
			baseWidth = 3;
			baseHeight = 2;
		}
		else if (sizeType == 2)
		{
			sudokuPath += "4x4/";
			baseWidth = 2;
			baseHeight = 2;
		}
		else
		{
			sudokuPath += "9x9/";
			baseWidth = 3;
			baseHeight = 3;
		}
		if (param.mode == 1)
			cutPath += "B/";
		else
			cutPath += "A/";
		// Difficulty is 1-based in folder names: mode 1 at difficulty 0 reads "seedcu/B/1/".
		cutPath += (param.difficulty + 1) + "/";
		initNumberPath += (param.difficulty + 1) + "/";


		int puzzleLength = baseWidth * baseHeight;
		int puzzleSize = puzzleLength * puzzleLength;
		// The cut and hint maps have the same dimensions as the number grid.
		int totalWidth = puzzleLength ;
		int totalHeight = puzzleLength;
		int[,] sudokuBlock = null;
		var ta = Resources.Load<TextAsset>(sudokuPath + param.sudokuid);
		if (ta != null)
		{
			var permutation = false;
			var rot = Rotation.Normal;
			var mir = Mirror.Normal;
			if (param.variantSudoku)
			{
				permutation = UnityEngine.Random.Range(0, 2) == 0;
				// With 3x2 boxes, a quarter turn would make boxes 2x3 and no longer match
				// baseWidth/baseHeight, so only 0 or 180 degrees is drawn.
				if (baseWidth == baseHeight)
				{
					rot = RandomUtils.GetRandomEnum<Rotation>();

				}
				else
				{
					rot = (UnityEngine.Random.Range(0, 2) == 0 ? Rotation.Normal : Rotation.CW180);
				}
				mir = RandomUtils.GetRandomEnum<Mirror>();
			}

			sudokuBlock = LoadPuzzle(ta.text, puzzleLength, puzzleLength, permutation, rot, mir);
		}

		// Load failures are only logged; generation continues.
		if (sudokuBlock == null)
		{
			Debug.LogError("Load sudoku file failed");
		}

		yield return 1;

		int[,] cutImage = null;

		ta = Resources.Load<TextAsset>(cutPath + param.cutid);
		if (ta != null)
		{
			var rot = Rotation.Normal;
			var mir = Mirror.Normal;
			if (param.variantCut)
			{
				rot = RandomUtils.GetRandomEnum<Rotation>();
				mir = RandomUtils.GetRandomEnum<Mirror>();
			}
			cutImage = LoadPuzzle(ta.text, totalWidth, totalHeight, false, rot, mir);
		}

		if (cutImage == null)
		{
			Debug.LogError("Load cut file failed");
		}

		yield return 1;

		var info = new LevelInfo();

		if (sizeType == 0)
		{
			info.BGPath = "6x6";
		}
		else
		{
			info.BGPath = "9x9";
		}

		info.baseWidth = baseWidth;
		info.baseHeight = baseHeight;
		info.Blocks = new List<LevelInfo.Piece>();
		info.board = new int[puzzleSize];

		Dictionary<int, PieceInfo> pieces = new Dictionary<int, PieceInfo>();

		// Flattened as board[i*puzzleLength + j]; for a 9x9 grid, cell [2,4] becomes index 22.
		// Piece units, hints and initUnits use the same indexing.
		var index = 0;
		for (var i = 0; i < puzzleLength; i++)
		{
			for (var j = 0; j < puzzleLength; j++)
			{
				info.board[index++] = sudokuBlock[i,j];
			}
		}

		yield return 1;

		for (var i = 0; i < cutImage.GetLength(0); i++)
		{
			for (var j = 0; j < cutImage.GetLength(1); j++)
			{
				var id = cutImage[i,j];

				// The first cell seen for an id starts its box with min equal to max; later cells
				// widen it.
				PieceInfo pi;
				if (pieces.ContainsKey(id))
				{
					if (i < pieces[id].minX)
					{
						pieces[id].minX = i;
					}
					if(i> pieces[id].maxX)
					{
						pieces[id].maxX = i;
					}
					if(j<pieces[id].minY)
					{
						pieces[id].minY = j;
					}
					if(j>pieces[id].maxY)
					{
						pieces[id].maxY = j;
					}
				}
				else
				{
					pi = new PieceInfo();
					pi.id = id;
					pi.maxX = pi.minX = i;
					pi.maxY = pi.minY = j;
					pieces.Add(id, pi);
					
				}
			}
		}

		yield return 1;

		// Centres the working area on the board: BoardSize 15 and length 9 give (15+1-9)/2 = 3.
		int workingx = (GlobalConfig.BoardSize + 1 - puzzleLength) / 2;

		int workingy;
		if (GlobalConfig.UIType == 2)
		{
			workingy = GlobalConfig.TopPadding;
		}
		else
		{
			workingy = workingx;
		}

		foreach (var pi in pieces.Values)
		{
			var piece = new LevelInfo.Piece();
			piece.ID = pi.id;
			piece.Width = pi.maxX - pi.minX + 1;
			piece.Height = pi.maxY - pi.minY + 1;
			piece.units = new int[piece.Width * piece.Height];

			// Starts each piece at its solved position; locked pieces keep this position and the
			// others are moved later.
			piece.InitX = pi.minX + workingx;
			piece.InitY = pi.minY + workingy;

			piece.Locked = false;

			

			// Units follow the bounding box with the X loop outer, at index i*Height + j. Each
			// holds the flat board index of the piece's cell, or -1 where the box covers another
			// piece.
			index = 0;
			for (var i = 0; i < piece.Width; i++)
			{
				for (var j = 0; j < piece.Height; j++)
				{
					if ( cutImage[pi.minX + i, pi.minY + j] == piece.ID)
					{
						piece.units[index++] = ((pi.minX + i)*puzzleLength + pi.minY + j);
					}
					else
					{
						piece.units[index++] = -1;
					}
				}
			}

			// Two pieces with the same box, the same holes and the same digits in the same
			// orientation could swap places, so the whole level is rejected.
			if (!param.debugMode)
			{
				for (var i = 0; i < info.Blocks.Count; i++) {
					var b = info.Blocks[i];
					if (piece.Width == b.Width && piece.Height == b.Height) {
						var match = true;
						for(var j=0;j<piece.units.Length; j++) {
							if (piece.units[j] < 0 && b.units[j] < 0) {
								continue;
							}
							if (piece.units[j] < 0 || b.units[j] <0) {
								match = false;
								break;
							}
							if (info.board [piece.units [j]] != info.board [b.units [j]]) {
								match = false;
								break;
							}
						}
						if (match) {
							Debug.Log ("Find duplicate piece");
							if (callback != null) {
								callback (null);
							}
							yield break;
						}

					}
				}
				
			}

			info.Blocks.Add(piece);
		}

		yield return 1;

		// Occupancy of the whole board, indexed [x, y], shared by locking and scattering.
		bool[,] board = new bool[GlobalConfig.BoardSize, GlobalConfig.BoardSize]; 

		if (param.lockPiece != null) {
			
			
			var pc = new PieceComparer(info.Blocks);
			List<int> remains = new List<int>();
			// Pieces covering the two opposite corners are never locked. The others are kept
			// sorted by ascending cell count; BinarySearch gives the complement of the insertion
			// point when no equal size is present.
			for (var i = 0; i < info.Blocks.Count; i++) {
				if (info.Blocks [i].ID == cutImage [0, 0] || info.Blocks [i].ID == cutImage [totalWidth - 1, totalHeight - 1]) {
					continue;
				}
				index = remains.BinarySearch (i, pc);
				if (index < 0) {
					remains.Insert (~index, i);
				} else {
					remains.Insert (index, i);
				}
			}
			int pickidx;
			// Stops at pieceCount locks or when no candidates remain.
			for (var i = 0; i < param.lockPiece.pieceCount && remains.Count >0; i++)
			{
				
				switch (param.lockPiece.pickRule [i]) {
				case 2:
					pickidx = remains [0];
					remains.RemoveAt (0);
					break;
				case 1:
					pickidx = remains [remains.Count - 1];
					remains.RemoveAt (remains.Count - 1);
					break;
				case 0:
				default:
					var r = UnityEngine.Random.Range (0, remains.Count);
					pickidx = remains [r];
					remains.RemoveAt (r);
					break;
				}
				info.Blocks [pickidx].Locked = true;

				index = 0;
				// Marks the locked piece's filled cells at its solved position.
				for (var bx = 0; bx < info.Blocks [pickidx].Width; bx++) {
					for (var by = 0; by < info.Blocks [pickidx].Height; by++) {
						if (info.Blocks [pickidx].units [index++] >= 0) {
							board [info.Blocks [pickidx].InitX + bx, info.Blocks [pickidx].InitY + by] = true;
						}
					}
				}
				// Checks whether locked pieces now fill a whole line of the working area, first
				// along the second index and then along the first.
				bool connected = false;
				for (var x = 0; x < puzzleLength; x++) {
					connected = true;
					for (var y = 0; y < puzzleLength; y++) {
						if (!board[ (workingx + x), (workingy + y)]) {
							connected = false;
							break;
						}
					}
					if (connected) {
						break;
					}
				}
				if (!connected) {
					for (var y = 0; y < puzzleLength; y++) {
						connected = true;
						for (var x = 0; x < puzzleLength; x++) {
							if (!board[ (workingx + x), (workingy + y)]) {
								connected = false;
								break;
							}
						}
						if (connected) {
							break;
						}
					}
				}

				// Such a lock is undone, and i-- reuses the same pick slot. The piece has already
				// left remains, so each retry shrinks the candidate list.
				if (connected) {
					info.Blocks [pickidx].Locked = false;
					index = 0;
					for (var bx = 0; bx < info.Blocks [pickidx].Width; bx++) {
						for (var by = 0; by < info.Blocks [pickidx].Height; by++) {
							if (info.Blocks [pickidx].units [index++] >= 0) {
								board[(info.Blocks [pickidx].InitX + bx), (info.Blocks [pickidx].InitY + by)] = false;
							}
						}
					}

					i--;
				}
					
			}
		
			yield return 1;
		
		}


		// Each unlocked piece gets a random spot outside the working area.
		for(var i=0;i<info.Blocks.Count;i++)
		{
			if (info.Blocks [i].Locked) {
				continue;
			}
			int counter = 0;
			int retry = 0;

			// randomRangeX caps how far the range widens. With retry counting to 10, counter grows
			// by 1 every 11 draws until it reaches the cap.
			int randomRangeX;
			int randomStartLeft;
			int randomStartRight;
			if (GlobalConfig.UIType == 2)
			{
                randomRangeX = GlobalConfig.SidePadding [sizeType];
				randomStartLeft = workingx;
				randomStartRight = workingx + totalWidth ;
			}
			else
			{
				randomRangeX = 12;
				randomStartLeft = 12;
				randomStartRight = GlobalConfig.BoardSize - 12;
			}



			while(true)
			{
				if (counter < randomRangeX) {
					if(retry < 10)
					{
						retry++;
					}
					else
					{
						counter++;
						retry = 0;
					}
				}
				// Random.Range excludes its int maximum. With UIType 2, workingx 3, totalWidth 9,
				// width 2 and counter 0, x falls in 3..10.
				int x = UnityEngine.Random.Range (randomStartLeft-counter , randomStartRight + counter - info.Blocks [i].Width+1);
				int y;
				if (GlobalConfig.UIType == 2) {
					// With UIType 2, pieces go below the working area, within BottomPadding minus
					// a two-cell margin.
					y = UnityEngine.Random.Range (GlobalConfig.TopPadding + totalHeight, GlobalConfig.TopPadding + totalHeight + GlobalConfig.BottomPadding [sizeType] - 2 - info.Blocks [i].Height + 1);
				} else {
					y = UnityEngine.Random.Range(12-counter, GlobalConfig.BoardSize-12 + counter);
				}

				// Rejects boxes that overlap or touch the working area, since both comparisons
				// include equality. For UIType 2 only y == workingy + puzzleLength is caught here.
				if (x + info.Blocks[i].Width >= workingx && x <= workingx+puzzleLength && y +info.Blocks[i].Height >= workingy && y <= workingy + puzzleLength) {
					continue;
				}

				index = 0;
				bool failed = false;
				for (var bx = 0; bx < info.Blocks[i].Width; bx++) {
					if (x + bx >= GlobalConfig.BoardSize) {
						failed = true;
						break;
					}
					for (var by = 0; by < info.Blocks[i].Height; by++) {
						if (y + by >= GlobalConfig.BoardSize) {
							failed = true;
							break;
						}
						if (info.Blocks[i].units[index++] >= 0) {
							// A filled cell must be free and have no occupied orthogonal
							// neighbour, so placed pieces never touch.
							if (board[x+bx, y+by] || (x+bx>0 && board[x+bx-1,y+by])
								|| (y+by>0 && board[x+bx,y+by-1])
								|| (x+bx<GlobalConfig.BoardSize -1 && board[x+bx+1,y+by])
								|| (y+by<GlobalConfig.BoardSize -1 && board[x+bx,y+by+1])
								) {
								failed = true;
								break;
							}
						}
					}
					if (failed) {
						break;
					}
				}
				if (failed) {
					continue;
				}
				// Commits the position and marks its cells so later pieces avoid them.
				info.Blocks[i].InitX = x;
				info.Blocks[i].InitY = y;
				index = 0;
				for (var bx = 0; bx < info.Blocks[i].Width; bx++) {
					for (var by = 0; by < info.Blocks[i].Height; by++) {
						if (info.Blocks[i].units[index++] >= 0) {
							board[x+bx, y+by] = true;
						}
					}
				}
				break;
			}
			yield return 1;

		}


		// Hints are every cell of the pieces at the two opposite corners; if one piece covers both
		// corners, the set holds one id and one list.
		HashSet<int> cornerIDs = new HashSet<int>();
		Dictionary<int, List<int>> dictHint = new Dictionary<int, List<int>>();
		cornerIDs.Add(cutImage [0, 0]);
		cornerIDs.Add(cutImage [totalWidth-1, totalHeight-1]);
		foreach(var id in cornerIDs) {
			dictHint.Add(id, new List<int>());
		}
		index = 0;
		for (var i = 0; i < totalWidth; i++) {
			for (var j = 0; j < totalHeight; j++) {
				if (cutImage [i, j] >= 0 && cornerIDs.Contains (cutImage [i, j])) {
					dictHint [cutImage [i, j]].Add (index);
				}
				index++;
			}
		}
		// The order of the hint lists follows the dictionary's enumeration.
		info.hints = new List<int>[dictHint.Count];
		index = 0;
		foreach (var list in dictHint.Values) {
			info.hints [index++] = list;
		}


		yield return 1;

		// Cells with a positive value in the init map are recorded by flat index as pre-filled.
		if(param.initNumber != null)
		{
			int[,] initArray = null;

			ta = Resources.Load<TextAsset>(initNumberPath + param.initNumber.initNumberID);
			if (ta != null)
			{
				var rot = Rotation.Normal;
				var mir = Mirror.Normal;
				if (param.initNumber.variantInitNumber)
				{
					rot = RandomUtils.GetRandomEnum<Rotation>();
					mir = RandomUtils.GetRandomEnum<Mirror>();
				}
				initArray = LoadPuzzle(ta.text, totalWidth, totalHeight, false, rot, mir);
			}

			if (initArray == null)
			{
				Debug.LogError("Load init numbers file failed");
			}
			info.initUnits = new List<int>();
			index = 0;
			for (var i = 0; i < totalWidth; i++)
			{
				for (var j = 0; j < totalHeight; j++)
				{
					if (initArray[i, j] > 0)
					{
						info.initUnits.Add(index);
					}
					index++;
				}
			}
			yield return 1;
		}

		if (callback != null) {
			callback (info);
		}
	}

	/// <summary>
	/// Parses whitespace-separated integers, one text line per row, and returns null unless there
	/// are exactly height lines of width tokens. Token j of line i starts at (x=j, y=i), then
	/// rotation and mirror are applied in that order. Callers pass equal width and height, which
	/// the quarter-turn formulas rely on.
	/// </summary>
	private static int[,] LoadPuzzle(string data, int width, int height, bool permutation, Rotation rotation, Mirror mirror)
	{
		if (permutation)
		{
			permutationMapping.Clear();
		}

		string[] lines = data.Split(new string[]{"\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length != height)
		{
			Debug.LogError("Input Format Wrong 1");
			return null;
		}
		int[,] block = new int [width, height];
		for (int i = 0; i < height; i++)
		{
			// An empty separator array splits on whitespace.
			string[] elements = lines[i].Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
			if (elements.Length != width)
			{
				Debug.LogError("Input Format Wrong 2");
				return null;
			}
			for (int j = 0; j < width; j++)
			{
				int value;
				if (!int.TryParse(elements[j], out value))
				{
					Debug.LogError("Input Format Wrong 3");
					return null;
				}
				if (permutation && !permutationMapping.Contains(value))
				{
					permutationMapping.Add(value);
				}
				var x = j;
				var y = i;
				switch (rotation)
				{
					case Rotation.CW90:
						x = height - 1 - i;
						y = j;
						break;
					case Rotation.CW180:
						x = width - 1 - j;
						y = height - 1 - i;
						break;
					case Rotation.CW270:
						x = i;
						y = width - 1 - j;
						break;
					default:
						break;
				}

				switch (mirror)
				{
					case Mirror.MirrorX:
						x = width - 1 - x;
						break;
					case Mirror.MirrorY:
						y = height - 1 - y;
						break;
					default:
						break;
				}

				block[x, y] = value;
			}
		}

		// Relabels every cell through the shuffled list after the whole grid is read, so the
		// transforms and the relabelling are independent.
		if (permutation)
		{
			permutationMapping.Shuffle();
			for (var i = 0; i < block.GetLength(0); i++)
			{
				for (var j = 0; j < block.GetLength(1); j++)
				{
					block[i, j] = permutationMapping[block[i, j] - 1];
				}
			}
		}

		return block;
	}


	/// <summary>
	/// Orders piece indices by the number of cells a piece actually fills, ignoring -1 units; sizes
	/// are cached when the comparer is constructed.
	/// </summary>
	private class PieceComparer : IComparer<int>{

		private int[] m_piecesSize;
		public PieceComparer(List<LevelInfo.Piece> pieces)
		{

			m_piecesSize = new int[pieces.Count];
			for (var i = 0; i < pieces.Count; i++) {
				var cnt = 0;
				for (var j = 0; j < pieces [i].units.Length; j++) {
					if (pieces [i].units [j] >= 0) {
						cnt++;
					}
				}
				m_piecesSize [i] = cnt; 
			}
		}

		/// <summary>
		/// Indices outside the cached range sort before valid ones and compare equal to each other.
		/// </summary>
		public int Compare(int x, int y) {
			if (x < 0 || x>=m_piecesSize.Length) {
				if (y < 0 || y >= m_piecesSize.Length) {
					return 0;
				} else {
					return -1;
				}
			}
			else{
				if (y < 0 || y >= m_piecesSize.Length) {
					return 1;
				} else {
					return m_piecesSize[x].CompareTo( m_piecesSize[y]);
				}
			}
		}

	}

}
