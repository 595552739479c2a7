/*
 * Static bridge to a native recorder library. Start lazily creates the native engine, sizes a
 * buffer of seconds times the sample rate and starts capture, looping or not. GetPosition turns
 * the native position in milliseconds into a sample index inside that buffer, and the two readers
 * copy 16-bit samples out as floats. The static fields initialized, seconds and SAMPLERATE are
 * shared by every call, so Start must run before the readers or GetPosition. deInit releases the
 * engine and clears initialized, so the next call creates it again.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Drasaren.MicrophoneOld
{
	public class AndroidMicrophoneOld
	{
		private static bool initialized = false;	
		public static int seconds;	
			
		private static int SAMPLERATE = 16000;
		
		static private void init()
		{				
			Debug.Log("AndroidMicrophone Old init()");
			createEngine();
			initialized = true;
		}
		
		static public void deInit()
		{				
			Debug.Log("AndroidMicrophone Old deinit()");
			releaseResources();
			initialized = false;
		}
		
		static public int GetPosition()
		{
			if(!initialized)
				init();
			
			if(!IsRecording()) 
				return 0;	
		
			// Milliseconds times samples per second over 1000 gives samples, wrapped into the
			// buffer: at 16000 Hz with a 1-second buffer, 2500 ms gives 40000, and 40000 % 16000 =
			// 8000. The long cast keeps the product from overflowing int.
			return (int)(((long)getRecPosition()*SAMPLERATE/1000)%GetSampleCount());
		}
		
		static public void Start(bool loop, int lengthSec, int sampleRate)
		{
			Debug.Log("AndroidMicrophone Old Start()");
			Debug.Log ("Device model is " + SystemInfo.deviceModel);
			if (SystemInfo.deviceModel == "GT-P7300")
			{
				Debug.Log("Device is a motorola razr, setting sampling rate to 48Khz since everything else doesn't work.");
				sampleRate = 48000;
			}
			
			if(!initialized)
				init();
			
			// This is set before GetSampleCount is called, so the native buffer is sized with the
			// new rate.
			SAMPLERATE = sampleRate;
			seconds = lengthSec;
			
			createAudioRecorder(GetSampleCount(), SAMPLERATE);
			
			int shouldLoop = 0;
			if(loop)
				shouldLoop = 1;
			
			startRecording( shouldLoop );
		}
		
		static public bool IsRecording()
		{
		   	if(!initialized) 
				return false;
			
			return (isRecording() != 0);
		}
		
		static public void End()
		{
			Debug.Log("AndroidMicrophone Old End()");
			stopRecording();
		}
	
		static public float[] GetWholeBuffer()
    	{
			short[] retVal = new short[GetSampleCount()];
			float[] floatVal = new float[GetSampleCount()];
			getMicData( retVal );
			
			// convert
			for (int i = 0; i < retVal.Length; i++)
        	{
            	// Dividing by 32767 maps the 16-bit sample range onto about -1 to 1.
            	floatVal[i] = retVal[i] / 32767f;
        	}
				
			return floatVal;
    	}
	
		static public void GetBuffer(float[] buffer, int offset)
		{
			short[] retVal = new short[buffer.Length];
			
			if (Debug.isDebugBuild && !IsRecording())
			{
				Debug.Log ("We aren't recording but trying to use GetBuffer!");
			}
            
			// The native call fills retVal with buffer.Length samples read from offset, and the
			// loop below scales them the same way GetWholeBuffer does.
			getMicDataAtOffset( retVal, buffer.Length, offset );

			// convert
			for (int i = 0; i < retVal.Length; i++)
        	{
            	buffer[i] = retVal[i] / 32767f;
        	}
		}

		static public int GetSampleCount()
		{
			// This is zero until Start sets seconds; 4 seconds at 16000 Hz gives 64000.
			return seconds * SAMPLERATE;
		}

		#region INTERFACE	
		[DllImport ("micfeed")]
		private static extern void createEngine();

		[DllImport ("micfeed")]
		private static extern void createAudioRecorder( int nSamplesToRec, int sampleRate );

		[DllImport ("micfeed")]
		private static extern int startRecording( int iLoop );

		[DllImport ("micfeed")]
		private static extern void stopRecording();

		[DllImport ("micfeed")]
		private static extern int getMicData( [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1, SizeConst=0)] short[] buffer );

		[DllImport ("micfeed")]
		private static extern int getMicDataAtOffset( [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1, SizeConst=0)] short[] buffer, int length, int offset );
			
		[DllImport ("micfeed")]
		private static extern int getRecPosition();
			
		[DllImport ("micfeed")]
		private static extern int isRecording();

		[DllImport ("micfeed")]
		private static extern void releaseResources();
		#endregion
	}
}
