/*
 * Points a tk2d sprite at the variant of its current sprite named for the current language. On
 * each LanguageChanged event it swaps language or locale tokens in the sprite name. It can also
 * show the object for one language only.
 */
using UnityEngine;

public class SpriteLocalizer : MonoBehaviour
{
	private tk2dSprite _sprite;

    public bool LanguageSpecific;
    public Language SpecificLanguage;

	void Awake()
	{
		_sprite = GetComponent<tk2dSprite>();
		LocalizationManager.Instance.LanguageChanged += OnLangChanged;
	}

	void OnDestroy()
	{
		LocalizationManager.Instance.LanguageChanged -= OnLangChanged;
	}

	void Start()
	{
		OnLangChanged();
	}

	void OnLangChanged()
	{
		// A hidden object stays subscribed, so a later change back to its language reactivates it.
		if (LanguageSpecific)
        {
            var specific = SpecificLanguage == LocalizationManager.Instance.Language;
            if (specific)
                gameObject.SetActive(true);
            else
            {
                gameObject.SetActive(false);
                return;
            }
        }
		OnLangChanged(_sprite);
	}

	public void OnLangChanged(tk2dSprite sprite)
	{
		if (sprite == null)
			return;
		sprite = GetComponent<tk2dSprite>();
		// The name comes from the sprite currently shown, so each change swaps from the last
		// variant.
		string name = GetLocalizedName(sprite.CurrentSprite.name);
		sprite.spriteId = sprite.GetSpriteIdByName(name);

	}
    public void SetSprite(string spriteName)
    {
        string name = GetLocalizedName(spriteName);
	    _sprite.spriteId = _sprite.GetSpriteIdByName(name);
    }


    public static string GetLocalizedName(string currentName)
    {
        // Starts as a copy of the name, which is returned unchanged when the manager or its
        // current data is missing.
        string name = new string(currentName.ToCharArray());
        if (LocalizationManager.Instance != null && LocalizationManager.Instance.CurrentLanguageData != null)
        {
            string langName = LocalizationManager.Instance.Language.ToString();
            string from_lang_str = Language.En.ToString();
            string to_lang_str = Language.Fa.ToString();
            // Enum names are matched as substrings and every occurrence is replaced: with language
            // Fa, "btn_En" becomes "btn_Fa"; with any language but Fa, "btn_Fa" becomes "btn_En".
            if (currentName.Contains(to_lang_str) && langName != to_lang_str)
            {
                name = currentName.Replace(to_lang_str, from_lang_str);
            }
            else if (currentName.Contains(from_lang_str) && langName != from_lang_str)
            {
                name = currentName.Replace(from_lang_str, to_lang_str);
            }
            // The locale names Foreign and Persian are swapped the same way, by the current
            // Locale, only when no language token changed the name.
            if (name == currentName)
            {
                langName = LocalizationManager.Instance.Locale.ToString();
                from_lang_str = GameLocale.Foreign.ToString();
                to_lang_str = GameLocale.Persian.ToString();
                if (currentName.Contains(to_lang_str) && langName != to_lang_str)
                {
                    name = currentName.Replace(to_lang_str, from_lang_str);
                }
                else if (currentName.Contains(from_lang_str) && langName != from_lang_str)
                {
                    name = currentName.Replace(from_lang_str, to_lang_str);
                }
            }
        }
        return name;
    }
}
