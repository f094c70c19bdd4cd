/*
 * Procedurally builds a block grid for a Unity scene, and saves and restores it. GenerateMine
 * seeds one System.Random, then for each chunk places walls, places each partition's blocks
 * (optionally in heaps), carves caves and fills the remaining free cells with empty containers.
 * After all chunks it swaps random blocks for chests, destroys the empty fillers, runs lighting
 * and notifies GameManager. Occupancy is tested with small physics overlap spheres at cell
 * centres. Every cell position is derived from GenerationStart, which InitMine and ApplySaveData
 * compute after snapping the transform. MakeSaveData groups child containers by block ID, and
 * ApplySaveData rebuilds them from the resulting JSON.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class Mine : MonoBehaviour {

    public int mineNumber;

    /// <summary>
    /// Number of cells along transform.forward; the back wall sits at layer layersCount, one past
    /// the last cell.
    /// </summary>
    [SerializeField]
	[Range(1, MAX_LAYERS)]
	private int layersCount = 2;

	[SerializeField]
	[Range(1, MAX_ROW_WIDTH)]
	private int rowWidth = 12;

	/// <summary>
	/// Divisor in GetDepthIllumination and upper bound for LightCheckDistance.
	/// </summary>
	[SerializeField]
	[Range(1, MAX_DEPTH)]
	private float lightDepth;

	private float lightCheckDistance = 1f;

	public Mine nextBiom;

	/// <summary>
	/// Generation loops hand control back for a frame after about this many steps. Loops that test
	/// with &gt; run 11 steps per frame at the value 10, and loops that test with &gt;= run 10.
	/// </summary>
	private int iterationForPause = 10;

	[SerializeField]
	private MineChunk[] MineChunks;

	/// <summary>
	/// World position of cell (column 0, depth 0, layer 0); recomputed by UpdateGenerationPoint
	/// rather than edited in the inspector.
	/// </summary>
	[SerializeField][HideInInspector]
	private Vector3 GenerationStart;

	[SerializeField]
	protected BlockContainer nonCrumbleBlock;

	[SerializeField]
	protected EmptyBlockContainer EmptyContainer;

	/// <summary>
	/// Replaced in GenerateMine; all generation coroutines draw from this one instance, so their
	/// draws interleave in a single sequence.
	/// </summary>
	[SerializeField]
	protected System.Random randomStream;

    /// <summary>
    /// An empty seed makes GenerateMine fall back to the current time string.
    /// </summary>
    public string seed;

	[SerializeField]
	protected ChestContainer chestPrefab;

    /// <summary>
    /// Filler containers created by FillEmptySpaces; GenerateMine destroys them once chests are
    /// placed.
    /// </summary>
    public List<BlockContainer> emptyBlocks;
    // FOR SAVING
    public List<BlockContainer> blocksInMine;

	public int LayersCount {
		get {
			return layersCount;
		}
	}

	public float LightCheckDistance {
		get {
			return lightCheckDistance;
		}

		set {
			// The lower bound is the current value, so the distance can only grow up to
			// LightDepth. For example, with current 1 and LightDepth 8, setting 0.5 keeps 1 and
			// setting 10 gives 8.
			value = Mathf.Clamp (value, lightCheckDistance, LightDepth);
			lightCheckDistance = value;
		}
	}

	/// <summary>
	/// Last Mine to run Awake; generated containers are parented to it.
	/// </summary>
	private static Mine _instance;

	public static Mine Instance {
		get {
			return _instance;
		}
	}

	public float StartHeight {
		get {
			return transform.position.y;
		}
	}

	public float BottomHeight {
		get {
			if (MineChunks != null) {
				MineChunk chunk = MineChunks [MineChunks.Length - 1];
				if (chunk != null) {
					// Half a cell below the last chunk's reach depth; returns 0 when the array or
					// its last entry is null.
					return chunk.ReachDepth - 0.5f;
				}
			}
			return 0;
		}
	}

    public float LeftEdge
    {
        get
        {
			// Integer division drops the half for odd widths. rowWidth 12 gives -6.75, which lies
			// 0.25 beyond the wall centred at -6.5 when GenerationStart.x is -5.5.
			return -rowWidth/2 - 0.75f;
        }
    }

    public float RightEdge
    {
        get
        {
			// Mirror of LeftEdge; rowWidth 12 gives 6.75.
			return rowWidth/2 + 0.75f;
        }
    }

	public float StartLayer {
		get {
			return transform.position.z;
		}
	}

	public float LightDepth {
		get {
			return lightDepth;
		}
	}

	public int ChunkCount {
		get {
			return MineChunks.Length;
		}
	}

	public MineChunk[] Chunks{
		get{
			return MineChunks;
		}
	}

	void Awake() {
		_instance = this;
	}

	void Start () {
	    // Created here, before any generation adds to them.
	    emptyBlocks = new List<BlockContainer>();
        blocksInMine = new List<BlockContainer>();
	}

	public void InitMine(GameObject _loadScreen) {
		// Position and rotation are reset before snapping. IsPointInSection compares raw x and z,
		// which assumes transform.right and transform.forward are world x and z.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.Euler (Vector3.zero);
		UpdateMinePosition ();
        // Must run before generation because every spawn position is offset from GenerationStart.
        UpdateGenerationPoint ();
		StartCoroutine (GenerateMine (_loadScreen, seed));
	}

	/// <summary>
	/// The six axis neighbours used to grow block heaps and cave walks one cell at a time.
	/// </summary>
	static readonly Vector3[] dirs = { Vector3.down, Vector3.up, Vector3.left, Vector3.right, Vector3.back, Vector3.forward };
	const int MAX_DEPTH = 16;
	const int MAX_LAYERS = 16;
	const int MAX_ROW_WIDTH = 32;

	/// <summary>
	/// Runs the chunks in array order. Walls for a chunk start without being awaited, so they
	/// interleave with block placement; they lie outside the cell range that the overlap tests
	/// sample. Block generation is awaited (it in turn awaits caves and filling), followed by a 0.1
	/// s pause per chunk.
	/// </summary>
	public IEnumerator GenerateMine(GameObject _loadScreen, string generationSeed = "") {
	    if (string.IsNullOrEmpty(generationSeed))
	        generationSeed = System.DateTime.Now.ToString();
		// Equal seed strings produce equal hash codes and so the same draw sequence from the
		// generator.
		randomStream = new System.Random (generationSeed.GetHashCode ());
		for (int i = 0; i < MineChunks.Length; i++) {
			TransferProgressInfo(i);
			StartCoroutine (GenerateWallsForChunk (MineChunks [i]));
			yield return StartCoroutine (GenerateBlocksForChunk (MineChunks [i], randomStream));
            yield return new WaitForSeconds(.1f);
		}
        // Chests come after every chunk so they can replace blocks from any chunk.
        yield return StartCoroutine(SpawnChest());
	    for (int i = 0; i < emptyBlocks.Count; i++)
	    {
	        if (emptyBlocks[i] != null)
                DestroyImmediate(emptyBlocks[i].gameObject);
	    }
	    LightForMine.Light();
        // The flag is set before the load screen is destroyed and MineGenerated is called.
        GameManager.Instance.generationIsFinished = true;
	    Debug.Log(GameManager.Instance.openNumber);
        DestroyImmediate(_loadScreen);
	    GameManager.Instance.MineGenerated();
	}

	/// <summary>
	/// Fills one chunk partition by partition, then passes the unused cell count on to cave
	/// carving.
	/// </summary>
	IEnumerator GenerateBlocksForChunk(MineChunk chunk, System.Random randomStream) {
		int currentIteration = 0;
		// Cells in the chunk. For example, 12 columns × 2 layers × depths 0–10 gives 240.
		int blockCapasity = rowWidth * layersCount * (chunk.ReachDepth - chunk.StartDepth);
		int emptyBlockCount = blockCapasity;
		for (int index = 0; index < chunk.PartitionsCount; index++) {
			BlockPartition partition = chunk.GetPartitionAtIndex (index);
			Vector3 lastSpawnPoint = new Vector3();
			BaseBlock blockType = BaseObjectResources.GetObjectByID (partition.BlockID) as BaseBlock;
			if (blockType != null && blockType.ContainerPrefab != null) {
				// Random.Next excludes MaxLimit, so the percent lies in [MinLimit, MaxLimit).
				int partitionPercent = randomStream.Next (partition.MinLimit, partition.MaxLimit);
				int inversePartPerc = 100 - partitionPercent;
				// For 25 percent of 240 cells this rounds to 60 blocks. Partitions with an unknown
				// ID or no prefab place nothing, and their share stays in emptyBlockCount.
				int partitionPercentBlockCount = Mathf.RoundToInt (partitionPercent / 100f * blockCapasity);
				// NECESSARY STEP FOR CREATION EMPTY SPACES
				emptyBlockCount -= partitionPercentBlockCount;
				// A HeapCapacity of 0 turns heaps off, so every block of the partition is
				// scattered at random.
				bool shouldMakeHeaps = !(partition.HeapCapacity == 0);
				bool shouldNextBeNearby = false;
				int currentHeapSize = 0;
				for (int j = 0; j < partitionPercentBlockCount; j++) {
					Vector3 spawnPoint = new Vector3();
					// In heap mode the next block takes a random free in-chunk neighbour of the
					// previous block, so a heap is a random walk of up to HeapCapacity steps.
					if (shouldNextBeNearby) {
						if (currentHeapSize < partition.HeapCapacity) {
							List<Vector3> maybeDirs = new List<Vector3>();
							for (int i = 0; i < dirs.Length; i++) {
								if (IsPointInSection(lastSpawnPoint + dirs[i], chunk.StartDepth, chunk.ReachDepth)) {
									maybeDirs.Add(dirs[i]);
								}
							}
							if (maybeDirs.Count == 0) {
								// With no free neighbour, the same iteration falls through to
								// random placement below.
								shouldNextBeNearby = false;
							} else {
								int dirIndex = randomStream.Next(maybeDirs.Count);
								spawnPoint = lastSpawnPoint + maybeDirs [dirIndex];
								currentHeapSize++;
							}
						} else {
							shouldNextBeNearby = false;
						}
					}

					if (!shouldNextBeNearby) {
						// Depth comes from [StartDepth, ReachDepth), column from [0, rowWidth) and
						// layer from [0, layersCount).
						spawnPoint = GenerationStart - transform.up * (float)randomStream.Next (chunk.StartDepth, chunk.ReachDepth)
						+ transform.right * (float)randomStream.Next (rowWidth)
						+ transform.forward * (float)randomStream.Next (layersCount);
						// Retries until a cell passes the overlap test, with no frame yield, so
						// the partitions of a chunk together must leave a free cell for each
						// placement.
						while (Physics.CheckSphere (spawnPoint, .1f)) {
							spawnPoint = GenerationStart - transform.up * (float)randomStream.Next (chunk.StartDepth, chunk.ReachDepth)
							+ transform.right * (float)randomStream.Next (rowWidth)
							+ transform.forward * (float)randomStream.Next (layersCount);
						}
						if (shouldMakeHeaps) {
							// Rarer partitions start heaps more often. At 25 percent, draws 0–75
							// out of 0–100 start a heap, which is 76 of 101 values.
							shouldNextBeNearby = randomStream.Next (0, 101) <= inversePartPerc;
							if (shouldNextBeNearby) {
								currentHeapSize = 0;
							}
						}
					}
					BlockContainer cont = Instantiate (blockType.ContainerPrefab, spawnPoint, Quaternion.identity);
					if (cont != null) {
						blocksInMine.Add(cont);
						cont.InitVisibility ();
					}
					cont.transform.SetParent (Instance.transform);
					// The next heap step grows from this cell.
					lastSpawnPoint = spawnPoint;
					currentIteration++;
					if (currentIteration > iterationForPause) {
						currentIteration = 0;
						yield return null;
					}
				}
			}
		}
        // Cave carving receives only the cells no partition claimed.
        yield return StartCoroutine(MakeCavesForChunk(chunk, randomStream, emptyBlockCount));
	}

    /// <summary>
    /// Carves caves only when the leftover count exceeds the chunk's EmptyHeapCapasity. It walks
    /// from random free cells and pushes any object found directly above the walk to another free
    /// cell. Filling always follows, whether or not caves were made.
    /// </summary>
    IEnumerator MakeCavesForChunk(MineChunk chunk, System.Random randomStream, int emptyBlockCount)
    {
        if (emptyBlockCount > chunk.EmptyHeapCapasity) {
            int currentIteration = 0;
            int emptyCurrentHeap = 0;
            Vector3 emptyPosition = new Vector3();
            Vector3 swapPosition = new Vector3();
            Vector3 lastSpawn = new Vector3();
            bool nextShouldBeHeap = false;
            lastSpawn = GenerationStart - transform.up * (float)randomStream.Next(chunk.StartDepth, chunk.ReachDepth)
                + transform.right * (float)randomStream.Next(rowWidth)
                + transform.forward * (float)randomStream.Next(layersCount);
            // Runs emptyBlockCount - 1 steps; for example, 50 leftover cells give 49 steps.
            for (int j = 0; j < emptyBlockCount - 1; j++) {
                if (nextShouldBeHeap) {
                    if (emptyCurrentHeap < chunk.EmptyHeapCapasity) {
                        RaycastHit hit;
                        // Casts upward at most one unit from the previous walk cell, so only
                        // something in the cell directly above is hit.
                        if (Physics.SphereCast(lastSpawn, .1f, Vector3.up, out hit, 1)) {
                            swapPosition = GenerationStart - transform.up * (float)randomStream.Next(chunk.StartDepth, chunk.ReachDepth)
                            + transform.right * (float)randomStream.Next(rowWidth)
                            + transform.forward * (float)randomStream.Next(layersCount);
                            int tempIterations = 0;
                            while (Physics.CheckSphere(swapPosition, .1f))
                            {
                                swapPosition = GenerationStart - transform.up * (float)randomStream.Next(chunk.StartDepth, chunk.ReachDepth)
                                    + transform.right * (float)randomStream.Next(rowWidth)
                                    + transform.forward * (float)randomStream.Next(layersCount);
                                tempIterations++;
                                if (tempIterations >= iterationForPause)
                                {
                                    tempIterations = 0;
                                    yield return null;
                                }
                            }
                            // The component is read before the object is moved.
                            BlockContainer cont = hit.transform.GetComponent<BlockContainer>();
                            hit.transform.position = swapPosition;
                            if (cont != null)
                            {
                                // The moved container's Start and InitVisibility run again at its
                                // new position.
                                cont.Start();
                                cont.InitVisibility();
                            }
                        }

                        List<Vector3> maybeDirs = new List<Vector3>();
                        for (int i = 0; i < dirs.Length; i++) {
                            // Collision checks are off here, so the walk may step into occupied
                            // in-range cells.
                            if (IsPointInSection(lastSpawn + dirs[i], chunk.StartDepth, chunk.ReachDepth, false)) {
                                maybeDirs.Add(dirs[i]);
                            }
                        }
                        // The walk continues only when more than one in-range neighbour exists.
                        if (maybeDirs.Count > 1) {
                            int randomPercent = randomStream.Next(100);
                            // randomPercent is 0–99; a ChestPossibility of 5 passes on 5 of the
                            // 100 values.
                            if (randomPercent < chunk.ChestPossibility)
                            {
                                // The chest is placed at the current walk cell before the walk
                                // steps on.
                                ChestContainer cont = Instantiate(chestPrefab, emptyPosition, Quaternion.identity);
                                if (cont != null)
                                {
                                    cont.InitVisibility();
                                }
                                cont.transform.SetParent(Instance.transform);
                            }
                            emptyPosition += maybeDirs[randomStream.Next(maybeDirs.Count)];
                            emptyCurrentHeap++;
                        } else {
                            nextShouldBeHeap = false;
                        }
                    } else {
                        nextShouldBeHeap = false;
                    }
                }

                if (!nextShouldBeHeap) {
                    // A new walk starts from a random free cell, with the same retry loop as block
                    // placement but yielding every few tries.
                    emptyPosition = GenerationStart - transform.up * (float)randomStream.Next(chunk.StartDepth, chunk.ReachDepth)
                    + transform.right * (float)randomStream.Next(rowWidth)
                    + transform.forward * (float)randomStream.Next(layersCount);
                    int tempIterations = 0;
                    while (Physics.CheckSphere(emptyPosition, .1f)) {
                        emptyPosition = GenerationStart - transform.up * (float)randomStream.Next(chunk.StartDepth, chunk.ReachDepth)
                        + transform.right * (float)randomStream.Next(rowWidth)
                        + transform.forward * (float)randomStream.Next(layersCount);
                        tempIterations++;
                        if (tempIterations >= iterationForPause) {
                            tempIterations = 0;
                            yield return null;
                        }
                    }
                    // Random.Next() returns a value in [0, int.MaxValue), so only a draw of 0
                    // leaves heap mode off.
                    nextShouldBeHeap = randomStream.Next() > 0;
                    if (nextShouldBeHeap) {
                        emptyCurrentHeap = 0;
                    }
                }
                // Keeps the upward cast on the walk's current cell.
                lastSpawn = emptyPosition;
                currentIteration++;
                if (currentIteration > iterationForPause) {
                    currentIteration = 0;
                    yield return null;
                }

            }
        }
        yield return StartCoroutine(FillEmptySpaces(chunk));
	}

	/// <summary>
	/// Visits every cell of the chunk in depth, column, layer order and instantiates EmptyContainer
	/// wherever the overlap test finds nothing. It does nothing when the chunk or the prefab is
	/// null.
	/// </summary>
	public IEnumerator FillEmptySpaces(MineChunk chunk) {
		if (chunk != null && EmptyContainer != null) {
			int currentIterations = 0;
			for (int i = chunk.StartDepth; i < chunk.ReachDepth; i++) {
				for (int j = 0; j < rowWidth; j++) {
					for (int k = 0; k < layersCount; k++) {
						Vector3 possibleEmptyPosition = GenerationStart - transform.up * i
						+ transform.right * j
						+ transform.forward * k;
						// The same 0.1-radius test used for placement decides whether a cell is
						// free.
						if (!Physics.CheckSphere (possibleEmptyPosition, .1f)) {
							BlockContainer cont = Instantiate (EmptyContainer, possibleEmptyPosition, Quaternion.identity);
                            if (cont != null)
                            {
                                emptyBlocks.Add(cont);
                                cont.InitVisibility();
                            }
						}
						currentIterations++;
						if (currentIterations > iterationForPause) {
							currentIterations = 0;
							yield return null;
						}
					}
				}	
			}
		}
	}

	/// <summary>
	/// Builds unbreakable borders for one chunk: two side columns for every layer and depth, then a
	/// back layer across every column and depth.
	/// </summary>
	IEnumerator GenerateWallsForChunk(MineChunk chunk) {
		if (nonCrumbleBlock != null && chunk != null) {
			int currentIterations = 0;

			// Column -1, one cell left of the grid.
			Vector3 start = GenerationStart - transform.right;
			for (int i = 0; i < layersCount; i++)
	        {
	            for (int j = chunk.StartDepth; j < chunk.ReachDepth; j++)
	            {
		            Vector3 spawnPoint = start + transform.forward * i - transform.up * j;
		            BlockContainer cont = Instantiate(nonCrumbleBlock, spawnPoint, Quaternion.identity);
                    if (cont != null)
                    {
                        cont.InitVisibility();
                    }
                    cont.transform.SetParent(Instance.transform);
		            // From column -1, a step of rowWidth + 1 reaches column rowWidth, one cell
		            // right of the grid; for width 12 that is column 12.
		            spawnPoint += transform.right * (rowWidth+1);
		            cont = Instantiate(nonCrumbleBlock, spawnPoint, Quaternion.identity);
                    if (cont != null)
                    {
                        cont.InitVisibility();
                    }
                    cont.transform.SetParent(Instance.transform);

					currentIterations++;
					if (currentIterations > iterationForPause) {
						currentIterations = 0;
						yield return null;
					}
	            }
	        }
			// Layer layersCount, just behind the last layer.
			start = GenerationStart + transform.forward * layersCount;
			currentIterations = 0;
			for (int i = 0; i < rowWidth; i++)
	        {
	            for (int j = chunk.StartDepth; j < chunk.ReachDepth; j++)
	            {
		            Vector3 spawnPoint = start + transform.right * i - transform.up * j;
		            BlockContainer cont = Instantiate(nonCrumbleBlock, spawnPoint, Quaternion.identity);
                    if (cont != null)
                    {
                        cont.InitVisibility();
                    }
                    cont.transform.SetParent(Instance.transform);
					currentIterations++;
					if (currentIterations > iterationForPause) {
						currentIterations = 0;
						yield return null;
					}
	            }
	        }
		} else if (nonCrumbleBlock == null) {
			Debug.LogError ("No NonCrumble Block");
		} else if (chunk == null) {
			Debug.LogError ("No set Chunk");
		}
	}

    /// <summary>
    /// Turns random placed blocks into chests.
    /// </summary>
    IEnumerator SpawnChest() {
		// The upper bound is excluded, so 15–19 draws are made.
		int chestCount = randomStream.Next (15, 20);
		for (int i = 0; i < chestCount; ++i) {
			// With more than 1500 entries only indices from 1500 upward are drawn; otherwise the
			// whole list is used.
			int index = randomStream.Next(blocksInMine.Count > 1500 ? 1500 : 0, blocksInMine.Count);
            // Draws that hit an unbreakable block or an existing chest are used up without placing
            // a chest, so fewer chests than draws can result.
            if (blocksInMine[index].Block.ObjectName != "Unbreakable" && blocksInMine[index].Block.ObjectName != "Chest")
            {
				Vector3 pos = blocksInMine [index].transform.position;
				DestroyImmediate (blocksInMine [index].gameObject);
				ChestContainer cont = Instantiate (chestPrefab, pos, Quaternion.identity);
				if (cont != null) {
					cont.InitVisibility ();
				}
				cont.transform.SetParent (Instance.transform);
				// Storing the chest in the list makes later draws of this index see "Chest" and
				// skip it.
				blocksInMine [index] = cont;
            }
		}
        yield return null;
    }

	/// <summary>
	/// Reports whether a point is a cell inside the grid's columns and layers and inside the depth
	/// range (startHeigth, endHeigth]. When checkCollision is true, the cell must also be free.
	/// </summary>
	bool IsPointInSection (Vector3 point, int startHeigth, int endHeigth, bool checkCollision = true) {
	    if (checkCollision && Physics.CheckSphere(point, .1f))
	        return false;
        if (point.x < GenerationStart.x || point.x >= GenerationStart.x + rowWidth)
            return false;
        if (point.z < GenerationStart.z || point.z >= GenerationStart.z + layersCount)
            return false;
	    Vector3 start = GenerationStart - transform.up * startHeigth;
	    Vector3 end = GenerationStart - transform.up * endHeigth;
	    // With GenerationStart.y = 0, a start of 0 and an end of 10, y in (-10, 0] passes,
	    // covering depths 0 through 9.
	    if (point.y > start.y || point.y <= end.y)
	        return false;
	    return true;
	}

	/// <summary>
	/// Like IsPointInSection but with no lower depth limit and no collision test: any point at or
	/// below GenerationStart.y within the columns and layers counts.
	/// </summary>
	public bool IsPointInRange(Vector3 point) {
		if (point.y > GenerationStart.y)
			return false;
		if (point.x < GenerationStart.x || point.x >= GenerationStart.x + rowWidth)
			return false;
		if (point.z < GenerationStart.z || point.z >= GenerationStart.z + layersCount)
			return false;
		return true;
	}

    void UpdateGenerationPoint ()
    {
        // Centres the columns on the transform. Width 12 starts 5.5 left, so columns sit at -5.5
        // to 5.5; width 13 starts 6 left, so columns sit at -6 to 6.
        GenerationStart = transform.position - transform.right*(rowWidth%2 == 0 ? rowWidth/2 -.5f : rowWidth/2);
    }

	/// <summary>
	/// Snaps the position to multiples of 10^powerOfTen. With 1, 17.3 becomes 20. With 0 or a
	/// negative power the else branch rounds to whole units.
	/// </summary>
	void UpdateMinePosition(int powerOfTen = 0) {
		Vector3 position = transform.position;

		float baseNum = Mathf.Pow (10f, powerOfTen);
		if (baseNum > 1f) {
			position.x = Mathf.Round (position.x / baseNum) * baseNum;
			position.y = Mathf.Round (position.y / baseNum) * baseNum;
			position.z = Mathf.Round (position.z / baseNum) * baseNum;
		} else {
			position.x = Mathf.Round (position.x);
			position.y = Mathf.Round (position.y);
			position.z = Mathf.Round (position.z);
		}
		transform.position = position;
	}

	public float GetDepthIllumination(float commitedHeight) {
		float percent = commitedHeight / LightDepth;
		// Lerp clamps its factor. Depth 4 with LightDepth 8 gives 0.5, depth 8 or more gives 0,
		// and negative depth gives 1.
		return Mathf.Lerp (1, 0, percent);
	}

	/// <summary>
	/// Collects the mine state, including every child container (inactive ones too), grouped by
	/// block ID.
	/// </summary>
	public MineSave MakeSaveData() {
	    MineSave mine = new MineSave();
	    mine.currentBiomID = GameManager.Instance.currentBiomID;
		mine.layersCount = layersCount;
		mine.rowWidth = rowWidth;
	    mine.mineNumber = mineNumber;
		mine.chunks = MineChunks;
        mine.randomStream = randomStream;
	    mine.gameSaveTime = DateTime.Now;
	    mine.gameSaveTimeString = mine.gameSaveTime.ToString();
	    mine.openNum = GameManager.Instance.openNumber;
	    BlockContainer[] conts = this.GetComponentsInChildren<BlockContainer>(true);
	    Dictionary<int, List<BlockContainerParams>> blockDictionary = new Dictionary<int, List<BlockContainerParams>>();
	    List<int> IDs = new List<int>();
	    for (int i = 0; i < conts.Length; i++)
	    {
	        // Containers without a Block are left out of the save.
	        if (conts[i].Block != null)
	        {
	            int ID = conts[i].Block.ObjectID;

	            if (!blockDictionary.ContainsKey(ID))
	            {
	                blockDictionary.Add(ID, new List<BlockContainerParams>());
					// IDs records first-seen order so the list written below follows that order.
					IDs.Add (ID);
	            }

	            BlockContainerParams savedBlock = new BlockContainerParams();
	            savedBlock.visibility = conts[i].Visibility;
	            savedBlock.alreadyUpdated = conts[i].HasFirstUpdate;
	            savedBlock.position = new SerializedVector(conts [i].transform.position);
	            savedBlock.rotation = new SerializedQuaternion(conts [i].transform.rotation);
	            // Containers with ObjectID 7 also save the resource, fuel and result IDs and stack
	            // sizes of their FurnaceContainer, for the slots that are filled.
	            if (ID == 7)
	            {
                    Debug.Log("Saved furnace visability = " + savedBlock.visibility);
	                FurnaceContainer furnaceContainer = conts[i].gameObject.GetComponent<FurnaceContainer>();
	                if (furnaceContainer != null)
	                {
	                    if (furnaceContainer.Resource != null)
	                    {
	                        savedBlock.resourceID = furnaceContainer.Resource.ObjectID;
	                        savedBlock.resourceStackSize = furnaceContainer.Resource.StackSize;
	                        Debug.Log("Resource stack " + savedBlock.resourceStackSize);
	                    }
	                    if (furnaceContainer.Fuel != null)
	                    {
	                        savedBlock.fuelID = furnaceContainer.Fuel.ObjectID;
	                        savedBlock.fuelStackSize = furnaceContainer.Fuel.StackSize;
	                    }
	                    if (furnaceContainer.Result != null)
	                    {
	                        savedBlock.productID = furnaceContainer.Result.ObjectID;
	                        savedBlock.productStackSize = furnaceContainer.Result.StackSize;
	                    }
	                }
	            }
	            blockDictionary[ID].Add(savedBlock);
	        }
	    }
	    mine.BlockParams = blockDictionary;
        // Reads the dictionary through IDs, so blockParams gets one entry per ID in first-seen
        // order.
        for (int i = 0; i < blockDictionary.Count; i++)
        {
            Params paramas;
            paramas.blockID = IDs[i];
            paramas.block = blockDictionary[IDs[i]];
            mine.blockParams.Add(paramas);
        }
	    return mine;
	}

    /// <summary>
    /// Restores the mine from save JSON. Each field is overwritten only when its key is present,
    /// and containers are re-instantiated from the saved block groups.
    /// </summary>
    public void ApplySaveData(string mineSave)
    {
        if (mineSave != null)
        {
            JSONNode jsonMine = JSON.Parse(mineSave);
			if (jsonMine ["currentBiomID"] != null) {
				GameManager.Instance.currentBiomID = jsonMine ["currentBiomID"].AsInt;
			}
            if (jsonMine["openNum"] != null)
            {
                GameManager.Instance.openNumber = jsonMine["openNum"].AsInt;
            }
			if (jsonMine ["layersCount"] != null) {
				layersCount = jsonMine ["layersCount"].AsInt;
			}
			if (jsonMine ["rowWidth"] != null) {
				rowWidth = jsonMine ["rowWidth"].AsInt;
			}
            if (jsonMine["mineNumber"] != null)
            {
                mineNumber = jsonMine["mineNumber"].AsInt;
            }
			if (jsonMine ["chunks"] != null) {
				JSONNode jsonChunk = JSON.Parse (jsonMine ["chunks"].ToString ());
				for (int n = 0; n < jsonChunk.Count; n++) {
					// Chunks load by index into the existing array, so the save may hold no more
					// chunks than MineChunks has.
					MineChunks [n].Load (jsonChunk [n].ToString ());
				}
			}
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.Euler (Vector3.zero);
			UpdateMinePosition ();
            // Recomputed after rowWidth is loaded because GenerationStart depends on it.
            UpdateGenerationPoint ();
            DateTime saveTime;
		    if (jsonMine["gameSaveTimeString"] != null)
		    {
		        saveTime = System.DateTime.Parse(jsonMine["gameSaveTimeString"]);
		    }
		    else
		    {
		        // Without a saved time the elapsed time comes out near zero.
		        saveTime = System.DateTime.Now;
		    }
	        DateTime curTime = DateTime.Now;
	        TimeSpan dif = curTime.Subtract(saveTime);
	        double totalSeconds = dif.TotalSeconds;
	        // Seconds elapsed since the save; the furnace restore below passes them on as whole
	        // seconds.
	        GameManager.Instance.timeAfterGameLoad = (float) totalSeconds;
            // blockID and block
            List<int> IDs = new List<int>();
            // blocks in different containers
	        if (jsonMine["blockParams"] != null)
			 {
			     for (int i = 0; i < jsonMine["blockParams"].Count; i++)
			     {
			         // Get IDs
			         if (jsonMine["blockParams"][i]["blockID"] != null)
			         {
			             IDs.Add(jsonMine["blockParams"][i]["blockID"].AsInt);
			         }
                     // IDs[i] stays aligned with i only if every entry carried a blockID.
                     BaseBlock curResource = BaseObjectResources.GetObjectByID(IDs[i]) as BaseBlock;
			         List<BlockContainerParams> blockContainerList = new List<BlockContainerParams>();
			         if (curResource != null && jsonMine["blockParams"][i]["block"] != null)
			         {
			             JSONNode blockParams = jsonMine["blockParams"][i]["block"];
			             // Get containers and params
			             for (int j = 0; j < blockParams.Count; j++)
			             {
			                 // Position and rotation come from each entry's JSON subobjects.
			                 BlockContainer blockContainer = Instantiate(curResource.ContainerPrefab,
			                     ToVector(blockParams[j]["position"].ToString()),
			                     ToQuaternion(blockParams[j]["rotation"].ToString()));
			                 if (blockContainer != null)
			                 {
			                     blockContainer.LoadVisibility(blockParams[j]["visibility"].AsFloat,
			                         blockParams[j]["alreadyUpdated"].AsBool);
			                     if (curResource.ObjectID == 7)
			                     {
			                         FurnaceContainer furnaceContainer =
			                             blockContainer.gameObject.GetComponent<FurnaceContainer>();
			                         if (furnaceContainer != null)
			                         {
			                             BaseObject resource = null;
			                             BaseObject fuel = null;
			                             BaseObject product = null;
			                             // An ID of 0 or less marks an empty slot. Filled slots
			                             // use a copy from Instantiate, so setting StackSize
			                             // leaves the shared object untouched.
			                             if (blockParams[j]["fuelID"].AsInt > 0)
			                             {
			                                 fuel =
			                                     Instantiate(BaseObjectResources.GetObjectByID(blockParams[j]["fuelID"].AsInt));
			                                 fuel.StackSize = blockParams[j]["fuelStackSize"].AsInt;
			                                 Debug.Log("Fuel stack " + fuel.StackSize);
			                             }
			                             else
			                             {
			                                 fuel = null;
			                             }
			                             if (blockParams[j]["resourceID"].AsInt > 0)
			                             {
			                                 resource =
			                                     Instantiate(
			                                         BaseObjectResources.GetObjectByID(blockParams[j]["resourceID"].AsInt));
			                                 resource.StackSize = blockParams[j]["resourceStackSize"].AsInt;
			                                 Debug.Log("Resource stack " + resource.StackSize);
			                             }
			                             else
			                             {
			                                 resource = null;
			                             }
			                             if (blockParams[j]["productID"].AsInt > 0)
			                             {
			                                 product =
			                                     Instantiate(
			                                         BaseObjectResources.GetObjectByID(blockParams[j]["productID"].AsInt));
			                                 product.StackSize = blockParams[j]["productStackSize"].AsInt;
			                                 Debug.Log("Product stack " + product.StackSize);
			                             }
			                             else
			                             {
			                                 product = null;
			                             }
			                             // The cast truncates, so 90.7 s becomes 90.
			                             furnaceContainer.ReceivedDataOnGameLoad(resource, fuel, product, (int) totalSeconds);
			                         }
			                     }
			                 }
			                 // Restored containers are parented under the mine, so a later
			                 // MakeSaveData finds them as children.
			                 blockContainer.transform.SetParent(Instance.transform);
			             }
			         }
			     }
			 }
        }
    }

    /// <summary>
    /// Builds a Vector3 from the x, y and z fields of a JSON object string.
    /// </summary>
    private Vector3 ToVector(string st)
    {
        JSONNode jsonVector = JSON.Parse(st);
        Vector3 vector;
        vector.x = jsonVector["x"].AsFloat;
        vector.y = jsonVector["y"].AsFloat;
        vector.z = jsonVector["z"].AsFloat;

        return vector;
    }

    private Quaternion ToQuaternion(string st)
    {
        JSONNode jsonQuat = JSON.Parse(st);
        // Components are assigned directly, with no normalisation.
        Quaternion quat;
        quat.x = jsonQuat["x"].AsFloat;
        quat.y = jsonQuat["y"].AsFloat;
        quat.z = jsonQuat["z"].AsFloat;
        quat.w = jsonQuat["w"].AsFloat;

        return quat;
    }

    [SerializeField]
	private GameObject background;

	public GameObject Background {
		get {
			return background;
		}
	}
	/// <summary>
	/// Cached on first successful lookup; lookups repeat each call while it is still null.
	/// </summary>
	private UpdateLoadingInfo loadingScreenScript;
	/// <summary>
	/// Passes the current chunk index to the loading screen as its stage; does nothing when no
	/// loading screen object or component is found.
	/// </summary>
	private void TransferProgressInfo(int _stage) {
		if (loadingScreenScript == null) {
			GameObject _obj = GameManager.Instance.loadingScreenObject;
			if (_obj != null) {
				loadingScreenScript = _obj.GetComponent<UpdateLoadingInfo> ();
			}
		}
		if (loadingScreenScript != null) {
			loadingScreenScript.UpdateLoadingText (_stage);
		}
	}
}
