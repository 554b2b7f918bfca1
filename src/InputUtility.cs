/*
 * Classifies a swipe from its start and end points. A swipe shorter than minDistance inches is
 * None. Otherwise the direction whose weighted unit axis gives the largest positive dot product
 * with the movement wins. The static weight fields bias the comparison, each adding that many
 * percent to its axes.
 */
using UnityEngine;

public class InputUtility
{
    public enum FramePressState
    {
        Pressed,
        Released,
        PressedAndReleased, //注意PressedAndReleased只有catch的时候才可用，当update扫描时，必定会有一幀Pressed，一幀Released
        NotChanged
    }

    public enum SwipeDirection { Up, Down, Left, Right, None }

    public enum MouseButton { Left, Right, Middle }



    public class Swipe
    {
        public Vector3 start;
        public Vector3 end;

        public float startTime;
        public float endTime;

        public GameObject target = null;
    }

    /// <summary>
    /// The threshold is in inches, not pixels. At the 96 dpi fallback it equals 3.6 pixels.
    /// </summary>
    public static float minDistance = 0.0375f;

    /// <summary>
    /// A percent boost to the Down score: 0 means no bias, and 10 multiplies the Down score by 1.1,
    /// so Down wins slightly off-axis swipes against Left and Right.
    /// </summary>
    public static float swipeDownwardsWeight = 0;
    public static float swipeHorizontalWeight = 0;
    public static float swipeUpwardsWeight = 0;

    public static InputUtility.SwipeDirection AnalyzeSwipe( InputUtility.Swipe swipe)
    {

        // Screen.dpi reports 0 when the device dpi is unknown, so 96 is used instead to keep the
        // division meaningful.
        float dpi = Screen.dpi;
        if (dpi <= 1f)
            dpi = 96f;

        // Vector2.Distance drops z, so only screen-plane movement counts.
        float distInInches = Vector2.Distance(swipe.start, swipe.end) / dpi;

        if (distInInches < minDistance)
            return InputUtility.SwipeDirection.None;

        Vector3 dir = swipe.end - swipe.start;
        InputUtility.SwipeDirection swipeType = InputUtility.SwipeDirection.None;
        // Starting at 0 means a score must be positive to win. Ties keep the earlier check in the
        // order Up, Down, Left, Right, so an exact diagonal (1,1) with no weights scores 1 for
        // both Up and Right and returns Up.
        float maxDotProduct = 0;
        float dotProd;

        //fixed swipe up slower.
        float swipeUpweights = 1 + swipeUpwardsWeight * 0.01f;
        float swipeDownweights = 1 + swipeDownwardsWeight * 0.01f;
        float swipeHorizonweights = 1 + swipeHorizontalWeight * 0.01f;

        dotProd = Vector3.Dot(dir, Vector3.up * swipeUpweights);
        if (dotProd > maxDotProduct)
        {
            maxDotProduct = dotProd;
            swipeType = InputUtility.SwipeDirection.Up;
        }

        dotProd = Vector3.Dot(dir, Vector3.down * swipeDownweights);
        if (dotProd > maxDotProduct)
        {
            maxDotProduct = dotProd;
            swipeType = InputUtility.SwipeDirection.Down;
        }

        dotProd = Vector3.Dot(dir, Vector3.left * swipeHorizonweights);
        if (dotProd > maxDotProduct)
        {
            maxDotProduct = dotProd;
            swipeType = InputUtility.SwipeDirection.Left;
        }

        dotProd = Vector3.Dot(dir, Vector3.right * swipeHorizonweights);

        if (dotProd > maxDotProduct)
        {
            maxDotProduct = dotProd;
            swipeType = InputUtility.SwipeDirection.Right;
        }

        return swipeType;
    }

}
