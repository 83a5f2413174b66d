/*
 * Swaps a UI graphic's material for a new one built from the serialized shader, and writes colours
 * to it. Start applies the material when the activate flag is set. SetColor re-applies it if the
 * graphic's current shader differs. DeleteMaterial clears the material only when that shader is
 * the one in use. Each public method looks up the MaskableGraphic again and logs an error if none
 * is attached.
 */
using UnityEngine;
	using UnityEngine.UI;

	[AddComponentMenu("Briralix/UIColoringEffect")]
	[RequireComponent(typeof(RectTransform))]
	public class UIColoringEffect : MonoBehaviour
	{
		[SerializeField] private Shader _shader;
		private MaskableGraphic mGraphic;


		[SerializeField] private bool _activate = true;

		void Start()
		{
			if (_activate)
				SetMaterial();
		}

		public void SetMaterial()
		{
			mGraphic = GetComponent<MaskableGraphic>();
			if (mGraphic != null)
			{
				// Only a missing material or the one named "Default UI Material" is replaced, so
				// any other material already on the graphic is kept and later receives the colour.
				if (mGraphic.material == null || mGraphic.material.name == "Default UI Material")
					mGraphic.material = new Material(_shader);
			}
			else
			{
				DebugManager.LogError("Please attach component to a Graphical UI component");
			}
		}


		public void DeleteMaterial()
		{
			mGraphic = GetComponent<MaskableGraphic>();
			if (mGraphic != null)
			{
				if (mGraphic.material.shader == _shader)
					mGraphic.material = null;
			}
			else
			{
				DebugManager.LogError("Please attach component to a Graphical UI component");
			}
		}

		public void SetColor(Color color)
		{
			mGraphic = GetComponent<MaskableGraphic>();
			if (mGraphic != null)
			{
				if (mGraphic.material.shader != _shader)
					SetMaterial();
				mGraphic.material.SetColor("_Color", color);
			}
			else
			{
				DebugManager.LogError("Please attach component to a Graphical UI component");
			}
		}
	}
