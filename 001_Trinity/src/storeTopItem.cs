/*
 * Shows one featured store thumbnail in a holder transform, chosen once user data is available.
 * Start checks whether the user is already loaded, and the load and refresh messages call the same
 * handler, which creates the thumbnail only if none exists yet. The choice takes up to two passes,
 * and the first accepts only items on sale. Each pass tries the first qualifying unowned ship and
 * then weapon; if both passes fail, a generic thumbnail for m_DefaultTopItem is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;

public class StoreTopItem : MonoBehaviour 
{
    public Transform m_FeaturedThumbnailHolder = null;
    public PanelShipThumbnail m_FeaturedThumbnailPrefab_Ship = null;
    public PanelShipThumbnail m_FeaturedThumbnailPrefab_Weapon = null;
    public StoreItemThumbnail m_FeaturedThumbnailPrefab_Generic = null;
    
    /// <summary>
    /// A negative value turns off the generic fallback.
    /// </summary>
    public int m_DefaultTopItem = 101; // default item id if we can't find anything to feature

    /// <summary>
    /// Once set, later user-info messages leave the featured item unchanged.
    /// </summary>
    protected GameObject m_FeaturedThumbnailInstance = null;

    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", new Callback(OnLoadUserInfoComplete));
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", new Callback(OnLoadUserInfoComplete));
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", new Callback(OnLoadUserInfoComplete));
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", new Callback(OnLoadUserInfoComplete));
    }

    void Start()
    {
        bool userLoaded = false;
        // Asks over the messenger whether the user is loaded; if not, the load message triggers
        // creation later.
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
        
        if (userLoaded)
        {
            OnLoadUserInfoComplete();
        }
    }

    private void OnLoadUserInfoComplete()
    {
        if (null != m_FeaturedThumbnailInstance)
        {
            // dont randomize once we've already created
            return;
        }

        CreateItem();
    }
    
    // actually creates prefab instance
    private void CreateItem()
    {
        // delete instance if there was one
        if (null != m_FeaturedThumbnailInstance)
        {
            // Detached before Destroy, which only takes effect later in the frame, so the holder
            // stops listing it as a child at once.
            m_FeaturedThumbnailInstance.transform.parent = null;
            Destroy( m_FeaturedThumbnailInstance );
        }
    
        // Without a holder nothing is created; m_FeaturedThumbnailInstance stays null, so the next
        // message tries again.
        if ( null != m_FeaturedThumbnailHolder )
        {
            // Pass 0 accepts only options on sale and pass 1 any qualifying option; within each
            // pass ships are tried before weapons.
            for (int i = 0; i < 2; ++i )
            {
                // try unowned ships
                if ( null != m_FeaturedThumbnailPrefab_Ship )
                {
                    int unownedShip = GetFirstUnownedOption( "ship", (i == 0));
                    
                    if ( unownedShip >= 0 )
                    {
                        int shipConstant = 0;
                        // Turns the option ID into the ship index the thumbnail takes; it stays 0
                        // if no listener answers.
                        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref unownedShip, ref shipConstant);
                    
                        // Created at the holder's world position and rotation, then parented to
                        // the holder.
                        PanelShipThumbnail featuredThumbnail = (PanelShipThumbnail)UnityEngine.Object.Instantiate(m_FeaturedThumbnailPrefab_Ship, m_FeaturedThumbnailHolder.transform.position, m_FeaturedThumbnailHolder.transform.rotation);
                        featuredThumbnail.ChangeShipType(shipConstant);

                        m_FeaturedThumbnailInstance = featuredThumbnail.gameObject;
                        m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
                        
                        Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
                        return;
                    }
                }
                
                // try unowned weapons
                if ( null != m_FeaturedThumbnailPrefab_Weapon )
                {
                    int unownedWeapon = GetFirstUnownedOption( "weapon", (i == 0));
                    
                    if ( unownedWeapon >= 0 )
                    {
                        int weaponConstant = 0;
                        // Same conversion for weapons; it stays 0 if no listener answers.
                        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref unownedWeapon, ref weaponConstant);
                    
                        // The weapon prefab is also a PanelShipThumbnail, switched with the weapon
                        // index.
                        PanelShipThumbnail featuredThumbnail = (PanelShipThumbnail)UnityEngine.Object.Instantiate(m_FeaturedThumbnailPrefab_Weapon, m_FeaturedThumbnailHolder.transform.position, m_FeaturedThumbnailHolder.transform.rotation);
                        featuredThumbnail.ChangeShipType(weaponConstant);

                        m_FeaturedThumbnailInstance = featuredThumbnail.gameObject;
                        m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
                        
                        Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
                        return;
                    }
                } 
            }
            
            // still haven't created, use default
            if ( ( null != m_FeaturedThumbnailPrefab_Generic ) && ( m_DefaultTopItem >= 0 ) )
            {
                // Reached only when both passes fail or their prefabs are unset.
                StoreItemThumbnail featuredThumbnail = (StoreItemThumbnail)UnityEngine.Object.Instantiate(m_FeaturedThumbnailPrefab_Generic, m_FeaturedThumbnailHolder.transform.position, m_FeaturedThumbnailHolder.transform.rotation);
                featuredThumbnail.SetFromOption( m_DefaultTopItem );
                
                m_FeaturedThumbnailInstance = featuredThumbnail.gameObject;
                m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
                
                Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
                return;
            }
        }
    }
    
    // returns -1 if none exist
    private int GetFirstUnownedOption( string type, bool requireSale )
    {
        Dictionary<int, Option> options = null;
        
        Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref options);
    
        if (null != options)
        {
            // Returns the first match in the dictionary's enumeration order, which the Dictionary
            // type does not define.
            foreach ( Option option in options.Values )
            {
                if ( !option.Visible )
                {
                    continue;
                }
                
                // Any user values at all count as owned here, whereas the container checks
                // Unlocked.
                if ( null != option.UserValues && option.UserValues.Count > 0 )
                {
                    continue;
                }
                
                if ( requireSale && !option.IsOnSale )
                {
                    continue;
                }
                
                // Free options are skipped; this check uses the regular PC cost, not the sale
                // price.
                if ( option.PcCost <= 0 && option.IgcCost <= 0 && option.IapCost <= 0 )
                {
                    continue;
                }
                
                // Options hidden unless owned are never featured, because only unowned options
                // reach this point.
                if ( option.HasExtra( "hideUnlessOwned" ) )
                {
                    continue;
                }

                // found one, return it
                return option.OptionID;
            }
        }
        
        // didn't find one :(
        return -1;
    }
}
