/*
 * Defines evaluator enums, several of which rely on aliases, gaps or trailing count members.
 */
namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Numbered from 0 in declaration order: four single-note ids, three chord ids and four
    /// percussion ids.
    /// </summary>
    public enum singleNoteThreshId { pointsThr, punchThr, relativePunchThr, micLevelAfterCrosstalkThr
    }

    public enum chordThreshId { pointsThr, punchThr, micLevelAfterCrosstalkThr
    }

    public enum percussionThreshId { onsetThr, decayRateThr, nonTonalityThr, micLevelThr
    }

    public enum songFeatureId
    {
        biasTerm, noteDIByString, noteDIByStringDiff, noteSequenceIsNew, noteDIByFret, noteDIByFretDiff,
        chordActiveStringCount, chordIsNew, chordDIByFret, chordDIByFretDiff,
        /// <summary>
        /// Equals the number of features before it, which is 10, since biasTerm is 0 and
        /// chordDIByFretDiff is 9.
        /// </summary>
        totalFeatureCount
    }

    // type of the single track action:
    public enum ActionType : sbyte
    {
        none = -1,
        /// <summary>
        /// Disabled aliases none, so both are -1.
        /// </summary>
        Disabled = none,
        strumAny,
        upStrum,
        downStrum,
        /// <summary>
        /// Alias of downStrum, which is 2; numbering continues from it, so mutedStrum is 3 and
        /// trainStrumNull is 9.
        /// </summary>
        down = downStrum,
        mutedStrum,
        pick,
        trainStrum,
        percussiveEvent,

        trainPick,
        trainPickNull,
        trainStrumNull,
    };

    public enum EvaluationMode
    {
        performingExercise, waitForNote,
        /// <summary>
        /// Both alias performingExercise, which is 0; waitForNote is 1.
        /// </summary>
        advanceAlways = performingExercise,
        global = performingExercise
    }

    public enum BendEvaluationMode
    {
        /// <summary>
        /// Starts at 1, so the default value 0 matches no member.
        /// </summary>
        performingExercise = 1,
        bendTrainer = 2,
    }

    public enum ExpressionType
    {
        none = -1,
        bend,
        bendHold,
        bendRelease,
        bendHoldRelease,
        preBendRelease,
        preBendHoldRelease,
        bendReleaseBendRelease,

        /// <summary>
        /// Counts the expression types before it, which is 7.
        /// </summary>
        expressionTypeCount
    }

    public enum BendState
    {
        bendStart,
        upTransition,
        bendGoal,
        bendGoalTail,
        downTransition,
        releaseGoal,
        releaseGoalTail,

        preBendStart
    }

    public enum ChordType
    {
        unknown = -1,
        none,

        /// <summary>
        /// Skips 1; numbering then runs from minor 3 through octave 12, then singleNote 13,
        /// interval 14 and sevenAddEleventh 15.
        /// </summary>
        addTwo = 2,
        minor,
        major,
        susFour,
        diminished,
        power,
        augmented,
        sixth,
        seventh,
        majSeventh,
        octave,

        singleNote,
        interval,

        sevenAddEleventh,
    }
}
