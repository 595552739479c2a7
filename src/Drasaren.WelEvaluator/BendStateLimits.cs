/*
 * Computes, for one bend state, the band of salience-bin positions a Viterbi path may occupy and
 * the allowed change of position when entering that state, relative to a base pitch index and a
 * bend size in semitones. IsFinalTargetableState fixes which state kinds count as bend targets.
 * ReCalculateLimits must run before the limits are read, since all four start at -1.
 */
using UnityEngine;
namespace Drasaren.WelEvaluator
{
		public class BendStateLimits
		{
			// range of salience positions of the state
			public int pitch_lower_limit_ = -1;
			public int pitch_upper_limit_ = -1;
			// range of position jumps into the state
			public int viterbi_lower_limit_ = -1;
			public int viterbi_upper_limit_ = -1;

			public BendStateLimits()
			{

			}

			// states that can be final targets of a bend
			public static bool IsFinalTargetableState(BendState state)
			{
				switch (state)
				{
					case BendState.bendStart:
					case BendState.bendGoal:
					case BendState.releaseGoal:
					case BendState.preBendStart:
						return true;
					default:
						return false;
				}
			}

			//..........................................................................................................
			// limits of positions and of jumps for the given bend state
			public void ReCalculateLimits(BendState state, int min_duration, int base_index, float bend_size, int bins_per_semitone, int backtrack_size, int forward_size, int buffer_size, int viterbi_offset, BendEvaluationMode mode)
			{
				int lower_time;
				int upper_time;
				int lower_location;
				int upper_location;
				// widest jump
				int max_jump = 100 * bins_per_semitone;
				if (mode == BendEvaluationMode.bendTrainer)
				{
					// Band around the bend target. With 10 bins per semitone, bend size 2 and base
					// 50, bendTrainer gives 65..75 and the other mode gives 63..77.
					lower_time = base_index + Mathf.CeilToInt(bins_per_semitone * Mathf.Max(0.5f * bend_size, bend_size - 0.5f));
					upper_time = base_index + Mathf.FloorToInt(bins_per_semitone * Mathf.Min(1.7f * bend_size, bend_size + 0.5f));

					// Band of half a semitone around the base pitch, 45..55 in the same example.
					lower_location = base_index - Mathf.FloorToInt(bins_per_semitone * 0.5f);
					upper_location = base_index + Mathf.FloorToInt(bins_per_semitone * 0.5f);
				}
				else
				{
					lower_time = base_index + Mathf.RoundToInt(bins_per_semitone * Mathf.Max(0.5f * bend_size, bend_size - 0.7f));
					upper_time = base_index + Mathf.RoundToInt(bins_per_semitone * Mathf.Min(1.7f * bend_size, bend_size + 0.7f));

					lower_location = base_index - Mathf.RoundToInt(bins_per_semitone * 0.5f);
					upper_location = base_index + Mathf.RoundToInt(bins_per_semitone * 0.5f);
				}

				// set limits
				switch (state)
				{
					case BendState.bendStart:
					case BendState.releaseGoal:
						pitch_lower_limit_ = lower_location;
						pitch_upper_limit_ = upper_location;
						viterbi_lower_limit_ = -max_jump;
						viterbi_upper_limit_ = max_jump;
						break;

					case BendState.bendGoal:
					case BendState.preBendStart:
						pitch_lower_limit_ = lower_time;
						pitch_upper_limit_ = upper_time;
						viterbi_lower_limit_ = -max_jump;
						viterbi_upper_limit_ = max_jump;
						break;

					case BendState.bendGoalTail:
						pitch_upper_limit_ = upper_time;
						if (mode == BendEvaluationMode.bendTrainer)
						{
							pitch_lower_limit_ = lower_time;
						}
						else
						{
							pitch_lower_limit_ = lower_location;
						}
						viterbi_lower_limit_ = -max_jump;
						viterbi_upper_limit_ = max_jump;
						break;

					// A rising state spans from near the base to the top of the target band and
					// must rise by at least one bin per frame.
					case BendState.upTransition:
						pitch_lower_limit_ = lower_location;
						pitch_upper_limit_ = upper_time;
						viterbi_lower_limit_ = 1;
						if (min_duration == 1)
						{
							viterbi_upper_limit_ = Mathf.RoundToInt(bins_per_semitone * bend_size);
						}
						else
						{
							// The bend is spread over the frames of the state; 10 bins, size 2 and
							// duration 3 give 20 / 2.01, rounded to 10.
							viterbi_upper_limit_ = Mathf.RoundToInt((bins_per_semitone * bend_size) / (min_duration - 0.99f));
						}
						// A bend size near zero would round to no allowed rise, so at least one
						// bin is kept.
						if (viterbi_upper_limit_ == 0)
						{
							viterbi_upper_limit_ = 1;
						}
						break;

					// A falling state may reach one semitone less one bin below the base and must
					// fall by at least one bin per frame.
					case BendState.downTransition:
						pitch_lower_limit_ = base_index - bins_per_semitone + 1;
						pitch_upper_limit_ = upper_time;
						if (min_duration == 1)
						{
							viterbi_lower_limit_ = -Mathf.RoundToInt(bins_per_semitone * bend_size);
						}
						else
						{
							viterbi_lower_limit_ = Mathf.RoundToInt((-bins_per_semitone * bend_size) / (min_duration - 0.99f));
						}
						if (viterbi_lower_limit_ == 0)
						{
							viterbi_lower_limit_ = -1;
						}
						viterbi_upper_limit_ = -1;
						break;

					default:
						pitch_lower_limit_ = -1;
						pitch_upper_limit_ = -1;
						viterbi_lower_limit_ = -1;
						viterbi_upper_limit_ = -1;
						Debug.LogError("Bend state not recognized. Trouble ahead.");
						break;
				}

				// control limits
				if (base_index - pitch_lower_limit_ > backtrack_size)
				{
					pitch_lower_limit_ = base_index - backtrack_size;
				}

				if (pitch_upper_limit_ - base_index > forward_size)
				{
					pitch_upper_limit_ = base_index + forward_size;
				}

				// control the array size
				if (pitch_lower_limit_ < 0)
				{
					pitch_lower_limit_ = 0;
				}

				if (pitch_upper_limit_ >= buffer_size)
				{
					pitch_upper_limit_ = buffer_size - 1;
				}

				// Shift into analysis-range coordinates; the evaluator passes an offset that puts
				// the base index at its back limit.
				pitch_lower_limit_ += viterbi_offset;
				pitch_upper_limit_ += viterbi_offset;
			}
		}
}
