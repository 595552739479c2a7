/*
 * Defines the state-chain models of bend shapes that the Viterbi search in BendEvaluator runs
 * over. Each model is an ordered list of bend states with a minimal duration in frames per state
 * and a boolean forward-transition matrix. The expression-type constructor builds a library model
 * with a left-to-right chain, and the explicit constructor takes caller arrays. The copy
 * constructor expands a library model into one single-frame state per frame of minimal duration,
 * so the minimum is enforced by chaining, and target_state_at_long_frame_ maps each expanded state
 * back. CalculateFlatBend and state_at_index count and locate the states flagged as final targets.
 */
using UnityEngine;
namespace Drasaren.WelEvaluator
{
    // Definitions for graph models of bend modes

    public class BendPrototype
    {
        /// <summary>
        /// Number of states; in an expanded model this equals the sum of the source minimal
        /// durations.
        /// </summary>
        public int bend_states_count_;
        /// <summary>
        /// Sum of minimal durations, e.g. 1+2+1+1 = 5 frames for the plain bend model.
        /// </summary>
        public int totalDuration_;
        public BendState[] bend_state_;
        public int[] state_min_durations_;
        /// <summary>
        /// Indexed [from, to]; true when a path may go from state 'from' in one frame to state 'to'
        /// in the next.
        /// </summary>
        public bool[,] bend_state_fwd_transition_;
        // index of the source state for every expanded state
        public int[] target_state_at_long_frame_;
        /// <summary>
        /// In an expanded model only the last frame of a targetable source state is flagged.
        /// </summary>
        public bool[] is_final_targetable_state_;

        // library constructor
        public BendPrototype(ExpressionType expression_type)
        {
            // Unlisted types only log an error and leave bend_state_ null, so bend_state_.Length
            // below throws.
            switch (expression_type)
            {
                // Start, rise, goal and goal tail, with minimal durations that total 5 frames.
                case ExpressionType.bend:
                case ExpressionType.bendHold:
                    {
                        // states
                        bend_state_ = new BendState[4] { BendState.bendStart, BendState.upTransition, BendState.bendGoal, BendState.bendGoalTail };
                        // minimal durations
                        state_min_durations_ = new int[4] { 1, 2, 1, 1 };
                        break;
                    }

                // Release variants add a fall back to the release goal; minimal durations total 8
                // frames.
                case ExpressionType.bendRelease:
                case ExpressionType.bendHoldRelease:
                    {
                        // states
                        bend_state_ = new BendState[5] { BendState.bendStart, BendState.upTransition, BendState.bendGoal, BendState.downTransition, BendState.releaseGoal };
                        // minimal durations
                        state_min_durations_ = new int[5] { 1, 2, 2, 1, 2 }; ;
                        break;
                    }

                // Pre-bends begin already at the goal pitch, so there is no start or rising state;
                // 2+1+2 = 5 frames.
                case ExpressionType.preBendRelease:
                case ExpressionType.preBendHoldRelease:
                    {
                        // states
                        bend_state_ = new BendState[3] { BendState.bendGoal, BendState.downTransition, BendState.releaseGoal };
                        // minimal durations
                        state_min_durations_ = new int[3] { 2, 1, 2 };
                        break;
                    }

                // One start followed by two rise-goal-fall-release cycles; nine states totalling
                // 15 frames.
                case ExpressionType.bendReleaseBendRelease:

                    bend_state_ = new BendState[9] {
                    BendState.bendStart,
                    BendState.upTransition,     BendState.bendGoal,     BendState.downTransition,       BendState.releaseGoal,
                                                BendState.upTransition, BendState.bendGoal,             BendState.downTransition,   BendState.releaseGoal
                };

                    state_min_durations_ = new int[9] {
                    1,  2,  2,  1,  2,
                        2,  2,  1,  2
                };

                    break;

                default:
                    Debug.LogError("Undefined expression type. Crashing soon.");
                    break;
            }

            // helpers for states
            is_final_targetable_state_ = new bool[bend_state_.Length];
            // set bits for final states
            for (int i = 0; i < bend_state_.Length; i++)
            {
                // Flags come from the state kind alone, so repeated kinds are flagged alike.
                is_final_targetable_state_[i] = BendStateLimits.IsFinalTargetableState(bend_state_[i]);
            }

            bend_states_count_ = bend_state_.Length;

            // no mapping to a source model
            target_state_at_long_frame_ = null;

            // init total duration an aggregate sum over all states
            initTotalDuration();

            // init transition matrix as diagonal plus next neighbor
            initLeftToRightTransitionMatrix(bend_states_count_);
        }
        // constructor from explicit states
        public BendPrototype(BendState[] bend_states, int[] min_durations, bool[,] transition_matrix = null)
        {
            // simple checks
            if (bend_states == null || min_durations == null || bend_states.Length != min_durations.Length)
            {
                // Only logs; a null argument still throws on the next line.
                Debug.LogError("Invalid bendStates_ and/or stateMinDurations_.");
            }

            // init
            bend_states_count_ = bend_states.Length;
            bend_state_ = bend_states;
            state_min_durations_ = min_durations;

            // helpers for states
            is_final_targetable_state_ = new bool[bend_state_.Length];
            // set bits for final states
            for (int i = 0; i < bend_state_.Length; i++)
            {
                is_final_targetable_state_[i] = BendStateLimits.IsFinalTargetableState(bend_state_[i]);
            }


            // no mapping to a source model
            target_state_at_long_frame_ = null;

            // aggregate state durations
            initTotalDuration();


            // stateMachine
            if (transition_matrix == null)
            {
                initLeftToRightTransitionMatrix(bend_states_count_);
            }
            else
            {
                // control, that the square matrix is allocated with the least size equal to states count
                if (transition_matrix.GetLength(0) < bend_states_count_ || transition_matrix.GetLength(1) < bend_states_count_)
                {
                    Debug.LogError("Invalid transitionMatrix_ size. Crashing soon.");
                }

                // The caller's array is stored by reference, so later changes to it change this
                // model.
                bend_state_fwd_transition_ = transition_matrix;
            }
        }

        // helper copy constructor
        public BendPrototype(BendPrototype source, bool copy_states_to_model_duration)
        {
            // input argument validation
            if (source == null || source.bend_state_ == null || source.state_min_durations_ == null || source.bend_state_.Length != source.state_min_durations_.Length)
            {
                Debug.LogError("Invalid input.");
            }

            if (!copy_states_to_model_duration)
            {
                // Only logs; the expansion below runs regardless.
                Debug.LogError("Option copyStatesToModelDuration = false has been removed as unnecessary. Use the other constructor for that.");
            }



            // Frame-scale BendPrototype
            totalDuration_ = 0;
            for (int j = 0; j < source.state_min_durations_.Length; j++)
            {
                totalDuration_ += source.state_min_durations_[j];
            }

            // One expanded state per frame of minimal duration.
            bend_states_count_ = totalDuration_;
            bend_state_ = new BendState[bend_states_count_];
            state_min_durations_ = new int[bend_states_count_];

            // helpers for states
            is_final_targetable_state_ = new bool[bend_states_count_];
            target_state_at_long_frame_ = new int[bend_states_count_];
            bend_state_fwd_transition_ = new bool[bend_states_count_, bend_states_count_];

            // get the last index of every state range
            int[] zero_dur_idxs = new int[source.bend_state_.Length];
            int t = 0;
            for (int j = 0; j < source.bend_state_.Length; j++)
            {
                // Index of the last expanded state of source state j; durations {1,2,1,1} give
                // {0,2,3,4}.
                zero_dur_idxs[j] = t + source.state_min_durations_[j] - 1;
                t += source.state_min_durations_[j];
            }

            // expand segments
            t = 0;
            for (int j = 0; j < source.bend_state_.Length; j++)
            {
                for (int q = 0; q < source.state_min_durations_[j]; q++)
                {
                    bend_state_[t] = source.bend_state_[j];
                    state_min_durations_[t] = 1;
                    target_state_at_long_frame_[t] = j;
                    // Self-loop on every expanded state, so a path may stay longer than the
                    // minimum in any frame of a segment.
                    bend_state_fwd_transition_[t, t] = true;

                    // first in the segment
                    if (q == 0)
                    {
                        // transitions from the last frames of the source states
                        for (int s = 0; s < source.bend_state_.Length; s++)
                        {
                            // A segment can be entered only from the last frame of a predecessor,
                            // so a path must pass through every minimal frame of that predecessor;
                            // self-transitions are covered by the chain instead.
                            if (source.bend_state_fwd_transition_[s, j] && s != j)
                            {
                                bend_state_fwd_transition_[zero_dur_idxs[s], t] = true;
                            }
                        }

                    }
                    else
                    {
                        // Later frames of a segment can be entered only from the frame before it.
                        bend_state_fwd_transition_[t - 1, t] = true;
                    }

                    // is final state?
                    if (source.is_final_targetable_state_[j] && q == source.state_min_durations_[j] - 1)
                    {
                        // Marking only the last frame means reaching a target implies its minimal
                        // duration was met.
                        is_final_targetable_state_[t] = true;
                    }

                    t++;
                }
            }
        }

        // init total duration an aggregate sum over all states
        private void initTotalDuration()
        {
            totalDuration_ = 0;
            for (int j = 0; j < bend_state_.Length; j++)
            {
                totalDuration_ += state_min_durations_[j];
            }
        }


        // simple chain of states
        private void initLeftToRightTransitionMatrix(int states_count)
        {
            // Only i to i and i to i+1 are allowed, so states are visited in order and none is
            // skipped.
            bend_state_fwd_transition_ = new bool[states_count, states_count];
            for (int i = 0; i < states_count; i++)
            {
                for (int j = 0; j < states_count; j++)
                {
                    if (j == i || (j == i + 1))
                    {
                        bend_state_fwd_transition_[i, j] = true;
                    }
                    else
                    {
                        bend_state_fwd_transition_[i, j] = false;
                    }
                }
            }
        }


        // number of final targetable states
        public sbyte CalculateFlatBend()
        {
            // Counts targetable states; the expanded plain bend model has two, the start and the
            // goal.
            sbyte num = 0;

            for (int i = 0; i < bend_states_count_; i++)
            {
                if (is_final_targetable_state_[i])
                {
                    num++;
                }
            }

            return num;
        }

        // index of the final targetable state with the given number, -1 if there is none
        public sbyte state_at_index(int target_number)
        {
            // Returns the index of the zero-based target_number-th targetable state. For the
            // expanded plain bend model (targets at 0 and 3), 0 gives 0, 1 gives 3 and 2 runs off
            // the end and gives -1.
            int i = 0;
            sbyte j = 0;
            for (; j < bend_states_count_; j++)
            {
                if (is_final_targetable_state_[(int)j])
                {
                    i++;
                }
                if (i > target_number)
                {
                    break;
                }
            }

            if (j >= bend_states_count_)
            {
                return -1;
            }

            return j;
        }
    }
}
