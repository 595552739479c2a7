/*
 * Runs a bank of comb-filter resonators over a block of samples and reports each resonator's
 * output energy plus the energy of the unfiltered input. Every resonator keeps its feedback memory
 * in one shared state array, in a slot _maxDelay long starting at its index times _maxDelay; only
 * the first _delays entries of that slot are used. Process runs RealResonators and can then fill
 * per-resonator normalized powers from that state. Changing parameters or calling Reset clears the
 * state. Bad inputs are logged, and the constructor keeps going after logging.
 */
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    /// <summary>
    /// /// A total of resoCount tuned L(=2) delay-line sections:
    /// 	H_i(z) = 1/(1-(beta_i*z**(-delays(i)))^2),	i=1,...,resoCount
    ///   where beta_i = alphas(i)=decay factor per cycle of the i'th resonator.
    /// </summary>
    public class Resonators
    {
        int[] _delays;
        float[] _alphas;
        int _resoCount;
        int _maxDelay;
        float _energyIntegrationAlpha;
        /// <summary>
        /// Delay-line memory for all resonators; resonator i occupies up to _maxDelay entries from
        /// _state[i * _maxDelay]. Any delay set later must stay within the _maxDelay fixed at
        /// construction.
        /// </summary>
        float[] _state;

        /// <summary>
        /// Constructor for multiple almost-L=2 delay-line resonators.
        /// </summary>
        /// <param name="delays">delay values for each resonator</param>
        /// <param name="alphas">alpha decay values for each resonator</param>
        /// <param name="energyIntegrationAlpha">leaky integration factor of the squared outputs, in [0, 1)</param>
        public Resonators(int[] delays, float[] alphas, float energyIntegrationAlpha)
        {
            if (energyIntegrationAlpha < 0 || energyIntegrationAlpha >= 1)
                Debug.LogError("Not supporting those energyIntegrationAlpha values any longer.");
            if (delays.Length != alphas.Length)
                Debug.LogError("delaysIn and alphasIn array sizes do not match.");
            this._resoCount = delays.Length;
            this._energyIntegrationAlpha = energyIntegrationAlpha;
            this._maxDelay = 0;

            this._delays = new int[_resoCount];
            this._alphas = new float[_resoCount];
            for (int i = 0; i < _resoCount; i++)
            {
                this._delays[i] = delays[i];
                this._alphas[i] = alphas[i];
                if (_maxDelay < delays[i])
                    _maxDelay = delays[i];
            }
            // Sized once from the largest constructor delay; for example, delays 3 and 5 give 2 *
            // 5 = 10 entries.
            this._state = new float[_maxDelay * _resoCount];
            this.Reset();
        }

        /// <summary>
        /// Calculates the outputs and energies of resonators.
        /// </summary>
        /// <output name="yout">resonator output</output>
        /// <output name="Yout">Full Band (All pass) output</output>
        public void Process(float[] input, int inputLength, out float fullBandOutput, float[] resonatorOutput, float[] normalizedFullBandPlusResonatorOutputPowers = null)
        {
            // Used as the stride into resonatorOutput, so resonator i writes element i.
            var dummyContinuousProcessing = 1;
            if (resonatorOutput.Length != _resoCount) 
                throw new System.ArgumentOutOfRangeException("yout.Length != resoCount");
            
            RealResonators(ref resonatorOutput, out fullBandOutput, input, inputLength, dummyContinuousProcessing);

            if (normalizedFullBandPlusResonatorOutputPowers != null)
                GetResonatorNormalizedOutputPowers(normalizedFullBandPlusResonatorOutputPowers);
        }

        /// <summary>
        /// Changes parameters and resets resonator memory states.
        /// </summary>
        public void ChangeResonatorParametersAndReset(int[] delaysIn, float[] alphasIn, float energyIntegrationAlphaIn)
        {
            if (energyIntegrationAlphaIn < 0 || energyIntegrationAlphaIn >= 1)
                Debug.LogError("Not supporting those energyIntegrationAlpha values any longer.");
            // Arrays of the wrong length leave the parameters and state unchanged. An out-of-range
            // alpha is only logged and is still applied.
            if (delaysIn.Length != _resoCount || alphasIn.Length != _resoCount)
            {
                Debug.LogError("Array sizes do not match resoCount.");
                return;
            }
            this._energyIntegrationAlpha = energyIntegrationAlphaIn;
            for(int i = 0; i < _resoCount; i++)
            {
                this._delays[i] = delaysIn[i];
                this._alphas[i] = alphasIn[i];
            }
            this.Reset();
        }

        /// <summary>
        /// Resets resonator memory states to zero.
        /// </summary>
        public void Reset()
        {
            for(int i = 0; i < _maxDelay*_resoCount; i++)
                _state[i] = 0;
        }

        /// <summary>
        /// Gets current memory states of i'th resonator.
        /// </summary>
        public void GetState(int resonatorIndex, float[] resonatorState, bool flipOrder = false)
        {
            // A null array is only logged; the copy below still runs.
            if (resonatorState == null)
                Debug.LogError("Output array == null.");
            if (flipOrder)
            {
                // Reversed copy: element 0 takes the last used entry of the slot. For example,
                // delay 4 at index 1 with _maxDelay 5 reads entries 8, 7, 6, 5.
                int inStateOffset = resonatorIndex * _maxDelay + _delays[resonatorIndex] - 1;
                for (int i = 0; i < _delays[resonatorIndex]; i++)
                    resonatorState[i] = _state[inStateOffset - i];
            }
            else
            {
                int inStateOffset = resonatorIndex * _maxDelay;
                for (int i = 0; i < _delays[resonatorIndex]; i++)
                    resonatorState[i] = _state[i + inStateOffset];
            }
        }
	
        /// <summary>
        /// Gets Output Power for each resonator
        /// </summary>
        /// <param name="resonatorOutputPowers">output powers for each resonator</param>
        public void GetResonatorNormalizedOutputPowers(float[] resonatorOutputPowers)
        {
            if (resonatorOutputPowers.Length != _resoCount) 
                throw new System.ArgumentOutOfRangeException("rrr.Length != resoCount");
		
            for (int resonatorNr = 0; resonatorNr < _resoCount; resonatorNr++)
            {
                float R = 0;
                int rOffset = resonatorNr * _maxDelay;
                int currentDelayLineLength = _delays[resonatorNr];
                for (int i = 0; i < currentDelayLineLength; i++)
                {
                    float sample = _state[i+rOffset];
                    R += sample * sample;
                }	
                // The state holds alpha times each output, so dividing the sum of squares by alpha
                // squared and by the delay gives the mean squared output over the last delay
                // samples.
                resonatorOutputPowers[resonatorNr] = R / (_alphas[resonatorNr] * _alphas[resonatorNr] * _delays[resonatorNr]);
            }
        }
	
        /// <summary>
        /// Filters x through each resonator as res[n] = (1 - alpha) * x[n] + alpha * res[n -
        /// delay], taking the delayed term from the stored state. It then leaky-integrates res
        /// squared within the block and writes the final value to yout[y_offset * index]. Yout gets
        /// the same measure of x itself. inputDataLen must be at least 1, since the last element is
        /// read.
        /// </summary>
        public void RealResonators(ref float[] yout, out float Yout, float[] x, int inputDataLen, int y_offset)
        {		
            float[] res = new float[inputDataLen];
            float[] state = new float[_maxDelay];

            for (int resonatorIndex = 0; resonatorIndex < _resoCount; resonatorIndex++)
            {
                int delayLineLength = _delays[resonatorIndex];
                float alpha = _alphas[resonatorIndex];
                int rOffset = _maxDelay * resonatorIndex;
                float c_alpha = 1 - alpha;
			
                // The read/write position restarts at 0 on each call; the rotation below lines up
                // the state so that this holds.
                int redOut = 0;
                for (int i = 0; i < inputDataLen; i++)
                {
                    res[i] = c_alpha * x[i] + this._state[redOut + rOffset];
                    this._state[redOut + rOffset] = alpha * res[i];
                    redOut++;
                    if (redOut == delayLineLength)
                        redOut = 0;
                }

                // Rotates the delay line so the entry due next sits at index 0. With delay 4 and 6
                // samples, the position ended at 2, so the slot becomes s2, s3, s0, s1.
                int src = inputDataLen % delayLineLength + rOffset;
                int endIdx = delayLineLength + rOffset;

                int j2 = 0;
                while (src < endIdx)
                {
                    state[j2] = this._state[src];
                    src++;
                    j2++;
                }

                src = 0 + rOffset;
                while (j2 < delayLineLength)
                {
                    state[j2] = this._state[src];
                    src++; 
                    j2++;
                }

                for (int j = 0; j < delayLineLength; j++ )
                    this._state[j + rOffset] = state[j];

                for (int i = 0; i < inputDataLen; i++ )
                    res[i] *= res[i];
		
                // Integration starts again from res[0] on each call, so energy does not carry
                // across blocks.
                for (int i = 1; i < inputDataLen; i++ )
                    res[i] = res[i] + _energyIntegrationAlpha * res[i-1];
	
                yout[y_offset * resonatorIndex] = res[inputDataLen-1];
            }

            // Applies the same squared, leaky-integrated measure to the raw input to give the
            // full-band energy.
            for (int i = 0; i < inputDataLen; i++ )
                res[i] = x[i] * x[i];

            for (int i = 1; i < inputDataLen; i++ )
                res[i] = res[i] + _energyIntegrationAlpha * res[i-1];

            Yout = res[inputDataLen-1];
        }
    }
}
