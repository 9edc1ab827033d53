/// <summary>
/// Substring by start and length, that substring parsed with int.Parse, and a new string array of a
/// given size.
/// </summary>
public class StringUtil
{

	public static string sub(string v,int startIndex,int length)
	{
		return v.Substring (startIndex,length);
	}
		

	public static int subInt(string v,int startIndex,int length)
	{
		return int.Parse(sub (v,startIndex,length));
	}
		

	public static string[] InitStringS(int size)
	{
		return new string[size];
	}

}
