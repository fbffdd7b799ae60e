// Stands in for the CAD host's prompt status and keyword list that the prompt options (NordaRia/) build and format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NordaRia.EditorInput
{
public enum PromptStatus { None, OK, Cancel, Error, Keyword, Other }

public sealed class Keyword
{
	internal Keyword(string globalName, string localName, string displayName, bool visible, bool enabled)
	{
		GlobalName = globalName; LocalName = localName; DisplayName = displayName; Visible = visible; Enabled = enabled;
	}
	public string GlobalName { get; }
	public string LocalName { get; }
	public string DisplayName { get; }
	public bool Visible { get; }
	public bool Enabled { get; }
}

public sealed class KeywordCollection : IEnumerable<Keyword>
{
	private readonly List<Keyword> items = new List<Keyword>();
	private string defaultKeyword;

	public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
	{
		items.Add(new Keyword(globalName, localName, displayName, visible, enabled));
	}

	public int Count => items.Count;
	public Keyword this[int index] => items[index];

	/// <summary>Global name of the default keyword; null when there is none.</summary>
	public string Default
	{
		get { return defaultKeyword; }
		set
		{
			if (value != null && !items.Any(k => k.GlobalName == value)) throw new ArgumentException("Not a keyword: " + value);
			defaultKeyword = value;
		}
	}

	/// <summary>"[A/B]" of the visible keywords, with " &lt;X&gt;" for the default keyword unless the prompt shows its own default; null when none is visible.</summary>
	public string GetDisplayString(bool showNoDefault)
	{
		string[] shown = items.Where(k => k.Visible).Select(k => k.DisplayName).ToArray();
		if (shown.Length == 0) return null;
		string text = "[" + string.Join("/", shown) + "]";
		Keyword def = items.FirstOrDefault(k => k.GlobalName == defaultKeyword);
		return def != null && !showNoDefault ? text + " <" + def.LocalName + ">" : text;
	}

	public IEnumerator<Keyword> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
}
