/*
 * Every frame, including in edit mode, sets the serialized color as the global shader color
 * "_GlobalColorCorrection".
 */
using UnityEngine;

namespace SpacecraftAR
{
	[ExecuteInEditMode]
	public class OverrideEnvironmentalLight : MonoBehaviour
	{
		[SerializeField]
		private Color color;

		private void Update()
		{
			Shader.SetGlobalColor(
				"_GlobalColorCorrection", this.color);
		}
	}
}
