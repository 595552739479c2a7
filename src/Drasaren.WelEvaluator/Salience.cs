/*
 * Computes a salience score for each candidate pitch of an audio frame from the harmonic peaks in
 * its magnitude spectrum. The constructor and OminaisuuksienArvot build the band tables, the
 * window and the FFT-sized buffers. KaynnistaAnalyysi then runs once per frame and rebuilds the
 * per-candidate harmonic bin ranges and weights through AlustaRajaArvot whenever the candidates
 * change. FourierAnalyysi turns the windowed, zero-padded frame into magnitudes, can subtract an
 * estimate built from the previous frame by PaivitaRajaTaajuusArvioija, and applies a per-band
 * compressive gain. tColatutSalience scores the candidates on that spectrum through EstaANT,
 * optionally removes the strongest candidate's harmonic peaks pass by pass, and normalizes the
 * scores. The methods share scratch arrays such as m_temp1, m_temp2 and m_spektrinTasot, so their
 * order within a frame matters.
 */
using System;
using Drasaren.VectorToolsAPI;
using UnityEngine;
using Drasaren.FFT;

namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Computation of psychoacoustic salience.
	/// </summary>
	public class Salience
	{
		/// <summary>
		/// </summary>
		/// <param name="sampleRate"> is the audio sampling rate in [Hz]. </param>
		/// <param name="signalBlockLength"> is the size of the block used for analysis. <para />
		/// For typical instruments (voice and most solo instruments) 1024 is a good starting point. <para />
		/// For low bass instruments, like jazz double bass, 2048 blocks are necessary to analyze salience.</param>
		public Salience(float sampleRate, int signalBlockLength)
		{
            m_part = 0;
            m_koostetutOminaisuudet = 0;
            m_ppb = 0;
            m_AlkuperainenFundamentti = 0.0f;
            // m_W scales both the harmonic weights in AlustaRajaArvot and the per-bin m_Ntotal
            // weights. m_lagOffset is the half sample taken off a lag when harmonic limits are
            // tested. m_l is the constant term in the 24.7*(m_l + 4.37*f/1000) bandwidth.
            m_W = 0.1f;
            m_skaalaIlmaisuBW = 1.0f;
            m_lagOffset = 0.5f;
            m_l = 1.4f;

            // Coefficients of the low-pitch boost in tColatutSalience: the intercept, the slope
            // per Hz, and the upper clamp.
            m_muistreME_coeffs = new float[3];
            m_muistreME_coeffs[0] = 1.24f;
            m_muistreME_coeffs[1] = -0.0024f;
            m_muistreME_coeffs[2] = 1.28f;

            // m_LHref scales the masking subtraction in FourierAnalyysi, and a value of 0 or below
            // turns that stage off. m_LHlambda is the smoothing factor of the masking averages in
            // PaivitaRajaTaajuusArvioija.
            m_LHref = 4.0f;
            m_LHlambda = 0.99f;

            // Field initializers run before this body, so the 300 Hz width is already set here.
            // This gives floor(6370/300) = 21 groups.
            m_taajuusryhmienMaksimi = Mathf.FloorToInt(6370.0f / m_taajuusasterenKorkeus);

            m_taajuusRyhmat = new float[m_taajuusryhmienMaksimi + 1];
            for (int i = 0; i <= m_taajuusryhmienMaksimi; i++)
            {
                m_taajuusRyhmat[i] = i * m_taajuusasterenKorkeus;
            }
            // The edges become 150, 300, 600, ..., 6300 Hz. Raising the first edge from 0 to 150
            // Hz makes group 0 span 150 to 300 Hz, while every other group is 300 Hz wide.
            m_taajuusRyhmat[0] = 150.0f;

            m_CBfc = new float[m_taajuusryhmienMaksimi];
            for (int i = 0; i < m_taajuusryhmienMaksimi; i++)
            {
                // Centres such as (150+300)/2 = 225 and (300+600)/2 = 450 are where
                // PaivitaRajaTaajuusArvioija anchors each group's value when it spreads the values
                // onto FFT bins.
                m_CBfc[i] = (m_taajuusRyhmat[i] + m_taajuusRyhmat[i + 1]) / 2.0f; // ryhmien keskitaajuudet.
            }

            m_LH = new float[m_taajuusryhmienMaksimi];
            

            // Each group gets its own list, sized by m_tasoHistorianKesto (100).
            // PaivitaRajaTaajuusArvioija aggregates these histories.
            m_oleelistenTaajuuksienLuettelo = new SlidingSortedList[m_taajuusryhmienMaksimi];
            for (int i = 0; i < m_taajuusryhmienMaksimi; i++)
            {
                m_oleelistenTaajuuksienLuettelo[i] = new SlidingSortedList(m_tasoHistorianKesto);
            }

            m_EStest = new float[m_taajuusryhmienMaksimi];
            // This call clears m_LH, the lists and m_EStest, so all three must be allocated before
            // it.
            AlustaRajaTaajuusArvioija();
            m_Ntot = new float[m_taajuusryhmienMaksimi];
            m_tallennaJoistaArvot = new float[10];
            m_peakTemps = new float[10];
            
            m_suurinMaksimit = new int[50];
            m_suurinMaksimitTemp = new float[50];

            m_indeksiTaulukot = new float[17];
            // Sets up every FFT-sized buffer and the window. It must run before the next call,
            // which reads m_ikkuna, m_temp1 and m_fftLength. Because m_estopatsit is still 0, that
            // next call does nothing during construction.
            OminaisuuksienArvot(sampleRate, signalBlockLength);
            lisaToistuvienPiirteidenValisijat();
		}

        public float haeSampleRate()
        {
            return m_sampleRate;
        }

        public int haeSignalLength()
        {
            return m_signalLength;
        }

        /// <summary>
        /// Returns the count of the 60 feature bands from the tables below, not the 21 masking
        /// groups.
        /// </summary>
        public int haeTaajuusryhmienMaara()
        {
            return m_ominaisuuksienMaara;
        }

        /// <summary>
        /// Returns the raw triangular band powers from the last FourierAnalyysi run with m_part at
        /// or below 0. The caller's array is replaced when it is null or of the wrong length;
        /// otherwise it is filled in place.
        /// </summary>
        public void haeOminaisuudet(ref float[] ominaisuudet)
        {
            if (ominaisuudet == null || ominaisuudet.Length != m_CBlevels.Length)
            {
                ominaisuudet = new float[m_CBlevels.Length];
            }
            for (int i = 0; i < m_ominaisuuksienMaara; ++i)
            {
                ominaisuudet[i] = m_CBlevels[i];
            }
        }

        /// <summary>
        /// Same contract as haeOminaisuudet, but copies the cube-root compressed band levels.
        /// </summary>
        public void haeAsteikolla(ref float[] scaledVals)
        {
            if(scaledVals == null || scaledVals.Length != m_miepp.Length)
            {
                scaledVals = new float[m_miepp.Length];
            }
            for(int i = 0; i < m_ominaisuuksienMaara; i++)
            {
                scaledVals[i] = m_miepp[i];
            }
        }

        /// <summary>
        /// Sums the compressed band levels from the most recent band stage.
        /// </summary>
        public float haeOminaisuuksienSumma()
        {
            float summa = 0.0f;

            for (int i = 0; i < m_ominaisuuksienMaara; i++)
            {
                summa += m_miepp[i];
            }
            return summa;
        }

        /// <summary>
        /// Rebuilds everything that depends on the sample rate and block length. Calling it again
        /// discards any window set through vaihdaIkkuna. It also zeroes m_ppb, so the next
        /// KaynnistaAnalyysi recomputes the pitch tables.
        /// </summary>
        public void OminaisuuksienArvot(float sampleRate, int signalLength)
        {
            m_sampleRate = sampleRate;
            m_signalLength = signalLength;
            m_ppb = 0; // the pitch tables are made again for this length

            // 52 is for bass instruments, 29 for other instruments
            if(1000 * m_signalLength / m_sampleRate > 60.0f)
            {
                // Frames longer than 60 ms take the larger constant. For example, 1024 samples at
                // 44100 Hz last 23.2 ms and get 29, while 4096 samples last 92.9 ms and get 52.
                m_ZCDselect = 52.0f;
            }
            else
            {
                m_ZCDselect = 29.0f;
            }

            // The FFT is twice the block length, so each frame is zero-padded to double its size;
            // 1024 samples give a 2048-point FFT.
            m_fftLength = (int)(m_signalLength * Mathf.Pow(2.0f, 1.0f));

			// Runs before any rfft, so the FFT routines work at the new length.
			FFTCalculationAPI.init(m_fftLength);

            // This is used to limit the processing bandwidth to essential minimum.
            m_paivityksenRajaTaajuus = Mathf.RoundToInt((m_keskiTaajuudet[m_ominaisuuksienMaara - 1] + 2.0f * (24.7f + 0.108f * m_keskiTaajuudet[m_ominaisuuksienMaara - 1])) / (m_sampleRate / m_fftLength));
            // The bin limit above is the last band centre (5200 Hz) plus two of its 24.7 + 0.108*f
            // widths: 5200 + 2*586.3 = 6372.6 Hz, converted to bins. At 44100 Hz with a 2048-point
            // FFT that is round(6372.6/21.53) = 296 bins. This check caps the limit at half the
            // FFT length; for example, 8000 Hz with a 1024-point FFT gives 816, which is capped to
            // 512.
            if (m_paivityksenRajaTaajuus > m_fftLength / 2)
            {
                m_paivityksenRajaTaajuus = m_fftLength / 2;
            }

            // Allocate memory.
            m_malliSpektri = new float[m_paivityksenRajaTaajuus];
            // Every per-bin buffer holds only the bins below that limit. Only m_temp1 and m_temp2
            // have the full FFT length.
            m_faded = new float[m_paivityksenRajaTaajuus];
            m_LTFAT = new float[m_paivityksenRajaTaajuus];
            m_plite_dB = new float[m_ominaisuuksienMaara];
            m_CBlevels = new float[m_ominaisuuksienMaara];
            m_miepp = new float[m_ominaisuuksienMaara];
            m_spektrinTasot = new float[m_paivityksenRajaTaajuus];
            m_Ntotal = new float[m_paivityksenRajaTaajuus];
            int k = 0;
            for (; k < m_paivityksenRajaTaajuus; k++)
            {
                // The per-bin weight is 0.1/(34.58 + 0.1079*f), so bin 0 gets 0.1/34.58 = 0.00289.
                // tColatutSalience multiplies it by f0 + m_ZCDselect, which gives the same form as
                // the harmonic weights in m_sf_bw, with the peak bin's frequency in place of k*f0.
                m_Ntotal[k] = m_W / (24.7f * m_l + 0.1079f * m_sampleRate * k / m_fftLength);
            }
            m_ikkuna = new float[m_signalLength];
            k = 0;
            for (; k < m_signalLength; k++)
            {
                // The default window is Hamming, 0.54 - 0.46*cos(2*pi*k/(N-1)). Both vaihdaIkkuna
                // and lisaToistuvienPiirteidenValisijat work on this array.
                m_ikkuna[k] = 0.54f - 0.46f * Mathf.Cos(6.2831855f * k / (m_signalLength - 1));
            }
            // Scratch buffers of full FFT length. m_temp1 holds the current frame's spectrum and
            // is also reused for the window kernel; m_temp2 holds the previous frame's spectrum.
            m_temp1 = new float[m_fftLength];
            m_temp2 = new float[m_fftLength];
        }

        /// <summary>
        /// Change the analysis window.
        /// </summary>
        /// <param name="ikkuna">input as float[] with matching window lenght, referencing signalLength in Constructor.</param>
        public void vaihdaIkkuna(float[] ikkuna)
        {
            // A window of the wrong length is ignored without any error.
            if (ikkuna.Length != m_ikkuna.Length)
            {
                return;
            }
            for (int i = 0; i < m_ikkuna.Length; i++)
            {
                m_ikkuna[i] = ikkuna[i];
            }
            // The peak-subtraction kernel is derived from the window, so it is recomputed here.
            lisaToistuvienPiirteidenValisijat();
        }

        /// <summary>
        /// Get the values of the analysis window. <para />
        /// The default window is a Hamming window.
        /// </summary>
        /// <returns> float[] with the values of the analysis window.</returns>
        public float[] haeIkkunaVerhot()
        {
            // Returns the live array, so writing into it changes the window without refreshing the
            // subtraction kernel.
            return m_ikkuna;
        }

        /// <summary>
        /// Change the amount of passes that detect and subtract peaks in the spectrum. <para />
        /// Default = 0.
        /// </summary>
        /// <param name="extraPasses"></param>
        public void muutaEstopatsitLukumaara(int extraPasses)
        {
            // tColatutSalience stores one picked candidate per pass in 10-entry arrays, so the
            // pass count must stay at 10 or below.
            m_estopatsit = extraPasses;
            lisaToistuvienPiirteidenValisijat();
        }

        public void muutaPaivityksenRajaTaajuustasoa(float rajaTaajuusTaso)
        {
            // Sets the scale of the masking subtraction in FourierAnalyysi; any value at or below
            // 0 turns that stage off.
            m_LHref = rajaTaajuusTaso;
        }

        public float haeAjoinenPaivityksenRajaTaajuusTaso()
        {
            return m_LHref;
        }

        private void lisaToistuvienPiirteidenValisijat()
        {
            // Builds the 9-tap kernel that tColatutSalience places on each removed harmonic peak.
            // With no passes the kernel is never read, so nothing is done.
            if (m_estopatsit > 0)
            {
                // round(2*2^1) = 4 bins on each side of the peak, the same value tColatutSalience
                // uses.
                int fftBins_half = (int)Mathf.Round(2 * Mathf.Pow(2, 1));
                for (int ii = 0; ii < m_signalLength; ii++)
                {
                    m_temp1[ii] = m_ikkuna[ii];
                }
                for (int ii = m_signalLength; ii < m_fftLength; ii++)
                {
                    m_temp1[ii] = 0.0f;
                }
                // The zero-padded window goes through the same FFT as the signal, so the kernel
                // has the shape of one spectral peak at this resolution.
                FFTCalculationAPI.rfft(m_temp1);
                int k2 = 0;
                for (int k1 = 0; k1 < fftBins_half + 1; k1++)
                {
                    // Magnitudes of bins 0 to 4 come from consecutive value pairs and are written
                    // in place from the front. The write index k1 never passes the read index k2,
                    // so no pair is overwritten before it is read.
                    m_temp1[k1] = Mathf.Sqrt(m_temp1[k2] * m_temp1[k2] + m_temp1[k2 + 1] * m_temp1[k2 + 1]);
                    k2 += 2;
                }
                for (int kk = 0; kk < fftBins_half; kk++)
                {
                    // The kernel mirrors the magnitudes around its centre: indices 0 to 8 hold m4,
                    // m3, m2, m1, 1, m1, m2, m3, m4, each divided by the bin-0 magnitude m0.
                    m_indeksiTaulukot[kk] = m_temp1[fftBins_half - kk] / m_temp1[0];
                    m_indeksiTaulukot[fftBins_half + kk + 1] = m_temp1[kk + 1] / m_temp1[0];
                }
                m_indeksiTaulukot[fftBins_half] = 1.0f;
                // Writes the kernel values to the Unity log as one comma-separated line.
                string inde = "subVals: ";
                for (int i = 0; i < m_indeksiTaulukot.Length; i++)
                {
                    inde += m_indeksiTaulukot[i] + ", ";
                }

                Debug.Log(inde);

            }
        }

        /// <summary>
        /// Do Salience analysis. <para />
		/// Example usage: <para />
		/// Salience det = new Salience(44100, 2048); <para />
		/// det.KaynnistaAnalyysi(...).
        /// </summary>
        public void KaynnistaAnalyysi(float[] sfc, float[]sig, int estopatsitLkm, float[] prevsig, float[] pitches, int scaleType = -1, int useScaled = 0, int une = 0)
		{
            // useScaled becomes m_part, which steers both FourierAnalyysi and the masking
            // smoothing. scaleType picks the normalization at the end of tColatutSalience: -1
            // none, 0 max, 1 rms, 2 a fixed divisor, and any other value none.
            m_part = useScaled;
            m_antaaGligMaksimit = une;
            m_koostetutOminaisuudet = scaleType;

            // Allocate memory for pitch lags time series and calculate lags and bandwidths of all salience functions
            if (pitches[1] != m_AlkuperainenFundamentti || m_ppb != pitches.Length)
            {
                // The pitch tables are rebuilt only when the candidate count or pitches[1] differs
                // from the last call. So pitches needs at least two entries, and a change to any
                // other entry reuses the old tables. The arrays are reallocated only when the new
                // count exceeds the previous one.
                if (pitches.Length > m_painoArvot)
                {
                    m_painoArvot = pitches.Length;
                    m_sf_bw = new float[MAXFILTERS * m_painoArvot];
                    m_spectPos2ind = new int[MAXFILTERS * m_painoArvot];
                    m_spectPos1ind = new int[MAXFILTERS * m_painoArvot];
                    m_pitchLag_sec = new float[m_painoArvot];
                    m_pitchLag_hertz = new float[m_painoArvot];
                    m_uusinMaksimit = new float[m_painoArvot];
                }
                m_painoArvot = pitches.Length;
                for (int i = 0; i < m_painoArvot; i++)
                {
                    // Holds the period in samples, sampleRate/pitch; for example, 44100/220 =
                    // 200.45.
                    m_pitchLag_sec[i] = m_sampleRate / pitches[i];
                    m_pitchLag_hertz[i] = pitches[i];
                }
                AlustaRajaArvot();
                // Clearing ind makes EstaANT rebuild its harmonic end indices for the new tables.
                ind = null;
            }

            // Update latest fundamental frequency
            m_ppb = (uint)m_painoArvot;
            m_AlkuperainenFundamentti = pitches[1];

            // Estimate spectral magnitudes
            FourierAnalyysi(m_malliSpektri, sig, prevsig);

            // When useScaled is above 0, only the spectrum is updated and sfc is left untouched.
            if (useScaled <= 0)
            {
                tColatutSalience(sfc, m_malliSpektri);
            }

        }

        /// <summary>
        /// For each candidate i and harmonic k, stores a bin range to search and a weight in slot
        /// (k-1) + 20*i of the flat tables. The range's half-width is half the larger lag gap to a
        /// neighbouring candidate. A single candidate gets width 0, so both ends of its range round
        /// to the same bin.
        /// </summary>
        public void AlustaRajaArvot()
        {
            for (int i = 0; i < m_painoArvot; i++)
            {
                float D_i = m_pitchLag_sec[i];
                float W_spac = 0.0f;
                float W_larm = 0.0f;
                float w_j = 1.00f;

                if (i > 0)
                {
                    W_spac = Mathf.Abs(m_pitchLag_sec[i - 1] - m_pitchLag_sec[i]);
                }
                if (i < m_painoArvot - 1)
                {
                    W_larm = Mathf.Abs(m_pitchLag_sec[i] - m_pitchLag_sec[i + 1]);
                }

                if (W_spac > W_larm)
                {
                    w_j = W_spac;
                }
                else
                {
                    w_j = W_larm;
                }
                // Harmonics stop before k reaches 20, or once k*sampleRate/(lag - 0.5) passes the
                // top analysed bin, so at most 19 slots per candidate are filled. Example at 44100
                // Hz with a 2048-point FFT and 296 bins: the top bin is at 6352 Hz, so a 220 Hz
                // candidate would fit 28 harmonics, and the cap of 19 applies.
                for (int k = 1; k < MAXFILTERS && k * m_sampleRate / (D_i - 0.5f) < (m_paivityksenRajaTaajuus - 1) / (float)m_fftLength * m_sampleRate; k++)
                {
                    // The longer lag gives the lower bin. Example with neighbours at 210 and 230
                    // Hz: their lags of 210.0 and 191.7 give w = 9.55, and k = 3 searches bins
                    // round(6144/205.23) = 30 to round(6144/195.68) = 31.
                    m_spectPos1ind[k - 1 + MAXFILTERS * i] = (int)Mathf.Round(k * m_fftLength / (D_i + w_j / 2.0f));
                    m_spectPos2ind[k - 1 + MAXFILTERS * i] = (int)Mathf.Round(k * m_fftLength / (D_i - w_j / 2.0f));

                    // The weight is 0.1*(f0 + m_ZCDselect)/(24.7*(1.4 + 4.37*k*f0/1000)). For f0 =
                    // 220 Hz, k = 1 and m_ZCDselect = 29 this is 0.1*249/58.33 = 0.427, and it
                    // shrinks as k grows.
                    float bb = 24.7f * (m_l + 4.37f * (k * m_sampleRate / D_i) / 1000.0f);
                    m_sf_bw[k - 1 + MAXFILTERS * i] = m_W * (m_sampleRate / D_i + m_ZCDselect) * (1 / bb);
                }
            }
        }

        /// <summary>
        /// Fourier Analysis portion.
        /// </summary>
        public void FourierAnalyysi(float[] modelSpec_dB, float[] sig, float[] prevsig)
        {
            // Windowing the time frame and calculating spectral magnitude
			VectorAPI.vmul(sig, m_ikkuna, m_temp1, m_signalLength);
			// The window product fills the first signalLength entries, and the rest of m_temp1 up
			// to the FFT length is set to zero before the transform.
			VectorAPI.vfill(m_temp1, 1, 0.0f, m_signalLength, m_fftLength - m_signalLength);
			FFTCalculationAPI.rfft(m_temp1);
			// Only the first 2*m_paivityksenRajaTaajuus values are squared, which are the real and
			// imaginary parts of the bins kept.
			VectorAPI.vsq(m_temp1, m_temp1, m_paivityksenRajaTaajuus * 2);
            m_virsimalli = 0.0f;
            m_temp1[0] = 0.0f; // coefficient dc
            m_temp1[1] = 0.0f; // coefficient nf
            // Pair sums give each bin's power and are compacted in place. Bin i is written to
            // index i while its pair is read from 2i and 2i+1, so nothing unread is overwritten.
            // The powers are also summed into m_virsimalli.
            int j = 0;
            for (int i = 0; i != m_paivityksenRajaTaajuus; i++)
            {
                float mag = m_temp1[j] + m_temp1[j + 1];
                m_temp1[i] = mag;
                m_virsimalli += mag;
                j += 2;
            }
			// Powers become magnitudes, and m_virsimalli becomes the RMS magnitude over the kept
			// bins.
			FFTCalculationAPI.vvsqrtf_Drasaren(m_temp1, m_temp1, m_paivityksenRajaTaajuus);
            m_virsimalli = Mathf.Sqrt(m_virsimalli / m_paivityksenRajaTaajuus);

            // Estimation of masking threshold	
            if (m_LHref > 0 && m_part >= 0 && prevsig != null)
            {
				// The masking stage runs only with a positive m_LHref, a non-negative m_part and a
				// previous frame. It builds the previous frame's magnitudes in m_temp2 the same
				// way as above.
				VectorAPI.vmul(prevsig, m_ikkuna, m_temp2, m_signalLength);
				VectorAPI.vfill(m_temp2, 1, 0.0f, m_signalLength, m_fftLength - m_signalLength);
				FFTCalculationAPI.rfft(m_temp2);
				VectorAPI.vsq(m_temp2, m_temp2, m_paivityksenRajaTaajuus * 2);
                j = 0;
                for (int i = 0; i != m_paivityksenRajaTaajuus; i++)
                {
                    m_temp2[i] = m_temp2[j] + m_temp2[j + 1];
                    j += 2;
                }
				FFTCalculationAPI.vvsqrtf_Drasaren(m_temp2, m_temp2, m_paivityksenRajaTaajuus);
                m_temp2[0] = 0f;
                // Must run at this point: it reads the current magnitudes in m_temp1 and the
                // previous ones in m_temp2 before the subtraction below changes m_temp1. It writes
                // the per-bin threshold into m_spektrinTasot.
                PaivitaRajaTaajuusArvioija();

                m_virsimalli_db = 0.0f;
                for (int i = 0; i != m_paivityksenRajaTaajuus; i++)
                {
                    // Each bin loses m_LHref*0.9*threshold*previous magnitude and is clamped at
                    // zero; with the defaults that is 3.6 times the threshold times the previous
                    // magnitude. m_virsimalli_db becomes the RMS of the result and keeps its old
                    // value whenever this stage is skipped.
                    float Nr = m_lambdaAlfa * m_spektrinTasot[i] * m_temp2[i];
                    m_temp1[i] = m_temp1[i] - m_LHref * Nr;
                    if (m_temp1[i] < 0f)
                    {
                        m_temp1[i] = 0f;
                    }
                    m_virsimalli_db += m_temp1[i] * m_temp1[i];
                }

                m_virsimalli_db = Mathf.Sqrt(m_virsimalli_db / m_paivityksenRajaTaajuus);
            }

            // The band stage writes m_CBlevels, m_miepp and m_plite_dB for each of the 60 bands.
            // It then reuses m_spektrinTasot for the per-bin gain, replacing the threshold the
            // masking stage has just used.
            if (m_part <= 0)
            {
                float scaleBP = m_fftLength / (float)m_sampleRate;
                float scaleBP_res = (float)m_sampleRate / m_fftLength;
                float step = 1.0f / (m_ikkuna.Length - 1);
                for (int ctb = 0; ctb != m_ominaisuuksienMaara; ctb++)
                {
                    // Summation limits
                    int ll = (int)(scaleBP * lLimit[ctb]) + 1;
                    // Each band is a triangle rising from lLimit to its centre and falling to
                    // m_uppLimit. Example, band 0 at 44100 Hz with a 2048-point FFT: ll =
                    // (int)1.62 + 1 = 2, hl = (int)4.57 = 4 and nx2 = 4. So bins 2 and 3 get
                    // lower-skirt weights 0.27 and 0.99, and bin 4 gets an upper-skirt weight of
                    // 0.37.
                    int hl = (int)(scaleBP * m_uppLimit[ctb]);
                    float Nx = scaleBP * m_keskiTaajuudet[ctb];
                    int nx2 = (int)Nx + 1;
                    float CBP = 0.0f;

                    // Lower skirt
                    float freqbin = ll * scaleBP_res;
                    float l3 = 1.0f / (m_keskiTaajuudet[ctb] - lLimit[ctb]);
                    for (int k = ll; k < nx2; k++)
                    {
                        CBP += m_temp1[k] * m_temp1[k] * (1 - (m_keskiTaajuudet[ctb] - freqbin) * l3);
                        freqbin += scaleBP_res;
                    }
                    // Upper skirt
                    freqbin = nx2 * scaleBP_res;
                    l3 = 1.0f / (m_uppLimit[ctb] - m_keskiTaajuudet[ctb]);
                    for (int k = nx2; k <= hl; k++)
                    {
                        CBP += m_temp1[k] * m_temp1[k] * (1 - (freqbin - m_keskiTaajuudet[ctb]) * l3);
                        freqbin += scaleBP_res;
                    }
                    // The raw weighted power is stored before the floor below is applied, so
                    // haeOminaisuudet can return zeros.
                    m_CBlevels[ctb] = CBP;

                    // The tiny floor keeps the division for m_plite_dB finite for silent bands.
                    if (CBP < m_pieniArvo)
                    {
                        CBP = m_pieniArvo;
                    }

                    // The power is scaled by 1/(window length - 1), square-rooted, multiplied by
                    // m_tasoKerroin, then cube-rooted into m_miepp. m_plite_dB is the gain
                    // m_miepp/CBP = CBP^(-2/3); for example, CBP = 8 gives m_miepp = 2 and a gain
                    // of 0.25.
                    CBP = Mathf.Sqrt(CBP * step);
                    CBP *= m_tasoKerroin;
                    this.m_miepp[ctb] = Mathf.Pow(CBP, PURISTUSEKSPONENTTI);
                    m_plite_dB[ctb] = this.m_miepp[ctb] / CBP;
                }

                // Band gains are spread linearly over the bins between band centres. Type 0 ramps
                // them to zero below the first centre and up to the last bin. Each magnitude is
                // then multiplied by its gain.
                interpoloiTasot(m_spektrinTasot, m_paivityksenRajaTaajuus, m_fftLength, m_keskiTaajuudet, m_plite_dB, m_ominaisuuksienMaara, 0);

                VectorAPI.vmul(m_temp1, m_spektrinTasot, m_temp1, m_paivityksenRajaTaajuus);
            }

			// modelSpec_dB needs at least m_paivityksenRajaTaajuus entries. The three lowest bins
			// are zeroed whatever the stages above produced.
			Array.Copy(m_temp1, modelSpec_dB, m_paivityksenRajaTaajuus);
            modelSpec_dB[0] = 0.0f;
            modelSpec_dB[1] = 0.0f;
            modelSpec_dB[2] = 0.0f;
        }

        /// <summary>
        /// Clears the masking state so the next update starts from zero: the per-group averages,
        /// the histories, the aggregated values and the bias-correction accumulator.
        /// </summary>
        public void AlustaRajaTaajuusArvioija()
        {
            for (int i = 0; i < m_taajuusryhmienMaksimi; i++)
            {
                m_LH[i] = 0.0f;
                m_oleelistenTaajuuksienLuettelo[i].Reset();
                m_EStest[i] = 0;
            }
            m_LH_arvioija = 0.0f;
        }

        /// <summary>
        /// Estimation of the temporal masking threshold
        /// </summary>
        public void PaivitaRajaTaajuusArvioija()
        {
            // The smoothing factor is m_LHlambda raised to m_part when m_part exceeds 1, and
            // m_LHlambda itself otherwise; m_part = 3 gives 0.99^3 = 0.9703.
            float alfa = m_LHlambda;
            if (m_part > 1)
            {
                for (int i = 1; i < m_part; i++)
                {
                    alfa = alfa * m_LHlambda;
                }
            }
            // This average of a constant 1, started at 0, reaches 1 - alfa^n after n updates. CGx
            // divides that factor out of m_LH, which also starts at 0. On the first call it is
            // 0.01, so CGx = 99.9.
            m_LH_arvioija = alfa * m_LH_arvioija + (1 - alfa) * 1;
            float CGx = 0.999f / m_LH_arvioija;

            float scaleBP = m_fftLength / (float)m_sampleRate;

            // The groups are contiguous bin ranges of the previous spectrum in m_temp2. Each
            // starts where the last one ended, beginning at the 150 Hz edge.
            int ll = Mathf.RoundToInt(scaleBP * m_taajuusRyhmat[0]);

            for (int ctb = 0; ctb < m_taajuusryhmienMaksimi; ctb++)
            {
                int hl = Mathf.RoundToInt(scaleBP * m_taajuusRyhmat[ctb + 1]);

                // find the peak of the masker
                float masker_level = m_temp2[ll];
                // The masker peak is searched from ll to hl-1, while the energy sum covers ll+1 to
                // hl-1.
                int InstTln = ll;
                float EST = 0;
                for (int j = ll + 1; j < hl; j++)
                {
                    if (masker_level < m_temp2[j])
                    {
                        masker_level = m_temp2[j];
                        InstTln = j;
                    }
                    EST = EST + m_temp2[j] * m_temp2[j]; // energy of the cb
                }
                m_LH[ctb] = alfa * m_LH[ctb] + (1 - alfa) * EST;
                // Each group's history receives three values. The first is the current magnitude
                // at the previous frame's peak bin divided by that peak, with the tiny floor
                // preventing division by zero. The others are the group energy and the
                // bias-corrected average. Once the list holds anything, m_EStest takes its
                // aggregate read with m_kvantiili.
                m_oleelistenTaajuuksienLuettelo[ctb].AddValueAndRemoveOldest(m_temp1[InstTln] / (masker_level + m_pieniArvo), EST, m_LH[ctb] * CGx);
                if (m_oleelistenTaajuuksienLuettelo[ctb].GetCurrentBufferSize() > 0)
                {
                    m_EStest[ctb] = m_oleelistenTaajuuksienLuettelo[ctb].GetAggregateFromWindowAtTimestamp(m_kvantiili);
                }
                ll = hl;
            }

            for (int ctb = 0; ctb < m_taajuusryhmienMaksimi; ctb++)
            {
                m_Ntot[ctb] = m_EStest[ctb];
            }

            // m_Ntot is sorted ascending, so index round(20*0.5) = 10 is the middle of the 21
            // groups, their median. Any group above 4 times the median is clamped to that value.
            mediaanilta(m_Ntot);
            float peakval_of_the_group = m_Ntot[Mathf.RoundToInt((m_taajuusryhmienMaksimi - 1) * 0.5f)];
            float limitPeakVal = m_mediaaniKerroin * peakval_of_the_group;
            for (int ctb = 0; ctb < m_taajuusryhmienMaksimi; ctb++)
            {
                if (m_EStest[ctb] > limitPeakVal)
                {
                    m_EStest[ctb] = limitPeakVal;
                }
            }

            // Group values are spread onto bins between the group centres with flat ends (type 1),
            // giving the per-bin threshold that FourierAnalyysi reads.
            interpoloiTasot(m_spektrinTasot, m_paivityksenRajaTaajuus, m_fftLength, m_CBfc, m_EStest, m_taajuusryhmienMaksimi, 1);
            // A counter that wraps from 99 back to 0.
            m_InCriticalband++;
            if (m_InCriticalband == m_tasoHistorianKesto)
            {
                m_InCriticalband = 0;
            }
        }

        /// <summary>
        /// Interpolates values linearly between band edges
        /// </summary>
        /// <param name="bp_resp">Transfer Function</param>
        /// <param name="N">Number of bins for interpolation</param>
        /// <param name="fftLength">Length of the FFT</param>
        /// <param name="f_b">Array of ctb frequency ranges</param>
        /// <param name="m_krt">Values at the band edges</param>
        /// <param name="M">Relevant indexes in array = nmrctb </param>
        /// <param name="type">Type '0' tapers the ends to zero; != 0 holds the end values </param>
        public void interpoloiKaistat(float[] bp_resp, int N, int fftLength, float[] f_b, float[] m_krt, int M, int type)
        {
            int ll, hl;
            float a, b;

            // fftres is the number of bins per Hz. Segment n runs in bins from edge n-1 to edge n,
            // going from value n-1 to value n. Segment 0 starts at bin 0 and the last segment ends
            // at bin N-1. Type 0 starts or ends those outer segments at 0, while other types hold
            // the end value.
            float fftres = fftLength / m_sampleRate;

            for (int n = 0; n <= M; n++)
            {
                if (n > 0)
                {
                    ll = Mathf.RoundToInt(f_b[n - 1] * fftres);
                    a = m_krt[n - 1];
                }
                else
                {
                    ll = 0;
                    if (type == 0)
                    {
                        a = 0;
                    }
                    else
                    {
                        a = m_krt[0];
                    }
                }

                if (n < M)
                {
                    hl = Mathf.RoundToInt(f_b[n] * fftres);
                    b = m_krt[n];
                }
                else
                {
                    hl = N - 1;
                    if (type == 0)
                    {
                        b = 0;
                    }
                    else
                    {
                        b = m_krt[M - 1];
                    }
                }

                // Interpolate linearly from m_krt(n) to m_krt(n+1)
                float slope = (b - a) / (hl - ll);
                // Shared edge bins are written by both neighbouring segments. When an edge pair
                // rounds to the same bin, the loop writes only the start value, so the infinite or
                // NaN slope is never stored.
                float Qx = a;
                for (int bin = ll; bin <= hl; bin++)
                {
                    bp_resp[bin] = Qx;
                    Qx += slope;
                }
            }
        }

        /// <summary>
        /// Same piecewise-linear spread as interpoloiKaistat, but the M points are band centres.
        /// Inner segments join consecutive centres; then the low end (bin 0 to the first centre)
        /// and the high end (last centre to bin N-1) are written. Those ends taper to zero for type
        /// 0 and hold the end values otherwise. Example: centres at 225 and 450 Hz, at 44100 Hz
        /// with a 2048-point FFT, land on bins 10 and 21, and the bins between get linearly stepped
        /// values.
        /// </summary>
        public void interpoloiTasot(float[] bp_resp, int N, int fftLength, float[] barkWords, float[] kohinanTaso, int M, int type)
        {
            int ll, hl;
            float a, b;

            float fftres = fftLength / m_sampleRate;

            ll = Mathf.RoundToInt(barkWords[0] * fftres);
            a = kohinanTaso[0];
            for (int n = 1; n < M; n++)
            {
                hl = (int)(barkWords[n] * fftres + 0.5f);
                b = kohinanTaso[n];

                float slope = (b - a) / (hl - ll);
                float Qx = a;
                for (int k = ll; k <= hl; k++)
                {
                    bp_resp[k] = Qx;
                    Qx += slope;
                }

                // The next segment starts at this end bin, so each joint is written twice with the
                // same value b.
                ll = hl;
                a = b;
            }

            // low end --> flat

            ll = 0;
            if (type == 0)
            {
                a = 0;
            }
            else
            {
                a = kohinanTaso[0];
            }

            hl = Mathf.RoundToInt(barkWords[0] * fftres);
            b = kohinanTaso[0];

            // If the first centre rounds to bin 0, only the start value is written and the
            // infinite or NaN slope goes unused.
            float slope2 = (b - a) / (hl - ll);
            float Qxx = a;
            for (int k = ll; k <= hl; k++)
            {
                bp_resp[k] = Qxx;
                Qxx += slope2;
            }

            // For the gain call the last centre is 5200 Hz, which is bin 241 at 44100 Hz with a
            // 2048-point FFT. So bins 241 to 295 ramp to zero there.
            ll = Mathf.RoundToInt(barkWords[M - 1] * fftres);
            a = kohinanTaso[M - 1];
            hl = N - 1;

            if (type == 0)
            {
                b = 0;
            }
            else
            {
                b = kohinanTaso[M - 1];
            }
            float slope3 = (b - a) / (hl - ll);
            float xxx = a;
            for (int k = ll; k <= hl; k++)
            {
                bp_resp[k] = xxx;
                xxx += slope3;
            }
        }

        /// <summary>
        /// Salience with Peak iteration
        /// </summary>
        public void tColatutSalience(float[] sfc, float[]sig)
        {
            #region init
            int i;
            // Side width of the subtraction kernel: 4 bins either way, so 9 kernel entries are
            // used.
            int fftBins_half = 4;

            if (m_estopatsit > 0)
            {
                fftBins_half = (int)Mathf.Round(2 * Mathf.Pow(2.0f, 1.0f));
            }
            i = 0;
            // Peak subtraction works on a copy, which leaves the input spectrum unchanged.
            for (; i < m_paivityksenRajaTaajuus; i++)
            {
                m_faded[i] = sig[i];
            }
            int j;
            float m;
            float maxvalue = 0.0f;
            #endregion

            int k = 0;
            // Each pass scores all candidates on the residual, records the strongest, and
            // subtracts a kernel-shaped peak at each of its harmonics. Later passes therefore
            // score only what remains.
            while (k < m_estopatsit)
            {
                EstaANT(m_uusinMaksimit, m_faded, m_fftLength, m_painoArvot);

                int maxind = 0;
                // The sentinel start lets the first candidate win over any score above -8888.8, so
                // one candidate is always chosen.
                float maxval = -8888.8f;
                i = 0;
                for (; i != m_painoArvot; i++)
                {
                    if (maxval < m_uusinMaksimit[i])
                    {
                        maxval = m_uusinMaksimit[i];
                        maxind = i;
                    }
                }

                m = m_pitchLag_sec[maxind];
                m_tallennaJoistaArvot[k] = maxind;
                m_peakTemps[k] = maxval;

                k++;

                // clear output
                i = 0;
                for (; i != m_paivityksenRajaTaajuus; i++)
                {
                    m_LTFAT[i] = 0.0f; // clear output
                }

                int nn = 1;
                // Harmonics run while nn*fftLength/(lag - 0.5) stays below
                // m_paivityksenRajaTaajuus - 5, which leaves room for the 4-bin kernel. Each peak
                // is the largest residual value in the candidate's stored bin range.
                for (; nn < MAXFILTERS && nn * m_fftLength / (m - m_lagOffset) < m_paivityksenRajaTaajuus - fftBins_half - 1; nn++)
                {
                    int mm = (nn - 1) + MAXFILTERS * maxind;

                    int n1 = m_spectPos1ind[mm]; // lower end
                    int n2 = m_spectPos2ind[mm]; // higher end

                    // Starting below zero means the lower end n1 is taken even when the whole
                    // range is zero.
                    maxvalue = -1.0f;
                    j = n1; // max index
                    i = n1;
                    for (; i <= n2; i++)
                    {
                        if (maxvalue < m_faded[i])
                        {
                            maxvalue = m_faded[i];
                            j = i; // max index
                        }
                    }

                    m_suurinMaksimit[nn - 1] = j; // Peak index
                    m_suurinMaksimitTemp[nn - 1] = maxvalue; // Peak magnitude
                }

                nn = 1;
                for (; nn < MAXFILTERS && nn * m_fftLength / (m - m_lagOffset) < m_paivityksenRajaTaajuus - fftBins_half - 1d; nn++)
                {
                    j = m_suurinMaksimit[nn - 1];

                    // The kernel height is the peak value times the harmonic-weight form evaluated
                    // at the peak bin. The start is clamped at bin 0, so low harmonics do not
                    // index below the buffer.
                    float apu1 = (m_sampleRate / m + m_ZCDselect) * m_Ntotal[j];

                    float apu2 = j - fftBins_half;
                    if (apu2 < 0)
                    {
                        apu2 = 0;
                    }

                    i = (int)apu2;
                    for (; i <= j + fftBins_half; i++)
                    {
                        // The kernel index i - j + 4 runs from 0 to 8 over bins j-4 to j+4.
                        m_LTFAT[i] += apu1 * m_suurinMaksimitTemp[nn - 1] * m_indeksiTaulukot[i - j + fftBins_half];
                    }
                }
                i = 0;
                for (; i != m_paivityksenRajaTaajuus; i++)
                {
                    // Residual values are clamped at zero after each subtraction.
                    m_faded[i] -= m_LTFAT[i];
                    if (m_faded[i] < 0f)
                    {
                        m_faded[i] = 0f;
                    }
                }
            }

            // Final scores come from the residual after all passes. Each picked candidate then
            // gets back m_skaalaIlmaisuBW times the score it had when picked. These are written in
            // reverse order, so when a candidate was chosen more than once, its earliest pick
            // wins.
            EstaANT(m_uusinMaksimit, m_faded, m_fftLength, m_painoArvot);
            while (k > 0)
            {
                k--;
                m_uusinMaksimit[(int)m_tallennaJoistaArvot[k]] = m_skaalaIlmaisuBW * m_peakTemps[k];
            }
            i = 0;
            for (; i < m_painoArvot; i++)
            {
                sfc[i] = m_uusinMaksimit[i];
            }

            // Optional boost below 200 Hz by a factor of 1.24 - 0.0024*(f - 82.4), clamped to 1 to
            // 1.28. A 150 Hz candidate gets 1.078, a 50 Hz candidate gets the cap of 1.28, and 199
            // Hz computes 0.96, which is raised to 1.
            if (m_antaaGligMaksimit > 0)
            {
                i = 0;
                for (; i < m_painoArvot; i++)
                {
                    if (m_pitchLag_hertz[i] < 200f)
                    {
                        float tmp = m_muistreME_coeffs[0] + m_muistreME_coeffs[1] * (m_pitchLag_hertz[i] - 82.4f);
                        if (tmp > m_muistreME_coeffs[2])
                        {
                            tmp = m_muistreME_coeffs[2];
                        }
                        if (tmp < 1.0f)
                        {
                            tmp = 1.0f;
                        }
                        sfc[i] = sfc[i] * tmp;
                    }
                }
            }

            // Values not listed, such as -1, leave the scores unscaled.
            switch (m_koostetutOminaisuudet)
            {
                case -1:
                    break;
                case 0:
                    {
                        // MAX normalization
                        maxvalue = 0.0f;
                        i = 0;
                        for (; i != m_painoArvot; i++)
                        {
                            if (maxvalue < sfc[i])
                            {
                                maxvalue = sfc[i];
                            }
                        }

                        // An all-zero result is left as it is instead of being divided by zero.
                        if (maxvalue == 0.0f)
                        {
                            maxvalue = 1;
                        }
                        VectorAPI.vsmul(sfc, 1.0f / maxvalue, m_painoArvot);
                        break;
                    }
                case 1:
                    {
                        // rms normalization
                        maxvalue = 0.0f;
                        i = 0;
                        for (; i != m_painoArvot; i++)
                        {
                            maxvalue += sfc[i] * sfc[i];
                        }
                        // Divides by the root mean square of all candidate scores, again with a
                        // zero guard.
                        maxvalue = Mathf.Sqrt(maxvalue / m_painoArvot);
                        if (maxvalue == 0.0f)
                        {
                            maxvalue = 1f;
                        }
                        VectorAPI.vsmul(sfc, 1.0f / maxvalue, m_painoArvot);
                        break;
                    }
                case 2:
                    {
                        // Normalization 0..1
                        maxvalue = 0.0f;
                        // Fixed divisors: 3 for frames over 60 ms and 1.5 otherwise, the same 60
                        // ms split that picks m_ZCDselect.
                        if (1000 * m_signalLength / m_sampleRate > 60f)
                        {
                            maxvalue = 3;
                        }
                        else
                        {
                            maxvalue = 1.5f;
                        }
                        VectorAPI.vsmul(sfc, 1.0f / maxvalue, m_painoArvot);
                        break;
                    }
            }
        }

        /// <summary>
        /// Computes a weighted harmonic sum per candidate in C#. For each harmonic slot filled by
        /// AlustaRajaArvot, it takes the largest modSpectra value in that slot's bin range and adds
        /// it times the slot weight. The loop limit matches AlustaRajaArvot, so only filled slots
        /// are read. spectrumSize must not exceed the candidate count.
        /// </summary>
        public void laskePainoArvo(float[] spectrum, float[] modSpectra, int fftLength, int spectrumSize)
        {
            float max;
            float scaleBP = (m_paivityksenRajaTaajuus - 1) * m_sampleRate / fftLength;
            for (int i = 0; i < spectrumSize; i++)
            {
                spectrum[i] = 0.0f;
                int k = 1;
                float spec_res = m_sampleRate / (m_pitchLag_sec[i] - 0.5f);
                float limit2 = spec_res;
                int ind2;
                // ind1 + k equals 20*i + k - 1, the slot layout of AlustaRajaArvot.
                int ind1 = MAXFILTERS * i - 1;
                while (k < MAXFILTERS && limit2 < scaleBP)
                {
                    ind2 = k + ind1;
                    int k1 = m_spectPos1ind[ind2];
                    int k2 = m_spectPos2ind[ind2];
                    // A zero-width range reads its single bin directly. Wider ranges start from 0,
                    // so their result is never negative.
                    if (k1 == k2)
                    {
                        max = modSpectra[k1];
                    }
                    else
                    {
                        max = 0.0f;
                        for (int n = k1; n <= k2; n++)
                        {
                            if (max < modSpectra[n])
                            {
                                max = modSpectra[n];
                            }
                        }
                    }
                    spectrum[i] += m_sf_bw[ind2] * max;
                    k = k + 1;
                    limit2 = limit2 + spec_res;
                }
            }
        }


        /// <summary>
        /// Scores every candidate by passing the spectrum S and the harmonic tables to
        /// FFTCalculationAPI.calcLambdaWithIndexTables_C. The results land in TO, which
        /// tColatutSalience reads back.
        /// </summary>
        public void EstaANT(float[] TO, float[] S, int fftLength, int M)
        {
            // ind is rebuilt only when it is missing or sized for another count; KaynnistaAnalyysi
            // nulls it when the tables change.
            if (ind == null || M != ind.Length)
            {
                ind = new int[M];

                float limn = (m_paivityksenRajaTaajuus - 1) * m_sampleRate / fftLength;
                int ll2 = -1;
                // For candidate i, k starts at 20*i and advances once per harmonic below the top
                // analysed bin, at most 19 times. So ind[i] ends one past the candidate's last
                // filled slot; for example, when 28 harmonics fit, the cap gives ind[i] = 20*i +
                // 19.
                for (int i = 0; i != M; i++)
                {
                    float spec_res = m_sampleRate / (m_pitchLag_sec[i] - 0.5f);
                    float lim = spec_res;
                    int k = 1 + ll2;
                    int no = MAXFILTERS + ll2;
                    while (k < no && lim < limn)
                    {
                        k = k + 1;
                        lim = lim + spec_res;
                    }
                    ind[i] = k;
                    ll2 = ll2 + MAXFILTERS;
                }
            }

			FFTCalculationAPI.calcLambdaWithIndexTables_C(TO, M, MAXFILTERS, ind, S, m_sf_bw, m_spectPos2ind, m_spectPos1ind);
        }

        /// <summary>
        /// Computes the magnitude responses of a window family for dy frequencies taken from war,
        /// with wt2 = 2*pi*rkf. The terms sin(u*K1)/u and (cos(u*K1)-1)/u are the integrals over 0
        /// to K1 of cos(u*t) and -sin(u*t). So q3 and q4 are the real and imaginary parts of a
        /// continuous integral, and IR holds their magnitude.
        /// </summary>
        public void laskeIkkunanVaste(float[] IR, float rkf, float[] war, int dy, int K, int type)
        {
            float a2, a1, a0, ws2;
            float wt2 = 2 * Mathf.PI * rkf;

            // Type 4 uses the Hamming coefficients of the default window (0.54 and -0.46 with
            // period K-1), and type 5 uses 0.5 and -0.5. Type 0 and any unlisted type use a2 = 0,
            // a1 = 1, a0 = 0. Type 2 adds the phase offset ws2, which selects the second loop.
            switch (type)
            {
                case 0:
                    a2 = 0;
                    a1 = 1;
                    a0 = 0;
                    ws2 = 0;
                    break;
                case 2:
                    a2 = 0;
                    a1 = 1;
                    a0 = Mathf.PI / K;
                    ws2 = -Mathf.PI / 2 + Mathf.PI / (K * 2f);
                    break;
                case 4:
                    a2 = 0.54f;
                    a1 = -0.46f;
                    a0 = 2 * Mathf.PI / (K - 1f);
                    ws2 = 0;
                    break;
                case 5:
                    a2 = 0.5f;
                    a1 = -0.5f;
                    a0 = 2 * Mathf.PI / (K - 1f);
                    ws2 = 0;
                    break;
                default:
                    a2 = 0;
                    a1 = 1;
                    a0 = 0;
                    ws2 = 0;
                    break;
            }

            float ws, q3, q4, K1;
            int i;
            K1 = K - 1f;
            if (ws2 == 0)
            {
                for (i = 1; i <= dy; i++)
                {
                    ws = -2 * Mathf.PI * war[i - 1] / K;
                    // Nudging ws away from wt2 keeps the wt2 - ws and wt2 + ws denominators from
                    // reaching zero.
                    if (Mathf.Abs(Mathf.Abs(ws) - Mathf.Abs(wt2)) < 0.000000001f)
                    {
                        ws = ws + 0.000000001f;
                    }
                    q3 = 0.5f * a2 * (Mathf.Sin((wt2 - ws) * K1) / (wt2 - ws) + Mathf.Sin((wt2 + ws) * K1) / (wt2 + ws)) +
                        0.25f * a1 * (Mathf.Sin((wt2 - ws - a0) * K1) / (wt2 - ws - a0) + Mathf.Sin((wt2 - ws + a0) * K1) / (wt2 - ws + a0) +
                        Mathf.Sin((wt2 + ws - a0) * K1) / (wt2 + ws - a0) + Mathf.Sin((wt2 + ws + a0) * K1) / (wt2 + ws + a0));
                    q4 = 0.5f * a2 * ((Mathf.Cos((wt2 - ws) * K1) - 1) / (wt2 - ws) + (-Mathf.Cos((wt2 + ws) * K1) + 1) / (wt2 + ws)) +
                        0.25f * a1 * ((Mathf.Cos((wt2 - ws - a0) * K1) - 1) / (wt2 - ws - a0) +
                        (Mathf.Cos((wt2 - ws + a0) * K1) - 1) / (wt2 - ws + a0) +
                        (-Mathf.Cos((wt2 + ws - a0) * K1) + 1) / (wt2 + ws - a0) +
                        (-Mathf.Cos((wt2 + ws + a0) * K1) + 1) / (wt2 + ws + a0));
                    IR[i - 1] = Mathf.Sqrt(q3 * q3 + q4 * q4);
                }
            }
            else
            {
                // Same response with the phase ws2 added inside the a1 terms, and with a larger
                // nudge.
                for (i = 1; i <= dy; i++)
                {
                    ws = -2 * Mathf.PI * war[i - 1] / K;
                    if (Mathf.Abs(Mathf.Abs(ws) - Mathf.Abs(wt2)) < 0.0001f)
                    {
                        ws = ws + 0.0001f;
                    }
                    q3 = 0.5f * a2 * (Mathf.Sin((wt2 - ws) * K1) / (wt2 - ws) + Mathf.Sin((wt2 + ws) * K1) / (wt2 + ws)) +
                        0.25f * a1 * ((Mathf.Sin((wt2 - ws - a0) * K1 - ws2) - Mathf.Sin(ws2)) / (wt2 - ws - a0) +
                        (Mathf.Sin((wt2 - ws + a0) * K1 + ws2) - Mathf.Sin(ws2)) / (wt2 - ws + a0) +
                        (Mathf.Sin((wt2 + ws - a0) * K1 - ws2) - Mathf.Sin(-ws2)) / (wt2 + ws - a0) +
                        (Mathf.Sin((wt2 + ws + a0) * K1 + ws2) - Mathf.Sin(ws2)) / (wt2 + ws + a0));
                    q4 = 0.5f * a2 * ((Mathf.Cos((wt2 - ws) * K1) - 1) / (wt2 - ws) + (-Mathf.Cos((wt2 + ws) * K1) + 1) / (wt2 + ws)) +
                        0.25f * a1 * ((Mathf.Cos((wt2 - ws - a0) * K1 - ws2) - Mathf.Cos(-ws2)) / (wt2 - ws - a0) +
                        (Mathf.Cos((wt2 - ws + a0) * K1 + ws2) - Mathf.Cos(ws2)) / (wt2 - ws + a0) +
                        (-Mathf.Cos((wt2 + ws - a0) * K1 - ws2) + Mathf.Cos(-ws2)) / (wt2 + ws - a0) +
                        (-Mathf.Cos((wt2 + ws + a0) * K1 + ws2) + Mathf.Cos(ws2)) / (wt2 + ws + a0));
                    IR[i - 1] = Mathf.Sqrt(q3 * q3 + q4 * q4);
                }
            }
        }
        /// <summary>
        /// Bubble sort, ascending and in place: full passes repeat until one makes no swap, which
        /// for the 21 masking groups takes at most 21 passes.
        /// </summary>
        void mediaanilta(float[] x)
        {
            bool any = true;
            while (any)
            {
                any = false;
                for (int n = 1; n < x.Length; n++)
                {
                    if (x[n - 1] > x[n])
                    {
                        float apu = x[n - 1];
                        x[n - 1] = x[n];
                        x[n] = apu;
                        any = true;
                    }
                }
            }
        }

        #region FUNKATIT
        /// <summary>
        /// Each of these forwards to the same instance's method of the matching name, with the same
        /// arguments.
        /// </summary>
        public void kutsuHaeOminaisuudet(ref float[] ominaisuudet)
        {
            Salience instance = this;
            instance.haeOminaisuudet(ref ominaisuudet);
        }
        public void kutsuHaeAsteikolla(ref float[] scaledVals)
        {
            Salience instance = this;
            instance.haeAsteikolla(ref scaledVals);
        }
        public void kutsuOminaisuuksienArvot(float sampleRate, int signalLength)
        {
            Salience instance = this;
            instance.OminaisuuksienArvot(sampleRate, signalLength);
        }
        public void kutsuVaihdaIkkuna(float[] ikkuna)
        {
            Salience instance = this;
            instance.vaihdaIkkuna(ikkuna);
        }
        public float[] kutsuHaeIkkunaVerhot()
        {
            Salience instance = this;
            return instance.haeIkkunaVerhot();
        }
        public void kutsuMuutaEstopatsitLukumaara(int extraPasses)
        {
            Salience instance = this;
            instance.muutaEstopatsitLukumaara(extraPasses);
        }
        private void kutsuLisaToistuvienPiirteidenValisijat()
        {
            Salience instance = this;
            instance.lisaToistuvienPiirteidenValisijat();
        }
        public void kutsuMuutaPaivityksenRajaTaajuustasoa(float rajaTaajuusTaso)
        {
            Salience instance = this;
            instance.muutaPaivityksenRajaTaajuustasoa(rajaTaajuusTaso);
        }
        public void kutsuAlustaRajaArvot()
        {
            Salience instance = this;
            instance.AlustaRajaArvot();
        }
        public void kutsuFourierAnalyysi(float[] modelSpec_dB, float[] sig, float[] prevsig)
        {
            Salience instance = this;
            instance.FourierAnalyysi(modelSpec_dB, sig, prevsig);
        }
        public void kutsuAlustaRajaTaajuusArvioija()
        {
            Salience instance = this;
            instance.AlustaRajaTaajuusArvioija();
        }
        public void kutsuPaivitaRajaTaajuusArvioija()
        {
            Salience instance = this;
            instance.PaivitaRajaTaajuusArvioija();
        }
        public void kutsuTColatutSalience(float[] sfc, float[] sig)
        {
            Salience instance = this;
            instance.tColatutSalience(sfc, sig);
        }
        private void kutsuMediaanilta(float[] x)
        {
            Salience instance = this;
            instance.mediaanilta(x);
        }

        #endregion
        private const int YLINAYTTEISTYS = 1;
        /// <summary>
        /// Cube-root exponent applied to the band levels in m_miepp.
        /// </summary>
        private const float PURISTUSEKSPONENTTI = 0.333333f;
        /// <summary>
        /// Slots per candidate in the harmonic tables. Harmonic loops stop below this value, so at
        /// most 19 of the 20 slots are used.
        /// </summary>
        private const int MAXFILTERS = 20;
        private int m_estopatsit;
        private float m_LH_arvioija;
        /// <summary>
        /// Factor on the threshold in the masking subtraction.
        /// </summary>
        private float m_lambdaAlfa = 0.9f;
        private int m_InCriticalband;
        private int m_part;
        private int m_antaaGligMaksimit;
        private int m_koostetutOminaisuudet;
        /// <summary>
        /// Width in Hz of the masking groups built in the constructor.
        /// </summary>
        private float m_taajuusasterenKorkeus = 300;
        /// <summary>
        /// History size of each group list, and the wrap point of m_InCriticalband.
        /// </summary>
        private int m_tasoHistorianKesto = 100;
        /// <summary>
        /// Argument passed to each group list when its aggregate is read.
        /// </summary>
        private float m_kvantiili = 0.25f;
        /// <summary>
        /// Groups above this many times the median are clamped to that value.
        /// </summary>
        private float m_mediaaniKerroin = 4f;
        /// <summary>
        /// Gain applied to each band level before the cube root; the default is the square root of
        /// 2.
        /// </summary>
        public float m_tasoKerroin = 1.4142135f;
        /// <summary>
        /// Must match the 60 entries of the three band tables below, which every loop over bands
        /// indexes.
        /// </summary>
        private int m_ominaisuuksienMaara = 60;
        /// <summary>
        /// Band centres in Hz, from 65 to 5200. Each centre lies between the lLimit and m_uppLimit
        /// entries of the same index.
        /// </summary>
        private float[] m_keskiTaajuudet = {	65, 79.89317f, 95.54095f, 111.98157f, 129.25519f, 147.40404f, 166.47243f, 186.50699f, 207.55666f, 229.67285f,
											252.90964f, 277.3238f, 302.9749f, 329.92575f, 358.24213f, 387.99323f, 419.25177f, 452.0941f, 486.60046f, 522.85516f,
											560.9469f, 600.96857f, 643.01807f, 687.1982f, 733.61676f, 782.3872f, 833.62885f, 887.46674f, 944.0325f, 1003.46423f,
											1065.9073f, 1131.5143f, 1200.4453f, 1272.869f, 1348.9623f, 1428.9109f, 1512.9104f, 1601.166f, 1693.8933f, 1791.319f,
											1893.6809f, 2001.2292f, 2114.2268f, 2232.9497f, 2357.6882f, 2488.7468f, 2626.4458f, 2771.1218f, 2923.1282f, 3082.8364f,
											3250.6367f, 3426.939f, 3612.174f, 3806.7947f, 4011.2764f, 4226.1187f, 4451.846f, 4689.011f, 4938.193f, 5200f};
        private float[] lLimit = { 34.9753f, 48.3471f, 62.3966f, 77.1578f, 92.667f, 108.962f, 126.083f, 144.071f, 162.97f, 182.827f,
              203.691f, 225.611f, 248.642f, 272.84f, 298.264f, 324.976f, 353.041f, 382.529f, 413.511f, 446.062f,
              480.263f, 516.196f, 553.951f, 593.618f, 635.295f, 679.084f, 725.091f, 773.43f, 824.218f, 877.579f,
              933.643f, 992.549f, 1054.44f, 1119.46f, 1187.79f, 1259.57f, 1334.99f, 1414.23f, 1497.48f, 1584.96f,
              1676.86f, 1773.43f, 1874.88f, 1981.48f, 2093.47f, 2211.14f, 2334.78f, 2464.68f, 2601.16f, 2744.55f,
              2895.21f, 3053.5f, 3219.82f, 3394.56f, 3578.15f, 3771.05f, 3973.72f, 4186.66f, 4410.39f, 4645.45f};
        private float[] m_uppLimit = { 98.4406f, 115.028f, 132.456f, 150.767f, 170.006f, 190.22f, 211.457f, 233.771f, 257.216f, 281.848f, 
            307.728f, 334.92f, 363.489f, 393.506f, 425.044f, 458.18f, 492.995f, 529.573f, 568.006f, 608.385f, 
            650.81f, 695.385f, 742.218f, 791.425f, 843.124f, 897.443f, 954.514f, 1014.48f, 1077.48f, 1143.67f,
            1213.22f, 1286.29f, 1363.06f, 1443.73f, 1528.48f, 1617.52f, 1711.08f, 1809.37f, 1912.65f, 2021.16f,
            2135.17f, 2254.95f, 2380.8f, 2513.03f, 2651.96f, 2797.93f, 2951.3f, 3112.43f, 3281.73f, 3459.61f, 
            3646.5f, 3842.86f, 4049.17f, 4265.93f, 4493.68f, 4732.96f, 4984.37f, 5248.51f, 5526.04f, 5817.64f};
        private float[] m_muistreME_coeffs;
        private float[] m_plite_dB;
        private int m_taajuusryhmienMaksimi;
        private float[] m_taajuusRyhmat;
        /// <summary>
        /// One history list per masking group, filled in PaivitaRajaTaajuusArvioija.
        /// </summary>
        private SlidingSortedList[] m_oleelistenTaajuuksienLuettelo;
        private float[] m_LH;
        private float[] m_CBlevels;
        private float[] m_EStest;
        private float[] m_Ntot;
        private float m_LHref;
        /// <summary>
        /// Per-candidate scores written by EstaANT.
        /// </summary>
        private float[] m_uusinMaksimit;
        /// <summary>
        /// The candidate index picked in each pass, stored as a float, while m_peakTemps holds its
        /// score; each array has 10 entries.
        /// </summary>
        private float[] m_tallennaJoistaArvot;
        private float[] m_peakTemps;
        private float m_LHlambda;
        private float[] m_suurinMaksimitTemp;
        private int[] m_suurinMaksimit;
        private float[] m_indeksiTaulukot;
        /// <summary>
        /// The current candidate count; the per-candidate arrays hold at least this many entries.
        /// </summary>
        private int m_painoArvot;
        private float m_skaalaIlmaisuBW;
        private float m_lagOffset;

        /// <summary>
        /// Multiplier for BW's
        /// </summary>
        private float m_W;
        /// <summary>
        /// For Bass instruments
        /// </summary>
        private float m_ZCDselect;
        private int m_fftLength;
        /// <summary>
        /// Bin count limit; every per-bin buffer has this length.
        /// </summary>
        public int m_paivityksenRajaTaajuus;
        private float[] m_ikkuna;
        /// <summary>
        /// Upper and lower search bins per candidate and harmonic, stored in slot (k-1) + 20*i.
        /// </summary>
        private int[] m_spectPos2ind;
        private int[] m_spectPos1ind;
        /// <summary>
        /// Cached end slots per candidate, used by EstaANT.
        /// </summary>
        private int[] ind;
        /// <summary>
        /// Harmonic weights in the same slot layout as the search bins.
        /// </summary>
        private float[] m_sf_bw;
        /// <summary>
        /// RMS magnitude after the masking subtraction; m_virsimalli holds the RMS before it.
        /// </summary>
        public float m_virsimalli_db;
        public float m_virsimalli;
        /// <summary>
        /// The cached candidate count and pitches[1], used to decide when to rebuild the pitch
        /// tables.
        /// </summary>
        private uint m_ppb;
        private float m_AlkuperainenFundamentti;
        private float m_l;
        /// <summary>
        /// Tiny floor for the band power and for the masker division.
        /// </summary>
        private readonly float m_pieniArvo = 0.1f * Mathf.Sqrt(1.17549435e-36f);
        private float[] m_temp1;
        private float[] m_temp2;
        /// <summary>
        /// Residual spectrum during peak subtraction.
        /// </summary>
        private float[] m_faded;
        /// <summary>
        /// Spectrum handed from FourierAnalyysi to tColatutSalience.
        /// </summary>
        private float[] m_malliSpektri;
        /// <summary>
        /// Per-pass buffer of the kernel peaks to subtract.
        /// </summary>
        private float[] m_LTFAT;
        /// <summary>
        /// Per-bin weights used to scale the subtraction kernel.
        /// </summary>
        private float[] m_Ntotal;
        private float[] m_pitchLag_sec;
        private float[] m_pitchLag_hertz;
        /// <summary>
        /// Holds the per-bin masking threshold, then the per-bin band gain, within one
        /// FourierAnalyysi call.
        /// </summary>
        private float[] m_spektrinTasot = null;
        private float[] m_CBfc;
        private float[] m_miepp;
        private float m_sampleRate;
        private int m_signalLength;
    }
}
