using UnityEngine;

/// <summary>
/// Draws a cubic curve from source to target in the editor. handleIn and handleOut are offsets from
/// their endpoints.
/// </summary>
public class BezierCurvy : MonoBehaviour
{
    public Vector3 handleIn;
    public Vector3 handleOut;

    public Transform target;
    public Transform source;

    void OnDrawGizmos()
    {
        if (target == null || source == null)
        {
            return;
        }
        Vector3 Lastvert = source.position;
        Gizmos.color = Color.cyan;
        // Splits the curve into 100 line segments. i starts at 1 because Lastvert already holds
        // the point at f = 0.
        for (float i = 1f; i <= 100; i++)
        {
            float f = i / 100.0f;
            Vector3 vert = Bezier(source.position + handleIn, source.position, target.position, target.position + handleOut, f);
            Gizmos.DrawLine(Lastvert, vert);
            Gizmos.DrawLine(source.position, source.position + handleIn);
            Gizmos.DrawLine(target.position, target.position + handleOut);
            Lastvert = vert;
        }

    }

    /// <summary>
    /// Gets the value on the 4 point bezier curve at the given time
    /// </summary>
    /// <param name="T0">The curve handle of start point</param>
    /// <param name="P0">start node</param>
    /// <param name="P1">The end node</param> 
    /// <param name="T1">The curve handle of end point</param>
    /// <param name="f">time</param>
    /// <returns></returns>
    public static Vector3 Bezier(Vector3 T0, Vector3 P0, Vector3 P1, Vector3 T1, float f)
    {   //bezier curve calculation   
        double _3 = 3;
        double n3 = -3;
        double n6 = -6;
        //x
        double xa = (-P0.x + _3 * T0.x + n3 * T1.x + P1.x);
        double xb = (_3 * P0.x + n6 * T0.x + _3 * T1.x);
        double xc = (n3 * P0.x + _3 * T0.x);
        double xd = (P0.x);
        //y
        double ya = (-P0.y + _3 * T0.y + n3 * T1.y + P1.y);
        double yb = (_3 * P0.y + n6 * T0.y + _3 * T1.y);
        double yc = (n3 * P0.y + _3 * T0.y);
        double yd = (P0.y);
        //z
        double za = (-P0.z + _3 * T0.z + n3 * T1.z + P1.z);
        double zb = (_3 * P0.z + n6 * T0.z + _3 * T1.z);
        double zc = (n3 * P0.z + _3 * T0.z);
        double zd = (P0.z);

        float x = (float)(xa * f * f * f + xb * f * f + xc * f + xd);
        float y = (float)(ya * f * f * f + yb * f * f + yc * f + yd);
        float z = (float)(za * f * f * f + zb * f * f + zc * f + zd);


        return new Vector3(x, y, z);
    }
}
