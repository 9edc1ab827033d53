/*
 * Wraps Json.NET. decode serializes an object to a JSON string and encode parses a string into an
 * object. Each returns null if Json.NET throws.
 */
using System;

using Newtonsoft.Json;

public class JsonUtil
{
    //字符对象序列化
    public static string decode(System.Object obj)
    {
        try
		{
			return JsonConvert.SerializeObject(obj);
        }
		catch (System.Exception ex)
        {
        }
        return null;
    }
    //字符解析对象
    public static System.Object encode(String jsonSt)
    {

        try
        {
			return JsonConvert.DeserializeObject(jsonSt);
        }
		catch (System.Exception ex)
        {
        }
        return null;
    }

}
