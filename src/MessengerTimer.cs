/*
 * Counts game time toward a target and raises TimeReached with ParameterCount when PassedTime plus
 * BaseTime passes NextMessageTime. Update calls through _onUpdate, which SwitchBehavior points at
 * Timer only while a finite target exists and the game isn't paused, otherwise at an empty method.
 */
using System;
using UnityEngine;

public class MessengerTimer : MonoBehaviour
{
    [SerializeField]
    private float _nextMessageTime;
    public event Action<float, int> TimeReached;
    
    public float NextMessageTime
    {
        get { return _nextMessageTime; }
        set
        {
            _nextMessageTime = value;
            // Every change of target re-evaluates whether Update should count.
            SwitchBehavior();
        }
    }

    public float PassedTime;
    public float BaseTime;
    public int ParameterCount;

    public void OnTimeReached(float passedTime)
    {
        var handler = TimeReached;
        if (handler != null)
            handler(passedTime, ParameterCount);
    }

    private void Awake()
    {
        NextMessageTime = float.PositiveInfinity;
        PassedTime = 0;

        _onUpdate = Pause;
    }

    private void Start()
    {
        Messaging.Game.Register<bool>(EventGame.GamePaused, OnGamePaused);
    }

    private void OnDestroy()
    {
        Messaging.Game.UnRegister<bool>(EventGame.GamePaused, OnGamePaused);
    }

    private void OnGamePaused(bool isPaused)
    {
        _isGamePaused = isPaused;
        SwitchBehavior();
    }

    private void SwitchBehavior()
    {
        if (_isGamePaused || float.IsInfinity(_nextMessageTime))
            _onUpdate = Pause;
        else
            _onUpdate = Timer;
    }

    private Action _onUpdate;
    private bool _isGamePaused;

    private void Update()
    {
        _onUpdate();
    }

    private void Timer()
    {
        PassedTime += Time.deltaTime;

        // The target is cleared before raising, so a handler's ResetTimer sets the next target
        // without it being overwritten.
        if (PassedTime + BaseTime > NextMessageTime)
        {
            NextMessageTime = float.PositiveInfinity;
            OnTimeReached(PassedTime);
        }
    }

    private void Pause()
    {
        
    }

    public void ResetTimer(float nextMessageTime, int parameterCount)
    {
        NextMessageTime = nextMessageTime;
        // Folding PassedTime into BaseTime keeps their sum continuous: BaseTime 0 and PassedTime 3
        // become 3 and 0, still totaling 3.
        BaseTime += PassedTime;
        PassedTime = 0;
        ParameterCount = parameterCount;
    }

    private void OnApplicationQuit()
    {
        Destroy(gameObject);
    }
}
