/*
 * Carries a named, counted game event and a static set of listeners. ReportEvent passes each event
 * other than none or invalid to every registered listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NTDEvent
{
	public enum Event{
		none = 0,
		invalid = 1,

		PlayerMove,
		PlayerRush,
		PlayerDodge,

		MerchantSeen,
		/// <summary>
		/// timeout shares the value 0 with none, so it is never reported.
		/// </summary>
		timeout = none,
	}

	public interface Listener{
		void OnEvent(NTDEvent ev);
	}
	private static HashSet<Listener> receivers = new HashSet<Listener>();
	
	public Event name;
	public float count;
	
	public static void ReportEvent(NTDEvent ev){
		if(ev.name != Event.invalid && ev.name != Event.none){
			// Iterating over a copy lets listeners register or unregister during the loop.
			var listeners = new List<Listener>(receivers);

			foreach(var l in listeners){
				l.OnEvent(ev);
			}
		}
	}
	
	public static void RegisterListener(Listener er){
		receivers.Add(er);
	}
	
	public static void UnRegisterListener(Listener er){
		receivers.Remove(er);
	}
}
