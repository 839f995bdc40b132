// Stand-in for the GameAnalytics Unity SDK (GA.API.Design/Business, GA.SettingsGA): keeps and prints the events, sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class GA
{
	public class Event
	{
		public string category;
		public string eventName;
		public float? value;
		public Vector3? position;
		public string currency;
		public int amount;

		public override string ToString()
		{
			return "GA " + category + " " + eventName + (value.HasValue ? " value=" + value : "") + (position.HasValue ? " at " + position : "") + (currency != null ? " " + amount + " " + currency : "");
		}
	}

	public static List<Event> events = new List<Event>();

	static void Keep(Event e)
	{
		events.Add(e);
		Debug.Log(e.ToString());
	}

	public class DesignAPI
	{
		public void NewEvent(string eventName)
		{
			Keep(new Event { category = "design", eventName = eventName });
		}

		public void NewEvent(string eventName, Vector3 position)
		{
			Keep(new Event { category = "design", eventName = eventName, position = position });
		}

		public void NewEvent(string eventName, float value)
		{
			Keep(new Event { category = "design", eventName = eventName, value = value });
		}

		public void NewEvent(string eventName, float value, Vector3 position)
		{
			Keep(new Event { category = "design", eventName = eventName, value = value, position = position });
		}
	}

	public class BusinessAPI
	{
		public void NewEvent(string eventName, string currency, int amount)
		{
			Keep(new Event { category = "business", eventName = eventName, currency = currency, amount = amount });
		}
	}

	public class APIs
	{
		public DesignAPI Design = new DesignAPI();
		public BusinessAPI Business = new BusinessAPI();
	}

	public class Settings
	{
		public string Build;

		/// <summary>
		/// This stub ignores the area, so kept events carry none; the GameAnalytics SDK attaches it
		/// to later events in place of the scene name.
		/// </summary>
		public void SetCustomArea(string area)
		{
		}
	}

	public static APIs API = new APIs();
	public static Settings SettingsGA = new Settings();
}
