/*
 * Holds the state of one level of a grid matching game. The level is an integer code map plus
 * parallel grids for live Fruit, placed GameObjects and ghost objects, all indexed [column, row],
 * alongside counters for moves, time, score and goals. Most queries go through getFruitAtLocation
 * and getLevelMapItemAtLocation, which turn out-of-grid coordinates into null or 0, so callers can
 * probe neighbours without bounds checks. On top of these sit the hint search (getHint,
 * getdPossibeMoves, CheckPossibleMove) and the match finder (findMatches, findBestMatch), which
 * read the fruit grid and never move anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace AssemblyCSharp
{
	public class Level
	{
		/// <summary>
		/// The defaults on these fields are replaced by the constructor, which sets every field
		/// except score, comboHitCounter and completed.
		/// </summary>
		private int LevelNumber=1;
		/// <summary>
		/// Item codes per cell, indexed [column, row]. The constructor stores the caller's array
		/// itself, so setLevelMapItemAtLocation also changes that array.
		/// </summary>
		private int[,] LevelMap;
		/// <summary>
		/// Fruit currently occupying each cell. getFruitAtLocation clears entries whose GameObject
		/// has become inactive.
		/// </summary>
		private Fruit[,] FruitMap;
		private GameObject[,] ObjectMap;
		/// <summary>
		/// Objects registered per cell through setGhostLocation. Any non-null entry makes the cell
		/// locked and reduces GetFreeSlots.
		/// </summary>
		private GameObject[,] GhostMap;
		private int columns=8;
		private int rows=9;
		private int score;
		private int scoreGoal = 2000;
		/// <summary>
		/// Remaining moves, counting down from MaxMoves, which keeps the starting value. timeLimit
		/// and MaxTimeLimit pair up the same way.
		/// </summary>
		private int moves = 50;
		private int MaxMoves = 50;
		private float timeLimit;
		private float MaxTimeLimit;
		private int comboHitCounter;
		private bool completed;
		/// <summary>
		/// Running counter changed through SetVegetables. levelVegetables keeps the starting count
		/// returned by GetMaxVegetables.
		/// </summary>
		private int vegetables;
		public int levelVegetables;
		private bool isScoreObjective=true;
		private int FruitCount;
		int puzzleIndex=-1;
		private bool puzzleSolved;
		private string PuzzleReplacementName=string.Empty;
		int bombInterval;
		int bombPhase=7;
		int timeBonusInterval;
		private int cherriesCount;
		private int fanCount;
		private bool showHint;
		int difficulty = 5;
		private int juiceInterval=-1;
		private int jugInterval=-1;
		private int LevelTargetFish=-1;
		/// <summary>
		/// Starts equal to LevelTargetFish and is then changed only through SetFishCount.
		/// </summary>
		private int RemainingFish;

		/// <summary>
		/// The three object grids are allocated as columns by rows, so the map passed in must be at
		/// least that large in both dimensions or the count loop below goes out of range.
		/// </summary>
		public Level (int number, int[,] map, int columnCount, int rowCount, int targetScore, int maxMoves, float seconds, int fruitCount, bool scoreObjective,int vegetablesCount,int puzzleIndexNumber, int bombs,int boomExplosionDelay, int timeBonus, bool hint, int levelDifficulty, int levelJuiceInterval, int LevelJugInterval, int levelTargetFish, string puzzleReplacement)
		{
			LevelNumber=number;
			LevelMap=map;
			columns=columnCount;
			rows=rowCount;
			scoreGoal = targetScore;
			moves = maxMoves;
			MaxMoves = maxMoves;
			timeLimit = seconds;
			MaxTimeLimit = seconds;
			FruitMap = new Fruit[columns,rows];
			ObjectMap = new GameObject[columns, rows];
			GhostMap = new GameObject[columns, rows];
			FruitCount = fruitCount;
			isScoreObjective=scoreObjective;


			levelVegetables=vegetables = vegetablesCount;
			puzzleIndex = puzzleIndexNumber;
			PuzzleReplacementName = puzzleReplacement;
			// A negative puzzle index means the level has no puzzle, so it starts out solved.
			if (puzzleIndex < 0) {
				puzzleSolved = true;
			} else {
				puzzleSolved = false;
			}

			bombInterval = bombs;
			bombPhase = boomExplosionDelay;
			timeBonusInterval = timeBonus;
			showHint = hint;
			difficulty = levelDifficulty;
			cherriesCount=0;
			fanCount=0;
			juiceInterval = levelJuiceInterval;
			jugInterval = LevelJugInterval;
			RemainingFish=LevelTargetFish = levelTargetFish;
			// Cells with codes 5 and 41 are counted once, here. Later changes made through
			// setLevelMapItemAtLocation do not update cherriesCount or fanCount.
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					if(getLevelMapItemAtLocation(i,j)==5) cherriesCount++;
					if(getLevelMapItemAtLocation(i,j)==41) fanCount++;
				}
			}
		}

		/// <summary>
		/// Writes one log line per column, not per row, because the outer loop runs over columns.
		/// Each entry is the fruit's tag and ID, or "None", separated by " | ".
		/// </summary>
		public void ShowMap(){
			Debug.Log ("-------MAP--------");
			for (int i = 0; i < columns; i++) {
				string str=string.Empty;
				for (int j = 0; j < rows; j++) {
					// Relies on the implicit bool conversion of the Fruit reference, so a missing
					// fruit prints "None".
					if(FruitMap[i,j]){
						str+=FruitMap[i,j].tag+":"+FruitMap[i,j].ID;
					}else{
						str+="None";
					}
					str+=" | ";
				}
				Debug.Log(str);
			}
		}

		//Getters
		public int getLevel(){
			return LevelNumber;
		}
		public int GetColumns(){
			return columns;
		}
		public int GetRows(){
			return rows;
		}
		public int getMoves(){
			return moves;
		}
		public void setMoves(int newMoves){
			moves = newMoves;
		}
		public int getMaxMoves(){
			return MaxMoves;
		}
		public int getScore(){
			return score;
		}
		public void setScore(int newScore){
			score = newScore;
		}
		public int getScoreGoal(){
			return scoreGoal;
		}
		public float getTimeLimit(){
			return timeLimit;
		}
		public void setTimeLimit(float newLimit){
			timeLimit=newLimit;
		}
		public float getMaxTimeLimit(){
			return MaxTimeLimit;
		}
		public bool IsScoreObjective(){
			return isScoreObjective;
		}
		public int GetPuzzleIndex(){
			return puzzleIndex;
		}
		public string GetPuzzleReplacement(){
			return PuzzleReplacementName;
		}
		public int GetCherriesCount(){
			return cherriesCount;
		}
		public int GetFanCount(){
			return fanCount;
		}
		public int GetMaxVegetables(){
			return levelVegetables;
		}
		public int GetVegetables(){
			return vegetables;
		}
		public void SetVegetables(int count){
			vegetables=count;
		}
		public int GetLevelTargetFish(){
			return LevelTargetFish;
		}
		public int GetFishCount(){
			return RemainingFish;
		}
		public void SetFishCount(int count){
			RemainingFish =count;
		}
		public bool getLevelCompleted(){
			return completed;
		}
		public void setLevelCompleted(bool isCompleted){
			completed=isCompleted;
		}
		public void SetPuzzleResolved(bool isResolved){
			puzzleSolved =isResolved;
		}
		public bool GetPuzzleResolved(){
			return puzzleSolved;
		}
		public int getFruitCount(){
			return FruitCount;
		}
		public int getComboHits(){
			return comboHitCounter;
		}
		public void setComboHits(int hits){
			comboHitCounter=hits;
		}
		public int getBombsInterval(){
			return bombInterval;
		}
		public int getBombsPhase(){
			return bombPhase;
		}
		public int getTimeBonusInterval(){
			return timeBonusInterval;
		}
		public bool getShowHint(){
			return showHint;
		}
		public int getDifficulty(){
			return difficulty;
		}
		public int getJuiceInterval(){
			return juiceInterval;
		}
		public int getJugInterval(){
			return jugInterval;
		}

		//Map Getters & Setters
		public int getItemCountInMap(int itemId){
			int count = 0;
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					if(getLevelMapItemAtLocation(i,j)==itemId)count++;
				}
			}
			return count;
		}
		/// <summary>
		/// Returns the first row, counting up from 0, whose map code is non-zero. Only rows 0 to
		/// rows-2 are tested, so a column that is all zero below the last row gives rows-1.
		/// Example: codes 0, 0, 1 from row 0 give 2.
		/// </summary>
		public int GetColumnFloor(int column){
			for (int i = 0; i < rows-1; i++) {
				if(getLevelMapItemAtLocation(column,i)!=0){
					return i;
				}
			}
			return rows-1;
		}
		/// <summary>
		/// No bounds check: coordinates outside the grid raise an array index exception.
		/// </summary>
		public void setFruitLocation(int column,int row, Fruit fruit){
			FruitMap [column,row] = fruit;
		}
		/// <summary>
		/// Returns null outside the grid and for empty cells. When a stored fruit's GameObject is
		/// inactive, the slot is also set to null, so this getter can change FruitMap as a side
		/// effect.
		/// </summary>
		public Fruit getFruitAtLocation(int column, int row){
			if (row > rows-1 || row<0) {
				return null;
			}
			if (column > columns-1 || column<0) {
				return null;
			}
			if (FruitMap [column, row] != null && FruitMap [column, row].gameObject!=null) {
				if (FruitMap [column, row].gameObject.activeSelf) {
					return FruitMap [column, row];
				} else {
					setFruitLocation(column,row,null);
				}
			}
			
			return null;
		}

		/// <summary>
		/// A negative column or row is silently ignored. Other coordinates go straight to the
		/// array.
		/// </summary>
		public void setGameObjectLocation(int column, int row, GameObject item){
			if (column < 0 || row < 0) {
				return;
			}
			ObjectMap[column,row] = item;
		}
		public void setGhostLocation(int column, int row, GameObject item){
			if (column < 0 || row < 0) {
				return;
			}
			GhostMap[column,row] = item;
		}
		/// <summary>
		/// Every cell with a code from 30 to 39 (the range getPuzzleCount counts) becomes code 1,
		/// and puzzleIndex becomes -1. puzzleSolved is left as it is.
		/// </summary>
		public void removePuzzles(){
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					if(getLevelMapItemAtLocation(i,j)>29 && getLevelMapItemAtLocation(i,j)<40){
						setLevelMapItemAtLocation(i,j,1);
					}
				}
			}
			puzzleIndex=-1;
		}
		/// <summary>
		/// Out-of-grid coordinates give null, the same as an empty cell.
		/// </summary>
		public GameObject getGameObjectAtLocation(int column, int row){
			if (row > rows-1 || row<0) {
				return null;
			}
			if (column > columns-1 || column<0) {
				return null;
			}
			if (ObjectMap [column, row] != null) {
				return ObjectMap [column, row];
			}
			return null;
		}
		public GameObject getGhostAtLocation(int column, int row){
			if (row > rows-1 || row<0) {
				return null;
			}
			if (column > columns-1 || column<0) {
				return null;
			}
			if (GhostMap [column, row] != null) {
				return GhostMap [column, row];
			}
			return null;
		}
		/// <summary>
		/// Like setGameObjectLocation, this ignores only negative coordinates.
		/// </summary>
		public void setLevelMapItemAtLocation(int column,int row, int itemCode){
			if (column < 0 || row < 0) {
				return;
			}
			LevelMap [column,row] = itemCode;
		}
		/// <summary>
		/// Outside the grid this returns 0. The scans that test a code such as 12 or a range above
		/// 0 therefore treat those cells as matching nothing.
		/// </summary>
		public int getLevelMapItemAtLocation(int column, int row){
			if (column < 0 || row < 0 || column>columns-1 || row>rows-1) {
				return 0;
			}
			return LevelMap [column, row];
		}
		/// <summary>
		/// A cell counts as locked when it lies outside the grid, holds a ghost, or has map code
		/// 12, 53 or 57. Edge cells therefore look locked to AllowSideMove when it probes beyond
		/// them.
		/// </summary>
		public bool IsCellLocked(int column, int row){
			if (column < 0 || column > GetColumns () - 1 || row < 0 || row > GetRows () - 1) {
				return true;
			}
			if (getGhostAtLocation (column, row) != null) {
				return true;
			}
			if (getLevelMapItemAtLocation (column, row) == 12 ||
			    getLevelMapItemAtLocation (column, row) == 53 ||
			    getLevelMapItemAtLocation (column, row) == 57) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// A cell is empty only inside the grid, with a code from 1 to 19 or exactly 53, and with
		/// no live fruit. The &amp;&amp; binds before ||, so code 53 also requires the fruit check.
		/// </summary>
		public bool IsCellEmpty(int column, int row){
			if (column < 0 || column > GetColumns () - 1 || row < 0 || row > GetRows () - 1) {
				return false;
			}
			if (getLevelMapItemAtLocation (column, row) > 0 && getLevelMapItemAtLocation (column, row) < 20 ||
				getLevelMapItemAtLocation (column, row)==53) {
				if(getFruitAtLocation (column, row)==null){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike IsCellLocked, outside the grid this gives false. Inside, code 12 blocks only
		/// while a fruit is there, and any code of 20 or more blocks.
		/// </summary>
		public bool isCellBlocked(int column, int row){
			if (column < 0 || column > GetColumns () - 1 || row < 0 || row > GetRows () - 1) {
				return false;
			}
			if(getFruitAtLocation(column, row)!=null) 
				if(getLevelMapItemAtLocation (column, row)==12)
						return true;
			if (getLevelMapItemAtLocation (column, row) >=20) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scans columns, then rows, so the list is ordered column by column from row 0. Inactive
		/// fruit are dropped through getFruitAtLocation.
		/// </summary>
		public List<Fruit> GetAllFruits(){
			List<Fruit> fruits=new List<Fruit>();
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					Fruit fruit=getFruitAtLocation(i,j);
					if(fruit){
						fruits.Add (fruit);
					}
				}
			}
			return fruits;
		}
		/// <summary>
		/// Adds one for each cell with code 1, 10 or 11, and subtracts one for each ghost anywhere
		/// on the grid. Example: four such cells and one ghost give 3.
		/// </summary>
		public int GetFreeSlots(){
			int free=0;
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					int block=getLevelMapItemAtLocation(i,j);
					if(block==1 || block==10 || block==11){
						free ++;
					}
					if (getGhostAtLocation (i, j) != null) {
						free --;
					}
				}
			}
			return free;
		}
		public int getBlocksLeft(){
			// Counts scene objects tagged brick, glass or ice through
			// GameObject.FindGameObjectsWithTag, which only finds active objects. The level grid
			// is not consulted.
			return GameObject.FindGameObjectsWithTag ("brick").Length+GameObject.FindGameObjectsWithTag ("glass").Length+GameObject.FindGameObjectsWithTag ("ice").Length;
		}
		public int getPuzzleCount(){
			int count=0;
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					if(getLevelMapItemAtLocation(i,j)>29 && getLevelMapItemAtLocation(i,j)<40){
						count++;
					}
				}
			}
			return count;
		}
		/// <summary>
		/// Counts cells whose code is 10 to 29, 50 to 60, or one of 63, 65, 66, 68. Example: codes
		/// 12, 53 and 63 each add one, while 30 and 61 do not.
		/// </summary>
		public int getTotalBlocks(){
			int totalBlocks = 0;
			for (int i = 0; i < columns; i++) {
				for (int j = 0; j < rows; j++) {
					int mapItemCode = getLevelMapItemAtLocation (i, j);
					if (mapItemCode >= 10 && mapItemCode < 30 || (mapItemCode >= 50 && mapItemCode <= 60) || mapItemCode == 63 || mapItemCode == 65 || mapItemCode == 66 || mapItemCode == 68)
						totalBlocks++;
				}	
			}
			return totalBlocks;
		}
		/// <summary>
		/// Looks only at the cell in row rows-1 of the given column.
		/// </summary>
		public bool AllowDropFruit(int column){
			return IsCellEmpty(column, rows-1);
		}
		/// <summary>
		/// The row check accepts row equal to GetRows(). In that case the loop runs zero times and
		/// the result is true.
		/// </summary>
		public bool AllowSideMove(int column, int row){
			if (column < 0 || column > GetColumns () - 1 || row < 0 || row > GetRows ()) {
				return false;
			}
			// Walks up the column from row. The first cell with code 20 or more, or a locked cell,
			// gives true. The first live fruit found before such a cell gives false. A column with
			// neither also gives true.
			for (int i = row; i < GetRows (); i++) {
				if(getLevelMapItemAtLocation(column,i)>=20 || IsCellLocked(column,i)){
					return true;
				}
				if(getFruitAtLocation(column,i)){
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the first fruit, scanning column by column, that is neither cherry nor
		/// vegetable. With isSpecial it must have powerUp above 0, otherwise powerUp exactly 0.
		/// Returns null when none qualifies.
		/// </summary>
		public Fruit getFirstItem(bool isSpecial){
			for (int i = 0; i < GetColumns(); i++) {
				for (int j = 0; j < GetRows(); j++) {
					Fruit item=getFruitAtLocation(i,j);
					if(item!=null && !item.isCherry() && !item.IsVegetable){
						if(isSpecial && item.powerUp>0){
							return item;
						}else if(!isSpecial && item.powerUp==0) {
							return item;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Collects candidates that pass every state filter. powerUp 3 is always excluded.
		/// nonePowerUps further limits the pool to powerUp 0, and limitGhosts drops cells holding a
		/// ghost. Returns null on an empty pool.
		/// </summary>
		public Fruit getRandomFruit(bool nonePowerUps=false, bool limitGhosts=false){
			List<Fruit> availableFruits=new List<Fruit>();
			for (int i = 0; i < GetColumns(); i++) {
				for (int j = 0; j < GetRows(); j++) {
					Fruit fruit=getFruitAtLocation(i,j);
					if(fruit && !fruit.SwapMode && !fruit.isBomb() && !fruit.isCherry() && !fruit.IsVegetable && !fruit.isLocked() && !fruit.isDestroyed() && fruit.gameObject.activeSelf){
						if(!nonePowerUps || fruit.powerUp==0){
							if(fruit.powerUp!=3){
								if(!limitGhosts || getGhostAtLocation(fruit.column,fruit.row)==null)
									availableFruits.Add(fruit);
							}
						}
					}
				}
			}
			if(availableFruits.Count>0){
				// The int overload of Random.Range excludes its upper bound, so the index is
				// always valid for the list.
				int random=UnityEngine.Random.Range(0,availableFruits.Count);
				return availableFruits[random];
			}
			return null;
		}

		/// <summary>
		/// Checks row-1, row+1, column-1 and column+1 first, then the four diagonals when cross is
		/// true. Positions outside the grid come back null from getFruitAtLocation and are skipped,
		/// so a corner cell yields at most three.
		/// </summary>
		public List<Fruit> getNeighborFruits(int column, int row,bool cross=true){
			List<Fruit> neighbors=new List<Fruit>();
			List<Vector2> positions=new List<Vector2>();
			positions.Add(new Vector2(column,row-1));
			positions.Add(new Vector2(column,row+1));
			positions.Add(new Vector2(column-1,row));
			positions.Add(new Vector2(column+1,row));
			if(cross){
				positions.Add(new Vector2(column-1,row-1));
				positions.Add(new Vector2(column+1,row-1));
				positions.Add(new Vector2(column+1,row+1));
				positions.Add(new Vector2(column-1,row+1));
			}
			for (int i = 0; i < positions.Count; i++) {
				if(getFruitAtLocation(Mathf.FloorToInt(positions[i].x),Mathf.FloorToInt(positions[i].y))){
					neighbors.Add(getFruitAtLocation(Mathf.FloorToInt(positions[i].x),Mathf.FloorToInt(positions[i].y)));
				}
			}
			return neighbors;
		}
		/// <summary>
		/// Stops at the first column that has not settled.
		/// </summary>
		public bool AllFruitsLanded(){
			for (int i = 0; i < GetColumns(); i++) {
				if(!isColumnLanded(i))return false;
			}
			return true;
		}
		/// <summary>
		/// A column has settled when every live fruit in it reports isFruitLanded and its transform
		/// x and y exactly equal its column and row. A fruit still moving between cells keeps the
		/// column unsettled.
		/// </summary>
		public bool isColumnLanded(int colNumber){
			for (int i = 0; i < GetRows(); i++) {
				if(getFruitAtLocation(colNumber,i)){
					Fruit fruit=getFruitAtLocation(colNumber,i);
					if(fruit.isFruitLanded()){
						if(fruit.column!=fruit.transform.position.x || fruit.row!=fruit.transform.position.y ){
							return false;
						}
					}else{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Scans row by row from row 0, left to right, and returns the first suggestion found.
		/// Vegetables and locked fruit are skipped. An empty list means no move was found.
		/// </summary>
		public List<Fruit> getHint(){
			List<Fruit> possibleHit = new List<Fruit>();
			for (int j = 0; j < GetRows(); j++) {
				for (int i = 0; i < GetColumns(); i++) {
					Fruit fruit=getFruitAtLocation(i,j);
					if(fruit && !fruit.IsVegetable && !fruit.isLocked()){
						// A ruby is paired with its first unlocked orthogonal neighbour, tried in
						// the order column+1, column-1, row+1, row-1. With no such neighbour, the
						// ruby entry is dropped when possibleHit is replaced below.
						if(fruit.tag=="ruby"){
							possibleHit.Add(fruit);
							if(getFruitAtLocation(i+1,j) && !getFruitAtLocation(i+1,j).isLocked()){
								possibleHit.Add(getFruitAtLocation(i+1,j));
								return possibleHit;
							}
							if(getFruitAtLocation(i-1,j) && !getFruitAtLocation(i-1,j).isLocked()){
								possibleHit.Add(getFruitAtLocation(i-1,j));
								return possibleHit;
							}
							if(getFruitAtLocation(i,j+1) && !getFruitAtLocation(i,j+1).isLocked()){
								possibleHit.Add(getFruitAtLocation(i,j+1));
								return possibleHit;
							}
							if(getFruitAtLocation(i,j-1) && !getFruitAtLocation(i,j-1).isLocked()){
								possibleHit.Add(getFruitAtLocation(i,j-1));
								return possibleHit;
							}
						}
						possibleHit=getdPossibeMoves(fruit);
						if(possibleHit.Count>0){
							return possibleHit;
						}
					}
				}
			}
			return possibleHit;
		}
		/// <summary>
		/// Expects four entries: the fruit to move, the fruit it swaps with, and two cells that
		/// must share the mover's tag. All four must exist and not be destroyed, the first two must
		/// be unlocked, and entries 0, 2 and 3 must have equal tags. The swap partner's tag is not
		/// compared.
		/// </summary>
		public bool CheckPossibleMove(List<Fruit> chain){
			if (chain [0] == null || chain [1] == null || chain[2] == null || chain[3] == null) {
				return false;
			}
			if (chain [0].isDestroyed () || chain [1].isDestroyed () || chain[2].isDestroyed() || chain[3].isDestroyed()) {
				return false;
			}
			if (chain [0].isLocked () || chain [1].isLocked ()) {
				return false;
			}
			if(chain[0].tag!=chain[2].tag || chain[0].tag!=chain[3].tag){
				return false;
			}
			return true;
		}
		/// <summary>
		/// Tries swapping the fruit with one orthogonal neighbour and checks whether, in its new
		/// cell, it would line up with two same-tag fruit. The patterns are tried in a fixed order:
		/// right, left, row-1, then row+1. Each direction tests a straight line plus three ways of
		/// forming a line across the neighbour's cell. The first pattern that passes
		/// CheckPossibleMove is returned, and an empty list means none did.
		/// </summary>
		public List<Fruit> getdPossibeMoves(Fruit fruit){
			if (fruit.IsVegetable || fruit.isLocked () || fruit.isDestroyed () || getFruitAtLocation (fruit.column, fruit.row) == null) {
				return new List<Fruit> ();
			}
			// Two adjacent powerUp 2 fruit (orthogonal only, since cross is false) are returned as
			// a two-item pair, ahead of any tag pattern.
			if (fruit.powerUp == 2) {
				List<Fruit> hit=new List<Fruit>();
				hit.Add (fruit);
				List<Fruit> neighbors=getNeighborFruits(fruit.column,fruit.row,false);
				for (int i = 0; i < neighbors.Count; i++) {
					if(neighbors[i].powerUp==2){
						hit.Add(neighbors[i]);
						return hit;
					}
				}
			}

			List<Fruit> possibleHit=new List<Fruit>();
			// Example: the fruit at (2,4) is an apple, (3,4) a pear, and (4,4) and (5,4) are
			// apples. Swapping the first two puts the apple at (3,4) beside two apples, so this
			// list of four is returned.
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+2,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+3,fruit.row+0));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row-2));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+0));
			// The mover lands in column+1 between row+1 and row-1, forming a vertical line with
			// itself in the middle.
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row-1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+2));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-2,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-3,fruit.row+0));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}

			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row-2));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}

			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row-1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+2));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-2));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-3));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}

			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column+2,fruit.row-1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row-1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row-1));
			possibleHit.Add (getFruitAtLocation(fruit.column-2,fruit.row-1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}


			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+2));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+3));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}

			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+2,fruit.row+1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			
			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column+1,fruit.row+1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}

			possibleHit=new List<Fruit>();
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+0));
			possibleHit.Add (getFruitAtLocation(fruit.column+0,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column-1,fruit.row+1));
			possibleHit.Add (getFruitAtLocation(fruit.column-2,fruit.row+1));
			if (CheckPossibleMove (possibleHit)) {
				return possibleHit;
			}
			return new List<Fruit>();
		}
		/// <summary>
		/// Finds straight runs of three or more equal-tag fruit. Rubies, vegetables, cherries and
		/// destroyed fruit break a run. Rows are scanned top row first and right to left, then
		/// columns from row 0 upward, so a cell can appear in both a horizontal and a vertical run.
		/// </summary>
		public List<List<MatchPoint>>  findMatches(){
			List<List<MatchPoint>> matchFound = new List<List<MatchPoint>>();
			for (int j = rows-1; j >= 0; j--) {
				string currentTag=string.Empty;
				List<MatchPoint> horizontalMatch= new List<MatchPoint>();
				for (int i = columns-1; i >= 0; i--) {
					bool isFruitAccepted=false;
					if(getFruitAtLocation(i,j)!=null){
						Fruit fruit=getFruitAtLocation(i,j);
						if(fruit.tag!="ruby" && !fruit.isDestroyed() && !fruit.IsVegetable && !fruit.isCherry()){
							isFruitAccepted=true;
						}
					}
					// A tag change closes the current run, which is kept only if it had three or
					// more points, and opens a new run at this cell. Example: tags A A A B at
					// columns 0 to 3 scan as B, then A A A. The single B is dropped and the A run
					// is added at the row's end.
					if(isFruitAccepted){
						if(currentTag==string.Empty){
							currentTag=getFruitAtLocation(i,j).tag;
						}
						if(getFruitAtLocation(i,j).tag==currentTag){
							MatchPoint mpoint= new MatchPoint();
							mpoint.column=i;
							mpoint.row=j;
							mpoint.tag=getFruitAtLocation(i,j).tag;
							horizontalMatch.Add(mpoint);
						}else{
							if(horizontalMatch.Count>=3){
								matchFound.Add (horizontalMatch);
							}
							horizontalMatch=new List<MatchPoint>();
							currentTag=getFruitAtLocation(i,j).tag;
							MatchPoint mpoint= new MatchPoint();
							mpoint.column=i;
							mpoint.row=j;
							mpoint.tag=getFruitAtLocation(i,j).tag;
							horizontalMatch.Add(mpoint);
						}
					}else{
						if(horizontalMatch.Count>=3){
							matchFound.Add (horizontalMatch);
						}
						currentTag=string.Empty;
						horizontalMatch=new List<MatchPoint>();
					}
				}
				// A run still open at the grid edge is recorded here, because no later cell closes
				// it.
				if(horizontalMatch.Count>=3){
					matchFound.Add (horizontalMatch);
				}
			}
			for (int i = 0; i < columns; i++) {
				string currentTag=string.Empty;
				List<MatchPoint> verticalMatch=new List<MatchPoint>();
				for (int j = 0; j < rows; j++) {
					bool isFruitAccepted=false;
					if(getFruitAtLocation(i,j)!=null){
						Fruit fruit=getFruitAtLocation(i,j);
						if(!fruit.isDestroyed() && !fruit.IsVegetable && !fruit.isCherry() && fruit.tag!="ruby"){
							isFruitAccepted=true;
						}
					}
					if(isFruitAccepted){
						if(currentTag==string.Empty){
							currentTag=getFruitAtLocation(i,j).tag;
						}
						if(getFruitAtLocation(i,j).tag==currentTag){
							MatchPoint mpoint= new MatchPoint();
							mpoint.column=i;
							mpoint.row=j;
							mpoint.tag=getFruitAtLocation(i,j).tag;
							verticalMatch.Add(mpoint);
						}else{
							if(verticalMatch.Count>=3){
								matchFound.Add (verticalMatch);
							}
							verticalMatch=new List<MatchPoint>();
							currentTag=getFruitAtLocation(i,j).tag;
							MatchPoint mpoint= new MatchPoint();
							mpoint.column=i;
							mpoint.row=j;
							mpoint.tag=getFruitAtLocation(i,j).tag;
							verticalMatch.Add(mpoint);
						}
					}else{
						if(verticalMatch.Count>=3){
							matchFound.Add (verticalMatch);
						}
						currentTag=string.Empty;
						verticalMatch=new List<MatchPoint>();
					}
				}
				if(verticalMatch.Count>=3){
					matchFound.Add (verticalMatch);
				}
			}

			return matchFound;
		}
		/// <summary>
		/// Sorts all matches longest first with a bubble sort and keeps the longest as the first
		/// match. The result has one match, or two when a second one qualifies, and is empty when
		/// findMatches found nothing.
		/// </summary>
		public List<List<MatchPoint>> findBestMatch(){
			List<List<MatchPoint>> matches = findMatches ();
			if (matches.Count == 0)return matches;
			for (int i = 0; i < matches.Count; i++) {
				for (int j = 0; j < matches.Count-1; j++) {
					if(matches[j].Count<matches[j+1].Count){
						List<MatchPoint> m=matches[j];
						matches[j]=matches[j+1];
						matches[j+1]=m;
					}
				}
			}
			List<MatchPoint> firstMatch = matches [0];
			List<MatchPoint> secondMatch =new List<MatchPoint>();
			// Among the remaining matches, picks the longest one for which firstMatch.Contains
			// reports at least one of its points. This pairs a run with a crossing run, such as an
			// L or T shape, as decided by MatchPoint's equality.
			for (int i = 1; i < matches.Count; i++) {
				for (int j = 0; j < matches[i].Count; j++) {
					if(firstMatch.Contains(matches[i][j]) && secondMatch.Count<matches[i].Count){
						secondMatch=matches[i];
					}
				}
			}
			List<List<MatchPoint>> finalMatch=new List<List<MatchPoint>>();
			finalMatch.Add (firstMatch);
			if (secondMatch.Count > 0) {
				finalMatch.Add	(secondMatch);
			}
			return finalMatch;
		}
		/// <summary>
		/// Returns 1 when matchA has more points, otherwise 0, including for equal lengths.
		/// </summary>
		private int compare(List<MatchPoint> matchA, List<MatchPoint> matchB){
			if (matchA.Count > matchB.Count)
				return 1;
			return 0;
		}
	}
}
