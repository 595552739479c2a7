/*
 * Keeps the last maxBufferSize float values in a ring of slots, each with a timestamp. order[]
 * links the slots into a chain sorted by ascending value, starting at tail.
 * AddValueAndRemoveOldest overwrites the slot at head, moves it to its sorted place in one walk of
 * the chain, and counts the slots whose timestamp is at or after the given cutoff.
 * GetAggregateFromWindowAtTimestamp then walks the chain in order and returns a quantile among
 * those recent slots. Slots not yet written hold value 0 and timestamp 0 after Reset.
 */
using UnityEngine;
using UnityEngine.Profiling;

namespace Drasaren
{
    namespace WelEvaluator
    {
        public class SlidingSortedList
        {
            // Index of next waitingNoteValue item to update
            private int head;
            private int tail; // index of the smallest value; order[] links each item to the next larger one
            private float[] noteWaitedForValues;
            private float[] noteWaitedForValueTimestamps;

            private int[] order; // next index in sorted order
            private int maxBufferSize;
            private int currentBufferSize;
            /// <summary>
            /// Stored by each add and used by the next quantile query.
            /// </summary>
            private float currentAverageTimestampCutoff;

            public SlidingSortedList(int maxBufferSize)
            {
                this.maxBufferSize = maxBufferSize;
                noteWaitedForValues = new float[maxBufferSize];
                noteWaitedForValueTimestamps = new float[maxBufferSize];
                order = new int[maxBufferSize];

                Reset();
            }


            // Utils

            // Reset the data structure
            public void Reset()
            {
                for (int i = 0; i < maxBufferSize; i++)
                {
                    noteWaitedForValues[i] = 0.0f;
                    noteWaitedForValueTimestamps[i] = 0.0f;
                    // Links each slot to the next one. The last link points one past the end and
                    // serves only as an end marker, since every walk stops after maxBufferSize
                    // steps.
                    order[i] = i + 1;
                }

                head = 0;
                tail = 0;
                currentBufferSize = 0;
            }

            public int GetCurrentBufferSize()
            {
                return currentBufferSize;
            }

            // adds new values
            public void AddValueAndRemoveOldest(float waitingNoteValue, float waitingNoteValueTimestamp, float timestampForMatchingPreviousNote)
            {
                currentAverageTimestampCutoff = timestampForMatchingPreviousNote;
                noteWaitedForValues[head] = waitingNoteValue;
                noteWaitedForValueTimestamps[head] = waitingNoteValueTimestamp;
                int bufferSize = 0;

                // The new value counts toward the recent window when its timestamp is not before
                // the cutoff.
                if (waitingNoteValueTimestamp >= currentAverageTimestampCutoff) bufferSize++;

                int tmpTail = tail;
                int lastTmpTail = -1;
                int it = 0;
                bool hasSwappedWithTmp = false;
                int tmpTmp = -1;

                // A single walk over the old chain does three jobs: unlinks the overwritten slot
                // from its old place, inserts it before the first larger value, and counts the
                // recent slots.
                while (it < maxBufferSize)
                {
                    // The overwritten slot's old position is spliced out. If it was first, tail
                    // moves to its successor. If it was already reinserted earlier, order[head]
                    // holds its new link, so its old successor comes from tmpTmp.
                    if (tmpTail == head)
                    {
                        if (lastTmpTail == -1)
                        {
                            tail = order[tmpTail];
                        }
                        else if (hasSwappedWithTmp)
                        {
                            order[lastTmpTail] = tmpTmp;
                        }
                        else
                        {
                            order[lastTmpTail] = order[tmpTail];
                        }

                        tmpTail = hasSwappedWithTmp ? tmpTmp : order[tmpTail];
                        it++;

                    }

                    else
                    {
                        if (noteWaitedForValueTimestamps[tmpTail] >= currentAverageTimestampCutoff)
                        {
                            bufferSize++;
                        }

                        // Inserts before the first strictly larger value, so equal values stay
                        // after older ones. order[head] is overwritten here, so tmpTmp keeps the
                        // old successor needed when the walk reaches head's old position.
                        if (!hasSwappedWithTmp && noteWaitedForValues[tmpTail] > waitingNoteValue)
                        {
                            if (lastTmpTail == -1) tail = head;
                            else order[lastTmpTail] = head;

                            tmpTmp = order[head];
                            order[head] = tmpTail;
                            hasSwappedWithTmp = true;
                        }

                        lastTmpTail = tmpTail;
                        tmpTail = order[tmpTail];
                        it++;
                    }


                }

                // No larger value was found, so the new value goes at the end of the chain.
                if (!hasSwappedWithTmp)
                {
                    order[lastTmpTail] = head;
                }

                // Moves head around the ring so the next add overwrites the oldest slot.
                head = (head + 1) % maxBufferSize;
                // The count can include unwritten zero slots when the cutoff is 0 or less.
                currentBufferSize = bufferSize;

            }

            // Gets the value at the given quantile (0-1) of the values not older than the timestamp cutoff
            public float GetAggregateFromWindowAtTimestamp(float aggregationSlider)
            {
                if (currentBufferSize == 0) return 0.0f;

                // Rank within the recent slots. For example, 5 recent values and a slider of 0.5
                // give round(2) = 2, which returns the third-smallest recent value.
                int mapDist = Mathf.RoundToInt((currentBufferSize - 1) * aggregationSlider);
                int inst = 0;
                int tmpTail = tail;

                while (inst < currentBufferSize)
                {
                    // Slots older than the cutoff are skipped but still walked, so the rank counts
                    // only recent values.
                    if (noteWaitedForValueTimestamps[tmpTail] >= currentAverageTimestampCutoff)
                    {
                        inst++;
                    }

                    if (inst > mapDist)
                    {
                        return noteWaitedForValues[tmpTail];
                    }

                    tmpTail = order[tmpTail];
                }

                // Reached when the slider is above 1, making the rank larger than the number of
                // recent values.
                Debug.LogError("Quantile value has to be between 0 and 1!");
                return 0.0f;
            }

            //Print
            public string PrintSortedListToString()
            {
                // Prints every slot in sorted order, stale and unwritten ones included, ignoring
                // the cutoff.
                int instances = 0;
                int tmpTail = tail;
                string printOut = string.Empty;
                for (; instances < maxBufferSize; instances++)
                {
                    printOut += noteWaitedForValues[tmpTail] + ", ";
                    tmpTail = order[tmpTail];
                }
                return printOut;
            }
        }
    }
}
