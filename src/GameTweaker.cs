/*
 * Keeps one shared registry of tunable numbers keyed by string, each stored as a TweakValue with
 * its range and current value. RegisterTweak adds or replaces an entry and, outside the editor,
 * replaces its default with any value saved in PlayerPrefs. SetTweakValue accepts a new value only
 * inside the range and saves it, and GetTweakValue reads it back or returns the caller's fallback.
 * The lazily created Instance is the one the tweak UI reads and writes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameTweaker {

	protected static GameTweaker gGameTweaker = null;
	
	public static GameTweaker Instance
	{
		get
		{
			if( gGameTweaker == null )
			{
				gGameTweaker = new GameTweaker();
			}
			
			return gGameTweaker;
		}
	}
	
	public class TweakValue
	{
		public object minValue;
		public object maxValue;
		public object value;
		
		public TweakValue( object minValue, object maxValue, object value)
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
			this.value = value;
		}
	}
	
	protected Dictionary< string, object> _tweakValues = new Dictionary<string, object>();
	
	public Dictionary< string, object > TweakValues
	{
		get
		{
			return _tweakValues;
		}
	}
	
	public void RegisterTweak<T>(string key, T minValue, T maxValue, T value) where T : System.IComparable
	{
		var tweakValue = new TweakValue(minValue, maxValue, value);
		_tweakValues[key] = tweakValue;
		
		if( ! Application.isEditor ) 
		{
			tweakValue.value = LoadValue(key, tweakValue.value);
		}
	}
	
	public void SetTweakValue<T>(string key, T newValue) where T : System.IComparable
	{
		object result = null;
		
		if( ! _tweakValues.TryGetValue( key, out result ) )
		{
			return;
		}
		
		TweakValue tweakValue = result as TweakValue;
		
		if( tweakValue == null )
		{
			return;
		}
		
		// The range check is inclusive and rejections are silent: with a range of 0 to 10, setting
		// 11 keeps the old value and writes nothing to PlayerPrefs.
		if( newValue.CompareTo( tweakValue.minValue ) < 0 )
			return;
		if( newValue.CompareTo( tweakValue.maxValue ) > 0 )
			return;
		
		tweakValue.value = newValue;
		SaveValue(key, newValue);
	}
	
	/// <summary>
	/// Only int and float entries are read from PlayerPrefs; any other type keeps the supplied
	/// default even when the key exists.
	/// </summary>
	protected object LoadValue(string key, object value)
	{
		if( ! PlayerPrefs.HasKey( key ) )
		{
			return value;
		}
		else if( value is int )
		{
			return PlayerPrefs.GetInt( key );
		}
		else if( value is float )
		{
			return PlayerPrefs.GetFloat( key );
		}

		return value;
	}
	
	protected void SaveValue(string key, object value)
	{
		if( value is int )
	    {
			
			PlayerPrefs.SetInt( key, (int)value );
	    }
	    else if( value is float )
	    {
			PlayerPrefs.SetFloat( key, (float)value );
		}
	}
	
	public T GetTweakValue<T>(string key, T value) where T : System.IComparable
	{
		object result = null;
		
		if( _tweakValues.TryGetValue( key, out result ) )
		{
			if( result is TweakValue )
			{
				return (T)(( result as TweakValue ).value);
			}
			
			return value;
		}
		
		return value;
	}
}
