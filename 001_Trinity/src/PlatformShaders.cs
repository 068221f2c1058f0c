/*
 * Inspector list pairing each default shader with a Wii U shader.
 */
using UnityEngine;

public class PlatformShaders : MonoBehaviour
{
	[System.Serializable]
	public class ShaderSwap
	{
		public Shader m_DefaultShader;
		public Shader m_WiiUShader;
	}

	
	public ShaderSwap[] m_Shaders;
}
