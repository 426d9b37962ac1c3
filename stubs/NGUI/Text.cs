// Stand-in for NGUI (not NGUI): BetterList, the CSV reader and Localization.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer = new T[8];
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (size == buffer.Length)
		{
			System.Array.Resize(ref buffer, size * 2);
		}
		buffer[size++] = item;
	}

	public bool Contains(T item)
	{
		for (int i = 0; i < size; i++)
		{
			if (Equals(buffer[i], item))
			{
				return true;
			}
		}
		return false;
	}

	public void Release()
	{
		buffer = new T[8];
		size = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; i++)
		{
			yield return buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

/// <summary>
/// Reads CSV text: one row a call, fields may be quoted (with "" for a quote and line breaks
/// inside), null at the end.
/// </summary>
public class ByteReader
{
	private readonly string m_Text;
	private int m_Offset;

	public ByteReader(byte[] bytes)
	{
		m_Text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
	}

	public BetterList<string> ReadCSV()
	{
		while (m_Offset < m_Text.Length && (m_Text[m_Offset] == '\n' || m_Text[m_Offset] == '\r'))
		{
			m_Offset++;
		}
		if (m_Offset >= m_Text.Length)
		{
			return null;
		}
		BetterList<string> row = new BetterList<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		while (m_Offset < m_Text.Length)
		{
			char c = m_Text[m_Offset++];
			if (quoted)
			{
				if (c == '"' && m_Offset < m_Text.Length && m_Text[m_Offset] == '"')
				{
					field.Append('"');
					m_Offset++;
				}
				else if (c == '"')
				{
					quoted = false;
				}
				else
				{
					field.Append(c);
				}
			}
			else if (c == '"')
			{
				quoted = true;
			}
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Clear();
			}
			else if (c == '\n' || c == '\r')
			{
				break;
			}
			else
			{
				field.Append(c);
			}
		}
		row.Add(field.ToString());
		return row;
	}
}

/// <summary>
/// Reads the game's localization table (Resources/Localization): a header "KEY,English,..." and a
/// row a key. Get gives the text in the current language, or the key when it is missing.
/// </summary>
public static class Localization
{
	private static string[] s_Languages;
	private static readonly Dictionary<string, string[]> s_Rows = new Dictionary<string, string[]>();
	private static int s_Index;

	public static string language
	{
		get
		{
			Load();
			return s_Languages.Length > 0 ? s_Languages[s_Index] : "English";
		}
		set
		{
			Load();
			int idx = System.Array.IndexOf(s_Languages, value);
			if (idx >= 0)
			{
				s_Index = idx;
			}
		}
	}

	public static string Get(string key)
	{
		Load();
		return s_Rows.TryGetValue(key, out string[] row) && s_Index < row.Length && row[s_Index].Length > 0 ? row[s_Index] : key;
	}

	private static void Load()
	{
		if (s_Languages != null)
		{
			return;
		}
		s_Languages = new string[0];
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		if (asset == null)
		{
			return;
		}
		ByteReader reader = new ByteReader(asset.bytes);
		BetterList<string> header = reader.ReadCSV();
		s_Languages = new string[header.size - 1];
		System.Array.Copy(header.buffer, 1, s_Languages, 0, s_Languages.Length);
		for (BetterList<string> row = reader.ReadCSV(); row != null; row = reader.ReadCSV())
		{
			string[] values = new string[row.size - 1];
			System.Array.Copy(row.buffer, 1, values, 0, values.Length);
			s_Rows[row[0]] = values;
		}
	}
}
