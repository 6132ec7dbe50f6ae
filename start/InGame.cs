// Start: the scene data of a running match that Builder can't tell from a field alone: the in-game screen's
// minimap render target and the arrays it indexes, and the parts of the unit prefab that the match shows.
using UnityEngine;

namespace Start
{
	public static class InGame
	{
		public static void Fill(GUIManager manager, UnitController unit)
		{
			GameUI game = manager.gameGUI;
			game.minimapImage.texture = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
			game.outcomeReasonText = Builder.Parts<TMPro.TextMeshProUGUI>(game.gameObject, "outcomeReasonText", 1)[0];

			// The unit's ground ring, textured by its selection state, and its minimap and target marks, coloured by side.
			foreach (GameObject part in new[] { unit.indicator, unit.minimapIndicator, unit.targetIndicator })
				Show(part);
			// The height level ring is coloured by side too.
			Show(unit.heightLevelIndicator.transform.Find("Ring").gameObject);
		}

		private static void Show(GameObject part)
		{
			(part.GetComponent<MeshRenderer>() ?? part.AddComponent<MeshRenderer>()).sharedMaterial = new Material(Shader.Find("Standard")) { name = part.name };
		}
	}
}
