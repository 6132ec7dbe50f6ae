/*
 * Plays layered ambient sound and music. Play starts the idle music with two silent combat layers
 * and the outside ambient loop, and Update, which runs only while playing, does everything else
 * each frame. It crossfades between two ambient sources when this object's position changes
 * between popped (underground) and not. It fires random one-shots picked from tiles reported
 * through TileBecameVisible and TileBecameInVisible, and it raises or lowers the combat layers
 * from the state of the local player's units. wasUnderground is shared by Update and the one-shot
 * coroutine, which matches each tile against it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AmbientSounds : MonoBehaviour 
{
    public AudioSource ambientTrack1;
    public AudioSource ambientTrack2;
    public AudioSource randomSource;

    public AudioSource musicSourceBase;
    public AudioSource musicSourceCombat1;
    public AudioSource musicSourceCombat2;

    public AudioClip outsideTrack;
    public AudioClip undergroudTrack;

    public AudioClip idleMusic;
    public AudioClip combatMusic1;
    public AudioClip combatMusic2;

    private bool wasUnderground;

    /// <summary>
    /// Holds the tiles currently reported visible, sampled at random for one-shots.
    /// visibleTilesIndexes maps each tile to its slot here so that removal can swap in the last
    /// element instead of shifting the list, and the two collections must always change together.
    /// </summary>
    private List<TileMetadata> visibleTiles = new List<TileMetadata>(2000);
    private Dictionary<TileMetadata, int> visibleTilesIndexes = new Dictionary<TileMetadata, int>();

    /// <summary>
    /// Holds one countdown per random-sound channel, sized in Awake from randomChannelCount. That
    /// count must not grow after Awake, or the loop in Update runs past the array.
    /// </summary>
    private float[] nextRandomSoundTimer;
    public int randomChannelCount = 10;
    private float nextRandomTerrainSoundTimer = 5;

    private AudioSource fadeTarget;
    /// <summary>
    /// A value of -1 means no crossfade is running; otherwise the counter falls from 1 to 0 and is
    /// the volume of the outgoing ambient source.
    /// </summary>
    private float fadeCounter = -1;
    public float fadeTime = 2f;

    private bool enemySeen;
    private bool shooting;

    public AmbientSoundSet[] ambientSoundSets;
    private bool playing;

    private static AmbientSounds instance;

    public static AmbientSounds GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;

        // Integer Random.Range excludes its maximum, so the first terrain sound comes after 1 to 7
        // seconds and each channel starts at 1 to 14 seconds, which staggers the first one-shots.
        nextRandomTerrainSoundTimer = Random.Range(1, 8);
        nextRandomSoundTimer = new float[randomChannelCount];
        for(int i=0; i<randomChannelCount; i++)
        {
            nextRandomSoundTimer[i] = Random.Range(1, 15);
        }
    }

    public void Play()
    {
        playing = true;
        if(idleMusic != null)
        {
            musicSourceBase.clip = idleMusic;
            musicSourceBase.Play();

            // The combat layers start together with the base track at volume 0, so they stay in
            // step with it and Update only has to raise their volume.
            musicSourceCombat1.clip = combatMusic1;
            musicSourceCombat1.volume = 0;
            musicSourceCombat1.Play();

            musicSourceCombat2.clip = combatMusic2;
            musicSourceCombat2.volume = 0;
            musicSourceCombat2.Play();
        }

        fadeTarget = ambientTrack1;
        fadeTarget.clip = outsideTrack;
        fadeTarget.Play();


    }

    /// <summary>
    /// Play must have run first, because fadeTarget is only assigned there.
    /// </summary>
    public void Stop()
    {
        fadeTarget.Stop();

        musicSourceBase.Stop();
        musicSourceCombat1.Stop();
        musicSourceCombat2.Stop();

        playing = false;
    }

    void Update()
    {
        if (!playing)
            return;

        bool underground = RoofPoppingManager.GetInstance().IsTerrainPoppedAtPosition(transform.position);
        if (wasUnderground != underground)
        {
            // On a flip, the idle ambient source gets the matching clip at volume 0 and becomes
            // fadeTarget, and the counter restarts at 1 to begin the crossfade.
            fadeCounter = 1;
            AudioSource target = fadeTarget == ambientTrack1 ? ambientTrack2 : ambientTrack1;
            target.clip = underground ? undergroudTrack : outsideTrack;
            target.volume = 0;
            target.Play();
            fadeTarget = target;
        }
        wasUnderground = underground;

        if(fadeTarget != null && fadeCounter != -1)
        {
            // Unscaled time keeps the fade independent of Time.timeScale. With fadeTime 2 at 60
            // fps, the counter drops about 0.0083 per frame and reaches 0 after 2 seconds, and
            // throughout the fade the two volumes sum to 1.
            fadeCounter -= Time.unscaledDeltaTime / fadeTime;
            fadeCounter = Mathf.Clamp(fadeCounter, 0, 1);
            fadeTarget.volume = 1 - fadeCounter;
            AudioSource target = fadeTarget == ambientTrack1 ? ambientTrack2 : ambientTrack1;
            target.volume = fadeCounter;

            if(fadeCounter <= 0)
            {
                fadeCounter = -1;
                target.Stop();
            }
        }

        // A channel re-arms only while some tile is visible. With none visible, every timer keeps
        // going negative, and all channels fire on the first frame a tile appears. Each re-arm
        // delay is 8 to 14 seconds.
        for(int i=0; i<randomChannelCount; i++)
        {
            nextRandomSoundTimer[i] -= Time.unscaledDeltaTime;
            if (visibleTiles.Count > 0 && nextRandomSoundTimer[i] <= 0)
            {
                nextRandomSoundTimer[i] = Random.Range(8, 15);
                StartCoroutine(FindAndPlayRandomSound());
            }
        }
        //Terrain specific random sounds
        nextRandomTerrainSoundTimer -= Time.unscaledDeltaTime;
        if (nextRandomTerrainSoundTimer <= 0)
        {
            // These sounds come from set 0 whatever tiles are visible, so ambientSoundSets needs
            // an element 0 whose list for the current state is not empty.
            nextRandomTerrainSoundTimer = Random.Range(8, 15);
            if(underground){
                randomSource.PlayOneShot(ambientSoundSets[0].ambientSoundsUnderground[Random.Range(0, ambientSoundSets[0].ambientSoundsUnderground.Count)]);
            }
            else
            {
                randomSource.PlayOneShot(ambientSoundSets[0].ambientSoundsOutside[Random.Range(0, ambientSoundSets[0].ambientSoundsOutside.Count)]);
            }
        }

        //Combat music
        if(GameManager.GetInstance() != null && Utilities.EveryXSeconds("CombatMusicStateCheck", 0.5f, false))
        {
            enemySeen = false;
            shooting = false;
            if (!GUIManager.GetInstance().cutScenePlaying)
            {
                foreach (UnitController unit in GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units)
                {
                    if (!unit.IsAlive())
                        continue;

                    if (unit.IsAttacking() || unit.IsAttackPending())
                    {
                        shooting = true;
                    }

                    int numFoes;
                    int numFriends;
                    // Only the call's boolean result is used; the friend and foe counts are
                    // discarded.
                    if (LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, false, out numFriends, out numFoes))
                    {
                        enemySeen = true;
                    }

                    if (enemySeen && shooting)
                    {
                        break;
                    }
                }
            }
        }

        //Enemy seen
        if(enemySeen && musicSourceCombat1.volume < 1)
        {
            musicSourceCombat1.volume += Time.unscaledDeltaTime / 5;
        }
        else if(!enemySeen && musicSourceCombat1.volume > 0)
        {
            musicSourceCombat1.volume -= Time.unscaledDeltaTime / 5;
        }

        //Unit is attacking
        if (enemySeen && shooting && musicSourceCombat2.volume < 1)
        {
            // Layer 2 rises in a quarter second and pulls layer 1 up to the same level. It fades
            // out only when no unit is shooting, so shooting without a seen enemy holds it at its
            // current level.
            musicSourceCombat2.volume += Time.unscaledDeltaTime * 4;
            musicSourceCombat1.volume = musicSourceCombat2.volume;
        }
        else if (!shooting && musicSourceCombat2.volume > 0)
        {
            musicSourceCombat2.volume -= Time.unscaledDeltaTime / 5;
        }
    }

    /// <summary>
    /// Tries random visible tiles, one per frame, until one matches the listener's underground
    /// state and has clips for it. The tries counter ends the search after six tiles have been
    /// examined.
    /// </summary>
    IEnumerator FindAndPlayRandomSound()
    {
        bool matchFound = false;
        int tries = 0;
        while(!matchFound && visibleTiles.Count > 0)
        {
            TileMetadata tile = visibleTiles[Random.Range(0, visibleTiles.Count)];
            if(tile == null)
            {
                yield return null;
            }
            if(tries++ > 5)
            {
                break;
            }

            // A tile counts as underground when it sits no more than 0.5 above the terrain height
            // at its position. With a height of 3, a tile at y 3.4 is underground and one at y 3.6
            // is not.
            bool tileUnderground = TerrainSurface.GetInstance().GetHeightAtLocation(tile.transform.position) + 0.5f >= tile.transform.position.y;
            // The tile type's numeric value minus 1 indexes ambientSoundSets, so each set's
            // position in the array must equal that value minus 1.
            if (!wasUnderground && wasUnderground == tileUnderground && tile.ambientSoundType != AmbientSoundSetID.None && ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsOutside.Count > 0)
            {
                matchFound = true;
                randomSource.PlayOneShot(ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsOutside[Random.Range(0, ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsOutside.Count)]);
            }else if(wasUnderground && wasUnderground == tileUnderground && tile.ambientSoundType != AmbientSoundSetID.None && ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsUnderground.Count > 0)
            {
                matchFound = true;
                randomSource.PlayOneShot(ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsUnderground[Random.Range(0, ambientSoundSets[(int)tile.ambientSoundType - 1].ambientSoundsUnderground.Count)]);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Ignores null, inactive and already listed tiles, then appends the tile and records its slot.
    /// </summary>
    public void TileBecameVisible(TileMetadata tile)
    {
        if(tile != null && tile.gameObject.activeInHierarchy && !visibleTilesIndexes.ContainsKey(tile))
        {
            visibleTilesIndexes.Add(tile, visibleTiles.Count);
            visibleTiles.Add(tile);
        }
    }

    /// <summary>
    /// Removal swaps in the last tile: with [A, B, C], removing A copies C into slot 0, sets C's
    /// index to 0, drops the last slot to leave [C, B], then forgets A. The dictionary entry is
    /// removed last because, when the tile is itself the last element, the reindexing step would
    /// otherwise add it back.
    /// </summary>
    public void TileBecameInVisible(TileMetadata tile)
    {
        if (visibleTilesIndexes.ContainsKey(tile))
        {
            int index = visibleTilesIndexes[tile];

            visibleTiles[index] = visibleTiles[visibleTiles.Count - 1];
            visibleTilesIndexes[visibleTiles[visibleTiles.Count - 1]] = index;

            visibleTiles.RemoveAt(visibleTiles.Count - 1);

            visibleTilesIndexes.Remove(tile);

        }
    }
}

/// <summary>
/// AmbientSounds looks these sets up by their position in the array, not by ID.
/// </summary>
[System.Serializable]
public class AmbientSoundSet
{
    public AmbientSoundSetID ID;
    public List<AudioClip> ambientSoundsOutside;
    public List<AudioClip> ambientSoundsUnderground;
}
