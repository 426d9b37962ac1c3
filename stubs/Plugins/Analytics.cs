// Stand-in for the Google Universal Analytics client (not the client): the calls build a hit that
// is written to the log; nothing is sent. analyticsDisabled stops the hits.
using UnityEngine;

/// <summary>
/// Builds a hit by appending Measurement Protocol parameters to m_Hit after beginHit; sendHit
/// writes it to the log and clears it, where the real client sends it.
/// </summary>
public class GoogleUniversalAnalytics
{
	public enum HitType
	{
		Screenview,
		Event,
	}

	public bool analyticsDisabled;
	private string m_Hit;

	public void beginHit(HitType type)
	{
		m_Hit = "t=" + type;
	}

	private void add(string name, object value)
	{
		m_Hit += "&" + name + "=" + value;
	}

	public void addCustomDimension(int index, string value)
	{
		add("cd" + index, value);
	}

	public void addCustomMetric(int index, int value)
	{
		add("cm" + index, value);
	}

	public void addScreenName(string name)
	{
		add("cd", name);
	}

	public void addEventCategory(string category)
	{
		add("ec", category);
	}

	public void addEventAction(string action)
	{
		add("ea", action);
	}

	public void addEventLabel(string label)
	{
		add("el", label);
	}

	public void addEventValue(int value)
	{
		add("ev", value);
	}

	public void sendHit()
	{
		if (analyticsDisabled || m_Hit == null)
		{
			return;
		}
		Debug.Log("Analytics hit: " + m_Hit);
		m_Hit = null;
	}

	public void sendAppScreenHit(string screenName)
	{
		beginHit(HitType.Screenview);
		addScreenName(screenName);
		sendHit();
	}

	public void sendEventHit(string category, string action, string label, int value)
	{
		beginHit(HitType.Event);
		addEventCategory(category);
		addEventAction(action);
		if (label != null)
		{
			addEventLabel(label);
		}
		if (value >= 0)
		{
			addEventValue(value);
		}
		sendHit();
	}
}

public static class Analytics
{
	public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}
