// Stand-in for TextMesh Pro (namespace TMPro): text components that hold their text and style. A
// stand-in: nothing is drawn; ForceMeshUpdate lays the text out plainly (one fixed-width quad per
// character, one line per '\n') so the text info and rendered size have consistent values.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract partial class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected Material m_fontMaterial;
		[SerializeField] protected bool m_autoSizeTextContainer;
		private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public virtual Material fontMaterial { get { return m_fontMaterial; } set { m_fontMaterial = value; } }
		public virtual bool autoSizeTextContainer { get { return m_autoSizeTextContainer; } set { m_autoSizeTextContainer = value; } }
		public TMP_TextInfo textInfo { get { return m_textInfo; } }

		/// <summary>
		/// Text is laid out with fixed-width quads and no font asset, wrapping or rich-text tags,
		/// unlike TextMesh Pro, which places glyphs from its font metrics.
		/// </summary>
		public virtual void ForceMeshUpdate()
		{
			m_textInfo.Build(m_text, m_fontSize);
			TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
		}

		/// <summary>
		/// This method does nothing here, whereas TextMesh Pro pushes the mesh to its renderer.
		/// </summary>
		public virtual void UpdateGeometry(Mesh mesh, int index) { }

		public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
		{
			// onlyVisibleCharacters is ignored, and the size comes from the longest line and the
			// line count.
			string[] lines = m_text.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return m_text.Length == 0 ? Vector2.zero : new Vector2(longest * m_fontSize * TMP_TextInfo.CharWidth, lines.Length * m_fontSize);
		}
	}

	public partial class TextMeshPro : TMP_Text { }

	public partial class TextMeshProUGUI : TMP_Text { }

	public partial class TMP_TextInfo
	{
		internal const float CharWidth = 0.5f;

		public int characterCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { mesh = new Mesh(), vertices = new Vector3[0] } };

		internal void Build(string text, float size)
		{
			characterCount = text.Length;
			characterInfo = new TMP_CharacterInfo[characterCount];
			List<TMP_LineInfo> lines = new List<TMP_LineInfo>();
			Vector3[] verts = new Vector3[characterCount * 4];
			float w = size * CharWidth;
			int line = 0, column = 0, first = 0;
			for (int i = 0; i < characterCount; i++)
			{
				Vector3 bl = new Vector3(column * w, -(line + 1) * size, 0f);
				Vector3 tr = new Vector3(bl.x + w, bl.y + size, 0f);
				verts[i * 4] = bl;
				verts[i * 4 + 1] = new Vector3(bl.x, tr.y, 0f);
				verts[i * 4 + 2] = tr;
				verts[i * 4 + 3] = new Vector3(tr.x, bl.y, 0f);
				characterInfo[i] = new TMP_CharacterInfo { bottomLeft = bl, topRight = tr, vertexIndex = i * 4, materialReferenceIndex = 0, isVisible = !char.IsWhiteSpace(text[i]) };
				column++;
				if (text[i] == '\n' || i == characterCount - 1)
				{
					lines.Add(new TMP_LineInfo { firstCharacterIndex = first, lastCharacterIndex = i });
					first = i + 1; line++; column = 0;
				}
			}
			lineInfo = lines.ToArray();
			lineCount = lineInfo.Length;
			meshInfo[0].vertices = verts;
			meshInfo[0].mesh.vertices = verts;
		}
	}

	public partial struct TMP_MeshInfo
	{
		public Mesh mesh;
		public Vector3[] vertices;
	}

	public partial struct TMP_CharacterInfo
	{
		public bool isVisible;
		public int vertexIndex;
		public int materialReferenceIndex;
		public Vector3 bottomLeft;
		public Vector3 topRight;
	}

	public partial struct TMP_LineInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
	}

	public static partial class TMPro_EventManager
	{
		public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
	}

	public partial class FastAction<A>
	{
		private readonly List<Action<A>> m_delegates = new List<Action<A>>();

		public void Add(Action<A> rhs) { if (!m_delegates.Contains(rhs)) m_delegates.Add(rhs); }
		public void Remove(Action<A> rhs) { m_delegates.Remove(rhs); }
		public void Call(A a) { foreach (Action<A> d in m_delegates.ToArray()) d(a); }
	}
}
