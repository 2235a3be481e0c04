/*
 * Mirrors a text mesh's anchor, its horizontal side and optionally its rotation whenever the
 * current language's direction changes, and can show the object for one direction only. Awake
 * registers for LanguageChanged and applies the layout at once, so LocalizationManager.Instance
 * and its CurrentLanguageData must already be set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizeLayout : MonoBehaviour
{
	public LayoutState LayoutOnRTL = new LayoutState { TextAnchor = TextAnchor.MiddleRight, LocalPosition = LockType.Right };
	public LayoutState LayoutOnLTR = new LayoutState { TextAnchor = TextAnchor.MiddleLeft, LocalPosition = LockType.Left };

	public bool DirectionSpecific;
	public LanguageDirection SpecificDirection;
	public bool Invert;

	private tk2dTextMesh _textMesh;
	private Transform _transform;

	private Dictionary<LanguageDirection, LayoutState> _layouts = new Dictionary<LanguageDirection, LayoutState>();
	private bool ManipulateTextAnchor = true;
	public bool InvertRotationOnRTL;
	private LanguageDirection _textDirection;
	private Quaternion _rotation;
	[Serializable]
	public class LayoutState
	{
		public TextAnchor TextAnchor;
		public LockType LocalPosition;
	}

	public enum LockType
	{
		None=0,
		Right=1,
		/// <summary>
		/// Used as a sign on the x position: Right forces it positive and Left forces it negative.
		/// </summary>
		Left=-1
	}

	LockType Lock;
	bool InvertOnRTl;


	void Awake()
	{
		_textMesh = GetComponent<tk2dTextMesh>();
		_transform = transform;
		_layouts.Add(LanguageDirection.RTL, LayoutOnRTL);
		_layouts.Add(LanguageDirection.LTR, LayoutOnLTR);
		// The rotation as laid out; each language change sets it or its inverse from this one.
		_rotation = _transform.rotation;
		LocalizationManager.Instance.LanguageChanged += OnLanguageChanged;
		OnLanguageChanged();
	}

	void OnDestroy()
	{
		LocalizationManager.Instance.LanguageChanged -= OnLanguageChanged;
	}

	void OnLanguageChanged()
	{
		_textDirection = LocalizationManager.Instance.CurrentLanguageData.Direction;
		if (DirectionSpecific)
			gameObject.SetActive(_textDirection==SpecificDirection);
		if (Invert)
		{
			switch (_textDirection)
			{
				case LanguageDirection.LTR:
					_textDirection = LanguageDirection.RTL;
					break;
				case LanguageDirection.RTL:
					_textDirection = LanguageDirection.LTR;
					break;
				default:
					// When Invert is set, any direction value other than LTR and RTL throws.
					throw new ArgumentOutOfRangeException();
			}
		}
		UpdateLayout();
	}

	void UpdateLayout()
	{
		if (_textMesh != null)
		{
			_textMesh.anchor = _layouts[_textDirection].TextAnchor;
			_textMesh.Commit();
		}
		if (_layouts[_textDirection].LocalPosition != LockType.None)
			_transform.localPosition = new Vector3(Mathf.Abs(_transform.localPosition.x)*(int)_layouts[_textDirection].LocalPosition, _transform.localPosition.y, _transform.localPosition.z);
		if(InvertRotationOnRTL)
			_transform.rotation=_textDirection==LanguageDirection.RTL?Quaternion.Euler(_rotation.eulerAngles*-1):_rotation;
	}


}
