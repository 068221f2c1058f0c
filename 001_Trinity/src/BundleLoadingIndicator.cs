/*
 * Shows this object's sprite while any asset bundle is downloading and hides it otherwise. It
 * polls AssetBundleManager every frame and starts hidden each time it is enabled.
 */
using UnityEngine;

public class BundleLoadingIndicator : MonoBehaviour
{
    protected SpriteRoot _sprite;
    /// <summary>
    /// Cached state, so the sprite is only told to change when downloading starts or stops, not on
    /// every frame.
    /// </summary>
    protected bool _hidden = false;

    void Awake()
    {
        _sprite = GetComponent<SpriteRoot>();
    }

    void OnEnable()
    {
        Hide(true);
    }

    void OnDisable()
    {
    }

    void Update()
    {
        if (AssetBundleManager.IsAnythingDownloading())
        {
            if (IsHidden())
            {
                Hide(false);
            }
        }
        else if (!IsHidden())
        {
            Hide(true);
        }
    }

    protected bool IsHidden()
    {
        return _hidden;
    }

    protected void Hide(bool hidden)
    {
        _hidden = hidden;
        if (null != _sprite)
        {
            _sprite.Hide(hidden);
        }
    }
}
