/*
 * Runs an endless arcade level by picking random waves and scenery from per-level tables loaded
 * out of tab-separated text resources at Start. Tables are keyed by level number, taken from the
 * column index of the text files, so column 1 feeds level 1 of arcadeGameMode. Scenery is not
 * created at once: scheduleSpawn works out a position and a due time and queues an entry, and
 * Update spawns each queued entry once its time has passed. A level change swaps the tileset, the
 * background texture and the mood light colour. GenerateToken walks both wave tables to feed
 * values into AuthenticityValidator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ArcadeLevelGenerator : LevelGenerator
{
    public ArcadeGameMode arcadeGameMode;
    public GameObject backgroundSceneryPlane;
    public LevelSceneMood sceneMood;
    /// <summary>
    /// Resources path of the alternative wave table; when empty, only the default table is read and
    /// spawnTableAdvanced stays empty.
    /// </summary>
    public string AdvancedWaveSpawnTable;

    /// <summary>
    /// Refers to either spawnTableNoob or spawnTableAdvanced once readWaveSpawnTables has run;
    /// readScenerySpawnTable then writes tilesets, backgrounds and scenery pools into that same
    /// dictionary, so wave and scenery data share one ArcadeSpawnTable per level.
    /// </summary>
    private Dictionary<int, ArcadeSpawnTable> spawnTable;
    private Dictionary<int, ArcadeSpawnTable> spawnTableNoob;
    private Dictionary<int, ArcadeSpawnTable> spawnTableAdvanced;
    /// <summary>
    /// Per z layer, the time the next random scenery object from that layer's pool is due. Layers
    /// are added with time 0 while the scenery table is read, so each layer fires on the first
    /// eligible frame.
    /// </summary>
    private Dictionary<int, float> nextScenerySpawnTime;
    /// <summary>
    /// Light colour per level, filled from the [LIGHT] row of the scenery table.
    /// </summary>
    private Dictionary<int, Color> moodLightColorTable;
    /// <summary>
    /// Pending scenery spawns in insertion order; Update spawns and removes any entry whose time
    /// has passed.
    /// </summary>
    private List<ArcadeSpawnScheduleEntry> scenerySpawnSchedule;
    /// <summary>
    /// Rebuilt for each wave table read, so the two tables do not share loaded configurations
    /// through it.
    /// </summary>
    private Dictionary<string, WaveConfiguration> waveConfigCache;

    private float nextWaveSpawnTime;
    /// <summary>
    /// While set, Update spawns no further wave; blockingWave_OnDestroyOrPooledEvent clears it.
    /// </summary>
    private Wave blockingWave;

    /// <summary>
    /// nextTileset is the tileset the current level wants and currentTileset the one being laid;
    /// they differ only during a tileset transition.
    /// </summary>
    private TiledScenery nextTileset;
    private TiledScenery currentTileset;
    /// <summary>
    /// Time at which the next tile's slot begins; it advances by tile height divided by
    /// scenerySpeed so tiles follow each other without gaps.
    /// </summary>
    private float nextTileSpawnTime;

    /// <summary>
    /// Downward speed of scenery in world units per second, used to turn padding distances into
    /// time.
    /// </summary>
    public float scenerySpeed = 2f;

    /// <summary>
    /// True once a wave table has been chosen and holds at least one level.
    /// </summary>
    internal bool CanGenerateToken { get { return (spawnTable != null && spawnTable.Count > 0); } }

    //Stuff for Singleton
    public static ArcadeLevelGenerator Instance { get; private set; }

    //Save the wave the generator is currently spawning
    internal override string CurrentWaveName { get; set; }

    /// <summary>
    /// Registers the first instance as Instance; a later instance logs an error and leaves Instance
    /// pointing at the first.
    /// </summary>
    void Awake()
    {
        //set current wave name to empty string
        CurrentWaveName = string.Empty;

        if (Instance == null) // first instance
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("There can only be one instance of ArcadeLevelGenerator.");
            return;
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears Instance, so destroying a duplicate leaves the
        // original reachable.
        if (Instance == this) Instance = null;
    }

    protected override void Start()
    {
        base.Start();

        //Init the spawn table adter Awake to make sure that the advanced/noob flag is set in Awake
        spawnTable = null;
        spawnTableNoob = new Dictionary<int, ArcadeSpawnTable>();
        spawnTableAdvanced = new Dictionary<int, ArcadeSpawnTable>();
        nextScenerySpawnTime = new Dictionary<int, float>();
        scenerySpawnSchedule = new List<ArcadeSpawnScheduleEntry>();
        moodLightColorTable = new Dictionary<int, Color>();

        // Wave tables must be read first: they choose spawnTable, which the scenery reader fills
        // and the level-change handler indexes.
        readWaveSpawnTables();
        readScenerySpawnTable();

        // First wave comes two seconds after start.
        nextWaveSpawnTime = Time.time + 2f;

        // Ties the background texture scroll to the scenery speed; with scenerySpeed 2 the
        // vertical UV scroll is -0.02.
        backgroundSceneryPlane.GetComponent<UVScroller>().uvScrollSpeed.y = scenerySpeed * -0.01f;

        arcadeGameMode.OnLevelChanged += arcadeGameMode_OnLevelChanged;
        // Called once by hand so the current level's tileset, background and light apply without
        // waiting for a level change; the handler ignores its EventArgs, so null is fine.
        arcadeGameMode_OnLevelChanged(arcadeGameMode, null);

        Debug.LogWarning("Wave spawn positions are temporarily scaled by 0.7 to get them out of the screen borders. " +
                         "Must be fixed in WaveConfigurations.");

        // Requires the [LIGHT] row to have at least a level 1 column; otherwise the dictionary
        // lookup throws.
        sceneMood.SetStartColor(moodLightColorTable[1]);
    }

    void Update()
    {
        // A wave spawns only when spawning is enabled, no blocking wave is alive and the delay has
        // passed.
        if (spawnWaves && blockingWave == null && Time.time > nextWaveSpawnTime)
        {
            Wave newWave = spawnRandomWave();

            if (newWave != null)
            {
                //Save the current spawning wave
                CurrentWaveName = newWave.name;

                // A blocking wave holds back the next one until it is destroyed or pooled; any
                // other wave simply sets the delay now.
                if (newWave.configuration.blockNextWaveTillDestroyed)
                {
                    blockingWave = newWave;
                    blockingWave.GetComponent<LifetimeEvents>().OnDestroyOrPooledEvent += blockingWave_OnDestroyOrPooledEvent;
                }
                else
                {
                    nextWaveSpawnTime = Time.time + newWave.configuration.waveSpawnDelay;
                }
            }
            else
            {
                // No table or an empty pool for this level: try again in two seconds.
                nextWaveSpawnTime = Time.time + 2f;
            }
        }

        if (spawnScenery)
        {
            if (Time.time >= nextTileSpawnTime)
            {
                Scenery nextSceneryPrototype = null;
                // Tileset transition: with nothing current, the next tileset starts with a start
                // tile; with a different tileset current, an end tile closes it and currentTileset
                // is cleared, so the following slot lays the new start tile.
                if (currentTileset != nextTileset)
                {
                    if (currentTileset == null)
                    {
                        currentTileset = nextTileset;

                        nextSceneryPrototype = currentTileset.getRandomStartTile();
                    }
                    else
                    {
                        nextSceneryPrototype = currentTileset.getRandomEndTile();

                        currentTileset = null;
                    }
                }
                else if (currentTileset != null)
                {
                    // Same tileset as wanted: lay a regular tile. When both tilesets are null
                    // nothing is chosen and the timer stays put, so the check repeats every frame.
                    nextSceneryPrototype = currentTileset.getRandomTile();
                }

                if (nextSceneryPrototype != null)
                {
                    scheduleSpawn(nextSceneryPrototype, nextTileSpawnTime);
                    // The slot advances from its own planned time, not from Time.time, so frame
                    // jitter does not open gaps. Example: bottomPadding 1 plus topPadding 3 at
                    // speed 2 puts the next tile 2 s later.
                    nextTileSpawnTime += (nextSceneryPrototype.bottomPadding + nextSceneryPrototype.topPadding) / scenerySpeed;
                }
            }

            // Keys are copied because the loop writes new times into the dictionary.
            List<int> zLayers = new List<int>(nextScenerySpawnTime.Keys);
            foreach (int zLayer in zLayers)
            {
                // Needs a table entry for the current level; a layer only fires when that level
                // has a pool for it.
                if ((Time.time > nextScenerySpawnTime[zLayer]) && (spawnTable[arcadeGameMode.Level].sceneryPools.ContainsKey(zLayer)))
                {
                    Scenery[] sceneryPool = spawnTable[arcadeGameMode.Level].sceneryPools[zLayer];
                    if (sceneryPool.Length > 0)
                    {
                        // Pools hold one entry per weight, so a uniform pick is a weighted choice.
                        Scenery nextSceneryPrototype = sceneryPool[UnityEngine.Random.Range(0, sceneryPool.Length)];
                        scheduleSpawn(nextSceneryPrototype, nextScenerySpawnTime[zLayer]);
                        // Unlike tiles, the next time is measured from now. The key is the
                        // prototype's zLayer, which matches zLayer because pools are grouped by
                        // layer.
                        nextScenerySpawnTime[nextSceneryPrototype.zLayer] = Time.time + ((nextSceneryPrototype.bottomPadding + nextSceneryPrototype.topPadding) / scenerySpeed);
                    }
                }
            }

            //use ToArray to create a copy for deleting items while iterating over collection
            foreach (ArcadeSpawnScheduleEntry entry in scenerySpawnSchedule.ToArray())
            {
                // Entries due by now are spawned; the rest wait for a later frame.
                if (entry.time <= Time.time)
                {
                    spawnSceneryObject(entry.time, entry.prototype, entry.position, entry.orientation);
                    scenerySpawnSchedule.Remove(entry);
                }
            }
        }
    }

    /// <summary>
    /// Seeds AuthenticityValidator with the four values, mixes in the player's maximum shield and
    /// structure points, then both wave tables, noob first, and returns the resulting Signature;
    /// the order of StepA and StepB calls shapes the result.
    /// </summary>
    internal int GenerateToken(int a, int b, int c, int d)
    {
        AuthenticityValidator.Instance.Initialize(a, b, c, d);

        AuthenticityValidator.Instance.StepB(Mathf.RoundToInt(Player.Instance.MaxShieldPoints));
        AuthenticityValidator.Instance.StepA(Mathf.RoundToInt(Player.Instance.MaxStructurePoints));

        // The counter is shared across both tables, so sampling continues its count from the noob
        // table into the advanced one.
        int i = 0;
        generateToken_ForSpawnTable(ref i, spawnTableNoob);
        generateToken_ForSpawnTable(ref i, spawnTableAdvanced);
       
        return AuthenticityValidator.Instance.Signature;
    }

    private void generateToken_ForSpawnTable(ref int i, Dictionary<int, ArcadeSpawnTable> sourceSpawnTable)
    {
        foreach (int level in sourceSpawnTable.Keys)
        {
            WaveConfiguration cached = null;
            foreach (WaveConfiguration config in sourceSpawnTable[level].waveConfigPool)
            {
                // Pools repeat a configuration once per weight in a row, so skipping a repeat of
                // the previous entry feeds each run once; pool A, A, B, A feeds A, B, A.
                if (config == cached) continue;
                cached = config;

                // Masking keeps the low 30 bits of the name value.
                AuthenticityValidator.Instance.StepB(stringToInt(config.name) & 0x3fffffff);

                foreach (WaveConfiguration.SpawnData spawn in config.spawnSchedule)
                {
                    // Only every 32nd spawn entry is fed, counting across all configurations and
                    // levels: i = 0, 32, 64 and so on.
                    if ((i & 0x1f) == 0)
                    {
                        AuthenticityValidator.Instance.StepA(Mathf.RoundToInt(spawn.enemy.Hitpoints));
                        AuthenticityValidator.Instance.StepB(Mathf.RoundToInt(spawn.time));
                        AuthenticityValidator.Instance.StepA(stringToInt(spawn.enemy.name) & 0x3fffffff);
                    }
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Packs the low byte of each of the last four characters, first to highest byte; names shorter
    /// than four characters give 0.
    /// </summary>
    private static int stringToInt(string str)
    {
        if (String.IsNullOrEmpty(str) || str.Length < 4) return 0;

        int a = str.Length - 4;
        byte a0 = (byte)str[a + 0];
        byte a1 = (byte)str[a + 1];
        byte a2 = (byte)str[a + 2];
        byte a3 = (byte)str[a + 3];

        // A first byte of 128 or more sets the sign bit, so the result can be negative before
        // callers mask it.
        return (a0 << 24) + (a1 << 16) + (a2 << 8) + a3;
    }

    private void blockingWave_OnDestroyOrPooledEvent(object sender, EventArgs e)
    {
        // Ignores events from anything but the current blocking wave; the wave delay then counts
        // from the moment it went away.
        if ((sender as LifetimeEvents).GetComponent<Wave>() == blockingWave)
        {
            nextWaveSpawnTime = Time.time + blockingWave.configuration.waveSpawnDelay;
            blockingWave = null;
        }
    }

    private void scheduleSpawn(Scenery prototype, float timeOfSpawn)
    {
        // Random point inside the prototype's spawn rectangle.
        float x = UnityEngine.Random.Range(prototype.spawnRectangle.xMin, prototype.spawnRectangle.xMax);
        float y = UnityEngine.Random.Range(prototype.spawnRectangle.yMin, prototype.spawnRectangle.yMax);

        Vector3 position = new Vector3(x, y + prototype.bottomVisibilityBound, 0);
        // Raised by bottomVisibilityBound, then offset to the playfield centre at the top of the
        // base plane for the prototype's z layer.
        position += LevelScreenControl.Instance.GetPlayfieldCenterPoint(LevelScreenControl.Instance.basePlaneTopY, prototype.zLayer);
        Quaternion orientation = Quaternion.identity;

        // The spawn is delayed until the object's visible bottom is due. Example: bottomPadding
        // 1.5, bottomVisibilityBound 0.5 and speed 2 give 0.5 s after the slot time.
        float spawnTime = timeOfSpawn + ((prototype.bottomPadding - prototype.bottomVisibilityBound) / scenerySpeed);

        scenerySpawnSchedule.Add(new ArcadeSpawnScheduleEntry()
        {
            time = spawnTime,
            prototype = prototype,
            position = position,
            orientation = orientation
        });
    }

    private Scenery spawnSceneryObject(float plannedTimeOfSpawn, Scenery prototype, Vector3 position, Quaternion rotation)
    {
        //since the positions were computed during an earlier frame, we need to offset the positions
        //on the y axis to avoid visible gaps
        float timeOffset = Time.time - plannedTimeOfSpawn;
        // Example: planned at 10.00, spawned at 10.05 with speed 2, the object starts 0.1 units
        // lower, where it would already have scrolled.
        Scenery ret = SceneryFactory.SpawnScenery(prototype, arcadeGameMode.Level,
            position + Vector3.down * scenerySpeed * timeOffset, rotation);
        // Moves at the same speed as the rest of the scenery.
        ret.speed = scenerySpeed;
        return ret;
    }

    private Wave spawnRandomWave()
    {
        // Null makes Update retry in two seconds.
        if (!spawnTable.ContainsKey(arcadeGameMode.Level))
        {
            return null;
        }

        WaveConfiguration[] waveConfigPool = spawnTable[arcadeGameMode.Level].waveConfigPool;
        if (waveConfigPool.Length > 0)
        {
            // Weighted random pick, since each configuration appears once per weight.
            WaveConfiguration nextWaveConfig = waveConfigPool[UnityEngine.Random.Range(0, waveConfigPool.Length)];

            // y is flipped with 1 minus the range value, so the configured y range counts down
            // from the top of the playfield.
            Vector3 texturePosition = new Vector3(
                UnityEngine.Random.Range(nextWaveConfig.defaultPlayfieldSpawnRange.xMin, nextWaveConfig.defaultPlayfieldSpawnRange.xMax),
                1f - UnityEngine.Random.Range(nextWaveConfig.defaultPlayfieldSpawnRange.yMin, nextWaveConfig.defaultPlayfieldSpawnRange.yMax),
                0);

            // Pulls x toward the centre by a factor of 0.7: 0 becomes 0.15 and 1 becomes 0.85.
            texturePosition.x = (texturePosition.x - 0.5f) * 0.7f + 0.5f;

            // Playfield width at the chosen height.
            float planeWidth = LevelScreenControl.Instance.GetPlayfieldWorldWidth(
                    texturePosition.y * LevelScreenControl.Instance.basePlaneTopY);
            // Maps the 0 to 1 fraction onto minus to plus half the width; x 0.85 with width 10
            // gives 3.5.
            Vector3 worldPosition = new Vector3(
                -0.5f * planeWidth + texturePosition.x * planeWidth,
                texturePosition.y * LevelScreenControl.Instance.basePlaneTopY,
                texturePosition.z);

            return WaveFactory.CreateWave(nextWaveConfig, arcadeGameMode.Level,
                worldPosition,
                nextWaveConfig.defaultOrientation);
        }
        else
        {
            return null;
        }
    }

    internal override void SetSpawnWaves(bool enabled)
    {
        // Unchanged state is a no-op, so enabling twice does not push back a pending wave.
        if (spawnWaves == enabled) return;
        base.SetSpawnWaves(enabled);

        if (enabled)
        {
            // After re-enabling, the first wave comes two seconds later.
            nextWaveSpawnTime = Time.time + 2f;
        }
    }

    private void arcadeGameMode_OnLevelChanged(object sender, EventArgs e)
    {
        // Only the wanted tileset changes here; Update performs the end and start tiles. With no
        // tileset running, the tile timer restarts now so the new tileset begins at once.
        nextTileset = spawnTable[arcadeGameMode.Level].tiledScenery;
        if (currentTileset == null) nextTileSpawnTime = Time.time;

        Renderer backgroundRenderer = backgroundSceneryPlane.GetComponentInChildren<Renderer>();

        if (spawnTable[arcadeGameMode.Level].background != null)
        {
            backgroundRenderer.enabled = true;
            backgroundRenderer.material.mainTexture = spawnTable[arcadeGameMode.Level].background;
        }
        else
        {
            backgroundRenderer.enabled = false;
        }

        // Throws if the level lies beyond the columns of the [LIGHT] row.
        sceneMood.FadeTo(moodLightColorTable[arcadeGameMode.Level]);
    }

    private void readScenerySpawnTable()
    {
        TextAsset scenerySpawnTable = Resources.Load("ScenerySpawnTable", typeof(TextAsset)) as TextAsset;

        Dictionary<string, Scenery> sceneryCache = new Dictionary<string, Scenery>();

        // Line endings are normalised so CRLF, CR and LF files split alike.
        string[] lines = scenerySpawnTable.text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
        bool firstLine = true;
        bool readTiledSceneryLine = false;
        bool readBackgroundLine = false;
        bool readLightLine = false;

        foreach (string line in lines)
        {
            if (firstLine)
            {
                firstLine = false;
                readTiledSceneryLine = true;
            }
            else
            {
                string[] cols = line.Split('\t');
                if (readTiledSceneryLine)
                {
                    readScenerySpawnTable_TiledSceneryLine(cols);

                    readTiledSceneryLine = false;
                    readBackgroundLine = true;
                }
                else if (readBackgroundLine)
                {
                    readScenerySpawnTable_BackgroundLine(cols);

                    readBackgroundLine = false;
                    readLightLine = true;
                }
                else if (readLightLine)
                {
                    readScenerySpawnTable_LightLine(cols);

                    readLightLine = false;
                }
                else
                {
                    readScenerySpawnTable_SceneryLine(cols, sceneryCache);
                }
            }
        }
    }

    /// <summary>
    /// Stores a tileset per level column, creating level entries as needed; a blank cell leaves
    /// that level without tiles.
    /// </summary>
    private void readScenerySpawnTable_TiledSceneryLine(string[] cols)
    {
        Dictionary<string, TiledScenery> tileCache = new Dictionary<string, TiledScenery>();

        if (cols[0] != "[TILED SCENERY]")
        {
            Debug.LogWarning("There might be a problem with ScenerySpawnTable.asset. Check if second line contains \"[TILED SCENERY]\"");
        }

        for (int columnIndex = 1; columnIndex < cols.Length; ++columnIndex)
        {
            //create a spawntable for level if neccessary
            if (!spawnTable.ContainsKey(columnIndex))
            {
                spawnTable.Add(columnIndex, new ArcadeSpawnTable());
            }

            TiledScenery tileset;
            if (String.IsNullOrEmpty(cols[columnIndex]) || cols[columnIndex].Trim() == String.Empty)
            {
                tileset = null;
            }
            else
            {
                string tilesetName = cols[columnIndex].Trim();
                if (tileCache.ContainsKey(tilesetName))
                {
                    tileset = tileCache[tilesetName];
                }
                else
                {
                    // The load result is cached even when null, so a missing name is looked up
                    // once per row.
                    tileset = Resources.Load("Tiled Scenery/" + tilesetName, typeof(TiledScenery)) as TiledScenery;
                    tileCache.Add(tilesetName, tileset);
                }
            }

            spawnTable[columnIndex].tiledScenery = tileset;
        }
    }

    /// <summary>
    /// Stores a background texture per level column; a blank cell gives null, which makes the
    /// level-change handler hide the backplane.
    /// </summary>
    private void readScenerySpawnTable_BackgroundLine(string[] cols)
    {
        Dictionary<string, Texture2D> backgroundCache = new Dictionary<string, Texture2D>();

        if (cols[0] != "[BACKPLANE]")
        {
            Debug.LogWarning("There might be a problem with ScenerySpawnTable.asset. Check if third line contains \"[BACKPLANE]\"");
        }

        for (int columnIndex = 1; columnIndex < cols.Length; ++columnIndex)
        {
            //create a spawntable for level if neccessary
            if (!spawnTable.ContainsKey(columnIndex))
            {
                spawnTable.Add(columnIndex, new ArcadeSpawnTable());
            }

            Texture2D background;
            if (String.IsNullOrEmpty(cols[columnIndex]) || cols[columnIndex].Trim() == String.Empty)
            {
                background = null;
            }
            else
            {
                string backgroundName = cols[columnIndex].Trim();
                if (backgroundCache.ContainsKey(backgroundName))
                {
                    background = backgroundCache[backgroundName];
                }
                else
                {
                    background = Resources.Load("Scenery Background Textures/" + backgroundName, typeof(Texture2D)) as Texture2D;
                    backgroundCache.Add(backgroundName, background);
                }
            }

            spawnTable[columnIndex].background = background;
        }
    }

    private void readScenerySpawnTable_LightLine(string[] cols)
    {
        if (cols[0] != "[LIGHT]")
        {
            Debug.LogWarning("There might be a problem with ScenerySpawnTable.asset. Check if fourth line contains \"[LIGHT]\"");
        }

        // Blank cells inherit the colour of the previous column, white before any colour is given:
        // "255,0,0", blank, "0,0,255" gives red, red, blue.
        Color currentLightColor = Color.white;
        for (int columnIndex = 1; columnIndex < cols.Length; ++columnIndex)
        {
            if (cols[columnIndex].Trim() != string.Empty)
            {
                string[] col = cols[columnIndex].Trim().Split(',');
                if (col.Length >= 3)
                {
                    // byte.Parse throws for text that is not a number from 0 to 255.
                    byte r = byte.Parse(col[0].Trim());
                    byte g = byte.Parse(col[1].Trim());
                    byte b = byte.Parse(col[2].Trim());
                    currentLightColor = new Color32(r, g, b, 255);
                }
                else
                {
                    Debug.LogWarning("\""+cols[columnIndex]+"\" seems not to be a valid color value. "+
                        "It should be formated like \"r,g,b\" with values 0-255");
                }
            }

            moodLightColorTable[columnIndex] = currentLightColor;
        }
    }

    /// <summary>
    /// Column 0 names a Scenery resource; each level column holds how many times it appears in that
    /// level's pool for its z layer.
    /// </summary>
    private void readScenerySpawnTable_SceneryLine(string[] cols, Dictionary<string, Scenery> sceneryCache)
    {
        for (int columnIndex = 1; columnIndex < cols.Length; ++columnIndex)
        {
            //create a spawntable for level if neccessary
            if (!spawnTable.ContainsKey(columnIndex))
            {
                spawnTable.Add(columnIndex, new ArcadeSpawnTable());
            }

            if (String.IsNullOrEmpty(cols[columnIndex]) || cols[columnIndex].Trim() == String.Empty)
            {
                continue;
            }
            // The resource is loaded once per row name and shared through sceneryCache.
            Scenery scenery = getSceneryFromCache(sceneryCache, cols[0].Trim());
            int layer = scenery.zLayer;

            //create a list of scenery for z layer if neccessary
            if (!spawnTable[columnIndex].sceneryPools.ContainsKey(scenery.zLayer))
            {
                spawnTable[columnIndex].sceneryPools.Add(scenery.zLayer, new Scenery[0]);
            }
            if (!nextScenerySpawnTime.ContainsKey(layer))
            {
                // Time 0 makes the layer due on the first frame.
                nextScenerySpawnTime.Add(layer, 0);
            }

            //add scenery for level
            int numAppearances = int.Parse(cols[columnIndex].Trim());

            // Appends numAppearances copies of the scenery: a pool of 3 with a count of 2 becomes
            // 5 long, with the new entries at 3 and 4. A count of 0 adds nothing but still
            // registers the layer.
            Scenery[] newPool = new Scenery[spawnTable[columnIndex].sceneryPools[layer].Length + numAppearances];
            Array.Copy(spawnTable[columnIndex].sceneryPools[layer], newPool, spawnTable[columnIndex].sceneryPools[layer].Length);

            for (int count = 0; count < numAppearances; count++)
            {
                newPool[spawnTable[columnIndex].sceneryPools[layer].Length + count] = scenery;
            }
            spawnTable[columnIndex].sceneryPools[layer] = newPool;
        }
    }

    private Scenery getSceneryFromCache(Dictionary<string, Scenery> sceneryCache, string sceneryName)
    {
        Scenery result;
        if (sceneryCache.ContainsKey(sceneryName))
        {
            result = sceneryCache[sceneryName];
        }
        else
        {
            result = Resources.Load("Scenery/" + sceneryName, typeof(Scenery)) as Scenery;
            sceneryCache.Add(sceneryName, result);
        }
        return result;
    }

    /// <summary>
    /// The default table is always read; the advanced one only when a path is set.
    /// </summary>
    private void readWaveSpawnTables()
    {
        readWaveSpawnTable(Resources.Load("WaveSpawnTable", typeof(TextAsset)) as TextAsset, spawnTableNoob);
        if (!String.IsNullOrEmpty(AdvancedWaveSpawnTable))
        {
            readWaveSpawnTable(Resources.Load(AdvancedWaveSpawnTable, typeof(TextAsset)) as TextAsset, spawnTableAdvanced);
        }
        
        // If the GameMode is intended for advanced players and the bugfixes are avaiable, use the advanced table
        // Otherwise default back to the easy table
        if (PersistentState.Instance.IsAdvanced && !String.IsNullOrEmpty(AdvancedWaveSpawnTable))
        {
            spawnTable = spawnTableAdvanced;
        }
        else
        {
            spawnTable = spawnTableNoob;
        }
    }

    /// <summary>
    /// Header line skipped; column 0 names a WaveConfiguration resource and each level column gives
    /// its weight. Blank cells are skipped, but each column still creates its level entry.
    /// </summary>
    private void readWaveSpawnTable(TextAsset waveSpawnTable, Dictionary<int, ArcadeSpawnTable> destinationSpawnTable)
    {
        waveConfigCache = new Dictionary<string, WaveConfiguration>();
        string[] lines = waveSpawnTable.text.Replace("\r\n", "\n")
                                            .Replace("\r", "\n")
                                            .Split('\n');
        bool firstLine = true;

        foreach (string line in lines)
        {
            if (firstLine)
            {
                firstLine = false;
                continue;
            }

            string[] cols = line.Split('\t');
            for (int columnIndex = 1; columnIndex < cols.Length; ++columnIndex)
            {
                //create a spawntable for level if neccessary
                if (!destinationSpawnTable.ContainsKey(columnIndex))
                {
                    destinationSpawnTable.Add(columnIndex, new ArcadeSpawnTable());
                }

                if (String.IsNullOrEmpty(cols[columnIndex]) || cols[columnIndex].Trim() == String.Empty)
                {
                    continue;
                }

                string waveConfigName = cols[0].Trim();

                WaveConfiguration waveConfig;
                if (waveConfigCache.ContainsKey(waveConfigName))
                {
                    waveConfig = waveConfigCache[waveConfigName];
                }
                else
                {
                    waveConfig = Resources.Load("Wave Configurations/" + waveConfigName, typeof(WaveConfiguration)) as WaveConfiguration;
                    waveConfigCache.Add(waveConfigName, waveConfig);
                }

                // int.Parse throws on a cell that is not an integer.
                int numAppearances = int.Parse(cols[columnIndex].Trim());
                // Appends numAppearances copies, growing the pool the same way as the scenery
                // pools.
                WaveConfiguration[] newPool = new WaveConfiguration[destinationSpawnTable[columnIndex].waveConfigPool.Length + numAppearances];
                Array.Copy(destinationSpawnTable[columnIndex].waveConfigPool, newPool, destinationSpawnTable[columnIndex].waveConfigPool.Length);
                for (int count = 0; count < numAppearances; count++)
                {
                    newPool[destinationSpawnTable[columnIndex].waveConfigPool.Length + count] = waveConfig;
                }
                destinationSpawnTable[columnIndex].waveConfigPool = newPool;
            }
        }
    }
}
