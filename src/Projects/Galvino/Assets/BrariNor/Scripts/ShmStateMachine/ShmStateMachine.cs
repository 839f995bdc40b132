/*
 * Runs a named state by reflection on a target object: Start stores the state and invokes the
 * target's public Enter method for it, if present, with no arguments, and Update does the same for
 * its Update method, logging an error when that is missing. State Idle maps to EnterIdle and
 * UpdateIdle; an empty string means stopped.
 */
using UnityEngine;
using System;
using System.Reflection;

public class ShmStateMachine
{
	protected string currentState = string.Empty;
	
	public ShmStateMachine() {}
	
	static string GetEnterName(string state)
	{
		return "Enter" + state;
	}
	
	static string GetUpdateName(string state)
	{
		return "Update" + state;
	}
	
	public void Start(object o, string state)
	{
		currentState = state;

		if (state != string.Empty)
		{
			Type type = o.GetType();
			var method = type.GetMethod(GetEnterName(currentState));
			if (method != null)
				method.Invoke(o, null);
		}
	}
	
	public void Stop()
	{
		currentState = string.Empty;
	}
	
	public void Update(object o)
	{
		if (currentState != string.Empty)
		{
			Type type = o.GetType();
			var method = type.GetMethod(GetUpdateName(currentState));
			if (method != null)
			{
				method.Invoke(o, null);
			}
			else
			{
				Debug.LogError(GetUpdateName(currentState) + " does not exist!");
			}
		}
	}
	
	public bool IsStarted()
	{
		return currentState != string.Empty;
	}
}
