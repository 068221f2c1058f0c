/*
 * Holds per-locale text tweaks (font, sizes, spacing, position offset) that are pushed onto a
 * SpriteText only when the current locale matches this entry's locale. ApplyOverrides resets the
 * tracked state to defaults and, on a match, SetOverrides changes just the properties that differ.
 * It then snapshots the applied values into an OverrideState, whose position is what the offset is
 * measured against when moving the text.
 */
using UnityEngine;

using QuavaVo.Localization;

[System.Serializable]
public class LocaleOverrides
{
    public Locale				m_Locale				= Locale.en;
	public SystemLanguage		m_Language				= SystemLanguage.English; 
	public Vector3				m_PositionOffset		= new Vector3(0.0f, 0.0f, 0.0f);
	public float				m_CharacterSize			= 1.0f;
	public float				m_CharacterSpacing		= 1.0f;
	public float				m_LineSpacing			= 1.1f;
	public TextAsset			m_Font					= null;
	public Material				m_FontMaterial			= null;

	/// <summary>
	/// Snapshot of the last applied values; SetOverrides reads its Position to work out how far to
	/// move the text, so ApplyOverrides sets it before calling.
	/// </summary>
	private OverrideState		currentState			= null;

	private class OverrideState
	{
		public Vector3			Position				{ get; set;	}
		private bool			overrideCharacterSize	= false;
		private float			characterSize			= 1.0f;
		private bool			overrideCharacterSpacing= false;
		private float			characterSpacing		= 1.0f;
		private bool			overrideLineSpacing		= false;
		private float			lineSpacing				= 1.1f;

		public OverrideState()
		{
			Position				= new Vector3(0.0f, 0.0f, 0.0f);
			overrideCharacterSize	= false;
			characterSize			= 1.0f;
			overrideCharacterSpacing= false;
			characterSpacing		= 1.0f;
			overrideLineSpacing		= false;
			lineSpacing				= 1.1f;
		}
		
		public OverrideState(LocaleOverrides localeOverrides)
		{
			Position				= localeOverrides.m_PositionOffset;
			characterSize			= localeOverrides.m_CharacterSize;
			characterSpacing		= localeOverrides.m_CharacterSpacing;
			lineSpacing				= localeOverrides.m_LineSpacing;
		}

		public override bool Equals(object other)
		{
			bool result				= false;

			if(other is OverrideState)
			{
				result				= Equals((OverrideState)other);
			}

			return result;
		}
		
		public bool Equals(OverrideState that)
		{
			return (this.Position == that.Position) &&
				   (this.overrideCharacterSize == that.overrideCharacterSize) &&
				   (this.characterSize == that.characterSize) &&
				   (this.overrideCharacterSpacing == that.overrideCharacterSpacing) &&
				   (this.characterSpacing == that.characterSpacing) &&
				   (this.overrideLineSpacing == that.overrideLineSpacing) &&
				   (this.lineSpacing == that.lineSpacing)
				   ;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public static bool operator == (OverrideState rhs, OverrideState lhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator != (OverrideState rhs, OverrideState lhs)
		{
			return !lhs.Equals(rhs);
		}
	}

	public void ApplyOverrides(SpriteText spriteText)
	{
		// Because this fresh state has a zero position, the move in SetOverrides is the full
		// offset from wherever the text currently sits.
		currentState = new OverrideState();
		
		if(LocalizationManager.CurrentLocale == m_Locale)
		{
			SetOverrides(spriteText);
		}
	}

	private void SetOverrides(SpriteText spriteText)
	{
		if (null == spriteText)
		{
			return;
		}
		// The font is changed only when both a font and a material are set, and only if either
		// differs from what the text already uses.
		if (m_Font != null && m_FontMaterial != null)
		{
			if (spriteText.font != m_Font || spriteText.renderer.sharedMaterial != m_FontMaterial)
			{
				spriteText.SetFont(m_Font, m_FontMaterial);
			}
		}
		// A zero size or spacing means leave that property as it is; a non-zero value is set only
		// when it differs.
		if (m_CharacterSize != 0.0f && spriteText.characterSize != m_CharacterSize)
		{
			spriteText.SetCharacterSize(m_CharacterSize);
		}
		if (m_CharacterSpacing != 0.0f && spriteText.characterSpacing != m_CharacterSpacing)
		{
			spriteText.CharacterSpacing = m_CharacterSpacing;
		}
		if (m_LineSpacing != 0.0f && spriteText.lineSpacing != m_LineSpacing)
		{
			spriteText.SetLineSpacing(m_LineSpacing);
		}
		Vector3 currentPosition = spriteText.transform.position;
		// The delta is the offset minus the snapshot's position; e.g. offset (0.2, -0.1) against a
		// zero snapshot moves the text right 0.2 and down 0.1 in world space, leaving z unchanged.
		float xChange = m_PositionOffset.x - currentState.Position.x;
		float yChange = m_PositionOffset.y - currentState.Position.y;
		spriteText.transform.position = new Vector3(currentPosition.x + xChange, currentPosition.y + yChange, currentPosition.z);

		currentState = new OverrideState(this); 
	}

	private bool OverridesHaveChanged()
	{
		OverrideState newState = new OverrideState(this);

		return newState != currentState;
	}
}
