/*
 * Draws a normalized 0..1 progress either by scaling Bar along one axis or by driving a radial
 * shader's _CurrentPercent, with optional fill from full, smoothing and progress-dependent colors.
 * Setting ProgressNormalized clamps the value and moves the visual value, directly or, when
 * smoothing, toward a target with decreases applied at once, then redraws. Update keeps easing the
 * visual value each frame while smoothing is on. Colors go to the shader's slots for radial bars,
 * or to a tk2d sprite chosen by threshold for scaled bars.
 */
using System;
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
	#region Inspector Fields

	public Transform Bar;
	private Material _radialBarMaterial;
	/// <summary>
	/// Fetched from Bar's renderer on first use and cached afterwards.
	/// </summary>
	private Material RadialBarMaterial
	{
		get
		{
			if (_radialBarMaterial == null)
			{
				_radialBarMaterial = Bar.GetComponent<Renderer>().material;
			}
			return _radialBarMaterial;
		}
		set { _radialBarMaterial = value; }
	}

	public bool RadialBar;
	public bool UseRadialRange;
	public Vector2 RadialProgressRange;
	public bool DisableOnZero;
	public bool HandleActiveDisableState = true;
    private float _progressNormalized;

    [SerializeField]
	private bool _smoothUpdate;
	public bool SmoothUpdate
	{
		get { return _smoothUpdate; }
		set
		{
			// Turning smoothing off snaps the visual and target values to the reported progress so
			// the bar does not stay mid-animation.
			if (_smoothUpdate && !value)
			{
				_currentVisualProgress = _targetProgress = _progressNormalized;
			}
			_smoothUpdate = value;
		}
	}

	public float SmoothingRigidness = 1.0f;
	public bool VisualProgressAsProgress;
	public bool StartFromFull;
	public int ScaleAxisIndex;

    private float _targetProgress;
    private float _currentVisualProgress;

	public float ProgressNormalized
	{
		// Returns the animated value when VisualProgressAsProgress is set, otherwise the last
		// reported value.
		get { return VisualProgressAsProgress ? _currentVisualProgress : _progressNormalized; }
		set
		{
			_progressNormalized = Mathf.Clamp01(value);// Progress reported
			if (SmoothUpdate)
			{
				_targetProgress = _progressNormalized;
				// Only increases animate: with visual 0.8, setting 0.3 drops the bar straight to
				// 0.3, while going from 0.3 to 0.9 then eases up.
				if (_targetProgress < _currentVisualProgress)
				{
					_currentVisualProgress = _targetProgress;
				}
			}
			else
			{
				_currentVisualProgress = _progressNormalized;
			}
            // Runs one smoothing step at once (Update acts only when SmoothUpdate is on) before
            // redrawing.
            Update();
			UpdateVisual();
		}
	}

    public int TargetValue
	{
		// The end value of the fill: 0 when the bar drains from full, 1 otherwise.
		get { return StartFromFull ? 0 : 1; }
	}

	[SerializeField]
	private ProgressValueColor[] _progressValueColors;
	private int _currentProgressColorIndex;
	public ProgressValueColor[] ProgressValueColors
	{
		get { return _progressValueColors; }
		set
		{
			_progressValueColors = value;
			// Radial bars get the colors and thresholds in the shader's numbered slots, with
			// thresholds mirrored as 1 - Progress when filling from full. Scaled bars just reapply
			// the current color.
			if (RadialBar)
			{
				if (ProgressValueColors.Length > 0)
				{
					RadialBarMaterial.SetColor("_Color1", ProgressValueColors[0].Color);
				}
				if (ProgressValueColors.Length > 1)
				{
					RadialBarMaterial.SetColor("_Color2", ProgressValueColors[1].Color);
					if (!StartFromFull)
					{
						RadialBarMaterial.SetFloat("_Percent2", ProgressValueColors[1].Progress);
					}
					else
					{
						RadialBarMaterial.SetFloat("_Percent2", (1.0f - ProgressValueColors[1].Progress));
					}
				}
				if (ProgressValueColors.Length > 2)
				{
					RadialBarMaterial.SetColor("_Color3", ProgressValueColors[2].Color);
					if (StartFromFull)
					{
						RadialBarMaterial.SetFloat("_Percent3", (1.0f - ProgressValueColors[1].Progress));
						RadialBarMaterial.SetFloat("_Percent2", (1.0f - ProgressValueColors[2].Progress));
					}
					else
					{
						RadialBarMaterial.SetFloat("_Percent3", ProgressValueColors[2].Progress);
					}
				}
				if (ProgressValueColors.Length > 3)
				{
					if (StartFromFull)
					{
						RadialBarMaterial.SetColor("_Color4", ProgressValueColors[1].Color);
						RadialBarMaterial.SetColor("_Color2", ProgressValueColors[3].Color);
					}
					else
					{
						RadialBarMaterial.SetColor("_Color4", ProgressValueColors[3].Color);
					}
					RadialBarMaterial.SetFloat("_Percent4", ProgressValueColors[3].Progress);
				}

			}
			else
			{
				UpdateBarColor();
			}
		}
	}

	[Serializable]
	public class ProgressValueColor
	{
		public float Progress;
		public Color Color;
	}

	#endregion


	#region Unity Methods

	private void Awake()
	{
		if (Bar == null)
		{
			Bar = transform;
		}
	    // Bar is defaulted first because ResetBar redraws through it.
	    ResetBar();
    }

	#endregion


	#region Private Methods

	private void UpdateVisual()
	{
		if (HandleActiveDisableState)
		{
			if (DisableOnZero)
			{
				// With DisableOnZero the object hides exactly when the visual progress is 0.
				gameObject.SetActive(_currentVisualProgress > 0);
			}
			else
			{
				gameObject.SetActive(true);
			}
		}

	    if (_currentVisualProgress < 0)
	    {
	        _currentVisualProgress = 0;
	        return;       
	    }

		// Filling from full inverts the output: visual 0.25 draws as 0.75.
		float outputProgress = StartFromFull ? 1.0f - _currentVisualProgress : _currentVisualProgress;
		if (!RadialBar)
		{
			Vector3 localScale = Vector3.one;
			// Only the chosen axis (0 x, 1 y, 2 z) is scaled; the other axes stay at 1.
			localScale[ScaleAxisIndex] = outputProgress;
			Bar.transform.localScale = localScale;

			//Update bar progress color
			if(ProgressValueColors == null || ProgressValueColors.Length == 0)
				return;
			for (int i = 0; i < ProgressValueColors.Length; i++)
			{
				// The index becomes one past the last threshold exceeded, clamped to the last
				// entry. With thresholds 0, 0.5, 0.8, progress 0.6 ends at index 2 and 0.9 also
				// ends at 2. At exactly 0 no threshold is exceeded, so the index stays as it was.
				if (_currentVisualProgress > ProgressValueColors[i].Progress && _currentProgressColorIndex != (i + 1))
				{
					_currentProgressColorIndex = (i + 1);
					if (_currentProgressColorIndex >= ProgressValueColors.Length)
					{
						_currentProgressColorIndex = ProgressValueColors.Length - 1;
					}
					UpdateBarColor();
				}
			}
		}
		else
		{
			float targetProgress = outputProgress;
			if (UseRadialRange)
			{
				// Maps output into the configured range: with range (0.1, 0.9), 0.25 becomes 0.1 +
				// 0.8 × 0.25 = 0.3.
				targetProgress = Mathf.Lerp(RadialProgressRange.x, RadialProgressRange.y, targetProgress);
			}
			RadialBarMaterial.SetFloat("_CurrentPercent", targetProgress);
		}
	}

    private void Update()
	{
        if (SmoothUpdate)
		{
			// Within 0.1 of the target it snaps. Otherwise it moves a SmoothingRigidness ×
			// deltaTime fraction of the gap: with rigidness 1, delta 0.02, from 0.2 toward 0.8, it
			// reaches 0.212.
			if (Mathf.Abs(_currentVisualProgress - _targetProgress) < 0.1f)
			{
				_currentVisualProgress = _targetProgress;
			}
			else
			{
				_currentVisualProgress = Mathf.Lerp(_currentVisualProgress, _targetProgress, (SmoothingRigidness * Time.deltaTime));
			}
            UpdateVisual();
		}
	}

    private float t;
    public void ResetBar()
	{
		_currentVisualProgress = _targetProgress = 0;
        // Goes through the property so the bar is redrawn at zero.
        ProgressNormalized = 0;
        _currentProgressColorIndex = 0;
		UpdateBarColor();
	}

	private tk2dBaseSprite _barSprite;

	private void UpdateBarColor()
	{
		if (RadialBar)
		{
			return;
		}

        if (ProgressValueColors == null || ProgressValueColors.Length == 0)
		{
			return;
		}
		if (_barSprite == null)
		{
			_barSprite = Bar.GetComponent<tk2dBaseSprite>();
		}
		// Needs a tk2dBaseSprite on Bar; it is looked up once and cached.
		_barSprite.color = ProgressValueColors[_currentProgressColorIndex].Color;
	}


    public void SetColor(Color color)
    {
        if (_barSprite == null)
        {
            _barSprite = Bar.GetComponent<tk2dBaseSprite>();
        }
        // Overrides the color directly; the next threshold change in UpdateVisual replaces it.
        _barSprite.color = color;
    }

	#endregion
}
