/*
 * While enabled, answers GetMaterialColor messages sent to this object by writing the renderer
 * material's _TintColor into the caller's reference. OnChangeMaterialColor sets that same
 * property.
 */
using UnityEngine;

public class ChangeMaterialColor : MonoBehaviour
{
	public virtual void OnEnable()
	{
		Messenger<Color>.AddListener(base.gameObject, "GetMaterialColor", new Callback<Color>(this.OnGetMaterialColor));
	}

	public virtual void OnDisable()
	{
		Messenger<Color>.RemoveListener(base.gameObject, "GetMaterialColor", new Callback<Color>(this.OnGetMaterialColor));
	}

	private void OnChangeMaterialColor(Color NewColor)
	{
		base.renderer.material.SetColor("_TintColor", NewColor);
	}

	private void OnGetMaterialColor(ref Color CurrentColor)
	{
		CurrentColor = base.renderer.material.GetColor("_TintColor");
	}
}
