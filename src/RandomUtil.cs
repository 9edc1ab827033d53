/*
 * Integer Random.Range includes min and excludes max; (0, 3) gives 0–2.
 */
using System;



public class RandomUtil
{
   
    //随机数
    public static int GetRandom(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }
}
