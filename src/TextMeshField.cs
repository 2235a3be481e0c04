/*
 * Runs a tappable text field drawn with a tk2d text mesh: a mouse press activates it when the
 * press hits its collider and deactivates it otherwise. While active, text comes from the
 * on-screen keyboard, which KeyboardListener polls each frame, or from key events in OnGUI, which
 * cap it at MaxCharacter. Each change goes through UpdateText, which reorders the text for
 * display, can wrap and justify it, and moves the caret indicator beside it. With no input the
 * field shows a localized placeholder and HasInput stays false, so submitting raises no
 * TextSubmited event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PersianText;
using UnityEngine;
using System.Collections;
using NBidi;

public class TextMeshField : MonoBehaviour
{
    public Language Language;
    private LocaleInput _localeInput;
    public Camera ViewCamera;
    public tk2dTextMesh TextMesh;
    public tk2dBaseSprite BackgroundSprite;
    private MeshRenderer _textRenderer;
    public Transform TextIndicator;
    public Collider TextBoxCollider;
    public event Action TextChange;
    public event Action TextSubmited;
    private bool _active;
    public bool WordWrap;
    public bool IsRTL;

    /// <summary>
    /// Setting Text redraws at once and raises TextChange, but leaves HasInput unchanged.
    /// </summary>
    public string Text
    {
        get { return _input; }
        set
        {
            _input = value;
            UpdateText();
        }
    }

    public bool HasInput { get; set; }

    public bool Active
    {
        get { return _active; }
        set
        {
            // A press inside the field while it is active opens no second keyboard or listener.
            if (_active == value)
                return;
            _active = value;
            // On activation, a field showing the placeholder is cleared before the keyboard opens,
            // and TextChange is raised again after the listener starts.
            if (_active)
            {
                TextIndicator.gameObject.SetActive(true);
                if (!HasInput)
                    Text = string.Empty;
                OpenTouchScreenKeyboard();
                StartCoroutine(KeyboardListener());
                OnTextChange();
            }
            else
            {
                TextIndicator.gameObject.SetActive(false);
                // Deactivating with no real input puts the placeholder back before the keyboard is
                // closed and released.
                if (!HasInput)
                {
                    OnNoInput();
                }
                UpdateText();
                if (_touchScreenKeyboard != null)
                    _touchScreenKeyboard.active = false;
                _touchScreenKeyboard = null;
            }
            BackgroundSprite.color = _active ? Color.white : Color.grey;
        }
    }

    public void OnTextChange()
    {
        if (TextChange != null)
            TextChange();
    }

    public void OnTextSubmited()
    {
        // Listeners hear only real input, but the field deactivates either way.
        if (HasInput)
        {
            if (TextSubmited != null)
                TextSubmited();
        }
        Active = false;
    }
    public TouchScreenKeyboardType TouchScreenKeyboardType;
    private TouchScreenKeyboard _touchScreenKeyboard;

    public int MaxCharacter = 10;
    public int CharactersInLine = 20;
    private string _input = string.Empty;

    private void OpenTouchScreenKeyboard()
    {
        var defaultText = LocalizationManager.Instance.GetTextWithoutNbidi("TEXT_FIELD_DEFAULT_TEXT");
        // The keyboard opens with the current text, or with the placeholder text when there is no
        // input yet.
        _touchScreenKeyboard = TouchScreenKeyboard.Open(HasInput ? Text : defaultText, TouchScreenKeyboardType);
    }

    private void Awake()
    {
        BackgroundSprite.color = Color.grey;
        _textRenderer = TextMesh.GetComponent<MeshRenderer>();
        _localeInput = new LocaleInput();
    }

    private void Start()
    {
        // The field starts on the placeholder unless HasInput was set before Start.
        if (!HasInput)
        {
            OnNoInput();
        }
        UpdateText();
    }

    private void UpdateText()
    {
        // LogicalToVisual reorders the text into display order first, so wrapping works on the
        // reordered string.
        if (WordWrap)
        {
            ChangeText(GetWrappedText(NBidi.NBidi.LogicalToVisual(Text), IsRTL));
        }
        else
        {
            ChangeText(NBidi.NBidi.LogicalToVisual(Text));
        }
        OnTextChange();
    }

    private void OnLanguageChanged()
    {
        Language = LocalizationManager.Instance.Language;
        // Takes the language and text direction from LocalizationManager, then redraws so wrapping
        // and caret side follow the new direction.
        IsRTL = LocalizationManager.Instance.CurrentLanguageData.Direction == LanguageDirection.RTL;
        UpdateText();
    }

    private void ChangeText(string text)
    {
        TextMesh.text = text;
        TextMesh.Commit();

        // The caret is placed only for real input; with the placeholder it stays where it was.
        _textRenderer = TextMesh.GetComponent<MeshRenderer>();
        if (HasInput)
        {
            // The caret sits right of the mesh center by 2 × (half width + half height) for a left
            // anchor, and left of it by 2 × (half width + 0.012) for a right anchor. Other anchors
            // use 1 × (half width + half height) to the right. RTL flips the side, so a left
            // anchor with RTL puts the caret on the left.
            float multiplyer = 1f;
            float indicatorGap = _textRenderer.bounds.extents.y;

            if (TextMesh.anchor == TextAnchor.UpperLeft || TextMesh.anchor == TextAnchor.MiddleLeft || TextMesh.anchor == TextAnchor.LowerLeft)
            {
                multiplyer = 2;
            }
            else if (TextMesh.anchor == TextAnchor.UpperRight || TextMesh.anchor == TextAnchor.MiddleRight || TextMesh.anchor == TextAnchor.LowerRight)
            {
                multiplyer = -2;
                indicatorGap = 0.012f;
            }

            if (IsRTL)
            {
                multiplyer *= -1;
            }

            var localPosition = Vector3.right * (_textRenderer.bounds.extents.x + indicatorGap) * multiplyer;
            TextIndicator.localPosition = localPosition;
            // Compares the displayed string, after reordering and wrapping. Reaching MaxCharacter
            // hides the caret, and it reappears only while the field is active.
            if (text.Length >= MaxCharacter)
            {
                TextIndicator.gameObject.SetActive(false);
            }
            else if (Active)
                TextIndicator.gameObject.SetActive(true);
        }
    }
    public bool DisableActivation { get; set; }

    void Update()
    {
        // While DisableActivation is set, presses and Return are ignored, though OnGUI still takes
        // key presses for an already active field.
        if (DisableActivation)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            Ray ray = ViewCamera.ScreenPointToRay(Input.mousePosition);
            // Each left press re-evaluates Active: a collider hit within 1000 units activates the
            // field, and any miss deactivates it.
            Active = TextBoxCollider.Raycast(ray, out hit, 1000f);
        }

        if(Active)
        if(Input.GetKeyDown(KeyCode.Return))
        {
            OnTextSubmited();
        }
    }


    IEnumerator KeyboardListener()
    {
        // Copies the keyboard text into Text every frame until the keyboard reports done or
        // inactive. Any nonempty text marks the field as having input.
        while (_touchScreenKeyboard != null && !_touchScreenKeyboard.done && _touchScreenKeyboard.active)
        {
            if (_touchScreenKeyboard.text.Length > 0)
                HasInput = true;
            Text = _touchScreenKeyboard.text;
            yield return null;
        }
        // A field already deactivated (Return submitted it, or a press elsewhere) has let its
        // keyboard go and is not submitted again.
        if (_touchScreenKeyboard != null)
        {
            if (_touchScreenKeyboard.text.Length > 0)
                HasInput = true;
            Text = _touchScreenKeyboard.text;
            // A keyboard the user closed ends here and submits the text it held.
            OnTextSubmited();
        }
        yield break;
    }

    private void OnGUI()
    {
        if (!Active)
            return;
        var inputEvent = Event.current;
        // Handles hardware key presses while active; the first key clears the placeholder.
        if (inputEvent.isKey && inputEvent.type == EventType.KeyDown)
        {
            if (!HasInput)
            {
                HasInput = true;
                Text = string.Empty;
            }
            if (inputEvent.keyCode == KeyCode.Backspace)
            {
                // Backspace drops the last character, and emptying the field shows the placeholder
                // again.
                if (_input.Length > 0)
                    _input = _input.Remove(_input.Length - 1, 1);

                if (_input.Length == 0)
                {
                    OnNoInput();
                }
            }
            // Keys are appended only below MaxCharacter. Events with a key code go through
            // LocaleInput for the current language; character-only events are kept when they are
            // the digits 0 to 9.
            if (_input.Length < MaxCharacter)
            {
                if (inputEvent.keyCode != KeyCode.None)
                    _input += _localeInput.GetInputForCurrentLanguage(this.Language, inputEvent);
                else if (inputEvent.character >= '0' && inputEvent.character <= '9')
                    _input += inputEvent.character;
            }

            UpdateText();
        }
    }

    private void OnNoInput()
    {
        TextIndicator.gameObject.SetActive(false);
        HasInput = false;
        Text = LocalizationManager.Instance.GetTextWithoutNbidi("TEXT_FIELD_DEFAULT_TEXT");
    }

    /// <summary>
    /// Scans back from the last character and decides by the first strongly typed one: an
    /// Arabic-letter (AL) character gives true, a left-to-right (L) one gives false, and none gives
    /// false.
    /// </summary>
    private bool IsPersian()
    {
        for (var i = _input.Length - 1; i >= 0; i--)
        {
            if (UnicodeCharacterDataResolver.GetBidiCharacterType(_input[i]) == BidiCharacterType.L)
                return false;
            if (UnicodeCharacterDataResolver.GetBidiCharacterType(_input[i]) == BidiCharacterType.AL)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Splits each paragraph at spaces into lines of at most CharactersInLine characters, taking
    /// RTL lines from the end of the string. It then widens the gaps of every line except each
    /// paragraph's last, so lines match the widest measured line.
    /// </summary>
    string GetWrappedText(string text, bool isRTL = true)
    {
        // Text no longer than one line is returned unchanged and unjustified.
        if (text.Length <= CharactersInLine) return text;
        var target = new StringBuilder();
        foreach (var paragraph in text.Split('\n'))
        {
            var phrase = paragraph;
            if (isRTL)
            {
                while (phrase.Length > CharactersInLine)
                {
                    // RTL: takes the last CharactersInLine characters and breaks after their first
                    // space. With 10 per line, 'aaaa bbbbbbbbb' emits 'bbbbbbbbb' and keeps
                    // 'aaaa'.
                    var part = phrase.Substring(phrase.Length - CharactersInLine, CharactersInLine);
                    if (part[0] == ' ')
                    {
                        target.Append(part.Substring(1, CharactersInLine - 1) + "\n");
                        phrase = phrase.Substring(0, phrase.Length - CharactersInLine);
                    }
                    else
                    {
                        var index = part.IndexOf(' ');
                        if (index < 0)
                        {
                            target.Append(part + "\n");
                            phrase = phrase.Substring(0, phrase.Length - CharactersInLine);
                        }
                        else
                        {
                            target.Append(part.Substring(index + 1, part.Length - index - 1) + "\n");
                            phrase = phrase.Substring(0, phrase.Length - CharactersInLine + index);
                        }
                    }
                }

            }
            else
            {
                //ltr
                while (phrase.Length > CharactersInLine)
                {
                    // LTR: breaks at the last space within the first CharactersInLine characters,
                    // or cuts a word that has no space at the line length.
                    var part = phrase.Substring(0, CharactersInLine);
                    if (part[CharactersInLine - 1] == ' ')
                    {
                        target.Append(part.Substring(0, CharactersInLine - 1) + "\n");
                        phrase = phrase.Substring(CharactersInLine, phrase.Length - CharactersInLine);
                    }
                    else
                    {
                        var index = part.LastIndexOf(' ');
                        if (index < 0)
                        {
                            target.Append(part.Substring(0, CharactersInLine) + "\n");
                            phrase = phrase.Substring(CharactersInLine, phrase.Length - CharactersInLine);
                        }
                        else
                        {
                            target.Append(part.Substring(0, index) + "\n");
                            phrase = phrase.Substring(index + 1, phrase.Length - index - 1);
                        }
                    }
                }
            }
            // A +| marker line ends each paragraph so the justify pass below can find the
            // paragraph's last line.
            target.Append(phrase + "\n+|\n");
        }

        var space = TextMesh.GetMeshDimensionsForString(" ");
        var spaceWidth = space.x;

        double maxWidth = -1;
        var lines = target.ToString().Split('\n');
        var lineWidths = new float[lines.Length];
        for (var i = 0; i < lines.Length; i++)
        {
            lineWidths[i] = TextMesh.GetMeshDimensionsForString(lines[i]).x;
            maxWidth = lineWidths[i] > maxWidth ? lineWidths[i] : maxWidth;

        }
        target.Remove(0, target.Length);
        for (var i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length == 0)
                continue;
            if (lines[i] == "+|")
                continue;
            var str = lines[i];
            string result;
            // A paragraph's last line, the one followed by +|, and any line without spaces are
            // left as they are.
            if (lines[i + 1] == "+|" || !str.Contains(' '))
            {
                result = str;
            }
            else
            {
                var words = str.Split(' ');
                // Spaces needed to reach the widest line are spread over the gaps, with the first
                // gaps getting one extra. For example, 5 missing spaces over 3 gaps adds 2, 2 and
                // 1.
                var missingSpaces = Mathf.RoundToInt((float)((maxWidth - lineWidths[i]) / spaceWidth));
                var spacesPerGap = missingSpaces / (words.Length - 1);
                var widerGaps = missingSpaces % (words.Length - 1);
                var justified = new StringBuilder();
                for (var j = 0; j < words.Length; j++)
                {
                    var gapSpaces = spacesPerGap + (j < widerGaps ? 1 : 0);
                    if (j == words.Length - 1)
                    {
                        justified.Append(words[j]);
                    }
                    else
                    {
                        justified.Append(words[j] + new string(' ', gapSpaces + 1));
                    }
                }
                result = justified.ToString();
            }
            target.AppendLine(result);
        }
        return target.ToString();


    }
}
