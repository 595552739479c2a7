using UnityEngine;

namespace Drasaren.WelEvaluator
{

// Bend evaluator evaluates a bend (type, pitch and pitch onset time) via a Viterbi algorithm
// over state models of bend types.
// bend types are defined in BendPrototype class and created in CreateBendPrototypes().

public class BendEvaluator
{
        /// <summary>
        /// Used twice: as the per-bin entry threshold in the forward pass and as the check on every
        /// backtracked frame, both relative to that frame's reference salience.
        /// </summary>
        private const float bend_viterbi_bias_ = 0.7f;                   // ratio to the maximal salience, higher -> less fuzzy

// tuning of the output of single frames
        private const float fuzzy_salience_weight_ = 0.0f;               // weight of fuzzy salience
        /// <summary>
        /// Early stop once a frame's reference salience falls below this share of the maximum over
        /// the first bend_salience_back_ frames; e.g. a maximum of 2.0 stops below 0.8.
        /// </summary>
        private const float pf_signal_shape_th = 0.4f;							// ratio to the maximal salience

        private const float default_bend_eval_period_ = 0.15f;						// in sec

// extra frames for viterbi backtracking
        private const int bend_viterbi_back_ = 5;
// frames over which the global salience maximum is collected
        private const int bend_salience_back_ = 10;



//-----------------------------------------------------------------------------
// input : bend evaluation mode
private BendEvaluationMode bend_eval_mode;

// helper for cases when bend should not be evaluated as bend
private bool force_bend_ = false;

//-----------------------------------------------------------------------------
// input : evaluation period after the onset; in sec
private float bend_eval_period_;

//-----------------------------------------------------------------------------
// Bend prototypes
private BendPrototype[] bend_prototypes = null;
/// <summary>
/// Copies with states expanded into single-frame states; only these drive the Viterbi, while
/// bend_prototypes only marks which types are bends.
/// </summary>
private BendPrototype[] modified_bend_prototypes = null;

// number of analyzed frames
private int viterbi_backtrack_max_frame_count_;

// state limits
private BendStateLimits[] state_limits_ = null;

// frame-wise best position of every state
private sbyte[] state_max_positions_;

// frame-by-frame viterbi forward variables
private float[] delta_cur = null;

// frame-wise viterbi pointers to previous states
private sbyte[] sftd_targets = null;

// frame-wise viterbi pointers to previous positions
private sbyte[] pp_viterbi;

// frame-wise reference salience
private float[] frame_reference_salience_;

//-----------------------------------------------------------------------------
// final viterbi variables
private float[] viterbi_forward_variable_final_ = null;
/// <summary>
/// The final arrays are indexed by frame offset from the onset and are written only by backtracking
/// with fill_final_arrays set.
/// </summary>
private float[] viterbi_path_frame_values_final_;
private int[] viterbi_state_index_final_;
private int[] viterbi_forward_variable_index_final_ = null;

//-----------------------------------------------------------------------------
// limits of the analysis range
private int viterbi_back_limits_1_;
/// <summary>
/// These count salience bins around the base pitch, not frames: from base_pitch_index -
/// viterbi_back_limits_1_ up to base_pitch_index + analysis_fwd_frame_count_.
/// </summary>
private int analysis_fwd_frame_count_;
private int analysis_all_frame_count_;

//-----------------------------------------------------------------------------
// inter-mediate results
private bool analysis_init_completed_;
/// <summary>
/// Once the first is set while the second is still false, the forward analysis stops and the bend
/// position becomes -1.
/// </summary>
private bool global_salience_max_onset_base_criterion_;
private bool global_salience_max_hold_criterion_;

// onset frame index (frame with the best salience maximum in this note)
private int onset_frame_index_;
private float onset_frame_salience_max_;

// last analyzed frame
private int current_frame_index_;
// first frame with a positive score of the last state
private int ongoing_max_index_;
// last frame with a positive score of the last state
private int analysis_last_frame_index_;
// next state which is a target of the bend
private int current_target_state_;

// global salience maximum over the first frames
private float global_salience_max_previous_ = -1f;

/// <summary>
/// About 1e-19; it keeps the divisions in analyzeNoteStart defined when a denominator is zero,
/// without noticeably changing other results.
/// </summary>
private readonly float epsilon_ = 0.1f * Mathf.Sqrt(1.17549435e-36f);



//..........................................................................................................
// init bend evaluator
public BendEvaluator(int analysis_back_frame_count, float analysis_period, float eval_period, BendEvaluationMode mode)
{
    bend_eval_mode = mode;
    bend_eval_period_ = eval_period;

    // initialize bend prototype object first
    CreateBendPrototypes();

    // initialize limits for state frames
    int max_states_count = -1;
    // Shared buffers are sized for the prototype with the most states, so any bend type fits.
    for (int i = 0; i < modified_bend_prototypes.Length; i++)
    {
        if (modified_bend_prototypes[i] != null && max_states_count < modified_bend_prototypes[i].bend_states_count_)
        {
            max_states_count = modified_bend_prototypes[i].bend_states_count_;
        }
    }

    state_limits_ = new BendStateLimits[max_states_count];
    for (int i = 0; i < max_states_count; i++)
    {
        state_limits_[i] = new BendStateLimits();
    }

    // limits
    viterbi_back_limits_1_ = analysis_back_frame_count - 1;
    // Example: analysis_back_frame_count 8 gives 7 bins below the base pitch, 31 above and 39 in
    // all (5 × 8 - 1).
    analysis_fwd_frame_count_ = 4 * analysis_back_frame_count - 1;
    analysis_all_frame_count_ = viterbi_back_limits_1_ + 1 + analysis_fwd_frame_count_;

    // Frames kept for backtracking; e.g. a 0.15 s period at 0.01 s per frame gives 15 + 5 = 20.
    // Every per-frame array below is sized by this.
    viterbi_backtrack_max_frame_count_ = Mathf.CeilToInt(bend_eval_period_ / analysis_period) + bend_viterbi_back_;

    //create viterbi variables
    state_max_positions_ = new sbyte[max_states_count * viterbi_backtrack_max_frame_count_];

    // Only the current and previous frame's scores are needed, selected by frame parity; the
    // pointer tables below keep every frame for backtracking.
    delta_cur = new float[analysis_all_frame_count_ * max_states_count * 2];                        // two halves used as current and the previous one
    // Bin positions and state indices are stored as sbyte, so they must fit in 0..127.
    sftd_targets = new sbyte[analysis_all_frame_count_ * max_states_count * viterbi_backtrack_max_frame_count_];
    pp_viterbi = new sbyte[analysis_all_frame_count_ * max_states_count * viterbi_backtrack_max_frame_count_];

    // frame-wise viterbi variables
    viterbi_forward_variable_final_ = new float[viterbi_backtrack_max_frame_count_];
    viterbi_path_frame_values_final_ = new float[viterbi_backtrack_max_frame_count_];
    frame_reference_salience_ = new float[viterbi_backtrack_max_frame_count_];
    viterbi_state_index_final_ = new int[viterbi_backtrack_max_frame_count_];
    viterbi_forward_variable_index_final_ = new int[viterbi_backtrack_max_frame_count_];
}


// after init, evaluation mode can change, if desired
public void SetBendEvaluationMode(BendEvaluationMode mode)
{
    bend_eval_mode = mode;
}


// creates prototypes of all expression types which are bends
private void CreateBendPrototypes()
{
    // Indexed by ExpressionType value; only the first 7 values are tried. Non-bend types stay
    // null, which EvaluateBend treats as "not a bend".
    bend_prototypes = new BendPrototype[7];

    Expression expression = new Expression(ExpressionType.none, 0f);
    for (int i = 0; i < 7; i++)
    {
        expression.expressionType = (ExpressionType)i;
        if (expression.isBend())
        {
            bend_prototypes[i] = new BendPrototype((ExpressionType)i);
        }
    }

    // copy all values, expand states into single-frame states
    modified_bend_prototypes = new BendPrototype[bend_prototypes.Length];
    for (int i = 0; i < bend_prototypes.Length; i++)
    {
        if (bend_prototypes[i] != null)
        {
            bool modify_expression_duration = true;
            modified_bend_prototypes[i] = new BendPrototype(bend_prototypes[i], modify_expression_duration);
        }
    }
}

//--------------------------------------------------------------------------------------------
private void FindOnsetFrameIndex(ExerciseEvent[] events, int events_count, int event_index, int start_frame_index, int boundary_frame_index, float min_time, float max_time, EvaluationMode eval_mode, FrameData[] fd, int base_pitch_index, out int onset_index, out float onset_sal_max)
{
    float user_tol = 0.0f;
    // The tolerance is half the gap to the previous event, or min_time for the first event. It is
    // capped at min_time, and a zero gap also falls back to min_time. E.g. with min_time 0.3 s, a
    // 0.4 s gap gives 0.2 s and a 1.0 s gap gives 0.3 s.
    if (event_index == 0)
    {
        user_tol = min_time;
    }
    else
    {
        user_tol = 0.5f * (events[event_index].timeInFile - events[event_index - 1].timeInFile);
    }

    //cap
    float temp = user_tol;
    float user_onset_tol;
    if (min_time < temp || temp == 0)
    {
        user_onset_tol = min_time;
    }
    else
    {
        user_onset_tol = temp;
    }

    // actual onset search
    int index = start_frame_index;
    // toi ends at the earliest frame reached by the backward walk, or stays at the start frame if
    // that frame is already outside the limit.
    int toi = start_frame_index;
    float limit_low;
    // waitForNote searches back max_time seconds from the start frame; other modes search back
    // from the event time minus the tolerance.
    if (eval_mode == EvaluationMode.waitForNote)
    {
        limit_low = fd[start_frame_index].time - max_time;
    }
    else
    {
        limit_low = events[event_index].timeInFile - user_onset_tol;
    }

    // limit back to exercise or back to some sensible number of frames
    while (fd[index].time >= limit_low && index != boundary_frame_index && fd[index].time >= 0f)
    {
        toi = index;
        index--;
        // Wraps from frame 0 to the end of the ring buffer; the walk also stops at the boundary
        // frame and at frames with negative time.
        if (index == -1)
        {
            index = fd.Length - 1;
        }
    }

    // frame back to be analyzed
    onset_index = toi;
    // initial salience max
    onset_sal_max = -1f;

    // salience range around the base pitch
    int si = Mathf.Max(base_pitch_index - viterbi_back_limits_1_, 0);
    // Salience bins searched for the peak, clamped to the salience vector;
    // CalculateFramewiseReferenceSalience uses the same window.
    int sf = Mathf.Min(base_pitch_index + analysis_fwd_frame_count_, fd[toi].salience.Length - 1);

    //--------------------------------------------------------
    if (eval_mode == EvaluationMode.global)
    {
        // limits for search of onset, should be a reasonable number of frames after the user onset
        if (event_index == events_count - 1)
        {
            temp = min_time;
        }
        else
        {
            temp = 0.5f * (events[event_index + 1].timeInFile - events[event_index].timeInFile);
        }

        // limit
        if (min_time < temp || temp == 0)
        {
            user_onset_tol = min_time;
        }
        else
        {
            user_onset_tol = temp;
        }

        // Starting at 0 means a frame replaces toi only if its peak is positive; ties keep the
        // earlier frame. The scan ends at the event time plus half the gap to the next event,
        // capped like the backward tolerance.
        onset_sal_max = 0f;
        index = toi;
        while (fd[index].time <= events[event_index].timeInFile + user_onset_tol && index != boundary_frame_index)
        {
            float sal = -1f;
            for (int i = si; i <= sf; i++)
            {
                if (sal < fd[index].salience[i])
                {
                    sal = fd[index].salience[i];
                }
            }
            if (onset_sal_max < sal)
            {
                onset_sal_max = sal;
                onset_index = index;
            }
            index++;
            if (index == fd.Length)
            {
                index = 0;
            }

        }
        return;
    }

    //--------------------------------------------------------
    if (eval_mode == EvaluationMode.waitForNote)
    {
        // waitForNote keeps the onset at the earliest frame and only measures its peak.
        for (int j = si; j <= sf; j++)
        {
            if (onset_sal_max < fd[onset_index].salience[j])
            {
                onset_sal_max = fd[onset_index].salience[j];
            }
        }
        return;
    }

    // Any other mode leaves the onset at toi with a peak of -1.
    Debug.LogError("Invalid EvaluationMode.");
}



//--------------------------------------------------------------------------------------------------------------------
// calculate frame-wise salience from a wider range
private float CalculateFramewiseReferenceSalience(int onset_index, int t, int breakpoint, int base_pitch_index, FrameData[] frames, out int max_position)
{
    // calculate index in the buffer
    int index = (onset_index + t) % frames.Length;
    int si = Mathf.Max(base_pitch_index - viterbi_back_limits_1_, 0);
    // The bin count is taken from the onset frame, so all frames must share one salience length.
    int sf = Mathf.Min(base_pitch_index + analysis_fwd_frame_count_, frames[onset_index].salience.Length - 1);

    float max = -1f;
    max_position = 0;

    // maximum search across the range
    for (int i = si; i <= sf; i++)
    {
        if (max < frames[index].salience[i])
        {
            max = frames[index].salience[i];
            max_position = i;
        }
    }

    // update global salience maximum over the first frames
    if (t < breakpoint)
    {
        // Only the first breakpoint frames feed the maximum that the early-stop test compares
        // against.
        if (global_salience_max_previous_ < max)
        {
            global_salience_max_previous_ = max;
        }
    }

    return max;
}


// check if frame salience dropped below the percentage x of the maximum salience
private bool viterbiState4LimitTest(int frame, float limit)
{
    return frame_reference_salience_[frame] < global_salience_max_previous_ * limit;
}


// viterbi backtrack from final state index to the start
private bool ViterbiBacktracking(int state_index_start, int states_num, int actual_frames, int onset_index, FrameData[] frames, int displacement, bool fill_final_arrays, bool evaluate_salience_bias)
{
    bool processed_above_th = true;

    // Starts at the best bin stored for this state at the end frame. Each step below reads the
    // pointers stored at frame actual_frames + 1, so the -1 markers at frame 0 are never followed.
    int actual_bck_state_index = state_max_positions_[state_index_start + states_num * actual_frames];
    int index = (onset_index + actual_frames) % frames.Length;
    int actual_event_index = state_index_start;

    if (fill_final_arrays)
    {
        viterbi_forward_variable_index_final_[actual_frames] = actual_bck_state_index;
        viterbi_state_index_final_[actual_frames] = actual_event_index;
        viterbi_forward_variable_final_[actual_frames] = frames[index].salience[actual_bck_state_index - displacement];
        viterbi_path_frame_values_final_[actual_frames] = frames[index].pitchFuzziness;
    }

    // Every frame of the path is checked; a single frame below 70% of its reference salience makes
    // the result false.
    if (evaluate_salience_bias && !isAboveSalienceBias(frames[index].salience[actual_bck_state_index - displacement], frame_reference_salience_[actual_frames]))
    {
        processed_above_th = false;
    }

    // viterbi backtracking
    actual_frames--;
    index = (onset_index + actual_frames) % frames.Length;
    while (actual_frames >= 0)
    {
        // update index into the bank of viterbi pointers
        int pp_index_displacement = analysis_all_frame_count_ * (actual_event_index + states_num * (actual_frames + 1));
        // previous state index in the bend state model
        actual_event_index = sftd_targets[actual_bck_state_index + pp_index_displacement];
        // previous position
        actual_bck_state_index = pp_viterbi[actual_bck_state_index + pp_index_displacement];

        if (fill_final_arrays)
        {
            // save viterbi path
            viterbi_forward_variable_index_final_[actual_frames] = actual_bck_state_index;
            viterbi_state_index_final_[actual_frames] = actual_event_index;
            viterbi_forward_variable_final_[actual_frames] = frames[index].salience[actual_bck_state_index - displacement];
            viterbi_path_frame_values_final_[actual_frames] = frames[index].pitchFuzziness;
        }

        if (evaluate_salience_bias && !isAboveSalienceBias(frames[index].salience[actual_bck_state_index - displacement], frame_reference_salience_[actual_frames]))
        {
            processed_above_th = false;
        }

        actual_frames--;
        index--;
        if (index < 0)
        {
            index = frames.Length - 1;
        }
    }

    return processed_above_th;
}

//............................................
// checks whether bend salience is big enough in relation to the reference salience
private bool isAboveSalienceBias(float salience, float reference)
{
    return salience >= bend_viterbi_bias_ * reference;
}


//--------------------------------------------------------------------------------------------------------------------------
public float updateViterbiForwardVariables(
    int j, int actual_frames,
    int index, int states_num, BendPrototype current_prototype_,
    BendStateLimits[] bsl, FrameData[] frames, int displacement, float lim, float[] reference_salience, out sbyte viterbi_max_position
)
{

    // clear limits
    int lower_ = bsl[j].pitch_lower_limit_;
    int upper_ = bsl[j].pitch_upper_limit_;

    // position for the path via state j
    int abs_index = analysis_all_frame_count_ * (j + states_num * actual_frames);
    // abs_index addresses this frame's full pointer history; odd_even_index picks the score layer
    // by frame parity, which is reused every other frame.
    int odd_even_index = analysis_all_frame_count_ * (j + states_num * (actual_frames % 2));

    // If no bin passes the threshold, -88888 is returned with position 0.
    float max = -88888;
    viterbi_max_position = 0;

    for (int i = lower_; i <= upper_; i++)
    {
        // -88888 marks a bin as unreachable; scores built on it stay strongly negative, so callers
        // treat only positive results as reached.
        delta_cur[i + odd_even_index] = -88888;

        // check whether local entry condition is bigger than the percentage of the maximum
        if (frames[index].salience[i - displacement] < lim * reference_salience[actual_frames])
        {
            continue;
        }

        // find maximal transition into the j-state
        int s = i - bsl[j].viterbi_upper_limit_;
        if (s < 0)
        {
            s = 0;
        }
        int f = i - bsl[j].viterbi_lower_limit_;
        if (f >= analysis_all_frame_count_)
        {
            f = analysis_all_frame_count_ - 1;
        }

        for (sbyte previous_state_index = 0; previous_state_index < states_num; previous_state_index++)
        {

            if (current_prototype_.bend_state_fwd_transition_[previous_state_index, j] == false)
            {
                continue;
            }

            float m = -88888;
            int n = -1;
            // index + odd_even of last states = ... (actual_frames - 1)
            int last_odd_even_index = analysis_all_frame_count_ * (previous_state_index + states_num * ((actual_frames - 1) % 2));

            for (int v = s; v <= f; v++)
            {
                if (m < delta_cur[v + last_odd_even_index])
                {
                    m = delta_cur[v + last_odd_even_index];
                    n = v;
                }
            }

            // With <=, a later previous state wins a tie, and a pointer is written, with n
            // possibly -1, even when no source bin was reachable.
            if (delta_cur[i + odd_even_index] <= m)
            {
                delta_cur[i + odd_even_index] = m;
                sftd_targets[i + abs_index] = previous_state_index;
                pp_viterbi[i + abs_index] = (sbyte)n;
            }
        }

        // add salience for this frame
        delta_cur[i + odd_even_index] += frames[index].salience[i - displacement];

        // cherry-pick maximal value
        if (max < delta_cur[i + odd_even_index])
        {
            max = delta_cur[i + odd_even_index];
            viterbi_max_position = (sbyte)i;
        }
    }

    // mark positions outside of the state limits as invalid, backtrack will not work into them
    Drasaren.VectorToolsAPI.VectorAPI.vfill(delta_cur, 1, -88888, odd_even_index, lower_);
    // Both fills are needed because the next frame's transition window may reach outside these
    // limits, where this layer still holds scores from two frames earlier.
    Drasaren.VectorToolsAPI.VectorAPI.vfill(delta_cur, 1, -88888, upper_ + 1 + odd_even_index, analysis_all_frame_count_ - (upper_ + 1));

    // returns max value
    return max;
}

//---------------------------------------------------------------------------------------------------------------------------
private bool analyzeNoteStart(ExerciseEvent[] events, int event_index, int expression_index, Expression expression, int[] final_bend_position, FrameData[] frames, int displacement, float reference_salience, float expected_pitch, float saliency_bias)
{
    // Ratios of the onset peak to the caller's reference and to the onset frame's window maximum;
    // both must be positive for the note start to pass.
    float pitch_at_onset = onset_frame_salience_max_ / reference_salience;
    float pitch_at_window_max = onset_frame_salience_max_ / frames[onset_frame_index_].windowSalienceMax;

    float fuzzy_salience = 0f;
    float yin_salience = 0f;
    float pitch_fuzziness_factor = 0f;

    int n = 0;
    // The onset frame always lies inside the 80 ms window, so n is at least 1.
    // final_bend_position[n] must hold the backtracked bin for frame n.
    int i = onset_frame_index_;

    // average features over 80 ms from the onset
    while (frames[i].time <= frames[onset_frame_index_].time + 0.08f)
    {
        fuzzy_salience += frames[i].salience[final_bend_position[n] - displacement] / frames[i].salienceSum;
        yin_salience += frames[i].yinSalience / frames[i].salienceSum;
        pitch_fuzziness_factor += frames[i].pitchFuzziness / (frames[i].pitchFuzzinessNorm + epsilon_);

        n++;
        i++;
        if (i == frames.Length)
        {
            i = 0;
        }
    }
    fuzzy_salience /= n + epsilon_;
    yin_salience /= n + epsilon_;
    pitch_fuzziness_factor /= n + epsilon_;

    int parameter_set_index = events[event_index].previousIndexToHash;
    int pf_index = EvaluatorParameters.expressionParameterCount;

    // bendParameters holds 30 values per parameter set, with weight kind k at k ×
    // expressionParameterCount + expression index. E.g. with a count of 10, set 1 and expression
    // 2, the three weights sit at 32, 42 and 52.
    float tonal_features = expected_pitch + saliency_bias * EvaluatorParameters.bendParameters[expression_index + 30 * parameter_set_index];

    float fuzzy_saliency1 = EvaluatorParameters.bendParameters[expression_index + pf_index + 30 * parameter_set_index];

    float fuzzy_saliency2 = EvaluatorParameters.bendParameters[expression_index + 2 * pf_index + 30 * parameter_set_index];

    float fuzzy_salience_probability = tonal_features * fuzzy_salience + fuzzy_saliency1 * yin_salience + fuzzy_saliency2 * 1.0f;

    if (fuzzy_salience_probability < 0f)
    {
        fuzzy_salience_probability = 0f;
    }

    if (fuzzy_salience_probability > 100f)
    {
        fuzzy_salience_probability = 100f;
    }

    // set output properties
    events[event_index].pitchFuzzinessFactor = pitch_fuzziness_factor;
    // Results are written even when the checks below fail.
    events[event_index].evaluationTimestamp = frames[onset_frame_index_].time;
    // onset of the expression
    events[event_index].bendOnsetTimes[expression_index] = frames[onset_frame_index_].time;
    // bend probability out of 100%
    events[event_index].bendProbabilities[expression_index] = fuzzy_salience_probability;
    events[event_index].salienceRatioAtWindowMax = pitch_at_window_max;
    events[event_index].salienceRatiosAtOnset[expression_index] = pitch_at_onset;

    int si = 0;

    // compare with tolerances
    float tolerance1 = EvaluatorParameters.bendTolerances[si, expression_index + pf_index * 0];
    // Tolerances come from row 0, kinds 0 and 3, in the same per-expression layout.
    float tolerance2 = EvaluatorParameters.bendTolerances[si, expression_index + pf_index * 3];

    if (fuzzy_salience_probability >= tolerance1 && pitch_fuzziness_factor > tolerance2 && pitch_at_onset > 0 && pitch_at_window_max > 0)
    {
        return true;
    }

    return false;
}


//..........................................................................................................
// reset the state of the evaluation
public void resetEvaluatorState()
{
    // bend gets evaluated for the first time
    analysis_init_completed_ = false;
    // onset is complete and viterbi initialization is done
    global_salience_max_onset_base_criterion_ = false;
    // note start satisfied the conditions
    global_salience_max_hold_criterion_ = false;

    // -1 marks "not yet set". In global mode EvaluateBend never resets, so state carries across
    // calls and must be reset before another event or expression is evaluated.
    onset_frame_index_ = -1;
    onset_frame_salience_max_ = -1f;
    current_frame_index_ = -1;

    // the final values so far
    global_salience_max_previous_ = -1f;
    analysis_last_frame_index_ = -1;
    ongoing_max_index_ = -1;
    current_target_state_ = -1;
}


//..........................................................................................................
// evaluate a bend

// eval_mode
//      global      - wait for the end of the current exercise event, then evaluate
//      waitForNote - evaluate at any time from the event start
public void EvaluateBend(ExerciseEvent[] events, int events_count, int event_index, int expression_index, int latest_frame_index, int buffer_boundary_index, bool record_mode, float max_note_offset_time, float evaluation_period_time, EvaluationMode eval_mode, FrameData[] frames, float[] frame_saliences, int base_pitch_index, int bins_per_semitone, float reference_salience, float expected_pitch, float saliency_bias, sbyte[] final_bend_position)
{

    // wait for end of the exercise event | skip if bend for this expression was evaluated
    if (eval_mode == EvaluationMode.global)
    {
        // Global mode waits until the newest frame lies past the event time plus
        // max_note_offset_time, and skips expressions that were already evaluated.
        if (frames[latest_frame_index].time <= events[event_index].timeInFile + max_note_offset_time || events[event_index].expressionsForPadding[expression_index].evaluated)
        {
            return;
        }
    }
    else
    {
        if (eval_mode == EvaluationMode.waitForNote)
        {
            // nothing - since there is no note end to wait for
            // evaluate at any time from the event start
            resetEvaluatorState();
        }
        else
        {
            Debug.LogError("Invalid EvaluationMode.");
            return;
        }
    }

    Expression expression = events[event_index].expressionsForPadding[expression_index];
    int expression_type_index = (int)expression.expressionType;

    // The type index must be below 7, the length of bend_prototypes.
    if (bend_prototypes[expression_type_index] == null)
    {
        Debug.LogWarning("Expression type is not a bend.");
        return;
    }

    // easier access to properties of a current expression
    float offset = expression.semitones;
    BendPrototype prototype = modified_bend_prototypes[expression_type_index];

    // total number of states in the bend model
    int states_num = prototype.bend_states_count_;

    // displacement between the analysis range and the salience vector
    int displacement = viterbi_back_limits_1_ - base_pitch_index;

    // Analysis bin b maps to salience index b - displacement, so bin viterbi_back_limits_1_ is the
    // base pitch. E.g. back limit 7 and base 40 give displacement -33, and bin 0 reads salience
    // 33.
    if (analysis_init_completed_ == false)
    {
        events[event_index].resetEvaluationDataToZero();                                  // clear all bend evaluation array for this expression
        // state2 is copied back into expression.state only when the final backtrack succeeds.
        expression.state2 = prototype.CalculateFlatBend();            // number of target states
        current_target_state_ = prototype.state_at_index(0);       // first target state

        // init state limits
        for (int j = 0; j < states_num; j++)
        {
            state_limits_[j].ReCalculateLimits(prototype.bend_state_[j], prototype.state_min_durations_[j], base_pitch_index, offset, bins_per_semitone, viterbi_back_limits_1_, analysis_fwd_frame_count_, frames[0].salience.Length, displacement, bend_eval_mode);
        }

        // init viterbi
        FindOnsetFrameIndex(events, events_count, event_index, latest_frame_index, buffer_boundary_index, max_note_offset_time, evaluation_period_time, eval_mode, frames, base_pitch_index, out onset_frame_index_, out onset_frame_salience_max_);

        // flag for finished initialization
        analysis_init_completed_ = true;
    }

    // first forward index to be analyzed onwards
    int current_frame_index = current_frame_index_ + 1;
    // actual buffer position
    int index = (onset_frame_index_ + current_frame_index) % frames.Length;

    int max_position = 0;

    // init the first frame
    if (current_frame_index == 0)
    {
        frame_reference_salience_[current_frame_index] = CalculateFramewiseReferenceSalience(onset_frame_index_, current_frame_index, bend_salience_back_, base_pitch_index, frames, out max_position);

        // Only the even layer is cleared. Only state 0 is seeded, with the onset frame's salience
        // and no threshold, so every path starts in state 0.
        for (int j = 0; j < states_num; j++)
        {
            // odd or even set
            int odd_even_index = analysis_all_frame_count_ * (j + states_num * (current_frame_index % 2));

            // clear the set
            int up_odd_even_index = odd_even_index + analysis_all_frame_count_;
            for (int i = odd_even_index; i < up_odd_even_index; i++)
            {
                delta_cur[i] = -88888;
            }

            int abs_displacement = analysis_all_frame_count_ * (j + states_num * current_frame_index);
            // mark in the table of viterbi pointers that the frame is starting so no backtracing
            if (j == 0)
            {
                for (int n = state_limits_[j].pitch_lower_limit_; n <= state_limits_[j].pitch_upper_limit_; n++)
                {
                    delta_cur[n + odd_even_index] = frames[onset_frame_index_].salience[n - displacement];
                    sftd_targets[n + abs_displacement] = -1;
                    pp_viterbi[n + abs_displacement] = -1;
                }

            }
        }

        // start defaults for the next iteration after the first run
        current_frame_index_ = 0;
        current_frame_index++;
        index = (onset_frame_index_ + current_frame_index) % frames.Length;
    }

    //------------------------------------------------------------
    int analysis_stop_frame_index = -1;

    // analysis forward
    while (index != buffer_boundary_index && current_frame_index < viterbi_backtrack_max_frame_count_
           && frames[index].time <= frames[onset_frame_index_].time + bend_eval_period_)
    {

        // The loop stops at the buffer boundary, at the backtrack capacity, or past
        // bend_eval_period_ after the onset, so the per-frame arrays are never overrun.
        frame_reference_salience_[current_frame_index] = CalculateFramewiseReferenceSalience(onset_frame_index_, current_frame_index, bend_salience_back_, base_pitch_index, frames, out max_position);

        // find maximal score for the viterbi analysis
        int max_state_index = -1;
        float max_real = -1;
        float max_for_this_state = -1;

        // state transitions
        for (int j = 0; j < states_num; j++)
        {
            // forward viterbi analysis
            max_for_this_state = updateViterbiForwardVariables(j, current_frame_index, index, states_num, prototype, state_limits_, frames, displacement, bend_viterbi_bias_, frame_reference_salience_, out state_max_positions_[j + states_num * current_frame_index]);

            if (max_real < max_for_this_state)
            {
                max_real = max_for_this_state;
                max_state_index = j;
            }

            // when the current target state is reached, move to the next target state
            if (j == current_target_state_ && max_for_this_state > 0 && global_salience_max_hold_criterion_)
            {
                // Target states advance only after the note start passed, and only when the path
                // into the target stays above the salience bias on every frame.
                bool find_bend_start_voted = ViterbiBacktracking(j, states_num, current_frame_index, onset_frame_index_, frames, displacement, false, true);
                if (find_bend_start_voted)
                {
                    expression.state++;
                    current_target_state_ = prototype.state_at_index(expression.state);
                }
            }
        }


        // save frames where the last state has a positive score
        if (max_for_this_state > 0)
        {
            analysis_last_frame_index_ = current_frame_index;
            if (ongoing_max_index_ == -1)
            {
                ongoing_max_index_ = current_frame_index;
            }
        }

        // Runs once, the first time a frame lies more than 80 ms past the onset, so the
        // backtracked path covers the averaging window of analyzeNoteStart.
        if (global_salience_max_onset_base_criterion_ == false && frames[index].time > frames[onset_frame_index_].time + 0.08f)
        {
            if (max_real > 0)
            {
                ViterbiBacktracking(max_state_index, states_num, current_frame_index, onset_frame_index_, frames, displacement, true, false);
                global_salience_max_hold_criterion_ = analyzeNoteStart(events, event_index, expression_index, expression, viterbi_forward_variable_index_final_, frames, displacement, reference_salience, expected_pitch, saliency_bias);
            }
            if (force_bend_)
            {
                global_salience_max_hold_criterion_ = true;
            }
            global_salience_max_onset_base_criterion_ = true;
        }

        // early stopping - salience drops bellow a given percentage
        if (viterbiState4LimitTest(current_frame_index, pf_signal_shape_th))
        {
            analysis_stop_frame_index = current_frame_index;
            break;
        }

        // skip analysis as it appears that the onset is too weak
        if (max_real < 0 || (global_salience_max_onset_base_criterion_ && !global_salience_max_hold_criterion_))
        {
            // Also stops when no state reached any bin in this frame.
            break;
        }

        // Advanced only after a frame is complete, so a later call resumes at the next unprocessed
        // frame.
        current_frame_index_ = current_frame_index;
        current_frame_index++;
        index++;
        if (index == frames.Length)
        {
            index = 0;
        }
    }

    // end of the loop ----------------------

    if (global_salience_max_onset_base_criterion_ && !global_salience_max_hold_criterion_)
    {
        events[event_index].expressionsForPadding[expression_index].bendPosition = -1f;
    }
    else    // set output bend position
    {
        // max_position is the peak bin of the last frame computed; e.g. peak 44, base 40 and 4
        // bins per semitone add 1 semitone.
        int displaced_target = events[event_index].midiNoteValues[expression_index] + final_bend_position[expression_index];
        events[event_index].expressionsForPadding[expression_index].bendPosition = (float)(max_position - base_pitch_index) / (float)bins_per_semitone + displaced_target;
    }

    // Reaching the buffer boundary here returns before the expression is marked evaluated, so a
    // later call continues the analysis.
    if (!record_mode && eval_mode == EvaluationMode.global && index == buffer_boundary_index)
    {
        return;
    }

    // the last frame was computed in a loop, decrease
    if (analysis_stop_frame_index < 0)
    {
        // When the loop condition ends the loop, current_frame_index is one past the last
        // processed frame.
        analysis_stop_frame_index = current_frame_index - 1;
    }

    // the final index
    int viterbi_last_frame_index = Mathf.Min(analysis_stop_frame_index, Mathf.Max(ongoing_max_index_, analysis_stop_frame_index - 5));

    // set bend evaluation flags
    if (!global_salience_max_hold_criterion_ || ongoing_max_index_ < 0 || analysis_last_frame_index_ < viterbi_last_frame_index)
    {
        // onset found, but no detection
        expression.detectionScore = 0f;
        // Fails if the note start failed, the last state never scored, or its last positive frame
        // lies before the chosen end frame.
        expression.evaluated = true;
        // 1: the note start failed; 2: the note start passed but no bend was found. 0 below means
        // a detected bend.
        events[event_index].bendDetectionState = (sbyte)(global_salience_max_hold_criterion_ ? 2 : 1);
        return;
    }

    // viterbi backtracking with final flags
    bool viterbi_finished = ViterbiBacktracking(states_num - 1, states_num, viterbi_last_frame_index, onset_frame_index_, frames, displacement, true, true);

    // save detection result
    expression.detectionScore = viterbi_finished ? 100f : 0f;
    if (viterbi_finished)
    {
        expression.state = expression.state2;				// load saved value
    }
    events[event_index].bendDetectionState = (sbyte)(viterbi_finished ? 0 : 2);

    // indicate code run over the expression
    expression.evaluated = true;
}


}

}
