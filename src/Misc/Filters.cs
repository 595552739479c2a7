/*
 * Plain data for one-pole and one-zero filters: their coefficients plus the single previous sample
 * each keeps.
 */
using UnityEngine;

public struct OnePoleFilter
{
    public float b0;
    public float a1;
    public float previousOutputSample;
};

public struct OneZeroFilter
{
    public float b0;
    public float b1;
    public float previousInputSample;
};
