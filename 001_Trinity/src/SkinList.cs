using System;
using UnityEngine;

/// <summary>
/// This class controls the ship skin settings on a ship.  It listens for a message from
/// an object that lists the number of available skins that can be applied to the ship,
/// and a message from a loadout script telling it to change the skin that is applied.
/// </summary>
public class SkinList : MonoBehaviour 
{
#pragma warning disable 618
	/// <summary>
	/// The three desktop materials replace renderer slots 0, 1 and 2, and the three mobile
	/// materials do the same on mobile. A null entry leaves that slot as it is.
	/// </summary>
	[Serializable]
	public class Skin
	{
		public Material m_Texture;
		public Material m_SecondTexture;
		public Material m_ThirdTexture;

		public Material m_MobileTexture;
		public Material m_MobileSecondTexture;
		public Material m_MobileThirdTexture;
		
		public Color m_ButtonColor = Color.blue;
        /// <summary>
        /// Matched by SetSkinByOptionID against the requested ID, and by GetDefaultSkin against
        /// m_ShipOptionID.
        /// </summary>
        public int m_OptionID = -1;
	}

    public Skin[] m_Skins;
    public bool m_useParentSkinIndex = false;
	private UsesAssetBundle m_UsesAssetBundle;
	public GameObject[] ExtraObjects;

	/// <summary>
	/// At -1, the GetCurrentShipOptionID query leaves the caller's value unchanged.
	/// </summary>
	public int m_ShipOptionID = -1;

	/// <summary>
	/// Stays -1 until a skin is set. From -1, OnSetNextSkin steps to index 0.
	/// </summary>
	private int m_SkinIndex = -1;
	
	private void Awake()
	{
		m_UsesAssetBundle = GetComponent<UsesAssetBundle>();
	}

	private void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
		Messenger<int>.AddListener(gameObject, "GetCurrentSkinIndex", OnGetSkinIndex);
		Messenger.AddListener(gameObject, "SetNextSkin", OnSetNextSkin);
		Messenger<int>.AddListener(gameObject, "GetNumberAvailableSkins", OnGetNumberAvailableSkins);
		Messenger<int, Color>.AddListener(gameObject, "GetColorForSkin", OnGetColorForSkin);
		Messenger<int>.AddListener(gameObject, "GetCurrentShipOptionID", OnGetCurrentShipOptionID);
        Messenger<int>.AddListener(gameObject, "SetSkinByOptionID", OnSetSkinByOptionID);
	}

	private void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
		Messenger<int>.RemoveListener(gameObject, "GetCurrentSkinIndex", OnGetSkinIndex);
        Messenger.RemoveListener(gameObject, "SetNextSkin", OnSetNextSkin);
		Messenger<int>.RemoveListener(gameObject, "GetNumberAvailableSkins", OnGetNumberAvailableSkins);
		Messenger<int, Color>.RemoveListener(gameObject, "GetColorForSkin", OnGetColorForSkin);
		Messenger<int>.RemoveListener(gameObject, "GetCurrentShipOptionID", OnGetCurrentShipOptionID);
        Messenger<int>.RemoveListener(gameObject, "SetSkinByOptionID", OnSetSkinByOptionID);
	}

    void Start()
    {
        // Takes the skin index from the loadout's originator, or else from a projectile's
        // originator, so attached parts and shots match their ship. It is applied only when the
        // broadcast reports it was handled.
        if (m_useParentSkinIndex)
        {
            GameObject originator = null;
            Loadout loadout = Utilities.GetComponentInParents<Loadout>(gameObject);
            if (null != loadout)
            {
                originator = loadout.GetOriginatorObject();
            }
            else
            {
                Projectile projectile = Utilities.GetComponentInParents<Projectile>(gameObject);
                if (null != projectile)
                {
                    originator = projectile.GetOriginatingGameObject();
                }
            }
            
            if (null != originator)
            {
                int newSkinIndex = 0;
                if (Messenger<int>.Broadcast(originator, "GetCurrentSkinIndex", ref newSkinIndex))
                {
                    OnSetUserShipSkinType(ref newSkinIndex);
                }
            }
        }
    }

    /// <summary>
    /// The first skin with a matching option ID wins. If none matches, the current skin stays.
    /// </summary>
    void OnSetSkinByOptionID(ref int OptionID)
    {
        if (null != m_Skins)
        {
            for (int i = 0; i < m_Skins.Length; ++i)
            {
                if (null != m_Skins[i] && m_Skins[i].m_OptionID == OptionID)
                {
                    SetUserShipSkinType(i);
                    break;
                }
            }
        }
    }

    void OnGetSkinIndex(ref int index)
    {
        index = m_SkinIndex;
    }

	void OnGetCurrentShipOptionID(ref int ShipOptionID)
	{
		if (m_ShipOptionID != -1)
		{
			ShipOptionID = m_ShipOptionID;
		}
	}

    /// <summary>
    /// Gets a skin index that corresponds to option index for the current ship.
    /// This is useful for providing a default skin for a fake player pair.
    /// </summary>
    int GetDefaultSkin()
    {
        // Returns -1 when there are no skins or none carries m_ShipOptionID. The caller then skips
        // the change.
        if (null != m_Skins)
        {
            for (int i = 0; i < m_Skins.Length; ++i) 
            {
                if (null != m_Skins[i] && m_Skins[i].m_OptionID == m_ShipOptionID)
                {
                    return i;
                }
            }
        }

        return -1;
    }

	void OnSetUserShipSkinType(ref int SkinIndex)
	{
		SetUserShipSkinType(SkinIndex);
	}
	
	void SetUserShipSkinType(int SkinIndex)
	{
        // There was a problem where this function could get called with garbage and it
        // reset to a skin at index 0.  This is invalid for a fake pair so let's fall back
        // to the one matching the ship option for this thing.

        if (SkinIndex < 0 || SkinIndex >= m_Skins.Length)
        {
            // An out-of-range index falls back to the ship's default skin. If there is none,
            // nothing changes, not even m_SkinIndex.
            SkinIndex = GetDefaultSkin();

            if (SkinIndex < 0)
            {
                return;
            }
        }


		// Stored before the asset bundle check, so the delayed retry reapplies this index and not
		// an older one.
		m_SkinIndex = SkinIndex;

        // clear any previously pending delayed skin applications
        CancelInvoke("DelayedApplySkin");

		// Validate
		if(null != m_UsesAssetBundle && m_UsesAssetBundle._referencesBroken)
		{
			// We are skinning before we were loaded.
			
			// Delay to keep us in sync.
			Invoke("DelayedApplySkin", 0.0f);
			
			// We will be back to skin this guy after our asset bundle is reset
			return;
		}

      
        ApplySkin(m_Skins[m_SkinIndex]);
	}

	/// <summary>
	/// Goes back through the full check, so it keeps rescheduling itself while _referencesBroken
	/// stays true.
	/// </summary>
	void DelayedApplySkin()
	{
		// This could have happened while things were out of sync.
		SetUserShipSkinType(m_SkinIndex);
	}

    /// <summary>
    /// Wraps at the end: with 4 skins, index 3 goes to 0, and the starting -1 also goes to 0. It
    /// applies directly, without the asset bundle check or the delay.
    /// </summary>
    void OnSetNextSkin()
    {
        if (m_Skins.Length <= 0)
        {
            return;
        }

		// add the length before % to prevent negative wraparound with modulo operator
        m_SkinIndex = (m_SkinIndex + 1 + m_Skins.Length) % m_Skins.Length;

        ApplySkin(m_Skins[m_SkinIndex]);
    }

    /// <summary>
    /// This is a convenience wrapper around the ApplySkin_Mobile and ApplySkin_Default functions.
    /// </summary>
    /// <param name="skin">Textures and material information needed by renderers.</param>
    private void ApplySkin(Skin skin)
    {
        if (PlatformExtraInfo.IsMobile(true))
        {
            ApplySkin_Mobile(skin);
        }
        else
        {
            ApplySkin_Default(skin);
        }
    }

    /// <summary>
    /// Applies to this object's renderer and to every non-null ExtraObjects renderer. m_SkinIndex
    /// is not changed.
    /// </summary>
    public void ApplySkin_Mobile(Skin skin)
    {
        ApplySkinToRenderer_Mobile(renderer, skin);

        foreach (GameObject ExtraObject in ExtraObjects)
        {
            if (null != ExtraObject)
            {
                ApplySkinToRenderer_Mobile(ExtraObject.renderer, skin);
            }
        }
    }

    public void ApplySkin_Default(Skin skin)
    {
        ApplySkinToRenderer_Default(renderer, skin);

        foreach (GameObject ExtraObject in ExtraObjects)
        {
            if (null != ExtraObject)
            {
                ApplySkinToRenderer_Default(ExtraObject.renderer, skin);
            }
        }
    }

    private void ApplySkinToRenderer_Default(Renderer render, Skin skin)
    {
        ApplySkinTextures(render, skin.m_Texture, skin.m_SecondTexture, skin.m_ThirdTexture);
    }

    private void ApplySkinToRenderer_Mobile(Renderer render, Skin skin)
    {
        ApplySkinTextures(render, skin.m_MobileTexture, skin.m_MobileSecondTexture, skin.m_MobileThirdTexture);
    }

    private void ApplySkinTextures(Renderer render, Material First, Material Second, Material Third)
    {

        if (null != render)
        {

            // Outside play mode the shared materials are edited, because reading
            // renderer.materials there would create material instances.
            if(Application.isPlaying)
            {
                // This array is a copy, so the changes take effect only when it is assigned back
                // below.
                Material[] tempMaterials = render.materials;

                // A slot is set only if the renderer has that many materials. Skin materials
                // beyond that count are dropped.
                if (null != First && render.materials.Length > 0)
                {
                    tempMaterials[0] = First;
                }
                if (null != Second && render.materials.Length > 1)
                {
                    tempMaterials[1] = Second;
                }
                if (null != Third && render.materials.Length > 2)
                {
                    tempMaterials[2] = Third;
                }
                render.materials = tempMaterials;
            }
            else
            {
                 Material[] tempMaterials = render.sharedMaterials;

                if (null != First && render.sharedMaterials.Length > 0)
                {
                    tempMaterials[0] = First;
                }
                if (null != Second && render.sharedMaterials.Length > 1)
                {
                    tempMaterials[1] = Second;
                }
                if (null != Third && render.sharedMaterials.Length > 2)
                {
                    tempMaterials[2] = Third;
                }
                render.sharedMaterials = tempMaterials;
            }
        }
    }

	/// <summary>
	/// The count includes null entries in m_Skins.
	/// </summary>
	void OnGetNumberAvailableSkins(ref int NumberOfSkins)
	{
		NumberOfSkins = m_Skins.Length;
	}

	/// <summary>
	/// For an out-of-range index, SkinColor keeps the caller's value.
	/// </summary>
	void OnGetColorForSkin(ref int SkinIndex, ref Color SkinColor)
	{
		if (SkinIndex < 0 || SkinIndex >= m_Skins.Length)
		{
			return;
		}
		SkinColor = m_Skins[SkinIndex].m_ButtonColor;
	}
#pragma warning restore 618
}
