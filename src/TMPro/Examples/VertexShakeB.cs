/*
 * Makes a TextMeshPro text tremble by redrawing it every 0.1 seconds. Each visible glyph is scaled
 * by a random factor about its own center, then each line is rotated by a small random angle about
 * that line's center. Awake caches the text component, and OnEnable and OnDisable subscribe to the
 * text-changed event, which raises a flag. Start launches the coroutine, which resizes its vertex
 * buffers whenever the flag is set. The results go into separate buffers, so the vertices in
 * textInfo stay unmodified and every frame starts from the original layout.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TMPro.Examples
{
	public class VertexShakeB : MonoBehaviour
	{
		private TMP_Text m_TextComponent;

		private bool hasTextChanged;

		public float AngleMultiplier = 1.0f;

		public float SpeedMultiplier = 1.0f;

		public float CurveScale = 1.0f;

		/// <summary>
		/// Awake runs before Start, so the component is cached before the coroutine reads it.
		/// </summary>
		private void Awake()
		{
			m_TextComponent = GetComponent<TMP_Text>();
		}

		private void OnEnable()
		{
			// Subscribing here and unsubscribing in OnDisable keeps the handler registered only
			// while the component is enabled.
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(ON_TEXT_CHANGED);
		}

		private void OnDisable()
		{
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(ON_TEXT_CHANGED);
		}

		private void Start()
		{
			StartCoroutine(AnimateVertexColors());
		}

		private void ON_TEXT_CHANGED(UnityEngine.Object obj)
		{
			// The event fires for every TMP text, so only changes to this object's text mark the
			// buffers for resizing.
			if (obj == m_TextComponent)
			{
				hasTextChanged = true;
			}
		}

		private IEnumerator AnimateVertexColors()
		{
			// Forcing a mesh update fills textInfo before the loop first reads it.
			m_TextComponent.ForceMeshUpdate();
			TMP_TextInfo textInfo = m_TextComponent.textInfo;
			// The array starts empty and hasTextChanged starts true, so the first pass always
			// allocates one buffer per sub-mesh.
			Vector3[][] copyOfVertices = new Vector3[0][];
			hasTextChanged = true;
			while (true)
			{
				if (hasTextChanged)
				{
					// The outer array only grows, while each inner buffer is reallocated to match
					// its sub-mesh's current vertex count.
					if (copyOfVertices.Length < textInfo.meshInfo.Length)
					{
						copyOfVertices = new Vector3[textInfo.meshInfo.Length][];
					}
					for (int j = 0; j < textInfo.meshInfo.Length; j++)
					{
						int num = textInfo.meshInfo[j].vertices.Length;
						copyOfVertices[j] = new Vector3[num];
					}
					hasTextChanged = false;
				}
				int characterCount = textInfo.characterCount;
				// When there are no characters, the loop polls every 0.25 seconds without touching
				// the mesh.
				if (characterCount == 0)
				{
					yield return new WaitForSeconds(0.25f);
					continue;
				}
				int lineCount = textInfo.lineCount;
				for (int l = 0; l < lineCount; l++)
				{
					int firstCharacterIndex = textInfo.lineInfo[l].firstCharacterIndex;
					int lastCharacterIndex = textInfo.lineInfo[l].lastCharacterIndex;
					// Pivot at the center of the line's box. For example, a bottom-left of (0,0)
					// and a top-right of (100,20) give (50,10).
					Vector3 pos = (textInfo.characterInfo[firstCharacterIndex].bottomLeft + textInfo.characterInfo[lastCharacterIndex].topRight) / 2f;
					// One angle between -0.25 and 0.25 degrees per line per frame, so every glyph
					// on the line turns together.
					Quaternion q1 = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-0.25f, 0.25f));
					for (int m = firstCharacterIndex; m <= lastCharacterIndex; m++)
					{
						// Invisible characters are skipped, so no vertices are written for them.
						if (!textInfo.characterInfo[m].isVisible)
						{
							continue;
						}
						int materialReferenceIndex = textInfo.characterInfo[m].materialReferenceIndex;
						int vertexIndex = textInfo.characterInfo[m].vertexIndex;
						Vector3[] fixedVertices = textInfo.meshInfo[materialReferenceIndex].vertices;
						// Midpoint of the quad's first and third corners, which is the pivot for
						// the glyph's scale.
						Vector3 charMidBasline = (fixedVertices[vertexIndex] + fixedVertices[vertexIndex + 2]) / 2f;
						// Vertices are taken relative to that midpoint so the scale below grows or
						// shrinks the glyph in place.
						copyOfVertices[materialReferenceIndex][vertexIndex] = fixedVertices[vertexIndex] - charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] = fixedVertices[vertexIndex + 1] - charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] = fixedVertices[vertexIndex + 2] - charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] = fixedVertices[vertexIndex + 3] - charMidBasline;
						float num2 = UnityEngine.Random.Range(0.95f, 1.05f);
						// A uniform scale of 0.95 to 1.05. The translation of Vector3.one also
						// adds one unit on each axis, so an offset of (10,0,0) scaled by 1.05
						// becomes (11.5,1,1).
						Matrix4x4 matrix = Matrix4x4.TRS(Vector3.one, Quaternion.identity, Vector3.one * num2);
						copyOfVertices[materialReferenceIndex][vertexIndex] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 1]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 2]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 3]);
						copyOfVertices[materialReferenceIndex][vertexIndex] += charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] += charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] += charMidBasline;
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] += charMidBasline;
						// Re-expressing the vertices relative to the line center makes the
						// rotation pivot there instead of at each glyph.
						copyOfVertices[materialReferenceIndex][vertexIndex] -= pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] -= pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] -= pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] -= pos;
						matrix = Matrix4x4.TRS(Vector3.one, q1, Vector3.one);
						copyOfVertices[materialReferenceIndex][vertexIndex] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 1]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 2]);
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] = matrix.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 3]);
						copyOfVertices[materialReferenceIndex][vertexIndex] += pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 1] += pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 2] += pos;
						copyOfVertices[materialReferenceIndex][vertexIndex + 3] += pos;
					}
				}
				for (int i = 0; i < textInfo.meshInfo.Length; i++)
				{
					// The scratch buffers replace each sub-mesh's vertices, and UpdateGeometry
					// pushes that sub-mesh to the renderer.
					textInfo.meshInfo[i].mesh.vertices = copyOfVertices[i];
					m_TextComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
				}
				// The shake refreshes ten times a second, not every frame.
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
