/*
 * Keeps a fixed pool of 40 block objects along the fretboard and shows one per beat of the tempo
 * track, reusing blocks as playback moves on. ReloadSparseBlocks builds the beat-to-slot map and
 * lays out the first beats. After that, each Update colors the shared rod and moves a window of
 * beats around the current one. Slots whose beats left the window are freed, and free slots go to
 * beats that entered it. SetBlockForGridObject places one block and keeps the two index maps in
 * step. A spacing-change message sets a flag that makes the next update re-place every block in
 * the window.
 */
using UnityEngine;
using LanleTor;
using System;

public class BeatGridObjects : MonoBehaviour 
{
    /// <summary>
    /// Pool slots are created once and reused, and a slot's index is the pool id used by both maps
    /// below.
    /// </summary>
    GameObject[] gridObjects;
    public Transform gridObjectsParent;
    public GameObject gridObjectPrefab;
    
    public ScoreMultiplierColorChanger rodColorChanger;
    
    TabBlocks tabBlocksReference;
    
    /// <summary>
    /// Indexed by beat id, each entry holds the pool slot showing that beat, or -1.
    /// UpdateGridObjects does nothing unless its length equals the beat count, and
    /// ReloadSparseBlocks is what sizes it.
    /// </summary>
    public int[] poolIdsCorrespondingToObjectIds;
    /// <summary>
    /// Indexed by pool slot, each entry holds the beat shown there, or -1 if the slot is free; it
    /// is kept the inverse of the map above.
    /// </summary>
    public int[] objectIdsCorrespondingToPoolIds;
    
    /// <summary>
    /// The shared rod color is set through this first pool block each frame.
    /// </summary>
    FretboardBlock singleFretboardBlockRef;
    /// <summary>
    /// Set by the message handler and cleared at the end of UpdateGridObjects, so one spacing
    /// change re-places blocks exactly once.
    /// </summary>
    bool                spacingHasChanged = false;
    /// <summary>
    /// Starts at -1 so the first window never matches it and always gets laid out.
    /// </summary>
    int previousMinBeatId = -1;
    /// <summary>
    /// Index of the first beat whose time is after the playback position; it keeps its last value
    /// when no beat is.
    /// </summary>
    int currentBeatId;
    
    // Use this for initialization
    void Start () 
    {
        if( gridObjectsParent == null )
            gridObjectsParent = this.gameObject.transform;
        
        tabBlocksReference = SingletonBehaviour<TabBlocks>.GetInstance();
        
        CreateGridObjectsPool();
        
        // The handler must be removed in OnDestroy so a destroyed component is not called.
        MessageHandler.Register(MessageHandler.MessageType.FretboardSpacingChanged, this.HandleFretboardSpacingChanged);
    }
    
    void OnDestroy()
    {  
        MessageHandler.Unregister(MessageHandler.MessageType.FretboardSpacingChanged, this.HandleFretboardSpacingChanged);
    }
    
    void SetRodColoring( Color color )
    {
        if( singleFretboardBlockRef != null  )
        {
            singleFretboardBlockRef.SetSharedRodColor( color );
        }
    }
    
    void HandleFretboardSpacingChanged( UnityEngine.Object obj,  string info)
    {   
        spacingHasChanged = true;
    }
    // Update is called once per frame
    void Update () 
    {
        SetRodColoring( rodColorChanger.currentColor );
        
        UpdateGridObjects();
    }
    
    public float GetBlocksTopYPosition()
    {
        return transform.localPosition.y + gridObjectPrefab.transform.localScale.y;
    }
    
    void SetBeatBlockRodActive( int beatId, bool active )
    {
        // Negative beat ids and beats with no slot (-1) are skipped.
        if( beatId >= 0 )
        {
            int objectPoolId = poolIdsCorrespondingToObjectIds[ beatId ];
            if( objectPoolId >= 0 )
                gridObjects[ objectPoolId ].GetComponent<FretboardBlock>().SetRodEnabled( active );
        }
    }
    
    void CreateGridObjectsPool()
    {
        int poolSize = 40;

        if( gridObjects == null )
        {
            gridObjects = new GameObject[poolSize];
            
            for( int i = 0; i < gridObjects.Length; i++ )
            {
                gridObjects[i] = (GameObject)Instantiate( gridObjectPrefab );
                gridObjects[i].transform.localPosition = Vector3.zero;
                gridObjects[i].transform.localRotation = Quaternion.identity;
                gridObjects[i].transform.parent = gridObjectsParent;
                gridObjects[i].SetActive(false);
                
            }
        }
        else if( gridObjects.Length < poolSize )
        {
            // Growing keeps the existing objects and only creates the missing slots.
            GameObject[] tempObjects = new GameObject[ poolSize ];
            int i = 0;
            for( ; i < gridObjects.Length; i++ )
            {
                tempObjects[ i ] = gridObjects[ i ];
            }
            for( ;i < tempObjects.Length; i++ )
            {
                tempObjects[i] = (GameObject)Instantiate( gridObjectPrefab );
                tempObjects[i].transform.localPosition = Vector3.zero;
                tempObjects[i].transform.localRotation = Quaternion.identity;
                tempObjects[i].transform.parent = gridObjectsParent;
                tempObjects[i].SetActive(false);
            }
            
            gridObjects = tempObjects;
        }    
        // This array is reallocated on every call with all entries 0, so ReloadSparseBlocks sets
        // them to -1 before any lookup.
        objectIdsCorrespondingToPoolIds = new int[ gridObjects.Length ];

        float spanWidth = tabBlocksReference.gtrStringsRef.GetStringsSpanWidth();

        // Scaling the parent on z stretches every block across the width of the strings.
        gridObjectsParent.localScale = new Vector3( 1f, 1f, spanWidth );  
        singleFretboardBlockRef = gridObjects[ 0 ].GetComponent<FretboardBlock>();
    }
    
    void UpdateGridObjects()
    {    
        TempoTrack track = ExerciseAPI.getTempoTrack();
        if( track == null )
            return;

        float[] beatPositions = track.GetBeatPositions();
        if( beatPositions == null )
            return;
        
        int beatPositionsLength = beatPositions.Length;

        if( beatPositions.Length == 0 )
            return;
        
        if( poolIdsCorrespondingToObjectIds.Length != beatPositionsLength )
            return;
        
        float currentPlaybackPosition = tabBlocksReference.BlocksPlaybackPositionTime;
        
        for( int i = 0; i < beatPositions.Length; i++ )
        {
            if( beatPositions[ i ] > currentPlaybackPosition )
            {
                currentBeatId = i;
                break;
            }
        }

        // Half the pool is kept behind the current beat: with 40 slots, currentBeatId 50 gives
        // minBeatId 30 and maxBeatId 69, clamped to the last beat.
        int neededObjects = gridObjects.Length >> 1;

        int minBeatId = currentBeatId - neededObjects;
        if( minBeatId < 0 )
            minBeatId = 0;
        
        // The layout is skipped while the window start stays the same, unless spacing changed.
        if( previousMinBeatId == minBeatId && spacingHasChanged == false )
            return;
        
        previousMinBeatId = minBeatId;

        int maxBeatId = minBeatId + gridObjects.Length - 1;
        if( maxBeatId >= beatPositionsLength )
            maxBeatId = beatPositionsLength - 1;
        
        if( poolIdsCorrespondingToObjectIds.Length != beatPositionsLength )
            return;
        
        // Slots whose beats fell outside the new window are freed in both maps before any new beat
        // is assigned.
        for( int i = 0; i < objectIdsCorrespondingToPoolIds.Length; i++ )
        {
            int beatId = objectIdsCorrespondingToPoolIds[ i ];
            if( beatId != -1 )
            {
                if( beatId < minBeatId || beatId > maxBeatId )
                {
                    objectIdsCorrespondingToPoolIds[ i ] = -1;
                    poolIdsCorrespondingToObjectIds[ beatId ] = -1;
                }    
            }
        }
        
        // Beats without a slot take the first free one, while beats that already have a slot are
        // only re-placed after a spacing change.
        for( int i = minBeatId; i <= maxBeatId; i++ )
        {
            if( poolIdsCorrespondingToObjectIds[ i ] == -1 )
            {
                int freeId = -1;
                
                for( int j = 0; j < objectIdsCorrespondingToPoolIds.Length; j++ )
                {
                    if( objectIdsCorrespondingToPoolIds[ j ] == -1 )
                    {
                        freeId = j;
                        break;
                    }
                }
                
                if( freeId == -1 )
                {
                    Debug.LogError("No free block for beat id " + i );
                }
                
                SetBlockForGridObject( freeId, i );
            }
            else
            {
                if( spacingHasChanged )
                    SetBlockForGridObject( poolIdsCorrespondingToObjectIds[ i ], i );
            }
        }  
        
        spacingHasChanged = false;     
    }
    
    public int GetCurrentBeatId()
    {
        // currentBeatId is the first beat after the playback time, so one less is the beat being
        // played: beats at 0, 0.5 and 1.0 with time 0.7 give 2, so this returns 1.
        return currentBeatId - 1;
    }
    
    public GameObject GetBeatBlockForBeatId( int beatId )
    {
        if( poolIdsCorrespondingToObjectIds == null )
            return null;
        
        if( gridObjects == null )
            return null;
        
        if( beatId < 0 || beatId >= poolIdsCorrespondingToObjectIds.Length )
            return null;
        
        int poolId = poolIdsCorrespondingToObjectIds[ beatId ];
        
        if( poolId < 0 || poolId >= gridObjects.Length )
            return null;

        return gridObjects[ poolId ];
    }
    
    public float GetTimeForBeatId( int beatId )
    {
        TempoTrack track = ExerciseAPI.getTempoTrack();
        if( track == null )
            return 0f;
        
        float[] beatPositions = track.GetBeatPositions();
        
        return beatPositions[ beatId ];
    }
    
    public bool ReloadSparseBlocks()
    {
        CreateGridObjectsPool();
        
        if( gridObjects[0] == null )
            return false;
        
        TempoTrack track = ExerciseAPI.getTempoTrack();
        if( track == null )
            return false;
        
        float[] beatPositions = track.GetBeatPositions();
        if( beatPositions == null )
            return false;
        
        int beatPositionsLength = beatPositions.Length;
        
        // This map is resized to the beat count, which lets UpdateGridObjects run.
        poolIdsCorrespondingToObjectIds = new int[ beatPositionsLength ];
        
        for( int i = 0; i < poolIdsCorrespondingToObjectIds.Length; i++ )
        {
            poolIdsCorrespondingToObjectIds[ i ] = -1;
        }
        
        for( int i = 0; i < objectIdsCorrespondingToPoolIds.Length; i++ )
        {
            objectIdsCorrespondingToPoolIds[ i ] = -1;
        }
        
        int firstObjectCount = gridObjects.Length;
        
        if( beatPositionsLength < firstObjectCount )
        {
            firstObjectCount = beatPositionsLength;
        }
        
        // The first beats are shown in pool order, slot i for beat i, up to the pool size or the
        // beat count.
        for( int i = 0; i < firstObjectCount; i++ )
        {
            SetBlockForGridObject( i, i );
        }
        
        return true;
    }
    
    void SetBlockForGridObject( int blockIndex, int beatIndex )
    {    
        TempoTrack track = ExerciseAPI.getTempoTrack();
        if( track == null )
            return;

        float[] beatPositions = track.GetBeatPositions();
        
        float beatTime = beatPositions[ beatIndex ];

        // The last beat has no next beat, so its length is taken as 0.1 seconds.
        float nextBeatTime = beatTime + 0.1f;

        if( beatIndex + 1 < beatPositions.Length )
        {
            nextBeatTime = beatPositions[ beatIndex + 1 ];
        }

        PlaybackTimeTo3DPositionMapper mapper = tabBlocksReference.TimeToPositionMapper;
        float beatTimePosition = mapper.GetPositionForPlaybackTime( beatTime );
        
        float nextBeatPosition = mapper.GetPositionForPlaybackTime( nextBeatTime );
        float beatLength = nextBeatPosition - beatTimePosition;
        
        if( gridObjects[ blockIndex ].activeInHierarchy == false )
        {
            gridObjects[ blockIndex ].SetActive(true);            
        }
        
        Vector3 newObjectPosition = Vector3.zero;
        
        // The block covers its beat plus 0.05 and is centered on it: positions 10 and 14 give
        // length 4.05, x 12.025 and x scale 4.05.
        beatLength += 0.05f;
        newObjectPosition.x = beatTimePosition + 0.5f * beatLength;
        
        gridObjects[ blockIndex ].transform.localPosition = newObjectPosition;
        gridObjects[ blockIndex ].transform.localScale = new Vector3( beatLength, 1f, 1f );
        gridObjects[ blockIndex ].transform.localRotation = Quaternion.identity;
        
        // Get measure number
        int measureId = track.GetMeasureIndexForBeatId( beatIndex );
        // Measure parity alternates the basic coloring, so blocks of neighboring measures differ.
        int evenOrOdd = measureId % 2;
        
        gridObjects[ blockIndex ].GetComponent<FretboardBlock>().SetBasicColoring( (evenOrOdd == 0 ) );
        
        poolIdsCorrespondingToObjectIds[ beatIndex ] = blockIndex;
        objectIdsCorrespondingToPoolIds[ blockIndex ] = beatIndex;
        
        // The rod is enabled only when this beat is the bar's start index for its measure.
        SetBeatBlockRodActive( beatIndex, track.GetBarStartIndices()[ measureId ] == beatIndex );
    }
    
    
}
