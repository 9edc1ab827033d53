/*
 * A Dictionary whose Get returns the default value for a missing key instead of throwing.
 * GetKeyList and GetValueList return copies that stay valid while the map changes.
 */
using System.Collections.Generic;
using System.Collections;




public class HashMap<TKey,TValue> : Dictionary<TKey,TValue>
{
	public HashMap()
	{
	}
	
	public TValue Get(TKey key)
	{
		if (ContainsKey (key))
		{
			return this [key];
		}
		return default(TValue);
	}
	
	public void  Put(TKey key, TValue value)
	{
		this [key] = value;
	}
	
	public ArrayList GetKeyList()
	{
		return new ArrayList(Keys);
	}
	
	public ArrayList GetValueList()
	{
		return new ArrayList(Values);
	}
}
