/*
 * Holds project-wide settings as public static fields that are not readonly, so any code may read
 * or overwrite them while the game runs. The values here are only starting points, and nothing in
 * this class checks or links them.
 */
namespace BaseFramework
{
	//全局配置
	public class AppConst
	{
		public static string PrefabsPath = "Prefabs/";//prefab资源的路径前缀
		public static string WebIP = "127.0.0.1";//web服务器
		public static int WebPort = 8800;
		public static bool isHttps = false;
		public static string WebUrl = "";//资源地址, 由Server.xml设置
		public static string DownUrl = "";//app下载地址
		public static string OfficialUrl = "";//官网
		public static bool isHH = false;//审核模式, 从StreamingAssets加载
		public static bool DynamicUpdate = false;//边玩边更新
		public static bool isLoadFile = false;//动态更新时先用本地的文件
		public static int loginUiType = 0;
		public static bool UpdateMode = true;//false时从Resources加载
		public static bool isWeb = false;//web版, 资源都从网上加载
		public static bool DebugMode = false;
		public static bool IsExceptionLog = false;//处理数据出错时交给AppView.OnExceptionFun
	}
}
