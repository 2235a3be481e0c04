/*
 * Each update and on Configure, places the obstacle at its start x, y 0, and start z minus Speed
 * times the player's time to reach the owner's PlayerSpot.
 */
using UnityEngine;

public class ConstatSpeedObstacle : ChunkObject 
{
    private Vector3 _endPosition;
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
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // Example: a time of 2 at Speed 5 gives a z 10 below the start z.
        var time = Player.Instance.TimeToReachTarget(Owner.PlayerSpot.position.z);
        Transform.localPosition = new Vector3(_startLocalPosition.x, 0,
            _startLocalPosition.z - time*Speed);
    }

    public override void Configure()
    {
        base.Configure();
        UpdatePosition();
    }
}
