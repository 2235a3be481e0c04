/*
 * Builds a row of health segments once and keeps it on the player on screen. SetupHealthUI creates
 * up to MaxLine segments centred on HealthUIRoot. OnPlayerHealthChange lights one segment per
 * health point and marks wrapped extra points as doubled, calling setup first so it works in any
 * order. Update maps the player's anchor from the scene camera into the UI camera each frame.
 */
using UnityEngine;

public class PlayerHealthUI : MonoBehaviour
{
    private const int MaxLine = 5;
    private const float MaxX = 2.78f;
    public bool UpdatePosition = false;
    public PlayerHealthLine HealthLinePrefab;
    public Transform HealthUIRoot;
    public float LineSize = 1;
    public float Offset = 0.2f;
    private PlayerHealthLine[] _healthLines;
    private bool _init = false;

    public void SetupHealthUI()
    {
        if(_init)
        {
            return;
        }
        _init = true;
        
        int numLine = Mathf.Min(MaxLine, Game.Settings.PlayerCarParameters.Health);
        // With 3 lines, LineSize 1 and Offset 0.2, length is 3.4 and startX is -1.2, so the
        // segment centres fall at -1.2, 0 and 1.2.
        float length = numLine * (LineSize + Offset) - Offset;
        float startX = (-length + LineSize) * 0.5f;
        _healthLines = new PlayerHealthLine[numLine];
        for(int i = 0; i < numLine; ++i)
        {
            PlayerHealthLine line = Instantiate(HealthLinePrefab, HealthUIRoot.position, Quaternion.identity);
            _healthLines[i] = line;

            line.Transform.parent = HealthUIRoot;
            line.Transform.localPosition = startX * Vector3.right;
            line.Transform.localRotation = Quaternion.identity;

            startX += LineSize + Offset;
            // The first segment hides RightBack and the last hides LeftBack. With a single segment
            // both are hidden.
            if(i == 0)
            {
                line.RightBack.SetActive(false);
            }

            if(i == numLine - 1)
            {
                line.LeftBack.SetActive(false);
            }

            line.gameObject.SetActive(true);
        }
    }

    public void OnPlayerHealthChange()
    {
        SetupHealthUI();
        int health = Player.Instance.Health;
        for(int i = 0; i < _healthLines.Length; ++i)
        {
            _healthLines[i].CurrentState = i < health ? 1 : 0;
        }

        // Health above the segment count wraps around. With 5 segments and 7 health, points 5 and
        // 6 mark segments 0 and 1 as doubled. Points beyond twice the count are not shown.
        if(_healthLines.Length < health)
        {
            for(int i = _healthLines.Length; i < health; ++i)
            {
                if(i + 1 > _healthLines.Length * 2)
                    break;
                
                if(i < health)
                {
                    _healthLines[i % _healthLines.Length].CurrentState = 2;
                }
            }
        }
    }

    void Update()
    {
        Vector3 playerPos = SingletonMono<ReferenceManagerInGame>.Instance.SceneCamera.WorldToScreenPoint(
            Player.Instance.HealUIPoistion.position);

        // The screen point keeps the scene depth as z. Only x and y are used, and the root keeps
        // its own z.
        playerPos = SingletonMono<ReferenceManagerInGame>.Instance.UICamera.ScreenToWorldPoint(playerPos);

        Vector3 newPos = new Vector3(playerPos.x, playerPos.y, HealthUIRoot.position.z);
        HealthUIRoot.position = newPos;
    }
}
