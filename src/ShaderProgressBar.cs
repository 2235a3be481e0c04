/*
 * Drives a shader's _CurrentPercent from Progress and tints its numbered _ColorN slots from
 * ColorsToSet, using the renderer's material fetched in Awake. Progress set while the object is
 * inactive is kept and pushed in OnEnable. Setting color acts only when the value changes; it
 * scales each configured color's alpha by the new alpha and ignores the new RGB.
 */
using UnityEngine;

public class ShaderProgressBar : MonoBehaviour
{
    private float _progress;
    public float Progress
    {
        get { return _progress; }
        set
        {
            _progress = value;
            OnProgressChanged();
        }
    }

    private void OnProgressChanged()
    {
        // Skipped while inactive; a value set then reaches the material when the object is enabled.
        if(!gameObject.activeInHierarchy)
        {
            return;
        }
        _material.SetFloat("_CurrentPercent", Progress);
    }

    public Color[] ColorsToSet;

    private Material _material;

    private Color _color = Color.white;

    public Color color
    {
        get { return _color; }
        set
        {
            if (value != _color)
            {
                _color = value;
                if (_material == null)
                {
                    _material = GetComponent<Renderer>().material;
                }
                if (_material == null)
                {
                    return;
                }
                if (ColorsToSet != null && ColorsToSet.Length > 0)
                {
                    for (int i = 0; i < ColorsToSet.Length; i++)
                    {
                        Color targetColor = ColorsToSet[i];
                        Color color = targetColor;
                        // The new alpha is clamped to 0..1 and multiplies the configured alpha:
                        // 0.8 with 0.5 gives 0.4.
                        color.a = Mathf.Lerp(0, targetColor.a, Mathf.InverseLerp(0, 1, _color.a));
                        // Slot names are 1-based: entry 0 goes to _Color1.
                        _material.SetColor(string.Format("_Color{0}", (i + 1)), color);
                    }
                }
            }
        }
    }

    void Awake()
    {
        _material = GetComponent<Renderer>().material;
        if (ColorsToSet != null && ColorsToSet.Length > 0)
        {
            for (int i = 0; i < ColorsToSet.Length; i++)
            {
                _material.SetColor(string.Format("_Color{0}", (i + 1)), ColorsToSet[i]);
            }
        }
    }

    void OnEnable()
    {
        OnProgressChanged();
    }
}
