/*
 * Turns a model into an item display: it adds an ItemDisplay component and fills its renderer
 * infos with every Renderer in the model and its children, each keeping its current material as
 * the default.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace QuanoBex.HelperClasses
{
	public class helpers
	{
		public static GameObject PrepareItemDisplayModel(GameObject itemDisplayModel)
		{
			ItemDisplay itemDisplay = itemDisplayModel.AddComponent<ItemDisplay>();
			List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();

			foreach (Renderer renderer in itemDisplayModel.GetComponentsInChildren<Renderer>())
			{
				rendererInfos.Add(new CharacterModel.RendererInfo
				{
					renderer = renderer,
					defaultMaterial = renderer.material
				});
			}
			itemDisplay.rendererInfos = rendererInfos.ToArray();

			return itemDisplayModel;
		}
	}
}
