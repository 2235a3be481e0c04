using UnityEngine;

/// <summary>
/// Follows the player's car at Offset (x only partly, so the road stays in view), and blends to
/// a boss-fight view that adds BossFightOffset. The shaker shakes a child of this object.
/// </summary>
public class CameraController : SingletonMono<CameraController>
{
    public Vector3 Offset = new Vector3(0f, 6f, -10f);
    public Vector3 BossFightOffset = new Vector3(0f, 3f, -4f);
    public float FollowXWeight = 0.5f;
    public CarShake ShakerComponent;

    public float CamereTransitionDurationToNormal = 1f;

    #region Boss fight nitro (read by the back police when the player's nitro leaves it behind)

    public float DistanceOnBossFightNitro = 6f;
    public float BossFightNitroTransitionDuration = 1.5f;
    /// <summary>
    /// 0 to 1 and back over the transition: the police drops back and returns to its follow gap.
    /// </summary>
    public AnimationCurve OnBossFightNitroCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

    #endregion

    public Transform Transform { get; private set; }

    public Vector3 Position
    {
        get { return Transform.position; }
    }

    private Vector3 _startOffset;
    private float _modeWeight;
    private float _modeStartWeight;
    private float _modeTargetWeight;
    private float _modeTimer;
    private float _modeDuration;

    private void Awake()
    {
        Instance = this;
        Transform = transform;
        _startOffset = Offset;
    }

    private void Start()
    {
        Messaging.Game.Register(EventGame.BossFightFinished, OnBossFightFinished);
    }

    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.BossFightFinished, OnBossFightFinished);
    }

    private void OnBossFightFinished()
    {
        SetCameraMode(false, 0f, CamereTransitionDurationToNormal);
    }

    public void ResetCameraOffset()
    {
        Offset = _startOffset;
    }

    /// <summary>
    /// Blends to the boss-fight view with the given weight (0 to 1), or back to the normal view,
    /// over duration seconds.
    /// </summary>
    public void SetCameraMode(bool bossFightMode, float weight, float duration)
    {
        _modeStartWeight = _modeWeight;
        _modeTargetWeight = bossFightMode ? weight : 0f;
        _modeTimer = 0f;
        _modeDuration = duration;
    }

    private void LateUpdate()
    {
        if (_modeWeight != _modeTargetWeight)
        {
            _modeTimer += Time.deltaTime;
            _modeWeight = _modeDuration > 0f ? Mathf.Lerp(_modeStartWeight, _modeTargetWeight, _modeTimer / _modeDuration) : _modeTargetWeight;
        }

        Vector3 playerPosition = Player.Instance.Position;
        Transform.position = new Vector3(playerPosition.x * FollowXWeight, 0f, playerPosition.z) + Offset + BossFightOffset * _modeWeight;
    }
}
