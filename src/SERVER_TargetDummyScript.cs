/*
 * Moves a target back and forth between two points on the server, advancing once per physics step.
 */
using UnityEngine;

public class SERVER_TargetDummyScript : SERVER_EntityScript
{
    public Vector3 pos1, pos2;
    float time;
    public float speed;

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (IsServerInitialized)
            if(speed != 0f)
            {
                time += speed;

                if(time > 1f)
                {
                    // Wrapping time to -1 with Abs makes it ping-pong; with speed 0.5 the lerp
                    // fractions go 0.5, 1, 1, 0.5, 0, 0.5.
                    time = -1f;
                }
                transform.position = Vector3.Lerp(pos1, pos2, Mathf.Abs(time));
            }
    }

    
}
