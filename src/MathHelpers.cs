using UnityEngine;
/*
 * File Purpose: This is a toolkit for specific math things the program may need.
 */
public static class MathHelpers
{

    /// <summary>
    /// This function scales a value between -1 and 1 by a symmetrical animation curve.
    /// In other words, the input curve must be symmetrical. The easiest way to ensure
    /// this if working in the unity editor is to 1) set both sides (only one side is 
    /// exposed) of the animation curve to the same curve, 2) set both sides of the
    /// animationcurve to autosmooth. If autosmooth is not set, the rightside/sides
    /// tangents may cause a kink in the animation curve at x=0.
    /// 
    /// If input is less than 0 the output will be reversed.
    /// </summary>
    /// <param name="input">between -1 and 1 range ,,, out of range will be clipped to same side</param>
    /// <param name="curve">The symmetrical aniamtion curve to apply to the input (x is input)</param>
    /// <returns></returns>
    public static float ScaleInputBySymmetricCurve(float input, AnimationCurve curve)
    {

        // Mathf.Sign(0) returns 1, so an input of 0 gives curve(0). An input of −0.5 gives
        // −curve(0.5).
        return curve.Evaluate(Mathf.Abs(input)) * Mathf.Sign(input);
    }

    /// <summary>
    /// This function scales a value between 0 and 1 by an animation curve that starts around 0
    /// and ends around 1 in y value. Input (0-1) is x value.
    /// </summary>
    public static float ScaleInputByAsymmetricCurve(float input, AnimationCurve curve)
    {

        return curve.Evaluate(input);
    }

    /// <summary>
    /// This function maps a value that is in the range [inputstart, inputend] to
    /// the range [outputstart, outputend]. 
    /// 
    /// inputstart ---------x---------------- inputend
    ///        outputstart---x--------------------outputend
    /// 
    /// </summary>
    /// <param name="inputStart"></param>
    /// <param name="inputEnd"></param>
    /// <param name="outputStart"></param>
    /// <param name="outputEnd"></param>
    /// <param name="inputValue"></param>
    /// <returns></returns>
    public static float LinMap(float inputStart, float inputEnd, float outputStart, float outputEnd, float inputValue)
    {
        // Equal input bounds divide by zero, giving infinity or NaN. Values outside the input
        // range extrapolate rather than clamp. For example, LinMap(0, 10, 100, 200, 2.5) = 125.
        float inputLength = inputEnd - inputStart;
        float outputLength = outputEnd - outputStart;

        // determines percentage of distance into input [and in output]),, adds outputStart to bring our value on the output basis
        return (((inputValue - inputStart) / (inputLength)) * outputLength) + outputStart;
    }
}
