/*
 * Helpers for the writable data folder, MD5 hashing and readable sizes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace BaseFramework
{
	public class Util
	{
		//可读写的数据目录
		public static string DataPath
		{
			get { return Application.persistentDataPath + "/"; }
		}

		public static string md5file(string file)
		{
			return md5Byte(File.ReadAllBytes(file));
		}

		//小写十六进制, 与files.txt一致
		public static string md5Byte(byte[] bytes)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLower();
			}
		}

		/// <summary>
		/// Steps by 1024: 512 gives 512B, 1536 gives 1.50KB, and 3145728 gives 3.00MB; F2 uses the
		/// current culture's decimal mark.
		/// </summary>
		public static string CountSize(long size)
		{
			if (size < 1024)
			{
				return size + "B";
			}
			if (size < 1024 * 1024)
			{
				return (size / 1024f).ToString("F2") + "KB";
			}
			return (size / 1024f / 1024f).ToString("F2") + "MB";
		}
	}
}
