/*
 * Checks the small helpers one behaviour at a time: HashMap lookups and removal, JsonUtil,
 * StringUtil, RandomUtil bounds and StageScript moving its object to the DontDestroyOnLoad scene.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class UtilTests
{
	[Fact]
	public void HashMapGetsPutsAndCopiesItsKeys()
	{
		HashMap<string, int> map = new HashMap<string, int>();
		// A missing key reads as 0 rather than throwing, and a second Put replaces the value.
		Assert.Equal(0, map.Get("none"));
		map.Put("a", 1);
		map.Put("a", 2);
		map.Put("b", 3);
		Assert.Equal(2, map.Get("a"));
		// Removing inside this loop works only because GetKeyList hands back a list apart from the
		// map.
		foreach (string k in map.GetKeyList())
			map.Remove(k);
		Assert.Empty(map);
		map.Put("c", 4);
		Assert.Equal(new object[] { 4 }, map.GetValueList().ToArray());
	}

	[Fact]
	public void JsonUtilWritesAndReadsJson()
	{
		// decode serializes to compact JSON and encode parses it back. Objects give JObject,
		// arrays give JArray, a bare number gives a long, and bad text gives null.
		string text = JsonUtil.decode(new { a = 1, b = new[] { "x" } });
		Assert.Equal("{\"a\":1,\"b\":[\"x\"]}", text);
		JObject o = (JObject)JsonUtil.encode(text);
		Assert.Equal("x", (string)o["b"][0]);
		Assert.IsType<JArray>(JsonUtil.encode("[1,2]"));
		Assert.Equal(5L, JsonUtil.encode("5"));
		Assert.Null(JsonUtil.encode("{not json"));
	}

	[Fact]
	public void StringUtilCutsAndParses()
	{
		// sub takes a start index and a length, so 2 and 3 give 123, while 2 and 4 run past the
		// end and throw.
		Assert.Equal("123", StringUtil.sub("ab123", 2, 3));
		Assert.Equal(123, StringUtil.subInt("ab123", 2, 3));
		Assert.Throws<ArgumentOutOfRangeException>(() => StringUtil.subInt("ab123", 2, 4));
		Assert.Throws<FormatException>(() => StringUtil.subInt("ab123", 0, 3));
		Assert.Equal(3, StringUtil.InitStringS(3).Length);
	}

	[Fact]
	public void RandomUtilStaysBelowMax()
	{
		int[] draws = Enumerable.Range(0, 200).Select(i => RandomUtil.GetRandom(1, 4)).ToArray();
		// The upper bound is exclusive: 200 draws from 1 to 4 give only 1, 2 and 3, while equal
		// bounds return that bound.
		Assert.Equal(new[] { 1, 2, 3 }, draws.Distinct().OrderBy(i => i));
		Assert.Equal(4, RandomUtil.GetRandom(4, 4));
	}

	[Fact]
	public void StageScriptKeepsItsObjectAcrossScenes()
	{
		GameObject stage = new GameObject("Stage");
		stage.AddComponent<StageScript>();
		Assert.NotEqual("DontDestroyOnLoad", stage.scene.name);
		// The move happens only once a frame runs, not when the component is added.
		MonoBehaviour.RunFrame();
		Assert.Equal("DontDestroyOnLoad", stage.scene.name);
	}
}
