/*
 * Holds web and mobile shader references and supplies the shader bundle's name prefix.
 */
using UnityEngine;

public class ShaderBundle : MonoBehaviour
{
	public Shader[] m_WebShaders;
	public Shader[] m_MobileShaders;
	public ShaderBundleLoader m_ShaderBundleLoader;

	public static string GetBundleName()
	{
		return "Shaders";
	}
}
