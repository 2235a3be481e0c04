/*
 * Moves the obstacle along its z axis at Speed units per second on every update, scaled by frame
 * time.
 */
using UnityEngine;

public class NormalObstacle : ChunkObject
{
    public float Speed = 5f;

    public override void Init()
    {
        base.Init();
    }

    public override void OnReset()
    {
        base.OnReset();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        Transform.Translate(0,0,Speed*Time.deltaTime);
    }
}
